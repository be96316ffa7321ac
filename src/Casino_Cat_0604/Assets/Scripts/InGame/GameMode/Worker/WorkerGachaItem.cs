/*
 * Builds one shop entry for a worker gacha and sends its pull requests. InitWorkerGacha stores the
 * gacha id and ShopManager. It then fills the banner, an optional countdown, the one- and ten-pull
 * cost labels and the guarantee hints from the player's insurance counts. The same cost choice
 * runs again inside Gacha at click time: item 617101 one per pull first, then item 617104 at its
 * material parameters per pull, else the gacha's cost array. GachaOne and GachaTen both go through
 * Gacha, which checks resources, sends a WorkerRequest and refreshes shop state on completion.
 * TimeFlow keeps the countdown current and calls ShopManager.UpdateWorkerGacha once the period
 * ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RallaLin;
using RallaLin.Action;
using RallaLin.Asset;
using RallaLin.Config;
using RallaLin.Data;
using SimpleJSON;
using RallaLin.Language;
using RallaLin.Manager;
using RallaLin.Net;
using UnityEngine;
using UnityEngine.UI;

public class WorkerGachaItem : MonoBehaviour {
    public ShopManager shopManager;

    public Image gachaBanner;
    public GameObject onSale;
    public Text onSaleTime;
    public Text onSaleText;
    public Text contentText;

    public GameObject gachaTimesHintSP;
    public Text gachaTimesHintSPText;

    public GameObject gachaTimesHint;
    public Text gachaTimesHintText;

    public Text gachaOneText;
    public Text gachaOneConsumeText;
    public Text gachaOneCostValue;
    public Image gachaOneCostImage;
    public Text gachaTenText;
    public Text gachaTenConsumeText;
    public Text gachaTenCostValue;
    public Image gachaTenCostImage;

    public GameObject gachaPaySoySauceBtn;

    /// <summary>
    /// Set by InitWorkerGacha and read later by Gacha, ShowContent and TimeFlow, so InitWorkerGacha
    /// must run before any of those is triggered.
    /// </summary>
    public int gachaId;

    public void InitWorkerGacha(int gachaIdPara, ShopManager shopManagerPara) {
        gachaId = gachaIdPara;
        shopManager = shopManagerPara;
        gachaBanner.sprite = AssetManager.Instance.GetImage(gachaId);

        FileData.GachaData gachaData = DataManager.Instance.GetGachaDataById(gachaId);

        // inst may be null when the player has no insurance record for this gacha; the star and
        // activity counts below then fall back to 0.
        GameData.GachaInsuranceData inst = UserManager.Instance.PlayerGachaPool.GetInsuranceDataById(gachaId);
        int ownConsumeNum = UserManager.Instance.GetOwnQuantity(617101);
        int ownSoyNum = UserManager.Instance.GetOwnQuantity(617104);
   
        // Only gachas with a real start or end date get a countdown; one left at
        // DateTime.MinValue/MaxValue on both ends hides the onSale object instead.
        if (gachaData.startDate != DateTime.MinValue || gachaData.endDate != DateTime.MaxValue) {
            Debug.Log("End Date : " + gachaData.endDate + "/" + gachaData.end + " , Now : " + DNetworkManager.Now);

            onSaleTime.text = RallaLin.Date.DateTimeToLeftOneString(gachaData.endDate);
            // StopAllCoroutines stops every coroutine on this component, so calling
            // InitWorkerGacha again never leaves two TimeFlow loops writing the same label.
            StopAllCoroutines();
            StartCoroutine(TimeFlow());

        } else {
            onSale.SetActive(false);
        }

        gachaOneText.text = LanguageManager.GetText("worker_gacha_text", new string[] { "1" });
        gachaTenText.text = LanguageManager.GetText("worker_gacha_text", new string[] { "10" });

        // The cost depends on revenue_level and is read as a [type, amount] pair; only cost[0] and
        // cost[1] are used even when the count check below logs an error.
        List<int> cost = gachaData.GetCostArray(UserManager.Instance.PlayerBasicData.revenue_level);
        if (cost.Count != 2) {
            Debug.LogError("gachaData cost only 2");
        }

        int type = cost[0];
        int num = cost[1];

        // Cost label precedence, e.g. ownConsumeNum 0, ownSoyNum 250, parameters 30: the one-pull
        // label shows 30 of 617104, but the ten-pull check below needs 300 and falls through to
        // num * 10 of the configured type.
        if (ownConsumeNum >= 1) {
            gachaOneCostValue.text = "1";
            gachaOneCostImage.sprite = AssetManager.Instance.GetImage(617101);
        } else if (ownSoyNum >= DataManager.Instance.GetMaterialData(617104).parameters) {
            gachaOneCostValue.text = DataManager.Instance.GetMaterialData(617104).parameters.ToString();
            gachaOneCostImage.sprite = AssetManager.Instance.GetImage(617104);
        } else {
            gachaOneCostValue.text = num.ToString();
            gachaOneCostImage.sprite = AssetManager.Instance.GetImage(type);
        }

        if (ownConsumeNum >= 10) {
            gachaTenCostValue.text = "10";
            gachaTenCostImage.sprite = AssetManager.Instance.GetImage(617101);
        } else if (ownSoyNum >= DataManager.Instance.GetMaterialData(617104).parameters * 10) {
            gachaTenCostValue.text = (DataManager.Instance.GetMaterialData(617104).parameters * 10).ToString();
            gachaTenCostImage.sprite = AssetManager.Instance.GetImage(617104);
        } else {
            gachaTenCostValue.text = (num * 10).ToString();
            gachaTenCostImage.sprite = AssetManager.Instance.GetImage(type);
        }

        FileData.GachaInsuranceData gachaInsFileData = DataManager.Instance.GetGachaInsuranceDataByType(gachaData.insurance);
        int starCount = inst == null ? 0 : inst.star_count;

        gachaTimesHint.SetActive(true);
        // Pulls left to the standard guarantee, e.g. para[0] 50 and star_count 10 give 50 - 10 + 1
        // = 41.
        int restStarCount = gachaInsFileData.para[0] - starCount + 1;
        gachaTimesHintText.text = LanguageManager.GetText("worker_gacha_insurance_standard", new string[] { restStarCount.ToString() });

        // The novice hint appears only for the gacha id configured as gacha_novice_insurance while
        // PlayerGachaPool.novice is false, e.g. 10 allowed times with novice_times 3 shows 10 - 3
        // + 1 = 8.
        if (gachaId == ConfigManager.GetData("gacha_novice_insurance") && !UserManager.Instance.PlayerGachaPool.novice) {
            int maxNoviceTime = (int)ConfigManager.GetData("gacha_novice_insurance_times");
            gachaTimesHintSP.SetActive(true);
            int noviceTime = UserManager.Instance.PlayerGachaPool.novice_times;
            int finalTime = maxNoviceTime - noviceTime + 1;
            gachaTimesHintSPText.text = LanguageManager.GetText("worker_gacha_insurance_novice", new string[] { finalTime.ToString() });
        } else if (gachaData.insurance == "Insurance_Worker_Activity") {
            gachaTimesHintSP.SetActive(true);
            FileData.WorkerData guaranteeWorkerData = DataManager.Instance.GetWorkerDataById(gachaInsFileData.para[2]);
            int activityCount = inst == null ? 0 : inst.activity_count;
            int activityGuaranteeTime = gachaInsFileData.para[1] - activityCount + 1;

            gachaTimesHintSPText.text = LanguageManager.GetText("worker_gacha_insurance_activity",
                new string[] { activityGuaranteeTime.ToString(), guaranteeWorkerData.worker_rate.ToString(), LanguageManager.GetName(guaranteeWorkerData.worker_id) });
        } else {
            gachaTimesHintSP.SetActive(false);
        }
    }

    public void GachaTen() {
        Gacha(10);
    }

    public void GachaOne() {
        Gacha(1);
    }

    /// <summary>
    /// Recomputes the cost from current quantities instead of reading the labels, using the same
    /// precedence as InitWorkerGacha.
    /// </summary>
    private void Gacha(int times) {
        int ownMileNum = UserManager.Instance.GetOwnQuantity(617101);
        int ownSoyNum = UserManager.Instance.GetOwnQuantity(617104);

        FileData.GachaData gachaData = DataManager.Instance.GetGachaDataById(gachaId);
        List<int> cost = gachaData.GetCostArray(UserManager.Instance.PlayerBasicData.revenue_level);
        int costType = cost[0];
        int costNum = cost[1] * times;

        if (ownMileNum >= times) {
            costType = 617101;
            costNum = times;
        } else if (ownSoyNum >= times * DataManager.Instance.GetMaterialData(617104).parameters) {
            costType = 617104;
            costNum = times * DataManager.Instance.GetMaterialData(617104).parameters;
        }

        // The message names the amount, the resource name and the pull count; the delegate holds
        // every purchase step.
        UIManager.Instance.PushCommonBox(
            LanguageManager.GetText("worker_gacha", new string[] { costNum.ToString(), LanguageManager.GetName(costType), times.ToString() }),
            delegate {
                List<int> deductList = new List<int>();
                deductList.Add(costType);
                deductList.Add(costNum);

                // Only when the [costType, costNum] pair passes CheckResourceEnoughWithError is a
                // request built and sent.
                if (UserManager.Instance.CheckResourceEnoughWithError(deductList)) {
                    JSONObject jsonData = new JSONObject();
                    jsonData["gachaId"] = gachaId;
                    jsonData["times"] = times;
                    jsonData["costType"] = costType;
                    jsonData["costNum"] = costNum;

                    WorkerRequest request = new WorkerRequest { type = WorkerRequest.RequestType.GACHA, data = jsonData };
                    // After the request completes: the obtained items for this gacha are shown,
                    // revenue is recalculated and the shop resource event is raised.
                    request.SetCompleteAction(delegate {
                        UIManager.Instance.ShowGetItem(true, null, gachaId);
                        DNetworkManager.Instance.CalculateRevenue(null);
                        ShopManager.UpdateShopResourceEvent();
                    });

                    DNetworkManager.Instance.PushRequest(request).StartSend();
                }
            });
    }

    public void ShowContent() {
        // The path is followed by a gachaId key/value pair. The content panel is created only
        // inside the completion action, after the request finishes.
        GeneralGetRequest request =
            new GeneralGetRequest(new string[] { "game/worker/getGachaRecord", "gachaId", gachaId.ToString() });

        request.SetCompleteAction(delegate {
            GameObject panel = UIManager.Instance.ShowPanel("WorkerGachaContentPanel");
            panel.GetComponent<WorkerGachaContentPanel>().InitGachaWorkerContentPanel(gachaId);
        });

        DNetworkManager.Instance.PushRequest(request).StartSend();
    }

    /// <summary>
    /// gachaData is fetched once. The label refreshes every 0.2 s while CheckInPeriod holds, and
    /// the shop's worker gacha list is updated once after it fails.
    /// </summary>
    private IEnumerator TimeFlow() {
        FileData.GachaData gachaData = DataManager.Instance.GetGachaDataById(gachaId);
        while (gachaData.CheckInPeriod()) {
            onSaleTime.text = RallaLin.Date.DateTimeToLeftOneString(gachaData.endDate);
            yield return new WaitForSeconds(0.2f);
        }

        ShopManager.UpdateWorkerGacha();
    }
}
