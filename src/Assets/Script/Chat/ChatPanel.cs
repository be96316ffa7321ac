/*
 * Runs one chat conversation view, either a private chat with a player (`InitData`) or a channel
 * topic (`InitWithTopic`). Both entry points reset the shared state (`id`, `chatMap`, `earliest`,
 * scroll flags) before `MessageManager` loads history. `MessageManager` then calls back into
 * `NewMessages`/`NewMessage`, which instantiate `ChatBlock` frames, insert date tags and keep the
 * scroll position. The bottom area switches between text input, sticker picker and voice recorder,
 * resizing the scroll view to match. Outgoing text and stickers are posted to "game/chat/chat",
 * addressed by `to` or `topic` depending on the panel type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using RallaLin;
using SimpleJSON;

public class ChatPanel : MonoBehaviour
{
    /// <summary>
    /// Two layouts of the bottom bar, applied by `BottomSize`.
    /// </summary>
    private enum BottonType
    {
    	LARGE,
    	LITTLE
    }

    public enum ChatPanelType {
        CHAT,
        CHANNEL
    }

    //****************************************************************
    //  Variables
    //****************************************************************
    //  ==================================================
    public UIAction     uiAction;

    //  ==================================================
    [Header("Top")]
    public RectTransform    nameRect;
    public GameObject       blockPanel;
    public GameObject       reportPanel;
    public GameObject       changePanel;

    public Text             titleText;
    public Text             blockText;
    public Text             reportText;

    public ChannelDropdown  channelDropdown;
    public Text             changeChannelText;

    public Text             topNoticeText;
    public GameObject       topNoticePanel;

    //  ==================================================
    [Header("Content")]
    public RectTransform    chatScrollViewRect;
    public RectTransform    content;
    public VerticalLayoutGroup  layoutGroup;
    public ScrollRect       scrollRect;
    public GameObject       bottomObj;

    //  ==================================================
    [Header("Bottom Message")]
    public GameObject       chatObj;
    public InputField       inputField;
    public GameObject       shortcutObj;

    public Text             profileText;
    public Text             shopText;

    public GameObject       chatButtonObj;
    public Text             chatButtonText;
    public GameObject       voiceButtonObj;
    public Text             voiceButtonText;
    public GameObject       stickerButtonObj;
    public Text             stickerButtonText;

    //  ==================================================
    [Header("Bottom Voice")]
    public GameObject       voicePanel;
    public VoiceScript      voiceScript;

    //  ==================================================
    [Header("Bottom Sticker")]
    public GameObject       stickerTagPanel;
    public Transform        stickerTagContent;
    public GameObject       stickerPanel;
    public Transform        stickerContent;

    /// <summary>
    /// Maps each message `_id` to its frame, so repeated deliveries of one message are dropped and
    /// voice data can find its block.
    /// </summary>
    private Dictionary<string, ChatBlock> chatMap;

    /// <summary>
    /// True while the user drags the list; it stops the auto-scroll and lets `OnValueChange` update
    /// `bLast`.
    /// </summary>
    bool bDrag = false;
    ChatBlock playBlock = null;

    //  Daily check data
    string      id = string.Empty;
    /// <summary>
    /// Date of the oldest message shown. `DateTime.MaxValue` means none has arrived yet, and it is
    /// the anchor that older history is requested from.
    /// </summary>
    DateTime    earliest;
    /// <summary>
    /// Whether the view should follow new messages; `ScrollDown` only scrolls while this is true.
    /// </summary>
    bool        bLast = true;
    /// <summary>
    /// Set while a history load is pending and cleared when messages arrive, so `GetBeforeChat`
    /// does not send overlapping requests.
    /// </summary>
    bool        bWaitForRequest = false;

    Coroutine   scrollAnimation;

    /// <summary>
    /// Set once the conversation has ended; it stops further history requests.
    /// </summary>
    bool bOver = false;

    //  Sticker
    int stickerId;  //  previous viewing sticker category id

    /// <summary>
    /// Captured in `Awake` from the scene layout; `BottomSize` treats them as the LARGE layout and
    /// derives LITTLE from them.
    /// </summary>
    Vector2 bottomLargePos;
    Vector2 scrollLargeSize;

    //   ********************************
    //  check fold
    //**********************************

    private ChatPanelType panelType;
    public ChatPanelType PanelType
    {
        get{
            return panelType;
        }
    }

    public string ID {
        get {
            return id;
        }
    }

    //****************************************************************
    //  Methods
    //****************************************************************
    public void Awake() {
        chatMap = new Dictionary<string, ChatBlock>();

        // Gives the voice recorder a link back to this panel.
        voiceScript.chatScript = this;

        InitStickerTag();

        stickerPanel.SetActive(false);

        blockText.text = LanguageManager.GetText("chat_blockade");
        reportText.text = LanguageManager.GetText("chat_report");

        profileText.text = LanguageManager.GetText("interact_profile_short");
        shopText.text = LanguageManager.GetText("interact_shop");

        chatButtonText.text = LanguageManager.GetText("chat_msg_tag");
        voiceButtonText.text = LanguageManager.GetText("chat_voice_tag");
        stickerButtonText.text = LanguageManager.GetText("chat_sticker_tag");

        topNoticeText.text = LanguageManager.GetText("chat_history_info");
        changeChannelText.text = LanguageManager.GetText("chat_change_channel");

        // Must be read before any `BottomSize` call changes these values.
        bottomLargePos = bottomObj.transform.localPosition;
        scrollLargeSize = chatScrollViewRect.sizeDelta;

        channelDropdown.panel = this;

        // The second callback restores the channel control that `InitTopPanel` turns off when the
        // panel opens.
        uiAction.SetAction(() => {
        }, () => {
            UIManager.Instance.Notice();
            UIManager.Instance.SetChannelActive(true);
        });
    }

    // 頻道觸發的刷新
    public void ChangeChannel() {
        InitWithTopic(UserManager.Instance.PlayerBasicData.topic);
        UpdateTitle();
    }

    private void UpdateTitle() {
        // Reads the number after the first dot of the topic, so a topic such as "a.7" gives
        // channel 7. A topic without a dot or with a non-integer part makes this throw.
        int channelNumber = int.Parse(UserManager.Instance.PlayerBasicData.topic.Split('.')[1]);
        string channel = LanguageManager.GetText("channel_text", channelNumber.ToString(), string.Empty);

        titleText.text = LanguageManager.GetText("channel_title", channel);
    }

    private void InitTopPanel() {
        Vector2 nameSize = nameRect.sizeDelta;

        // Opening either panel type turns off the channel control; the `uiAction` callback set in
        // `Awake` turns it back on.
        UIManager.Instance.SetChannelActive(false);
        if(panelType == ChatPanelType.CHANNEL) {
            // Channel panels give the name area a slightly wider width, because the block and
            // report buttons are hidden.
            nameSize.x = 435f;
            topNoticePanel.SetActive(false);
            blockPanel.SetActive(false);
            reportPanel.SetActive(false);
            changePanel.SetActive(true);
        } else if(panelType == ChatPanelType.CHAT) {
            nameSize.x = 420f;
            topNoticePanel.SetActive(true);
            blockPanel.SetActive(true);
            reportPanel.SetActive(true);
            changePanel.SetActive(false);
        }

        nameRect.sizeDelta = nameSize;
    }

    public void InitWithTopic(string topic) {
        panelType = ChatPanelType.CHANNEL;
        InitTopPanel();
        UpdateTitle();

        // Resetting `earliest` means the first message loaded gets no date tag above it.
        earliest = DateTime.MaxValue;
        chatMap.Clear();
        Utils.DestoryAllChildren(content.transform);
        id = topic;

        bDrag = false;

        playBlock = null;

        bLast = true;
        bOver = false;
        // Marks a load as pending, so `GetBeforeChat` waits until the first batch arrives.
        bWaitForRequest = true;

        // Started before any message exists; it scrolls to the bottom once the layout has updated.
        scrollAnimation = StartCoroutine(ScrollDown());

        MessageManager.Instance.InitChatPanel(this, topic);
        UIManager.Instance.Notice();

        ShowChat();
    }

    /// <summary>
    /// Returns false when the same player's chat is already loaded, after only marking it read and
    /// pulling unread messages. It returns true when it reset the panel for a new player and
    /// requested that player's history.
    /// </summary>
    public bool InitData(string playerId) {
        Debug.Log("Chat Script InitData");

        //  ********************************
        //  check fold
        //  ********************************
        panelType = ChatPanelType.CHAT;
        InitTopPanel();

        //  ********************************
        //  check unread chat
        //  ********************************
        UserManager.Instance.SetChatRead(playerId);
        if(id == playerId) {
            // For a chat that is already open, only a nonzero unread count needs a fetch; existing
            // blocks stay in place.
            if(UserManager.Instance.GetChatUnread(playerId) != 0) {
                GeneralGetRequest request = new GeneralGetRequest(
                    new string[] {
                        "game/chat/unread",
                        "from", playerId,
                        "to", UserManager.Instance.playerId
                    });
                DNetworkManager.Instance.PushRequest(request).StartSend();
            }

            return false;
        } else {
            Debug.Log("\t|_ new");

            GameData.PlayerBasicData playerData = SocialManager.Instance.GetPlayerBasicData(playerId);
            // Assumes the partner's basic data is cached, as `ChatInfoPanel` requests it before
            // opening.
            titleText.text = LanguageManager.GetText("chat_block_title", playerData.NameDetail);

            earliest = DateTime.MaxValue;
            //  ********************************
            //  init chat list
            //  ********************************
            chatMap.Clear();
            Utils.DestoryAllChildren(content.transform);
            // Set before the history request, so incoming messages pass the `Topic == id` filter.
            id = playerId;
            

            bDrag = false;

            playBlock = null;

            bLast = true;
            bOver = false;
            bWaitForRequest = true;

            scrollAnimation = StartCoroutine(ScrollDown());

            //  ********************************
            //  get chat history
            //  ********************************
            MessageManager.Instance.InitChatPanel(this, UserManager.Instance.playerId, playerId);

            //  ********************************
            //  set read
            //  ********************************
            GeneralGetRequest request = new GeneralGetRequest(
                new string[] {
                    "game/chat/read",
                    "to", id
                });
            DNetworkManager.Instance.PushRequest(request).StartSend();

            UIManager.Instance.Notice();
            ShowChat();

            return true;
        }
    }

    //  for update blockade string from update
    public void UpdateBlockade() {
        if(UserManager.Instance.IsBlock(id)) {
            blockText.text = LanguageManager.GetText("chat_unblockade");
        } else {
            blockText.text = LanguageManager.GetText("chat_blockade");
        }
    }

    public void InitStickerTag() {
        Utils.DestoryAllChildren(stickerTagContent);

        Dictionary<int, FileData.StickerFile> dict = DataManager.Instance.GetAllSticker();
        GameObject prefab = AssetManager.Instance.GetPrefab("StickerTagButton");
        foreach(KeyValuePair<int, FileData.StickerFile> pair in dict) {
            int index = pair.Value.id;
            // Sticker ids that are multiples of 100 are category headers and become tab buttons.
            // For example, 300 is the tab for stickers 301, 302 and so on.
            if(index % 100 == 0) {
                GameObject obj = Instantiate(prefab, stickerTagContent);
                obj.GetComponent<Image>().sprite = AssetManager.Instance.GetImage(pair.Value.picture);
                Button button = obj.GetComponent<Button>();
                // `index` is declared inside the loop, so each listener captures its own category
                // id.
                button.onClick.AddListener(() => {
                    ShowStickerDetail(index);
                });
            }
        }
    }

    public void InitSticker(int target) {
        stickerId = target;
        Utils.DestoryAllChildren(stickerContent);

        Dictionary<int, FileData.StickerFile> dict = DataManager.Instance.GetAllSticker();
        GameObject prefab = AssetManager.Instance.GetPrefab("StickerButton");
        foreach(KeyValuePair<int, FileData.StickerFile> pair in dict) {
            int index = pair.Value.id;
            // For id 305, `mod` is 5 and `def` is 300, so it is listed under tab 300; header ids
            // (`mod` 0) are skipped.
            int mod = index % 100;
            int def = index - mod;
            if(mod != 0 && def == target) {
                GameObject obj = Instantiate(prefab, stickerContent);
                obj.GetComponent<Image>().sprite = AssetManager.Instance.GetImage(pair.Value.picture);
                Button button = obj.GetComponent<Button>();
                button.onClick.AddListener(() => {
                    Sticker(index);
                });
            }
        }
    }

    public void ShowStickerDetail(int target) {
        // Rebuilds the buttons only when the category changes; reopening the same tab reuses them.
        if(target != stickerId) {
            InitSticker(target);
        }

        chatObj.SetActive(false);
        stickerPanel.SetActive(true);
        voicePanel.SetActive(false);

        BottomSize(BottonType.LARGE);

        // Stops any running scroll before starting a new one, so two coroutines never fight over
        // the position.
        StopAnimation();
        scrollAnimation = StartCoroutine(ScrollDown());
    }

    public void ShowSticker() {
        Debug.Log("CF_FEATURE_VOICE : " + ConfigManager.GetData("feature_voice"));
        bool bVoice = ConfigManager.GetData("feature_voice").AsBool;

        stickerTagPanel.SetActive(true);
        shortcutObj.SetActive(false);
        chatButtonObj.SetActive(true);
        // The voice button appears only when the "feature_voice" config is true.
        voiceButtonObj.SetActive(true && bVoice);
        stickerButtonObj.SetActive(false);
    }

    public void ShowVoice() {
        // Without microphone permission, the permission request runs first and re-enters this
        // method once it is granted.
        if(Application.HasUserAuthorization(UserAuthorization.Microphone)) {
            chatObj.SetActive(false);
            stickerTagPanel.SetActive(false);
            shortcutObj.SetActive(true && panelType!=ChatPanelType.CHANNEL);
            voicePanel.SetActive(true);
            stickerPanel.SetActive(false);

            BottomSize(BottonType.LARGE);

            chatButtonObj.SetActive(true);
            voiceButtonObj.SetActive(false);
            stickerButtonObj.SetActive(true);

            StopAnimation();
            scrollAnimation = StartCoroutine(ScrollDown());
        } else {
            // request authorization (this shows authorization UI)
            StartCoroutine(GetMicrophonePermission());
        }
    }

    IEnumerator GetMicrophonePermission() {
        // Waits for the user's answer to the system permission prompt; a refusal shows error 90029
        // instead of opening the recorder.
        yield return Application.RequestUserAuthorization(UserAuthorization.Microphone);
        if (!Application.HasUserAuthorization(UserAuthorization.Microphone)) {
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetErrorMessage(90029));
            UIManager.Instance.PopUpCheckMessage(null);
        } else {
            ShowVoice();
        }
    }

    public void ShowChat() {
        Debug.Log("CF_FEATURE_VOICE : " + ConfigManager.GetData("feature_voice"));
        bool bVoice = ConfigManager.GetData("feature_voice").AsBool;

        chatObj.SetActive(true);
        stickerTagPanel.SetActive(false);
        // Channel panels never show the shortcut buttons, since profile and shop act on a single
        // player id.
        shortcutObj.SetActive(true && panelType!=ChatPanelType.CHANNEL);
        voicePanel.SetActive(false);
        stickerPanel.SetActive(false);

        // Text mode uses the LITTLE layout: the bar moves down and the list grows by 170 units.
        BottomSize(BottonType.LITTLE);

        chatButtonObj.SetActive(false);
        voiceButtonObj.SetActive(true && bVoice);
        stickerButtonObj.SetActive(true);
    }

    private string GetToKey() {
        if(panelType == ChatPanelType.CHANNEL) {
            // Channel messages are addressed by topic, private ones by recipient; both use the
            // same `id` field as the value.
            return "topic";
        }

        return "to";
    }

    public void Chat() {
        if(panelType == ChatPanelType.CHANNEL) {
            // Channel sends are gated by `MessageManager.CheckCanSend`; a refusal leaves the input
            // text untouched.
            if(!MessageManager.Instance.CheckCanSend()) {
                return;
            }
        }

        string msgString = inputField.text;
        // Whitespace-only input is not sent, but the field is still cleared below.
        if(msgString.Trim().Length > 0) {
            JSONObject request = new JSONObject();
            request["msg"] = msgString;
            request["type"] = ConfigManager.GetData("chat_type_msg");
            request[GetToKey()] = id;
            request["id"] = AccountManager.Instance.id;

            GeneralPostRequest rq = new GeneralPostRequest("game/chat/chat", request.ToString());
            rq.bMask = false;
            DNetworkManager.Instance.PushRequest(rq).StartSend();
        }

        inputField.text = string.Empty;
    }

    public void Sticker(int index) {
        if(panelType == ChatPanelType.CHANNEL) {
            if(!MessageManager.Instance.CheckCanSend()) {
                return;
            }
        }

        JSONObject request = new JSONObject();
        // A sticker is sent as its numeric id in the message field, with the sticker chat type.
        request["msg"] = index.ToString();
        request["type"] = ConfigManager.GetData("chat_type_sticker");
        request[GetToKey()] = id;
        request["id"] = AccountManager.Instance.id;

        GeneralPostRequest rq = new GeneralPostRequest("game/chat/chat", request.ToString());
        rq.bMask = false;
        DNetworkManager.Instance.PushRequest(rq).StartSend();
    }

    public void Update() {
        
    }

    public void OnDrag(BaseEventData eventData) {
        bDrag = true;
    }

    public void OnDragEnd(BaseEventData eventData) {
        bDrag = false;
    }

// 大量訊息
    public void NewMessages(List<GameData.ChatData> list, bool before) {
        // `pos` starts at the content's current offset and grows by each new block's size plus
        // spacing, so already visible messages stay in place when older ones are inserted above.
        Vector2 pos = content.transform.localPosition;

        for(int i = 0; i < list.Count; i++) {
            GameData.ChatData data = list[i];
            // 新聊天內容
            if(!this.chatMap.ContainsKey(data._id) && data.Topic == this.id) {
                if(this.earliest != DateTime.MaxValue) {
                    // When the incoming message is not from the same day as `earliest` and not
                    // from today, a tag with the `earliest` date is inserted at the top.
                    if(!Date.IsToday(data.UpdateDate, this.earliest, 0) && !Date.IsToday(data.UpdateDate)) {
                        MessageTag(Date.DateTimeToDateString(this.earliest));
                    }
                }


                GameObject prefab = AssetManager.Instance.GetPrefab("ChatFrame");
                GameObject obj = Instantiate(prefab, this.content.transform);
                // History loaded `before` goes to the top of the list; live messages are appended
                // at the bottom.
                if(before) {
                    obj.transform.SetAsFirstSibling();
                }
                ChatBlock frame = obj.GetComponent<ChatBlock>();

                this.chatMap.Add(data._id, frame);
                pos += frame.InitChatBlock(data, this);

                // Auto-scroll runs only while the panel object is active, since coroutines cannot
                // start on an inactive object.
                if( gameObject.activeSelf) {
                    StopAnimation();
                    scrollAnimation = StartCoroutine(ScrollDown());
                }

                if(data.UpdateDate < this.earliest) {
                    this.earliest = data.UpdateDate;
                }
            }
            pos += new Vector2(0, layoutGroup.spacing);
        }
        FixPosition(pos);

        // Any batch arriving, even an empty one, ends the pending history request.
        bWaitForRequest = false;
    }

// 結束聊天
    public void GetOver(string from, string to) {
        // Matches either direction, so the end notice appears whichever side ended the chat.
        if(to == this.id || from == this.id) {
            bOver = true;
            MessageTag(LanguageManager.GetText("chat_over"));
        }
    }

// 新訊息
    public void NewMessage(GameData.ChatData data, bool before=false) {
        Vector2 pos = content.transform.localPosition;

        // 新聊天內容
        if(!this.chatMap.ContainsKey(data._id) && data.Topic == this.id)
        {
            // Channel messages are always shown; private ones only if sent by the local player, or
            // if addressed to the local player and not blocked.
            if( data.bChannel || ((data.to == UserManager.Instance.playerId && !data.block) || data.from == UserManager.Instance.playerId)) {
                if(this.earliest != DateTime.MaxValue ) {
                    if(!Date.IsToday(data.UpdateDate, this.earliest, 0) && !Date.IsToday(data.UpdateDate)) {
                        Vector2 tagSize = MessageTag(Date.DateTimeToDateString(this.earliest));
                        Debug.Log("MessageTag size : " + tagSize);
                        // Unlike the batch version, the tag's height is added to the offset so the
                        // view does not jump by the tag.
                        pos.y += tagSize.y;
                    }
                }


                GameObject prefab = AssetManager.Instance.GetPrefab("ChatFrame");
                GameObject obj = Instantiate(prefab, this.content.transform);
                if( before ) {
                    obj.transform.SetAsFirstSibling();
                }
                ChatBlock frame = obj.GetComponent<ChatBlock>();

                this.chatMap.Add(data._id, frame);
                pos += frame.InitChatBlock(data, this);

                if( gameObject.activeSelf) {
                    StopAnimation();
                    scrollAnimation = StartCoroutine(ScrollDown());
                }

                if(data.UpdateDate < this.earliest) {
                    this.earliest = data.UpdateDate;
                }
            }
        }

        pos += new Vector2(0, layoutGroup.spacing);
        FixPosition(pos);

        bWaitForRequest = false;
    }

    private void FixPosition(Vector2 pos) {
        // Applies the offset at once only when the content is taller than it, then again at end of
        // frame after the layout has resized the content.
        if(content.sizeDelta.y > pos.y) {
            content.transform.localPosition = pos;
        }

        StartCoroutine(AfterFixPosition(pos));
    }

    IEnumerator AfterFixPosition(Vector2 pos) {
        yield return new WaitForEndOfFrame();
        content.transform.localPosition = pos;
    }

    private Vector2 MessageTag(string str) {
        GameObject prefab = AssetManager.Instance.GetPrefab("ChatMessageTag");
        GameObject obj = Instantiate(prefab, this.content.transform);
        // Tags always go to the top, the same place older history is inserted.
        obj.transform.SetAsFirstSibling();
        Text text = obj.GetComponentInChildren<Text>();
        text.text = str;
        // Returns the text's rect size, which callers use to offset the scroll position.
        return text.rectTransform.sizeDelta;
    }

    public void PlayVoice(ChatBlock block) {
        // Only one voice message plays at a time; the previous one is paused before the new block
        // becomes current.
        if( playBlock != null && playBlock.isPlaying ) {
            playBlock.Pause();
        }

        this.playBlock = block;
    }

    // new voice data
    public void Voice(GameData.VoiceData data) {
        
        // Voice data for a message that has no block yet is logged and dropped.
        if(chatMap.ContainsKey(data._id)) {
            StartCoroutine(voiceScript.Decode(data));
        } else {
            Debug.LogWarning("Not found chat block : " + data._id);
        }
    }

    public void StopAnimation() {
		if (scrollAnimation != null) {
            StopCoroutine(scrollAnimation);
        }
        // Cleared even when nothing was running, so later checks see no active animation.
        scrollAnimation = null;
    }

    IEnumerator ScrollDown() {
        // Does nothing when the user has scrolled away from the bottom, so reading older messages
        // is not interrupted.
        if (bLast) {
            scrollRect.StopMovement();
            // Waits for end of frame and one more frame, so newly added blocks are laid out before
            // the start position is read.
            yield return new WaitForEndOfFrame();
            float time = 0;
            const float maxTime = 0.2f;

            yield return null;

            float s = scrollRect.verticalNormalizedPosition;
            float e = 0;
            // Lerps from the start position to 0 (bottom) over 0.2 s, stopping early if a drag
            // begins. With a start of 0.5, at 0.1 s it is at 0.25.
            while (!bDrag && time < maxTime) {
                time += Time.deltaTime;

                scrollRect.verticalNormalizedPosition = Mathf.Lerp(s, e, time / maxTime);

                yield return null;
            }

            // Snaps to the bottom after the loop, including when a drag cut it short.
            scrollRect.verticalNormalizedPosition = 0;
            scrollRect.StopMovement();
        }
    }

    public void OnValueChange(Vector2 pos) {
        if(bDrag) {
            // `bLast` changes only from user drags. A vertical position of 0 or below means the
            // bottom, so new messages follow again.
            bLast = pos.y <= 0;
        }
    }

    public void UpdateVoice(GameData.VoiceData data, float[] buff) {
        // Expects the block to exist; an unknown `_id` throws here, unlike in `Voice`.
        chatMap[data._id].UpdateVoice(buff, data.frequence);
    }

    //   ********************************
    //  special request
    //**********************************
    //  ========================================
    //  get before chat when reach top
    public void GetBeforeChat() {
        Debug.Log("GetBeforeChat");

        // History paging works only for private chats, only once the previous load has returned,
        // and only before the chat has ended.
        if(!bWaitForRequest && !bOver && panelType == ChatPanelType.CHAT) {
            // Asks for messages older than `earliest`, the oldest one shown.
            MessageManager.Instance.GetHistory(UserManager.Instance.playerId, id, earliest, 1);
            bWaitForRequest = true;
        }
    }

    private void BottomSize(BottonType type) {
        switch(type) {
            case BottonType.LARGE:
            bottomObj.transform.localPosition = bottomLargePos;
            chatScrollViewRect.sizeDelta = scrollLargeSize;
            break;

            case BottonType.LITTLE:
            // LITTLE moves the bar 170 units down and grows the list by the same 170, so their
            // edges stay matched.
            bottomObj.transform.localPosition = new Vector2(bottomLargePos.x, bottomLargePos.y - 170);
            chatScrollViewRect.sizeDelta = new Vector2(scrollLargeSize.x, scrollLargeSize.y + 170);
            break;
        }
    }

    //****************************************************************
    //  Button Event
    //****************************************************************
    // Block chat button
    public void ClickBlock() {
        // Sends the opposite of the current block state, so one button toggles both ways.
        bool r = UserManager.Instance.IsBlock(id);
        
        GeneralGetRequest request = new GeneralGetRequest(
            new string[] {
                "game/social/blockade",
                "from", id,
                "state", r? "FALSE" : "TRUE"
            });
        request.SetCompleteAction(()=>{
            // Reads the block state again after the response to choose the tip, so the message
            // matches the new state.
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText(UserManager.Instance.IsBlock(id)? "chat_block_success_tip" : "chat_unblock_success_tip"));
            UIManager.Instance.PopUpMessage();
            UpdateBlockade();
        });
        DNetworkManager.Instance.PushRequest(request).StartSend();
    }

    // Report chat button
    public void ClickReport() {
        GameObject value = UIManager.Instance.ShowPanelOnTop("ReportPanel", string.Empty);
        ReportPanel panel = value.GetComponent<ReportPanel>();
        panel.InitPlayerReport(id);
    }

    // Profile button
    public void ClickProfile() {
        // Both shortcut buttons call `ReturnPanel(false)` before showing the next panel for the
        // same `id`.
        UIManager.Instance.ReturnPanel(false);

        GameObject value = UIManager.Instance.ShowPanel("ProfilePanel", true, false);
        ProfilePanel panel = value.GetComponent<ProfilePanel>();
        panel.InitData(id, () => {

        });
    }

    // shop button
    public void ClickShop() {
        UIManager.Instance.ReturnPanel(false);

        GameObject value = UIManager.Instance.ShowPanel("FriendShopPanel", true, false);
        FriendShopPanel panel = value.GetComponent<FriendShopPanel>();
        panel.InitData(id);
    }
}
