/*
 * Runs as a scene-surviving singleton: the first instance builds the three maps in Awake, and any
 * later copy destroys itself. Every public getter is static and goes through that instance. With
 * no instance, or a missing key or field, they log a warning and return the not-found string
 * instead of throwing. UpdateData rebuilds all three maps from the file, so a changed language
 * table takes effect for later lookups only.
 */
using UnityEngine;
using SimpleJSON;
using System.Collections.Generic;

// The game's texts: the language table "language.json" read from the asset bundles.
// textData: key -> text, with "{0}", "{1}" ... filled by the arguments in order.
// nameData: id -> name, info and the image name of a resource.
// errorData: error code -> message and handle code (what ErrorHandle does after the popup).
// A key that is not in the table comes back as "Not Found : <key>".
public class LanguageManager : MonoBehaviour {

    private const string NOT_FOUND = "Not Found : ";

    private Dictionary<string, string> textMap;
    private Dictionary<string, JSONNode> nameMap;
    private Dictionary<int, JSONNode> errorMap;

    private static LanguageManager instance = null;

    public static bool IsInit { get { return instance != null; } }

    private static LanguageManager Instance { get { return instance; } }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            textMap = new Dictionary<string, string>();
            nameMap = new Dictionary<string, JSONNode>();
            errorMap = new Dictionary<int, JSONNode>();
            InitData();
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
        // Keeps the instance across scene loads, so the maps are loaded once.
        DontDestroyOnLoad(gameObject);
    }

    public static void UpdateData()
    {
        if (Instance != null)
        {
            Instance.InitData();
        }
    }

    private void InitData()
    {
        // Cleared first so that keys dropped from the file do not survive a reload.
        textMap.Clear();
        nameMap.Clear();
        errorMap.Clear();
        JSONNode source = DataManager.ParseJson(DataManager.LoadResourceTextfileFromAsset("language.json"));
        // Each section is optional: if it is missing or not an array, that map stays empty and its
        // lookups return the not-found string.
        if (source["textData"].IsArray)
        {
            for (int i = 0; i < source["textData"].AsArray.Count; i++)
            {
                JSONNode pData = source["textData"][i];
                // A key that appears twice keeps the later entry's text.
                textMap[(string)pData["key"]] = (string)pData["text"];
            }
        }
        if (source["nameData"].IsArray)
        {
            for (int i = 0; i < source["nameData"].AsArray.Count; i++)
            {
                JSONNode pData = source["nameData"][i];
                nameMap[(string)pData["id"]] = pData;
            }
        }
        if (source["errorData"].IsArray)
        {
            for (int i = 0; i < source["errorData"].AsArray.Count; i++)
            {
                JSONNode pData = source["errorData"][i];
                // Error ids are stored by their integer value, so GetErrorMessage and
                // GetErrorHandle look them up by int.
                errorMap[pData["id"].AsInt] = pData;
            }
        }
        Debug.Log("Language Init : " + textMap.Count + " texts, " + nameMap.Count + " names, " + errorMap.Count + " errors");
    }

    // "{0}" is the first argument, "{1}" the second ...
    private static string Format(string text, string[] args)
    {
        // Replaces every occurrence of each numbered placeholder. "Get {0} x{1}" with "Coin" and
        // "3" gives "Get Coin x3". Extra arguments are ignored, and a placeholder with no argument
        // stays as written. An argument that itself contains "{1}" is replaced again by the next
        // pass.
        for (int i = 0; i < args.Length; i++)
        {
            text = text.Replace("{" + i + "}", args[i]);
        }
        return text;
    }

    private static string NotFound(string type, string key)
    {
        Debug.LogWarning("Language " + type + " Not Found : \"" + key + "\"");
        return NOT_FOUND + key;
    }

    public static bool HasText(string key)
    {
        // False when no instance exists yet, not only when the key is missing.
        return Instance != null && Instance.textMap.ContainsKey(key);
    }

    public static string GetText(string key, params string[] args)
    {
        string text;
        if (Instance != null && Instance.textMap.TryGetValue(key, out text))
        {
            return Format(text, args);
        }
        return NotFound("Text", key);
    }

    private static JSONNode GetNameData(string id, string field)
    {
        JSONNode nameNode;
        // Null when there is no instance, the id is unknown, or that entry lacks the field;
        // callers turn null into the not-found string.
        if (Instance != null && Instance.nameMap.TryGetValue(id, out nameNode) && nameNode[field] != null)
        {
            return nameNode[field];
        }
        return null;
    }

    public static string GetName(string id)
    {
        JSONNode name = GetNameData(id, "name");
        if (name != null)
        {
            return (string)name;
        }
        return NotFound("Name", id);
    }

    public static string GetName(int id)
    {
        // Name entries are keyed by the id's decimal string.
        return GetName(id.ToString());
    }

    public static string GetInfo(int id)
    {
        JSONNode info = GetNameData(id.ToString(), "info");
        if (info != null)
        {
            return (string)info;
        }
        return NotFound("Info", id.ToString());
    }

    // The sprite name of a resource (coin, social coin, soy sauce ...), for AssetManager.GetImage.
    public static string GetResourceImageName(int id)
    {
        JSONNode image = GetNameData(id.ToString(), "image");
        if (image != null)
        {
            return (string)image;
        }
        return NotFound("Resource Image", id.ToString());
    }

    private static JSONNode GetErrorData(int errorCode, string field)
    {
        JSONNode errorNode;
        if (Instance != null && Instance.errorMap.TryGetValue(errorCode, out errorNode) && errorNode[field] != null)
        {
            return errorNode[field];
        }
        return null;
    }

    public static string GetErrorMessage(int errorCode, params string[] args)
    {
        JSONNode message = GetErrorData(errorCode, "message");
        if (message != null)
        {
            return Format((string)message, args);
        }
        return NotFound("Error Message", errorCode.ToString());
    }

    // The handle code ErrorHandle.OnError acts on: RESTART, LOGIN, REGISTER, UPDATE, FORCE_UPDATE, POP_TO_ROOT, AUTO_LOGIN, NONE ...
    public static string GetErrorHandle(int errorCode)
    {
        JSONNode handle = GetErrorData(errorCode, "handle");
        if (handle != null)
        {
            return (string)handle;
        }
        return NotFound("Error Handle", errorCode.ToString());
    }

    // A byte count as a readable size: "512 B", "1.5 KB", "23.75 MB".
    public static string GetSize(float bytes)
    {
        string[] units = { "B", "KB", "MB", "GB" };
        int unit = 0;
        // Divides by 1024 until below 1024 or the last unit is reached. 1536 gives "1.5 KB", and a
        // size past the last unit stays in GB. "0.##" keeps at most two decimals, drops trailing
        // zeros, and uses the current culture's decimal separator.
        while (bytes >= 1024f && unit < units.Length - 1)
        {
            bytes /= 1024f;
            unit++;
        }
        return bytes.ToString("0.##") + " " + units[unit];
    }
}
