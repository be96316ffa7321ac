/*
 * Drives the appearance-arrangement screen: one tab per owned appearance type, a stock list of the
 * owned items for the selected tab, and buttons that pass zoom, flip, remove, clear, recover and
 * save actions to the scene's AppearanceArrange component. Opening the panel through UIAction
 * hides the main resource and appearance panels, builds the tabs and then the stock list, and
 * installs CheckModify as the return action. Closing switches arrange mode off, reloads
 * arrangement 0 and restores those panels. Numbered archive slots are handled by ArrangeSavePanel,
 * which calls back SaveArchive and LoadArchive.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using RallaLin;
using static FileData;
using static GameData;

public class ArrangeUI : MonoBehaviour
{
    public Transform appearanceTypeList;

    public RectTransform appearanceStock;

    public GameObject[] saveButton;

    public GameObject appearanceScrollView;

    public Button saveArchiveButton;

    public Button loadArchiveButton;

    public Button zoomInButton;

    public Button zoomOutButton;
    public GameObject screenshotButton;
    public Camera appearanceCamera;

    [Header("LanguageText")]
    public Text removeText;
    public Text saveText;
    public Text arrangeText;
    public Text placeholderText;
    public Text saveArchiveText;
    public Text loadArchiveText;

    public Image zoomOutImage;
    public Image zoomInImage;

    private AppearanceArrange appearanceArrange;
    private GameObject appearancePanel;
    private GameObject mainUIResourcePanel;
    private Vector3 initPos;

    /// <summary>
    /// Tab buttons keyed by appearance type; SwitchAppearanceType looks up both the old and the new
    /// selectedType here.
    /// </summary>
    private Dictionary<int, GameObject> appearanceTypeButtonList;
    /// <summary>
    /// Holds one stock item per appearance_id; owned copies of the same appearance share it and add
    /// their ids to its arrangement_ids.
    /// </summary>
    private Dictionary<int, OwnAppearanceEvent> appearanceItemList;

    /// <summary>
    /// Zero means no type is selected, as set in SetApperanceTypeList.
    /// </summary>
    private int selectedType;
    private bool sizeVisible;

    /// <summary>
    /// All five tables have five entries, one per zoom step; UpdateZoomButtonState bounds
    /// AppearanceArrange.cameraScale by the lengths of scaleList and cameraPosYList.
    /// </summary>
    public static float[] scaleList = { 6.4f, 8f, 9.6f, 11.2f, 12.8f };

    public static float[] cameraPosYArrangeList
        = { -2f, -1.65f, -1.3f, -0.95f, -0.6f };

    public static float[] cameraPosYList
        = { 0f, 0.8f, 1.6f, 2.4f, 3.2f };

    public static float[] picturePosYList 
        = { 120f, 73.75f, 27.5f, -18.75f, -65f };

    public static float[] socialPicturePosYList 
        = { 660f, 462.5f, 125f, -5f, -130f };

    public Transform sizeStock;

    private void Awake()
    {
        // GameObject.Find only returns active objects, so AppearanceManager, AppearanceCamera,
        // AppearancePanel and MainResourcePanel must be active when this panel wakes.
        appearanceArrange = GameObject.Find("AppearanceManager").GetComponent<AppearanceArrange>();
        appearanceCamera = GameObject.Find("AppearanceCamera").GetComponent<Camera>();
        appearancePanel = GameObject.Find("AppearancePanel");
        mainUIResourcePanel = GameObject.Find("MainResourcePanel");
        // Saved once here so the close action can put the resource panel back where it started.
        initPos = mainUIResourcePanel.transform.localPosition;
        appearanceTypeButtonList = new Dictionary<int, GameObject>();
        appearanceItemList = new Dictionary<int, OwnAppearanceEvent>();
        sizeVisible = false;
        appearanceArrange.appearanceStock = appearanceStock;

        this.GetComponent<UIAction>().SetAction(() => {
            // Shifts the resource panel 100000 units up instead of deactivating it; the close
            // action restores initPos.
            mainUIResourcePanel.transform.localPosition = new Vector3(initPos.x, initPos.y + 100000, initPos.z);
            appearancePanel.SetActive(false);
            // Must run before SetAppearanceList, which lists the items for the selectedType chosen
            // here.
            SetApperanceTypeList();
            SetAppearanceList();
            GetComponent<Animator>().SetTrigger("OnTrigger");
            UIManager.Instance.SetReturnButtonAction(CheckModify, LanguageManager.GetText("completed"), false);
            appearanceArrange.CheckPreviousArrange();
        }, () => {
            // Leaving the screen reloads arrangement 0, the entry that ArrangeSavePanel never
            // binds to a numbered button.
            appearanceArrange.SwitchArrangeMode(false);
            appearanceArrange.LoadArrangements(0);
            mainUIResourcePanel.transform.localPosition = initPos;
            appearancePanel.SetActive(true);
            UIManager.Instance.SetReturnButtonAction(null, LanguageManager.GetText("return"), true);
        });
    }

    public void CheckModify()
    {
        // A count of -1 blocks leaving and shows error 91103; Finish blocks on 0 instead.
        if (AppearanceArrange.appearanceOnScreenCount == -1)
        {
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetErrorMessage(91103));
            UIManager.Instance.PopUpMessage();
            return;
        }

        UIManager.Instance.SetReturnActionOnce(true); // set first
        // With unsaved changes the player must choose: the first callback saves, and the second
        // discards the temporary save and leaves the panel.
        if (appearanceArrange.HasModify)
        {
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("appearance_return_check"));
            UIManager.Instance.PopUpConfirmMessage(() => {
                appearanceArrange.ClearTempSave();
                SaveArrangements();
            }, () => {
                appearanceArrange.ClearTempSave();
                UIManager.Instance.ReturnPanel(true);
            }, string.Empty, string.Empty);
        }
        else
        {
            appearanceArrange.ClearTempSave();
            UIManager.Instance.ReturnPanel(true);
        }
        // Runs as soon as the confirm box is shown, before the player answers it.
        appearanceArrange.ClearRecover();
    }

    public void ClickSave()
    {
        var _go = UIManager.Instance.ShowPanelOnTop("ArrangeSavePanel", string.Empty);
        var panel = _go.GetComponent<ArrangeSavePanel>();
        panel.InitButtonAction(SaveArchive, LoadArchive);
    }

    public void Finish()
    {
        // Finishing with no appearance on screen shows error 91103 and leaves the return button
        // unchanged.
        if (AppearanceArrange.appearanceOnScreenCount == 0)
        {
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetErrorMessage(91103));
            UIManager.Instance.PopUpMessage();
            return;
        }
        // Clears the custom return action before saving; the selection and recover state are
        // cleared after the save.
        UIManager.Instance.SetReturnButtonAction(null, string.Empty, true);
        SaveArrangements();
        appearanceArrange.UnSelect();
        appearanceArrange.ClearRecover();
    }

    private void SetApperanceTypeList()
    {
        appearanceTypeButtonList.Clear();
        Utils.DestoryAllChildren(this.appearanceTypeList);
        var appearanceTypeList = UserManager.Instance.GetOwnAppearnceTypeList();
        // 一般飾品のみ
        selectedType = 0;
        foreach (var _type in appearanceTypeList)
        {
            // Types 850000 and 854000 get no tab; the first remaining type, in list order, becomes
            // selected.
            if (_type == 850000 || _type == 854000)
                continue;
            if (selectedType == 0)
                selectedType = _type;
            InitTypeButton(_type, string.Empty, LanguageManager.GetName(_type), () =>
            {
                SwitchAppearanceType(_type);
            });
        }
        // If every type was skipped, selectedType stays 0, no tab is highlighted, and
        // SetAppearanceList then queries type 0.
        if (selectedType != 0)
        {
            appearanceTypeButtonList[selectedType].GetComponent<Image>().sprite = AssetManager.Instance.GetImage("TabBtn");
            appearanceTypeButtonList[selectedType].transform.Find("SelectNowImage").gameObject.SetActive(true);
        }
    }

    private void InitTypeButton(int type, string spriteName, string name, UnityAction action)
    {
        var prefab = AssetManager.Instance.GetPrefab("TypeButton", string.Empty);
        GameObject _go = Instantiate(prefab, appearanceTypeList, false);
        _go.name = "AppearanceBtn_" + type.ToString();

        var buttonText = _go.transform.Find("TypeText").GetComponent<Text>();

        buttonText.text = name;

        _go.transform.Find("NewHintImage").gameObject.SetActive(false);
        _go.transform.Find("LockImage").gameObject.SetActive(false);
        _go.transform.Find("SelectNowImage").gameObject.SetActive(false);

        _go.GetComponent<Button>().onClick.AddListener(action);

        // Dictionary.Add throws on a repeated key, so the type list must not contain the same type
        // twice.
        appearanceTypeButtonList.Add(type, _go);
    }

    public void ZoomIn()
    {
        appearanceArrange.ZoomIn();
        UpdateZoomButtonState();
    }

    public void ZoomOut()
    {
        appearanceArrange.ZoomOut();
        UpdateZoomButtonState();
    }

    private void SetAppearanceList()
    {
        appearanceItemList.Clear();
        Utils.DestoryAllChildren(appearanceStock);
        var prefab = AssetManager.Instance.GetPrefab("AppearanceItemPanel", string.Empty);
        var ownAppearanceList = UserManager.Instance.GetOwnAppearanceByType(selectedType);
        Vector3 frameSize = Vector3.zero;
        foreach (var ownAppearance in ownAppearanceList)
        {
            // Groups owned entries by appearance. Example: entries (id 5, arr 1), (id 5, arr 2)
            // and (id 7, arr 3) give two items: id 5 with arrangement_ids [1, 2] and id 7 with
            // [3].
            if (!appearanceItemList.ContainsKey(ownAppearance.appearance_id))
            {
                GameObject _go = Instantiate(prefab, appearanceStock, false);
                _go.name = "AppearanceItem_" + ownAppearance.appearance_id;
                var eventScript = _go.GetComponent<OwnAppearanceEvent>();
                eventScript.appearance_id = ownAppearance.appearance_id;
                eventScript.arrangement_ids.Add(ownAppearance.arrangement_id);
                eventScript.arrangeUI = this;
                eventScript.SetFixInformation();
                eventScript.scrollViewContainer = appearanceScrollView;
                appearanceItemList.Add(ownAppearance.appearance_id, eventScript);
                // The frame size is taken from the first item created, since every item comes from
                // the same prefab.
                if (Vector3.Distance(frameSize, Vector3.zero) < 0.1f)
                {
                    frameSize = eventScript.GetComponent<RectTransform>().sizeDelta;
                }
            }
            else
            {
                var eventScript = appearanceItemList[ownAppearance.appearance_id];
                eventScript.arrangement_ids.Add(ownAppearance.arrangement_id);
            }
        }
        Debug.Log("frameSize : " + frameSize);

        float maxSize = float.MinValue;
        float minSize = float.MaxValue;

        // The size bounds come from all appearances of this type in the data tables, not only the
        // owned ones; sprites that fail to load are skipped.
        var appearanceDatas = DataManager.Instance.GetAppearancesByType(selectedType);
        foreach (var appearanceData in appearanceDatas)
        {
            var image = AssetManager.Instance.GetImage(appearanceData.picture);
            if (image == null)
                continue;
            // Picks the side that limits the fit inside the frame and keeps its pixel length.
            // Example: a 100×100 frame and a 200×50 sprite give ratios 2 and 0.5, so size is 200.
            float size = image.textureRect.size.x / frameSize.x > image.textureRect.size.y / frameSize.y
                ? image.textureRect.size.x : image.textureRect.size.y;
            if (size > maxSize)
                maxSize = size;
            if (size < minSize)
                minSize = size;
        }
        Debug.Log("maxSize : " + maxSize + ", minSize : " + minSize);
        // If no sprite loaded, maxSize and minSize are still float.MinValue and float.MaxValue
        // when they are passed to SetScale.
        foreach (var item in appearanceItemList)
        {
            item.Value.SetScale(maxSize, minSize);
            item.Value.SetVaryInformation();
        }
    }

    private void SwitchAppearanceType(int type)
    {
        // Replays the Refresh animation, moves the tab highlight from the old selection to the new
        // one, then rebuilds the stock list for the new type.
        GetComponent<Animator>().SetTrigger("Refresh");
        appearanceTypeButtonList[selectedType].GetComponent<Image>().sprite = AssetManager.Instance.GetImage("TabNonBtn");
        appearanceTypeButtonList[selectedType].transform.Find("SelectNowImage").gameObject.SetActive(false);

        selectedType = type;
        Debug.Log("selectedType: " + selectedType);

        appearanceTypeButtonList[type].GetComponent<Image>().sprite = AssetManager.Instance.GetImage("TabBtn");
        appearanceTypeButtonList[type].transform.Find("SelectNowImage").gameObject.SetActive(true);

        SetAppearanceList();
    }

    public void UpdateZoomButtonState()
    {
        // With five entries in each table, the zoom-out icon dims at cameraScale 4 and the zoom-in
        // icon dims at 0; between those values both stay white.
        if (appearanceArrange.cameraScale + 1 >= scaleList.Length
            || appearanceArrange.cameraScale + 1 >= cameraPosYList.Length)
        {
            zoomOutImage.color = new Color(0.7f, 0.7f, 0.7f);
        }
        else
        {
            zoomOutImage.color = Color.white;
        }
        if (appearanceArrange.cameraScale - 1 < 0)
        {
            zoomInImage.color = new Color(0.7f, 0.7f, 0.7f);
        }
        else
        {
            zoomInImage.color = Color.white;
        }
    }

    public void RefreshAppearanceItem()
    {
        // Called after ClearAll and LoadArchive so that every stock item redraws its variable
        // information.
        foreach (var item in appearanceItemList.Values)
        {
            item.SetVaryInformation();
        }
    }

    public void Recover()
    {
        appearanceArrange.Recover();
    }

    public void ClearAll()
    {
        // The clear happens only in the confirm callback, followed by a refresh of every stock
        // item.
        UIManager.Instance.PushCommonBox(LanguageManager.GetText("appearance_clear_all"), () =>
        {
            appearanceArrange.ClearAllAppearance();
            RefreshAppearanceItem();
        }, string.Empty);
    }

    public void FlipAppearance()
    {
        appearanceArrange.FlipAppearance();
    }

    public void SaveArrangements()
    {
        appearanceArrange.SaveArrangements();
    }

    public void RemoveAppearance()
    {
        if (appearanceArrange.selectedObject != null)
        {
            // The id is read before RemoveAppearance so the matching stock item can be refreshed
            // afterwards; only that one item is updated.
            var appearanceId = appearanceArrange.selectedObject.appearancId;
            appearanceArrange.RemoveAppearance();
            if (appearanceItemList.ContainsKey(appearanceId))
                appearanceItemList[appearanceId].SetVaryInformation();
        }
    }

    public void LoadArchive(int number)
    {
        var save = UserManager.Instance.GetArrangeSaveByNumber(number);

        // An empty slot loads nothing and leaves both save panels open, but the stock items are
        // refreshed either way.
        if (save != null)
        {
            appearanceArrange.LoadArrangements(number);
            UIManager.Instance.DestroyPanel("ArrangeSavePanel");
            UIManager.Instance.DestroyPanel("ArrangeArchivePanel");
        }

        RefreshAppearanceItem();
    }

    public void SaveArchive(int number)
    {
        Debug.Log("SaveArchive: " + number);
        // Saving closes both the slot list and the slot dialog.
        appearanceArrange.SaveArchive(number);
        UIManager.Instance.DestroyPanel("ArrangeSavePanel");
        UIManager.Instance.DestroyPanel("ArrangeArchivePanel");
    }
}
