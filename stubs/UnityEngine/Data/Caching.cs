// Stand-in for UnityEngine.Caching: the asset bundle cache, kept as files under
// Application.persistentDataPath/UnityCache/<bundle>/<hash>/<bundle> (with the bundle's "<bundle>.assets"
// folder beside it). A bundle is known by the last part of its URL or name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Caching also manages several caches, expiration and a disk-space limit; this stub
    /// keeps none of that and has only the members shown.
    /// </summary>
    public static class Caching
    {
        /// <summary>
        /// Always true in this stub; in Unity it reports whether the cache system is ready for use.
        /// </summary>
        public static bool ready { get { return true; } }


        internal static string Root { get { return Path.Combine(Application.persistentDataPath, "UnityCache"); } }

        /// <summary>The cache's name for a bundle: the last part of its URL (or name), without query.</summary>
        internal static string NameOf(string urlOrName)
        {
            if (string.IsNullOrEmpty(urlOrName)) return "";
            int cut = urlOrName.IndexOfAny(new[] { '?', '#' });
            var path = (cut >= 0 ? urlOrName.Substring(0, cut) : urlOrName).Replace('\\', '/').TrimEnd('/');
            int slash = path.LastIndexOf('/');
            return Networking.UnityWebRequest.UnEscapeURL(slash >= 0 ? path.Substring(slash + 1) : path);
        }

        static string Folder(string name) { return Path.Combine(Root, NameOf(name)); }

        internal static string BundlePath(string name, Hash128 hash)
        {
            var n = NameOf(name);
            return Path.Combine(Root, n, hash.ToString(), n);
        }

        public static bool IsVersionCached(string url, Hash128 hash)
        {
            return hash.isValid && File.Exists(BundlePath(url, hash));
        }

        public static void GetCachedVersions(string assetBundleName, List<Hash128> outCachedVersions)
        {
            if (outCachedVersions == null) throw new ArgumentNullException("outCachedVersions");
            outCachedVersions.Clear();
            var folder = Folder(assetBundleName);
            if (!Directory.Exists(folder)) return;
            foreach (var dir in Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal))
            {
                var hash = Hash128.Parse(Path.GetFileName(dir));
                if (hash.isValid && hash.ToString() == Path.GetFileName(dir) && File.Exists(BundlePath(assetBundleName, hash)))
                    outCachedVersions.Add(hash);
            }
        }

        public static bool ClearOtherCachedVersions(string assetBundleName, Hash128 hash)
        {
            var folder = Folder(assetBundleName);
            if (!Directory.Exists(folder)) return true;
            bool ok = true;
            foreach (var dir in Directory.GetDirectories(folder))
                if (Path.GetFileName(dir) != hash.ToString()) ok &= Delete(dir);
            return ok;
        }

        static bool Delete(string dir)
        {
            try { Directory.Delete(dir, true); return true; }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }

        /// <summary>Keeps a downloaded bundle and the files beside it; the bundle file is written last.</summary>
        internal static string Store(string name, Hash128 hash, byte[] bundle, IDictionary<string, byte[]> sideFiles)
        {
            var path = BundlePath(name, hash);
            var dir = Path.GetDirectoryName(path);
            Directory.CreateDirectory(dir);
            if (sideFiles != null)
                foreach (var f in sideFiles)
                {
                    var target = Path.Combine(path + ".assets", f.Key.Replace('/', Path.DirectorySeparatorChar));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.WriteAllBytes(target, f.Value);
                }
            var temp = path + ".part";
            File.WriteAllBytes(temp, bundle);
            File.Move(temp, path, true);
            return path;
        }
    }
}
