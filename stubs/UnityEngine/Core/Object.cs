// Engine stand-in: UnityEngine.Object, with Unity's "destroyed object == null" rule,
// Instantiate (serialized fields copied, references inside the copy remapped) and the Find lookups.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int nextId = 1;
        readonly int instanceId = nextId++;
        internal bool destroyed;
        string objectName;

        public virtual string name { get { return objectName ?? ""; } set { objectName = value; } }

        public HideFlags hideFlags { get; set; }

        internal bool IsAlive { get { return !destroyed; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

        public override bool Equals(object other)
        {
            if (other == null) return destroyed;
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode() { return instanceId; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            PlayerLoop.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj == null) return;
            PlayerLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            PlayerLoop.MoveToDontDestroy(go.transform.root.gameObject);
        }

        internal virtual void OnDestroyed() { }

        // Instantiate ----------------------------------------------------------------

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original, null, false); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent, false); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

        public static Object Instantiate(Object original) { return Instantiate(original, null, false); }
        public static Object Instantiate(Object original, Transform parent) { return Instantiate(original, parent, false); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Instantiate(original, position, rotation, null); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return CloneObject(original, parent, false, t => { t.position = position; t.rotation = rotation; });
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return CloneObject(original, parent, instantiateInWorldSpace, null);
        }

        static Object CloneObject(Object original, Transform parent, bool worldStays, Action<Transform> place)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                // Objects that are neither GameObjects nor components are copied field by field
                // here, so their reference-typed fields stay shared with the original. Unity
                // duplicates the object's serialized data instead.
                var copy = (Object)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            PlayerLoop.BeginBuild();
            GameObject clone;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            try
            {
                clone = CloneTree(sourceGo, map);
                clone.name = sourceGo.name + "(Clone)";
                foreach (var pair in map)
                    if (pair.Key is Component) CopySerializedFields((Component)pair.Key, (Component)pair.Value, map);
                if (parent != null) clone.transform.SetParent(parent, worldStays);
                else PlayerLoop.AddRoot(clone);
                if (place != null) place(clone.transform);
            }
            finally { PlayerLoop.EndBuild(); }
            if (original is Component) return map[original];
            return clone;
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, source.transform is RectTransform, true);
            go.tag = source.tag;
            go.layer = source.layer;
            go.SetActiveSilently(source.activeSelf);
            map[source] = go;
            map[source.transform] = go.transform;
            source.transform.CopyLocalTo(go.transform);
            foreach (var comp in source.components)
            {
                if (comp is Transform) continue;
                var copy = go.AddComponentInternal(comp.GetType());
                if (comp is Behaviour) ((Behaviour)copy).SetEnabledSilently(((Behaviour)comp).enabled);
                map[comp] = copy;
                PlayerLoop.ComponentAdded(copy);
            }
            foreach (Transform child in source.transform)
            {
                var childClone = CloneTree(child.gameObject, map);
                childClone.transform.AttachTo(go.transform);
            }
            return go;
        }

        internal static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral) return false;
            if (f.IsDefined(typeof(NonSerializedAttribute), true)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerializedField(f)) yield return f;
        }

        static void CopySerializedFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Transform) return;
            bool engine = from.GetType().Assembly == typeof(Object).Assembly;
            for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || (!engine && !IsSerializedField(f))) continue;
                    // UnityEvent fields are skipped here, so the copy keeps whatever value it was
                    // constructed with. Unity's Instantiate copies the persistent listeners set on
                    // the original.
                    if (typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType)) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
        }

        internal static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object)
            {
                Object mapped;
                return map.TryGetValue((Object)value, out mapped) ? mapped : value;
            }
            if (value is Array)
            {
                var arr = (Array)value;
                var copy = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(Remap(arr.GetValue(i), map), i);
                return copy;
            }
            if (value is IList && value.GetType().IsGenericType)
            {
                var list = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in (IList)value) list.Add(Remap(item, map));
                return list;
            }
            if (value != null && value.GetType().IsValueType && value.GetType().IsDefined(typeof(SerializableAttribute), false))
                foreach (var f in SerializedFields(value.GetType())) f.SetValue(value, Remap(f.GetValue(value), map));
            // Instances of [Serializable] classes are returned unchanged here, so the original and
            // the copy share one object. Unity's Instantiate gives the copy its own instance.
            return value;
        }

        // Lookups ----------------------------------------------------------------------

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object FindObjectOfType(Type type)
        {
            foreach (var o in PlayerLoop.AllLiveObjects(type, false)) return o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return PlayerLoop.AllLiveObjects(typeof(T), false).Cast<T>().ToArray();
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return PlayerLoop.AllLiveObjects(type, false).ToArray();
        }
    }
}
