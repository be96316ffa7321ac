/*
 * Drives the main store HUD. InitData stores the player id, then fills in the level, experience
 * bar, shields, message badge, buff button and notices, and asks RevenueManager to recompute.
 * While the object is enabled it subscribes to UIManager's static events and its own static buff
 * event, so those pieces refresh as game state changes. Most button handlers first go through
 * BlockButton, which stops navigation while the edit manager is creating, placing or colliding.
 * Edit mode is entered and left through animator triggers and a return-button action that turns
 * grid mode off again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DStore;

public class StoreMainUI : MonoBehaviour
{
    //Canvas
    public GameObject storeCanvas;
    //Information panel
    [Header("MainImformationPanel")]
    public Text mainRevenueLevelText;
    public Text mainRevenueLevelValue;
    public Text mainRevenueText;
    public Text mainRevenueValue;
    public Text mainFloorText;
    public Image[] shieldImages;                //Shield
    public Slider experienceBar;                //Experience bar

    [Header("MessagePanel")]
    //Message
    public GameObject messageNotice;
    public Text messageCountText;

    [Header("Edit panel")]
    public EditStoreManager editManager;
    //Notice
    [Header("Notice")]
    public GameObject shelfNotice;
    public GameObject workerNotice;
    public GameObject bagNotice;
    public GameObject shelfListNotice;
    public GameObject questNotice;
    //shelfList
    [Header("shelfList")]
    public GameObject shelfListBtn;
    //quest
    [Header("quest")]

    //language text
    [Header("Language Text")]
    public Text bagText;
    public Text workerText;
    public Text shelfText;
    public GameObject buffButton;

    /// <summary>
    /// Fetched in Start; PlacementToEditMode and EditPanelTrigger use it, so they depend on Start
    /// having run.
    /// </summary>
    private Animator animator;
    /// <summary>
    /// Set only in InitData; BasicData and OpenDetailInformationPanel both read it.
    /// </summary>
    private string playerId;

    /// <summary>
    /// Each access does a fresh SocialManager lookup, so InformationInit's several reads each query
    /// again.
    /// </summary>
    public GameData.PlayerBasicData BasicData
    {        
        get {
            return SocialManager.Instance.GetPlayerBasicData(playerId);
        }
    } 

    public delegate void ChangeEvent();
    /// <summary>
    /// A static event shared by all instances: any caller of UpdateBuffEvent refreshes the buff
    /// button of every enabled StoreMainUI.
    /// </summary>
    private static event ChangeEvent updateBuffEvent;

    public static void UpdateBuffEvent()
    {
        Debug.Log("UpdateBuff");
        // The event is null when no instance is enabled, and raising a null event would throw.
        if(updateBuffEvent != null)
        {
            updateBuffEvent();
        }
    }

    void Start()
    {
        animator = GetComponent<Animator>();
        workerNotice.SetActive(false);
        bagNotice.SetActive(false);
    }

    /// <summary>
    /// playerId must be stored before InformationInit, because BasicData looks it up.
    /// </summary>
    public void InitData(string _playerId)
    {
        playerId = _playerId;
        InformationInit();
        SetLanguageText();
    }

    void OnEnable()
    {
        // storeChangeEvent gets two handlers, InformationInit and UpdateMessage, and both run on
        // each store change.
        UIManager.revenueChangeEvent += RevenueChange;
        UIManager.sheildChangeEvent += UpdateShield;
        UIManager.storeChangeEvent += InformationInit;
        UIManager.noticeEvent += UpdateNotice;
        UIManager.storeChangeEvent += UpdateMessage;
        updateBuffEvent += UpdateBuff;
    }

    void OnDisable()
    {
        // Each unsubscription mirrors OnEnable so static events stop calling into a disabled or
        // destroyed HUD.
        UIManager.revenueChangeEvent -= RevenueChange;
        UIManager.sheildChangeEvent -= UpdateShield;
        UIManager.storeChangeEvent -= InformationInit;
        UIManager.noticeEvent -= UpdateNotice;
        UIManager.storeChangeEvent -= UpdateMessage;
        updateBuffEvent -= UpdateBuff;
    }

    private void SetLanguageText()
    {
        mainRevenueLevelText.text = LanguageManager.GetText("unit_lv");
        mainRevenueText.text = LanguageManager.GetText("mainui_title_revenuebar");
        bagText.text = LanguageManager.GetText("bag");
        workerText.text = LanguageManager.GetText("worker");
        shelfText.text = LanguageManager.GetText("shelf");
    }

    /// <summary>
    /// Also runs on storeChangeEvent. The revenue text is not written here; it is set only in
    /// RevenueChange, and this method ends by asking RevenueManager to recompute.
    /// </summary>
    private void InformationInit()
    {
        Debug.Log("InformationInit");
        //floor info
        mainFloorText.text = LanguageManager.GetText("revenueui_info_floor", editManager.layoutManager.floor.ToString());
        //Revenue level
        mainRevenueLevelValue.text = BasicData.revenue_level.ToString();
        //Exp
        int curExp = BasicData.experience;
        // As in the detail panel, the bar spans zero to the next level's requirement, with max set
        // before value to avoid clamping.
        int nextExp = DataManager.Instance.GetRevenueLevelDataByLevel(BasicData.revenue_level + 1).experience;
        experienceBar.maxValue = nextExp;
        experienceBar.value = curExp;
        //Shield
        UpdateShield(BasicData.shield_quantity);
        //Message
        UpdateMessage();
        //Buff
        UpdateBuff();
        //Notice
        UpdateNotice();
        //update Revenue
        RevenueManager.Instance.Revenue();
    }

    private void RevenueChange(int newRevenue)
    {
        // The value is shortened with Utils.ToShortNumber before being placed in the per-hour
        // text.
        mainRevenueValue.text = LanguageManager.GetText("unit_hour", Utils.ToShortNumber(newRevenue));
    }

    private void UpdateShield(int shield)
    {
        // First all three icons are reset to off, then the first `shield` icons are turned on,
        // capped at three. For example, 2 lights icons 0 and 1, and 0 or a negative value leaves
        // all off. shieldImages needs at least three entries.
        for (int i = 0; i < 3; i++)
        {
            shieldImages[i].sprite = AssetManager.Instance.GetImage("ShieldOffIcon");
        }
        for (int i = 0; i < shield && i < 3; i++)
        {
            shieldImages[i].sprite = AssetManager.Instance.GetImage("ShieldOnIcon");
        }
    }

    private void UpdateMessage()
    {
        int fansbookNotice = InfoManager.Instance.GetFansbookNoticeCount();
        // The badge is hidden at zero, but the count text is still written.
        messageNotice.SetActive(fansbookNotice > 0);
        messageCountText.text = fansbookNotice.ToString();
    }

    private void UpdateBuff()
    {
        List<GameData.Buff> effects = BuffManager.Instance.GetCurrentBuff(DNetworkManager.Now).list;
        // The button is shown only while at least one buff is current at the network time.
        if (effects.Count == 0)
        {
            buffButton.SetActive(false);
        }
        else
        {
            buffButton.SetActive(true);
        }
    }

    public void OpenBuffListPanel()
    {
        UIManager.Instance.ShowPanelOnTop("BuffListPanel", string.Empty);
    }

    public void UpdateNotice()
    {
        Debug.Log("Update Store Notice");
        shelfNotice.SetActive(InfoManager.Instance.CheckShelfNew());
        // The worker badge lights up for new workers or when any worker can be promoted or
        // levelled.
        workerNotice.SetActive(InfoManager.Instance.CheckWorkerNew() || UserManager.Instance.CheckAllWorkerPromotionAndLevelUp());
        // CheckShelfUpgrade scans every placed shelf, so each notice refresh repeats that scan.
        shelfListNotice.SetActive(CheckShelfUpgrade());
        questNotice.SetActive(InfoManager.Instance.CheckQuestNew() || InfoManager.Instance.CheckQuestComplete());
        UpdateMessage();
    }

    //Information pane
    public void OpenDetailInformationPanel()
    {
        GameObject panel = UIManager.Instance.ShowPanelOnTop("StoreDetailInfoPanel", string.Empty);
        // The panel is shown first and then filled with this HUD's playerId.
        panel.GetComponent<StoreDetailInfoPanel>().SetDetailInfo(this.playerId);
    }

    //Button
    private bool BlockButton()
    {
        // All three checks are evaluated, but only the first true one shows a warning; the
        // collider case reuses the placement message.
        bool block1 = editManager.IsCreate();
        bool block2 = editManager.IsPlace();
        bool block3 = editManager.IsCollider();
        if (block1)
        {
            UIManager.Instance.PushCommonBoxWithConsts("warning", "popupui_create_shelf");
        }
        else if (block2)
        {
            UIManager.Instance.PushCommonBoxWithConsts("warning", "popupui_place_shelf");
        }
        else if (block3)
        {
            UIManager.Instance.PushCommonBoxWithConsts("warning", "popupui_place_shelf");
        }
        return block1 || block2 || block3;
    }

    public void WorkerButtonOnClick()
    {
        if (BlockButton()) return;
        UIManager.Instance.ShowPanel("WorkerPanel", storeCanvas, true);
    }

    public void ShelfListButtonOnClick()
    {
        if (BlockButton()) return;
        UIManager.Instance.ShowPanel("ShelfPanel", storeCanvas, true);
        // The badge is hidden on opening; the next UpdateNotice may light it again.
        shelfNotice.SetActive(false);
    }

    public void CustomerButtonOnClick()
    {
        if (BlockButton()) return;
        UIManager.Instance.ShowPanel("FansBookPanel");
        // The message badge is refreshed right after the fans book opens.
        UpdateMessage();
    }

    public void PlacementButtonOnClick()
    {
        if (BlockButton()) return;
        UIManager.Instance.ShowPanel("BagPanel");
    }

    public void PlacementToEditMode()
    {
        Debug.Log("PlacementToEditMode");
        // Nothing happens when no placement is selected.
        if (editManager.selectPlacement == null) return;
        animator.SetTrigger("EditMode");
        editManager.GridMode(true);
        editManager.selectPlacement.SelectThis();
        // The return action undoes edit mode: grid off, main animation back, panel returned, and
        // return button reset to its default label and no action.
        UIManager.Instance.SetReturnButtonAction(() =>
        {
            editManager.GridMode();
            animator.SetTrigger("StoreMainOn");
            UIManager.Instance.ReturnPanel();
            UIManager.Instance.SetReturnButtonAction(null, LanguageManager.GetText("return"));
        }, LanguageManager.GetText("decorate_finish"));
    }

    public void ClickChannel()
    {
        if (string.IsNullOrEmpty(UserManager.Instance.PlayerBasicData.topic))
        {
            // The error text for code 95000 is shown instead of opening chat when the player has
            // no topic.
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetErrorMessage(95000));
            UIManager.Instance.PopUpMessage();
            return;
        }
        GameObject panel = UIManager.Instance.ShowPanel("ChatPanel");
        ChatPanel script = panel.GetComponent<ChatPanel>();
        script.InitWithTopic(UserManager.Instance.PlayerBasicData.topic);
    }

    public void EditPanelTrigger(bool bOn)
    {
        if (bOn)
        {
            animator.SetTrigger("EditMode");
            editManager.GridMode(true);
            UIManager.Instance.SetReturnButtonAction(() =>
            {
                editManager.GridMode();
                animator.SetTrigger("StoreMainOn");
                UIManager.Instance.ReturnPanel();
                UIManager.Instance.SetReturnButtonAction(null, LanguageManager.GetText("return"));
            }, LanguageManager.GetText("decorate_finish"));
        }
        else
        {
            // Leaving edit mode this way does the same steps as the return action, except the
            // GridMode() call.
            animator.SetTrigger("StoreMainOn");
            UIManager.Instance.ReturnPanel();
            UIManager.Instance.SetReturnButtonAction(null, LanguageManager.GetText("return"));
        }
    }

    public void Turn(int forward)
    {
        editManager.TurnCamera(forward);
    }

    public bool CheckShelfUpgrade()
    {
        // Returns false before touching UserManager's placement data when the account is not
        // initialized or logged in.
        if (!AccountManager.IsInit || !AccountManager.Instance.IsLogin)
            return false;

        var placmentList = UserManager.Instance.PlacementData.floor;
        for(int i = 0; i < placmentList.Count; i++)
        {
            for (int j = 0; j < placmentList[i].placement.Count; j++)
            {
                // Only placements whose type code is "shelf" are considered.
                if (placmentList[i].placement[j].shelfTypeData.shelf_type_code == "shelf")
                {
                    bool upgradeable = true;
                    var placement = placmentList[i].placement[j];
                    // A shelf counts as upgradeable only if every required item count for the next
                    // level is owned, the coins cover that level's price, and the next level does
                    // not exceed the revenue level. For example, shelf level 3 at revenue level 3
                    // fails, since 4 > 3.
                    var needData = placement.shelfData.GetNeedData(placement.shelf_level + 1);
                    for (int k = 0; k < needData.Count; k++)
                    {
                        if (UserManager.Instance.GetOwnQuantity(needData[k].shelf_item) < needData[k].shelf_count) 
                        { 
                            upgradeable = false;
                        }
                    }

                    if(UserManager.Instance.PlayerBasicData.coin < placement.shelfData.GetShelfPrice(placement.shelf_level + 1))
                    {
                        upgradeable = false;
                    }

                    if(placement.shelf_level + 1 > UserManager.Instance.PlayerBasicData.revenue_level)
                    {
                        upgradeable = false;
                    }

                    // Returns at the first upgradeable shelf; if none is found the loops finish
                    // and the method returns false.
                    if(upgradeable)
                    {
                        return upgradeable;
                    }
                }
            }
        }
        return false;
    }

    public void ShowShelfList()
    {
        UIManager.Instance.ShowPanel("ShelfListPanel");
    }

    public void ShowQuest()
    {
        int updateHour = ConfigManager.GetData("quest_daily_update_hour").AsInt;
        // MinValue means the daily quest data has never been updated. In that case, or when it was
        // updated today by the quest reset hour, the panel opens at once.
        if (UserManager.Instance.PlayerQuestData.DailyUpdate == System.DateTime.MinValue || DStore.Date.IsToday(UserManager.Instance.PlayerQuestData.DailyUpdate, updateHour))
        {
            UIManager.Instance.ShowPanel("QuestPanel");
        }
        else
        {
            GeneralGetRequest request = new GeneralGetRequest("game/activity/updateDaily");
            // Otherwise the panel opens only from the completion action of the daily update
            // request.
            request.SetCompleteAction(() =>
            {
                UIManager.Instance.ShowPanel("QuestPanel");
            });
            DNetworkManager.Instance.PushRequest(request).StartSend();
        }
    }
}
