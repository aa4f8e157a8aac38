/*
 * Controls when interstitial ads and the more-games screen are shown through SimpleAPI, based on
 * build flags read once on wake-up. An ad can be shown once from the main menu, on every fourth
 * game over, or when a pending ad is flagged and the scene named TheCity loads. Every show path
 * goes through ShowInterstitial, which does nothing when ads are disabled.
 */
using ZalvaTor.Core.Managers;
using LordaRel;
using UnityEngine;

namespace OpenCity.Management
{
    public class AdManager : Manager<AdManager>
    {
        private const int gameOverAdInterval = 4;
        /// <summary>
        /// Static, so the main-menu flag and the game-over count outlive any single manager
        /// instance and carry across scene loads.
        /// </summary>
        private static bool mainMenuAdShown;
        private static int gameOverCount;
        private bool isInterstitialPending;
        private static bool isInitialized;

        /// <summary>
        /// Set from outside and consumed the next time the TheCity scene loads.
        /// </summary>
        public static bool IsAdPending { get; set; }

        public bool AdsEnabled { get; set; }
        public bool CrossPromotionsEnabled { get; private set; }
        public bool GmgEnabled { get; private set; }

        protected override void AwakeManager()
        {
            InitializeSettings();

            Debug.Log("Ads " + (AdsEnabled ? "enabled" : "disabled") + ".");

            if (AdsEnabled)
            {
                CacheInterstitial();
            }
        }

        /// <summary>
        /// Unity calls this after a scene loads. The flag is cleared before showing, so a pending
        /// ad is shown only once.
        /// </summary>
        private void OnLevelWasLoaded(int level)
        {
            string levelName = Application.loadedLevelName;

            if (levelName.Equals("TheCity") && IsAdPending)
            {
                IsAdPending = false;
                ShowInterstitial();
            }
        }

        public void CacheInterstitial()
        {
            if (!AdsEnabled)
            {
                return;
            }

            Debug.Log("Caching ad...");
            SimpleAPI.CacheAd();
        }

        public bool IsAdCached()
        {
            return SimpleAPI.IsAdCached();
        }

        public void ShowMainMenuAd()
        {
            if (mainMenuAdShown || !AdsEnabled)
            {
                return;
            }

            ShowInterstitial();

            // Set only after a show, so the main-menu ad appears at most once while this static
            // flag lives.
            mainMenuAdShown = true;
            Debug.Log("Showing main menu ad...");
        }

        public void ShowMoreGames()
        {
            if (!GmgEnabled)
            {
                return;
            }

            SimpleAPI.ShowGetMoreGames();
        }

        public void ShowInterstitial()
        {
            if (!AdsEnabled)
            {
                return;
            }

            Debug.Log("Showing ad...");
            SimpleAPI.ShowAd();
        }

        public void RegisterGameOver()
        {
            // The count rises before the comparison. Example: calls one to three show nothing, and
            // the fourth shows an ad and resets the count to zero, whether or not ads are enabled.
            if (++gameOverCount >= gameOverAdInterval)
            {
                ShowInterstitial();
                gameOverCount = 0;
            }
        }

        [ContextMenu("Clear all user data")]
        public void ClearData()
        {
            PlayerPrefs.DeleteAll();
        }

        private void InitializeSettings()
        {
            // Everything starts enabled, and each build flag turns off one feature.
            AdsEnabled = true;
            CrossPromotionsEnabled = true;
            GmgEnabled = true;

            if (CxApi.Settings.HasBuildFlag("no-promo"))
            {
                CrossPromotionsEnabled = false;
            }

            if (CxApi.Settings.HasBuildFlag("no-gmg"))
            {
                GmgEnabled = false;
            }

            if (CxApi.Settings.HasBuildFlag("no-ads"))
            {
                AdsEnabled = false;
            }
        }
    }
}
