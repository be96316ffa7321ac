// The start: the host's part of a Unity player for DStore. It registers the scenes (each a list of
// objects described in Assets/Resources/prefabs.txt), starts the game server stand-in on a free
// loopback port unless DSTORE_SERVER is set, builds the first scene and runs the player loop on
// typed commands, one a line:
//   Type.Method args...   call a public method of the active component of that type (as a tap would)
//   Type.field value      type into that component's InputField, or set its Toggle/Slider/Dropdown
//   show Type             print the texts that this component's active objects show
//   tap Name              tap the active clickable (button, toggle, any pointer-click handler) of that name, or on an object
//                         with a component of that type; the topmost
//   Type[i], Name[i]      in any of these: the i-th active one (0 the first, in the order of the hierarchy);
//   Type[Parent]          the one on or under an object named Parent
//   touch P               put a finger on P and lift it; P is a screen point x,y or an object, Type[i] or Name[i]
//                         (a point over its collider, where nothing stands in front, or over its rect)
//   hold P S              hold a finger on P for S seconds, then lift it
//   drag P Q [S [H]]      put a finger on P, hold it still H seconds (0), move it to Q over S seconds (0.5), lift it
//   pinch P F [S]         two fingers either side of P, moved apart (F > 1) or together (F < 1) by F over S seconds (0.5)
//   wait N                run N seconds of game time
//   pause N               send the app to the background for N seconds of server time, then back
//   quit
// After each command the loop runs until the requests it started, and those their answers start, are answered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Start
{
    // The scenes and the objects each holds (prefab names in the description file).
    public static readonly Dictionary<string, string[]> Scenes = new Dictionary<string, string[]>
    {
        { "LoadingScene", new[] { "DSceneManager", "MainCanvas", "EventSystem", "NetworkManager", "AssetManager", "ConfigManager", "AudioSourceManager" } },
        { "MainScene", new[] { "UserManager", "SocialManager", "RevenueManager", "ADManager" } },
        { "Store", new[] { "StoreScene" } },
        { "StoreAppearance", new[] { "StoreAppearanceScene" } },
        { "Shop", new[] { "ShopScene" } },
        { "Social", new[] { "SocialScene" } },
        { "Roulette", new[] { "RouletteScene" } },
    };

    public static GameServer.Server Server;

    static void Main()
    {
        NativeGallery.PickedImagePath = Environment.GetEnvironmentVariable("DSTORE_PICTURE");   // the image the gallery hands over
        StartServer(Path.Combine(Application.persistentDataPath, "server.json"));
        Boot();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            if (line == "quit") break;
            Console.WriteLine("> " + line);
            Console.Write(Execute(line));
        }
        PlayerLoop.ApplicationQuit();
        if (Server != null) Server.Stop();
    }

    /// <summary>Starts the server stand-in on a free loopback port unless DSTORE_SERVER names one.</summary>
    public static void StartServer(string stateFile = null)
    {
        if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DSTORE_SERVER"))) return;
        string assets = Path.Combine(Application.dataPath, "StreamingAssets");
        Server = new GameServer.Server(Path.Combine(assets, "Android", "data.assets") + Path.PathSeparator + Path.Combine(Application.dataPath, "Resources"), assets, stateFile);
        var t0 = DateTime.UtcNow.AddSeconds(-Time.unscaledTime);
        Server.Clock = () => t0.AddSeconds(Time.unscaledTime);   // the server's time follows the game's simulated time
        string url = Server.Start();
        IPConsts.IP_LOGIN_SERVER = url;
        IPConsts.IP_GAME_SERVER = url + "game/";
        IPConsts.ASSET_SERVER = url;
    }

    public static void RegisterScenes()
    {
        foreach (var scene in Scenes)
        {
            var names = scene.Value;
            PlayerLoop.RegisterScene(scene.Key, () =>
            {
                foreach (var name in names)
                {
                    var go = UnityEngine.Object.Instantiate(PrefabLibrary.Get(name));
                    go.name = name;
                }
            });
        }
    }

    /// <summary>Builds the first scene and runs until the boot settles.</summary>
    public static void Boot()
    {
        RegisterScenes();
        PlayerLoop.LoadFirstScene("LoadingScene");
        PlayerLoop.RunUntilSettled();
    }

    /// <summary>Runs one typed command, then the loop until requests and short timers settle; returns what it printed.</summary>
    public static string Execute(string line)
    {
        var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        var output = new StringWriter();
        try
        {
            if (parts[0] == "wait") { PlayerLoop.Run(float.Parse(parts[1])); return ""; }
            if (parts[0] == "pause")
            {
                PlayerLoop.ApplicationPause(true);
                if (Server != null) Server.ClockOffset += TimeSpan.FromSeconds(double.Parse(parts[1]));
                PlayerLoop.ApplicationPause(false);
            }
            else if (parts[0] == "show") Show(Find(parts[1]), output);
            else if (parts[0] == "tap") Tap(parts[1]);
            else if (Touches.ContainsKey(parts[0])) Touches[parts[0]](parts.Skip(1).ToArray());
            else
            {
                int dot = parts[0].IndexOf('.', Math.Max(0, parts[0].IndexOf(']')));
                var target = Find(parts[0].Substring(0, dot));
                string member = parts[0].Substring(dot + 1);
                string[] args = parts.Skip(1).ToArray();
                if (!SetField(target, member, string.Join(" ", args)))
                {
                    object result = Call(target, member, args);
                    if (result != null) output.WriteLine(result);
                }
            }
        }
        catch (Exception e)
        {
            output.WriteLine("error: " + (e is TargetInvocationException ? e.InnerException : e).Message);
        }
        PlayerLoop.RunUntilSettled(Settle);
        return output.ToString();
    }

    static Type ResolveType(string name, bool required = true)
    {
        foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
        {
            var t = asm.GetType(name) ?? asm.GetType("UnityEngine." + name) ?? asm.GetType("UnityEngine.UI." + name) ?? asm.GetType("UnityEngine.EventSystems." + name);
            if (t != null && typeof(Component).IsAssignableFrom(t)) return t;
        }
        if (required) throw new ArgumentException("no component type " + name);
        return null;
    }

    /// <summary>Seconds without a request under way after which a command's answers count as in: those that start another
    /// request do so within a few frames.</summary>
    const float Settle = 0.3f;

    /// <summary>The active component of that type: the first, as the player sees it, or as "Type[i]" or "Type[Parent]" picks it.</summary>
    public static Component Find(string selector)
    {
        string name = Name(selector);
        var type = ResolveType(name);
        return Pick(selector, UnityEngine.Object.FindObjectsOfType(type).Cast<Component>().Where(c => !(c is Behaviour) || ((Behaviour)c).isActiveAndEnabled), false);
    }

    static string Name(string selector)
    {
        int open = selector.IndexOf('[');
        return open > 0 && selector.EndsWith("]") ? selector.Substring(0, open) : selector;
    }

    /// <summary>One of the candidates (in hierarchy order): by the selector's index, or on or under the object that its
    /// brackets name, else the first (or the last, the topmost, when last is set).</summary>
    static T Pick<T>(string selector, IEnumerable<T> candidates, bool last) where T : Component
    {
        var list = candidates.ToList();
        string name = Name(selector), key = selector.Length > name.Length ? selector.Substring(name.Length + 1, selector.Length - name.Length - 2) : null;
        int index;
        if (key != null && int.TryParse(key, out index))
        {
            if (index < 0 || index >= list.Count) throw new ArgumentException("there are " + list.Count + " active " + name);
            return list[index];
        }
        if (key != null) list = list.Where(c => c.GetComponentsInParent<Transform>(true).Any(t => t.name == key)).ToList();
        if (list.Count == 0) throw new ArgumentException("no active " + selector);
        return last ? list[list.Count - 1] : list[0];
    }

    /// <summary>Taps a button, toggle or other pointer-click handler whose object has that name or a component of that type, as a finger would.</summary>
    static void Tap(string selector)
    {
        string name = Name(selector);
        var target = Pick(selector, UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()
            .Where(c => c is UnityEngine.EventSystems.IPointerClickHandler && c.isActiveAndEnabled && (c.name == name || c.GetComponents<Component>().Any(o => o.GetType().Name == name))
                        && (c.GetComponent<Graphic>() == null || c.GetComponent<Graphic>().raycastTarget)), true);   // a finger reaches what takes raycasts
        var eventSystem = UnityEngine.EventSystems.EventSystem.current;
        var at = ScreenPoint(target.gameObject);
        ((UnityEngine.EventSystems.IPointerClickHandler)target).OnPointerClick(eventSystem == null ? null
            : new UnityEngine.EventSystems.PointerEventData(eventSystem) { position = at, pressPosition = at, pointerPress = target.gameObject, clickCount = 1 });
    }

    // Touch ------------------------------------------------------------------------------------------

    static readonly Dictionary<string, Action<string[]>> Touches = new Dictionary<string, Action<string[]>>
    {
        { "touch", a => { var at = new[] { Point(a[0]) }; Press(at, at, 0f, 0f); } },
        { "hold", a => { var at = new[] { Point(a[0]) }; Press(at, at, 0f, Seconds(a, 1, 0f)); } },
        { "drag", a => { var from = Point(a[0]); Press(new[] { from }, new[] { Point(a[1]) }, Seconds(a, 2, 0.5f), Seconds(a, 3, 0f)); } },
        { "pinch", a =>
            {
                Vector2 at = Point(a[0]), apart = new Vector2(100, 0);
                float by = Seconds(a, 1, 1f);
                Press(new[] { at - apart, at + apart }, new[] { at - apart * by, at + apart * by }, Seconds(a, 2, 0.5f), 0f);
            } },
    };

    static float Seconds(string[] args, int i, float otherwise)
    {
        return i < args.Length ? float.Parse(args[i], System.Globalization.CultureInfo.InvariantCulture) : otherwise;
    }

    /// <summary>Fingers put down at from, held still for hold seconds, moved to to over move seconds, then lifted.</summary>
    static void Press(Vector2[] from, Vector2[] to, float move, float hold)
    {
        Fingers(TouchPhase.Began, from);
        for (float t = 0; t < hold; t += PlayerLoop.Step) Fingers(TouchPhase.Stationary, from);
        for (float t = PlayerLoop.Step; t < move; t += PlayerLoop.Step) Fingers(TouchPhase.Moved, from.Select((f, i) => Vector2.Lerp(f, to[i], t / move)).ToArray());
        Fingers(TouchPhase.Moved, to);
        Fingers(TouchPhase.Ended, to);
        Input.touches = new Touch[0];
    }

    static void Fingers(TouchPhase phase, Vector2[] at)
    {
        at = at.Select(p => new Vector2(Mathf.Round(p.x), Mathf.Round(p.y))).ToArray();   // a screen reports whole pixels
        var before = Input.touches;
        Input.touches = at.Select((p, i) =>
        {
            var delta = before.Length > i && phase != TouchPhase.Began ? p - before[i].position : Vector2.zero;
            return new Touch { fingerId = i, position = p, deltaPosition = delta, phase = phase == TouchPhase.Moved && delta == Vector2.zero ? TouchPhase.Stationary : phase };
        }).ToArray();
        Input.mousePosition = at[0];
        PlayerLoop.Frame();
    }

    /// <summary>A screen point "x,y", or the point over an object of that type or name (refused when it lies off the screen).</summary>
    static Vector2 Point(string token)
    {
        var xy = token.Split(',');
        float x, y;
        var invariant = System.Globalization.CultureInfo.InvariantCulture;
        if (xy.Length == 2 && float.TryParse(xy[0], System.Globalization.NumberStyles.Float, invariant, out x)
            && float.TryParse(xy[1], System.Globalization.NumberStyles.Float, invariant, out y)) return new Vector2(x, y);
        string name = Name(token);
        var type = ResolveType(name, false);
        var objects = type != null ? UnityEngine.Object.FindObjectsOfType(type).Cast<Component>().Select(c => c.transform)
            : UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == name);
        var at = ScreenPoint(Pick(token, objects, false).gameObject);
        if (at.x < 0 || at.x > Screen.width || at.y < 0 || at.y > Screen.height) throw new ArgumentException(token + " lies off the screen, at " + at);
        return at;
    }

    /// <summary>Where a finger touches the object: over its collider where a ray from the camera meets it first (waiting up to
    /// five seconds while others pass in front), over its 2D collider or its rect, else over its position.</summary>
    static Vector2 ScreenPoint(GameObject go)
    {
        var collider = go.GetComponentInChildren<Collider>();
        if (collider != null && Camera.main != null)
        {
            RaycastHit hit;
            for (float t = 0; t <= 5; t += PlayerLoop.Step, PlayerLoop.Frame())
                foreach (float dx in new[] { 0f, -0.3f, 0.3f })
                    foreach (float dz in new[] { 0f, -0.3f, 0.3f })
                    {
                        var box = collider.bounds;
                        Vector2 at = Camera.main.WorldToScreenPoint(new Vector3(box.center.x + dx, box.max.y, box.center.z + dz));
                        if (Physics.Raycast(Camera.main.ScreenPointToRay(at), out hit) && hit.collider.transform.IsChildOf(go.transform)) return at;
                    }
            throw new ArgumentException("something stands in front of " + go.name);
        }
        var canvas = go.GetComponentInParent<Canvas>();
        if (canvas != null) canvas = canvas.rootCanvas;
        if (go.transform is RectTransform && canvas != null && (canvas.renderMode != RenderMode.WorldSpace || canvas.worldCamera == null))
            return go.transform.position;
        var camera = canvas != null ? canvas.worldCamera     // else the scene's own camera, its main one first (the store's, the storefront's)
            : UnityEngine.Object.FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled && c.gameObject.scene == go.scene)
                .OrderBy(c => c.CompareTag("MainCamera") ? 0 : 1).FirstOrDefault() ?? Camera.main;
        var collider2D = go.GetComponent<Collider2D>();
        return camera.WorldToScreenPoint(collider2D != null ? collider2D.bounds.center : go.transform.position);
    }

    static bool SetField(Component target, string name, string value)
    {
        var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        var field = target.GetType().GetField(name, flags);
        if (field == null || !typeof(Component).IsAssignableFrom(field.FieldType) && field.FieldType != typeof(GameObject)) return false;
        var obj = field.GetValue(target);
        var go = obj is GameObject ? (GameObject)obj : ((Component)obj).gameObject;
        var input = go.GetComponent<InputField>();
        var toggle = go.GetComponent<Toggle>();
        var slider = go.GetComponent<Slider>();
        var dropdown = go.GetComponent<Dropdown>();
        if (input != null) { input.ActivateInputField(); input.text = value; input.DeactivateInputField(); }
        else if (toggle != null) toggle.isOn = bool.Parse(value);
        else if (slider != null) slider.value = float.Parse(value);
        else if (dropdown != null) dropdown.value = int.Parse(value);
        else return false;
        return true;
    }

    static object Call(Component target, string name, string[] args)
    {
        var method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
            .Where(m => m.Name == name && m.GetParameters().Length >= args.Length
                        && m.GetParameters().Count(p => !p.IsOptional) <= args.Length)
            .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
        if (method == null) throw new ArgumentException(target.GetType().Name + " has no public " + name + " for " + args.Length + " arguments");
        var ps = method.GetParameters();
        var values = new object[ps.Length];
        for (int i = 0; i < ps.Length; i++)
            values[i] = i < args.Length ? Convert(args[i], ps[i].ParameterType) : (ps[i].IsOptional ? ps[i].DefaultValue : null);
        object result = method.Invoke(target, values);
        if (result is IEnumerator && target is MonoBehaviour) { ((MonoBehaviour)target).StartCoroutine((IEnumerator)result); return null; }
        return result;
    }

    static object Convert(string arg, Type type)
    {
        if (type == typeof(string)) return arg;
        if (type.IsEnum) return Enum.Parse(type, arg, true);
        if (type.IsPrimitive) return System.Convert.ChangeType(arg, type, System.Globalization.CultureInfo.InvariantCulture);
        return null;
    }

    static void Show(Component target, TextWriter output)
    {
        foreach (var text in target.GetComponentsInChildren<Text>())
            if (!string.IsNullOrEmpty(text.text)) output.WriteLine(PathOf(text.transform, target.transform) + ": " + text.text);
    }

    static string PathOf(Transform t, Transform root)
    {
        var names = new List<string>();
        for (; t != null && t != root; t = t.parent) names.Insert(0, t.name);
        return names.Count == 0 ? root.name : string.Join("/", names);
    }
}
