/*
 * Runs the appearance shop: a row of type tab buttons filters a list of purchasable item panels,
 * and a buy panel lets the player pick a quantity and send a purchase request. Start must create
 * both dictionaries before building the tabs, because SetAppearanceTypeList fills the button
 * dictionary and sets selectedType, which SetAppearanceShopList then reads. Switching tabs moves
 * the highlight and rebuilds the item list. The buy panel keeps the chosen appearance and count in
 * fields, and CancelBuy resets them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AppearanceShopUI : MonoBehaviour
{
    public Transform appearanceList;
    public Transform appearanceTypeList;
    /// <summary>
    /// Keyed by appearance type; Dictionary.Add throws if two type entries share a type id.
    /// </summary>
    private Dictionary<int, GameObject> appearanceTypeButtonList;
    /// <summary>
    /// Keyed by appearance id for the type currently shown, so a purchase completion can refresh
    /// the bought item's panel.
    /// </summary>
    private Dictionary<int, AppearanceEvent> appearanceShopItemList;

    private int selectedType;

    [Header("BuyPanel")]
    public GameObject buyPanel;
    public Text nameText;
    public Image appearanceImage;
    public Text buyCountText;
    public Text buyCountValueText;
    public Image socialCoinImage;
    public Text socialCoinText;
    public Text socialCoinValueText;
    private int buyCount;
    private FileData.AppearanceData appearanceTobuy;
    private Vector3 appearanceImageSize;

    // Use this for initialization
    void Start()
    {
        buyCount = 1;
        appearanceTypeButtonList = new Dictionary<int, GameObject>();
        appearanceShopItemList = new Dictionary<int, AppearanceEvent>();
        SetAppearanceTypeList();
        SetAppearanceShopList();
        // Read after the lists are built; SetBuyPanel compares sprite sizes against this original
        // image size.
        appearanceImageSize = appearanceImage.GetComponent<RectTransform>().sizeDelta;
    }

    private void SetAppearanceShopList()
    {
        // Fires Refresh unless the panel is already in its AppearanceShopPanelOn state.
        if (!GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("AppearanceShopPanelOn"))
        {
            GetComponent<Animator>().SetTrigger("Refresh");
        }
        DStore.Utils.DestoryAllChildren(appearanceList);
        GameObject appearanceItemPanel = AssetManager.Instance.GetPrefab("AppearanceShopItemPanel", string.Empty);
        appearanceShopItemList.Clear();
        Debug.Log("selectedType: " + selectedType);
        List<FileData.AppearanceData> appearanceDataList = DataManager.Instance.GetAppearancesByType(selectedType);
        // Starts at opposite extremes so the first item sets both values; with no items they stay
        // untouched and the scaling loop does nothing.
        float max = Single.MinValue, min = Single.MaxValue;
        foreach (FileData.AppearanceData appearanceData in appearanceDataList)
        {
            GameObject buttonObj = Instantiate(appearanceItemPanel, appearanceList, false);
            AppearanceEvent buttonScript = buttonObj.GetComponent<AppearanceEvent>();
            buttonScript.appearanceData = appearanceData;
            buttonScript.appearanceShopUI = this;
            buttonScript.SetVaryInformation();
            buttonScript.SetFixInfomation();
            appearanceShopItemList.Add(appearanceData.appearance_id, buttonScript);
            float size = buttonScript.GetSize();
            if (size > max)
                max = size;
            if (size < min)
                min = size;
        }
        // A second pass is needed because each panel's scale depends on the largest and smallest
        // sizes over the whole list.
        foreach (var appearanceObj in appearanceShopItemList)
        {
            appearanceObj.Value.SetScale(max, min);
        }
    }

    private void SetAppearanceTypeList()
    {
        DStore.Utils.DestoryAllChildren(appearanceTypeList);
        FileData.AppearanceTypeData[] typeDatas = DataManager.Instance.GetAppearanceTypeData();
        GameObject typeButton = AssetManager.Instance.GetPrefab("TypeButton", string.Empty);
        foreach (FileData.AppearanceTypeData _type in typeDatas)
        {
            GameObject button = Instantiate(typeButton, appearanceTypeList, false);
            button.transform.Find("TypeText").GetComponent<Text>().text = _type.type_name_ch + "";
            button.transform.Find("NewHintImage").gameObject.SetActive(false);
            button.transform.Find("LockImage").gameObject.SetActive(false);
            button.transform.Find("SelectNowImage").gameObject.SetActive(false);

            // The foreach variable is scoped per iteration, so each button switches to its own
            // type.
            button.GetComponent<Button>().onClick.AddListener(() =>
            {
                SwitchAppearanceType(_type.appearance_type);
            });
            appearanceTypeButtonList.Add(_type.appearance_type, button);
        }
        // Selects the first type by default, so the type data must contain at least one entry.
        selectedType = typeDatas[0].appearance_type;
        appearanceTypeButtonList[selectedType].GetComponent<Image>().sprite = AssetManager.Instance.GetImage("TabBtn");
        appearanceTypeButtonList[selectedType].transform.Find("SelectNowImage").gameObject.SetActive(true);
    }

    private void SwitchAppearanceType(int type)
    {
        appearanceTypeButtonList[selectedType].GetComponent<Image>().sprite = AssetManager.Instance.GetImage("TabNonBtn");
        appearanceTypeButtonList[selectedType].transform.Find("SelectNowImage").gameObject.SetActive(false);
        selectedType = type;
        Debug.Log("selectedType: " + selectedType);
        appearanceTypeButtonList[type].GetComponent<Image>().sprite = AssetManager.Instance.GetImage("TabBtn");
        appearanceTypeButtonList[type].transform.Find("SelectNowImage").gameObject.SetActive(true);
        SetAppearanceShopList();
    }
    #region Buy
    public void SetBuyPanel(FileData.AppearanceData appearanceData)
    {
        this.appearanceTobuy = appearanceData;
        buyPanel.SetActive(true);
        nameText.text = LanguageManager.GetName(appearanceData.appearance_id);
        Sprite sp = AssetManager.Instance.GetImage(appearanceData.picture);
        appearanceImage.sprite = sp;
        // The preview scale is the larger of the width and height ratios of 1.5 times the sprite
        // size to the image area, capped at 1. A 100x60 sprite in a 200x200 area gives max(0.75,
        // 0.45) = 0.75, while a 200x100 sprite gives 1.5, which is capped to 1.
        Vector3 spriteSize = sp.textureRect.size * 1.5f;
        float shrinkScale = Mathf.Min(1, Mathf.Max(spriteSize.x / appearanceImageSize.x, spriteSize.y / appearanceImageSize.y));
        appearanceImage.transform.localScale = new Vector3(shrinkScale, shrinkScale, shrinkScale);
        socialCoinImage.sprite = AssetManager.Instance.GetImage(LanguageManager.GetResourceImageName(appearanceData.cost_type));
        // buyCount is reset only in Start and CancelBuy, so a count left from an earlier completed
        // purchase carries into this panel.
        socialCoinValueText.text = (appearanceData.price * buyCount).ToString();
        socialCoinText.text = LanguageManager.GetName(appearanceTobuy.cost_type);
        buyCountValueText.text = buyCount.ToString();
        GetComponent<Animator>().SetTrigger("BuyPanel");
    }

    public void PlusBuyCount()
    {
        this.buyCount++;
        socialCoinValueText.text = (appearanceTobuy.price * buyCount).ToString();
        buyCountValueText.text = buyCount.ToString();
    }

    public void MinusBuyCount()
    {
        this.buyCount--;
        // Keeps the quantity at a minimum of one.
        if (buyCount <= 0)
        {
            buyCount = 1;
        }
        socialCoinValueText.text = (appearanceTobuy.price * buyCount).ToString();
        buyCountValueText.text = buyCount.ToString();
    }

    public void ConfirmToBuy()
    {
        Debug.Log("ConfirmToBuy");
        // Stops before any request when the player cannot pay price times quantity in the cost
        // resource.
        if (!UserManager.Instance.CheckResourceEnoughWithError(appearanceTobuy.cost_type, appearanceTobuy.price * buyCount, true))
        {
            Debug.Log("Resource Not Enough");
            return;
        }
        SimpleJSON.JSONNode jsonNode = SimpleJSON.JSON.Parse("{}");
        jsonNode["appearanceId"] = appearanceTobuy.appearance_id;
        jsonNode["buyCount"] = buyCount;
        var sendRequest = new AppearanceRequest();
        sendRequest.data = jsonNode.ToString();
        sendRequest.type = AppearanceRequest.RequestType.BUY_APPEARANCE;
        // Runs only after the server answers: it refreshes the bought item's panel, hides the buy
        // panel and shows a success message.
        sendRequest.SetCompleteAction(() =>
        {
            appearanceShopItemList[appearanceTobuy.appearance_id].SetVaryInformation();
            buyPanel.SetActive(false);
            UIManager.Instance.PopUpMessage(LanguageManager.GetText("purchase_succeed"));
        });
        DNetworkManager.Instance.PushRequest(sendRequest);
        DNetworkManager.Instance.StartSend();
    }

    public void CancelBuy()
    {
        this.buyCount = 1;
        this.appearanceTobuy = null;
        buyPanel.SetActive(false);
    }
    #endregion
}
