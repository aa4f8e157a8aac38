/*
 * Adapts the AdMarvel Android interstitial SDK to the game's ad-provider interface, loading and
 * showing either plain or rewarded interstitials depending on the group passed to Init. Init must
 * run first: it copies IDs from the build profile into fields, starts the OGN tracker for a
 * non-rewarded instance, and registers AdColony with AdMarvel once per process. CacheAd builds a
 * fresh interstitial and requests an ad, the SDK's events then update hasAd and loadingAd, and
 * ShowAd displays whatever the current interstitial holds. Static fields are shared by every
 * instance, so the last Init call sets the partner ID, targeting pair and tracker that all
 * instances use.
 */
using System.Collections.Generic;
using UnityEngine;
using AdMarvelAndroidAds;

namespace LordaRel {
	public class AdMarvel : AdProviderBase {
		/// <summary>
		/// Shared tracker, created only by a non-rewarded Init with a non-empty targeting value;
		/// the pause and quit callbacks send nothing while it is null.
		/// </summary>
		public static ognsdk.OGN ogn = null;
		public static string patnerID = string.Empty;
		public static string bannerSiteId = string.Empty;
        /// <summary>
        /// Key and value of the single custom targeting pair sent with every ad request; the key is
        /// the app ID from Init.
        /// </summary>
        public static string targetpKey = string.Empty;
        public static string targetPValue = string.Empty;

        public bool isRewarded;
		public string siteId = string.Empty;
		/// <summary>
		/// Set only when Init runs for the rewarded group, so IsAvailable for a rewarded instance
		/// depends on this rather than on siteId.
		/// </summary>
		public string rwdsiteId = string.Empty;
		/// <summary>
		/// Static so that AdColony is registered once even when both a plain and a rewarded
		/// instance call Init.
		/// </summary>
		private static bool initAdcolonyDone = false;
        public string acAppID = string.Empty;
        public string acAdID = string.Empty;
        public string acRwdAdID = string.Empty;
        /// <summary>
        /// Overwritten by Init from the build profile; the default only applies before Init runs.
        /// </summary>
        public int rewardAmount = 100;

        private AdMarvelAndroidAds.AdMarvelInterstitial interstitial;

		public override void Init(Settings sett, bool rewardedGroup = false) {

            patnerID = sett.BuildProfile.admarvelPartnerID;
            siteId = sett.BuildProfile.admarvelSiteID;
            if (rewardedGroup)
            {
                // The rewarded group replaces the plain site ID, so this instance then requests
                // only from the rewarded site.
                siteId = sett.BuildProfile.admarvelRewardedSiteID;
                rwdsiteId = siteId;
            }

			bannerSiteId = sett.BuildProfile.admarvelBannerSiteID;

            targetpKey = sett.GetAppID();
            targetPValue = sett.BuildProfile.ognValueKey;
            isRewarded = rewardedGroup;

            acAppID = sett.BuildProfile.adcolonyAppId;
            acAdID = sett.BuildProfile.adcolonyAdId;
            acRwdAdID = sett.BuildProfile.adcolonyRwdAdId;

            rewardAmount = sett.BuildProfile.ognRewardAmount;

            // Only the non-rewarded instance starts the tracker, so one launch event is sent per
            // plain Init instead of one per group.
            if (!isRewarded && !string.IsNullOrEmpty(targetPValue))
            {
                ogn = ognsdk.OGN.initOGN(targetpKey, targetPValue);
                ogn.sendEvent(ognsdk.Event.GAME_LAUNCHED);
            }

			if (!initAdcolonyDone) {
                // Initialize AdColony
                Dictionary<string, string> ADnetworks = new Dictionary<string, string>();
                // Packs the network config as version, app ID, ad ID and rewarded ad ID separated
                // by pipes, e.g. IDs "A", "B", "C" give "1.0.0|A|B|C".
                ADnetworks.Add("ADCOLONY", "1.0.0" + "|" + acAppID + "|" + acAdID 
                    + "|" + acRwdAdID);

                AdMarvelUtils.Initialize(ADnetworks);

				initAdcolonyDone = true;
			} 
		}

        /// <summary>
        /// Reports the exit to the tracker if one was started.
        /// </summary>
        void OnApplicationQuit()
        {
            if (ogn != null)
            {
                ogn.sendEvent(ognsdk.Event.GAME_EXITED);
            }

        }
        void OnApplicationPause(bool paused)
        {
            if (ogn != null)
            {
                // Defaults to resumed and switches to paused only when paused is true, so each
                // pause change sends exactly one of the two events.
                ognsdk.Event ognEvent = ognsdk.Event.GAME_RESUMED;
                if (paused)
                {
                    ognEvent = ognsdk.Event.GAME_PAUSED;
                }
                ogn.sendEvent(ognEvent);
            }
        }

		public override void CacheAd() {

			// Passing true discards any earlier interstitial, so every cache call starts from a
			// new SDK object.
			AdMarvelInterstitial admarvelInterstitial = GetAdMarvelInterstitialManager(true);

			// Stays true until the received or failed event clears it.
			loadingAd = true;

			Dictionary<string, string> customParams = new Dictionary<string, string>();
            customParams.Add(targetpKey, targetPValue);

            if (isRewarded)
            {
                Dictionary<string, string> customRewardParams = new Dictionary<string, string>();
                // Extra parameters sent only for rewarded requests; the result comes back through
                // HandleAdMarvelRewardAdResult.
                customRewardParams.Add("Reward", "Coins");
                admarvelInterstitial.RequestRewardInterstitial(customParams, patnerID, siteId, customRewardParams);
            }
            else
            {
                admarvelInterstitial.RequestNewInterstitialAd(customParams, patnerID, siteId);
            }
		}

		public override void ShowAd() {
            // Passing false reuses the interstitial built by CacheAd; if none exists yet, a new
            // one is created and displayed without a request having been made.
            GetAdMarvelInterstitialManager(false).DisplayInterstitial();
			// Both flags are cleared at once, so the provider reports no ad until CacheAd is
			// called again.
			loadingAd = false;
			hasAd = false;
		}

		public override string GetName() {
			return "admarvel";
		}

		/// <summary>
		/// Only checks that a site ID was configured, not that an ad is loaded.
		/// </summary>
		public override bool IsAvailable() {
            if (isRewarded)
            {
                return !string.IsNullOrEmpty(rwdsiteId);
            }
			return !string.IsNullOrEmpty(siteId);
		}

        /// <summary>
        /// Returns the current interstitial, replacing it first when newRequest is true, and
        /// guarantees each handler is attached exactly once to the object returned.
        /// </summary>
        private AdMarvelAndroidAds.AdMarvelInterstitial GetAdMarvelInterstitialManager(bool newRequest)
        {
            if (interstitial != null && newRequest)
            {
                // Unsubscribe from all events
                interstitial.AdMarvelInterstitialAdClicked -= HandleAdMarvelInterstitialAdClicked;
                // All twelve handlers are detached before Destroy so the discarded object can no
                // longer call into this instance.
                interstitial.AdMarvelInterstitialAdFailedToReceived -= HandleAdMarvelInterstitialAdFailedToReceived;
                interstitial.AdMarvelInterstitialAdClosed -= HandleAdMarvelInterstitialAdClosed;
                interstitial.AdMarvelInterstitialAdReceived -= HandleAdMarvelInterstitialAdReceived;
                interstitial.AdMarvelInterstitialAdRequested -= HandleAdMarvelInterstitialAdRequested;
                interstitial.AdmarvelActivityLaunched -= HandleAdmarvelActivityLaunched;
                interstitial.AdMarvelVideoActivityLaunched -= HandleAdMarvelVideoActivityLaunched;
                interstitial.AdMarvelInterstitialAdDisplayed -= HandleAdMarvelInterstitialAdDisplayed;
                interstitial.onAudioStart -= HandleonAudioStart;
                interstitial.onAudioStop -= HandleonAudioStop;
                interstitial.onAdMarvelVideoEvent -= HandleonAdMarvelVideoEvent;
                interstitial.AdMarvelRewardAdResult -= HandleAdMarvelRewardAdResult;

                interstitial.Destroy();
                interstitial = null;
            }

            if (interstitial == null)
            {
                // Subscribes the same twelve handlers removed above, keeping the two lists in
                // step; adding a handler here needs a matching removal.
                interstitial = new AdMarvelInterstitial();
                // Subscribe to events
                interstitial.AdMarvelInterstitialAdClicked += HandleAdMarvelInterstitialAdClicked;
                interstitial.AdMarvelInterstitialAdFailedToReceived += HandleAdMarvelInterstitialAdFailedToReceived;
                interstitial.AdMarvelInterstitialAdClosed += HandleAdMarvelInterstitialAdClosed;
                interstitial.AdMarvelInterstitialAdReceived += HandleAdMarvelInterstitialAdReceived;
                interstitial.AdMarvelInterstitialAdRequested += HandleAdMarvelInterstitialAdRequested;
                interstitial.AdmarvelActivityLaunched += HandleAdmarvelActivityLaunched;
                interstitial.AdMarvelVideoActivityLaunched += HandleAdMarvelVideoActivityLaunched;
                interstitial.AdMarvelInterstitialAdDisplayed += HandleAdMarvelInterstitialAdDisplayed;
                interstitial.onAudioStart += HandleonAudioStart;
                interstitial.onAudioStop += HandleonAudioStop;
                interstitial.onAdMarvelVideoEvent += HandleonAdMarvelVideoEvent;
                interstitial.AdMarvelRewardAdResult += HandleAdMarvelRewardAdResult;
            }
            return interstitial;
        }

		void HandleAdMarvelInterstitialAdRequested (object sender, System.EventArgs e)
		{
			print ("HandleAdMarvelInterstitialAdRequested event received.");
			makeToast("onInterstitialAdRequested");
		}
		
		void HandleAdMarvelInterstitialAdReceived (object sender, System.EventArgs e)
		{
			print ("HandleAdMarvelInterstitialAdReceived event received.");
			// Marks the provider ready to show and ends the loading state begun in CacheAd.
			hasAd = true;
			loadingAd = false;
			makeToast("onInterstitialAdReceived");
		}
		
		void HandleAdMarvelInterstitialAdClosed (object sender, System.EventArgs e)
		{
			print ("HandleAdMarvelInterstitialAdClosed event received.");
			makeToast("onInterstitialAdClosed");
		}
		
		void HandleAdMarvelInterstitialAdFailedToReceived (object sender, AdMarvelInterstitialAdFailedToReceive args)
		{
			print ("HandleAdMarvelInterstitialAdFailedToReceived event received with message: " + args.Message);
			// Clears both flags so the caller can see the failure and try CacheAd again.
			hasAd = false;
			loadingAd = false;
			makeToast(
				"onInterstitialAdFailedToReceived");
		}
		
		void HandleAdMarvelInterstitialAdClicked (object sender, System.EventArgs e)
		{
			print ("HandleAdMarvelInterstitialAdClicked event received.");
			makeToast("onInterstitialAdClicked");
		}
		
		void HandleAdmarvelActivityLaunched (object sender, AdMarvelInterstitialObjectEvent args)
		{
			print ("HandleAdmarvelActivityLaunched event received.");
			makeToast(
				"onAdmarvelActivityLaunched");
		}
		
		void HandleAdMarvelInterstitialAdDisplayed (object sender, System.EventArgs e)
		{
			print ("HandleAdMarvelInterstitialAdDisplayed event received.");
			makeToast(
				"onAdMarvelInterstitialAdDisplayed");
		}
		
		void HandleAdMarvelVideoActivityLaunched (object sender, AdMarvelInterstitialObjectEvent args)
		{
			print ("HandleAdMarvelVideoActivityLaunched event received.");
			makeToast(
				"onAdMarvelVideoActivityLaunched");
		}

        void HandleAdMarvelRewardAdResult(object sender, AdMarvelRewardAdResultEvent args)
        {
            // The reward is paid only on a successful result; an incomplete view pays nothing.
            if (args.isSuccess)
            {
                makeToast("reward!!");
                // Pays the amount loaded from the build profile in Init.
                Reward(rewardAmount);
            }
            else
            {
                makeToast("HandleAdMarvelRewardAdResult - incomplete");
            }
        }
		
		void HandleonAudioStart (object sender, System.EventArgs e)
		{
			print ("HandleonAudioStart event received.");
			makeToast("HandleonAudioStart");
		}
		
		void HandleonAudioStop (object sender, System.EventArgs e)
		{
			print ("HandleonAudioStop event received.");
			makeToast("HandleonAudioStop");
            
		}
		
		void HandleonAdMarvelVideoEvent (object sender, AdMarvelVideoEvent args)
		{
			// Custom parameters may be absent, so the event name is printed only when they exist;
			// the event type itself is always printed.
			if (args.customEventParams != null) { 
				print ("HandleonAdMarvelVideoEvent - CUSTOM-: " + args.customEventParams ["eventName"]);
			}
			print ("HandleonAdMarvelVideoEvent" + args.adMarvelVideoEvent.ToString ());
            makeToast("HandleonAdMarvelVideoEvent: " + args.adMarvelVideoEvent.ToString());
		}

		public static void makeToast(string toast) {
		}
	}
}
