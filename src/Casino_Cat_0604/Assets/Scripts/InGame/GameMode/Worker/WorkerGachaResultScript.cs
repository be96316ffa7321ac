/*
 * Runs the result panel after a worker gacha pull. SetWorkerGachaResult copies the results and
 * resets nowIndex. It builds one WorkerGachaResultItem per entry and sets up the one- or ten-more
 * cost display, then triggers GachaReady. GachaStart waits for the StartEndIdle state and then
 * calls playGachaResult. That call reveals gachaResult[nowIndex] through a coroutine chosen by
 * item kind and rarity. Each coroutine fills the shared view, fires an animator trigger, waits for
 * its idle state and only then advances nowIndex, so each later playGachaResult call shows the
 * next item. The Gacha path repeats a purchase for the stored gacha id, and Leave refreshes the
 * shop and closes the panel.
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

public class WorkerGachaResultScript : MonoBehaviour {
    public Animator animator;
    public UIAction uiAction;
    [Header("TopMessage")]
    public Text nowText;
    public Text topMessageText;

    [Header("MaterialResult")]
    public Image materialImage;
    public Text materialQuantityText;
    public GameObject worthLayout;
    public Text worthText;
    public Image worthImage;
    public Text worthValueText;
    
    [Header("WorkerResult")]
    public Image workerImage;
    public Image pieceImage;
    public Text workerNameText;
    public Text pieceText;
    public GameObject[] rarityStar;

    [Header("ButtonLayout")]
    public GameObject skipBtn;
    public Text skipText;
    
    public GameObject nextBtn;
    public Text nextText;

    public GameObject resultBtn;
    public Text resultText;
    
    [Header("FinalResult")]
    public Text titleText;
    public Transform resultContent;

    public Text costOwnText;
    public Image[] costImage;
    
    public Text oneCostValueText;
    public Text tenCostValueText;

    public GameObject oneMoreBtn;
    public Text oneMoreText;

    public GameObject tenMoreBtn;
    public Text tenMoreText;

    public GameObject leaveBtn;
    public Text leaveText;


    /// <summary>
    /// Index of the item being revealed; it advances only once a reveal reaches its idle state, so
    /// a playGachaResult call before that replays the same entry.
    /// </summary>
    private int nowIndex = 0;
    private List<GameData.GetInfo> gachaResult;
    /// <summary>
    /// Kept for the repeat purchase in Gacha, which has no other source for the gacha id.
    /// </summary>
    private int _gachaId;

    public void SetWorkerGachaResult(int gachaId, List<GameData.GetInfo> result) {
        nowIndex = 0;
        // Copies the caller's list so later changes to it do not affect the reveal sequence.
        gachaResult = new List<GameData.GetInfo>(result);
        _gachaId = gachaId;

        nowText.text = LanguageManager.GetText("worker_gacha_now");
        // Several results use the tens text; a single material or inventory result uses the
        // material text, anything else the worker text. An empty list throws at gachaResult[0].
        if (gachaResult.Count > 1) {
            topMessageText.text = LanguageManager.GetText("worker_gacha_tens");
        } else if (RallaLin.Check.IsMaterial(gachaResult[0].id) || RallaLin.Check.IsInventory(gachaResult[0].id)) {
            topMessageText.text = LanguageManager.GetText("worker_gacha_once_material");
        } else {
            topMessageText.text = LanguageManager.GetText("worker_gacha_once_worker");
        }

        worthText.text = LanguageManager.GetText("material_worth");
        skipText.text = LanguageManager.GetText("skip");
        nextText.text = LanguageManager.GetText("next");
        resultText.text = LanguageManager.GetText("result");
        leaveText.text = LanguageManager.GetText("leave");
        
        // Clears cells from an earlier result before creating one cell per entry.
        RallaLin.Utils.DestoryAllChildren(resultContent);
        for (int i = 0; i < gachaResult.Count; i++) {
            GameObject gachaContentItem = Instantiate(AssetManager.Instance.GetPrefab("WorkerGachaResultItem"), resultContent, false);
            gachaContentItem.GetComponent<WorkerGachaResultItem>().SetGachaResultItem(gachaResult[i]);
        }

        FileData.GachaData gachaData = DataManager.Instance.GetGachaDataById(gachaId);

        int ownConsumeNum = UserManager.Instance.GetOwnQuantity(617101);
        int ownSoyNum = UserManager.Instance.GetOwnQuantity(617104);
        int exchangeValue = DataManager.Instance.GetMaterialData(617104).parameters;
        // The sum of free_soy_sauce and paid_soy_sauce is the owned amount shown when neither item
        // 617101 nor 617104 covers the next pull.
        int ownSum = UserManager.Instance.PlayerBasicData.free_soy_sauce + UserManager.Instance.PlayerBasicData.paid_soy_sauce;

        oneMoreText.text = LanguageManager.GetText("worker_gacha_more", new string[] {"1"});
        tenMoreText.text = LanguageManager.GetText("worker_gacha_more", new string[] {"10"});
        
        List<int> cost = gachaData.GetCostArray(UserManager.Instance.PlayerBasicData.revenue_level);
        if (cost.Count != 2) {
            Debug.LogError("gachaData cost only 2");
        }

        int type = cost[0];
        int num = cost[1];
        int ownNum = ownSum;
        // Example with ten results, exchangeValue 30, ownSoyNum 200 and ownConsumeNum 5: neither
        // 10 nor 300 is reached, so type stays cost[0], num is cost[1] * 10 and ownNum stays
        // ownSum.
        if (gachaResult.Count > 1) {
            if (ownConsumeNum >= 10) {
                type = 617101;
                num = 10;
                ownNum = ownConsumeNum;
            } else if (ownSoyNum >= 10 * exchangeValue) {
                type = 617104;
                num = 10 * exchangeValue;
                ownNum = ownSoyNum;
            } else {
                num = cost[1] * 10;
            }

            oneMoreBtn.SetActive(false);
            tenMoreBtn.SetActive(true);
            
            string ownNumStr = ownNum.ToString();
            costOwnText.text = LanguageManager.GetText("own_number", new string[]{ownNumStr});
            tenCostValueText.text = num.ToString();
            
            // All three cost icons get the same sprite, so costImage needs at least three entries.
            costImage[0].sprite = AssetManager.Instance.GetImage(type);
            costImage[1].sprite = AssetManager.Instance.GetImage(type);
            costImage[2].sprite = AssetManager.Instance.GetImage(type);
        } else {
            if (ownConsumeNum >= 1) {
                type = 617101;
                num = 1;
                ownNum = ownConsumeNum;
            } else if (ownSoyNum >= exchangeValue) {
                type = 617104;
                num = exchangeValue;
                ownNum = ownSoyNum;
            } else {
                num = cost[1];
            }

            oneMoreBtn.SetActive(true);
            tenMoreBtn.SetActive(false);
            
            string ownNumStr = ownNum.ToString();
            costOwnText.text = LanguageManager.GetText("own_number", new string[]{ownNumStr});
            oneCostValueText.text = num.ToString();

            costImage[0].sprite = AssetManager.Instance.GetImage(type);
            costImage[1].sprite = AssetManager.Instance.GetImage(type);
            costImage[2].sprite = AssetManager.Instance.GetImage(type);
        }

        animator.SetTrigger("GachaReady");
    }

    public void GachaStart() {
        StartCoroutine(GachaStartCroutine());
    }

    /// <summary>
    /// Polls once per frame until animator layer 0 reaches StartEndIdle, then reveals the first
    /// item.
    /// </summary>
    private IEnumerator GachaStartCroutine() {
        animator.SetTrigger("GachaStart");
        
        while (!animator.GetCurrentAnimatorStateInfo(0).IsName("StartEndIdle")) {
            yield return null;
        }
        
        playGachaResult();
    }

    public void playGachaResult() {
        // Returns without effect once every item has been revealed.
        if (nowIndex >= gachaResult.Count) {
            return;
        }
        
        // Example with ten items: nowIndex 8 gives 9 < 10, so skip and next stay visible; nowIndex
        // 9 swaps them for the result button.
        if (nowIndex + 1 < gachaResult.Count) {
            skipBtn.SetActive(true);
            nextBtn.SetActive(true);
            resultBtn.SetActive(false);
        } else {
            skipBtn.SetActive(false);
            nextBtn.SetActive(false);
            resultBtn.SetActive(true);
        }

        // Workers and pieces above rate 4 use the rare animation. Materials use it above rarity 1
        // and plain inventory only with feature "rare_common". Resources always use the normal
        // one, and unknown ids are logged and shown as normal.
        if (RallaLin.Check.IsWorker(gachaResult[nowIndex].id)) {
            int rarity = DataManager.Instance.GetWorkerDataById(gachaResult[nowIndex].id).worker_rate;

            if (rarity > 4) {
                StartCoroutine(GetWorkerRare());
            } else {
                StartCoroutine(GetWorkerNormal());    
            }
        } else if (RallaLin.Check.IsInventory(gachaResult[nowIndex].id) && gachaResult[nowIndex].worker_id > 0) {
            int rarity = DataManager.Instance.GetWorkerDataById(gachaResult[nowIndex].worker_id).worker_rate;

            if (rarity > 4) {
                StartCoroutine(GetPieceRare());
            } else {
                StartCoroutine((GetPieceNormal()));
            }
        } else if (RallaLin.Check.IsMaterial(gachaResult[nowIndex].id)) {
            int rarity = DataManager.Instance.GetMaterialData(gachaResult[nowIndex].id).rarity;

            if (rarity > 1) {
                StartCoroutine(GetMatarialRare());
            } else {
                StartCoroutine(GetMatarialNormal());
            }
        } else if (RallaLin.Check.IsResource(gachaResult[nowIndex].id)) {
            StartCoroutine(GetMatarialNormal());
        } else if (RallaLin.Check.IsInventory(gachaResult[nowIndex].id)) {
            if (DataManager.Instance.GetMaterialData(gachaResult[nowIndex].id).feature == "rare_common") {
                StartCoroutine(GetMatarialRare());
            } else {
                StartCoroutine(GetMatarialNormal());
            }
        } else {
            StartCoroutine(GetMatarialNormal());
            Debug.Log("unknown id: " + gachaResult[nowIndex].id);
        }
        
    }

    /// <summary>
    /// Worth fields are shown only for materials. The price text is written only when material data
    /// exists; otherwise it keeps its previous value.
    /// </summary>
    private IEnumerator GetMatarialNormal() {
        materialImage.sprite = AssetManager.Instance.GetImage(gachaResult[nowIndex].id);
        materialQuantityText.text = "x " + gachaResult[nowIndex].num;

        if (DataManager.Instance.GetMaterialData(gachaResult[nowIndex].id) != null) {
            worthValueText.text = DataManager.Instance.GetMaterialData(gachaResult[nowIndex].id).price.ToString();
        }

        animator.SetTrigger("GetMaterialNormal");
        if (RallaLin.Check.IsMaterial(gachaResult[nowIndex].id)) {
            worthText.gameObject.SetActive(true);
            worthImage.gameObject.SetActive(true);
            worthValueText.gameObject.SetActive(true);
        } else {
            worthText.gameObject.SetActive(false);
            worthImage.gameObject.SetActive(false);
            worthValueText.gameObject.SetActive(false);
        }
        
        // The index advances only after the animator reaches GetMaterialNormalIdle, which sets
        // when the next reveal may start.
        while (!animator.GetCurrentAnimatorStateInfo(0).IsName("GetMaterialNormalIdle")) {               
            yield return null;
        }

        nowIndex = nowIndex + 1;
    }

    private IEnumerator GetMatarialRare() {
        materialImage.sprite = AssetManager.Instance.GetImage(gachaResult[nowIndex].id);
        materialQuantityText.text = "x " + gachaResult[nowIndex].num;
        // Reads the material data without a null check. Every caller in playGachaResult has
        // already read a field of that same data for this id.
        worthValueText.text = DataManager.Instance.GetMaterialData(gachaResult[nowIndex].id).price.ToString();

        animator.SetTrigger("GetMaterialRare");
        if (RallaLin.Check.IsMaterial(gachaResult[nowIndex].id)) {
            worthText.gameObject.SetActive(true);
            worthImage.gameObject.SetActive(true);
            worthValueText.gameObject.SetActive(true);
        } else {
            worthText.gameObject.SetActive(false);
            worthImage.gameObject.SetActive(false);
            worthValueText.gameObject.SetActive(false);
        }
        
        while (!animator.GetCurrentAnimatorStateInfo(0).IsName("GetMaterialIdleRare")) {
            yield return null;
        }

        nowIndex = nowIndex + 1;
    }
    
    /// <summary>
    /// Uses the worker id itself for picture, stars and name; the rare version differs only in its
    /// trigger and idle state.
    /// </summary>
    private IEnumerator GetWorkerNormal() {
        workerImage.sprite = AssetManager.Instance.GetWorkerProfileBigImage(gachaResult[nowIndex].id);
        
        int rarity = DataManager.Instance.GetWorkerDataById(gachaResult[nowIndex].id).worker_rate;
        for (int i = 0; i < rarityStar.Length; i++) {
            if (i < rarity) {
                rarityStar[i].SetActive(true);
            } else {
                rarityStar[i].SetActive(false);
            }
        }
        
        workerNameText.text = LanguageManager.GetName(gachaResult[nowIndex].id);

        animator.SetTrigger("GetWorkerNormal");
        
        while (!animator.GetCurrentAnimatorStateInfo(0).IsName("GetWorkerNormalIdle")) {
            yield return null;
        }
        
        nowIndex = nowIndex + 1;
    }
    
    private IEnumerator GetWorkerRare() {
        workerImage.sprite = AssetManager.Instance.GetWorkerProfileBigImage(gachaResult[nowIndex].id);
        
        int rarity = DataManager.Instance.GetWorkerDataById(gachaResult[nowIndex].id).worker_rate;
        for (int i = 0; i < rarityStar.Length; i++) {
            if (i < rarity) {
                rarityStar[i].SetActive(true);
            } else {
                rarityStar[i].SetActive(false);
            }
        }
        
        workerNameText.text = LanguageManager.GetName(gachaResult[nowIndex].id);

        animator.SetTrigger("GetWorkerRare");
        
        while (!animator.GetCurrentAnimatorStateInfo(0).IsName("GetWorkerRareIdle")) {
            yield return null;
        }

        nowIndex = nowIndex + 1;
    }
    
    /// <summary>
    /// Pieces take picture, stars and name from worker_id, and num fills the conversion text.
    /// </summary>
    private IEnumerator GetPieceNormal() {
        workerImage.sprite = AssetManager.Instance.GetWorkerProfileBigImage(gachaResult[nowIndex].worker_id);
        pieceImage.sprite = AssetManager.Instance.GetWorkerPieceImage(gachaResult[nowIndex].worker_id);

        int rarity = DataManager.Instance.GetWorkerDataById(gachaResult[nowIndex].worker_id).worker_rate;
        for (int i = 0; i < rarityStar.Length; i++) {
            if (i < rarity) {
                rarityStar[i].SetActive(true);
            } else {
                rarityStar[i].SetActive(false);
            }
        }
        
        workerNameText.text = LanguageManager.GetName(gachaResult[nowIndex].worker_id);
        
        string num = gachaResult[nowIndex].num.ToString();
        pieceText.text = LanguageManager.GetText("worker_gacha_conversion_to", new string[] {num});
        
        animator.SetTrigger("GetPieceNormal");
        
        while (!animator.GetCurrentAnimatorStateInfo(0).IsName("GetWorkerPieceNormalIdle")) {
            yield return null;
        }

        nowIndex = nowIndex + 1;
    }   
    
    private IEnumerator GetPieceRare() {
        workerImage.sprite = AssetManager.Instance.GetWorkerProfileBigImage(gachaResult[nowIndex].worker_id);
        pieceImage.sprite = AssetManager.Instance.GetWorkerPieceImage(gachaResult[nowIndex].worker_id);
        
        int rarity = DataManager.Instance.GetWorkerDataById(gachaResult[nowIndex].worker_id).worker_rate;
        for (int i = 0; i < rarityStar.Length; i++) {
            if (i < rarity) {
                rarityStar[i].SetActive(true);
            } else {
                rarityStar[i].SetActive(false);
            }
        }
        
        workerNameText.text = LanguageManager.GetName(gachaResult[nowIndex].worker_id);
        
        pieceText.text = LanguageManager.GetText("worker_gacha_conversion_to", new string[] {gachaResult[nowIndex].num.ToString()});

        animator.SetTrigger("GetPieceRare");
        
        while (!animator.GetCurrentAnimatorStateInfo(0).IsName("GetWorkerPieceRareIdle")) {
            yield return null;
        }
        nowIndex = nowIndex + 1;
    }

    /// <summary>
    /// Fires only the animator trigger for the summary view; nowIndex and the buttons are left as
    /// they are.
    /// </summary>
    public void ShowFinalResult() {
        animator.SetTrigger("GachaResult");
    }

    public void OneMoreGacha() {
        Gacha(1);
    }
    
    public void TenMoreGacha() {
        Gacha(10);
    }

    /// <summary>
    /// Uses the same cost precedence as the shop entry but with _gachaId. On completion this panel
    /// is destroyed before the new items are shown and the shop's worker gacha list is updated.
    /// </summary>
    private void Gacha(int times) {
        int ownConsumeNum = UserManager.Instance.GetOwnQuantity(617101);
        int ownSoyNum = UserManager.Instance.GetOwnQuantity(617104);

        FileData.GachaData gachaData = DataManager.Instance.GetGachaDataById(_gachaId);
        List<int> cost = gachaData.GetCostArray(UserManager.Instance.PlayerBasicData.revenue_level);
        int costType = cost[0];
        int costNum = cost[1] * times;

        if (ownConsumeNum >= times) {
            costType = 617101;
            costNum = times;
        } else if (ownSoyNum >= times * DataManager.Instance.GetMaterialData(617104).parameters) {
            costType = 617104;
            costNum = times * DataManager.Instance.GetMaterialData(617104).parameters;
        }

        UIManager.Instance.PushCommonBox(
            LanguageManager.GetText("worker_gacha", new string[] {costNum.ToString(), LanguageManager.GetName(costType), times.ToString()}),
            delegate {
                List<int> deductList = new List<int>();
                deductList.Add(costType);
                deductList.Add(costNum);

                if (UserManager.Instance.CheckResourceEnoughWithError(deductList)) {
                    JSONObject jsonData = new JSONObject();
                    jsonData["gachaId"] = _gachaId;
                    jsonData["times"] = times;
                    jsonData["costType"] = costType;
                    jsonData["costNum"] = costNum;

                    WorkerRequest request = new WorkerRequest { type = WorkerRequest.RequestType.GACHA, data = jsonData };
                    request.SetCompleteAction(delegate {
                        UIManager.Instance.DestroyPanel("WorkerGachaResultPanel");
                        UIManager.Instance.ShowGetItem(true, null, _gachaId);
                        ShopManager.UpdateWorkerGacha();
                        DNetworkManager.Instance.CalculateRevenue(null);
                    });

                    DNetworkManager.Instance.PushRequest(request).StartSend();
                }
            });
    }
    
    /// <summary>
    /// Refreshes the shop's worker gacha list before destroying the result panel.
    /// </summary>
    public void Leave() {
        ShopManager.UpdateWorkerGacha();
        UIManager.Instance.DestroyPanel("WorkerGachaResultPanel");
    }
}
