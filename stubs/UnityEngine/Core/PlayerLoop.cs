// Engine stand-in: the player loop, the host's part of the engine. It keeps the scenes and their objects,
// runs Awake/OnEnable/Start/Update/LateUpdate/FixedUpdate, coroutines, Invoke and deferred Destroy on a
// simulated clock with a fixed step, and lets the host register and load scenes and drive frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal class SceneData
    {
        public string name;
        public int buildIndex;
        public int handle;
        public bool isLoaded = true;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    public static class PlayerLoop
    {
        public const float Step = 1f / 30f;

        static readonly List<SceneData> scenes = new List<SceneData>();
        static SceneData activeScene;
        static SceneData dontDestroyScene;
        static int nextSceneHandle = 1;
        static readonly List<KeyValuePair<string, Action>> sceneBuilders = new List<KeyValuePair<string, Action>>();

        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Behaviour> startQueue = new List<Behaviour>();
        static readonly List<Component> pendingAwake = new List<Component>();
        static int buildDepth;
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();

        internal static float time, unscaledTime, deltaTime, unscaledDeltaTime = Step, timeScale = 1f;
        internal static int frameCount;
        static bool inEndOfFrame;

        /// <summary>Exceptions thrown by game code inside engine callbacks (logged as Unity does, and kept here).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>Hooks run by Reset (other parts of the stand-in clear their state here).</summary>
        internal static event Action OnReset;

        class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public float at, repeat;
        }

        // Host API ---------------------------------------------------------------------------------

        /// <summary>Forgets every object, scene, timer and registration: a fresh engine.</summary>
        public static void Reset()
        {
            foreach (var s in scenes.ToList())
                foreach (var root in s.roots.ToList()) DestroyNow(root);
            foreach (var go in AllGameObjects().ToList()) MarkDestroyed(go);
            scenes.Clear(); sceneBuilders.Clear(); behaviours.Clear(); startQueue.Clear(); pendingAwake.Clear();
            coroutines.Clear(); invokes.Clear(); destroyQueue.Clear(); operations.Clear(); Exceptions.Clear();
            buildDepth = 0; time = unscaledTime = deltaTime = 0f; timeScale = 1f; frameCount = 0;
            activeScene = NewScene("Untitled", -1);
            dontDestroyScene = null;
            // The screen is always reset to a fixed 1080 by 1920, whatever the host; Unity reports
            // the size of the actual display.
            Screen.width = 1080; Screen.height = 1920;
            Input.mousePosition = Vector3.zero; Input.touches = new Touch[0];
            Input.mouseButtons = new bool[3]; Input.mouseButtonsDown = new bool[3]; Input.mouseButtonsUp = new bool[3];
            OnReset?.Invoke();
        }

        static PlayerLoop() { activeScene = NewScene("Untitled", -1); }

        /// <summary>Adds a scene to the build list; build creates its objects (lifecycle runs after it returns).</summary>
        public static void RegisterScene(string name, Action build)
        {
            sceneBuilders.Add(new KeyValuePair<string, Action>(name, build));
        }

        internal static int SceneIndex(string name) { return sceneBuilders.FindIndex(p => p.Key == name); }

        internal static string SceneName(int index) { return index >= 0 && index < sceneBuilders.Count ? sceneBuilders[index].Key : null; }

        /// <summary>Loads a registered scene now (the first scene at start, as the engine does).</summary>
        public static void LoadFirstScene(string name) { LoadSceneNow(name, LoadSceneMode.Single); }

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            frameCount++;
            // Each frame advances both clocks by the fixed Step of 1/30 s, with deltaTime always
            // Step times timeScale, so frame times never vary; Unity measures the real time each
            // frame took.
            unscaledDeltaTime = Step;
            deltaTime = Step * timeScale;
            unscaledTime += Step;
            time += deltaTime;
            CompleteOperations();
            RunStarts();
            // FixedUpdate runs exactly once per frame on the same Step as Update; Unity runs it
            // zero or more times per frame, on its own fixed timestep (0.02 s by default), to keep
            // pace with elapsed time.
            CallAll("FixedUpdate");
            CallAll("Update");
            StepCoroutines(false);
            RunInvokes();
            CallAll("LateUpdate");
            inEndOfFrame = true;
            StepCoroutines(true);
            inEndOfFrame = false;
            ProcessDestroyQueue();
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);
        }

        /// <summary>Runs frames for the given simulated seconds.</summary>
        public static void Run(float seconds)
        {
            float end = unscaledTime + seconds;
            while (unscaledTime < end - Step * 0.5f) Frame();
        }

        /// <summary>True while a request, an asset or a scene load is under way.</summary>
        public static bool Busy { get { return operations.Count > 0; } }

        /// <summary>Runs frames until nothing has been under way for quietSeconds (at most maxSeconds).</summary>
        public static void RunUntilSettled(float quietSeconds = 2f, float maxSeconds = 120f)
        {
            float start = unscaledTime, lastBusy = unscaledTime;
            Frame();
            while (unscaledTime - start < maxSeconds)
            {
                if (Busy) lastBusy = unscaledTime;
                else if (unscaledTime - lastBusy >= quietSeconds) break;
                Frame();
            }
        }

        /// <summary>Sends OnApplicationPause to every active script, as the device does.</summary>
        public static void ApplicationPause(bool paused) { Broadcast("OnApplicationPause", paused); }

        public static void ApplicationQuit() { Broadcast("OnApplicationQuit", null); PlayerPrefs.Save(); }

        static void Broadcast(string method, object value)
        {
            foreach (var b in behaviours.ToList())
                if (!b.destroyed && b is MonoBehaviour && b.gameObject.activeInHierarchy) Message((MonoBehaviour)b, method, value);
        }

        // Scenes and roots -----------------------------------------------------------------------

        static SceneData NewScene(string name, int index)
        {
            var s = new SceneData { name = name, buildIndex = index, handle = nextSceneHandle++ };
            scenes.Add(s);
            return s;
        }


        internal static void SetActiveScene(SceneData s) { activeScene = s; }

        internal static void AddRoot(GameObject go)
        {
            if (go.isAsset) return;
            var s = go.sceneData ?? activeScene;
            go.sceneData = s;
            if (!s.roots.Contains(go)) s.roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go)
        {
            if (go.sceneData != null) go.sceneData.roots.Remove(go);
        }

        internal static int RootIndex(GameObject go) { return go.sceneData == null ? 0 : go.sceneData.roots.IndexOf(go); }

        internal static void MoveToDontDestroy(GameObject go)
        {
            if (dontDestroyScene == null) dontDestroyScene = NewScene("DontDestroyOnLoad", -1);
            RemoveRoot(go);
            go.sceneData = dontDestroyScene;
            dontDestroyScene.roots.Add(go);
        }

        internal static AsyncOperation LoadScene(string name, LoadSceneMode mode)
        {
            if (SceneIndex(name) < 0) throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
            return new AsyncOperation(() => LoadSceneNow(name, mode));
        }

        static void LoadSceneNow(string name, LoadSceneMode mode)
        {
            int index = SceneIndex(name);
            if (index < 0) throw new ArgumentException("Scene '" + name + "' is not registered");
            if (mode == LoadSceneMode.Single)
            {
                foreach (var s in scenes.Where(x => x != dontDestroyScene).ToList())
                {
                    foreach (var root in s.roots.ToList()) DestroyNow(root);
                    s.isLoaded = false;
                    scenes.Remove(s);
                    SceneManager.RaiseUnloaded(new Scene(s));
                }
            }
            var scene = NewScene(name, index);
            var previous = activeScene;
            activeScene = scene;
            BeginBuild();
            try { sceneBuilders[index].Value(); }
            finally { EndBuild(); }
            if (mode == LoadSceneMode.Additive && previous != null && previous.isLoaded) activeScene = previous;
            SceneManager.RaiseLoaded(new Scene(scene), mode);
        }

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            foreach (var s in scenes.ToList())
                foreach (var root in s.roots.ToList())
                    foreach (var go in Subtree(root)) yield return go;
        }

        static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform.children.ToList())
                foreach (var g in Subtree(child.gameObject)) yield return g;
        }

        internal static IEnumerable<Object> AllLiveObjects(Type type, bool includeInactive)
        {
            foreach (var go in AllGameObjects())
            {
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.components.ToList()) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // Lifecycle --------------------------------------------------------------------------------

        internal static void BeginBuild() { buildDepth++; }

        internal static void EndBuild()
        {
            if (--buildDepth > 0) return;
            var list = pendingAwake.ToList();
            pendingAwake.Clear();
            foreach (var c in list) Activate(c);
        }

        internal static void ComponentAdded(Component c)
        {
            if (buildDepth > 0) { pendingAwake.Add(c); return; }
            Activate(c);
        }

        static void Activate(Component c)
        {
            var b = c as Behaviour;
            if (b == null || b.destroyed || !b.gameObject.activeInHierarchy) return;
            Awake(b);
            if (b.enabled && !b.destroyed) Enable(b);
        }

        static void Awake(Behaviour b)
        {
            if (b.awoken) return;
            b.awoken = true;
            behaviours.Add(b);
            Call(b, "Awake");
        }

        internal static void Enable(Behaviour b)
        {
            if (b.enableCalled) return;
            b.enableCalled = true;
            Call(b, "OnEnable");
            if (!b.started && !startQueue.Contains(b)) startQueue.Add(b);
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.enableCalled) return;
            b.enableCalled = false;
            Call(b, "OnDisable");
        }

        internal static void ChangeActive(GameObject go, Action change)
        {
            var before = Subtree(go).Select(g => new KeyValuePair<GameObject, bool>(g, g.activeInHierarchy)).ToList();
            change();
            if (buildDepth > 0) return;
            foreach (var pair in before)
            {
                var g = pair.Key;
                bool now = g.activeInHierarchy;
                if (now == pair.Value || g.destroyed) continue;
                foreach (var c in g.components.ToList())
                {
                    var b = c as Behaviour;
                    if (b == null || b.destroyed) continue;
                    if (now) { Awake(b); if (b.enabled && !b.destroyed && g.activeInHierarchy) Enable(b); }
                    else
                    {
                        Disable(b);
                        if (b is MonoBehaviour) StopCoroutines((MonoBehaviour)b, x => true);
                    }
                }
            }
        }

        static void RunStarts()
        {
            while (startQueue.Count > 0)
            {
                var list = startQueue.ToList();
                startQueue.Clear();
                foreach (var b in list)
                {
                    if (b.destroyed || b.started || !b.enableCalled) continue;
                    b.started = true;
                    var m = FindMethod(b.GetType(), "Start");
                    if (m == null) continue;
                    object result = Invoke(b, m, null);
                    if (result is IEnumerator && b is MonoBehaviour) StartCoroutine((MonoBehaviour)b, (IEnumerator)result, "Start");
                }
            }
        }

        static void CallAll(string method)
        {
            foreach (var b in behaviours.ToList())
                if (!b.destroyed && b.started && b.enableCalled && b.enabled) Call(b, method);
        }

        static object Call(Behaviour b, string method)
        {
            var m = FindMethod(b.GetType(), method);
            return m == null ? null : Invoke(b, m, null);
        }

        internal static bool Message(MonoBehaviour b, string method, object value)
        {
            var m = FindMethod(b.GetType(), method);
            if (m == null) return false;
            var ps = m.GetParameters();
            object result = Invoke(b, m, ps.Length == 0 ? null : new[] { value });
            if (result is IEnumerator && b.gameObject.activeInHierarchy) StartCoroutine(b, (IEnumerator)result, method);
            return true;
        }

        static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { LogException(e.InnerException ?? e); return null; }
        }

        internal static void LogException(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + "::" + name;
            MethodInfo m;
            if (methodCache.TryGetValue(key, out m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethod)
                     .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            methodCache[key] = m;
            return m;
        }

        // Destroy ----------------------------------------------------------------------------------

        internal static void QueueDestroy(Object obj, float delay)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, time + delay));
        }

        static void ProcessDestroyQueue()
        {
            var due = destroyQueue.Where(p => p.Value <= time).ToList();
            destroyQueue.RemoveAll(p => p.Value <= time);
            foreach (var p in due) DestroyNow(p.Key);
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            var go = obj as GameObject;
            if (go != null)
            {
                var all = Subtree(go).ToList();
                foreach (var g in all)
                    foreach (var c in g.components.ToList()) if (c is Behaviour) Disable((Behaviour)c);
                foreach (var g in all)
                    foreach (var c in g.components.ToList())
                        if (c is Behaviour && ((Behaviour)c).awoken && !c.destroyed) Call((Behaviour)c, "OnDestroy");
                if (go.transform.parent != null) go.transform.DetachFromParent();
                else RemoveRoot(go);
                foreach (var g in all) MarkDestroyed(g);
                return;
            }
            var comp = obj as Component;
            if (comp != null)
            {
                if (comp is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
                var b = comp as Behaviour;
                if (b != null) { Disable(b); if (b.awoken) Call(b, "OnDestroy"); }
                comp.destroyed = true;
                comp.gameObject.RemoveComponent(comp);
                StopOwned(comp);
                return;
            }
            obj.destroyed = true;
            obj.OnDestroyed();
        }

        static void MarkDestroyed(GameObject g)
        {
            g.destroyed = true;
            foreach (var c in g.components) { c.destroyed = true; StopOwned(c); }
        }

        static void StopOwned(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null) return;
            foreach (var co in coroutines) if (co.owner == mb) co.done = true;
            invokes.RemoveAll(i => i.owner == mb);
        }

        // Coroutines -------------------------------------------------------------------------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { owner = owner, root = routine, methodName = methodName };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var c in coroutines.ToList()) if (c.owner == (object)owner && match(c)) c.done = true;
        }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { c.done = true; LogException(e); return; }
                if (c.done) return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { c.done = true; return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator) { c.stack.Push((IEnumerator)y); continue; }
                c.waitFor = y;
                c.waitFrame = frameCount;
                var w = y as WaitForSeconds;
                if (w != null) c.resumeAt = time + w.seconds;
                return;
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            var w = c.waitFor;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (w is WaitForSeconds) return time >= c.resumeAt && frameCount > c.waitFrame;
            if (w is Coroutine) return ((Coroutine)w).done;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            return frameCount > c.waitFrame;
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToList())
            {
                if (c.done) continue;
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
                if (Ready(c, endOfFrame)) Advance(c);
            }
        }

        // Invoke -----------------------------------------------------------------------------------

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
        {
            invokes.Add(new InvokeEntry { owner = owner, method = method, at = time + delay, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return invokes.Any(i => i.owner == (object)owner && (method == null || i.method == method));
        }

        static void RunInvokes()
        {
            foreach (var i in invokes.ToList())
            {
                if (i.at > time || !invokes.Contains(i)) continue;
                if (i.owner == null) { invokes.Remove(i); continue; }
                if (i.repeat > 0f) i.at += i.repeat; else invokes.Remove(i);
                if (i.owner.gameObject.activeInHierarchy) Message(i.owner, i.method, null);
            }
        }

        // Operations -------------------------------------------------------------------------------

        internal static void AddOperation(AsyncOperation op) { operations.Add(op); }

        static void CompleteOperations()
        {
            foreach (var op in operations.ToList())
            {
                bool finished;
                try { finished = op.TryComplete(); }
                catch (Exception e) { LogException(e); finished = true; }
                if (!finished) continue;
                operations.Remove(op);
                op.MarkDone();
            }
        }
    }
}
