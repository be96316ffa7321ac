// Stand-in for UnityEngine.Networking.DownloadHandlerAssetBundle and UnityWebRequestAssetBundle: the bytes
// fetched over HTTP are the bundle file (see Data/AssetBundle.cs); the text assets it lists are fetched from
// "<url>.assets/<asset>". With a version hash the bundle is kept in Caching and later read from there
// without going to the network. The AssetBundle itself is made when first asked for (GetContent).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        readonly string bundleUrl;
        readonly Hash128 hash;
        readonly uint crc;
        readonly Dictionary<string, byte[]> sideFiles = new Dictionary<string, byte[]>();
        bool fromCache;
        string cachedPath;
        bool built;
        AssetBundle bundle;

        public DownloadHandlerAssetBundle(string url, uint crc)
        {
            bundleUrl = url;
            this.crc = crc;
        }

        public DownloadHandlerAssetBundle(string url, Hash128 hash, uint crc)
        {
            bundleUrl = url;
            this.hash = hash;
            this.crc = crc;
        }

        public DownloadHandlerAssetBundle(string url, uint version, uint crc) : this(url, new Hash128(0u, 0u, 0u, version), crc) { }

        public AssetBundle assetBundle
        {
            get
            {
                if (!built && isDone)
                {
                    built = true;
                    bundle = Build();
                }
                return bundle;
            }
        }

        public static AssetBundle GetContent(UnityWebRequest www)
        {
            return GetCheckedDownloader<DownloadHandlerAssetBundle>(www).assetBundle;
        }

        protected override byte[] GetData() { throw new NotSupportedException("Raw data access is not supported for asset bundles"); }

        protected override string GetText() { throw new NotSupportedException("String access is not supported for asset bundles"); }

        string CacheName { get { return Caching.NameOf(bundleUrl ?? sourceUrl); } }

        internal override bool TryAnswerLocally(UnityWebRequest request)
        {
            if (!hash.isValid || !Caching.IsVersionCached(CacheName, hash)) return false;
            fromCache = true;
            cachedPath = Caching.BundlePath(CacheName, hash);
            return true;
        }

        /// <summary>
        /// Unlike Unity, where the downloaded bundle file already holds its assets, each text entry
        /// listed in the body is fetched here as a separate file, one after another. Backslashes
        /// become slashes, each path segment is URL-escaped and the query is dropped, so entry "a\b
        /// c.txt" is read from "&lt;bundle path&gt;.assets/a/b%20c.txt". A fetch that gives null
        /// leaves that entry out of sideFiles.
        /// </summary>
        internal override async Task AfterDownloadAsync(Uri from, byte[] body, CancellationToken token)
        {
            foreach (var entry in AssetBundle.TextEntries(body))
            {
                var path = string.Join("/", entry.Replace('\\', '/').Split('/').Select(Uri.EscapeDataString));
                var bytes = await UnityWebRequest.FetchBytesAsync(new Uri(from.GetLeftPart(UriPartial.Path) + ".assets/" + path), token).ConfigureAwait(false);
                if (bytes != null) sideFiles[entry] = bytes;
            }
        }

        protected override void CompleteContent()
        {
            var body = base.GetData();
            if (fromCache || body == null || !succeeded || !hash.isValid) return;
            try { cachedPath = Caching.Store(CacheName, hash, body, sideFiles); }
            catch (System.IO.IOException e) { Debug.LogWarning("Could not cache AssetBundle '" + CacheName + "': " + e.Message); }
        }

        AssetBundle Build()
        {
            if (cachedPath != null && System.IO.File.Exists(cachedPath)) return AssetBundle.LoadFromFile(cachedPath, crc);
            var body = base.GetData();
            if (body == null || !succeeded) return null;
            Uri source;
            string beside = Uri.TryCreate(sourceUrl ?? bundleUrl, UriKind.Absolute, out source) && source.IsFile ? source.LocalPath + ".assets" : null;
            return AssetBundle.Open(body, crc, CacheName, beside, sideFiles);
        }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) { return UnityWebRequest.GetAssetBundle(uri); }

        public static UnityWebRequest GetAssetBundle(Uri uri) { return UnityWebRequest.GetAssetBundle(uri.AbsoluteUri); }

        public static UnityWebRequest GetAssetBundle(string uri, uint crc) { return UnityWebRequest.GetAssetBundle(uri, crc); }

        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc) { return UnityWebRequest.GetAssetBundle(uri, hash, crc); }

        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc) { return UnityWebRequest.GetAssetBundle(uri, version, crc); }
    }
}
