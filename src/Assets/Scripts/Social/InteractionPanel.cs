/*
 * Builds a row of action buttons for a player's street view and sends each click to a panel or a
 * server request. InitType clears the old buttons and stores the street type and target player id.
 * It then adds five buttons for OTHERS_STREET and a different five for any other street type.
 * AddButton fills two maps, one from action to label and one from action to notice badge.
 * UpdateText and UpdateNotice read those maps. UpdateNotice also runs whenever UIManager raises
 * its notice event while the panel is enabled.
 */
using DStore;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class InteractionPanel : MonoBehaviour
{
    /// <summary>
    /// AddButton and UpdateText both switch on this enum, and both maps are keyed by it. A new
    /// entry with no case in AddButton gets no click listener, and with no case in UpdateText it
    /// keeps the prefab's own label.
    /// </summary>
    public enum InteractionType
    {
        SEND_GIFT,
        MY_SHOP,
        EXCHANGE,
        ADD_FRIEND,
        SOCIAL_HISTORY,
        PROFILE,
        BUY_GIFT,
        SHOP,
        CHAT,
        CHAT_HISTORY,
        FIND
    }

    /// <summary>
    /// Parent of the spawned buttons. InitType destroys all its children before rebuilding, so
    /// calling InitType again replaces the buttons instead of adding more.
    /// </summary>
    public Transform content;

    SocialScript.StreetType type;
    private SocialScript.StreetType Type { get { return type; } }

    /// <summary>
    /// The target player. The ADD_FRIEND label and the Profile, BuyGift, Shop and Chat handlers all
    /// use it.
    /// </summary>
    string playerId;

    UnityAction<string> callback;

    /// <summary>
    /// Both maps are recreated on each InitType call and filled only by AddButton. An action has an
    /// entry only if its button exists for the current street type, which is why UpdateText and
    /// UpdateNotice check ContainsKey first.
    /// </summary>
    Dictionary<InteractionType, Text> buttonTextMap;
    Dictionary<InteractionType, GameObject> buttonNoticeMap;

    public Animator generalAnimator;
    public Text interactionTitleText;
    public Text lastLoginText;

    private void OnEnable()
    {
        // The handler is added here and removed in OnDisable, so only an enabled panel refreshes
        // its badges on notices, and the event stops referencing this instance once it is
        // disabled.
        UIManager.noticeEvent += UpdateNotice;
        generalAnimator.SetTrigger("OnTrigger");
    }

    private void OnDisable()
    {
        UIManager.noticeEvent -= UpdateNotice;
    }

    /// <summary>
    /// Sets each badge from current manager state. Social history lights when CheckInvite returns
    /// true or bNewSocialRecord is set. Chat history lights when the unread count is above zero. My
    /// shop lights when NeedEmpty returns true, and send gift when CanSendSocialGift returns true.
    /// Badges for actions not shown on this street are skipped.
    /// </summary>
    public void UpdateNotice()
    {
        if(buttonNoticeMap.ContainsKey(InteractionType.SOCIAL_HISTORY))
        {
            GameObject go = buttonNoticeMap[InteractionType.SOCIAL_HISTORY];
            go.gameObject.SetActive(UserManager.Instance.CheckInvite() || InfoManager.Instance.bNewSocialRecord);
        }
        if (buttonNoticeMap.ContainsKey(InteractionType.CHAT_HISTORY))
        {
            GameObject go = buttonNoticeMap[InteractionType.CHAT_HISTORY];
            go.gameObject.SetActive(UserManager.Instance.GetUnread() > 0);
        }
        if (buttonNoticeMap.ContainsKey(InteractionType.MY_SHOP))
        {
            GameObject go = buttonNoticeMap[InteractionType.MY_SHOP];
            go.gameObject.SetActive(UserManager.Instance.PlayerSocialData.NeedEmpty());
        }
        if (buttonNoticeMap.ContainsKey(InteractionType.SEND_GIFT))
        {
            GameObject go = buttonNoticeMap[InteractionType.SEND_GIFT];
            go.gameObject.SetActive(UserManager.Instance.PlayerSocialData.CanSendSocialGift());
        }
    }

    /// <summary>
    /// UpdateNotice and UpdateText read the maps created here, so this has to run before either of
    /// them.
    /// </summary>
    public void InitType(SocialScript.StreetType _type, string _id, UnityAction<string> _callback)
    {
        Utils.DestoryAllChildren(content);

        buttonTextMap = new Dictionary<InteractionType, Text>();
        buttonNoticeMap = new Dictionary<InteractionType, GameObject>();

        Debug.Log("DestoryAllChildren : " + _type + " , playerId : " + _id);

        type = _type;
        playerId = _id;
        callback = _callback;

        GameData.PlayerBasicData data = SocialManager.Instance.GetPlayerBasicData(playerId);
        // The elapsed time compares data.LastUpdate with DNetworkManager.Now, not with the device
        // clock.
        lastLoginText.text = LanguageManager.GetText("online_before", DStore.Date.DateTimeToOneString(data.LastUpdate, DNetworkManager.Now));

        // OTHERS_STREET is the only type with its own set; every other street type falls through
        // to default.
        switch (type)
        {
            case SocialScript.StreetType.OTHERS_STREET:
                {
                    AddButton(InteractionType.SEND_GIFT);
                    AddButton(InteractionType.MY_SHOP);
                    AddButton(InteractionType.SOCIAL_HISTORY);
                    AddButton(InteractionType.CHAT_HISTORY);
                    AddButton(InteractionType.FIND);
                }
                break;
            default:
                {
                    AddButton(InteractionType.BUY_GIFT);
                    AddButton(InteractionType.PROFILE);
                    AddButton(InteractionType.SHOP);
                    AddButton(InteractionType.ADD_FRIEND);
                    AddButton(InteractionType.CHAT);
                }
                break;
        }

        // This runs after all buttons are added because AddButton hides each badge, so the badges
        // stay hidden until this call.
        UpdateNotice();
    }

    /// <summary>
    /// Each button is a fresh InteractionButton prefab, which must hold a Text in its children and
    /// a child named NoticeImage. Adding the same action twice in one InitType call would throw
    /// from Dictionary.Add.
    /// </summary>
    private void AddButton(InteractionType interType)
    {
        GameObject prefab = AssetManager.Instance.GetPrefab("InteractionButton");
        GameObject go = Instantiate(prefab, content);
        Button button = go.GetComponent<Button>();
        Text text = go.GetComponentInChildren<Text>();
        GameObject noticeGO = go.transform.Find("NoticeImage").gameObject;
        // The badge starts hidden; UpdateNotice decides whether it shows.
        noticeGO.SetActive(false);

        buttonTextMap.Add(interType, text);
        buttonNoticeMap.Add(interType, noticeGO);

        switch (interType)
        {
            case InteractionType.SEND_GIFT:
                button.onClick.AddListener(SendGift);
                break;
            case InteractionType.MY_SHOP:
                button.onClick.AddListener(MyShop);
                break;
            case InteractionType.EXCHANGE:
                button.onClick.AddListener(Exchange);
                break;
            case InteractionType.ADD_FRIEND:
                button.onClick.AddListener(AddFriend);
                break;
            case InteractionType.SOCIAL_HISTORY:
                button.onClick.AddListener(SocialHistory);
                break;
            case InteractionType.PROFILE:
                button.onClick.AddListener(Profile);
                break;
            case InteractionType.BUY_GIFT:
                button.onClick.AddListener(BuyGift);
                break;
            case InteractionType.SHOP:
                button.onClick.AddListener(Shop);
                break;
            case InteractionType.CHAT:
                button.onClick.AddListener(Chat);
                break;
            case InteractionType.CHAT_HISTORY:
                button.onClick.AddListener(ChatHistory);
                break;
            case InteractionType.FIND:
                button.onClick.AddListener(Find);
                break;
        }

        // Sets the initial label and colour, so a new button never shows the prefab's placeholder
        // text.
        UpdateText(interType);
    }

    /// <summary>
    /// Public so callbacks can refresh one label after its state changes. It does nothing for an
    /// action with no button on this street.
    /// </summary>
    public void UpdateText(InteractionType type)
    {
        if (!buttonTextMap.ContainsKey(type))
            return;

        Text text = buttonTextMap[type];
        switch (type)
        {
            case InteractionType.SEND_GIFT:
                text.text = LanguageManager.GetText("interact_send_gift");
                text.color = ConfigManager.GetColor("color_social_pink");
                break;
            case InteractionType.MY_SHOP:
                text.text = LanguageManager.GetText("interact_my_shop");
                text.color = ConfigManager.GetColor("color_social_brown");
                break;
            case InteractionType.EXCHANGE:
                text.text = LanguageManager.GetText("interact_exchange");
                text.color = ConfigManager.GetColor("color_social_brown");
                break;
            case InteractionType.ADD_FRIEND:
                // Three states, checked in this order. If playerId is already in the friend list,
                // the button offers removal. Otherwise, if an invite to that id is pending, it
                // shows the waiting label. Otherwise it offers to add. Because friendship is
                // checked first, an existing friend never shows the waiting label.
                if (UserManager.Instance.PlayerSocialData.friend.account.IndexOf(playerId) >= 0)
                {
                    text.color = ConfigManager.GetColor("color_social_brown");
                    text.text = LanguageManager.GetText("interact_remove_friend");
                }
                else if (UserManager.Instance.GetInviteByReceiveId(playerId) != null)
                {
                    text.color = ConfigManager.GetColor("color_social_light_brown");
                    text.text = LanguageManager.GetText("interact_wait_invite");
                }
                else
                {
                    text.color = ConfigManager.GetColor("color_social_blue");
                    text.text = LanguageManager.GetText("interact_add_friend");
                }
                break;
            case InteractionType.SOCIAL_HISTORY:
                text.text = LanguageManager.GetText("interact_social_history");
                text.color = ConfigManager.GetColor("color_social_brown");
                break;
            case InteractionType.PROFILE:
                text.text = LanguageManager.GetText("interact_profile");
                text.color = ConfigManager.GetColor("color_social_brown");
                break;
            case InteractionType.BUY_GIFT:
                text.text = LanguageManager.GetText("interact_buy_gift");
                text.color = ConfigManager.GetColor("color_social_pink");
                break;
            case InteractionType.SHOP:
                text.text = LanguageManager.GetText("interact_shop");
                text.color = ConfigManager.GetColor("color_social_brown");
                break;
            case InteractionType.CHAT:
                text.text = LanguageManager.GetText("interact_chat");
                text.color = ConfigManager.GetColor("color_social_brown");
                break;
            case InteractionType.CHAT_HISTORY:
                text.text = LanguageManager.GetText("interact_chat_history");
                text.color = ConfigManager.GetColor("color_social_brown");
                break;
            case InteractionType.FIND:
                text.text = LanguageManager.GetText("interact_find");
                text.color = ConfigManager.GetColor("color_social_brown");
                break;
        }
    }

    /// <summary>
    /// When the street data for id 101 is not cached yet, it is requested first and ShowGiftPanel
    /// runs as the completion action. Otherwise the panel opens at once.
    /// </summary>
    public void SendGift()
    {
        if (SocialManager.Instance.GetStreetData(101) == null)
        {
            SocialRequest request = SocialRequest.GetStreetData(101);
            request.SetCompleteAction(ShowGiftPanel);
            DNetworkManager.Instance.PushRequest(request);
            DNetworkManager.Instance.StartSend();
        }
        else
        {
            ShowGiftPanel();
        }
    }

    void ShowGiftPanel()
    {
        // When bUpdateSocial is set, the social data is refreshed first. The flag is cleared in
        // the completion action before the panel opens, so later opens skip the request until the
        // flag is set again.
        if (InfoManager.Instance.bUpdateSocial)
        {
            GeneralGetRequest request = new GeneralGetRequest("game/social/updateSocialData");
            request.SetCompleteAction(() =>
            {
                InfoManager.Instance.bUpdateSocial = false;
                UIManager.Instance.ShowPanel("SendGiftPanel", true, false);
            });
            DNetworkManager.Instance.PushRequest(request).StartSend();
        }
        else
        {
            UIManager.Instance.ShowPanel("SendGiftPanel", true, false);
        }
    }

    /// <summary>
    /// Opens the same FriendShopPanel as Shop, but with the local player's own id instead of
    /// playerId.
    /// </summary>
    public void MyShop()
    {
        GameObject go = UIManager.Instance.ShowPanel("FriendShopPanel", true, false);
        FriendShopPanel panel = go.GetComponent<FriendShopPanel>();
        panel.InitData(UserManager.Instance.PlayerBasicData._id);
    }

    public void Exchange()
    {
    }

    public void AppearanceRace()
    {
    }

    /// <summary>
    /// Sends the date of the first stored record, or DateTime.MinValue when the list is null or
    /// empty. SocialRecordPanel opens only after the request completes.
    /// </summary>
    public void SocialHistory()
    {
        List<GameData.RecordData> records = UserManager.Instance.PlayerSocialRecord;
        System.DateTime date = (records != null && records.Count > 0) ? records[0].Date : System.DateTime.MinValue;

        GeneralGetRequest request = new GeneralGetRequest("game/social/getSocialRecord", "date", DStore.Date.DateTimeToJsString(date));
        request.SetCompleteAction(() =>
        {
            GameObject go = UIManager.Instance.ShowPanel("SocialRecordPanel", true, false);
            SocialRecordPanel panel = go.GetComponent<SocialRecordPanel>();
            panel.InitData();
        });
        DNetworkManager.Instance.PushRequest(request).StartSend();
    }

    public void AddFriend()
    {
        // Both callbacks refresh the ADD_FRIEND label so it moves between its add, waiting and
        // remove states. The second also refreshes the friend list through
        // SocialScript.UpdateFriend.
        SocialManager.Instance.AddFriend(playerId, () =>
        {
            UpdateText(InteractionType.ADD_FRIEND);
        },
        () =>
        {
            UpdateText(InteractionType.ADD_FRIEND);
            SocialScript.UpdateFriend();
        });
    }

    public void Profile()
    {
        GameObject go = UIManager.Instance.ShowPanel("ProfilePanel", true, false);
        ProfilePanel panel = go.GetComponent<ProfilePanel>();
        panel.InitData(playerId, () =>
        {
        });
    }

    public void BuyGift()
    {
        GameObject go = UIManager.Instance.ShowPanel("SocialGiftPanel", true, false);
        SocialGiftPanel panel = go.GetComponent<SocialGiftPanel>();
        panel.InitData(playerId);
    }

    public void Shop()
    {
        GameObject go = UIManager.Instance.ShowPanel("FriendShopPanel", true, false);
        FriendShopPanel panel = go.GetComponent<FriendShopPanel>();
        panel.InitData(playerId);
    }

    public void Chat()
    {
        GameObject go = UIManager.Instance.ShowPanel("ChatPanel", true, false);
        ChatPanel panel = go.GetComponent<ChatPanel>();
        panel.InitData(playerId);
    }

    /// <summary>
    /// Unlike Chat, this passes no player id; ChatInfoPanel is initialised with no arguments.
    /// </summary>
    public void ChatHistory()
    {
        GameObject go = UIManager.Instance.ShowPanel("ChatInfoPanel", true, false);
        ChatInfoPanel panel = go.GetComponent<ChatInfoPanel>();
        panel.InitData();
    }

    public void Find()
    {
        // Uses ShowPanelOnTop, unlike the other handlers, which call ShowPanel.
        UIManager.Instance.ShowPanelOnTop("FindFriendPanel");
    }
}
