/*
 * Stores and reads values in Unity PlayerPrefs by type: strings and bools as text, ints and floats
 * natively, anything else as JsonUtility JSON. Keys can carry a player-id prefix so per-player
 * values stay apart.
 */
using UnityEngine;

public class SaveManager {

    /// <summary>
    /// With bPrefix set but no UserManager.Instance, the bare name is used, so values saved before
    /// and after the instance exists land under different keys.
    /// </summary>
    static string GetName(bool bPrefix, string loadName) {
        return (bPrefix && (UserManager.Instance != null)) ? (UserManager.Instance.playerId + "_" + loadName) : loadName;
    }

    public static void Save<T>(bool bPrefix, string _loadName, T data) {
        var loadName = GetName(bPrefix, _loadName);
        // A bool is written as its ToString text, which Load reads back with bool.Parse.
        if (typeof(T) == typeof(string) || typeof(T) == typeof(bool)) {
            PlayerPrefs.SetString(loadName, data.ToString());
        } else if (typeof(T) == typeof(int)) {
            PlayerPrefs.SetInt(loadName, int.Parse(data.ToString()));
        } else if (typeof(T) == typeof(float)) {
            PlayerPrefs.SetFloat(loadName, float.Parse(data.ToString()));
        } else {


            string json = JsonUtility.ToJson(data);
            PlayerPrefs.SetString(loadName, json);
        }

        // Each Save writes PlayerPrefs to disk at once.
        PlayerPrefs.Save();
    }

    public static T Load<T>(bool bPrefix, string _loadName, T defaultValue = default(T)) {
        var loadName = GetName(bPrefix, _loadName);
        if (typeof(T) == typeof(string)) {
            return (T)System.Convert.ChangeType(PlayerPrefs.GetString(loadName, System.Convert.ToString(defaultValue)), typeof(T));
        } else if (typeof(T) == typeof(int)) {
            return (T)System.Convert.ChangeType(PlayerPrefs.GetInt(loadName, int.Parse(defaultValue.ToString())), typeof(T));
        } else if (typeof(T) == typeof(float)) {
            return (T)System.Convert.ChangeType(PlayerPrefs.GetFloat(loadName, float.Parse(defaultValue.ToString())), typeof(T));
        } else if (typeof(T) == typeof(bool)) {
            return (T)System.Convert.ChangeType(bool.Parse(PlayerPrefs.GetString(loadName, defaultValue.ToString())), typeof(T));
        } else {
            // Other types read through the string branch; a missing or empty entry returns
            // defaultValue without parsing JSON.
            string json = Load(bPrefix, _loadName, string.Empty);
            if (json.Length > 0) {
                T result = JsonUtility.FromJson<T>(json);
                return result;
            } else {
                return defaultValue;
            }
        }
    }

    public static bool HasKey(bool bPrefix, string _loadName) {
        var loadName = GetName(bPrefix,_loadName);
        return PlayerPrefs.HasKey(loadName);
    }

    /// <summary>
    /// 登出的清掉密碼
    /// </summary>
    public static void ClearAccount()
    {
        PlayerPrefs.DeleteKey("Account");
        PlayerPrefs.DeleteKey("Password");
    }

}
