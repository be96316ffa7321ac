// Stand-in helper (no outside counterpart): a hidden MonoBehaviour that lets the plug-in stand-ins
// (Firebase, Appodeal, SoundManager) run work on the engine's main loop: next frame, after some
// simulated seconds, as a coroutine, or posted from another thread. Also the one Reset for tests.
using System;
using System.Collections;
using System.Collections.Concurrent;
using UnityEngine;

namespace PluginStandIns
{
    /// <summary>Runs the plug-in stand-ins' deferred work inside the player loop.</summary>
    internal sealed class PluginRunner : MonoBehaviour
    {
        static PluginRunner instance;
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();

        /// <summary>The runner, created on first use (call from the main thread).</summary>
        internal static PluginRunner Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("[PluginStandIns]");
                    instance = go.AddComponent<PluginRunner>();
                    DontDestroyOnLoad(go);
                }
                return instance;
            }
        }

        /// <summary>Queues an action for the next frame's Update. Safe from any thread once the runner exists.</summary>
        internal static void Post(Action action)
        {
            if (action != null) posted.Enqueue(action);
        }

        /// <summary>Makes sure the runner exists, then queues the action for the next frame.</summary>
        internal static void NextFrame(Action action)
        {
            var unused = Instance;
            Post(action);
        }

        /// <summary>Runs the action after the given simulated seconds.</summary>
        internal static Coroutine After(float seconds, Action action)
        {
            return Instance.StartCoroutine(Delay(seconds, action));
        }

        internal static Coroutine Run(IEnumerator routine)
        {
            return Instance.StartCoroutine(routine);
        }

        internal static void Stop(Coroutine routine)
        {
            if (routine != null && instance != null) instance.StopCoroutine(routine);
        }

        static IEnumerator Delay(float seconds, Action action)
        {
            if (seconds > 0f) yield return new WaitForSeconds(seconds);
            else yield return null;
            action();
        }

        void Update()
        {
            // Only what was queued before this frame runs now; actions queued meanwhile wait a frame.
            int count = posted.Count;
            for (int i = 0; i < count && posted.TryDequeue(out var action); i++)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void ResetRunner()
        {
            while (posted.TryDequeue(out var unused)) { }
            if (instance != null)
            {
                instance.StopAllCoroutines();
                DestroyImmediate(instance.gameObject);
            }
            instance = null;
        }
    }

    /// <summary>For tests and the host: puts every plug-in stand-in back to its first state.</summary>
    public static class StandIns
    {
        /// <summary>
        /// Forgets the signed-in Firebase user and its user table, phone verifications, the Facebook login,
        /// the Appodeal state, the clipboard, the gallery pick, the SoundManager's music list and queued work.
        /// Call it next to PlayerLoop.Reset() between tests.
        /// </summary>
        public static void Reset()
        {
            PluginRunner.ResetRunner();
            Firebase.FirebaseApp.ResetStandIn();
            Facebook.Unity.FB.ResetStandIn();
            AppodealAds.Unity.Api.Appodeal.ResetStandIn();
            UniClipboard.ResetStandIn();
            NativeGallery.ResetStandIn();
            DigitalRuby.SoundManagerNamespace.SoundManager.ResetStandIn();
        }
    }
}
