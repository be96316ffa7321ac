// Stand-in for the Unity AssetBundleManager sample's helper (namespace AssetBundles, class Utility):
// the platform folder name the bundles are built into. This build stands in for the Android player.
namespace AssetBundles
{
    public class Utility
    {
        /// <summary>The bundle folder name for the running platform: "Android" (the one platform built here).</summary>
        public static string GetPlatformName()
        {
            return "Android";
        }
    }
}
