// Stand-in for the AdMarvel Android ads plug-in: no network. A request is always filled (Requested,
// then Received), a display is Displayed, then Closed; a rewarded video's result comes only from a
// test's own call to RaiseRewardResult.
using System;
using System.Collections.Generic;

namespace AdMarvelAndroidAds
{
    public class AdMarvelInterstitialAdFailedToReceive : EventArgs
    {
        public string Message = string.Empty;
    }

    public class AdMarvelInterstitialObjectEvent : EventArgs { }

    public class AdMarvelVideoEvent : EventArgs
    {
        public string adMarvelVideoEvent = string.Empty;
        public Dictionary<string, string> customEventParams;
    }

    public class AdMarvelRewardAdResultEvent : EventArgs
    {
        public bool isSuccess;
    }

    public static class AdMarvelUtils
    {
        /// <summary>
        /// The video networks need no setting up here.
        /// </summary>
        public static void Initialize(Dictionary<string, string> adNetworks) { }
    }

    public class AdMarvelInterstitial
    {
        /// <summary>
        /// The interstitial made last, for a test to raise a reward result on.
        /// </summary>
        public static AdMarvelInterstitial Last { get; private set; }

        private string siteId;

        public event EventHandler AdMarvelInterstitialAdClicked;
        public event EventHandler<AdMarvelInterstitialAdFailedToReceive> AdMarvelInterstitialAdFailedToReceived;
        public event EventHandler AdMarvelInterstitialAdClosed;
        public event EventHandler AdMarvelInterstitialAdReceived;
        public event EventHandler AdMarvelInterstitialAdRequested;
        public event EventHandler<AdMarvelInterstitialObjectEvent> AdmarvelActivityLaunched;
        public event EventHandler<AdMarvelInterstitialObjectEvent> AdMarvelVideoActivityLaunched;
        public event EventHandler AdMarvelInterstitialAdDisplayed;
        public event EventHandler onAudioStart;
        public event EventHandler onAudioStop;
        public event EventHandler<AdMarvelVideoEvent> onAdMarvelVideoEvent;
        public event EventHandler<AdMarvelRewardAdResultEvent> AdMarvelRewardAdResult;

        public AdMarvelInterstitial()
        {
            Last = this;
        }

        public void RequestNewInterstitialAd(Dictionary<string, string> customParams, string partnerId, string siteId)
        {
            this.siteId = siteId;
            Raise(AdMarvelInterstitialAdRequested);
            Raise(AdMarvelInterstitialAdReceived);
        }

        public void RequestRewardInterstitial(Dictionary<string, string> customParams, string partnerId, string siteId, Dictionary<string, string> rewardParams)
        {
            RequestNewInterstitialAd(customParams, partnerId, siteId);
        }

        public void DisplayInterstitial()
        {
            Console.WriteLine("Ad: an interstitial of site " + siteId + " is shown and closed.");
            Raise(AdMarvelInterstitialAdDisplayed);
            Raise(AdMarvelInterstitialAdClosed);
        }

        public void RaiseRewardResult(bool success)
        {
            if (AdMarvelRewardAdResult != null)
                AdMarvelRewardAdResult(this, new AdMarvelRewardAdResultEvent { isSuccess = success });
        }

        public void Destroy() { }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
