/*
 * Fills a read-only store detail panel for one player, writing localized strings into its Text
 * fields and its experience slider. SetDetailInfo builds everything in a single pass from
 * SocialManager, RevenueManager, UserManager, BuffManager, DataManager and ConfigManager. The
 * panel has to exist before it is filled, so StoreMainUI shows it first and then calls
 * SetDetailInfo. The remaining public methods either queue and show info popups, or destroy this
 * panel by its name.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DStore;

// 記錄財務與好感度的簡易表格
public class StoreDetailInfoPanel : MonoBehaviour
{
    // 顯示資料: 名稱, 等級, 經驗值, 每小時的財務, 由商品獲得的營業額, 流量, 好感度上限
    public Text playerNameText;
    public Text levelText;
    public Text experienceText;
    public Slider experienceBar;
    public Text experienceNext;
    public Text revenueText;
    public Text revenueByBuffText;
    public Text goodsWorthText;
    public Text customerWealthText;
    public Text flowText;
    // 能力值總和
    public Text totalSpdText;
    public Text totalSpdValueText;
    public Text totalIntText;
    public Text totalIntValueText;
    public Text totalFriText;
    public Text totalFriValueText;
    // 每日自動入店機率
    public Text customerGetinRateText;
    // 每日獎勵上限
    public Text customerGetinRewardLimitText;
    // 每日運勢
    public Text dailyFortuneText;

    /// <summary>
    /// Awake gives this action a callback that fires the "OnTrigger" trigger on generalUIAnimator;
    /// the second argument is passed as null.
    /// </summary>
    public UIAction uiAction;
    public Animator generalUIAnimator;

    private void Awake()
    {
        uiAction.SetAction(() => {
            generalUIAnimator.SetTrigger("OnTrigger");
        }, null);
    }

    // 設置前台顯示資訊
    // playerId => 顯示玩家的ID
    public void SetDetailInfo(string playerId)
    {

        #region 名稱/等級/經驗值
        // 在本機上搜尋用戶資料
        GameData.PlayerBasicData basicData = SocialManager.Instance.GetPlayerBasicData(playerId);
        
        // 名稱
        playerNameText.text = basicData.NameDetail;
        // 等級
        levelText.text = LanguageManager.GetText("revenueui_info_revenuelv_withvalue", basicData.revenue_level.ToString());
        // 經驗值
        int curExp = basicData.experience;
        // The bar runs from zero to the next level's total requirement. For example, with 450 exp
        // and 600 needed, the bar is at 75% and the text shows 150 still required.
        int nextExp = DataManager.Instance.GetRevenueLevelDataByLevel(basicData.revenue_level + 1).experience;
        experienceText.text = LanguageManager.GetText("revenueui_info_exp", curExp.ToString(), nextExp.ToString());
        // 經驗值條，current/next
        experienceBar.maxValue = nextExp;
        // maxValue is set before value because Slider clamps value to the current range; in the
        // other order, a small old max would cut off curExp.
        experienceBar.value = curExp;
        // 升級所需經驗值
        experienceNext.text = LanguageManager.GetText("revenueui_info_exp_require", (nextExp - curExp).ToString());
        #endregion

        #region 財務/總營業額
        // 財務
        Revenue.RevenueCalculateData revenueData = RevenueManager.Instance.RevenueCalculate();
        // 無營業額加成
        int totalRevenueNoBuff = Mathf.RoundToInt(revenueData.revenue_no_buff);
        // 有營業額加成
        int totalRevenueByBuff = Mathf.RoundToInt(revenueData.revenue);
        revenueText.text = LanguageManager.GetText("revenueui_info_revenueperhour_withvalue", totalRevenueByBuff.ToString());
        // The buff share is the difference of the two rounded values. For example, revenue 123.6
        // and no-buff 100.4 round to 124 and 100, so the text shows 24.
        revenueByBuffText.text = LanguageManager.GetText("revenueui_info_revenueperhour_bybuff", (totalRevenueByBuff - totalRevenueNoBuff).ToString());
        // 商品營業額
        goodsWorthText.text = LanguageManager.GetText("revenueui_info_goods_worth", UserManager.Instance.GetShelfRevenueLimit().ToString());
        // 客人的財力
        int customerWealthValue = DataManager.Instance.GetCustomerRichDataByLevel(basicData.revenue_level);
        // Customer wealth is looked up by the shown player's current revenue level, not by the
        // next level.
        customerWealthText.text = LanguageManager.GetText("revenueui_info_customer_wealth", customerWealthValue.ToString());

        // 流量
        int peopleNoBuff = Mathf.RoundToInt(revenueData.people);
        int peopleByBuff = Mathf.RoundToInt(revenueData.people);
        flowText.text = LanguageManager.GetText("revenueui_info_peopleperhour", peopleNoBuff.ToString());
        if (peopleByBuff > peopleNoBuff)
            flowText.text = LanguageManager.GetText("revenueui_info_peopleperhour", peopleByBuff.ToString());
        else
            flowText.text = LanguageManager.GetText("revenueui_info_peopleperhour", peopleNoBuff.ToString());
        #endregion

        #region 能力
        // 能力 計算方式 = 基本數值 + buff 數值
        totalSpdText.text = LanguageManager.GetText("revunueui_info_total_spd");
        // These three fields take only fixed labels; the numbers go into the matching *ValueText
        // fields below.
        totalIntText.text = LanguageManager.GetText("revunueui_info_total_int");
        totalFriText.text = LanguageManager.GetText("revunueui_info_total_fri");
        
        // 速
        int totalSpeedBuff = UserManager.Instance.GetTotalSpeed(DNetworkManager.Now, true);
        int totalSpeedNoBuff = UserManager.Instance.GetTotalSpeed(DNetworkManager.Now, false);
        // This shows the base total, with the bonus suffix added only when the buffed total is
        // larger. For example, base 30 and buffed 36 give "30" followed by unit_bonus with 6; a
        // buffed total at or below base shows just the base.
        totalSpdValueText.text = totalSpeedNoBuff + (totalSpeedBuff > totalSpeedNoBuff ? LanguageManager.GetText("unit_bonus", (totalSpeedBuff - totalSpeedNoBuff).ToString()) : string.Empty);

        // 魅
        int totalFriendlyBuff = UserManager.Instance.GetTotalFriendly(DNetworkManager.Now, true);
        int totalFriendlyNoBuff = UserManager.Instance.GetTotalFriendly(DNetworkManager.Now, false);
        totalFriValueText.text = totalFriendlyNoBuff + (totalFriendlyBuff > totalFriendlyNoBuff ? LanguageManager.GetText("unit_bonus", (totalFriendlyBuff - totalFriendlyNoBuff).ToString()) : string.Empty);

        // 知
        int totalIntellifentBuff = UserManager.Instance.GetTotalIntelligence(DNetworkManager.Now, true);
        int totalIntellifentNoBuff = UserManager.Instance.GetTotalIntelligence(DNetworkManager.Now, false);
        totalIntValueText.text = totalIntellifentNoBuff + (totalIntellifentBuff > totalIntellifentNoBuff ? LanguageManager.GetText("unit_bonus", (totalIntellifentBuff - totalIntellifentNoBuff).ToString()) : string.Empty);

        #endregion

        #region 幸運
        // 每日運勢
        dailyFortuneText.text = LanguageManager.GetText("daily_fortune");

        #endregion

        #region 入店率相關
        // 每日入店加成機率
        // 店等／認識客人的需求點數
        int getinFriendly = UserManager.Instance.GetTotalFriendly(DNetworkManager.Now, true);
        int getinRevenueLevelIndex = UserManager.Instance.PlayerBasicData.revenue_level;
        // The entry-rate inputs come from UserManager's own player data, not from the basicData
        // looked up for playerId.
        int getinNeedFri = DataManager.Instance.GetRevenueLevelDataByLevel(getinRevenueLevelIndex).need_fri;
        // 能力值➗認識客人的需求點數＝A
        // A * 100
        int getinGetinRate = Mathf.RoundToInt(((float)getinFriendly / getinNeedFri) * 100);
        // 入店率=A*100/5
        int getinEveryGetinRate = getinGetinRate / 5;
        // 最後計算下限
        int getinFinalRate = ConfigManager.GetData("try_getin_lower_limit").AsInt + getinEveryGetinRate;
        // The result is capped at try_getin_upper_limit; nothing caps it from below except the
        // added lower limit.
        if (getinFinalRate > ConfigManager.GetData("try_getin_upper_limit").AsInt)
            getinFinalRate = ConfigManager.GetData("try_getin_upper_limit").AsInt;
        customerGetinRateText.text = LanguageManager.GetText("revunueui_info_getin_rate", getinFinalRate.ToString());
        #endregion

        #region 入店計數/獎勵
        // 每日入店上限
        int getinCounterUpperLimit = ConfigManager.GetData("customer_bonus_day_limit").AsInt;
        // A status effect from BuffManager rescales the configured daily limit, and FloorToInt
        // drops any fraction. For example, if it turns 10 into 12.5, the limit becomes 12.
        var getinCounterEffect = BuffManager.Instance.GetStatusEffect(0, 681400, DNetworkManager.Now);
        getinCounterUpperLimit = Mathf.FloorToInt(getinCounterEffect.Calculate(getinCounterUpperLimit));
        // 每日入店剩餘，等於入店上限 - 讀取保留次數
        int getinCounterCurCount = basicData.CustomerBonusLeft;
        // If CustomerUpdate does not fall in today's period, measured from default_update_hour,
        // the stored remaining count is stale. It is then treated as a full allowance, so the used
        // count shows 0.
        if (!Date.IsToday(basicData.CustomerUpdate, ConfigManager.GetData("default_update_hour").AsInt))
        {
            getinCounterCurCount = getinCounterUpperLimit;
        }
        // The text shows used over limit, where used = limit − remaining; for example, limit 10
        // with 7 left reads 3 and 10.
        customerGetinRewardLimitText.text = LanguageManager.GetText("revunueui_info_getin_reward_limit", (getinCounterUpperLimit - getinCounterCurCount).ToString(), getinCounterUpperLimit.ToString());
        #endregion
    }

    public void ClosePanel()
    {
        // The name matches the one StoreMainUI passes to ShowPanelOnTop when opening this panel.
        UIManager.Instance.DestroyPanel("StoreDetailInfoPanel");
    }

    // 顯示能力值介紹資訊
    public void ShowAbilityHint()
    {
        UIManager.Instance.PreparePopUpTitleItem(LanguageManager.GetText("ability_hint_title"));
        // Popup items are queued first; PopUpCheckMessage then displays everything prepared, so it
        // must come last.
        UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("ability_hint_info"), TextAnchor.UpperLeft);
        UIManager.Instance.PopUpCheckMessage();
    }

    // 顯示每日運勢介紹資訊
    public void ShowDailyFortune()
    {
        // This panel is destroyed before DailyFortunePanel opens, so the fortune panel does not
        // stack over it.
        UIManager.Instance.DestroyPanel("StoreDetailInfoPanel");
        UIManager.Instance.ShowPanelOnTop("DailyFortunePanel", string.Empty);
    }

    // 顯示財務資訊
    public void ShowRevenueInfo()
    {
        UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("revenue_info"), TextAnchor.UpperLeft);
        UIManager.Instance.PopUpCheckMessage();
    }

    // 顯示拜訪資訊
    public void ShowGetinInfo()
    {
        UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("getin_info"), TextAnchor.UpperLeft);
        UIManager.Instance.PopUpCheckMessage();
    }
}
