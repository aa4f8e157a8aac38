// Stand-in for the ad and analytics SDK's SimpleAPI, LordaRel and ognsdk parts that the game calls:
// no network. SimpleAPI hands each call to the ad provider in the loaded scenes, initialized once
// with the settings the host read from its plain settings file; analytics events are logged.
using System;
using System.Collections.Generic;
using System.IO;
using LordaRel;
using UnityEngine;

public static class SimpleAPI
{
    private static readonly HashSet<AdProviderBase> initialized = new HashSet<AdProviderBase>();

    /// <summary>
    /// The first provider in the loaded scenes, initialized with CxApi.Settings on first use.
    /// </summary>
    private static AdProviderBase Provider()
    {
        AdProviderBase provider = UnityEngine.Object.FindObjectOfType<AdProviderBase>();
        if (provider != null && initialized.Add(provider))
            provider.Init(CxApi.Settings);
        return provider != null && provider.IsAvailable() ? provider : null;
    }

    public static void CacheAd()
    {
        AdProviderBase provider = Provider();
        if (provider != null && !provider.hasAd && !provider.loadingAd)
            provider.CacheAd();
    }

    public static bool IsAdCached()
    {
        AdProviderBase provider = Provider();
        return provider != null && provider.hasAd;
    }

    public static void ShowAd()
    {
        AdProviderBase provider = Provider();
        if (provider != null)
            provider.ShowAd();
    }

    public static void ShowGetMoreGames()
    {
        Console.WriteLine("More games: the publisher's other games are shown.");
    }

    public static void QuitGame()
    {
        Application.Quit();
    }
}

namespace LordaRel
{
    public static class CxApi
    {
        public static Settings Settings = new Settings();
    }

    /// <summary>
    /// The build's ad settings, read from lines of "name = value"; "flags" lists build flags.
    /// </summary>
    public class Settings
    {
        public BuildProfile BuildProfile = new BuildProfile();
        private string appID = string.Empty;
        private readonly HashSet<string> buildFlags = new HashSet<string>();

        public static Settings Read(string file, IEnumerable<string> extraFlags)
        {
            Settings settings = new Settings();
            foreach (string line in File.ReadAllLines(file))
            {
                int split = line.IndexOf('=');
                if (line.TrimStart().StartsWith("#") || split < 0)
                    continue;
                string key = line.Substring(0, split).Trim(), value = line.Substring(split + 1).Trim();
                if (key == "appID")
                    settings.appID = value;
                else if (key == "flags")
                    settings.buildFlags.UnionWith(value.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries));
                else if (key == "ognRewardAmount")
                    settings.BuildProfile.ognRewardAmount = int.Parse(value);
                else
                    typeof(BuildProfile).GetField(key).SetValue(settings.BuildProfile, value);
            }
            settings.buildFlags.UnionWith(extraFlags);
            return settings;
        }

        public bool HasBuildFlag(string flag) { return buildFlags.Contains(flag); }

        public string GetAppID() { return appID; }
    }

    public class BuildProfile
    {
        public string admarvelPartnerID = string.Empty;
        public string admarvelSiteID = string.Empty;
        public string admarvelRewardedSiteID = string.Empty;
        public string admarvelBannerSiteID = string.Empty;
        public string ognValueKey = string.Empty;
        public string adcolonyAppId = string.Empty;
        public string adcolonyAdId = string.Empty;
        public string adcolonyRwdAdId = string.Empty;
        public int ognRewardAmount = 100;
    }

    public abstract class AdProviderBase : MonoBehaviour
    {
        /// <summary>
        /// Coins granted by rewarded ads in this run.
        /// </summary>
        public static int Coins;

        public bool loadingAd;
        public bool hasAd;

        public abstract void Init(Settings sett, bool rewardedGroup = false);
        public abstract void CacheAd();
        public abstract void ShowAd();
        public abstract string GetName();
        public abstract bool IsAvailable();

        public void Reward(int amount)
        {
            Coins += amount;
        }
    }
}

namespace ognsdk
{
    public enum Event
    {
        GAME_LAUNCHED,
        GAME_EXITED,
        GAME_PAUSED,
        GAME_RESUMED
    }

    public class OGN
    {
        private readonly string key;
        private readonly string value;

        private OGN(string key, string value)
        {
            this.key = key;
            this.value = value;
        }

        public static OGN initOGN(string key, string value) { return new OGN(key, value); }

        public void sendEvent(Event ognEvent)
        {
            Debug.Log("OGN event " + ognEvent + " (" + key + "=" + value + ")");
        }
    }
}
