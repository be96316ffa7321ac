/*
 * Drives a social street screen: tag buttons pick a street type, each pick asks the server for
 * that street's players, and the result builds one FriendInfoPanel per player in a horizontal list
 * and one AppearancePicture per player in a snapping carousel. Selection arrives two ways:
 * clicking a friend panel calls UpdateFriend, and swiping the carousel calls PageChange, which
 * calls UpdateFriend and may scroll the list to the matching panel. UpdateFriend fetches a
 * non-local player's data first, then UpdateAll redraws the profile texts, personality tags and
 * friend shop and records the id in playerId and cachePlayerId. Static events let other code
 * refresh the shop, reload the friend street or jump to a player while an instance is subscribed,
 * and the static cache fields let a new instance reopen the last street and player. Every frame,
 * Update scales and moves the pivot to blend between the two carousel pages the snap currently
 * sits between.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DStore;
using static GameData;
using UnityEngine.Events;
using UnityEngine.UI.Extensions;


public class SocialScript : MonoBehaviour {
    /// <summary>
    /// MYSELF and OTHERS_STREET share the value 0. Every value is cast to int and used as the
    /// street key for SocialRequest.GetStreetData, SocialManager street data and the stored street
    /// index.
    /// </summary>
    public enum StreetType {
        MYSELF, OTHERS_STREET = MYSELF, FRIEND = 101, ADDRESS = 201, FOLLOW = 301, NEIGHBOR = 401, FATE = 501, GOTO = 601
    }

    [Header("Profile")]
    public Image porfilePictureImage;
    public Text thumbUpValueText, followValueText, visitsValueText, socialLevelText;
    [Header("Appearance")]
    public ScrollRect appearanceScroll;
    public Transform appearanceContent;
    public RectTransform appearanceSize;
    public HorizontalScrollSnap snap;
    public Transform pivot;
    /// <summary>
    /// Last scale applied by SetPivot. UpdatePivot compares against it and skips changes of 0.05 or
    /// less unless forced.
    /// </summary>
    public float pivotScale;
    /// <summary>
    /// Carousel pages in creation order; the index here is the snap page index used by PageChange,
    /// UpdatePivot and UpdatePicture. The local user's picture is created first in Awake and is the
    /// one entry DestoryAllAppearance keeps, so it stays at index 0.
    /// </summary>
    private List<AppearancePicture> appearanceList;
    /// <summary>
    /// Last page handled by PageChange. It starts at 0, so a PageChange(0) before any other page
    /// does nothing.
    /// </summary>
    private int target;

    [Header("Friend")]
    public GameObject tagPanel;
    public GameObject friendPanel;
    public GameObject intercationPanel;
    public InteractionPanel intercationScript;
    [Header("Content")]
    public Transform tagContent;
    public Transform personalityContent;
    public Transform shopContent;

    public Transform friendContent;
    public RectTransform friendContentRect;
    public RectTransform friendRect;
    public RectTransform friendViewRect;

    [Header("Operation")]
    public GameObject followObj;
    public GameObject thumbUpObj;

    public GameObject mainObj;

    public Text followText;
    public Text thumbUpText;
    public Text backMeText;
    public Text managerText;
    public GameObject managerNotice;

    public ScrollRect friendScroll;
    /// <summary>
    /// Keyed by player _id and holding only real player panels, not invite or no-follow
    /// placeholders. UpdateFriendScrollView uses it to skip players already shown when more data is
    /// appended.
    /// </summary>
    private Dictionary<string, FriendInfoPanel> friendPanels;
    /// <summary>
    /// Whether the next carousel page change also scrolls the friend list to the matching panel.
    /// PageChange sets it to true after each change; UpdateFriend and ScrollFriendToTarget
    /// overwrite it.
    /// </summary>
    private bool bMoveFriendPanel;
    /// <summary>
    /// Street currently shown; it is MYSELF (0) until the first full reload in SetStreetType.
    /// </summary>
    private StreetType _type;
    private Dictionary<StreetType, Button> socialTagList;

    /// <summary>
    /// Selected player's id; empty until a player is selected. ShowIntercationPanel falls back to
    /// the local user when it is empty.
    /// </summary>
    private string playerId;

    /// <summary>
    /// Blocks NextFriend while a street request is running, and for one second after appended data
    /// arrives (see DelayRequest).
    /// </summary>
    private bool bWaitForRequest;
    /// <summary>
    /// Only the ScrollLeft/ScrollRight animation is tracked here, so a new arrow press stops the
    /// previous one; ScrollFriendToTarget starts an untracked coroutine.
    /// </summary>
    private Coroutine scrollCoroutine;

    /// <summary>
    /// Static, so these outlive this component. When bCache is set, Awake reopens cacheType with a
    /// forced reload, and UpdateFriendScrollView reselects cachePlayerId if it is in the loaded
    /// street, then clears bCache.
    /// </summary>
    public static bool bCache;
    public static string cachePlayerId;
    public static StreetType cacheType;

    #region Event
    /// <summary>
    /// The three static raisers do nothing when no handler is attached; an instance attaches its
    /// handlers in OnEnable and removes them in OnDisable.
    /// </summary>
    public static void UpdateShop() {
        if (friendShopEvent != null) {
            friendShopEvent();
        }
    }

    public static void UpdateFriend() {
        Debug.Log("Event UpdateFriend");
        if (friendEvent != null) {
            friendEvent();
        }
    }

    public static void GoTo(string target) {
        Debug.Log("GoTo : " + target + " , event : "+gotoEvent);
        if (gotoEvent != null) {
            gotoEvent(target);
        }
    }

    public delegate void ChangeEvent();
    public static event ChangeEvent friendShopEvent;
    public static event ChangeEvent friendEvent;
    public delegate void GoToEvent(string target);
    public static event GoToEvent gotoEvent;
    #endregion
    #region Unity Action
    /// <summary>
    /// Collections must exist before InitSocialTags and InitMyself use them. InitMyself creates the
    /// local user's picture while appearanceList is empty, which puts it at page 0 before any
    /// street data arrives.
    /// </summary>
    private void Awake() {
        appearanceList = new List<AppearancePicture>();
        friendPanels = new Dictionary<string, FriendInfoPanel>();
        socialTagList = new Dictionary<StreetType, Button>();
        intercationPanel.SetActive(false);
        friendPanel.SetActive(true);
        InitSocialTags();
        // Registers PageChange as the snap's page callback, so swiping the carousel drives player
        // selection.
        snap.AddEvent(PageChange);
        InitMyself();
        if (bCache) {
            // Forced so the cached street reloads even when it matches _type.
            SetStreetType(cacheType, true);
        } else {
            SetStreetType(StreetType.FRIEND);
        }
    }

    void Start() {
    }

    /// <summary>
    /// The static events are hooked only while enabled, so a disabled screen is not redrawn by
    /// UpdateShop, UpdateFriend or GoTo.
    /// </summary>
    private void OnEnable() {
        Debug.Log("Social OnEnable");
        UIManager.noticeEvent += UpdateNotice;
        friendShopEvent += UpdateFriendShop;
        friendEvent += UpdateFriendData;
        gotoEvent += GoToPlayer;
    }

    private void OnDisable() {
        Debug.Log("Social OnDisable");
        UIManager.noticeEvent -= UpdateNotice;
        friendShopEvent -= UpdateFriendShop;
        friendEvent -= UpdateFriendData;
        gotoEvent -= GoToPlayer;
    }
    #endregion

    #region Notice
    /// <summary>
    /// The badge shows only while the local user's own street is selected and at least one of the
    /// checked pending items (invites, unread, new record, emptying, giftable) is true.
    /// </summary>
    public void UpdateNotice() {
        managerNotice.SetActive((UserManager.Instance.CheckInvite() || UserManager.Instance.GetUnread() > 0 || InfoManager.Instance.bNewSocialRecord || UserManager.Instance.PlayerSocialData.NeedEmpty() || UserManager.Instance.PlayerSocialData.CanSendSocialGift()) && UserManager.Instance.IsMe(playerId));
    }
    #endregion
    #region Social Tags
    /// <summary>
    /// Four tags are created up front; GOTO is added on demand by GoToPlayer and removed again by
    /// SetStreetType.
    /// </summary>
    private void InitSocialTags() {
        socialTagList.Clear();
        InitTag(StreetType.FRIEND);
        InitTag(StreetType.FATE);
        InitTag(StreetType.FOLLOW);
        InitTag(StreetType.NEIGHBOR);
    }

    /// <summary>
    /// Idempotent: an existing tag is returned rather than duplicated. The click listener captures
    /// type and passes bForce false, so clicking the active tab only reshows the current list
    /// instead of reloading it.
    /// </summary>
    private GameObject InitTag(StreetType type) {
        if (socialTagList.ContainsKey(type)) {
            return socialTagList[type].gameObject;
        }
        GameObject prefab = AssetManager.Instance.GetPrefab("SocialTagButton");
        GameObject btnObj = Instantiate(prefab, tagContent);
        Button btnTag = btnObj.GetComponent<Button>();
        Text btnText = btnObj.GetComponentInChildren<Text>();
        btnTag.onClick.AddListener(() => {
            SetStreetType(type, false);
        });
        switch (type) {
            case StreetType.FRIEND:
                btnText.text = LanguageManager.GetText("tag_friend_street");
                break;
            case StreetType.ADDRESS:
                btnText.text = LanguageManager.GetText("tag_address_street");
                break;
            case StreetType.FOLLOW:
                btnText.text = LanguageManager.GetText("tag_follow_street");
                break;
            case StreetType.NEIGHBOR:
                btnText.text = LanguageManager.GetText("tag_neighbor_street");
                break;
            case StreetType.FATE:
                btnText.text = LanguageManager.GetText("tag_fate_street");
                break;
            case StreetType.GOTO:
                btnText.text = LanguageManager.GetText("tag_goto_street");
                break;
        }

        socialTagList.Add(type, btnTag);
        return btnObj;
    }

    /// <summary>
    /// Destroys the tag button and forgets it; a type with no tag is ignored.
    /// </summary>
    private void RemoveTag(StreetType type) {
        if (socialTagList.ContainsKey(type)) {
            Destroy(socialTagList[type].gameObject);
            socialTagList.Remove(type);
        }
    }
    #endregion
    #region Intercation
    /// <summary>
    /// When the local user or nobody is selected, playerId is reset to the local user and the panel
    /// opens as MYSELF; otherwise it opens with the current street type. The callback selects a
    /// player without moving the carousel or scrolling the list.
    /// </summary>
    public void ShowIntercationPanel() {
        if (UserManager.Instance.IsMe(playerId) || string.IsNullOrEmpty(playerId)) {
            playerId = UserManager.Instance.playerId;
            intercationScript.InitType(StreetType.MYSELF, playerId, (string id) => {
                UpdateFriend(id, false, false);
            });
            intercationPanel.SetActive(true);
        } else {
            intercationScript.InitType(_type, playerId, (string id) => {
                UpdateFriend(id, false, false);
            });
            intercationPanel.SetActive(true);
        }
    }

    public void CloseIntercationPanel() {
        intercationPanel.SetActive(false);
    }

    /// <summary>
    /// Toggles: sends a follow when not yet following and an unfollow otherwise. The label is
    /// refreshed only when the request completes, from SocialManager's state at that time.
    /// </summary>
    public void Follow() {
        GeneralGetRequest request = GeneralGetRequest.Follow(!SocialManager.Instance.IsFollow(playerId), playerId);

        request.SetCompleteAction(() => {
            InitFollowText();
        });

        DNetworkManager.Instance.PushRequest(request);
        DNetworkManager.Instance.StartSend();
    }

    /// <summary>
    /// The count comes from the cached friend data when present and from the local user's own data
    /// only when the selected id is the local user; with neither, the count text keeps its previous
    /// value.
    /// </summary>
    private void InitFollowText() {
        string text = SocialManager.Instance.IsFollow(playerId) ? "unfollow" : "follow";
        followText.text = LanguageManager.GetText(text);
        FriendData f = SocialManager.Instance.GetFriend(playerId);
        if (f != null) {
            followValueText.text = LanguageManager.GetText("follow_title", f.appearance.follow.ToString());
        } else if (UserManager.Instance.IsMe(playerId)) {
            followValueText.text = LanguageManager.GetText("follow_title", UserManager.Instance.PlayerAppearanceData.follow.ToString());
        }
    }

    /// <summary>
    /// Same toggle pattern as Follow, for thumbs up.
    /// </summary>
    public void ThumbUp() {
        GeneralGetRequest request = GeneralGetRequest.ThumbUp(!SocialManager.Instance.IsThumbUp(playerId), playerId);

        request.SetCompleteAction(() => {
            InitThumbUpText();
        });

        DNetworkManager.Instance.PushRequest(request);
        DNetworkManager.Instance.StartSend();
    }

    private void InitThumbUpText() {
        string text = SocialManager.Instance.IsThumbUp(playerId) ? "thumb_back" : "thumb_up";
        thumbUpText.text = LanguageManager.GetText(text);
        FriendData f = SocialManager.Instance.GetFriend(playerId);
        if (f != null) {
            thumbUpValueText.text = LanguageManager.GetText("thumb_title", f.appearance.thumbs_up.ToString());
        } else if (UserManager.Instance.IsMe(playerId)) {
            thumbUpValueText.text = LanguageManager.GetText("thumb_title", UserManager.Instance.PlayerAppearanceData.thumbs_up.ToString());
        }
    }

    /// <summary>
    /// Same source rule as InitFollowText: cached friend first, own data only for the local user,
    /// otherwise unchanged.
    /// </summary>
    private void InitVisitText() {
        FriendData f = SocialManager.Instance.GetFriend(playerId);
        if (f != null) {
            visitsValueText.text = LanguageManager.GetText("visit_title", f.appearance.visits.ToString());
        } else if (UserManager.Instance.IsMe(playerId)) {
            visitsValueText.text = LanguageManager.GetText("visit_title", UserManager.Instance.PlayerAppearanceData.visits.ToString());
        }
    }

    private void InitSocialLvText() {
        FriendData f = SocialManager.Instance.GetFriend(playerId);
        if (f != null) {
            socialLevelText.text = LanguageManager.GetText("send_level", f.social.socialLevel.ToString());
        } else if (UserManager.Instance.IsMe(playerId)) {
            socialLevelText.text = LanguageManager.GetText("send_level", UserManager.Instance.PlayerSocialData.socialLevel.ToString());
        }
    }

    /// <summary>
    /// Returns to the local user: hides the friend list and the follow/thumb buttons, snaps the
    /// carousel to page 0 (the local user's picture) and selects the local user. PageChange(0) only
    /// has an effect if another page was handled before.
    /// </summary>
    public void ShowMainUI() {
        UIManager.Instance.SetMainUIButtonVisible(true, true);
        friendContentRect.gameObject.SetActive(false);
        mainObj.SetActive(true);
        followObj.SetActive(false);
        thumbUpObj.SetActive(false);
        snap.FirstScreen();
        UpdatePivot(0, true);
        PageChange(0);
        UpdateFriend(UserManager.Instance.playerId, true, false);
    }

    #endregion
    #region Friend
    private void InitMyself() {
        backMeText.text = LanguageManager.GetText("social_find_me");
        UpdateAppearance(UserManager.Instance.PlayerAppearanceData, false);
    }

    /// <summary>
    /// playerId is set before SetStreetType because the GOTO reload sends it as the request index.
    /// The GOTO tab is created once and moved to the front of the tab row.
    /// </summary>
    private void GoToPlayer(string _playerId) {
        Debug.Log("Go to : " + _playerId);
        playerId = _playerId;
        CloseIntercationPanel();
        if (!socialTagList.ContainsKey(StreetType.GOTO)) {
            GameObject obj = InitTag(StreetType.GOTO);
            obj.transform.SetAsFirstSibling();
        }
        SetStreetType(StreetType.GOTO, true);
    }

    /// <summary>
    /// Only reloads when the friend street is on screen; other streets ignore the event.
    /// </summary>
    private void UpdateFriendData() {
        Debug.Log("UpdateFriendData");
        if (_type == StreetType.FRIEND) {
            SetStreetType(_type, true);
        }
    }

    /// <summary>
    /// Branches are tried in order. ADDRESS only highlights its tab and shows a not-open message.
    /// NEIGHBOR without bForce highlights its tab and needs GPS: with no stored coordinates the
    /// user is asked first, otherwise the GPS panel opens at once, and its callback re-enters with
    /// bForce true. FRIEND with a pending social update fetches it, clears the flag and re-enters
    /// forced, so the second call reaches the reload branch instead of looping. Otherwise a changed
    /// type or bForce triggers a full reload, and anything else just reshows the current list.
    /// </summary>
    public void SetStreetType(StreetType type, bool bForce = false) {
        if (type == StreetType.ADDRESS) {
            foreach (Button btn in socialTagList.Values) {
                btn.GetComponent<Image>().sprite = AssetManager.Instance.GetImage("TabFrameDark");
            }
            socialTagList[type].GetComponent<Image>().sprite = AssetManager.Instance.GetImage("TabFrame");
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("not_open", LanguageManager.GetText("tag_address_street")));
            UIManager.Instance.PopUpMessage();
        } else if (type == StreetType.NEIGHBOR && !bForce) {
            foreach (Button btn in socialTagList.Values) {
                btn.GetComponent<Image>().sprite = AssetManager.Instance.GetImage("TabFrameDark");
            }
            socialTagList[type].GetComponent<Image>().sprite = AssetManager.Instance.GetImage("TabFrame");

            UnityAction mEvent = () => {
                GameObject gpsObj = UIManager.Instance.ShowPanelOnTop("Gps");
                GPS gpsPanel = gpsObj.GetComponent<GPS>();
                gpsPanel.StartGetGPS(() => {
                    SetStreetType(type, true);
                });
            };

            if ((UserManager.Instance.PlayerSocialData.gps_data.coordinates == null) || (UserManager.Instance.PlayerSocialData.gps_data.coordinates.Count == 0)) {
                UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("neighbor_street_ask"));
                UIManager.Instance.PopUpConfirmMessage(mEvent, null, LanguageManager.GetText("profile_locate"));
            } else {
                mEvent();
            }
        } else if (type == StreetType.FRIEND && InfoManager.Instance.bUpdateSocial) {
            GeneralGetRequest request = new GeneralGetRequest("game/social/updateSocialData");
            request.SetCompleteAction(() => {
                InfoManager.Instance.bUpdateSocial = false;
                SetStreetType(type, true);
            });
            DNetworkManager.Instance.PushRequest(request).StartSend();
        } else if (_type != type || bForce) {
            foreach (Button btn in socialTagList.Values) {
                btn.GetComponent<Image>().sprite = AssetManager.Instance.GetImage("TabFrameDark");
            }
            socialTagList[type].GetComponent<Image>().sprite = AssetManager.Instance.GetImage("TabFrame");
            friendContentRect.gameObject.SetActive(true);
            // Panels, their id map and every non-local picture are cleared before the request, so
            // the response builds the list from scratch.
            DStore.Utils.DestoryAllChildren(friendContent);
            _type = type;
            cacheType = _type;
            UIManager.Instance.SetMainUIButtonVisible(false, true);
            // Set until the response is handled, so NextFriend cannot page the street while it is
            // being replaced.
            bWaitForRequest = true;
            friendPanels.Clear();
            DestoryAllAppearance();
            // GOTO sends the selected player id as the index argument; other types send an empty
            // string, while NextFriend sends the stored street index instead.
            SocialRequest request = SocialRequest.GetStreetData((int)type, (_type == StreetType.GOTO) ? playerId : string.Empty);
            request.SetCompleteAction(() => {
                UpdateFriendScrollView();
                bWaitForRequest = false;
            });
            DNetworkManager.Instance.PushRequest(request);
            DNetworkManager.Instance.StartSend();
            mainObj.SetActive(true);
            followObj.SetActive(true);
            thumbUpObj.SetActive(true);
            InitFollowText();
            InitThumbUpText();
            InitVisitText();
            InitSocialLvText();
        } else {
            friendContentRect.gameObject.SetActive(true);
            UIManager.Instance.SetMainUIButtonVisible(false, true);
            mainObj.SetActive(true);
            followObj.SetActive(true);
            thumbUpObj.SetActive(true);
            InitFollowText();
            InitThumbUpText();
            InitVisitText();
            InitSocialLvText();
        }
        // Choosing any other type, including ADDRESS or a pending NEIGHBOR, drops the GOTO tab.
        if (type != StreetType.GOTO) {
            RemoveTag(StreetType.GOTO);
        }
    }

    /// <summary>
    /// Destroys every picture except the local user's, which is re-added as the only entry and so
    /// remains page 0.
    /// </summary>
    private void DestoryAllAppearance() {
        AppearancePicture user = null;
        foreach (AppearancePicture app in appearanceList) {
            string id = app.GetComponent<AppearancePicture>().playerId;
            if (!UserManager.Instance.IsMe(id)) {
                Destroy(app.gameObject);
            } else {
                user = app;
            }
        }
        appearanceList.Clear();
        if (user != null) {
            appearanceList.Add(user);
        }
    }

    /// <summary>
    /// bFirst is true after a fresh street load and false when NextFriend appends more data.
    /// Players already in friendPanels are skipped, so repeated entries in later data never get a
    /// second panel or picture.
    /// </summary>
    private void UpdateFriendScrollView(bool bFirst = true) {
        GameObject prefab = AssetManager.Instance.GetPrefab("FriendInfoPanel");
        Debug.Log("Get Street Data : " + _type);
        List<PlayerBasicData> dataForSort = SocialManager.Instance.GetStreetData((int)_type);
        int newCount = 0;
        if (dataForSort != null) {
            Debug.Log("|_ count : " + dataForSort.Count);
            foreach (PlayerBasicData basicData in dataForSort) {
                if (friendPanels.ContainsKey(basicData._id)) {
                    continue;
                }
                GameObject obj = Instantiate(prefab, friendContent);
                FriendInfoPanel script = obj.GetComponent<FriendInfoPanel>();
                script.InitFriend(basicData, this.UpdateFriend, _type);
                script.SetClickActive(false);
                friendPanels.Add(basicData._id, script);
                NewAppearance(basicData._id);
                ++newCount;
            }
        }
        // The snap is rebuilt only when pictures were added or it has no pages yet.
        if (newCount > 0 || snap.ContentCount == 0) {
            snap.InitData(appearanceList, bFirst);
        }
        if (bFirst && _type == StreetType.FRIEND) {
            // Invite placeholders top the friend street up to five children, or add one when five
            // or more exist: with 2 children 3 are added, with 7 children 1 is added. The first
            // one is moved to the front of the list.
            int count = friendContent.childCount < 5 ? 5 - friendContent.childCount : 1;
            for (int i = 0; i < count; ++i) {
                GameObject obj = Instantiate(prefab, friendContent);
                FriendInfoPanel script = obj.GetComponent<FriendInfoPanel>();
                // The invite callback only shows a not-open message.
                script.InitInvite((string str, bool b, bool b2) => {
                    UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("not_open", ""));
                    UIManager.Instance.PopUpMessage();
                });
                if(i == 0) { 
                    obj.transform.SetAsFirstSibling();
                }
            }
        }
        // The follow street gets no-follow placeholders with the same count rule, appended at the
        // end; they are not in friendPanels.
        if (bFirst && _type == StreetType.FOLLOW) {
            int count = friendContent.childCount < 5 ? 5 - friendContent.childCount : 1;
            for (int i = 0; i < count; ++i) {
                GameObject obj = Instantiate(prefab, friendContent);
                FriendInfoPanel script = obj.GetComponent<FriendInfoPanel>();
                script.InitNoFollow();
            }
        }

        // After a fresh non-GOTO load the pivot is reset to page 0, then either the cached player
        // is reselected with carousel and list moving to them, or the local user is selected on
        // the first page.
        if (bFirst && (_type != StreetType.GOTO)) {
            UpdatePivot(0, true);
            if (bCache && friendPanels.ContainsKey(cachePlayerId)) {
                UpdateFriend(cachePlayerId, true, true);
                bCache = false;
            } else {
                PageChange(0);
                UpdateFriend(UserManager.Instance.playerId, true, false);
                snap.FirstScreen();
            }
        } else if (dataForSort != null && dataForSort.Count > 0) {
            PlayerBasicData data = dataForSort[0];
            friendPanels[data._id].Click();
        }
        UpdateIndex();
    }

    /// <summary>
    /// Stores the cursor NextFriend sends for the next batch, taken from the street data: ADDRESS
    /// uses the highest address after an ascending in-place sort (addresses 12, 3, 7 sort to 3, 7,
    /// 12 and give "12"), FOLLOW the last entry's date as a JS date string, FRIEND the number of
    /// entries, NEIGHBOR the last entry's id. Other types store an empty string; empty data leaves
    /// the stored index untouched.
    /// </summary>
    private void UpdateIndex() {
        List<PlayerBasicData> dataForSort = SocialManager.Instance.GetStreetData((int)_type);
        string index = string.Empty;
        if (dataForSort.Count == 0) {
            return;
        }
        switch (_type) {
            case StreetType.ADDRESS:
                dataForSort.Sort((PlayerBasicData x, PlayerBasicData y) => { return x.address - y.address; });
                index = dataForSort[dataForSort.Count - 1].address.ToString();
                break;
            case StreetType.FOLLOW:
                index = DStore.Date.DateTimeToJsString(dataForSort[dataForSort.Count - 1].date);
                break;
            case StreetType.FRIEND:
                index = dataForSort.Count.ToString();
                break;
            case StreetType.NEIGHBOR:
                index = dataForSort[dataForSort.Count - 1]._id;
                break;
        }
        SocialManager.Instance.UpdateStreetIndex((int)_type, index);
    }

    /// <summary>
    /// Called by the snap on page changes and directly. Only a page different from target acts; an
    /// out-of-range page just updates target. The current bMoveFriendPanel decides whether this
    /// change scrolls the list, and it is set true afterwards so later swipes do.
    /// </summary>
    public void PageChange(int page) {
        if (target != page) {
            target = page;
            Debug.Log("PageChange : " + page);
            if (target >= 0 && target < appearanceList.Count) {
                string id = appearanceList[target].GetComponent<AppearancePicture>().playerId;
                Debug.Log("\t|_ : " + id);
                UpdateFriend(id, false, bMoveFriendPanel);
                UpdateFriendInfo(target);
                if (bMoveFriendPanel && friendPanels.ContainsKey(id)) {
                    ScrollFriendToTarget(friendPanels[id].transform);
                }
            }
            bMoveFriendPanel = true;
        }
    }

    /// <summary>
    /// Pages in more players for streets other than FATE and GOTO, only when more than five are
    /// already loaded and no request is pending. The appended data is drawn with bFirst false, and
    /// paging stays blocked for one second afterwards.
    /// </summary>
    public void NextFriend() {
        if (_type == StreetType.FATE || _type == StreetType.GOTO) {
            return;
        }
        List<PlayerBasicData> dataForSort = SocialManager.Instance.GetStreetData((int)_type);
        if (!bWaitForRequest && dataForSort.Count > 5) {
            bWaitForRequest = true;
            string index = SocialManager.Instance.GetStreetIndex((int)_type);
            SocialRequest request = SocialRequest.GetStreetData((int)_type, index);
            request.SetCompleteAction(() => {
                UpdateFriendScrollView(false);
                this.StartCoroutine(DelayRequest());
            });
            DNetworkManager.Instance.PushRequest(request).StartSend();
        }
    }

    /// <summary>
    /// Culls friend panels by horizontal position: pos.x is the normalized scroll value. Example:
    /// pos.x 0.5, friendRect width 2000 and view width 800 give left 830 and right 1970, a window
    /// reaching 170 past each side of the view. Placeholders are not in friendPanels and are never
    /// hidden here.
    /// </summary>
    public void OnValueChange(Vector2 pos) {
        float left = pos.x * friendRect.sizeDelta.x - 170f;
        float right = left + friendViewRect.rect.width + 340f;
        foreach (KeyValuePair<string, FriendInfoPanel> panelPair in friendPanels) {
            panelPair.Value.SetVisible(panelPair.Value.transform.localPosition.x >= left && panelPair.Value.transform.localPosition.x <= right);
        }
    }

    /// <summary>
    /// Shifts the content target one view width to the left; ScrollLeft is the mirror. ScrollPage
    /// turns the target into a normalized value.
    /// </summary>
    public void ScrollRight() {
        if (scrollCoroutine != null) {
            StopCoroutine(scrollCoroutine);
        }
        Vector3 pos = friendContent.localPosition;
        pos.x -= friendViewRect.rect.width;
        scrollCoroutine = StartCoroutine(ScrollPage(pos));
    }

    public void ScrollLeft() {
        if (scrollCoroutine != null) {
            StopCoroutine(scrollCoroutine);
        }
        Vector3 pos = friendContent.localPosition;
        pos.x += friendViewRect.rect.width;
        scrollCoroutine = StartCoroutine(ScrollPage(pos));
    }

    /// <summary>
    /// Target is pos.x divided by the content width, clamped to 0..1: pos.x 600 over a 2400 wide
    /// content gives 0.25. The scroll is lerped from its current value over 0.3 seconds, one step
    /// per frame.
    /// </summary>
    private IEnumerator ScrollPage(Vector2 pos) {
        float targetX = Mathf.Max(0f, Mathf.Min(1f, pos.x / friendScroll.content.rect.width));
        Debug.Log("Scroll To " + targetX+" , pos : "+pos.x+"/"+ friendScroll.content.rect.width);
        float start = friendScroll.horizontalNormalizedPosition;
        float maxTime = 0.3f;
        for (float time = 0f; time < maxTime; time += Time.deltaTime) {
            friendScroll.horizontalNormalizedPosition = Mathf.Lerp(start, targetX, time / maxTime);
            yield return null;
        }
    }

    /// <summary>
    /// Clears bMoveFriendPanel so the next page change does not scroll again. Offset = panel width
    /// / child count * sibling index - width / 2: width 200, 10 children and index 4 give 80 - 100
    /// = -20, so the target x moves 20 to the right.
    /// </summary>
    private void ScrollFriendToTarget(Transform target) {
        bMoveFriendPanel = false;
        int index = target.GetSiblingIndex();
        int childCount = friendContent.transform.childCount;
        float offset = 0f;
        RectTransform trans = target.GetComponent<RectTransform>();
        if (trans != null) {
            float width = trans.rect.width;
            offset = width / childCount * index - width / 2;
        }
        Vector3 pos = target.localPosition;
        pos.x -= offset;
        StartCoroutine(ScrollPage(pos));
    }

    /// <summary>
    /// Re-enables NextFriend one second after appended data is drawn.
    /// </summary>
    IEnumerator DelayRequest() {
        yield return new WaitForSeconds(1f);
        bWaitForRequest = false;
    }
    #endregion
    #region UpdateInfo
    /// <summary>
    /// Central selection step: NewAppearance guarantees a picture for id, so the FindIndex below
    /// always finds a page to snap to. Follow and thumb-up are hidden for the local user. The local
    /// user is drawn at once; others first fetch "street" friend data, and UpdateAll runs when it
    /// completes.
    /// </summary>
    private void UpdateFriend(string id, bool bToTarget, bool bScrollFriend) {
        Debug.Log("UpdateFriend : " + id);
        NewAppearance(id);
        bMoveFriendPanel = bScrollFriend;
        if (bToTarget) {
            int index = appearanceList.FindIndex((AppearancePicture a) => {
                return a.GetComponent<AppearancePicture>().playerId == id;
            });
            snap.ToScreen(index);
        }

        if (id == UserManager.Instance.playerId) {
            followObj.SetActive(false);
            thumbUpObj.SetActive(false);
        } else {
            followObj.SetActive(true);
            thumbUpObj.SetActive(true);
        }

        if (UserManager.Instance.IsMe(id)) {
            UpdateAll(id);
        } else {
            SocialRequest request = SocialRequest.GetFriendData(id, "street");
            request.SetCompleteAction(() => {
                UpdateAll(id);
            });
            DNetworkManager.Instance.PushRequest(request);
            DNetworkManager.Instance.StartSend();
        }
    }

    private void UpdateFriendInfo(int index) {
    }

    /// <summary>
    /// Moves the click highlight from the previously selected panel to the new one, then records
    /// the id. Other players' data is read from SocialManager, filled by the GetFriendData request
    /// in UpdateFriend.
    /// </summary>
    private void UpdateAll(string _id) {
        Debug.Log("UpdateAll : " + _id);

        if (!string.IsNullOrEmpty(playerId) && friendPanels.ContainsKey(playerId)) {
            friendPanels[playerId].SetClickActive(false);
        }
        playerId = _id;
        cachePlayerId = playerId;
        if (!string.IsNullOrEmpty(_id) && friendPanels.ContainsKey(_id)) {
            friendPanels[_id].SetClickActive(true);
        }
        //Update Appearance
        if (UserManager.Instance.IsMe(playerId)) {
            UpdateAppearance(UserManager.Instance.PlayerAppearanceData, true);
            UpdateProfile(UserManager.Instance.PlayerAppearanceData, UserManager.Instance.PlayerBasicData);
            UpdatePersonality(UserManager.Instance.PlayerPersonalityData);
            UpdateFriendShop(UserManager.Instance.PlayerFriendShopData);
        } else {
            FriendData data = SocialManager.Instance.GetFriend(playerId);
            UpdateAppearance(data.appearance, true);
            UpdateProfile(data.appearance, data.player);
            UpdatePersonality(data.personality);
            UpdateFriendShop(data.friendShop);
        }
        InitFollowText();
        InitThumbUpText();
        InitVisitText();
        InitSocialLvText();
    }

    /// <summary>
    /// Finds the picture for playerId or creates one sized like appearanceSize and appended as the
    /// last page; visiting is enabled only for other players. The snap is not rebuilt here;
    /// UpdateFriendScrollView does that after adding pictures.
    /// </summary>
    private AppearancePicture NewAppearance(string playerId) {
        AppearancePicture result;
        if (appearanceList.FindIndex((AppearancePicture a) => {
            return a.GetComponent<AppearancePicture>().playerId == playerId;
        }) < 0) {
            GameObject prefab = AssetManager.Instance.GetPrefab("AppearancePicturePanel");
            Vector2 size = appearanceSize.sizeDelta;
            GameObject obj = Instantiate(prefab, appearanceContent);
            RectTransform rect = obj.GetComponent<RectTransform>();
            AppearancePicture script = obj.GetComponent<AppearancePicture>();
            script.InitSize();
            script.playerId = playerId;
            rect.sizeDelta = size;
            appearanceList.Add(script);
            if (!UserManager.Instance.IsMe(playerId)) {
                script.EnableVisit(true);
            }
            result = script;
        } else {
            result = appearanceList.Find((AppearancePicture a) => {
                return a.GetComponent<AppearancePicture>().playerId == playerId;
            });
        }
        return result;
    }

    /// <summary>
    /// Also refreshes the notice badge, then redraws the picture and, once the snap is set up,
    /// recomputes the pivot for the current scroll position.
    /// </summary>
    private AppearancePicture UpdateAppearance(PlayerAppearanceData data, bool bAnimation) {
        UpdateNotice();
        AppearancePicture script = NewAppearance(data._id);
        script.InitData(data, AppearancePicture.PictureType.SOCIAL);

        script.SetupAppearance();
        if (snap.IsInit) {
            UpdatePicture();
        }
        return script;
    }

    /// <summary>
    /// In UpdateAll the thumb and visit texts set here are overwritten right after by
    /// InitThumbUpText and InitVisitText. The manager button reads operation for the local user and
    /// interaction for others.
    /// </summary>
    private void UpdateProfile(PlayerAppearanceData data, PlayerBasicData player) {
        thumbUpValueText.text = LanguageManager.GetText("follow") + data.thumbs_up.ToString();
        visitsValueText.text = LanguageManager.GetText("visit") + data.visits.ToString();
        if (UserManager.Instance.IsMe(player._id)) {
            managerText.text = LanguageManager.GetText("tag_operation");
        } else {
            managerText.text = LanguageManager.GetText("tag_interaction");
        }
    }

    /// <summary>
    /// Clears the tags, loads the player's profile picture and adds one tag per value in
    /// data.myself.
    /// </summary>
    private void UpdatePersonality(PlayerPersonalityData data) {
        DStore.Utils.DestoryAllChildren(personalityContent);
        GameObject prefab = AssetManager.Instance.GetPrefab("PersonalityTagItem");
        AssetManager.Instance.GetProfilePicture(data._id, porfilePictureImage);
        foreach (int personality in data.myself) {
            GameObject tagObj = Instantiate(prefab, personalityContent);
            PersonalityTagFrame tagScript = tagObj.GetComponent<PersonalityTagFrame>();
            tagScript.InitData(personality);
        }
    }

    /// <summary>
    /// Event handler: picks the local user's shop or the selected friend's cached shop.
    /// </summary>
    private void UpdateFriendShop() {
        PlayerFriendShopData data = UserManager.Instance.IsMe(playerId) ? UserManager.Instance.PlayerFriendShopData : SocialManager.Instance.GetFriend(playerId).friendShop;
        Debug.Log("UpdateFriendShop : " + playerId);
        UpdateFriendShop(data);
    }

    /// <summary>
    /// Shows at least five slots, or the configured count if larger: a configured 3 gives 5 slots,
    /// 8 gives 8. A slot is filled only when a shop entry exists at that index with a nonzero type
    /// and a positive num; any other slot shows the empty note.
    /// </summary>
    private void UpdateFriendShop(PlayerFriendShopData data) {
        DStore.Utils.DestoryAllChildren(shopContent);
        GameObject prefab = AssetManager.Instance.GetPrefab("ShopItem");
        for (int i = 0, ilen = Mathf.Max(5, ConfigManager.GetData("friend_shop_social_display_count").AsInt); i < ilen; ++i) {
            GameObject shopObj = Instantiate(prefab, shopContent);
            Image shopImage = shopObj.transform.Find("ShopItemImage").GetComponent<Image>();
            Text shopNote = shopObj.transform.Find("NoneText").GetComponent<Text>();
            GameObject shopNum = shopObj.transform.Find("ShopNum").gameObject;
            if (data != null && data.shop != null && i < data.shop.Count && data.shop[i].type != 0 && data.shop[i].num > 0) {
                ShopBlockData block = data.shop[i];
                shopNote.text = LanguageManager.GetText("friend_shop_no_sale");
                shopImage.sprite = AssetManager.Instance.GetImage(block.type);
                shopNum.GetComponent<Text>().text = "x" + block.num.ToString();
                shopNum.SetActive(true);
                shopNote.gameObject.SetActive(false);
            } else {
                shopImage.gameObject.SetActive(false);
                shopNote.gameObject.SetActive(true);
                shopNum.SetActive(false);
                shopNote.text = LanguageManager.GetText("friend_shop_no_sale");
            }
        }
    }

    /// <summary>
    /// The refresh callback only redraws when the local user is selected.
    /// </summary>
    public void EditPicture() {
        GameObject obj = UIManager.Instance.ShowPanel("ProfilePanel", true);
        ProfilePanel script = obj.GetComponent<ProfilePanel>();
        script.InitData(playerId, () => {
            if(UserManager.Instance.IsMe(playerId)) { 
                UpdateProfile(UserManager.Instance.PlayerAppearanceData, UserManager.Instance.PlayerBasicData);
                UpdatePersonality(UserManager.Instance.PlayerPersonalityData);
            }
        });
    }
    #endregion
    #region CheckUpdate
    void Update() {
        CheckUpdate();
    }

    /// <summary>
    /// ratio is the carousel position in pages, and its fractional part is remapped with a 0.2 dead
    /// zone: under 0.2 gives 0, over 0.8 gives 1, between is (f - 0.2) / 0.6, so 2.5 gives 0.5 and
    /// 2.35 gives 0.25. Mid-transition the pivot is blended by UpdatePicture; otherwise it is
    /// snapped to the rounded page if that page's data is loaded (2.9 rounds to page 3).
    /// </summary>
    private void CheckUpdate() {
        float ratio = snap.CurrentRatio();
        int floor = Mathf.FloorToInt(ratio);
        int round = Mathf.RoundToInt(ratio);
        float threshold = 0.2f;
        float current = ratio - floor < threshold ? 0f : (ratio - floor > 1f - threshold ? 1f : (ratio - floor - threshold) / (1f - 2f * threshold));
        if (current != 0f && current != 1f && ratio >= 0) {
            UpdatePicture();
        } else {
            if (round >= appearanceList.Count || appearanceList[round].Data == null) {
                return;
            }
            UpdatePivot(round);
        }
    }

    /// <summary>
    /// Scale is the last scaleList entry divided by the entry for the page's first saved
    /// arrangement scale level. posX centers the scaled page: PageSize 1000 and scale 0.8 give 100.
    /// Unforced changes of 0.05 or less are skipped.
    /// </summary>
    private void UpdatePivot(int current, bool bForce = false) {
        int scaleLevel = appearanceList[current].Data.arrange_save[0].scale;
        float scale = ArrangeUI.scaleList[ArrangeUI.scaleList.Length - 1] / ArrangeUI.scaleList[scaleLevel];
        if (Mathf.Abs(scale - pivotScale) > 0.05f || bForce) {
            float posY = ArrangeUI.socialPicturePosYList[scaleLevel];
            float posX = snap.PageSize * (1f - scale) / 2f;
            SetPivot(scale, new Vector3(posX, posY));
        }
    }

    /// <summary>
    /// Clamps the neighbouring pages to the list range and stops if either has no data yet, then
    /// blends scale and Y position between them with the same 0.2 dead-zone mapping as CheckUpdate.
    /// </summary>
    private void UpdatePicture() {
        float ratio = snap.CurrentRatio();
        int floor = Mathf.FloorToInt(ratio);
        int ceil = Mathf.CeilToInt(ratio);
        if (floor < 0) {
            floor = 0;
        }
        if (floor >= appearanceList.Count) {
            floor = appearanceList.Count - 1;
        }
        if (ceil < 0) {
            ceil = 0;
        }
        if (ceil >= appearanceList.Count) {
            ceil = appearanceList.Count - 1;
        }

        if (floor >= appearanceList.Count || appearanceList[floor].Data == null || ceil >= appearanceList.Count || appearanceList[ceil].Data == null) {
            return;
        }
        int floorLevel = appearanceList[floor].Data.arrange_save[0].scale;
        int ceilLevel = appearanceList[ceil].Data.arrange_save[0].scale;
        float floorScale = ArrangeUI.scaleList[ArrangeUI.scaleList.Length - 1] / ArrangeUI.scaleList[floorLevel];
        float ceilScale = ArrangeUI.scaleList[ArrangeUI.scaleList.Length - 1] / ArrangeUI.scaleList[ceilLevel];
        float floorPosY = ArrangeUI.socialPicturePosYList[floorLevel];
        float ceilPosY = ArrangeUI.socialPicturePosYList[ceilLevel];
        float threshold = 0.2f;
        float current = ratio - floor < threshold ? 0f : (ratio - floor > 1f - threshold ? 1f : (ratio - floor - threshold) / (1f - 2f * threshold));
        float targetScale = Mathf.Lerp(floorScale, ceilScale, current);
        float targetPosY = Mathf.Lerp(floorPosY, ceilPosY, current);
        float targetPosX = snap.PageSize * (1f - targetScale) / 2f;
        SetPivot(targetScale, new Vector3(targetPosX, targetPosY));
    }

    /// <summary>
    /// Applies a uniform scale, the given position and a reset rotation, and remembers the scale
    /// for UpdatePivot's change check.
    /// </summary>
    private void SetPivot(float scale, Vector3 pos) {
        pivotScale = scale;
        pivot.localScale = new Vector3(pivotScale, pivotScale, pivotScale);
        pivot.localPosition = pos;
        pivot.localEulerAngles = Vector3.zero;
    }
    #endregion
}
