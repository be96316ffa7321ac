// Stand-in helper for the UI components: finds the children that Unity's default UI objects name
// ("Content", "Placeholder", "Checkmark", ...) when a reference was not given, or makes a blank one.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    internal static class UIUtility
    {
        /// <summary>The nearest descendant (breadth first, inactive ones too) with that name.</summary>
        public static Transform FindDescendant(Transform root, string name)
        {
            var queue = new Queue<Transform>();
            foreach (Transform c in root) queue.Enqueue(c);
            while (queue.Count > 0)
            {
                var t = queue.Dequeue();
                if (t.name == name) return t;
                foreach (Transform c in t) queue.Enqueue(c);
            }
            return null;
        }

        /// <summary>The component T on the named descendant (added if it lacks one), else on a new blank child of that name.</summary>
        public static T FindOrCreate<T>(Transform root, string name) where T : Component
        {
            var t = FindDescendant(root, name);
            if (t != null)
            {
                var found = t.GetComponent<T>();
                if (found != null) return found;
                if (typeof(T) == typeof(RectTransform) || typeof(T) == typeof(Transform)) return t as T;
                return t.gameObject.AddComponent<T>();
            }
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(root, false);
            if (typeof(T) == typeof(RectTransform) || typeof(T) == typeof(Transform)) return go.transform as T;
            return go.AddComponent<T>();
        }
    }
}
