// The start: the host's part of a Unity player for DStore. It registers the scenes (each a list of
// objects described in Assets/Resources/prefabs.txt), starts the game server stand-in on a free
// loopback port unless DSTORE_SERVER is set, builds the first scene and runs the player loop on
// typed commands, one a line:
//   Type.Method args...   call a public method of the active component of that type (as a tap would)
//   Type.field value      type into that component's InputField, or set its Toggle/Slider/Dropdown
//   show Type             print the texts that this component's active objects show
//   tap Name              tap the active button or toggle of that name (the topmost: a popup's Close, ConfirmButton, ...)
//   wait N                run N seconds of game time
//   pause N               send the app to the background for N seconds of server time, then back
//   quit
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
            else if (parts[0] == "tap") UnityEngine.Object.FindObjectsOfType<Selectable>().OfType<UnityEngine.EventSystems.IPointerClickHandler>().Last(b => ((Component)b).name == parts[1]).OnPointerClick(null);
            else
            {
                int dot = parts[0].IndexOf('.');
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
        PlayerLoop.RunUntilSettled();
        return output.ToString();
    }

    static Type ResolveType(string name)
    {
        foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
        {
            var t = asm.GetType(name) ?? asm.GetType("UnityEngine." + name) ?? asm.GetType("UnityEngine.UI." + name);
            if (t != null && typeof(Component).IsAssignableFrom(t)) return t;
        }
        throw new ArgumentException("no component type " + name);
    }

    /// <summary>The active component of that type (the first, as the player sees it).</summary>
    public static Component Find(string typeName)
    {
        var type = ResolveType(typeName);
        foreach (Component c in UnityEngine.Object.FindObjectsOfType(type))
            if (!(c is Behaviour) || ((Behaviour)c).isActiveAndEnabled) return c;
        throw new ArgumentException("no active " + typeName);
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
