// Engine stand-in: Resources and the prefab library. Prefabs are built from plain description files,
// Assets/Resources/prefabs*.txt: a line per object, "Name: Component Component ...", children indented
// under their parent. Among the components: "!inactive" makes the object start inactive, "tag=T" and
// "layer=N" set those, "pos=x/y/z" and "euler=x/y/z" its local position and rotation, "box=x/y/z" its BoxCollider's size,
// "raycastTarget=false" its graphic's, "orthographic=true" its Camera's projection, a Toggle under an object with a ToggleGroup is in that group,
// "onClick=Type.Method" a Button's persistent call (a public method of the component of that type on the button's
// object or its parents, else the first active in the scene; "Type.Method(arg)" passes a constant), "onValueChanged="
// the same for a Toggle or an InputField (a method that takes one gets the new value unless the call gives one),
// "field=path/from/root" binds a script's reference field (or "field=Prefab" to another prefab), "field*N" gives an array
// field N elements (children field_0 ... where they exist, else blanks; an element that is a serializable
// struct gets its reference fields from the objects of their names under field_i).
// Null serialized reference fields are then filled as DESIGN.md says (see Bind): bound to an object of the
// field's name where one fits, else a blank object of the field's type. Art is a blank placeholder named
// after the asset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type type)
        {
            if (type == typeof(TextAsset))
                return PrefabLibrary.LoadText(Path.Combine(Application.dataPath, "Resources", path));
            if (type == typeof(GameObject) || type == typeof(Object) || typeof(Component).IsAssignableFrom(type))
            {
                var go = PrefabLibrary.Get(path);
                if (go == null) { Debug.LogWarning("Resources.Load: no prefab '" + path + "'"); return null; }
                return typeof(Component).IsAssignableFrom(type) ? (Object)go.GetComponent(type) : go;
            }
            return PrefabLibrary.Placeholder(type, Path.GetFileName(path));
        }

        public static T[] LoadAll<T>(string path) where T : Object { var o = Load<T>(path); return o == null ? new T[0] : new[] { o }; }

    }

    public static class PrefabLibrary
    {
        class Node
        {
            public string name;
            public bool inactive;
            public List<string> components = new List<string>();
            public List<Node> children = new List<Node>();
        }

        static Dictionary<string, Node> descriptions;
        static readonly Dictionary<string, GameObject> built = new Dictionary<string, GameObject>();
        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        static PrefabLibrary() { PlayerLoop.OnReset += () => { descriptions = null; built.Clear(); nodes.Clear(); }; }

        static IEnumerable<string> DescriptionFiles
        {
            get { return Directory.GetFiles(Path.Combine(Application.dataPath, "Resources"), "prefabs*.txt").OrderBy(f => f); }
        }

        static Dictionary<string, Node> Descriptions
        {
            get
            {
                if (descriptions != null) return descriptions;
                descriptions = new Dictionary<string, Node>();
                var stack = new List<KeyValuePair<int, Node>>();
                foreach (var raw in DescriptionFiles.SelectMany(File.ReadAllLines))
                {
                    var trimmed = raw.Trim();
                    if (trimmed.Length == 0 || trimmed.StartsWith("#")) continue;
                    int indent = raw.Length - raw.TrimStart().Length;
                    int colon = trimmed.IndexOf(':');
                    var node = new Node { name = colon < 0 ? trimmed : trimmed.Substring(0, colon).Trim() };
                    if (colon >= 0)
                        node.components.AddRange(trimmed.Substring(colon + 1).Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries));
                    node.inactive = node.components.Remove("!inactive");
                    while (stack.Count > 0 && stack[stack.Count - 1].Key >= indent) stack.RemoveAt(stack.Count - 1);
                    if (stack.Count == 0) descriptions[node.name] = node;
                    else stack[stack.Count - 1].Value.children.Add(node);
                    stack.Add(new KeyValuePair<int, Node>(indent, node));
                }
                return descriptions;
            }
        }

        /// <summary>True when the description names this prefab (by full path or by its last part).</summary>
        public static bool Has(string path) { return Find(path) != null; }

        static Node Find(string path)
        {
            Node n;
            if (Descriptions.TryGetValue(path, out n)) return n;
            var last = path.Replace('\\', '/').Split('/').Last();
            if (last.EndsWith(".prefab")) last = last.Substring(0, last.Length - 7);
            return Descriptions.TryGetValue(last, out n) ? n : null;
        }

        /// <summary>The prefab asset (not in any scene, not awake) built from the description, or null.</summary>
        public static GameObject Get(string path)
        {
            GameObject go;
            if (built.TryGetValue(path, out go) && go != null) return go;
            var node = Find(path);
            if (node == null) return null;
            go = Build(node, null);
            Fill(go);
            built[path] = go;
            return go;
        }

        static readonly Dictionary<GameObject, Node> nodes = new Dictionary<GameObject, Node>();

        static GameObject Build(Node node, GameObject parent)
        {
            var types = node.components.Where(c => c.IndexOf('=') < 0 && c.IndexOf('*') < 0).Select(ResolveType).Where(t => t != null).ToList();
            bool rect = types.Any(t => typeof(RectTransform).IsAssignableFrom(t) || IsUiType(t))
                        || (parent != null && parent.transform is RectTransform);
            var go = new GameObject(node.name, rect, true) { isAsset = parent == null };
            nodes[go] = node;
            if (node.inactive) go.SetActiveSilently(false);
            foreach (var c in node.components)
            {
                if (c.StartsWith("tag=")) go.tag = c.Substring(4);
                else if (c.StartsWith("layer=")) go.layer = int.Parse(c.Substring(6));
            }
            if (parent != null) go.transform.AttachTo(parent.transform);
            foreach (var t in types)
                if (!typeof(Transform).IsAssignableFrom(t) && go.GetComponent(t) == null) go.AddComponentInternal(t);
            foreach (var c in node.components)
            {
                if (c.StartsWith("euler=")) go.transform.localEulerAngles = Vec(c.Substring(6));
                else if (c.StartsWith("pos=")) go.transform.localPosition = Vec(c.Substring(4));
                else if (c.StartsWith("box=")) go.GetComponent<BoxCollider>().size = Vec(c.Substring(4));
                else if (c.StartsWith("onClick=") || c.StartsWith("onValueChanged=")) go.GetComponent<Selectable>().persistent = c.Substring(c.IndexOf('=') + 1);   // a Toggle's or InputField's onValueChanged
                else if (c == "raycastTarget=false") go.GetComponent<Graphic>().raycastTarget = false;
                else if (c == "orthographic=true") go.GetComponent<Camera>().orthographic = true;
            }
            if (parent != null && go.GetComponent<Toggle>() != null) go.GetComponent<Toggle>().group = parent.GetComponent<ToggleGroup>();
            foreach (var child in node.children) Build(child, go);
            return go;
        }

        static Vector3 Vec(string s)
        {
            var v = s.Split('/').Select(x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(v[0], v[1], v[2]);
        }

        static bool IsUiType(Type t) { return t.Namespace != null && t.Namespace.StartsWith("UnityEngine.UI"); }

        internal static Type ResolveType(string name)
        {
            Type t;
            if (typeCache.TryGetValue(name, out t)) return t;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                t = asm.GetType(name) ?? asm.GetType("UnityEngine." + name) ?? asm.GetType("UnityEngine.UI." + name)
                    ?? asm.GetType("UnityEngine.AI." + name) ?? asm.GetType("UnityEngine.EventSystems." + name) ?? asm.GetType("UnityEngine.UI.Extensions." + name);
                if (t != null && typeof(Component).IsAssignableFrom(t)) break;
                t = null;
            }
            if (t == null) Debug.LogWarning("Prefab description names an unknown component: " + name);
            typeCache[name] = t;
            return t;
        }

        static string Token(GameObject go, string field, char sep)
        {
            Node node;
            if (!nodes.TryGetValue(go, out node)) return null;
            var prefix = field + sep;
            var token = node.components.FirstOrDefault(c => c.StartsWith(prefix, StringComparison.Ordinal));
            return token == null ? null : token.Substring(prefix.Length);
        }

        /// <summary>Fills the null serialized fields of every script in the tree (see the file's header), and gives
        /// audio sources and renderers a blank clip or material.</summary>
        public static void Fill(GameObject root)
        {
            var all = root.ComponentsInChildren(typeof(Transform), true).Cast<Transform>().Select(t => t.gameObject).ToList();
            foreach (var comp in root.ComponentsInChildren(typeof(Component), true).ToList())
            {
                if (comp is AudioSource && ((AudioSource)comp).clip == null) ((AudioSource)comp).clip = (AudioClip)Placeholder(typeof(AudioClip), comp.name);
                if (comp is Renderer && ((Renderer)comp).sharedMaterial == null) ((Renderer)comp).sharedMaterial = (Material)Placeholder(typeof(Material), comp.name);
                if (comp is SpriteRenderer && ((SpriteRenderer)comp).sprite == null) ((SpriteRenderer)comp).sprite = (Sprite)Placeholder(typeof(Sprite), comp.name);
                if (!(comp is MonoBehaviour) || comp.GetType().Assembly == typeof(Object).Assembly) continue;
                foreach (var f in Object.SerializedFields(comp.GetType()))
                {
                    if (f.DeclaringType.Assembly == typeof(Object).Assembly) continue;   // an engine base class's own fields (a Dropdown's template)
                    var element = f.FieldType.IsArray ? f.FieldType.GetElementType()
                        : f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>) ? f.FieldType.GetGenericArguments()[0] : null;
                    var n = Token(comp.gameObject, f.Name, '*');
                    if (f.FieldType.IsArray && element.IsValueType && n != null)
                    {
                        var structs = Array.CreateInstance(element, int.Parse(n));
                        for (int i = 0; i < structs.Length; i++)
                        {
                            var item = Activator.CreateInstance(element);
                            var under = all.FirstOrDefault(g => g.name == f.Name + "_" + i);
                            foreach (var sf in Object.SerializedFields(element))
                                if (under != null && typeof(Object).IsAssignableFrom(sf.FieldType))
                                    sf.SetValue(item, Pick(sf.FieldType, under.ComponentsInChildren(typeof(Transform), true).Cast<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == sf.Name)));
                            structs.SetValue(item, i);
                        }
                        f.SetValue(comp, structs);
                        continue;
                    }
                    if (element != null && typeof(Object).IsAssignableFrom(element))
                    {
                        var list = f.GetValue(comp) as IList;
                        if (list != null && list.Count > 0) continue;
                        var count = Token(comp.gameObject, f.Name, '*');
                        var items = new List<Object>();
                        for (int i = 0; count != null ? i < int.Parse(count) : all.Any(g => g.name == f.Name + "_" + i); i++)
                            items.Add(Bind(element, f.Name + "_" + i, comp, all, true));
                        var value = Array.CreateInstance(element, items.Count);
                        for (int i = 0; i < items.Count; i++) value.SetValue(items[i], i);
                        f.SetValue(comp, f.FieldType.IsArray ? (object)value : Activator.CreateInstance(f.FieldType, value));
                        continue;
                    }
                    if (!typeof(Object).IsAssignableFrom(f.FieldType) || (Object)f.GetValue(comp) != null) continue;
                    f.SetValue(comp, Bind(f.FieldType, f.Name, comp, all, false));
                }
            }
        }

        static Object Pick(Type type, GameObject go)
        {
            if (go == null) return null;
            if (type == typeof(GameObject)) return go;
            if (type == typeof(RectTransform)) go.UseRectTransform();
            return typeof(Transform).IsAssignableFrom(type) ? go.transform : go.GetComponent(type);
        }

        // A reference field: an explicit "field=path" on the owner's line, a child of the field's name, an object of
        // that name anywhere in the prefab, the owner's own component (not for texts and images), the only object in
        // the prefab that has the type, else a blank child (never a blank game script).
        static Object Bind(Type type, string fieldName, Component owner, List<GameObject> all, bool element)
        {
            var path = element ? null : Token(owner.gameObject, fieldName, '=');
            if (path != null)
            {
                var t = all[0].transform.Find(path);
                return Pick(type, t != null ? t.gameObject : Get(path));   // else a prefab of its own, as the editor references one
            }
            bool isComponent = typeof(Component).IsAssignableFrom(type);
            Func<GameObject, bool> fits = g => type == typeof(GameObject) || !isComponent || Pick(type, g) != null;
            Func<GameObject, bool> named = g => g != owner.gameObject && string.Equals(g.name, fieldName, StringComparison.OrdinalIgnoreCase) && fits(g);
            var found = owner.gameObject.ComponentsInChildren(typeof(Transform), true).Cast<Transform>().Select(t => t.gameObject).FirstOrDefault(named)
                        ?? all.FirstOrDefault(named);
            if (found == null && isComponent && !element && !typeof(Graphic).IsAssignableFrom(type))
            {
                if (Pick(type, owner.gameObject) != null) found = owner.gameObject;
                else if (!typeof(Transform).IsAssignableFrom(type))
                {
                    var only = all.Where(g => Pick(type, g) != null).ToList();
                    if (only.Count == 1) found = only[0];
                }
            }
            if (found != null) return Pick(type, found);
            if (type != typeof(GameObject) && !isComponent) return Placeholder(type, fieldName);
            if (type.IsAbstract || type.Assembly != typeof(Object).Assembly && type != typeof(GameObject)) return null;
            var target = new GameObject(fieldName, owner.transform is RectTransform || IsUiType(type), true);
            target.transform.AttachTo(owner.transform);
            if (type != typeof(GameObject) && !typeof(Transform).IsAssignableFrom(type)) target.AddComponentInternal(type);
            all.Add(target);
            return Pick(type, target);
        }

        /// <summary>A blank asset (sprite, texture, clip, material, ...) named after the asset.</summary>
        public static Object Placeholder(Type type, string name)
        {
            if (type.IsAbstract || type == typeof(Object)) return null;
            var o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }

        internal static TextAsset LoadText(string pathWithoutExtension)
        {
            foreach (var ext in new[] { "", ".json", ".txt", ".bytes", ".csv" })
                if (File.Exists(pathWithoutExtension + ext))
                    return new TextAsset(File.ReadAllText(pathWithoutExtension + ext)) { name = Path.GetFileName(pathWithoutExtension) };
            return null;
        }
    }

    public class TextAsset : Object
    {
        readonly string content;
        public TextAsset() : this("") { }
        public TextAsset(string text) { content = text; }
        public string text { get { return content; } }
        public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(content); } }
        public override string ToString() { return content; }
    }
}
