/*
 * Shows the player's war-rank standing: a header with their section, rank, stage and score; a
 * scroll list of the section's ranking rows followed by the reward tiers; and daily and weekly
 * claim areas for settled rewards. InitData is the entry point: it reads section and stage from
 * the player data, fills the header and claim areas, then sends the rank-list request, and the
 * list is built only in that request's completion callback. While the list is built, each row's
 * height is added to sizeY, so rewardPosY records where the reward section starts and
 * ClickRankReward can scroll there. Update refreshes the countdown every frame and moves the
 * scroll content toward its target while _lerp is set.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using System;
using SimpleJSON;
using GameDataEditor;

public class WarRankPanel : MonoBehaviour
{
    // 상단 UI
    [Header("Top")]
    public Image pictureImage;
    public Text mySectionText;
    public Text myNameText;
    public Text myRankText;
    public Text myStageText;
    public Text myScoreText;

    // 스크롤
    [Header("Scroll")]
    public Transform content;
    /// <summary>
    /// Optional; when set, starting a drag clears _lerp so the user's drag wins over any running
    /// auto-scroll.
    /// </summary>
    public ScrollEvent scrollEvent;

    // 하단 보상 지급
    [Header("Bottom")]
    public Text countdownText;
    public Text rewardBtnText;

    [Header("Daily")]
    public Button dailyButton;
    public Text dailyNoSettleText;
    public GameObject dailyGetPanel;
    public Text dailyRankText;
    public Text dailyGetText;
    public Image dailyRewardImage;
    public Text dailyRewardText;

    [Header("Weekly")]
    public Button weeklyButton;
    public Text weeklyNoSettleText;
    public GameObject weeklyGetPanel;
    public Text weeklyRankText;
    public Text weeklyGetText;
    public Image weeklyRewardImage;
    public Text weeklyRewardText;

    // 새 시즌
    DateTime nextSeason;

    /// <summary>
    /// Copied from the player war-rank data in InitData and InitPlayerInfo; used as the section for
    /// the list request and for every reward lookup.
    /// </summary>
    int nowSection;
    int nowStage;

    /// <summary>
    /// rewardPosY is the summed height of all rows above the reward title, and it becomes the y
    /// target of content.localPosition. It matches the scroll offset only as far as rows are
    /// stacked end to end at their sizeDelta heights.
    /// </summary>
    float rewardPosY;
    float sizeY;

    void Awake()
    {
        // MinValue makes the first NextSeason call compute a date, since any server time is later.
        nextSeason = DateTime.MinValue;

        _lerp = false;
        if (scrollEvent != null)
        {
            scrollEvent.onBeginDrag = () => { _lerp = false; };
        }
    }

    /// <summary>
    /// Header and claim areas are filled right away from local data. The list is cleared and
    /// rebuilt later, when the network request finishes.
    /// </summary>
    public void InitData()
    {
        nowSection = UserManager.Instance.PlayerWarRankData.section;
        nowStage = UserManager.Instance.PlayerWarRankData.stage;

        InitPlayerInfo();
        InitGetReward();
        CheckRankListData();
    }

    void InitPlayerInfo()
    {
        // section - stage
        GameData.PlayerWarRankData warRankData = UserManager.Instance.PlayerWarRankData;

        nowSection = warRankData.section;
        nowStage = warRankData.stage;

        AssetManager.Instance.GetProfilePicture(UserManager.Instance.playerId, pictureImage);

        mySectionText.text = LanguageManager.GetText("warrank_section", warRankData.section.ToString());
        myNameText.text = UserManager.Instance.PlayerBasicData.NameDetail;
        myRankText.text = LanguageManager.GetText("warrank_rank", warRankData.rank.ToString());
        string stageHeadString = LanguageManager.GetText("warrank_stage_head", warRankData.stage.ToString());
        myStageText.text = LanguageManager.GetText(stageHeadString);

        myScoreText.text = LanguageManager.GetText("warrank_score", UserManager.Instance.GetWarRankScore().ToString());
    }

    public void CheckRankListData()
    {
        // The completion action builds the list from what SocialManager returns for nowSection
        // once the request is done.
        GeneralGetRequest target = new GeneralGetRequest("game/player/getWarRankList", "section", nowSection.ToString());
        target.SetCompleteAction(() => { InitRankList(); });
        DNetworkManager.Instance.PushRequest(target).StartSend();
    }

    /// <summary>
    /// Rows are built in a fixed order: section title, ranking rows, reward title, reward tiers.
    /// rewardPosY is taken between the ranking rows and the reward title, so changing this order
    /// moves the scroll target.
    /// </summary>
    void InitRankList()
    {
        // The update hour and weekday are captured here only for the reward-info popup text;
        // NextSeason reads the same keys itself.
        int hour = ConfigManager.GetData("war_update_hour").AsInt;
        Debug.Log("Day : " + (string)ConfigManager.GetData("war_update_weekday"));
        int day = ConfigManager.GetData("war_update_weekday").AsInt;
        // Clearing old children and resetting sizeY lets a repeated call rebuild the list without
        // duplicate rows or an inflated scroll offset.
        RallaLin.Utils.DestoryAllChildren(content);

        // 초기화
        sizeY = 0;

        // 리스트 타이틀
        CreateTitle(LanguageManager.GetText("warrank_title", nowSection.ToString()), () =>
        {
            UIManager.Instance.PrepareScrollTextItem(LanguageManager.GetText("warrank_update_info"));
            UIManager.Instance.PopUpCheckMessage();
        });

        // 현재 섹션 랭크 순위
        CheckRankBasicData(nowSection);

        // 순위 처리
        rewardPosY = sizeY;

        // 보상 타이틀
        CreateTitle(LanguageManager.GetText("warrank_reward_title", nowSection.ToString()), () =>
        {
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("warrank_reward_info",
                RallaLin.Date.TimeToDayHour(hour), RallaLin.Date.GetDayOfWeek(day), RallaLin.Date.TimeToDayHour(hour)));
            UIManager.Instance.PopUpCheckMessage();
        });

        // 보상 순위 리스트
        CreateRewardList(nowSection, nowStage);
    }

    /// <summary>
    /// Each title row gets its own info button action, and its height is added to sizeY like every
    /// other row.
    /// </summary>
    void CreateTitle(string title, UnityEngine.Events.UnityAction action)
    {
        GameObject itemPrefab = AssetManager.Instance.GetPrefab("WarRankTitleItem");
        GameObject item = Instantiate(itemPrefab, content);
        item.transform.Find("Text").GetComponent<Text>().text = title;
        item.transform.Find("Text/Button").GetComponent<Button>().onClick.AddListener(action);
        RectTransform rectTransform = item.GetComponent<RectTransform>();
        sizeY += rectTransform.sizeDelta.y;
    }

    /// <summary>
    /// Builds the ranking rows for the section through CreateRankList.
    /// </summary>
    void CheckRankBasicData(int section)
    {
        List<GameData.WarRankListData> warRanklist = SocialManager.Instance.GetWarRankList(section);

        CreateRankList(section);
    }

    // 순위 리스트 만들자
    void CreateRankList(int section)
    {
        GameObject itemPrefab = AssetManager.Instance.GetPrefab("WarRankItem");
        // 순위 목록
        List<GameData.WarRankListData> warRankList = SocialManager.Instance.GetWarRankList(section);
        // One row per entry; an empty list adds no height, so the reward title then sits right
        // under the section title.
        foreach (GameData.WarRankListData data in warRankList)
        {
            GameObject item = Instantiate(itemPrefab, content);
            Image profilePictureImage = item.transform.Find("ProfilePictureBackroundImage/PorfilePictureImage").GetComponent<Image>();
            item.transform.Find("Image/RankText").GetComponent<Text>().text = data.rank.ToString();
            item.transform.Find("NameText").GetComponent<Text>().text = data.name;
            item.transform.Find("ScoreText").GetComponent<Text>().text = LanguageManager.GetText("warrank_score", data.score.ToString());
            // The address field is hidden on every ranking row.
            item.transform.Find("AddressText").gameObject.SetActive(false);
            AssetManager.Instance.GetProfilePicture(data._id, profilePictureImage);

            RectTransform rectTransform = item.GetComponent<RectTransform>();
            sizeY += rectTransform.sizeDelta.y;
        }
    }

    /// <summary>
    /// The reward tiers come from DataManager, chosen by the section's total rank count from
    /// SocialManager.
    /// </summary>
    void CreateRewardList(int section, int stage)
    {
        GameObject itemPrefab = AssetManager.Instance.GetPrefab("WarRankRewardItem");

        int rankTotal = SocialManager.Instance.GetWarRankTotal(section);
        List<FileData.WarSectionRankFile> sectionRankFile = DataManager.Instance.GetWarSectionData(rankTotal);
        foreach (FileData.WarSectionRankFile rankFile in sectionRankFile)
        {
            GameObject item = Instantiate(itemPrefab, content);
            string sectionString = string.Empty;
            // A tier with equal bounds, such as min = max = 1, uses the single-rank text.
            // Otherwise the last tier uses the "after" text with max, and any other tier gets the
            // range text. Because of this order, a last tier with equal bounds still shows the
            // single-rank text.
            if (rankFile.min == rankFile.max)
            {
                sectionString = LanguageManager.GetText("warrank_rank_one", rankFile.min.ToString());
            }
            else if (sectionRankFile.IndexOf(rankFile) == (sectionRankFile.Count - 1))
            {
                sectionString = LanguageManager.GetText("warrank_rank_after", rankFile.max.ToString());
            }
            else
            {
                sectionString = LanguageManager.GetText("warrank_rank_range", rankFile.max.ToString(), rankFile.min.ToString());
            }

            // 일일 보상
            List<int> dailyRankReward = DataManager.Instance.GetWarRankDailyReward(section, stage, rankFile.id);

            item.transform.Find("RankSectionText").GetComponent<Text>().text = sectionString;

            item.transform.Find("DailyRewardTitleText").GetComponent<Text>().text = LanguageManager.GetText("warrank_daily_reward_title");
            // Element 0 of a reward list is passed to GetImage and element 1 is the shown amount;
            // a list with fewer than two entries throws here.
            item.transform.Find("DailyRewardImage").GetComponent<Image>().sprite = AssetManager.Instance.GetImage(dailyRankReward[0]);
            item.transform.Find("DailyRewardText").GetComponent<Text>().text = dailyRankReward[1].ToString();

            // 주간 보상
            List<int> weeklyRankReward = DataManager.Instance.GetWarRankWeeklyReward(section, stage, rankFile.id);

            item.transform.Find("WeeklyRewardTitleText").GetComponent<Text>().text = LanguageManager.GetText("warrank_weekly_reward_title");
            // The weekly reward uses the same two-element layout as the daily one.
            item.transform.Find("WeeklyRewardImage").GetComponent<Image>().sprite = AssetManager.Instance.GetImage(weeklyRankReward[0]);
            item.transform.Find("WeeklyRewardText").GetComponent<Text>().text = weeklyRankReward[1].ToString();

            RectTransform rectTransform = item.GetComponent<RectTransform>();
            sizeY += rectTransform.sizeDelta.y;
        }
    }

    /// <summary>
    /// Called from InitData and again after each claim request completes, so it sets every visible
    /// and interactable state itself instead of relying on earlier calls.
    /// </summary>
    void InitGetReward()
    {
        // 바로가기
        rewardBtnText.text = LanguageManager.GetText("warrank_reward_shortcut");
        dailyRankText.text = LanguageManager.GetText("warrank_daily_reward_title");
        weeklyRankText.text = LanguageManager.GetText("warrank_weekly_reward_title");

        GameData.PlayerWarRankData warRankData = UserManager.Instance.PlayerWarRankData;
        // The status effect fetched next, read at server time, scales both settled reward amounts
        // through Calculate.
        GameData.WarRankSettleData dailyRankData = warRankData.daily;

        // 랭킹 보상 버프 불러오기
        BuffManager.StatusEffectDict seRewardDict = BuffManager.Instance.GetStatusEffect(0, 687200, DNetworkManager.Now);

        // 매치키가 없으면 정산 안된 것
        if(string.IsNullOrEmpty(dailyRankData.match_key))
        {
            // A null or empty match_key means nothing is settled: the reward panel is hidden, the
            // message shown and claiming disabled.
            dailyGetPanel.SetActive(false);
            dailyNoSettleText.gameObject.SetActive(true);

            dailyNoSettleText.text = LanguageManager.GetText("warrank_not_settle");

            dailyButton.interactable = false;
        }
        // 정산 된 것이 있음
        else
        {
            dailyGetPanel.SetActive(true);
            dailyNoSettleText.gameObject.SetActive(false);

            // The button can be used only when a settlement exists and its get flag is false;
            // claimed rewards also grey the image.
            dailyButton.interactable = !dailyRankData.get;

            // 정산 보상 연출
            dailyRewardImage.color = (dailyRankData.get) ? Color.gray : Color.white;

            // The reward is looked up with the section and stage parsed from the settlement's
            // match_key and the settled rank, not with the player's current section and stage.
            GameData.WarRankKeyData dailyWarRankKeyData = RallaLin.Utils.GetWarRankDataByKey(dailyRankData.match_key);

            //순위별 보상
            List<int> dailyRankReward = DataManager.Instance.GetWarRankDailyReward(dailyWarRankKeyData.section, dailyWarRankKeyData.stage, dailyRankData.rank);

            // The buff-adjusted amount is floored, so a Calculate result of 152.7 shows as 152.
            int dailyRewardValue = Mathf.FloorToInt(seRewardDict.Calculate(dailyRankReward[1]));
            dailyGetText.text = LanguageManager.GetText((dailyRankData.get) ? "already_got_reward" : "receive");
            dailyRewardImage.sprite = AssetManager.Instance.GetImage(dailyRankReward[0]);
            dailyRewardText.text = dailyRewardValue.ToString();
        }

        // The weekly area follows the same rules as the daily one, using the week settlement data.
        GameData.WarRankSettleData weekRankData = warRankData.week;

        // 매치키가 없으면 정산 안된 것
        if(string.IsNullOrEmpty(weekRankData.match_key))
        {
            weeklyGetPanel.SetActive(false);
            weeklyNoSettleText.gameObject.SetActive(true);
            weeklyNoSettleText.text = LanguageManager.GetText("warrank_not_settle");
            weeklyButton.interactable = false;
        }
        // 정산 된 것이 있음
        else
        {
            weeklyGetPanel.SetActive(true);
            weeklyNoSettleText.gameObject.SetActive(false);

            weeklyButton.interactable = !weekRankData.get;

            // 정산 보상 연출
            weeklyRewardImage.color = (weekRankData.get) ? Color.gray : Color.white;

            // The weekly reward is also keyed by the section and stage parsed from the
            // settlement's match key.
            GameData.WarRankKeyData warRewardRankKeyData = RallaLin.Utils.GetWarRankDataByKey(weekRankData.match_key);

            List<int> dailyRankReward = DataManager.Instance.GetWarRankWeeklyReward(warRewardRankKeyData.section, warRewardRankKeyData.stage, weekRankData.rank);

            int weeklyRewardValue = Mathf.FloorToInt(seRewardDict.Calculate(dailyRankReward[1]));
            weeklyGetText.text = LanguageManager.GetText((weekRankData.get) ? "already_got_reward" : "receive");
            weeklyRewardImage.sprite = AssetManager.Instance.GetImage(dailyRankReward[0]);
            weeklyRewardText.text = weeklyRewardValue.ToString();
        }
    }

    ////////////////////////////////////////////////////////////////////////////////////////
    /// 새 시즌 이루어지는 시간
    ///////////////////////////////////////////////////////////////////////////////////////
    DateTime NextSeason()
    {
        // The next season time is recomputed only after server time passes the cached value. For
        // example, with update hour 4 and weekday 1 (DayOfWeek counts Sunday as 0) on Wednesday
        // 10:00, the candidate is Wednesday 04:00. addedDay is (7+1-3)%7 = 5, which gives Monday
        // 04:00.
        if (DNetworkManager.Now > nextSeason)
        {
            DateTime now = DNetworkManager.Now;
            nextSeason = new DateTime(now.Year, now.Month, now.Day, ConfigManager.GetData("war_update_hour").AsInt, 0, 0);
            // Adding 7 keeps the difference non-negative before the modulo when the configured
            // weekday lies in 0 to 6.
            int addedDay = (7 + ConfigManager.GetData("war_update_weekday").AsInt - (int)nextSeason.DayOfWeek) % 7;
            // On the update weekday itself, at 03:00 the candidate 04:00 today is kept; at 05:00
            // it has already passed, so a week is added.
            if (addedDay == 0 && nextSeason <= now)
            {
                addedDay += 7;
            }
            nextSeason = nextSeason.AddDays(addedDay);
        }

        return nextSeason;
    }

    void Update()
    {
        // The countdown text is rebuilt every frame from the cached season time.
        countdownText.text = LanguageManager.GetText("warrank_countdown", RallaLin.Date.DateTimeToTwoString(NextSeason()));
        if (_lerp)
        {
            // Each frame moves a fraction _lerp_time * deltaTime of the remaining distance; at 60
            // fps with 10 that is about 0.17. The motion slows near the end and stops once within
            // 0.005.
            content.localPosition = Vector3.Lerp(content.localPosition, _lerp_target, _lerp_time * Time.deltaTime);
            if (Vector3.Distance(content.localPosition, _lerp_target) < 0.005f)
            {
                _lerp = false;
            }
        }
    }

    public void OnValueChange()
    {

    }

    /// <summary>
    /// This auto-scroll state is set by ClickRankReward, read in Update and cleared there on
    /// arrival or by a drag.
    /// </summary>
    bool _lerp = false;
    Vector3 _lerp_target = Vector3.zero;
    float _lerp_time = 0;

    // 보수 보기 버튼
    public void ClickRankReward()
    {
        // Only y changes, to rewardPosY, so the reward title scrolls into view while x and z stay
        // put.
        Vector3 contentPos = content.localPosition;
        _lerp = true;
        _lerp_target = new Vector3(contentPos.x, rewardPosY, contentPos.z);
        _lerp_time = 10f;
    }

    public void ClickGetDailyReward()
    {
        // After the request completes, the claim areas are redrawn from UserManager's data, then
        // the received-item view and a notice are shown.
        GeneralGetRequest target = new GeneralGetRequest("game/player/getWarRankReward", "type", "daily");
        target.SetCompleteAction(() =>
        {
            InitGetReward();
            UIManager.Instance.ShowGetItem(false);
            UIManager.Instance.Notice();
        });
        DNetworkManager.Instance.PushRequest(target).StartSend();
    }

    public void ClickGetWeeklyReward()
    {
        // The weekly claim sends the type value "week", not "weekly", and otherwise follows the
        // daily flow.
        GeneralGetRequest target = new GeneralGetRequest("game/player/getWarRankReward", "type", "week");
        target.SetCompleteAction(() =>
        {
            InitGetReward();
            UIManager.Instance.ShowGetItem(false);
            UIManager.Instance.Notice();
        });
        DNetworkManager.Instance.PushRequest(target).StartSend();
    }
}
