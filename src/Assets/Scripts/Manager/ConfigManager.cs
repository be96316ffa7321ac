/*
 * Holds configuration values by name, built from a bundled config.json in which server-supplied
 * entries take precedence. serverConfigMap keeps the server values apart, so a later UpdateData
 * reload of the local file reapplies them on top. Lookups return an empty JSON object instead of
 * null. The instance comes from a component placed in a scene, since nothing here creates it.
 */
using UnityEngine;
using SimpleJSON;
using System.Collections.Generic;

public class ConfigManager : MonoBehaviour {

    /// <summary>
    /// Effective values: the local config merged with the server overrides.
    /// </summary>
    private Dictionary<string, JSONNode> configMap;
    private Dictionary<string, JSONNode> serverConfigMap;

    private static ConfigManager instance = null;

    public static bool IsInit { get { return instance != null; } }

    private static ConfigManager Instance { get { return instance; } }
	
    private void Awake()
    {
        if (instance == null)
	    {
			instance = this;
            configMap = new Dictionary<string, JSONNode>();
            serverConfigMap = new Dictionary<string, JSONNode>();
	    }
	    else if(instance != this)
	    {
            Destroy(gameObject);
	    }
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
        configMap.Clear();
        // config.json is expected to hold an arrayData array of objects with name and value; a
        // repeated name in it makes Add throw.
        JSONNode source = DataManager.ParseJson(DataManager.LoadResourceTextfileFromAsset("config.json"));
        if (source["arrayData"].IsArray)
        {
            for (int i = 0; i < source["arrayData"].AsArray.Count; i++)
            {
                JSONNode pData = source["arrayData"][i];
                configMap.Add((string)pData["name"], pData["value"]);
            }
        }
        // Reapplies the server values so that a reload never loses them.
        if(serverConfigMap.Count > 0)
        {
            foreach (KeyValuePair<string, JSONNode> item in serverConfigMap)
            {
                if(configMap.ContainsKey(item.Key))
                {
                    configMap.Remove(item.Key);
                }
                configMap.Add(item.Key, item.Value);
            }
        }
    }

    /// <summary>
    /// Requires the instance to exist. Each entry replaces any value of the same name in both maps,
    /// and removing it first avoids the duplicate-key exception of Add. Input that is not an array
    /// is ignored.
    /// </summary>
    public static void InitDataWithServer(JSONNode serverJson)
    {
        if (serverJson.IsArray)
        {
            for (int i = 0; i < serverJson.AsArray.Count; i++)
            {
                JSONNode pData = serverJson[i];
                if (Instance.configMap.ContainsKey((string)pData["name"]))
                {
                    Instance.configMap.Remove((string)pData["name"]);
                }
                if (Instance.serverConfigMap.ContainsKey((string)pData["name"]))
                {
                    Instance.serverConfigMap.Remove((string)pData["name"]);
                }
                Instance.configMap.Add((string)pData["name"], pData["value"]);
                Instance.serverConfigMap.Add((string)pData["name"], pData["value"]);
            }
        }
    }

    /// <summary>
    /// Returns a fresh empty JSONObject when the manager is missing or the tag is unknown, so
    /// callers never get null.
    /// </summary>
    public static JSONNode GetData(string configTag)
    {
        if ( Instance == null)
        {
            return new JSONObject();
        }
        else
        {
            JSONNode configNode;
            if( Instance.configMap.TryGetValue(configTag, out configNode) )
            {
                return configNode;
            }
            Debug.LogWarning("Config Get Data Not Found : \"" + configTag + "\"");
            return new JSONObject();
        }
    }

    public static Color GetColor(string configTag)
    {
        // A missing tag yields a JSONObject, whose AsArray is null in SimpleJSON, so it takes the
        // error path.
        var array = GetData(configTag).AsArray;
        if (array != null)
        {
            if (array.Count == 3)
            {
                // Channels run from 0 to 255: for example, [255, 128, 0] gives (1, about 0.502, 0)
                // with alpha 1.
                return new Color(array[0]/255f, array[1]/255f, array[2]/255f);
            }
            else if (array.Count == 4)
            {
                return new Color(array[0] / 255f, array[1] / 255f, array[2] / 255f, array[3] / 255f);
            }
        }
        // Any other shape logs an error and falls back to white.
        Debug.LogError("Error Color Data");
        return Color.white;
    }
}
