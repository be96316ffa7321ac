// Stand-in for the Appodeal Unity plugin (2.x API): AppodealAds.Unity.Api (Appodeal, UserSettings) and
// AppodealAds.Unity.Common (IRewardedVideoAdListener). No ad network: initialize with any non-empty app
// key "loads" a rewarded video at once (isLoaded answers true; the listener hears onRewardedVideoLoaded on
// the next frame). show(REWARDED_VIDEO) "plays" it over the following frames: onRewardedVideoShown, then
// onRewardedVideoFinished(amount, name) and onRewardedVideoClosed(true), then the next video is loaded.
// The reward given is the placement's setting, Appodeal.StandInRewardAmount / StandInRewardName.
using System.Collections;
using AppodealAds.Unity.Common;
using PluginStandIns;
using UnityEngine;

namespace AppodealAds.Unity.Common
{
    public interface IRewardedVideoAdListener
    {
        void onRewardedVideoLoaded(bool precache);
        void onRewardedVideoFailedToLoad();
        void onRewardedVideoShown();
        void onRewardedVideoFinished(double amount, string name);
        void onRewardedVideoClosed(bool finished);
        void onRewardedVideoExpired();
    }
}

namespace AppodealAds.Unity.Api
{
    public class Appodeal
    {
        public const int NONE = 0;
        public const int INTERSTITIAL = 3;
        public const int BANNER = 4;
        public const int REWARDED_VIDEO = 128;

        /// <summary>The reward the rewarded-video placement is set up to give (stand-in setting).</summary>
        public static double StandInRewardAmount = 1;
        public static string StandInRewardName = "reward";

        static string appKey;
        static int initializedTypes;
        static bool testing;
        static bool locationCheckDisabled;
        static IRewardedVideoAdListener rewardedListener;
        static bool rewardedLoaded;
        static bool rewardedShowing;
        static int generation;
        internal static string userId;

        public static void disableLocationPermissionCheck()
        {
            // In this stub this only changes the initialize log line, whereas the Appodeal plugin
            // stops the SDK from checking for location permission.
            locationCheckDisabled = true;
        }

        public static void setTesting(bool test)
        {
            // In this stub this only adds "(test mode)" to the initialize log, whereas the
            // Appodeal plugin switches the SDK to test ads.
            testing = test;
        }

        public static void initialize(string appKey, int adTypes)
        {
            if (string.IsNullOrEmpty(appKey))
            {
                Debug.LogError("[Appodeal] initialize: the app key is empty");
                return;
            }
            Appodeal.appKey = appKey;
            initializedTypes |= adTypes;
            Debug.Log("[Appodeal] initialized for " + TypeNames(adTypes) + (testing ? " (test mode)" : "") +
                (locationCheckDisabled ? ", no location check" : ""));
            if ((adTypes & REWARDED_VIDEO) == REWARDED_VIDEO && !rewardedLoaded && !rewardedShowing) LoadRewardedVideo();
        }

        public static bool isInitialized(int adTypes)
        {
            return appKey != null && (initializedTypes & adTypes) == adTypes;
        }

        public static void setRewardedVideoCallbacks(IRewardedVideoAdListener listener)
        {
            rewardedListener = listener;
        }

        /// <summary>True when an ad of every asked type is ready to show (only rewarded videos are ever loaded here).</summary>
        public static bool isLoaded(int adTypes)
        {
            if (adTypes == NONE || !isInitialized(adTypes)) return false;
            return adTypes == REWARDED_VIDEO && rewardedLoaded && !rewardedShowing;
        }

        /// <summary>Shows a loaded rewarded video; false when none is ready.</summary>
        public static bool show(int adTypes)
        {
            if ((adTypes & REWARDED_VIDEO) != REWARDED_VIDEO || !isLoaded(REWARDED_VIDEO))
            {
                Debug.Log("[Appodeal] show " + TypeNames(adTypes) + ": no ad loaded");
                return false;
            }
            rewardedLoaded = false;
            rewardedShowing = true;
            PluginRunner.Run(PlayRewardedVideo(generation));
            return true;
        }

        static IEnumerator PlayRewardedVideo(int started)
        {
            yield return null;
            if (started != generation) yield break;
            Debug.Log("[Appodeal] rewarded video shown" + (userId != null ? " to user " + userId : ""));
            if (rewardedListener != null) rewardedListener.onRewardedVideoShown();
            yield return null;
            if (started != generation) yield break;
            double amount = StandInRewardAmount;
            string name = StandInRewardName;
            Debug.Log("[Appodeal] rewarded video finished: " + amount + " " + name);
            if (rewardedListener != null) rewardedListener.onRewardedVideoFinished(amount, name);
            rewardedShowing = false;
            if (rewardedListener != null) rewardedListener.onRewardedVideoClosed(true);
            LoadRewardedVideo();
        }

        static void LoadRewardedVideo()
        {
            rewardedLoaded = true;
            int loaded = generation;
            PluginRunner.NextFrame(() =>
            {
                if (loaded == generation && rewardedLoaded && rewardedListener != null) rewardedListener.onRewardedVideoLoaded(false);
            });
        }

        static string TypeNames(int adTypes)
        {
            if (adTypes == NONE) return "NONE";
            var names = new System.Collections.Generic.List<string>();
            if ((adTypes & REWARDED_VIDEO) == REWARDED_VIDEO) names.Add("REWARDED_VIDEO");
            if ((adTypes & INTERSTITIAL) == INTERSTITIAL) names.Add("INTERSTITIAL");
            if ((adTypes & BANNER) == BANNER) names.Add("BANNER");
            return names.Count == 0 ? adTypes.ToString() : string.Join("|", names);
        }

        internal static void ResetStandIn()
        {
            generation++;
            appKey = null;
            initializedTypes = 0;
            testing = false;
            locationCheckDisabled = false;
            rewardedListener = null;
            rewardedLoaded = false;
            rewardedShowing = false;
            userId = null;
            StandInRewardAmount = 1;
            StandInRewardName = "reward";
        }
    }

    public class UserSettings
    {
        public UserSettings setUserId(string id)
        {
            Appodeal.userId = string.IsNullOrEmpty(id) ? null : id;
            return this;
        }
    }
}
