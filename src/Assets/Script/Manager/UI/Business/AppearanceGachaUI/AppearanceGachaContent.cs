/*
 * Lists the contents of one gacha pool: a row of type tabs on top and, below it, one card per pool
 * item showing picture, remaining/total count and rarity stars. gachaId must be set before
 * InitGachaContent, which builds the tabs and then the cards. Each tab click calls
 * SwitchAppearanceType, which moves the highlight and rebuilds the cards filtered by selectedType,
 * where 0 means all types. Remaining counts come from the player's pool when one exists; otherwise
 * every item is shown as full.
 */
using System.Collections.Generic;
using System.Linq;
using DStore;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class AppearanceGachaContentPanel : MonoBehaviour
{
    public int gachaId;
    public Transform appearanceContent;
    public Transform typePageContent;

    public ScrollRect contentScrollRect;

    /// <summary>
    /// Key of the highlighted tab in appearanceTypeButtonList. A value of 0 is the all-types tab
    /// and turns off filtering in SetAppearanceList.
    /// </summary>
    private int selectedType;
    /// <summary>
    /// Maps a type id (0 for all) to its tab button, so SwitchAppearanceType can swap the highlight
    /// sprites of the old and new tabs.
    /// </summary>
    private Dictionary<int,GameObject> appearanceTypeButtonList;

    public UIAction uiAction;
    public Animator generalUIAnimator;

    private void Awake()
    {
        this.uiAction.SetAction(delegate
        {
            this.generalUIAnimator.SetTrigger("OnTrigger");
        }, null);
        appearanceTypeButtonList = new Dictionary<int, GameObject>();
    }

    public void InitGachaContent()
    {
        SetTypePageList();
        SetAppearanceList();
    }

    private void SetTypePageList()
    {
        // Old tabs are destroyed and the map is cleared first, so re-initialising neither stacks
        // buttons nor hits duplicate keys in Add.
        Utils.DestoryAllChildren(typePageContent);
        appearanceTypeButtonList.Clear();
        GameObject buttonTemplate = Instantiate(AssetManager.Instance.GetPrefab("TypeButton"), typePageContent, false);
        buttonTemplate.transform.Find("TypeText").GetComponent<Text>().text = LanguageManager.GetText("shelfui_info_all");
        buttonTemplate.transform.Find("NewHintImage").gameObject.SetActive(false);
        buttonTemplate.transform.Find("LockImage").gameObject.SetActive(false);
        buttonTemplate.transform.Find("SelectNowImage").gameObject.SetActive(false);
        buttonTemplate.GetComponent<Button>().onClick.AddListener(delegate 
        {
            SwitchAppearanceType(0);
        });
        appearanceTypeButtonList.Add(0,buttonTemplate);
        FileData.AppearanceTypeData[] typeList = DataManager.Instance.GetAppearanceTypeData();
        foreach (FileData.AppearanceTypeData _type in typeList)
        {
            // Only types used by at least one item of this gacha get a tab. Dictionary.Add throws
            // if the type table lists the same type twice.
            if (checkItemDataHasType(_type.appearance_type))
            {
                buttonTemplate = Instantiate(AssetManager.Instance.GetPrefab("TypeButton"), typePageContent, false);
                buttonTemplate.transform.Find("TypeText").GetComponent<Text>().text = LanguageManager.GetName(_type.appearance_type);
                buttonTemplate.transform.Find("NewHintImage").gameObject.SetActive(false);
                buttonTemplate.transform.Find("LockImage").gameObject.SetActive(false);
                buttonTemplate.transform.Find("SelectNowImage").gameObject.SetActive(false);
                buttonTemplate.GetComponent<Button>().onClick.AddListener(delegate
                {
                    SwitchAppearanceType(_type.appearance_type);
                });
                appearanceTypeButtonList.Add(_type.appearance_type, buttonTemplate);
                buttonTemplate = null;
            }
        }
        // The all tab is highlighted on every rebuild, so a filter chosen earlier is not carried
        // into a reopened panel.
        selectedType = 0;
        appearanceTypeButtonList[selectedType].GetComponent<Image>().sprite = AssetManager.Instance.GetImage("TabBtn");
        appearanceTypeButtonList[selectedType].transform.Find("SelectNowImage").gameObject.SetActive(true);
    }

    private void SetAppearanceList()
    {
        // The scroll position is reset to the top because the list is rebuilt from scratch.
        contentScrollRect.verticalNormalizedPosition = 1;
        Utils.DestoryAllChildren(appearanceContent);
        List<FileData.GachaItemData> itemDataList = DataManager.Instance.GetGachaDataById(gachaId).GachaItemData();
        List<AppearanceGachaRemain> remainDataList = new List<AppearanceGachaRemain>();

        //計算數量
        if (UserManager.Instance.PlayerGachaPool.GetPoolDataById(gachaId) != null)
        {
            List<int> poolContent = new List<int>();
            // The pool holds one content_id entry per unit still drawable, so the count of
            // matching entries is the item's remaining stock. For example, a pool of [7,7,9] gives
            // 2 for content 7 and 0 for an item that is not present.
            poolContent = UserManager.Instance.PlayerGachaPool.GetPoolDataById(gachaId).list;
            for (int i = 0; i < itemDataList.Count; i++)
            {
                FileData.AppearanceData itemData = DataManager.Instance.GetAppearanceDataById(itemDataList[i].itemId);
                var result = from id in poolContent
                             where id == itemDataList[i].content_id
                             select id;
                int count = result.ToList().Count;
                remainDataList.Add(new AppearanceGachaRemain { id = itemDataList[i].itemId, remain = count, total = itemDataList[i].total, rarity = itemData.rarity });
            }
        }
        else
        {
            // With no pool recorded for this gacha, each item is shown with remain equal to its
            // total.
            for (int i = 0; i < itemDataList.Count; i++)
            {
                FileData.AppearanceData itemData = DataManager.Instance.GetAppearanceDataById(itemDataList[i].itemId);
                remainDataList.Add(new AppearanceGachaRemain { id = itemDataList[i].itemId, remain = itemDataList[i].total, total = itemDataList[i].total, rarity = itemData.rarity });
            }
        }

        //質由高至低排序
        remainDataList = remainDataList.OrderByDescending(a => a.rarity).ToList();

        for (int i = 0; i < remainDataList.Count; i++)
        {
            FileData.AppearanceData itemData = DataManager.Instance.GetAppearanceDataById(remainDataList[i].id);
            // A card is made only when the item's type matches the selected tab, or when the all
            // tab (0) is selected.
            if(itemData.appearance_type == selectedType || selectedType == 0)
            {
                GameObject contentObject = Instantiate(AssetManager.Instance.GetPrefab("AppearanceGachaContentItem"), appearanceContent, false);
                Transform resultPanelItemTransform = contentObject.transform;
                Sprite image = AssetManager.Instance.GetImage(remainDataList[i].id);
                resultPanelItemTransform.Find("AppearancePicture").GetComponent<Image>().sprite = image;
                // Sprites under 220 wide and 200 high are set to native size so they are not
                // stretched to the slot; larger ones keep the prefab's size.
                if (image.rect.size.x < 220 && image.rect.size.y < 200)
                {
                    resultPanelItemTransform.Find("AppearancePicture").GetComponent<Image>().SetNativeSize();
                }
                resultPanelItemTransform.Find("AppearanceOwnText").GetComponent<Text>().text = LanguageManager.GetText("item_remaining", new string[] { remainDataList[i].remain.ToString(), remainDataList[i].total.ToString() });
                Transform starParent = resultPanelItemTransform.Find("Rarity");
                Utils.DestoryAllChildren(starParent);
                // Adds one star per rarity point, and rarities of 2 or less are tinted with the
                // low-rarity colour. For example, rarity 2 gives two tinted stars and rarity 4
                // gives four default stars.
                for (int j=0;j< itemData.rarity;++j)
                {
                    if (itemData.rarity <= 2)
                    {
                        Instantiate(AssetManager.Instance.GetPrefab("Star"), starParent,false).GetComponent<Image>().color = ConfigManager.GetColor("color_aapearance_low_rarity");
                    }
                    else
                    {
                        Instantiate(AssetManager.Instance.GetPrefab("Star"), starParent,false);
                    }
                }
                // Sold-out items get a grayscale picture and stars, plus the not-remain background
                // and text colours. This runs after the stars exist so that
                // GetComponentsInChildren finds them.
                if(remainDataList[i].remain==0)
                {
                    resultPanelItemTransform.Find("AppearancePicture").GetComponent<Image>().material = AssetManager.Instance.GetMaterial("GrayScaleEffect");
                    resultPanelItemTransform.GetComponent<Image>().color = ConfigManager.GetColor("color_appearance_gacha_not_remain_bg");
                    resultPanelItemTransform.Find("AppearanceOwnText").GetComponent<Text>().color = ConfigManager.GetColor("color_appearance_gacha_not_remain_text");
                    Image[] images = resultPanelItemTransform.Find("Rarity").GetComponentsInChildren<Image>();
                    foreach(Image starImage in images)
                    {
                        starImage.material = AssetManager.Instance.GetMaterial("GrayScaleEffect");
                    }
                }
            }
        }
    }

    private void SwitchAppearanceType(int type)
    {
        // The old tab is reset before selectedType changes. The new type must already be a key in
        // the map, which holds for the types built by SetTypePageList.
        appearanceTypeButtonList[selectedType].GetComponent<Image>().sprite = AssetManager.Instance.GetImage("TabNonBtn");
        appearanceTypeButtonList[selectedType].transform.Find("SelectNowImage").gameObject.SetActive(false);
        selectedType = type;
        Debug.Log("selectedType: " + selectedType);
        appearanceTypeButtonList[type].GetComponent<Image>().sprite = AssetManager.Instance.GetImage("TabBtn");
        appearanceTypeButtonList[type].transform.Find("SelectNowImage").gameObject.SetActive(true);
        SetAppearanceList();
    }

    private bool checkItemDataHasType(int type)
    {
        // Scans the whole item list on every call, so SetTypePageList makes one full scan per
        // entry in the type table.
        List<FileData.GachaItemData> itemDataList = DataManager.Instance.GetGachaDataById(gachaId).GachaItemData();
        for (int i = 0;i<itemDataList.Count;++i)
        {
            if(DataManager.Instance.GetAppearanceDataById(itemDataList[i].itemId).appearance_type == type)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Per-item snapshot used to sort by rarity and fill the cards. id is the appearance item id
    /// used for data and sprite lookups.
    /// </summary>
    private struct AppearanceGachaRemain
    {
        public int id;
        public int remain;
        public int rarity;
        public int total;
    }
}
