// The game server stand-in: the asset server's files for the download step. The client asks for
// <ASSET_SERVER>Assets/StreamingAssets/<platform>/<bundle> (the manifest is the bundle named after the
// platform) and for the text assets beside a bundle, <bundle>.assets/<asset>. A path is looked up under the
// asset folder as it stands, or without its "Assets/", "Assets/StreamingAssets/" or
// "Assets/StreamingAssets/<platform>/" head, so the folder may be any of those levels. Bundles are the plain
// JSON files of the engine stand-in (stubs/UnityEngine/Data/AssetBundle.cs). When a folder holds no manifest
// file, the manifest is made from the bundles in it, each hashed with the files beside it; a "<name>.assets"
// folder without its bundle file gets one that lists the folder's files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    sealed class AssetFiles
    {
        readonly string root;

        public AssetFiles(string folder)
        {
            root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
        }

        /// <summary>The bytes served for a URL path, or null.</summary>
        public byte[] Find(string urlPath)
        {
            var parts = urlPath.Split('/').Where(s => s.Length > 0).Select(Uri.UnescapeDataString).ToList();
            if (parts.Count == 0 || parts.Any(s => s == ".." || s == "." || s.Contains('\\'))) return null;
            foreach (var candidate in Candidates(parts))
            {
                string full = Path.GetFullPath(Path.Combine(root, Path.Combine(candidate.ToArray())));
                if (!full.StartsWith(root, StringComparison.Ordinal)) continue;
                if (File.Exists(full)) return File.ReadAllBytes(full);
                if (Directory.Exists(full)) continue;
                string dir = Path.GetDirectoryName(full);
                if (Directory.Exists(full + ".assets")) return Text(MadeBundle(full));
                if (Directory.Exists(dir) && Path.GetFileName(full) == Path.GetFileName(dir)) return Text(Manifest(dir));
            }
            return null;
        }

        /// <summary>The resource version the client is told: a number taken from the platform's manifest.</summary>
        public uint Version(string platform)
        {
            byte[] manifest = Find("Assets/StreamingAssets/" + platform + "/" + platform) ?? new byte[0];
            byte[] hash = MD5.HashData(manifest);
            return (BitConverter.ToUInt32(hash, 0) & 0x7fffffff) + 1;
        }

        static IEnumerable<List<string>> Candidates(List<string> parts)
        {
            yield return parts;
            if (parts.Count > 1 && parts[0] == "Assets")
            {
                yield return parts.Skip(1).ToList();
                if (parts.Count > 2 && parts[1] == "StreamingAssets")
                {
                    yield return parts.Skip(2).ToList();
                    if (parts.Count > 3) yield return parts.Skip(3).ToList();
                }
            }
        }

        JObject Manifest(string dir)
        {
            var bundles = new JObject();
            string manifestName = Path.GetFileName(dir);
            var names = Directory.GetFiles(dir).Select(Path.GetFileName)
                .Where(n => n != manifestName && !n.EndsWith(".manifest") && !n.EndsWith(".meta") && IsBundle(Path.Combine(dir, n)))
                .Concat(Directory.GetDirectories(dir, "*.assets").Select(d => Path.GetFileName(d).Substring(0, Path.GetFileName(d).Length - ".assets".Length))
                    .Where(n => n.Length > 0 && !File.Exists(Path.Combine(dir, n))))
                .Distinct().OrderBy(n => n, StringComparer.Ordinal);
            foreach (var name in names)
                bundles[name] = new JObject { ["hash"] = BundleHash(Path.Combine(dir, name)), ["dependencies"] = new JArray() };
            return new JObject { ["bundles"] = bundles };
        }

        static bool IsBundle(string file)
        {
            try
            {
                var root = JToken.Parse(File.ReadAllText(file)) as JObject;
                return root != null && root["assets"] is JArray;
            }
            catch (Exception e) when (e is JsonException || e is IOException || e is DecoderFallbackException) { return false; }
        }

        /// <summary>A bundle's hash covers the bundle and the files beside it, so a changed text asset is downloaded again.</summary>
        string BundleHash(string bundle)
        {
            using (var md5 = IncrementalHash.CreateHash(HashAlgorithmName.MD5))
            {
                md5.AppendData(File.Exists(bundle) ? File.ReadAllBytes(bundle) : Text(MadeBundle(bundle)));
                string side = bundle + ".assets";
                if (Directory.Exists(side))
                    foreach (var file in Directory.GetFiles(side, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                    {
                        md5.AppendData(Encoding.UTF8.GetBytes(Path.GetRelativePath(side, file)));
                        md5.AppendData(File.ReadAllBytes(file));
                    }
                return Convert.ToHexString(md5.GetHashAndReset()).ToLowerInvariant();
            }
        }

        static JObject MadeBundle(string bundle)
        {
            string side = bundle + ".assets";
            var files = Directory.Exists(side)
                ? Directory.GetFiles(side, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(side, f).Replace('\\', '/')).OrderBy(f => f, StringComparer.Ordinal)
                : Enumerable.Empty<string>();
            return new JObject { ["name"] = Path.GetFileName(bundle), ["assets"] = new JArray(files) };
        }

        static byte[] Text(JObject json)
        {
            return Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
        }
    }
}
