/*
 * Shows a player's shop and, on the local player's own page, their list of needs. InitData stores
 * the player id and rebuilds the shop items. It then configures the page for the local player
 * (need section and edit button) or for a friend (friend's name in the title and the action
 * shortcuts). It also refreshes the notice marker. The notice follows UIManager.noticeEvent only
 * while the panel is enabled. The panel's show action runs a one-time tutorial, and its second
 * action refreshes the shop through SocialScript.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendShopPanel : MonoBehaviour
{
    [Header("Shop")]
    public Text shopTitleText;
    public Transform shopContent;
    [Header("Need")]
    public GameObject needObj;
    public Text needTitleText;
    public Transform needContent;
    public Text needEditText;
    public GameObject needNoticeObj;

    [Header("Shortcut")]
    public ActionPanel actionPanelScript;
    public UIAction uiAction;

    /// <summary>
    /// Decides whether the page is for the local player or a friend; the shop and need items use it
    /// too.
    /// </summary>
    private string playerId;

    public void Awake()
    {
        uiAction.SetAction(() =>
        {
            CheckFirstOpen();
        },
        () =>
        {
            SocialScript.UpdateShop();
        });
    }

    private void OnEnable()
    {
        // Subscribing in OnEnable and unsubscribing in OnDisable stops disabled panels from
        // receiving notice updates.
        UIManager.noticeEvent += UpdateNotice;
    }

    private void OnDisable()
    {
        UIManager.noticeEvent -= UpdateNotice;
    }

    public void UpdateNotice()
    {
        // The marker shows while the local player's need list is empty.
        needNoticeObj.SetActive(UserManager.Instance.PlayerSocialData.NeedEmpty());
    }

    public void InitData(string _playerId)
    {
        playerId = _playerId;
        InitShop();
        InitUI();
        // Runs after InitShop and InitUI, so the marker reflects the data as the page opens.
        UpdateNotice();
    }

    private void InitUI()
    {
        if (UserManager.Instance.IsMe(playerId))
        {
            shopTitleText.text = LanguageManager.GetText("friend_shop_sell");
            needTitleText.text = LanguageManager.GetText("friend_shop_need");
            needEditText.text = LanguageManager.GetText("profile_edit");

            needObj.SetActive(true);
            actionPanelScript.gameObject.SetActive(false);
            InitNeed();
        }
        else
        {
            // Expects the friend to be in the social cache already; the title uses their display
            // name.
            GameData.FriendData friendData = SocialManager.Instance.GetFriend(playerId);
            shopTitleText.text = LanguageManager.GetText("friend_shop_friend_sell", new string[] { friendData.player.NameDetail });
            needObj.SetActive(false);
            actionPanelScript.gameObject.SetActive(true);
            // SHOP mode hides the shop shortcut, since that is the page being viewed.
            actionPanelScript.InitData(ActionPanel.PageType.SHOP, playerId);
        }
    }

    public void InitShop()
    {
        // Old items are cleared first, so repeated calls do not duplicate them.
        DStore.Utils.DestoryAllChildren(shopContent);

        int shopCount = DataManager.Instance.FriendShopCount();
        var shopItem = AssetManager.Instance.GetPrefab("ShopItemPanel");
        // Item indices start at 1 and end at the configured count, inclusive; a count of 0 leaves
        // the list empty.
        for (int i = 1; i <= shopCount; ++i)
        {
            var obj = Instantiate<GameObject>(shopItem, shopContent);
            var script = obj.GetComponent<ShopItemPanel>();
            script.InitData(i, playerId);
        }
    }

    public void InitNeed()
    {
        DStore.Utils.DestoryAllChildren(needContent);

        int needCount = DataManager.Instance.NeedCount();
        var needItem = AssetManager.Instance.GetPrefab("NeedItemPanel");
        for (int i = 1; i <= needCount; ++i)
        {
            var obj = Instantiate<GameObject>(needItem, needContent);
            var script = obj.GetComponent<NeedItemPanel>();
            script.InitData(i, playerId);
            // Any change on one item rebuilds the whole need list, which destroys and recreates
            // that item.
            script.AddListener(() =>
            {
                InitNeed();
            });
        }
    }

    public void EditNeed()
    {
        var obj = UIManager.Instance.ShowPanelOnTop("NeedSelectPanel");
        var script = obj.GetComponent<NeedSelectPanel>();
        script.InitData(() =>
        {
            InitNeed();
        });
    }

    private void CheckFirstOpen()
    {
        // The first visit is detected by the absence of the saved key. The key is written right
        // after the tutorial opens, so it shows only once.
        bool firstOpen = !SaveManager.HasKey(true, "FirstInFriendShop");
        if (firstOpen)
        {
            var obj = UIManager.Instance.ShowPanelOnTop("TutorialGodVoice");
            var script = obj.GetComponent<TutorialGodVoiceScript>();
            script.SetTutorialGodVoice(LanguageManager.GetText("tutorial_first_in_friedshop"));
            SaveManager.Save(true, "FirstInFriendShop", true);
        }
    }
}
