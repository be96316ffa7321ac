/*
 * Lets the player buy gifts from a refreshable gift list and send them to another player, and
 * shows that player's wanted items, the local social level and how many sends remain.
 * InitData(playerId) must run first: it stores the target and builds the want list and gift items.
 * Each gift item calls back into InitConfirmSend with its list index, which opens the amount
 * selector. The amount buttons feed UpdateAmount, ConfrimSend opens the final check, and
 * FinalConfirm posts the purchase and then re-runs InitData. Refresh rebuilds the gift list, for
 * free or for a resource cost, while a coroutine started on enable keeps the free-refresh count
 * and countdown text current.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SocialGiftPanel : MonoBehaviour
{
    [Header("Info")]
    public Text wantText;
    public Transform wantContent;
    public ActionPanel actionPanelScript;

    [Header("Select")]
    public Text titleText;
    public Text levelText;
    public Text timesText;
    public Text freeText;
    public Text countdownText;
    public Text refreshText;

    [Header("Gift")]
    public Transform giftContent;

    [Header("Select Amount")]
    public GameObject selectAmountObj;
    public Text selectTitleText;
    public Text goodNumText;
    public Image selectGiftImage;
    public Text amountText;

    public Text minText;
    public Text numberText;
    public Text maxText;

    public Text totalText;
    public Image resourceImage;
    public Text priceText;
    public Text selectConfirmText;
    public Text selectCancelText;

    [Header("Final Check")]
    public GameObject finalCheckObj;
    public Text finalTitleText;
    public Image finalGiftImage;
    public Text finalAmountText;
    public Text finalTotalText;
    public Image finalResourceImage;
    public Text finalPriceText;
    public Text fianlConfirmText;
    public Text fianlCancelText;

    /// <summary>
    /// playerId is set only by InitData(string) and is reused by every later step; playerNameDetail
    /// appears only in the final check title.
    /// </summary>
    string playerId, playerName, playerNameDetail;
    double time;
    bool bUpdate = false;

    /// <summary>
    /// selectIndex is a position in gift.list, selectNum is the chosen number of purchase units,
    /// and selectMaxNum is how many units the player's resource can pay for.
    /// </summary>
    int selectIndex;
    int selectNum;
    int selectMaxNum;
    int selectCost;
    
    /// <summary>
    /// Restarts the countdown loop each time the panel becomes active.
    /// </summary>
    void OnEnable()
    {
        StartCoroutine(UpdateRefreshTime());
    }

    /// <summary>
    /// Within refreshHours of the last list update a refresh costs resources; once that window has
    /// passed, the free update request is sent instead.
    /// </summary>
    public void Refresh()
    {
        int refreshHours = ConfigManager.GetData("social_gift_times_hours").AsInt;
        if (DNetworkManager.Now - UserManager.Instance.PlayerSocialData.gift.updateDate < new System.TimeSpan(refreshHours, 0, 0))
        {
            // refresh counts earlier paid refreshes; it is treated as 0 when the stored update
            // date is a different calendar date from the server's now, so the price resets daily.
            int refreshTimes = UserManager.Instance.PlayerSocialData.gift.refresh;
            //check update date
            if (DStore.Date.DateTimeToDateString(UserManager.Instance.PlayerSocialData.gift.updateDate) != 
                DStore.Date.DateTimeToDateString(DNetworkManager.Now))
                refreshTimes = 0;
            //calc need cost
            int refreshBase = ConfigManager.GetData("social_gift_refresh_base").AsInt;
            int refreshSpace = ConfigManager.GetData("social_gift_refresh_add_space").AsInt;
            int refreshAdd = ConfigManager.GetData("social_gift_refresh_add").AsInt;
            //pay for refresh
            int spend = refreshBase + refreshAdd * Mathf.FloorToInt(refreshTimes / refreshSpace);
            // The pair holds the resource id 990010 and then the amount, the shape
            // CheckResourceEnoughWithError takes.
            List<int> cost_array = new List<int>();
            cost_array.Add(990010);
            cost_array.Add(spend);

            // Resources are checked only after the player accepts the box; the cost is part of the
            // request path, and the gift items are rebuilt when the request completes.
            UIManager.Instance.PushCommonBox(LanguageManager.GetText("pay_refresh", new string[] { spend.ToString(), LanguageManager.GetName(990010) }), () => {
                if (UserManager.Instance.CheckResourceEnoughWithError(cost_array))
                {
                    GeneralGetRequest req = new GeneralGetRequest("game/social/updateSocialGiftWithResource/"+spend);
                    req.SetCompleteAction(() =>
                    {
                        InitContent();
                    });
                    DNetworkManager.Instance.PushRequest(req).StartSend();
                }
            }, string.Empty);
        }
        else
        {
            GeneralGetRequest req = new GeneralGetRequest("game/social/updateSocialGift");
            req.SetCompleteAction(InitContent);
            DNetworkManager.Instance.PushRequest(req).StartSend();
        }
    }

    void InitData()
    {
        InitData(playerId);
    }
    /// <summary>
    /// Returns 0 when there is no buy record for the current target.
    /// </summary>
    int GetSendTimes()
    {
        int times = 0;
        var buyData = UserManager.Instance.GetBuyGiftData(playerId);
        if (buyData != null)
            times = buyData.times;
        return times;
    }
    public void InitData(string _playerId)
    {
        playerId = _playerId;
        int sendLimitMax = ConfigManager.GetData("social_gift_per_time").AsInt;
        int sendTimes = GetSendTimes();
        GameData.PlayerBasicData friend_data = SocialManager.Instance.GetPlayerBasicData(playerId);
        // The target's wants come from the player's own social data when the target is the local
        // player, and otherwise from the friend entry.
        GameData.PlayerSocialData social_data = UserManager.Instance.IsMe(playerId) ?
            UserManager.Instance.PlayerSocialData :
            SocialManager.Instance.GetFriend(playerId).social;
        playerName = friend_data.Name;
        playerNameDetail = friend_data.NameDetail;
        wantText.text = LanguageManager.GetText("want_item", new string[] { playerName });
        timesText.text = LanguageManager.GetText("social_gift_send_times", new string[] { (sendLimitMax - sendTimes).ToString() });
        // Old children are destroyed first so repeated calls do not stack duplicate entries.
        DStore.Utils.DestoryAllChildren(wantContent);
        GameObject shopItemPrefab = AssetManager.Instance.GetPrefab("ShopItem");
        foreach (var block in social_data.need)
        {
            GameObject go = Instantiate(shopItemPrefab, wantContent);
            Image itemImage = go.transform.Find("ShopItemImage").GetComponent<Image>();
            Text noneText = go.transform.Find("NoneText").GetComponent<Text>();
            GameObject shopNum = go.transform.Find("ShopNum").gameObject;
            // Wanted items carry no count, so the number badge is hidden.
            shopNum.SetActive(false);
            // A type of 0 marks an empty want slot and shows the placeholder text instead of an
            // image.
            if (block.type == 0)
            {
                itemImage.gameObject.SetActive(false);
                noneText.gameObject.SetActive(true);
                noneText.text = LanguageManager.GetText("friend_shop_none");
            }
            else
            {
                Sprite itemSprite = AssetManager.Instance.GetImage(block.type);
                itemImage.sprite = itemSprite;
                noneText.gameObject.SetActive(false);
            }
        }
        InitLevel();
        InitContent();
        // Both dialogs are closed here, so a call after a send returns the panel to the gift list.
        selectAmountObj.SetActive(false);
        finalCheckObj.SetActive(false);
        //action bar init
        actionPanelScript.InitData(ActionPanel.PageType.BUY_GIFT, playerId);
        titleText.text = LanguageManager.GetText("buy_gift_title");
        refreshText.text = LanguageManager.GetText("refresh");
    }
    /// <summary>
    /// Only the current social level reaches the UI; the level is the local player's, not the
    /// target's.
    /// </summary>
    void InitLevel()
    {
        var social = UserManager.Instance.PlayerSocialData;
        var nowLevel = DataManager.Instance.GetSocialLevelByLv(social.socialLevel);
        var nextLevel = DataManager.Instance.GetSocialLevelByLv(social.socialLevel + 1);
        levelText.text = LanguageManager.GetText("send_level", new string[] { social.socialLevel.ToString() });
    }
    /// <summary>
    /// Each item gets its index in gift.list and InitConfirmSend as its callback, so the rebuilt
    /// order must match the list that FinalConfirm later indexes.
    /// </summary>
    public void InitContent()
    {
        DStore.Utils.DestoryAllChildren(giftContent);
        GameObject sgitPrefab = AssetManager.Instance.GetPrefab("SocialGiftItem");
        var giftList = UserManager.Instance.PlayerSocialData.gift.list;
        for (int i = 0; i < giftList.Count; i++)
        {
            GameObject sgiftgo = Instantiate(sgitPrefab, giftContent);
            SocialGiftItem shopItem = sgiftgo.GetComponent<SocialGiftItem>();
            shopItem.InitData(i, playerId, playerName, InitConfirmSend);
        }
    }
    /// <summary>
    /// Stops when the per-target send limit is used up, then sets selectIndex and selectNum to 1
    /// before the level check, so a rejected gift still changes the selection.
    /// </summary>
    public void InitConfirmSend(int index)
    {
        int sendLimitMax = ConfigManager.GetData("social_gift_per_time").AsInt;
        int sendTimes = GetSendTimes();

        if (sendTimes >= sendLimitMax)
        {
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetErrorMessage(91027));
            UIManager.Instance.PopUpMessage();
            return;
        }
        selectNum = 1;
        selectIndex = index;
        var giftData = UserManager.Instance.PlayerSocialData.gift.list[selectIndex];
        var materialData = DataManager.Instance.GetMaterialData(giftData.type);
        //check friend level
        var player = SocialManager.Instance.GetPlayerBasicData(playerId);
        // A gift whose material level is above the target's revenue_level is refused.
        if (materialData.level > player.revenue_level)
        {
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetErrorMessage(91032));
            UIManager.Instance.PopUpMessage();
            return;
        }
        //setup select data
        selectAmountObj.SetActive(true);
        // price[0] is the resource type and price[1] the unit price; for example owning 250 at a
        // price of 100 gives floor(2.5) = 2 units at most.
        long ownResource = UserManager.Instance.GetOwnResourceByType(giftData.price[0]);
        selectMaxNum = Mathf.FloorToInt((float)ownResource / (float)giftData.price[1]);
        selectTitleText.text = LanguageManager.GetText("social_gift_select_count");
        selectGiftImage.sprite = AssetManager.Instance.GetImage(giftData.type);
        amountText.text = LanguageManager.GetText("amount");
        minText.text = LanguageManager.GetText("minimun");
        maxText.text = LanguageManager.GetText("maximum");
        totalText.text = LanguageManager.GetText("total_number");
        resourceImage.sprite = AssetManager.Instance.GetImage(giftData.price[0]); ;
        selectConfirmText.text = LanguageManager.GetText("popupui_buttoninfo_yes");
        selectCancelText.text = LanguageManager.GetText("popupui_buttoninfo_cancel");
        UpdateAmount();
    }

    /// <summary>
    /// The maximum is applied before the minimum, so when selectMaxNum is 0 the count ends at 1.
    /// For example, 5 with a maximum of 3 becomes 3, and with num 10 and price 100 the panel then
    /// shows 30 items costing 300.
    /// </summary>
    void UpdateAmount()
    {
        if (selectNum > selectMaxNum)
            selectNum = selectMaxNum;
        if (selectNum < 1)
            selectNum = 1;

        var giftData = UserManager.Instance.PlayerSocialData.gift.list[selectIndex];
        goodNumText.text = LanguageManager.GetText("amount_string_format", new string[] { (selectNum * giftData.num).ToString() });
        numberText.text = (selectNum * giftData.num).ToString();
        priceText.text = (giftData.price[1] * selectNum).ToString();
    }

    /// <summary>
    /// v may be negative; UpdateAmount clamps the result.
    /// </summary>
    public void AddAmount(int v)
    {
        selectNum += v;
        UpdateAmount();
    }
    public void MaxAmount()
    {
        selectNum = selectMaxNum;
        UpdateAmount();
    }
    public void MinAmount()
    {
        selectNum = 1;
        UpdateAmount();
    }

    /// <summary>
    /// The final check opens over the selector, which stays active beneath it.
    /// </summary>
    public void ConfrimSend()
    {
        finalCheckObj.SetActive(true);
        InitConfirmFinal();
    }

    public void Cancel()
    {
        selectAmountObj.SetActive(false);
    }
    public void InitConfirmFinal()
    {
        var giftData = UserManager.Instance.PlayerSocialData.gift.list[selectIndex];
        finalTitleText.text = LanguageManager.GetText("social_gift_send_check", new string[] { playerNameDetail });
        selectGiftImage.sprite = AssetManager.Instance.GetImage(giftData.type);
        finalGiftImage.sprite = AssetManager.Instance.GetImage(giftData.type);
        finalAmountText.text = LanguageManager.GetText("amount_string_format", new string[] { (selectNum * giftData.num).ToString() });
        finalTotalText.text = LanguageManager.GetText("total_number");
        finalResourceImage.sprite = AssetManager.Instance.GetImage(giftData.price[0]);
        finalPriceText.text = (giftData.price[1] * selectNum).ToString();
        fianlConfirmText.text = LanguageManager.GetText("popupui_buttoninfo_yes");
        fianlCancelText.text = LanguageManager.GetText("popupui_buttoninfo_cancel");
    }
    /// <summary>
    /// The cost sent is read back from finalPriceText, so InitConfirmFinal must have filled it for
    /// the current selection before this runs.
    /// </summary>
    public void FinalConfirm()
    {
        var giftData = UserManager.Instance.PlayerSocialData.gift.list[selectIndex];
        // The first element is the request path, followed by name and value pairs.
        GeneralGetRequest req = new GeneralGetRequest(new string[] {
            "game/social/buyGiftSend",
            "playerId", playerId,
            "index", selectIndex.ToString(),
            "num", selectNum.ToString(),
            "total_num", (selectNum * giftData.num).ToString(),
            "cost", finalPriceText.text
        });
        // InitData reloads the remaining send count and lists and closes both dialogs before the
        // success message appears.
        req.SetCompleteAction(() =>
        {
            InitData();
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("send_success"));
            UIManager.Instance.PopUpMessage();
        });
        DNetworkManager.Instance.PushRequest(req).StartSend();
    }
    public void FinalCancel()
    {
        finalCheckObj.SetActive(false);
    }
    public void ClickExperienceInfo()
    {
    }

    /// <summary>
    /// Free refreshes build up at one per hours since the last update, capped at limit; for example
    /// hours 4, limit 3 and 9.5 elapsed hours give floor(9.5/4) = 2, with the next one due at
    /// update + 12 h.
    /// </summary>
    IEnumerator UpdateRefreshTime()
    {
        // This starting value is replaced inside the loop before it is shown.
        float time = DStore.Date.TimeDiff(UserManager.Instance.PlayerSocialData.gift.updateDate, DNetworkManager.Now);
        int hours = ConfigManager.GetData("social_gift_times_hours").AsInt;
        int limit = ConfigManager.GetData("social_gift_times_limit").AsInt;
        while (true)
        {
            var timespan = DNetworkManager.Now - UserManager.Instance.PlayerSocialData.gift.updateDate;
            var times = Mathf.Min(limit, Mathf.FloorToInt((float)timespan.TotalHours / hours));
            var nextUpdate = UserManager.Instance.PlayerSocialData.gift.updateDate.AddHours((1 + times) * hours);
            time = DStore.Date.TimeDiff(nextUpdate);
            freeText.text = LanguageManager.GetText("free_refresh_times", new string[] { times.ToString(), limit.ToString() });
            // Once the cap is reached there is nothing to count down to, so "--:--" is shown.
            countdownText.text = LanguageManager.GetText("add_time_countdown", 
                new string[] {times < limit? DStore.Date.TimeToThreeDigital(Mathf.FloorToInt(time)):"--:--" });
            // The text is recomputed every 0.2 seconds from server time and the stored update
            // date, so it follows any change that Refresh makes.
            yield return new WaitForSeconds(0.2f);
        }
    }
}
