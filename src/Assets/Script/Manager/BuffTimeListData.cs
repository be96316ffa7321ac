/*
 * Wrappers that turn BuffManager's time-line and current-buff lists into SimpleJSON arrays.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

/// <summary>
/// 一段時間內 Buff 開始/結束的時間點 (BuffManager.GetBuffTimeLine)，頭尾是計算的開始與結束
/// </summary>
public class BuffTimeListData {
    public List<GameData.BuffTime> list;

    public JSONNode GetJson() {
        JSONNode json = new JSONArray();
        foreach (var time in list) {
            // Each item goes through JsonUtility and is parsed back, so only fields JsonUtility
            // serialises appear.
            json.Add(JSON.Parse(JsonUtility.ToJson(time)));
        }
        return json;
    }
}

/// <summary>
/// 某個時間點身上的 Buff (BuffManager.GetCurrentBuff)
/// </summary>
public class BuffListData {
    public List<GameData.Buff> list;

    public JSONNode GetJson() {
        JSONNode json = new JSONArray();
        foreach (var buff in list) {
            json.Add(JSON.Parse(JsonUtility.ToJson(buff)));
        }
        return json;
    }
}
