/*
 * Drives the shelf catalogue panel: a row of type tab buttons and a list of ShelfItemPanel
 * entries, one for each shelf definition from DataManager that matches the selected tab.
 * SwitchShelfType moves the highlight from the old tab to the new one and rebuilds the list.
 * SetShelfPanelInfo sorts definitions by SortingScore and records each created entry in shelfDict
 * by shelf id, so UpdateShelfPanel can refresh them in place. Awake creates both dictionaries
 * before Start fills them. Each time the UI action fires, the panel selects the first tab key the
 * dictionary enumerates.
 */
using UnityEngine;
using UnityEngine.UI;
using static FileData;
using static GameData;
using DStore;
using System.Collections.Generic;
using System.Linq;

public class ShelfPanelManager : MonoBehaviour
{
    /// <summary>
    /// Key of the all-types tab; also the base value of the SortingScore for a single shelf.
    /// </summary>
    private const int ALL_SHELF_TAG = 100000;

    [Header("Panel")]
    public Transform shelfList;
    public Transform shelfTypeList;
    public ScrollRect typeScrollRect;
    public ScrollRect listScrollRect;
    public float scaleSize = 0.5f;
    private Dictionary<int, GameObject> shelfTypeButtonList;
    /// <summary>
    /// Must already be a key of shelfTypeButtonList when SwitchShelfType runs, because that method
    /// indexes the old tab first.
    /// </summary>
    private int selectedShelfType;
    private Dictionary<int, GameObject> shelfDict;

    [Header("Animation")]
    public UIAction uiAction;
    public Animator generalAnimator;

    void Awake()
    {
        shelfDict = new Dictionary<int, GameObject>();
        shelfTypeButtonList = new Dictionary<int, GameObject>();

        // On open, entries are refreshed and the panel jumps to the first enumerated tab; the loop
        // stops after one key.
        uiAction.SetAction(new System.Action(() =>
        {
            UpdateShelfPanel();
            generalAnimator.SetTrigger("OnTrigger");
            foreach (int i in shelfTypeButtonList.Keys)
            {
                SwitchShelfType(i);
                selectedShelfType = i;
                typeScrollRect.normalizedPosition = Vector2.zero;
                listScrollRect.normalizedPosition = Vector2.one;
                break;
            }
        })
        , () =>
        {
            UIManager.Instance.Notice();
        });

    }

    void Start()
    {
        // Tabs are built first because SwitchShelfType, which also rebuilds the list, indexes
        // them.
        SetShelfTypeList();
        SetShelfPanelInfo();
    }

    void OnEnable()
    {
        // Refreshes the existing entries whenever the panel is enabled; an empty dictionary does
        // nothing.
        if (shelfDict != null)
        {
            UpdateShelfPanel();
        }
    }

    /// <summary>
    /// Returns true as soon as any shelf definition passes CheckCreateOrUpgradeShelf or the
    /// stockpile holds anything, and false only when neither is the case.
    /// </summary>
    private bool CheckAllShelfCanBuild()
    {
        Dictionary<int, ShelfFileData> _shelfData = DataManager.Instance.GetShelfData();
        foreach (var shelf in _shelfData)
        {
            int shelfId = shelf.Key;
            if (UserManager.Instance.CheckCreateOrUpgradeShelf(shelfId))
            {
                return true;
            }
        }

        if (UserManager.Instance.PlacementData.stockpile.Count > 0)
            return true;

        return false;
    }

    /// <summary>
    /// Each tab starts with all its indicators hidden, and its click handler captures type;
    /// Dictionary.Add throws if the same type is added twice.
    /// </summary>
    private void InitShelfTypeButton(int type, string name)
    {
        GameObject shelfTypeItemPrefab = AssetManager.Instance.GetPrefab("TypeButton");
        GameObject newShelfTypeButton = Instantiate(shelfTypeItemPrefab, shelfTypeList, false);

        newShelfTypeButton.transform.Find("TypeText").GetComponent<Text>().text = name;
        newShelfTypeButton.transform.Find("NewHintImage").gameObject.SetActive(false);
        newShelfTypeButton.transform.Find("LockImage").gameObject.SetActive(false);
        newShelfTypeButton.transform.Find("SelectNowImage").gameObject.SetActive(false);

        newShelfTypeButton.GetComponent<Button>().onClick.AddListener(delegate { SwitchShelfType(type); });

        shelfTypeButtonList.Add(type, newShelfTypeButton);
    }

    private void InitShelfTypeButton(ShelfTypeData _type)
    {
        InitShelfTypeButton(_type.shelf_type, LanguageManager.GetName(_type.shelf_type));
    }

    private void SetShelfTypeList()
    {
        GameObject shelfTypeItemPrefab = AssetManager.Instance.GetPrefab("TypeButton");

        Utils.DestoryAllChildren(shelfTypeList);
        ShelfTypeData[] shelfTypeData = DataManager.Instance.GetShelfTypeData();

        InitShelfTypeButton(ALL_SHELF_TAG, LanguageManager.GetText("shelfui_info_all"));

        foreach (ShelfTypeData type in shelfTypeData)
        {
            if (type.shelf_type_code == "shelf")
                InitShelfTypeButton(type);
        }

        // Selects the first key enumerated. selectedShelfType is set first so that SwitchShelfType
        // un-highlights a key that exists.
        foreach (int type in shelfTypeButtonList.Keys)
        {
            selectedShelfType = type;
            SwitchShelfType(type);
            break;
        }
    }

    private void SetShelfPanelInfo()
    {
        Utils.DestoryAllChildren(shelfList);
        // Clearing is needed because the entries were just destroyed, and Add below throws on a
        // repeated shelf id.
        shelfDict.Clear();
        GameObject _shelfItemPanel = AssetManager.Instance.GetPrefab("ShelfItemPanel");
        Dictionary<int, ShelfFileData> _shelfData = DataManager.Instance.GetShelfData();
        List<ShelfFileData> sortedList = _shelfData.Values.ToList();
        sortedList.Sort(SortingScore);

        foreach (ShelfFileData _data in sortedList)
        {
            // A shelf is listed when its type matches the tab or, on the all tab, only when it has
            // a non-empty shelf_price.
            if (_data.shelf_type == selectedShelfType || (selectedShelfType == ALL_SHELF_TAG && !string.IsNullOrEmpty(_data.shelf_price)))
            {
                GameObject _newShelf = Instantiate(_shelfItemPanel, shelfList, false);
                _newShelf.name = "ShelfItemPanel_" + _data.shelf_id.ToString();
                _newShelf.GetComponent<ShelfEvent>().shelfData = _data;
                _newShelf.GetComponent<ShelfEvent>().SetVaryImfomation();
                shelfDict.Add(_data.shelf_id, _newShelf);
            }
        }

        listScrollRect.normalizedPosition = Vector2.one;
    }

    /// <summary>
    /// Ascending comparison of the two scores used by the sort.
    /// </summary>
    private int SortingScore(ShelfFileData x, ShelfFileData y)
    {
        int xValue = SortingScore(x);
        int yValue = SortingScore(y);

        return xValue - yValue;
    }

    /// <summary>
    /// The score starts at 100000. A shelf above the player's revenue_level adds its class plus
    /// 10000; an unlocked shelf with rarity above 1 adds its class plus rarity*1000; any other
    /// shelf adds its class. 50000 is subtracted when the level-1 materials are enough or a
    /// stockpiled copy exists. Example: an unlocked, ready shelf of class 3 and rarity 2 scores
    /// 100000+3+2000-50000 = 52003.
    /// </summary>
    private int SortingScore(ShelfFileData shelfData)
    {
        int score = ALL_SHELF_TAG;

        if (UserManager.Instance.PlayerBasicData.revenue_level < shelfData.shelf_class)
        {
            score += (shelfData.shelf_class) + 10000;
        }
        else
        if (shelfData.shelf_rarity > 1)
        {
            score += (shelfData.shelf_class) + (shelfData.shelf_rarity * 1000);
        }
        else
        {
            score += (shelfData.shelf_class);
        }

        bool enoughNeed = true;
        List<ShelfNeedData> shelfNeedData = shelfData.GetNeedData(1);
        for (int i = 0; i < shelfNeedData.Count; i++)
        {
            // The loop stops at the first missing material; an empty list leaves enoughNeed true.
            enoughNeed = UserManager.Instance.CheckResourceEnough(shelfNeedData[i].shelf_item, shelfNeedData[i].shelf_count, false);
            if (!enoughNeed)
                break;
        }

        // A stockpiled placement of this shelf counts as ready whatever the materials.
        if (UserManager.Instance.PlacementData.GetStockpilePlacementByShelfId(shelfData.shelf_id) != null)
        {
            enoughNeed = true;
        }

        if (enoughNeed)
        {
            score -= 50000;
        }

        return score;

    }

    private void SwitchShelfType(int type)
    {
        // The previous tab is un-highlighted before selectedShelfType is overwritten.
        shelfTypeButtonList[selectedShelfType].GetComponent<Image>().sprite = AssetManager.Instance.GetImage("TabNonBtn");
        shelfTypeButtonList[selectedShelfType].transform.Find("SelectNowImage").gameObject.SetActive(false);

        selectedShelfType = type;
        Debug.Log("selectedShelfType: " + selectedShelfType);
        shelfTypeButtonList[type].GetComponent<Image>().sprite = AssetManager.Instance.GetImage("TabBtn");
        shelfTypeButtonList[type].transform.Find("SelectNowImage").gameObject.SetActive(true);

        SetShelfPanelInfo();
    }

    /// <summary>
    /// Refreshes the existing entries in place, with no re-sorting or re-filtering.
    /// </summary>
    public void UpdateShelfPanel()
    {
        foreach (var shelf in shelfDict)
        {
            GameObject shelfItem = shelf.Value;
            ShelfEvent shelfEvent = shelfItem.GetComponent<ShelfEvent>();

            shelfEvent.UpdateNewItem();

            shelfEvent.SetVaryImfomation();
        }
    }
}
