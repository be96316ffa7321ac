/*
 * Lets the player split a number of gift box openings among the box's content options and send the
 * choice to the server. InitData stores the box id and count, fills the header, and InitList
 * builds one SelectGiftItem per content id. Tapping an option selects it and adds 1, and the step,
 * max and min controls all go through AddNumber, which clamps. selectCountDict and totalSelect
 * stay in step, so totalSelect is the sum of the counts and never above num. ClickConfirm posts
 * only once every opening is allocated.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using SimpleJSON;


// 選擇禮包列表
public class SelectGiftPanel : MonoBehaviour
{
    [Header("Use Item")]
    public Image usedIamge;
    public Text usedNameText;
    public Text usedNumText;
    public ScrollRect scrollview;

    [Header("Select Amount")]
    public Text minText;
    public Text numberText;
    public Text maxText;

    [Header("Bottom")]
    public Text leftText;
    public Text confirmText;

    private int itemId;
    private int num;
    private Dictionary<int, int> selectCountDict;  // 每個選項已選數量
    private int totalSelect = 0;    // 總共選擇數量

    private SelectGiftItem selectItem;  // 目前選擇的物品
    private System.Action _callback;
    void Awake()
    {
        minText.text = LanguageManager.GetText("minimun");
        maxText.text = LanguageManager.GetText("maximum");
        confirmText.text = LanguageManager.GetText("popupui_buttoninfo_yes");
    }

    // 初始化
    public void InitData(int _itemId, int _num, System.Action callback = null)
    {
        itemId = _itemId;
        num = _num;
        _callback = callback;
        FileData.MaterialData materialData = DataManager.Instance.GetMaterialData(itemId);

        usedIamge.sprite = AssetManager.Instance.GetImage(itemId);
        usedNameText.text = LanguageManager.GetName(itemId);
        usedNumText.text = LanguageManager.GetText("own_number", UserManager.Instance.GetOwnQuantity(itemId).ToString());
        
        numberText.text = "0";

        UpdateLeftText();
        InitList();
    }

    // 初始化List
    private void InitList()
    {
        // 清除物品
        RallaLin.Utils.DestoryAllChildren(scrollview.content);
        // Rebuilding resets all counts, so calling InitData again starts a fresh selection.
        selectCountDict = new Dictionary<int, int>();
        totalSelect = 0;

        FileData.MaterialData materialData = DataManager.Instance.GetMaterialData(itemId);
        GameObject itemPrefab = AssetManager.Instance.GetPrefab("SelectGiftItem");
        foreach (int contentId in materialData.content)
        {
            // 預防選項物品本身不存在
            if (DataManager.Instance.GetMaterialData(contentId) == null)
                continue;
            
            GameObject itemObj = GameObject.Instantiate(itemPrefab, scrollview.content);
            Button itemBtn = itemObj.transform.Find("SelectButton").GetComponent<Button>();

            SelectGiftItem script = itemObj.GetComponent<SelectGiftItem>();
            script.InitData(contentId, itemId);

            // Dictionary.Add throws if the content list repeats an id, so content ids must be
            // unique.
            selectCountDict.Add(contentId, 0); // 加入選擇紀錄

            itemBtn.onClick.AddListener(() =>
            {
                script.selectFrameObj.SetActive(true);

                if (selectItem != null && selectItem != script)
                    selectItem.selectFrameObj.SetActive(false);
                selectItem = script;

                // Shows this option's count before AddNumber(1) adds one to it and refreshes the
                // text.
                numberText.text = selectCountDict[selectItem.itemId].ToString();
                AddNumber(1);
            });
        }
    }

    // 更新剩餘文字
    private void UpdateLeftText()
    {
        leftText.text = LanguageManager.GetText("select_gift_left", (num - totalSelect).ToString());
    }

    // 點擊開啟禮包
    public void ClickConfirm()
    {
        // Confirm requires exactly num picks; if any are left, a message is shown and nothing is
        // sent.
        if ((num - totalSelect) != 0)
        {
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("select_has_not_choose"));
            UIManager.Instance.PopUpCheckMessage();
            return;
        }

        JSONNode para = new JSONObject();
        para["used_id"] = itemId;

        para["select_array"] = new JSONArray();
        // Only options with a positive count go into select_array, each as [contentId, count].
        foreach (var dataPiece in selectCountDict)
        {
            if(dataPiece.Value > 0)
            {
                JSONArray dataArray = new JSONArray();
                dataArray[0] = dataPiece.Key;
                dataArray[1] = dataPiece.Value;

                para["select_array"].Add(dataArray);
            }
        }

        GeneralPostRequest request = new GeneralPostRequest("game/player/openSelectGift", para.ToString());
        // On success the panel is closed and the caller's callback runs, then ShowGetItem is
        // called with a callback that calls ShowSelectGift with no arguments.
        request.SetCompleteAction(() => {
            UIManager.Instance.DestroyPanel("SelectGiftPanel");
            if (_callback != null)
                _callback();
            UIManager.Instance.ShowGetItem(false, () =>{
                UIManager.Instance.ShowSelectGift();
            });
        });

        DNetworkManager.Instance.PushRequest(request).StartSend();
    }

    // 新增選取數量
    public void AddNumber(int count)
    {
        // Without a selected option, nothing changes.
        if (selectItem != null)
        {
            // 當增加的數量超過總物品時
            if (totalSelect + count > num)
            {
                // e.g. num 5, total 4, add 3: count becomes 1.
                count = num - totalSelect;
            }

            int nowCount = selectCountDict[selectItem.itemId];

            // 當減少時造成負數時
            if (nowCount + count < 0)
                count = -nowCount;

            selectCountDict[selectItem.itemId] += count;
            totalSelect += count;

            selectItem.UpdateNumber(selectCountDict[selectItem.itemId]);
            numberText.text = selectCountDict[selectItem.itemId].ToString();

            UpdateLeftText();
        }
    }

    // 增加至最大數量
    public void MaxNumber()
    {
        if (selectItem != null)
        {
            // Asks for num minus this option's count and lets AddNumber clamp it to what is left:
            // num 5, this option 1, others 2 gives a request of 4 cut to 2, so this option reaches
            // 3.
            AddNumber(num - selectCountDict[selectItem.itemId]);
        }
    }

    // 清除至最小數量
    public void MinNumber()
    {
        if (selectItem != null)
        {
            // Subtracting its own count brings the option to 0 and returns those picks to the
            // remaining total.
            AddNumber(-selectCountDict[selectItem.itemId]);
        }
    }

    // 關閉禮包選取
    public void ClosePanel()
    {
        UIManager.Instance.DestroyPanel("SelectGiftPanel");
    }
}
