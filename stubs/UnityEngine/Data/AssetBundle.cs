// Stand-in for UnityEngine.AssetBundle, AssetBundleManifest, AssetBundleCreateRequest and AssetBundleRequest.
// Our bundles are plain JSON text:
//   a bundle:   {"name": "ui", "assets": ["LogoPanel", "circle", "config.json", ...],   ("*": any name, blank art)
//                "subAssets": {"Worker1": ["Worker1_Drama", "Worker1_Profile"]}}      ("name", "subAssets" optional)
//   a manifest: {"bundles": {"ui": {"hash": "<hex>", "dependencies": ["common"]}, ...}}
// LoadAsset builds a GameObject through PrefabLibrary, a TextAsset from the file beside the bundle
// (<bundle file>.assets/<asset>, the asset's own extension or .json/.txt), art as a blank placeholder.
// An asset listed with a text extension (.json .txt .bytes .csv) is also fetched beside a downloaded bundle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        internal static readonly string[] TextExtensions = { ".json", ".txt", ".bytes", ".csv" };

        static readonly List<AssetBundle> loaded = new List<AssetBundle>();

        readonly List<string> entries = new List<string>();
        readonly Dictionary<string, List<string>> subAssets = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Object> made = new Dictionary<string, Object>();
        string sideFolder;
        IDictionary<string, byte[]> sideFiles;
        AssetBundleManifest manifest;

        static AssetBundle()
        {
            PlayerLoop.OnReset += () =>
            {
                foreach (var b in loaded.ToList()) b.destroyed = true;
                loaded.Clear();
            };
        }

        AssetBundle() { }


        // Loading ---------------------------------------------------------------------------------

        public static AssetBundle LoadFromFile(string path) { return LoadFromFile(path, 0u, 0UL); }

        public static AssetBundle LoadFromFile(string path, uint crc) { return LoadFromFile(path, crc, 0UL); }

        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            var bytes = File.ReadAllBytes(path);
            if (offset > 0) bytes = offset >= (ulong)bytes.Length ? new byte[0] : bytes.Skip((int)offset).ToArray();
            return Open(bytes, crc, Path.GetFileName(path), path + ".assets", null);
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return LoadFromFileAsync(path, 0u, 0UL); }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) { return LoadFromFileAsync(path, crc, 0UL); }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc, ulong offset)
        {
            return new AssetBundleCreateRequest(() => LoadFromFile(path, crc, offset));
        }

        public static AssetBundle LoadFromMemory(byte[] binary) { return LoadFromMemory(binary, 0u); }

        public static AssetBundle LoadFromMemory(byte[] binary, uint crc)
        {
            if (binary == null) throw new ArgumentNullException("binary");
            return Open(binary, crc, null, null, null);
        }

        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) { return LoadFromMemoryAsync(binary, 0u); }

        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc)
        {
            if (binary == null) throw new ArgumentNullException("binary");
            return new AssetBundleCreateRequest(() => LoadFromMemory(binary, crc));
        }


        /// <summary>Reads a bundle file's text; fileName names it when the text has no "name".</summary>
        internal static AssetBundle Open(byte[] bytes, uint crc, string fileName, string sideFolder, IDictionary<string, byte[]> sideFiles)
        {
            if (crc != 0 && Crc32(bytes) != crc)
            {
                Debug.LogError("CRC Mismatch. Provided " + crc + ", calculated " + Crc32(bytes) + " from data. Will not load AssetBundle '" + fileName + "'");
                return null;
            }
            JObject root = Parse(bytes);
            if (root == null || (root["assets"] == null && root["bundles"] == null))
            {
                Debug.LogError("Failed to decompress data for the AssetBundle '" + (fileName ?? "Memory") + "'.");
                return null;
            }
            var name = (string)root["name"] ?? fileName ?? "";
            foreach (var other in loaded)
                if (string.Equals(other.name, name, StringComparison.OrdinalIgnoreCase))
                {
                    Debug.LogError("The AssetBundle '" + (fileName ?? name) + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                    return null;
                }
            var bundle = new AssetBundle { name = name, sideFolder = sideFolder, sideFiles = sideFiles };
            var assets = root["assets"] as JArray;
            if (assets != null)
                foreach (var a in assets)
                    if (a.Type == JTokenType.String && !string.IsNullOrEmpty((string)a)) bundle.entries.Add((string)a);
            var subs = root["subAssets"] as JObject;
            if (subs != null)
                foreach (var p in subs.Properties())
                    bundle.subAssets[p.Name] = (p.Value as JArray ?? new JArray()).Select(t => (string)t).Where(s => !string.IsNullOrEmpty(s)).ToList();
            var bundles = root["bundles"] as JObject;
            if (bundles != null)
            {
                bundle.manifest = AssetBundleManifest.FromJson(bundles);
                bundle.manifest.name = "AssetBundleManifest";
                if (!bundle.entries.Contains("AssetBundleManifest")) bundle.entries.Add("AssetBundleManifest");
            }
            loaded.Add(bundle);
            return bundle;
        }

        static JObject Parse(byte[] bytes)
        {
            try
            {
                var text = new UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF');
                return JToken.Parse(text) as JObject;
            }
            catch (Newtonsoft.Json.JsonException) { return null; }
        }

        /// <summary>The assets a bundle's text lists with a text extension (these travel beside a downloaded bundle).</summary>
        internal static List<string> TextEntries(byte[] bytes)
        {
            var result = new List<string>();
            var root = bytes == null ? null : Parse(bytes);
            var assets = root == null ? null : root["assets"] as JArray;
            if (assets == null) return result;
            foreach (var a in assets)
            {
                var entry = a.Type == JTokenType.String ? (string)a : null;
                if (string.IsNullOrEmpty(entry) || entry.Replace('\\', '/').Split('/').Any(s => s == ".." || s == "")) continue;
                if (TextExtensions.Contains(Path.GetExtension(entry).ToLowerInvariant())) result.Add(entry);
            }
            return result;
        }

        // Lookups ---------------------------------------------------------------------------------

        static string Short(string entry)
        {
            var last = entry.Replace('\\', '/').Split('/').Last();
            var ext = Path.GetExtension(last);
            return ext.Length > 0 ? last.Substring(0, last.Length - ext.Length) : last;
        }

        string FindEntry(string assetName)
        {
            if (string.IsNullOrEmpty(assetName)) return null;
            foreach (var e in entries) if (string.Equals(e, assetName, StringComparison.OrdinalIgnoreCase)) return e;
            foreach (var e in entries)
            {
                var withoutExt = Path.ChangeExtension(e, null);
                var last = e.Replace('\\', '/').Split('/').Last();
                if (string.Equals(withoutExt, assetName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(last, assetName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Short(e), assetName, StringComparison.OrdinalIgnoreCase))
                    return e;
            }
            return entries.Contains("*") ? assetName : null;
        }

        bool CheckAlive()
        {
            if (!destroyed) return true;
            Debug.LogError("The AssetBundle has been unloaded.");
            return false;
        }

        public bool Contains(string name) { return !destroyed && FindEntry(name) != null; }



        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }

        public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }

        public Object LoadAsset(string name, Type type)
        {
            if (name == null) throw new NullReferenceException("The input asset name cannot be null.");
            if (name.Length == 0) throw new ArgumentException("The input asset name cannot be empty.");
            if (type == null) throw new NullReferenceException("The input type cannot be null.");
            if (!CheckAlive()) return null;
            var entry = FindEntry(name);
            return entry == null ? null : Load(entry, Short(entry), type);
        }

        Object Load(string entry, string assetName, Type type)
        {
            string key = assetName + "|" + type.FullName;
            Object result;
            if (made.TryGetValue(key, out result) && result != null) return result;
            result = Make(entry, assetName, type);
            if (!ReferenceEquals(result, null)) made[key] = result;
            return result;
        }

        Object Make(string entry, string assetName, Type type)
        {
            if (manifest != null && assetName == "AssetBundleManifest" && type.IsAssignableFrom(typeof(AssetBundleManifest))) return manifest;
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var prefab = PrefabLibrary.Get(assetName);
                if (prefab == null)
                {
                    Debug.LogWarning("AssetBundle '" + name + "' lists '" + assetName + "' but the prefab description has no such prefab");
                    return null;
                }
                return type == typeof(GameObject) ? (Object)prefab : prefab.GetComponent(type);
            }
            if (type == typeof(TextAsset)) return ReadText(entry, assetName);
            if (type == typeof(Object))
            {
                if (PrefabLibrary.Has(assetName)) return PrefabLibrary.Get(assetName);
                return ReadText(entry, assetName);
            }
            if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(AssetBundle) && type != typeof(AssetBundleManifest))
                return PrefabLibrary.Placeholder(type, assetName);
            return null;
        }

        TextAsset ReadText(string entry, string assetName)
        {
            var candidates = new List<string>();
            if (Path.GetExtension(entry).Length > 0) candidates.Add(entry);
            candidates.Add(entry + ".json");
            candidates.Add(entry + ".txt");
            foreach (var c in candidates)
            {
                byte[] bytes;
                if (sideFiles != null && sideFiles.TryGetValue(c, out bytes))
                    return new TextAsset(new UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF')) { name = assetName };
                if (sideFolder != null)
                {
                    var path = Path.Combine(sideFolder, c.Replace('/', Path.DirectorySeparatorChar));
                    if (File.Exists(path)) return new TextAsset(File.ReadAllText(path).TrimStart('\uFEFF')) { name = assetName };
                }
            }
            return null;
        }

        public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }

        public AssetBundleRequest LoadAssetAsync<T>(string name) { return LoadAssetAsync(name, typeof(T)); }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            return new AssetBundleRequest(() =>
            {
                var asset = LoadAsset(name, type);
                return asset == null ? new Object[0] : new[] { asset };
            });
        }

        public Object[] LoadAssetWithSubAssets(string name) { return LoadAssetWithSubAssets(name, typeof(Object)); }

        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object
        {
            return LoadAssetWithSubAssets(name, typeof(T)).Cast<T>().ToArray();
        }

        public Object[] LoadAssetWithSubAssets(string name, Type type)
        {
            if (name == null) throw new NullReferenceException("The input asset name cannot be null.");
            if (type == null) throw new NullReferenceException("The input type cannot be null.");
            if (!CheckAlive()) return new Object[0];
            var entry = FindEntry(name);
            if (entry == null) return new Object[0];
            var result = new List<Object>();
            List<string> subs;
            // When the entry lists sub-assets, only those are returned, each made as a Sprite if
            // the requested type is Object; Unity's LoadAssetWithSubAssets also returns the main
            // asset itself, and its sub-assets keep their own types.
            if (subAssets.TryGetValue(entry, out subs) || subAssets.TryGetValue(Short(entry), out subs))
            {
                foreach (var sub in subs)
                {
                    var o = Load(entry + "/" + sub, sub, type == typeof(Object) ? typeof(Sprite) : type);
                    if (o != null) result.Add(o);
                }
            }
            else
            {
                var main = Load(entry, Short(entry), type);
                if (main != null) result.Add(main);
            }
            return result.ToArray();
        }

        // Unloading -------------------------------------------------------------------------------

        /// <summary>Frees the bundle; with true, the assets it made (not prefabs, which PrefabLibrary shares) are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (destroyed) return;
            loaded.Remove(this);
            // With true, Unity destroys every object loaded from the bundle, GameObjects and
            // components included; this stub leaves those alive.
            if (unloadAllLoadedObjects)
                foreach (var o in made.Values.ToList())
                    if (!(o is GameObject) && !(o is Component) && o != null) PlayerLoop.DestroyNow(o);
            made.Clear();
            PlayerLoop.DestroyNow(this);
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (var b in loaded.ToList()) b.Unload(unloadAllObjects);
        }

        // CRC-32 (IEEE), as a bundle's crc argument is checked.
        static uint[] crcTable;

        internal static uint Crc32(byte[] bytes)
        {
            if (crcTable == null)
            {
                var table = new uint[256];
                for (uint i = 0; i < 256; i++)
                {
                    uint c = i;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[i] = c;
                }
                crcTable = table;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (var b in bytes) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }
    }

    public sealed class AssetBundleManifest : Object
    {
        class Info
        {
            public Hash128 hash;
            public string[] dependencies;
        }

        readonly List<string> order = new List<string>();
        readonly Dictionary<string, Info> infos = new Dictionary<string, Info>();

        AssetBundleManifest() { }

        internal static AssetBundleManifest FromJson(JObject bundles)
        {
            var m = new AssetBundleManifest();
            foreach (var p in bundles.Properties())
            {
                var body = p.Value as JObject;
                var hashText = body == null ? null : (string)body["hash"];
                var deps = body == null ? null : body["dependencies"] as JArray;
                m.order.Add(p.Name);
                m.infos[p.Name] = new Info
                {
                    hash = string.IsNullOrEmpty(hashText) ? new Hash128() : Hash128.Parse(hashText),
                    dependencies = deps == null ? new string[0] : deps.Select(t => (string)t).Where(s => !string.IsNullOrEmpty(s)).ToArray()
                };
            }
            return m;
        }

        public string[] GetAllAssetBundles() { return order.ToArray(); }


        public Hash128 GetAssetBundleHash(string assetBundleName)
        {
            Info info;
            return assetBundleName != null && infos.TryGetValue(assetBundleName, out info) ? info.hash : new Hash128();
        }

        /// <summary>
        /// Only direct dependencies are offered; Unity's manifest also has GetAllDependencies for
        /// the full transitive set, which this stub lacks.
        /// </summary>
        public string[] GetDirectDependencies(string assetBundleName)
        {
            Info info;
            return assetBundleName != null && infos.TryGetValue(assetBundleName, out info) ? info.dependencies.ToArray() : new string[0];
        }

    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        readonly Func<AssetBundle> load;
        AssetBundle result;

        internal AssetBundleCreateRequest(Func<AssetBundle> load)
        {
            this.load = load;
            PlayerLoop.AddOperation(this);
        }

        /// <summary>
        /// Stays null until the player loop completes the request; Unity instead finishes the load
        /// synchronously when this property is read before isDone.
        /// </summary>
        public AssetBundle assetBundle { get { return result; } }

        internal override bool TryComplete()
        {
            result = load();
            return true;
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        readonly Func<Object[]> load;
        Object[] results = new Object[0];

        internal AssetBundleRequest(Func<Object[]> load)
        {
            this.load = load;
            PlayerLoop.AddOperation(this);
        }

        /// <summary>
        /// Null until the request completes, whereas Unity's asset property blocks until loading
        /// ends; Unity's AssetBundleRequest also has an allAssets array, which this stub lacks.
        /// </summary>
        public Object asset { get { return results.Length > 0 ? results[0] : null; } }


        internal override bool TryComplete()
        {
            results = load() ?? new Object[0];
            return true;
        }
    }
}
