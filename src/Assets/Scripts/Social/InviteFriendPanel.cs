/*
 * Builds the invite and binding screen by clearing `content` and appending prefab rows in a fixed
 * order. The rows are an info text, the invite card, the serial input frame with the binding
 * count, the player's own bind token with copy and refresh buttons, one frame per bound account,
 * and a text plus reward frame for each social binding reward entry. Server calls are queued
 * through DNetworkManager. Their completion callbacks re-read UserManager's PlayerSocialData
 * instead of parsing a response. countText and serialText are only assigned while building, so
 * UpdateContent must run before a submit or refresh completes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Linq;
using DStore;

public class InviteFriendPanel : MonoBehaviour {

    /// <summary>
    /// Parent of every generated row. Rows appear in the order they are instantiated, so the call
    /// order in UpdateContent is the layout order.
    /// </summary>
    public Transform content;

    private InviteCardPanel bindingCard;
    /// <summary>
    /// Cached when the token row is built, so RefreshSerial's callback can update the token without
    /// rebuilding the panel.
    /// </summary>
    private Text serialText;
    /// <summary>
    /// Cached when the input frame is built, so SubmitSerial's callback can update the binding
    /// count without rebuilding the panel.
    /// </summary>
    private Text countText;

    /// <summary>
    /// Modal for typing a friend's token. It is hidden in Awake, shown by InputSerial and hidden by
    /// CloseSerial.
    /// </summary>
    public GameObject SerialInputPanel;
    public InputField SerialInputField;
    public Text SerialInputTitleText;
    public Text SerialInputText;

    private void Awake() {
        SerialInputPanel.SetActive(false);
    }

    public void UpdateContent() {
        // Every row is regenerated on each call, so old children must go first or rows would pile
        // up.
        Utils.DestoryAllChildren(content);

        GameData.PlayerSocialData social = UserManager.Instance.PlayerSocialData;

        // The three calls below append the info text, the invite and token rows, then friend and
        // reward rows, in that order.
        NewInnerText(LanguageManager.GetText("invite_info"));

        NewInviteCard();
        NewBindReward();
    }

    private void NewInviteCard() {
        GameObject prefab;
        GameObject obj;
        
        prefab = AssetManager.Instance.GetPrefab("InviteCardPanel");
        obj = Instantiate(prefab, content);
        InviteCardPanel card = obj.GetComponent<InviteCardPanel>();
        card.InitUI(InviteCardPanel.InviteType.INVITE);

        prefab = AssetManager.Instance.GetPrefab("InviteSerialInputFrame");
        obj = GameObject.Instantiate(prefab, content);
        Transform buttonTransform = obj.transform.Find("InputButton");
        buttonTransform.GetComponent<Button>().onClick.AddListener(InputSerial);
        buttonTransform.GetComponentInChildren<Text>().text = LanguageManager.GetText("binding_friend_input");
        obj.transform.Find("CountTitleText").GetComponent<Text>().text = LanguageManager.GetText("binding_friend_count_title");
        countText = obj.transform.Find("CountText").GetComponent<Text>();
        // Shown as used/limit; for example 2 bindings with binding_times 5 shows "2/5".
        countText.text = UserManager.Instance.PlayerSocialData.bind.count + "/" + ConfigManager.GetData("binding_times").AsInt;


        NewInnerText(LanguageManager.GetText("binding_friend_token_title"));

        prefab = AssetManager.Instance.GetPrefab("InviteSerialFrame");
        obj = Instantiate(prefab, content);
        // Kept in a field for RefreshSerial's completion callback.
        serialText =obj.transform.Find("SerialText").GetComponent<Text>();
        serialText.text = UserManager.Instance.PlayerSocialData.bind.token;
        Button copySerialButton = obj.transform.Find("CopyButton").GetComponent<Button>();
        copySerialButton.onClick.AddListener(CopySerial);
        Button refreshSerialButton = obj.transform.Find("RefreshButton").GetComponent<Button>();
        refreshSerialButton.onClick.AddListener(RefreshSerial);
        
    }

    private void InputSerial() {
        SerialInputPanel.SetActive(true);
    }

    public void CloseSerial() {
        SerialInputPanel.SetActive(false);
    }

    public void SubmitSerial() {
        // An empty field sends nothing. The text is not trimmed, and the input panel is not closed
        // here.
        if (SerialInputField.text.Length > 0) {
            SimpleJSON.JSONObject jsonParameters = new SimpleJSON.JSONObject();
            jsonParameters["token"] = SerialInputField.text;
            // The request body is a JSON object with a single "token" key holding the typed text.
            GeneralPostRequest postRequest = new GeneralPostRequest("game/social/bindAccount", jsonParameters.ToString());
            postRequest.SetCompleteAction(
                delegate () {
                    // Recomputes the same used/limit text as the initial build, from whatever
                    // PlayerSocialData holds when the request completes.
                    countText.text = UserManager.Instance.PlayerSocialData.bind.count + "/" + ConfigManager.GetData("binding_times").AsInt;
                }
            );
            // The request is queued first, then sending is started on the returned object.
            DNetworkManager.Instance.PushRequest(postRequest).StartSend();
        }
    }

    void CopySerial() {
        // Copies from PlayerSocialData rather than serialText; the two match once a refresh
        // callback has run.
        UniClipboard.SetText(UserManager.Instance.PlayerSocialData.bind.token);
    }

    void RefreshSerial() {
        GeneralGetRequest getRequest = new GeneralGetRequest("game/social/refreshBindToken");
        getRequest.SetCompleteAction(
            delegate () {
                // The new token is read back from PlayerSocialData after the refresh request
                // completes.
                serialText.text = UserManager.Instance.PlayerSocialData.bind.token;
            }
        );
        DNetworkManager.Instance.PushRequest(getRequest).StartSend();
    }

    /// <summary>
    /// Appends one text row under content, so each call adds a line at the current end of the list.
    /// </summary>
    void NewInnerText(string text) {
        GameObject prefab = AssetManager.Instance.GetPrefab("InviteInnerText");
        GameObject obj = Instantiate(prefab, content);
        Text objText = obj.GetComponent<Text>();
        objText.text = text;
    }

    /// <summary>
    /// Adds one InviteFriendFrame per bound account, then a heading text and an InviteRewardFrame
    /// for every binding reward entry.
    /// </summary>
    void NewBindReward() {
        GameData.PlayerSocialData social = UserManager.Instance.PlayerSocialData;
        List<int> levelList = new List<int>();



        List<int> boundList = new List<int>();

        GameObject framePrefab = AssetManager.Instance.GetPrefab("InviteFriendFrame");

        // Player data for the street selected by the street_bind config value; both loops look up
        // bound players by id in this list.
        List<GameData.PlayerBasicData> streetData = SocialManager.Instance.GetStreetData((int)ConfigManager.GetData("street_bind"));

        for (int i = 0; i < social.bind.account.Count; i++) {
            string playerId = social.bind.account[i];
            
            GameObject obj = GameObject.Instantiate(framePrefab, content);
            InviteFriendFrame frame = obj.GetComponent<InviteFriendFrame>();
            // First throws if no entry has this id, so every id in bind.account must be present in
            // streetData.
            GameData.PlayerBasicData data = streetData.First(x => x._id == playerId);
            // UpdateContent is the callback, which lets a friend frame trigger a rebuild of the
            // whole panel.
            frame.InitData(data, UpdateContent);
            levelList.Add(data.revenue_level);
        }

        // Revenue levels of the bind.bound players are gathered for the level reward counts below.
        for (int i = 0; i < social.bind.bound.Count; i++) {
            string playerId = social.bind.bound[i];
            GameData.PlayerBasicData data = streetData.First(x => x._id == playerId);
            boundList.Add(data.revenue_level);
        }

        GameObject rewardPrefab = AssetManager.Instance.GetPrefab("InviteRewardFrame");

        var socialBindingReward = DataManager.Instance.GetSocialBindingRewardData();
        foreach (var data in socialBindingReward) {
            // Level rewards count bound friends who have reached the entry's para level.
            if (data.Value.type == ConfigManager.GetData("bind_reward_level").AsInt) {
                // 等級
                int count = boundList.Count((x) => x >= data.Value.para);
                int total = ConfigManager.GetData("binding_times").AsInt;
                GameData.RewardListData list = UserManager.Instance.PlayerSocialData.bind.GetRewardGet(data.Key);
                if (list != null) {
                    count -= list.list.Count;
                    total -= list.list.Count;
                }
                Debug.Log("level " + data.Value.para + ", count : " + count);
                // The localized string receives count, total and required level, in that order.
                NewInnerText(LanguageManager.GetText("binding_friend_level", new string[3] { count.ToString(), total.ToString(), data.Value.para.ToString() }));
            } else if (data.Value.type == ConfigManager.GetData("bind_reward_soysauce").AsInt) {
                // 醬油
                NewInnerText(LanguageManager.GetText("binding_friend_purchase_soysauce", new string[2] { social.bind.purchase.ToString(), data.Value.para.ToString() }));
            } else {
                // An entry of unknown type only logs; its reward frame is still created below.
                Debug.LogError("data error");
            }
            // Each reward entry gets its frame right after its heading text.
            GameObject rewardObj = GameObject.Instantiate(rewardPrefab, content);
            InviteRewardFrame reward = rewardObj.GetComponent<InviteRewardFrame>();
            reward.InitData(data.Key);
        }
    }
}
