/*
 * Builds the scrollable list of private chat summaries, one `ChatInfoFrame` per non-channel entry
 * in `UserManager.Instance.ChatInfo`. `InitData` sorts the entries and first asks the server for
 * any missing player basic data, so that frames can show names. It then rebuilds the list in
 * `InitList`. While the panel is enabled, it listens on the static `updateChatInfo` event, so
 * other code can refresh a single row by id through `UpdateChatInfo`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RallaLin;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ChatInfoPanel : MonoBehaviour
{
    //****************************************************************
    //  Variables
    //****************************************************************
    //  ==================================================
    public Transform    content;

    public Text         titleText;
    public Text         noContentText;

    private Dictionary<string, ChatInfoFrame> dict;

    /// <summary>
    /// A static event, so callers can reach whichever panel instance is enabled without holding a
    /// reference to it.
    /// </summary>
    public static UIManager.ChangeStringEvent       updateChatInfo;

    //****************************************************************
    //  Static Methods
    //****************************************************************
    public static void UpdateChatInfo(string id) {
        // With no enabled panel subscribed, the event is null and the call does nothing.
        if (ChatInfoPanel.updateChatInfo != null) {
            ChatInfoPanel.updateChatInfo(id);
        }
    }

    //****************************************************************
    //  Methods
    //****************************************************************
    private void Awake() {
        noContentText.text = LanguageManager.GetText("chat_info_empty");

        dict = new Dictionary<string, ChatInfoFrame>();
    }

    private void OnEnable() {
        // Subscribing in `OnEnable` and unsubscribing in `OnDisable` means hidden panels ignore
        // updates and are not kept alive by the static event.
        ChatInfoPanel.updateChatInfo += SetChatInfo;
    }

    private void OnDisable() {
        ChatInfoPanel.updateChatInfo -= SetChatInfo;
    }


    public void InitData() {
        titleText.text = LanguageManager.GetText("chat_title");

        List<GameData.ChatInfoData> list = UserManager.Instance.ChatInfo.Values.ToList();

        // Sorts ascending by `UpdateDate`, so the oldest chat comes first among the children.
        list.Sort((GameData.ChatInfoData a, GameData.ChatInfoData b) => {
            return a.UpdateDate.CompareTo(b.UpdateDate);
        });

        // check chat data and put into name domain
        JSONObject request = new JSONObject();
        request["playerIds"] = new JSONArray();
        foreach(GameData.ChatInfoData data in list) {
            string id = data._id;
            // Only private chats whose partner has no cached basic data are requested; channels
            // are skipped because they are not shown.
            if(SocialManager.Instance.GetPlayerBasicData(id) == null && !data.bChannel) {
                request["playerIds"].Add(id);
            }
        }

        // When some ids are missing, the list is built only after the request completes, so frames
        // can read the fetched names; otherwise it is built right away.
        if(request["playerIds"].Count > 0) {
            GeneralPostRequest o = new GeneralPostRequest("game/social/getBaseData", request.ToString());
            o.SetCompleteAction(delegate() {
                InitList(list);
            });
            DNetworkManager.Instance.PushRequest(o).StartSend();
        } else {
            InitList(list);
        }
    }

    private void InitList(List<GameData.ChatInfoData> list) {
        // Clears the old frames and the map together, so the map only holds frames that exist.
        Utils.DestoryAllChildren(content);
        dict.Clear();
        GameObject prefab = AssetManager.Instance.GetPrefab("ChatInfoFrame");
        foreach(GameData.ChatInfoData data in list) {
            if(data.bChannel) {
                continue;
            }
            GameObject obj = Instantiate(prefab, content);
            ChatInfoFrame frame = obj.GetComponent<ChatInfoFrame>();
            frame.InitData(data);
            Debug.Log("Add : " + data.Topic);
            // Keyed by `Topic`; a second entry with the same `Topic` would make `Add` throw.
            dict.Add(data.Topic, frame);
        }
        // The empty-state text shows only when no frame was added, for example when every entry is
        // a channel.
        noContentText.gameObject.SetActive(dict.Count == 0);
    }

    private void SetChatInfo(string id) {
        // Refreshes a row only when both the row and its chat data exist; unknown ids are ignored.
        if(dict.ContainsKey(id) && UserManager.Instance.ChatInfo.ContainsKey(id)) {
            dict[id].InitData(UserManager.Instance.ChatInfo[id]);
        }
    }
}
