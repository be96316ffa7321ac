// Engine stand-in: Time (simulated by PlayerLoop), Debug (to standard output), Application, Screen, Input and the script attributes.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get { return PlayerLoop.time; } }
        public static float unscaledTime { get { return PlayerLoop.unscaledTime; } }
        /// <summary>
        /// This stub returns the simulated unscaled clock, the same value as unscaledTime. Unity
        /// returns real wall-clock seconds since startup.
        /// </summary>
        public static float realtimeSinceStartup { get { return PlayerLoop.unscaledTime; } }
        public static float deltaTime { get { return PlayerLoop.deltaTime; } }
        public static float unscaledDeltaTime { get { return PlayerLoop.unscaledDeltaTime; } }
        public static float fixedUnscaledDeltaTime { get { return PlayerLoop.Step; } }
        public static float timeScale { get { return PlayerLoop.timeScale; } set { PlayerLoop.timeScale = value; } }
        public static int frameCount { get { return PlayerLoop.frameCount; } }
    }


    public static class Debug
    {
        /// <summary>Where logs go; standard output unless the host points it elsewhere.</summary>
        public static TextWriter Output = Console.Out;

        static void Write(string prefix, object message)
        {
            lock (Output) Output.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
        }

        public static void Log(object message) { Write("", message); }
        /// <summary>
        /// The context argument is ignored here. Unity uses it to highlight that object in the
        /// Editor when the message is selected.
        /// </summary>
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
        public static void LogErrorFormat(string format, params object[] args) { Write("Error: ", string.Format(format, args)); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
        /// <summary>
        /// The Draw calls have empty bodies in this stub. Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public enum UserAuthorization { WebCam = 1, Microphone = 2 }

    public static class Application
    {
        static string assetsPath;
        static string persistentPath;

        /// <summary>The game's Assets folder (Resources, StreamingAssets); found from the working folder unless set.</summary>
        public static string dataPath
        {
            get
            {
                if (assetsPath == null) assetsPath = FindAssets();
                return assetsPath;
            }
            set { assetsPath = value; }
        }

        static string FindAssets()
        {
            var env = Environment.GetEnvironmentVariable("DSTORE_ASSETS");
            if (!string.IsNullOrEmpty(env)) return env;
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    var candidate = Path.Combine(dir.FullName, "src", "Assets");
                    if (Directory.Exists(Path.Combine(candidate, "Resources"))) return candidate;
                }
            return Path.Combine(Directory.GetCurrentDirectory(), "Assets");
        }

        /// <summary>Where PlayerPrefs and downloads are kept: DSTORE_DATA, or a folder under the user's home.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (persistentPath == null)
                {
                    var env = Environment.GetEnvironmentVariable("DSTORE_DATA");
                    persistentPath = !string.IsNullOrEmpty(env) ? env
                        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dstore");
                }
                Directory.CreateDirectory(persistentPath);
                return persistentPath;
            }
            set { persistentPath = value; }
        }

        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static string temporaryCachePath { get { var p = Path.Combine(persistentDataPath, "cache"); Directory.CreateDirectory(p); return p; } }

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        /// <summary>
        /// This is always true in this stub. Unity gives false in the Editor outside Play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static string version { get; set; } = "1.0.0";
        public static string identifier { get; set; } = "com.dstore.game";

        /// <summary>
        /// This stub only logs the URL. Unity opens it with the system's handler, such as the
        /// browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        public static bool HasUserAuthorization(UserAuthorization mode) { return true; }

        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            return new AsyncOperation(() => { });
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height are settable here, with fixed phone-sized defaults. In Unity they are
        /// read-only and give the real window or display size.
        /// </summary>
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>Input: the host sets the pointer and touches (nothing is pressed unless it does). As on a device, the
    /// first touch also drives the mouse: its position, and button 0 down, held and up with the touch's phase.</summary>
    public static class Input
    {
        static Vector3 pointer;
        public static Vector3 mousePosition { get { return touches.Length > 0 ? (Vector3)touches[0].position : pointer; } set { pointer = value; } }
        public static bool[] mouseButtons = new bool[3];
        public static bool[] mouseButtonsDown = new bool[3];
        public static bool[] mouseButtonsUp = new bool[3];
        public static Touch[] touches = new Touch[0];

        public static int touchCount { get { return touches.Length; } }
        public static Touch GetTouch(int index) { return touches[index]; }
        static bool FirstTouch(int button, params TouchPhase[] phases) { return button == 0 && touches.Length > 0 && Array.IndexOf(phases, touches[0].phase) >= 0; }
        public static bool GetMouseButton(int button) { return mouseButtons[button] || FirstTouch(button, TouchPhase.Began, TouchPhase.Moved, TouchPhase.Stationary); }
        public static bool GetMouseButtonDown(int button) { return mouseButtonsDown[button] || FirstTouch(button, TouchPhase.Began); }
        public static bool GetMouseButtonUp(int button) { return mouseButtonsUp[button] || FirstTouch(button, TouchPhase.Ended, TouchPhase.Canceled); }
        /// <summary>
        /// This gives 0 for any name. Unity reads the axes set up in the Input Manager and throws
        /// ArgumentException for a name that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) { return 0f; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }

    [AttributeUsage(AttributeTargets.Field)]
    public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}

namespace UnityEngine.Internal
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class DefaultValueAttribute : Attribute { public DefaultValueAttribute(string value) { } }
}
