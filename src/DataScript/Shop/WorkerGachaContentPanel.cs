/*
 * Shows one of three tabs for a worker gacha in a shared scroll content: the player's draw
 * history, the drop probabilities or a notice. InitGachaWorkerContentPanel stores the gacha id and
 * resets the toggles to history, so it must run before the tab methods read gachaId. Each tab
 * method ignores calls with false, so only the call for the newly selected tab rebuilds. It then
 * clears the content and rebuilds it from prefabs.
 */
using UnityEngine;
using UnityEngine.UI;
using DStore;

public class WorkerGachaContentPanel : MonoBehaviour
{
    public UIAction uiAction;
    public Animator generalUIAnimator;

    public int gachaId;

    public Transform content;
    public ScrollRect contentScroll;

    public Toggle gachaHistoryToggle;
    public Text gachaHistoryText;

    public Toggle gachaProbabilityToggle;
    public Text gachaProbabilityText;

    public Toggle gachaNoticeToggle;
    public Text gachaNoticeText;

    void Awake()
    {
        // Makes the panel's UIAction fire the animator's OnTrigger.
        uiAction.SetAction(() => generalUIAnimator.SetTrigger("OnTrigger"));
    }

    public void InitGachaWorkerContentPanel(int gachaIdPara)
    {
        gachaId = gachaIdPara;
        gachaHistoryText.text = LanguageManager.GetText("worker_gacha_history");
        gachaProbabilityText.text = LanguageManager.GetText("gacha_probability");
        gachaNoticeText.text = LanguageManager.GetText("notice");

        gachaHistoryToggle.isOn = true;
        gachaProbabilityToggle.isOn = false;
        gachaNoticeToggle.isOn = false;
        SetGachaHistory(true);
    }
    /// <summary>
    /// Lists each recorded draw with its time and item. When a record's from is nonzero, both the
    /// item type and the shown name come from from, with a conversion note carrying num; otherwise
    /// itemId is used for both.
    /// </summary>
    public void SetGachaHistory(bool isOn)
    {
        if (!isOn)
            return;

        AudioSourceManager.Instance.PlaySoundClick();

        Utils.DestoryAllChildren(content);

        Transform titleFrame = Instantiate(AssetManager.Instance.GetPrefab("GachaContentTitleFrame"), content, false).transform;
        titleFrame.Find("TitleText").GetComponent<Text>().text = LanguageManager.GetText("worker_gacha_history");

        System.Collections.Generic.List<GameData.RecordData> listData = new System.Collections.Generic.List<GameData.RecordData>();
        listData = UserManager.Instance.GetGachaHistory(gachaId);
        foreach (var drawRecord in listData)
        {
            Transform subFrame = Instantiate(AssetManager.Instance.GetPrefab("GachaHistoryFrame"), content, false).transform;
            subFrame.Find("GetTimeText").GetComponent<Text>().text = Date.DateTimeToFullDateString(drawRecord.Date);

            string itemType = DataManager.Instance.GetWorkerGachaItemType(drawRecord.gachaId, drawRecord.from == 0 ? drawRecord.itemId : drawRecord.from);
            if (drawRecord.from > 0)
            {
                subFrame.Find("GetItemNameText").GetComponent<Text>().text = "[" + LanguageManager.GetText(itemType) + "]" + LanguageManager.GetName(drawRecord.from) + "(" + LanguageManager.GetText("worker_gacha_conversion_to", drawRecord.num.ToString()) + ")";
            }
            else
            {
                subFrame.Find("GetItemNameText").GetComponent<Text>().text = "[" + LanguageManager.GetText(itemType) + "]"+LanguageManager.GetName(drawRecord.itemId);
            }
        }
    }

    /// <summary>
    /// Builds two sections: the total probability per item type, then individual probabilities
    /// grouped under each type whose id starts with "worker". The totals are created first with a
    /// "00.00%" placeholder and filled only after every item has been summed.
    /// </summary>
    public void SetGachaProbability(bool isOn)
    {
        if (!isOn)
            return;

        AudioSourceManager.Instance.PlaySoundClick();

        Utils.DestoryAllChildren(content);

        FileData.GachaData gachaData = DataManager.Instance.GetGachaDataById(gachaId);

        Transform titleFrame = Instantiate(AssetManager.Instance.GetPrefab("GachaContentTitleFrame"), content, false).transform;
        titleFrame.Find("TitleText").GetComponent<Text>().text = LanguageManager.GetText("worker_gacha_type_probability");

        System.Collections.Generic.Dictionary<string, Text> probabilityTexts = new System.Collections.Generic.Dictionary<string, Text>();
        probabilityTexts.Clear();
        System.Collections.Generic.List<FileData.GachaItemTypeData> gachaItemTypeList = DataManager.Instance.GetGachaItemTypeData();
        foreach (FileData.GachaItemTypeData gachaItemType in gachaItemTypeList)
        {
            Transform subFrame = Instantiate(AssetManager.Instance.GetPrefab("GachaContentFrame"), content, false).transform;
            subFrame.Find("ItemNameText").GetComponent<Text>().text = LanguageManager.GetText(gachaItemType.gacha_item_type_id);
            Text text = subFrame.Find("ProbabilityText").GetComponent<Text>();
            text.text = "00.00%";
            probabilityTexts.Add(gachaItemType.gacha_item_type_id, text);
        }

        titleFrame = Instantiate(AssetManager.Instance.GetPrefab("GachaContentTitleFrame"), content, false).transform;
        titleFrame.Find("TitleText").GetComponent<Text>().text = LanguageManager.GetText("worker_gacha_individual_probability");
        System.Collections.Generic.Dictionary<string, Transform> subTitleFrames = new System.Collections.Generic.Dictionary<string, Transform>();
        subTitleFrames.Clear();
        System.Collections.Generic.Dictionary<string, float> probabilityCheck = new System.Collections.Generic.Dictionary<string, float>();
        probabilityCheck.Clear();

        foreach (FileData.GachaItemTypeData gachaItemType in gachaItemTypeList)
        {
            if (gachaItemType.gacha_item_type_id.StartsWith("worker"))
            {
                Transform subTitleFrame = Instantiate(AssetManager.Instance.GetPrefab("GachaContentSubTitleFrame"), content, false).transform;
                subTitleFrame.Find("SubTitleText").GetComponent<Text>().text = LanguageManager.GetText(gachaItemType.gacha_item_type_id);

                subTitleFrames.Add(gachaItemType.gacha_item_type_id, subTitleFrame);
            }
            // Every type gets a running total starting at 0. Each item's item_type must be one of
            // the listed types, and worker types must also have a subtitle frame, or the
            // dictionary lookups below throw.
            probabilityCheck.Add(gachaItemType.gacha_item_type_id, 0);
        }

        System.Collections.Generic.List<FileData.GachaItemData> gachaItemList = gachaData.GachaItemData();
        foreach (FileData.GachaItemData item in gachaItemList)
        {
            probabilityCheck[item.item_type] += item.crate;
            if (item.item_type.StartsWith("worker"))
            {
                Transform subFrame = Instantiate(AssetManager.Instance.GetPrefab("GachaContentFrame"), subTitleFrames[item.item_type].Find("SubContent"), false).transform;
                subFrame.Find("ItemNameText").GetComponent<Text>().text = LanguageManager.GetName(item.itemId);
                // Pick-up items get a localized prefix and a configured color; crate is a
                // fraction, so 0.015 shows as "1.50%".
                if (item.pick_up)
                {
                    subFrame.Find("ProbabilityText").GetComponent<Text>().text = LanguageManager.GetText("worker_gacha_pickup") + " " + (item.crate * 100f).ToString("0.00") + "%";
                    subFrame.Find("ProbabilityText").GetComponent<Text>().color = ConfigManager.GetColor("color_social_action_pink");
                }
                else
                    subFrame.Find("ProbabilityText").GetComponent<Text>().text = (item.crate * 100f).ToString("0.00") + "%";
            }
        }

        foreach(FileData.GachaItemTypeData gachaItemType in gachaItemTypeList)
        {
            // Each total is the sum of its items' crates: items of 0.01 and 0.005 show "1.50%".
            probabilityTexts[gachaItemType.gacha_item_type_id].text = (probabilityCheck[gachaItemType.gacha_item_type_id] * 100f).ToString("0.00") + "%";
        }

        // Resets the scroll to the top after rebuilding.
        contentScroll.verticalNormalizedPosition = 1;
    }

    /// <summary>
    /// Shows a title and a single localized notice text, then scrolls to the top.
    /// </summary>
    public void SetGachaNotice(bool isOn)
    {
        if (!isOn)
            return;

        AudioSourceManager.Instance.PlaySoundClick();

        Utils.DestoryAllChildren(content);
        GameObject titleFrame = Instantiate(AssetManager.Instance.GetPrefab("GachaContentTitleFrame"), content, false);
        titleFrame.transform.Find("TitleText").GetComponent<Text>().text = LanguageManager.GetText("notice");

        GameObject subFrame = Instantiate(AssetManager.Instance.GetPrefab(("GachaNoticeText")), content, false);
        subFrame.GetComponent<Text>().text = LanguageManager.GetText("worker_gacha_notice");
        contentScroll.verticalNormalizedPosition = 1;
    }
}
