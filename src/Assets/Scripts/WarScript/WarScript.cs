/*
 * Runs the war screen. Each opponent in the player's little-game data becomes one page of a
 * horizontal snap scroller, and the page index selected in target picks which opponent the info,
 * bet and attack code reads. OnStart, triggered through uiAction, resets the return button, fills
 * the info, builds the pages and shows a tutorial the first time. The bet panel turns a slider
 * value into opponent.bet and a predicted reward. BetAttack sends the opponent id and bet to the
 * server and hands the result to WarResultPanel, which later calls back into PunishmentPanel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DataSchema;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class WarScript : MonoBehaviour
{
	public UIAction uiAction;
    public Animator generalUIAnimator;

    public GameObject touchMask;
    public Transform appearanceContent;
    public RectTransform infoPanel;
    public GameObject nextBtnObj;
    public GameObject prevBtnObj;

    [Header("Mine")]
    public Text myNameText;
    public Text myRankTitleText;
    public Text myRankText;
    public Text myScoreTitleText;
    public Text myScoreText;

    [Header("Enemy")]
    public Text enemyNameText;
    public Text enemyRankTitleText;
    public Text enemyRankText;
    public Text enemyScoreTitleText;
    public Text enemyScoreText;

    [Header("Other")]
    public Text winRateText;
    public Text attackButtonText;
    public Text warHintText;

    [Header("Bet")]
    public GameObject betPanel;
    public Text betWinRateText;
    public Text rewardTitleText;
    public Text rewardText;
    public Slider betSlider;
    public Text betTitleText;
    public Text betText;
    public Text betMinText;
    public Text betMaxText;
    public Text betButtonText;
    public Text betInfoText;

    /// <summary>
    /// Pages are added in the same order as the opponents list, so a page index is also an opponent
    /// index.
    /// </summary>
    public HorizontalScrollSnap snap;
    public Transform pivot;
    public ScrollRect appearance;

    /// <summary>
    /// Filled by SetupAppearance in opponent order; UpdatePicture indexes it by page.
    /// </summary>
    List<AppearancePicture> pictureList;

    /// <summary>
    /// Only ClickOnMask reads or clears this handle.
    /// </summary>
    Coroutine startAnimation;

    /// <summary>
    /// Index of the selected opponent; it starts at 0, so the first page is shown before any page
    /// change.
    /// </summary>
    int target;

    private void Awake()
    {
        pictureList = new List<AppearancePicture>();
        // PageChange must be registered before SetupAppearance hands pages to the scroller, so
        // later page changes refresh the info.
        snap.AddEvent(PageChange);

        uiAction.SetAction(() => { OnStart(); }, null);
    }

    public void OnStart()
    {
        generalUIAnimator.SetTrigger("OnTrigger");
        // While this screen is open, the return button asks to give up instead of leaving
        // directly.
        UIManager.Instance.SetReturnButtonAction(GiveUp, LanguageManager.GetText("quit"), false);

        betPanel.SetActive(false);

        UpdateInfo();
        SetupAppearance();
        OpenAction();

        // Runs last, so the tutorial panel opens on top of a screen that is already filled.
        CheckFirstOpen();
    }

    /// <summary>
    /// Asks for confirmation first. On yes it sends the quit request, and when that completes it
    /// restores the coin display, resets the return button, goes home and sets the roulette button
    /// back to START.
    /// </summary>
    public void GiveUp()
    {
        UIManager.Instance.PushCommonBox(LanguageManager.GetText("description_quit_war"), () =>
        {
            var request = new GeneralGetRequest("game/littlegame/war/0");
            DNetworkManager.Instance.PushRequest(request).StartSend();
            // The complete action is attached after sending; it relies on the request finishing
            // later than this line.
            request.SetCompleteAction(() =>
            {
                UIManager.Instance.RecoverResourceUpdate((int)Definition.ItemName.SOCIAL_COIN);
                UIManager.Instance.SetReturnButtonAction(null, LanguageManager.GetText("return"), true);
                UIManager.Instance.ReturnPanel(true);
                RouletteManager.UpdateButtonEvent(RouletteManager.ButtonState.START);
            });
        }, string.Empty);
    }

    private void Update()
    {
        // check scroll value real time
        float value = snap.CurrentRatio();

        // Worked example: a ratio of 2.5 gives page 2 and a fraction of 0.5, so effect = (0.5 -
        // 0.2) / 0.6 = 0.5. A fraction of 0.1 gives 0 and one of 0.9 gives 1.
        int currentPageIndex = Mathf.FloorToInt(value);
        float colourChangeDuration = 0.2f;
        float effect = value - currentPageIndex < colourChangeDuration
                         ? 0
                         : value - currentPageIndex > 1 - colourChangeDuration
                             ? 1
                             : (value - currentPageIndex - colourChangeDuration) / (1 - 2 * (colourChangeDuration));
        // Because the edge values 0 and 1 are skipped, the picture updates only while the fraction
        // past a page is strictly between 0.2 and 0.8, and only for non-negative ratios.
        if (effect != 0 && effect != 1)
        {
            if (value >= 0)
            {
                UpdatePicture();
            }
        }
    }

    /// <summary>
    /// 角色外觀效果：隨捲軸移動縮放
    /// </summary>
    void UpdatePicture()
    {
        // 取得滑動頁數值
        float value = snap.CurrentRatio();

        // The floor and ceiling of the ratio are the pages on each side of the scroll position;
        // when the ratio sits exactly on a page, both are the same page.
        int currentPageIndex = Mathf.FloorToInt(value);
        int nextPageIndex = Mathf.CeilToInt(value);

        // 防止boundary問題
        if (currentPageIndex < 0)
        {
            currentPageIndex = 0;
        }
        // Keeps both indices within pictureList so scrolling past the first or last page reads an
        // edge page.
        if (currentPageIndex >= pictureList.Count)
        {
            currentPageIndex = pictureList.Count - 1;
        }
        if (nextPageIndex < 0)
        {
            nextPageIndex = 0;
        }
        if (nextPageIndex >= pictureList.Count)
        {
            nextPageIndex = pictureList.Count - 1;
        }

        // 兩頁index
        int c_index = pictureList[currentPageIndex].Data.arrange_save[0].scale;
        int n_index = pictureList[nextPageIndex].Data.arrange_save[0].scale;

        // 兩頁滑動頁面放大倍率數值
        float currentScale = ArrangeUI.scaleList.Last() / ArrangeUI.scaleList[c_index];
        float nextScale = ArrangeUI.scaleList.Last() / ArrangeUI.scaleList[n_index];

        // 兩頁高度值
        float currentPosValue = ArrangeUI.picturePosYList[c_index];
        float nextPosValue = ArrangeUI.picturePosYList[n_index];

        // effect要做的事
        float colourChangeDuration = 0.2f;
        float effect = value - currentPageIndex < colourChangeDuration
                         ? 0
                         : value - currentPageIndex > 1 - colourChangeDuration
                             ? 1
                             : (value - currentPageIndex - colourChangeDuration) / (1 - 2 * (colourChangeDuration));

        // 位置更新
        // 倍率
        float currentToggleScale = 1;

        // 設置縮放
        float currentToggleXPos = snap.PageSize * (1 - currentToggleScale) / 2;

        // 根據大小設置pivot高度
        float currentToggleYPos = ArrangeUI.picturePosYList[c_index];

        Debug.Log(value + " / " + effect + " => scale : " + currentToggleScale + ", pos : " + currentToggleXPos + ", " + currentToggleYPos);
        Debug.Log("index : " + c_index + " ~ " + n_index);

        // 更新
        pivot.localScale = new Vector3(currentToggleScale, currentToggleScale, currentToggleScale);
        // The scale is fixed at 1, so the X offset PageSize * (1 - 1) / 2 is 0. Only the height
        // changes, taken from the current page's entry in picturePosYList.
        pivot.localPosition = new Vector3(currentToggleXPos, currentToggleYPos, 0);
    }

    /// <summary>
    /// Rebuilds every page from scratch. It clears old pictures and children, instantiates one
    /// appearance panel per opponent, registers their rect transforms with the scroller, then
    /// positions the pivot once.
    /// </summary>
    public void SetupAppearance()
    {
        var viewRectSize = appearance.GetComponent<RectTransform>().sizeDelta;

        pictureList.Clear();
        DStore.Utils.DestoryAllChildren(appearanceContent);

        var rectTransforms = new List<RectTransform>();

        var opponents = UserManager.Instance.LittleGameData.opponents;
        var appearancePrefab = AssetManager.Instance.GetPrefab("AppearancePicturePanel");
        Debug.Log("Viewport : " + viewRectSize);

        foreach (var opponent in opponents)
        {
            var go = Instantiate(appearancePrefab, appearanceContent);
            var data = SocialManager.Instance.GetEnemy(opponent._id).appearance;
            // Each page is sized to the scroll view, so one snap step moves exactly one opponent.
            go.GetComponent<RectTransform>().sizeDelta = viewRectSize;

            var scrollpicture = go.GetComponent<AppearancePicture>();
            rectTransforms.Add(go.GetComponent<RectTransform>());

            scrollpicture.InitData(data, AppearancePicture.PictureType.WAR);
            scrollpicture.SetupAppearance();
            // The appearance data comes from SocialManager's enemy record for the opponent id, not
            // from the opponent entry itself.
            pictureList.Add(scrollpicture);
        }

        snap.InitData(rectTransforms, true);

        UpdatePicture();
    }

    public void Next()
    {
        snap.NextScreen();
    }

    public void Prev()
    {
        snap.PreviousScreen();
    }

    /// <summary>
    /// Ignores repeats of the current page. An out-of-range page is stored in target but does not
    /// trigger a refresh.
    /// </summary>
    public void PageChange(int page)
    {
        if (target != page)
        {
            target = page;

            if (target < 0 || target >= UserManager.Instance.LittleGameData.opponents.Count)
            {
                return;
            }

            UpdateInfo();
        }
    }

    /// <summary>
    /// Fills both sides' names, ranks and scores and the win rate for the opponent at target, hides
    /// the bet panel, and shows the previous and next buttons only where a neighbouring opponent
    /// exists.
    /// </summary>
    public void UpdateInfo()
    {
        myRankText.text = UserManager.Instance.PlayerWarRankData.rank.ToString();
        betPanel.SetActive(false);
        InitPunishment();

        var revenueLevel = UserManager.Instance.PlayerBasicData.revenue_level;

        var opponents = UserManager.Instance.LittleGameData.opponents;
        var opponent = opponents[target];

        var enemy = SocialManager.Instance.GetEnemy(opponent._id);

        // winRate is a fraction, shown as a rounded percent, e.g. 0.347 gives 35.
        int winRate = Mathf.RoundToInt(opponent.winRate * 100);

        warHintText.text = LanguageManager.GetText("war_hint");

        myNameText.text = UserManager.Instance.PlayerBasicData.Name;
        myRankTitleText.text = LanguageManager.GetText("war_rank");
        myRankText.text = UserManager.Instance.PlayerWarRankData.rank.ToString();
        myScoreTitleText.text = LanguageManager.GetText("war_score");
        // Both scores come from the opponent entry, indexed by game side.
        myScoreText.text = opponent.score[(int)Definition.GameSide.SELF].ToString();

        enemyNameText.text = opponent.name;
        enemyRankTitleText.text = LanguageManager.GetText("war_rank");
        enemyRankText.text = enemy.warrank.rank.ToString();
        enemyScoreTitleText.text = LanguageManager.GetText("war_score");
        enemyScoreText.text = opponent.score[(int)Definition.GameSide.OPPONENT].ToString();

        winRateText.text = LanguageManager.GetText("war_bet_win_rate", winRate.ToString());

        betButtonText.text = LanguageManager.GetText("war_bet");
        betMaxText.text = GetBetMax().ToString();

        prevBtnObj.SetActive(target - 1 >= 0);
        nextBtnObj.SetActive(target + 1 < opponents.Count);

        // update rect
        StartCoroutine(UpdateInfoNext());
    }

    IEnumerator UpdateInfoNext()
    {
        // Waits one frame after the text changes, then forces the info panel's layout to rebuild
        // at once.
        yield return null;
        LayoutRebuilder.ForceRebuildLayoutImmediate(infoPanel);
    }

    public void Attack()
    {
        ShowBetPanel();
    }

    /// <summary>
    /// Bet ceiling: the reward table's bet_max for the player's revenue level, scaled when a
    /// TARGET_ALL status effect is active, rounded down and capped by the coins owned.
    /// </summary>
    private int GetBetMax()
    {
        var revenue_level = UserManager.Instance.PlayerBasicData.revenue_level;
        var reward = DataManager.Instance.GetWarRewardDataByLevel(revenue_level);
        var buffAll = BuffManager.Instance.GetStatusEffect(818300, 688000, DNetworkManager.Now);

        // With the buff, the multiplier is (100 + addition) / 100 * multiple. For example, bet_max
        // 1000, addition 20 and multiple 1 give 1200.
        var max = reward.bet_max * (buffAll.ContainsKey(StatusEffect.TARGET_ALL) ? ((100 + buffAll[StatusEffect.TARGET_ALL].addition) / 100f * buffAll[StatusEffect.TARGET_ALL].multiple) : 1);

        var ceilMax = Mathf.FloorToInt(max);
        // Continuing the example: with 800 social coins the ceiling becomes 800.
        return Mathf.Min(UserManager.Instance.PlayerBasicData.social_coin, ceilMax);
    }

    public void ShowRulePanel()
    {
        var go = UIManager.Instance.ShowPanelOnTop("WarRulePanel");
    }

    /// <summary>
    /// Opens the bet panel. The slider's range is set before its value is reset to 0, and Bet(0)
    /// then resets opponent.bet and refreshes the reward text.
    /// </summary>
    public void ShowBetPanel()
    {
        betPanel.SetActive(true);
        UpdateBetInfo();
        UpdateBet();
        betSlider.value = 0;
        Bet(0);
    }

    public void UpdateBetInfo()
    {
        var betValue = GetBetMax();

        rewardTitleText.text = LanguageManager.GetText("war_bet_reward");
        betTitleText.text = LanguageManager.GetText("war_bet_amount");
        betSlider.minValue = 0;
        // The slider's maximum follows GetBetMax, so it tracks both the buff and the current coin
        // balance.
        betSlider.maxValue = betValue;
        betMaxText.text = betValue.ToString();
        betButtonText.text = LanguageManager.GetText("war_bet");

        betInfoText.text = LanguageManager.GetText("war_bet_info");
    }

    /// <summary>
    /// Predicted reward: the buffed base bet plus ceil(expected * bet * min(war_win_odds_limit,
    /// oddsMultiply)), where oddsMultiply is the win-rate buff applied to 1 / winRate.
    /// </summary>
    public void UpdateBet()
    {
        var revenueLevel = UserManager.Instance.PlayerBasicData.revenue_level;

        var reward = DataManager.Instance.GetWarRewardDataByLevel(revenueLevel);

        var opponents = UserManager.Instance.LittleGameData.opponents;
        var opponent = opponents[target];

        int winRate = Mathf.RoundToInt(opponent.winRate * 100);

        var buffAll = BuffManager.Instance.GetStatusEffect(818200, 687000, DNetworkManager.Now);
        var baseBet = reward.baseBet * (buffAll.ContainsKey(StatusEffect.TARGET_ALL) ? ((100 + buffAll[StatusEffect.TARGET_ALL].addition) / 100f * buffAll[StatusEffect.TARGET_ALL].multiple) : 1);

        var buffWinrate = BuffManager.Instance.GetStatusEffect(0, 681700, DNetworkManager.Now);
        var oddsMultiply = buffWinrate.Calculate(1f / opponent.winRate);

        var winOdds = ConfigManager.GetData("war_win_odds_limit").AsFloat;
        // Example: baseBet 50, expected 1.5, bet 100, limit 3 and oddsMultiply 4 give 50 +
        // ceil(1.5 * 100 * 3) = 500.
        var result = baseBet + Mathf.CeilToInt(reward.expected * opponent.bet * Mathf.Min(winOdds, oddsMultiply));

        // set UI
        betWinRateText.text = LanguageManager.GetText("war_bet_win_rate", winRate.ToString());
        betText.text = opponent.bet.ToString();
        rewardText.text = result.ToString();
    }

    public void BetValueChange()
    {
        // The slider is rounded to a whole bet before validation.
        Bet(Mathf.RoundToInt(betSlider.value));
    }

    /// <summary>
    /// Sends the attack with the selected opponent's id and current bet. On success it opens the
    /// result panel; on failure it may refresh the opponents and always restores the coin display.
    /// </summary>
    public void BetAttack()
    {
        Debug.Log("Attack");
        var opponents = UserManager.Instance.LittleGameData.opponents;
        var opponent = opponents[target];

        // Read before sending, so the result panel can compare it with the rank read after
        // completion.
        var oldRank = UserManager.Instance.PlayerWarRankData.rank;

        // The coin display stays frozen while the result plays; on success
        // WarResultPanel.ResultConfirm restores it.
        UIManager.Instance.FreezeResourceUpdate((int)Definition.ItemName.SOCIAL_COIN);

        var request = new GeneralGetRequest(string.Format("game/littlegame/war/{0}/{1}", opponent._id, opponent.bet));
        request.SetCompleteAction(() =>
        {
            var resultPanel = UIManager.Instance.ShowPanelOnTop("WarResultPanel");
            var newRank = UserManager.Instance.PlayerWarRankData.rank;

            // warScript must be set before init so the panel's win path can call PunishmentPanel
            // on this screen.
            resultPanel.GetComponent<WarResultPanel>().warScript = this;
            resultPanel.GetComponent<WarResultPanel>().InitWarResultPanel(UserManager.Instance.LittleGameData.warWin, oldRank, newRank);
            RouletteManager.UpdateButtonEvent(RouletteManager.ButtonState.START);
        });
        request.SetErrorAction((errorCode) =>
        {
            switch (errorCode)
            {
                // For this code the info is redrawn from the data already held.
                case 90653:
                    UpdateInfo();
                    break;

                // For these two codes the war data is requested again with initWar, and the info
                // is redrawn only after that request completes.
                case 90655:
                case 90654:
                    var request2 = new GeneralGetRequest("game/littlegame/initWar");
                    request2.SetCompleteAction(() =>
                    {
                        UpdateInfo();
                    });
                    DNetworkManager.Instance.PushRequest(request2).StartSend();

                    break;
            }
            UIManager.Instance.RecoverResourceUpdate((int)Definition.ItemName.SOCIAL_COIN);
        });
        DNetworkManager.Instance.PushRequest(request).StartSend();
    }

    /// <summary>
    /// Validates a bet and stores it in opponent.bet. A bet above GetBetMax shows an error and
    /// returns without a refresh. Too few coins shows a message and keeps the previous bet, but the
    /// reward text is still refreshed.
    /// </summary>
    public void Bet(int number)
    {
        var opponents = UserManager.Instance.LittleGameData.opponents;
        var opponent = opponents[target];
        var revenueLevel = UserManager.Instance.PlayerBasicData.revenue_level;

        if (number > GetBetMax())
        {
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetErrorMessage(90651));
            UIManager.Instance.PopUpMessage();
            return;
        }

        var check = UserManager.Instance.CheckResourceEnoughWithError((int)Definition.ItemName.SOCIAL_COIN, number, false);
        if (!check)
        {
            UIManager.Instance.PopUpMessage(LanguageManager.GetErrorMessage(90110, LanguageManager.GetName((int)Definition.ItemName.SOCIAL_COIN)));
        }
        else
        {
            opponent.bet = number;
        }

        UpdateBet();
    }

    private void InitPunishment()
    {
    }

    /// <summary>
    /// 點'接下來'後要出現的懲罰面板
    /// </summary>
    public void PunishmentPanel()
    {
        var opponents = UserManager.Instance.LittleGameData.opponents;

        // Uses target, so the punishment is for the opponent selected when the attack was sent, as
        // long as the page has not changed since.
        var opponent = opponents[target];

        var punishmentPanel = UIManager.Instance.ShowPanelOnTop("PunishmentPanel");
        punishmentPanel.GetComponent<PunishmentPanel>().InitPunishmentPanel(opponent);
    }

    public void OpenAction()
    {
        touchMask.SetActive(false);
    }

    /// <summary>
    /// 點擊屏幕立即完成
    /// </summary>
    public void ClickOnMask()
    {
        // Stops an opening animation if one is running, then jumps straight to the first page and
        // removes the mask.
        if (startAnimation != null)
        {
            StopCoroutine(startAnimation);
            startAnimation = null;
        }

        snap.FirstScreen();
        touchMask.SetActive(false);
    }

    /// <summary>
    /// Blocks input with the mask, steps through each later opponent page once per second, returns
    /// to the first page and unblocks. With 3 opponents that is two NextScreen calls.
    /// </summary>
    IEnumerator Opening()
    {
        touchMask.SetActive(true);

        var opponents = UserManager.Instance.LittleGameData.opponents;
        yield return new WaitForSeconds(1f);
        for (int i = 1; i < opponents.Count; i++)
        {
            snap.NextScreen(5f);

            yield return new WaitForSeconds(1f);
        }
        snap.FirstScreen(5f);

        yield return new WaitForSeconds(1f);

        touchMask.SetActive(false);
    }

    void CheckFirstOpen()
    {
        // The saved FirstInWar key makes the tutorial voice appear only on the first visit.
        bool hasKey = SaveManager.HasKey(true, "FirstInWar");
        if (hasKey == false)
        {
            GameObject go = UIManager.Instance.ShowPanelOnTop("TutorialGodVoice");
            go.GetComponent<TutorialGodVoiceScript>().SetTutorialGodVoice(LanguageManager.GetText("tutorial_first_in_war"));
            SaveManager.Save(true, "FirstInWar", true);
        }
    }

    public void CloseBetPanel()
    {
        betPanel.SetActive(false);
    }
}
