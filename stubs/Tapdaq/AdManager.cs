// Stands in for the Tapdaq ads SDK (AdManager, TDCallbacks, TDAdEvent, TDAdError): placements load at once; showing one closes it at once.
using System;
using System.Collections.Generic;

namespace Tapdaq
{
    public class TDAdError
    {
    }

    public class TDAdEvent
    {
        public string adType;
        public string tag;

        public TDAdEvent(string adType, string tag)
        {
            this.adType = adType;
            this.tag = tag;
        }

        public bool IsInterstitialEvent()
        {
            return adType == AdManager.InterstitialType;
        }

        public bool IsVideoEvent()
        {
            return adType == AdManager.VideoType;
        }
    }

    public static class TDCallbacks
    {
        public static event Action TapdaqConfigLoaded;
        public static event Action<TDAdError> TapdaqConfigFailedToLoad;
        public static event Action<TDAdEvent> AdAvailable;
        public static event Action<TDAdEvent> AdClosed;

        internal static void RaiseConfigLoaded()
        {
            if (TapdaqConfigLoaded != null)
            {
                TapdaqConfigLoaded();
            }
        }

        internal static void RaiseAdAvailable(TDAdEvent e)
        {
            if (AdAvailable != null)
            {
                AdAvailable(e);
            }
        }

        internal static void RaiseAdClosed(TDAdEvent e)
        {
            if (AdClosed != null)
            {
                AdClosed(e);
            }
        }
    }

    public static class AdManager
    {
        internal const string InterstitialType = "INTERSTITIAL";
        internal const string VideoType = "VIDEO";

        // Loaded placements, keyed by ad type and tag.
        private static readonly HashSet<string> sLoaded = new HashSet<string>();

        private static string Key(string adType, string tag)
        {
            return adType + "/" + tag;
        }

        /// <summary>The stand-in has no remote config to fetch, so the config counts as loaded at once.</summary>
        public static void Init()
        {
            UnityEngine.Debug.Log("[Tapdaq] Init");
            TDCallbacks.RaiseConfigLoaded();
        }

        public static void OnApplicationPause(bool isPaused)
        {
        }

        public static void LoadInterstitial(string tag)
        {
            Load(InterstitialType, tag);
        }

        public static void LoadVideo(string tag)
        {
            Load(VideoType, tag);
        }

        public static bool IsInterstitialReady(string tag)
        {
            return sLoaded.Contains(Key(InterstitialType, tag));
        }

        public static bool IsVideoReady(string tag)
        {
            return sLoaded.Contains(Key(VideoType, tag));
        }

        public static void ShowInterstitial(string tag)
        {
            Show(InterstitialType, tag);
        }

        public static void ShowVideo(string tag)
        {
            Show(VideoType, tag);
        }

        private static void Load(string adType, string tag)
        {
            // Loading succeeds at once and raises AdAvailable inside this call, where the real SDK
            // fetches the ad over the network and reports it later.
            sLoaded.Add(Key(adType, tag));
            UnityEngine.Debug.Log("[Tapdaq] loaded " + adType + " " + tag);
            TDCallbacks.RaiseAdAvailable(new TDAdEvent(adType, tag));
        }

        private static void Show(string adType, string tag)
        {
            // No ad is displayed: a loaded placement is used up and AdClosed fires at once, where
            // the real SDK reports closing only when the user dismisses the ad.
            if (!sLoaded.Remove(Key(adType, tag)))
            {
                return;
            }
            UnityEngine.Debug.Log("[Tapdaq] showed " + adType + " " + tag);
            TDCallbacks.RaiseAdClosed(new TDAdEvent(adType, tag));
        }
    }
}
