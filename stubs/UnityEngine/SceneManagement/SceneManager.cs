// Engine stand-in: UnityEngine.SceneManagement. Scenes are built from the list the host registers with PlayerLoop.RegisterScene.
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }

        public string name { get { return data == null ? null : data.name; } }
        public int buildIndex { get { return data == null ? -1 : data.buildIndex; } }
        public int handle { get { return data == null ? 0 : data.handle; } }
        public bool isLoaded { get { return data != null && data.isLoaded; } }
        public bool IsValid() { return data != null; }

        public static bool operator ==(Scene a, Scene b) { return a.data == b.data; }
        public static bool operator !=(Scene a, Scene b) { return a.data != b.data; }
        public override bool Equals(object o) { return o is Scene && ((Scene)o).data == data; }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        internal static void RaiseLoaded(Scene s, LoadSceneMode mode) { sceneLoaded?.Invoke(s, mode); }
        internal static void RaiseUnloaded(Scene s) { sceneUnloaded?.Invoke(s); }


        /// <summary>
        /// Always returns false and changes nothing in this stub, unlike Unity, which makes a
        /// loaded scene the active one and returns true.
        /// </summary>
        public static bool SetActiveScene(Scene scene) { return false; }

        public static void LoadScene(string sceneName) { PlayerLoop.LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { PlayerLoop.LoadScene(sceneName, mode); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(PlayerLoop.SceneName(sceneBuildIndex)); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return PlayerLoop.LoadScene(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return PlayerLoop.LoadScene(sceneName, mode); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(PlayerLoop.SceneName(sceneBuildIndex)); }
    }
}
