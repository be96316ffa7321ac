/*
 * A single persistent MonoBehaviour that runs the game's screen interface. It creates panels from
 * prefabs and shows or hides them by moving them between a visible canvas and a hidden canvas. A
 * back-navigation stack decides which panel the return button closes. Modal boxes sit on a second
 * stack, and emptying that stack resumes the game timer. Queued popups show one at a time for a
 * fixed period. Reward and unlock boxes are chained through confirm callbacks, and chat messages
 * scroll through two marquees. Static events push resource totals to any listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Linq;

public class UIManager : MonoBehaviour
{
    /// <summary>
    /// The single live instance. The first UIManager to run Awake sets it, and any later copy
    /// destroys its own GameObject.
    /// </summary>
    static UIManager instance = null;
    /// <summary>
    /// Registered panels, keyed by GameObject name. An entry exists from CreatePanel or
    /// AddUIDictionary until DestroyPanel or DestroyAllPanel. TogglePanel and CheckPanelExist only
    /// see panels registered here.
    /// </summary>
    private Dictionary<string, GameObject> UIPanelDictionary;
    /// <summary>
    /// Holds the UIAction component of each registered panel that has one, under the same key, so
    /// showing or hiding that panel can run its open or close action.
    /// </summary>
    private Dictionary<string, UIAction> UIActionDict;
    /// <summary>
    /// Back-navigation stack. The top entry is the panel on screen. Entries below it are moved to
    /// hiddenCanvas after a delay and put back on showCanvas when they become the top again.
    /// </summary>
    private Stack<GameObject> openedUIStack;
    private MainUIScript mainScript;
    /// <summary>
    /// Modal boxes currently on TopCanvas. PopCommonBox destroys the top one and resumes the game
    /// timer once the stack is empty, so every push that pauses the timer needs a matching pop.
    /// </summary>
    private Stack<GameObject> commonBoxStack;
    /// <summary>
    /// Non-modal popup panels waiting for PopUpNoneCheckMessage. The head of the queue is the one
    /// currently on screen.
    /// </summary>
    private Queue<GameObject> popUpMessageQueue;
    /// <summary>
    /// Handle of the running PopUpNoneCheckMessage coroutine, or null when idle. It is checked
    /// before starting a runner so that only one drains the queue.
    /// </summary>
    private Coroutine messageCoroutine;
    /// <summary>
    /// Reward entries copied out of InfoManager. They are consumed from the front as each reward
    /// box is shown.
    /// </summary>
    private List<GameData.GetInfo> getInfo;
    /// <summary>
    /// Unlock ids copied out of InfoManager. PushUnlockCommonBox consumes them from the front.
    /// </summary>
    private List<int> unlockInfo;
    /// <summary>
    /// Snapshot of InfoManager's attack entries, shown one panel at a time by ShowBeAttackEvent.
    /// </summary>
    private List<int> beAttackedInfo;
    /// <summary>
    /// While hasReturnAction is true, ReturnPanel calls this handler instead of popping the panel
    /// stack. When bReturnActionOnce is set, the handler is cleared after one use.
    /// </summary>
    UnityAction returnAction;
    private bool bReturnActionOnce;
    private bool hasReturnAction;
    /// <summary>
    /// Set to true by CheckTouchUI. Only Awake assigns false.
    /// </summary>
    private bool touchOverUI;
    /// <summary>
    /// Items built by the Prepare methods wait here, parented to hiddenCanvas. The next
    /// PopUpMessage, PopUpCheckMessage or PopUpConfirmMessage moves all of them into its panel's
    /// PopUpContent and clears the list.
    /// </summary>
    private List<Transform> popUpList;
    /// <summary>
    /// Flat list of pairs: a gift id followed by its count. ShowSelectGift consumes two entries at
    /// a time.
    /// </summary>
    private List<int> selectGiftList;

    public GameObject mainUI;
    public GameObject returnButton;
    public Text returnButtonText;
    /// <summary>
    /// Panels under hiddenCanvas stay alive but out of view, showCanvas hosts the panel stack, and
    /// TopCanvas hosts boxes and popups drawn above both.
    /// </summary>
    public Transform hiddenCanvas;
    public Transform showCanvas;
    public Transform TopCanvas;
    public GameObject loadingPanel;
    public Text loadingText;
    public GameObject waitingPanel;
    /// <summary>
    /// Three independent waiting reasons. SetWaitingPanelActive keeps the waiting panel up while
    /// any one of them is true.
    /// </summary>
    private bool bWaitingPurchase;
    private bool bWaitingRequest;
    private bool bWaitingFirebase;
    public Text waitingText;
    public Camera uiCamera;
    /// <summary>
    /// Both masks are positioned once in Start from the device safe area.
    /// </summary>
    public RectTransform topMask;
    public RectTransform bottomMask;

    /// <summary>
    /// The events are static, so subscriptions belong to the class rather than to one instance.
    /// Each parameterless raiser computes its value from UserManager data, and each overload
    /// forwards the value it is given.
    /// </summary>
    public delegate void ChangeEvent();
    public delegate void ChangeLongEvent(long number);
    public static event ChangeLongEvent mainCoinChangeEvent;
    public void MainCoinChange()
    {
        // The raised coin value is coin plus pre_coin plus revenue_coin minus the offline earning.
        // For example, 1000 + 200 + 50 - 100 raises 1150.
        if (mainCoinChangeEvent != null)
            mainCoinChangeEvent(UserManager.Instance.PlayerBasicData.coin + UserManager.Instance.PlayerBasicData.pre_coin + UserManager.Instance.PlayerBasicData.revenue_coin - UserManager.Instance.PlayerOfflineData.earning);
    }
    public void MainCoinChange(long number)
    {
        if (mainCoinChangeEvent != null)
            mainCoinChangeEvent(number);
    }

    public delegate void ChangeIntEvent(int number);
    public static event ChangeIntEvent mainSoysauceChangeEvent;
    public void MainSoysauceChange()
    {
        if (mainSoysauceChangeEvent != null)
            mainSoysauceChangeEvent(UserManager.Instance.PlayerBasicData.free_soy_sauce + UserManager.Instance.PlayerBasicData.paid_soy_sauce);
    }
    public void MainSoysauceChange(int number)
    {
        if (mainSoysauceChangeEvent != null)
            mainSoysauceChangeEvent(number);
    }

    public static event ChangeIntEvent mainSocialPointChangeEvent;
    public void MainSocialPointChange()
    {
        if (mainSocialPointChangeEvent != null)
            mainSocialPointChangeEvent(UserManager.Instance.PlayerBasicData.social_coin);
    }
    public void MainSocialPointChange(int number)
    {
        if (mainSocialPointChangeEvent != null)
            mainSocialPointChangeEvent(number);
    }


    public static event ChangeIntEvent revenueChangeEvent;
    public void RevenueChange(int number)
    {
        if (revenueChangeEvent != null)
            revenueChangeEvent(number);
    }

    /// <summary>
    /// DestroyAllPanel clears this event. This class has no method that raises it.
    /// </summary>
    public static event ChangeIntEvent sheildChangeEvent;

    public static event ChangeEvent storeChangeEvent;
    public void StoreChange()
    {
        if (storeChangeEvent != null)
            storeChangeEvent();
    }

    public delegate void ChangeStringEvent(string id);
    

    public static event ChangeEvent noticeEvent;
    public void Notice()
    {
        if (noticeEvent != null)
            noticeEvent();
    }



    /// <summary>
    /// True once Awake has stored an instance.
    /// </summary>
    public static bool IsInit
    {
        get { return Instance != null; }
    }

    public static UIManager Instance
    {
        get { return instance; }
    }

    public UIManager()
    {
       
    }
    
    /// <summary>
    /// Only the first instance builds the collections and hides both marquee panels. Every
    /// collection is created here, which is why CheckPanelExist tolerates a null dictionary.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;

            mainScript = mainUI.GetComponent<MainUIScript>();
            UIPanelDictionary = new Dictionary<string, GameObject>();
            UIActionDict = new Dictionary<string, UIAction>();
            openedUIStack = new Stack<GameObject>();
            commonBoxStack = new Stack<GameObject>();
            popUpMessageQueue = new Queue<GameObject>();
            messageCoroutine = null;

            getInfo = new List<GameData.GetInfo>();
            unlockInfo = new List<int>();

            touchOverUI = false;
            popUpList = new List<Transform>();
            popUpList.Clear();
            selectGiftList = new List<int>();

            returnAction = null;
            hasReturnAction = false;
            bReturnActionOnce = true;

            bWaitingPurchase = false;
            bWaitingRequest = false;

            channelQueue = new Queue<GameData.ChatData>();
            broadcastQueue = new Queue<GameData.ChatData>();

            // Both marquees stay hidden until PushMarquee shows them. bChannelDisplay starts true,
            // so channel messages are accepted by default.
            channelPanel.SetActive(false);
            broadcastPanel.SetActive(false);
            bChannelDisplay = true;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }

        //set UIManager dont destroy on load
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Offsets the top and bottom masks by the safe-area insets, scaled from screen pixels to a
    /// 1280-unit reference height. Example: with Screen.height 2560, yMin 80 and yMax 2480, the
    /// bottom offset is 80/2560*1280 = 40 and the top offset is (2480-2560)/2560*1280 = -40.
    /// </summary>
    private void Start()
    {
        Rect safeArea = ScreenFitting.GetSafeArea();
        float number = (safeArea.yMin);
        float number2 = (safeArea.yMax - Screen.height);

        topMask.anchoredPosition = new Vector2(0, number2 / Screen.height * 1280);
        bottomMask.anchoredPosition = new Vector2(0, number / Screen.height * 1280);
    }

    public void LoadPrepareUI()
    {
    }

    public bool CheckPanelExist(string name)
    {
        if (UIPanelDictionary == null)
            return false;

        return UIPanelDictionary.ContainsKey(name);
    }

    /// <summary>
    /// Returns an empty string when no panel is on the back stack.
    /// </summary>
    public string GetTopPanelName()
    {
        if(openedUIStack.Count > 0)
        {
            return openedUIStack.Peek().name;
        }

        return string.Empty;
    }

    /// <summary>
    /// Instantiates the named prefab under the given canvas with worldPositionStays false, so the
    /// prefab's local layout is kept. The object is named changeName if given, otherwise the prefab
    /// name, and is then registered. If AssetManager has no prefab, it returns null with no side
    /// effects. Registration uses Dictionary.Add, so a second panel under a name already registered
    /// throws ArgumentException.
    /// </summary>
    public GameObject CreatePanel(string name, Transform canvas, string changeName)
    {
        if(AssetManager.Instance.GetPrefab(name, string.Empty) == null)
            return null;

        GameObject uiObject = Instantiate(AssetManager.Instance.GetPrefab(name, string.Empty), canvas, false);

        if (!string.IsNullOrEmpty(changeName))
            uiObject.name = changeName;
        else
            uiObject.name = name;

        Debug.Log("CreatePanel : " + uiObject);

        AddUIDictionary(uiObject.name, uiObject);
        return uiObject;
    }

    /// <summary>
    /// Registers the panel. If it carries a UIAction, the action is recorded and its open action
    /// runs immediately, so a freshly created panel counts as shown.
    /// </summary>
    public void AddUIDictionary(string name, GameObject _panel)
    {
        UIPanelDictionary.Add(name, _panel);

        if(_panel.GetComponent<UIAction>() != null)
        {
            UIActionDict.Add(name, _panel.GetComponent<UIAction>());
            UIAction(name, true);
        }
    }

    /// <summary>
    /// Shows or hides a registered panel by reparenting it between showCanvas and hiddenCanvas
    /// rather than calling SetActive, then runs its UIAction. For an unknown name it logs an error
    /// and returns null.
    /// </summary>
    public GameObject TogglePanel(string name, bool active)
    {
        if(CheckPanelExist(name))
        {
            if(active)
            {
                UIPanelDictionary[name].transform.SetParent(showCanvas);
            }
            else
            {
                UIPanelDictionary[name].transform.SetParent(hiddenCanvas);
            }
            
            UIAction(name, active);
            return UIPanelDictionary[name];
        }
        else
        {
            Debug.LogErrorFormat("TogglePanel [{0}] not found.", name);
            return null;
        }
    }

    /// <summary>
    /// Creates the panel on first use, or otherwise moves the existing one back onto showCanvas. It
    /// can then push the panel on the back stack and, in the STORE scene, switch the store camera
    /// off. ReturnPanel switches the camera back on.
    /// </summary>
    public GameObject ShowPanel(string name, bool PushReturnStack = true, bool closeStoreCamera = false)
    {
        GameObject result;

        if (!CheckPanelExist(name))
        {
            result = CreatePanel(name, showCanvas, string.Empty);
        }
        else
        {
            result = TogglePanel(name, true);
        }

        if(PushReturnStack)
            PushOpenedUIStack(name);

        if (closeStoreCamera && DSceneManager.Instance.CurrentScene == DSceneManager.SceneType.STORE)
        {
            DSceneManager.Instance.SetStoreCamera(false);
        }

        return result;
    }

    /// <summary>
    /// Always creates a new instance on TopCanvas and sets the marquee pause flag beforehand. These
    /// panels bypass the back stack and are removed with DestroyPanel. Since CreatePanel registers
    /// by name, opening the same name twice without a different changeName throws.
    /// </summary>
    public GameObject ShowPanelOnTop(string name, string changeName = "")
    {
        CheckPauseMarquee(name, true);
        GameObject result = CreatePanel(name, TopCanvas, changeName);

        return result;
    }

    /// <summary>
    /// A panel already in the stack is ignored. Pushing onto an empty stack hides the operate
    /// buttons. Pushing onto a non-empty stack schedules the old top to move to hiddenCanvas, so it
    /// stays visible for one more second.
    /// </summary>
    private void PushOpenedUIStack(string name)
    {
        Debug.Log("Push Panel: " + name);
        if (!openedUIStack.Contains(UIPanelDictionary[name]))
        {
            Debug.Log("open return btn");
            Debug.Log("openedUIStack.Count: " + openedUIStack.Count);
            if (openedUIStack.Count == 0)
            {
                mainScript.HideOperateButtonPanel();
            }

            if (openedUIStack.Count >= 1)
            {
                GameObject disappearObject = openedUIStack.Peek();
                StartCoroutine(DelayHidden(disappearObject));
                
            }

            openedUIStack.Push(UIPanelDictionary[name]);
        }
    }

    /// <summary>
    /// After one second, hides the panel only if it is no longer on top. Returning to it within
    /// that second therefore keeps it visible.
    /// </summary>
    IEnumerator DelayHidden(GameObject delayToHiddenPanel)
    {
        yield return new WaitForSeconds(1f);
        if(openedUIStack.Peek() != delayToHiddenPanel)
        {
            delayToHiddenPanel.transform.SetParent(hiddenCanvas);
        }
    }

    /// <summary>
    /// Precondition: the stack is not empty, because Peek runs before the count check. With two or
    /// more entries, it pops the top and puts the newly exposed panel back on showCanvas. Popping
    /// the last entry shows the operate buttons when anim is true. The caller is responsible for
    /// hiding the returned panel.
    /// </summary>
    private GameObject PopOpenedUIStack(bool anim = true)
    {
        Debug.Log("Pop Panel: " + openedUIStack.Peek().name);
        if (openedUIStack.Count > 1)
        {
            GameObject res = openedUIStack.Pop();

            openedUIStack.Peek().transform.SetParent(showCanvas);

            return res;
        }
        else
        {
            if (openedUIStack.Count <= 1 && anim)
                mainScript.ShowOperateButtonPanel();

            return openedUIStack.Pop();
        }
    }

    /// <summary>
    /// CheckPauseMarquee with false resets pauseMarquee for every name. The panel is destroyed and
    /// unregistered, but any reference to it on openedUIStack is left in place.
    /// </summary>
    public void DestroyPanel(string name)
    {
        Debug.Log("DestroyPanel : " + name);
        CheckPauseMarquee(name, false);
        if (CheckPanelExist(name))
        {
            if (UIPanelDictionary.ContainsKey(name))
            {
                Destroy(UIPanelDictionary[name]);
                UIPanelDictionary.Remove(name);
            }

            if (UIActionDict.ContainsKey(name))
            {
                UIActionDict.Remove(name);
            }
        }
    }

    /// <summary>
    /// Only WorkerGachaResultPanel takes the given value. Every other name resets pauseMarquee to
    /// false, so opening any other top panel resumes a paused marquee.
    /// </summary>
    public void CheckPauseMarquee(string name, bool set)
    {
        switch (name)
        {
            case "WorkerGachaResultPanel":
                pauseMarquee = set;
                break;
            default:
                pauseMarquee = false;
                break;
        }
    }

    /// <summary>
    /// Destroys every registered panel and clears both dictionaries. It drops all subscribers of
    /// the revenue, sheild and store events, while the coin, soy sauce, social point and notice
    /// events keep theirs. openedUIStack and commonBoxStack are not touched.
    /// </summary>
    public void DestroyAllPanel()
    {
        foreach(GameObject panel in UIPanelDictionary.Values)
        {
            Destroy(panel);
        }

        UIPanelDictionary.Clear();
        UIActionDict.Clear();

        revenueChangeEvent = null;
        sheildChangeEvent = null;
        storeChangeEvent = null;
    }

    public void ClearReturnAction()
    {
        hasReturnAction = false;
        bReturnActionOnce = true;
        returnAction = null;
    }

    public void SetReturnActionOnce(bool b)
    {
        bReturnActionOnce = b;
    }

    /// <summary>
    /// A custom return action takes precedence over the panel stack. For a one-shot action, the
    /// flag is cleared before the call, so a ReturnPanel made from inside the handler falls through
    /// to the stack. Afterwards the action is fully cleared if bReturnActionOnce is still true,
    /// which also discards any one-shot action the handler installed.
    /// </summary>
    public void ReturnPanel(bool anim = true)
    {
        if(hasReturnAction)
        {
            if (bReturnActionOnce)
                hasReturnAction = false;

            returnAction();

            if (bReturnActionOnce)
                ClearReturnAction();

        }
        else if(openedUIStack.Count > 0)
        {
            GameObject panel = PopOpenedUIStack(anim);

            // Undoes the camera switch that ShowPanel can make in the STORE scene.
            if(DSceneManager.Instance.CurrentScene == DSceneManager.SceneType.STORE)
            {
                DSceneManager.Instance.SetStoreCamera(true);
            }

            TogglePanel(panel.name, false);
        }
    }

    /// <summary>
    /// Pops and hides every stacked panel in turn. The last pop shows the operate buttons when anim
    /// is true. It ends by discarding any custom return action.
    /// </summary>
    public void ReturnAllPanel(bool anim = true)
    {
        while(openedUIStack.Count > 0)
        {
            GameObject panel = PopOpenedUIStack(anim);
            TogglePanel(panel.name, false);
        }

        ClearReturnAction();
    }

    /// <summary>
    /// Panels without a UIAction only log a message, so toggling them still works.
    /// </summary>
    public void UIAction(string name, bool active)
    {
        if (UIActionDict.ContainsKey(name))
        {
            if (active)
                UIActionDict[name].OpenAction();
            else
                UIActionDict[name].CloseAction();
        }
        else
            Debug.Log("UIAction is missing");
    }

    public void ReturnButtonInteractable(bool interactable)
    {
        returnButton.GetComponent<Button>().interactable = interactable;
    }

    public void SetReturnButtonActive(bool active)
    {
        returnButton.SetActive(active);
    }

    /// <summary>
    /// Passing null turns the custom action off but leaves the previous delegate stored. An empty
    /// text keeps the current button label.
    /// </summary>
    public void SetReturnButtonAction(UnityAction action = null, string text = "", bool actionOnce = true)
    {
        hasReturnAction = (action == null) ? false : true;
        bReturnActionOnce = actionOnce;

        if (action != null)
        {
            returnAction = action;
        }
        if (!string.IsNullOrEmpty(text))
        {
            returnButtonText.text = text;
        }
    }

    /// <summary>
    /// Collects every owned material whose feature is "select" and whose quantity is positive, as
    /// id/quantity pairs. It sets that inventory quantity to 0, then shows the first pair. Example:
    /// two select gifts with counts 3 and 1 produce [idA, 3, idB, 1].
    /// </summary>
    public void ShowAllSelectGift()
    {
        List<int> list = new List<int>();
        foreach (var item in UserManager.Instance.PlayerBag.ownInventory)
        {
            FileData.MaterialData materialData = DataManager.Instance.GetMaterialData(item.Value.material_id);
            if (!string.IsNullOrEmpty(materialData.feature) && materialData.feature == "select" && item.Value.quantity > 0)
            {
                list.Add(materialData.id);
                list.Add(item.Value.quantity);
                item.Value.quantity = 0;
            }
        }
        ShowSelectGift(list);
    }

    /// <summary>
    /// Shows at most one pair per call, and any remaining pairs wait for a later call. A pair whose
    /// id is 0 is removed without opening a panel.
    /// </summary>
    public void ShowSelectGift(Action callback = null)
    {
        if(selectGiftList.Count > 0)
        {
            int giftId = selectGiftList[0];
            int giftNum = selectGiftList[1];

            if (giftId != 0)
            {
                GameObject panel = ShowPanelOnTop("SelectGiftPanel", string.Empty);
                SelectGiftPanel script = panel.GetComponent<SelectGiftPanel>();

                script.InitData(giftId, giftNum, callback);
            }

            // Drops the pair just handled, so the next call reads the following id and count.
            selectGiftList.RemoveRange(0, 2);
        }
    }

    /// <summary>
    /// New pairs are appended after any still waiting, so earlier gifts are shown first.
    /// </summary>
    public void ShowSelectGift(List<int> list, Action callback = null)
    {
        selectGiftList.AddRange(list);

        ShowSelectGift(callback);
    }

    /// <summary>
    /// Rewards are drained first. Unlocks are taken only when there are no rewards, and if neither
    /// exists the action runs at once. Rewards go to the list path when useList is set and there is
    /// more than one entry or a positive gacha id; otherwise they are shown one box per entry.
    /// InfoManager's lists are cleared after copying, so a repeated call does not show them again.
    /// </summary>
    public void ShowGetItem(bool useList = false, UnityAction action = null, int gachaId = 0)
    {
        List<GameData.GetInfo> getInfos = InfoManager.Instance.GetInfos;
        List<int> unlockInfos = InfoManager.Instance.UnlockInfos;

        if (getInfos.Count > 0)
        {
            getInfo.AddRange(getInfos);
            getInfos.Clear();

            if (useList && getInfo.Count > 1)
                PushGetItemListCommonBox(action, gachaId);
            else if(useList && gachaId > 0)
                PushGetItemListCommonBox(action, gachaId);
            else
                PushGetItemCommonBox(action, gachaId);
        }
        else if (unlockInfos.Count > 0)
        {
            // Moves ids whose decimal text starts with "93" ahead of the rest, and the comparer
            // returns 0 within each group. For example, [1201, 9305] becomes [9305, 1201].
            // List.Sort is not stable, so order within a group may change.
            unlockInfos.Sort(delegate (int a, int b)
            {
                if (!a.ToString().StartsWith("93") && b.ToString().StartsWith("93"))
                    return 1;
                else if (a.ToString().StartsWith("93") && !b.ToString().StartsWith("93"))
                    return -1;
                else
                    return 0;
            });

            unlockInfo.AddRange(unlockInfos);
            unlockInfos.Clear();

            PushUnlockCommonBox(action);
        }
        else
        {
            if (action != null)
                action();
        }
    }

    private bool HasGet()
    {
        return getInfo.Count > 0;
    }

    private bool HasUnlock()
    {
        return unlockInfo.Count > 0;
    }

    /// <summary>
    /// Snapshots and clears InfoManager's list before showing, so entries that arrive while panels
    /// are open wait for the next call.
    /// </summary>
    public void ShowBeAttackEvents()
    {
        beAttackedInfo = InfoManager.Instance.beAttackedInfos.ToList();
        InfoManager.Instance.ClearBeAttackedInfos();

        ShowBeAttackEvent();
    }

    /// <summary>
    /// Shows the head entry and passes this method as the panel's callback. Entries are therefore
    /// shown one after another, and the method stops quietly once the list is empty.
    /// </summary>
    void ShowBeAttackEvent()
    {
        if(beAttackedInfo.Count > 0)
        {
            GameObject bePanel = ShowPanelOnTop("BeAttackedPanel", string.Empty);
            int info = beAttackedInfo[0];
            beAttackedInfo.RemoveAt(0);

            bePanel.GetComponent<BeAttackedPanel>().InitBeAttackedPanel(info, ShowBeAttackEvent);
        }
    }

    /// <summary>
    /// Precondition: getInfo is not empty. It takes the first reward and builds a confirm that pops
    /// this box and continues the chain: the next reward, then unlocks, then the caller's action.
    /// Which continuation is used is decided from what remains when this box is built.
    /// </summary>
    private void PushGetItemCommonBox(UnityAction action = null, int gachaId = 0)
    {
        Debug.Log("PushGetItemCommonBox");
        GameData.GetInfo info = getInfo[0];
        getInfo.RemoveAt(0);

        UnityAction confirm = null;
        if (HasGet())
        {
            confirm = delegate ()
            {
                PopCommonBox();

                PushGetItemCommonBox(action);
            };
        }
        else if (HasUnlock())
        {
            confirm = delegate ()
            {
                PopCommonBox();

                PushUnlockCommonBox(action);
            };
        }
        else
        {
            confirm = delegate ()
            {
                PopCommonBox();

                Debug.Log("PushGetItemCommonBox confirm else");
                if (action != null)
                    action();
            };
        }

        // ITEM, WORKER, SKILL and BUFF all open GetItemPanel on the modal stack. All except ITEM
        // pause the timer, and it resumes when PopCommonBox empties the stack. An entry of any
        // other type opens nothing, so its confirm never runs.
        switch (info.type)
        {
            case GameData.GetInfo.GetInfoType.ITEM:
                GameObject itemPanel = Instantiate(AssetManager.Instance.GetPrefab("GetItemPanel", string.Empty), TopCanvas, false);
                commonBoxStack.Push(itemPanel);
                itemPanel.GetComponent<GetItemScript>().SetGetItemPanel(info.id, info.num, confirm);
                break;
            case GameData.GetInfo.GetInfoType.WORKER:
                GameObject workerPanel = Instantiate(AssetManager.Instance.GetPrefab("GetItemPanel", string.Empty), TopCanvas, false);
                commonBoxStack.Push(workerPanel);
                workerPanel.GetComponent<GetItemScript>().SetGetItemPanel(info.id, info.num, confirm);
                TimeManager.Instance.PauseTimer();
                break;
            case GameData.GetInfo.GetInfoType.SKILL:
                GameObject skillPanel = Instantiate(AssetManager.Instance.GetPrefab("GetItemPanel", string.Empty), TopCanvas, false);
                commonBoxStack.Push(skillPanel);
                skillPanel.GetComponent<GetItemScript>().SetActiveSkill(info.skillType, info.target, confirm);
                TimeManager.Instance.PauseTimer();
                break;
            case GameData.GetInfo.GetInfoType.BUFF:
                GameObject buffPanel = Instantiate(AssetManager.Instance.GetPrefab("GetItemPanel", string.Empty), TopCanvas, false);
                commonBoxStack.Push(buffPanel);
                buffPanel.GetComponent<GetItemScript>().SetGetBuffPanel(info.id, confirm);
                TimeManager.Instance.PauseTimer();
                break;
            // Combines this entry with every other queued APPEARANCE entry into one result panel
            // and removes them from getInfo, keeping the other types in their order. This panel is
            // not pushed on commonBoxStack. Its callback checks what is left directly instead of
            // using the confirm built above.
            case GameData.GetInfo.GetInfoType.APPEARANCE:
                List<GameData.GetInfo> myList = new List<GameData.GetInfo>();
                myList.Add(info);
                var otherAppearance = getInfo.Where(x => x.type == GameData.GetInfo.GetInfoType.APPEARANCE).ToList();
                getInfo = getInfo.Where(x => x.type != GameData.GetInfo.GetInfoType.APPEARANCE).ToList();
                myList.AddRange(otherAppearance);
                GameObject gachaPanel = Instantiate(AssetManager.Instance.GetPrefab("AppearanceGachaResultPanel", string.Empty), TopCanvas, false);
                AppearanceGachaResult script = gachaPanel.GetComponent<AppearanceGachaResult>();
                script.SetGachaResult(myList, delegate ()
                {
                    if (HasGet())
                        PushGetItemCommonBox(action);
                    else if (HasUnlock())
                        PushUnlockCommonBox(action);
                    else if (action != null)
                        action();
                });
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// With a positive gacha id, the whole list goes to WorkerGachaResultPanel, which is opened
    /// outside the modal stack. Otherwise a list box is pushed on the modal stack, and its confirm
    /// pops the box and runs the action. In both cases the same getInfo list object is passed and
    /// then cleared, so a receiver that keeps the reference sees it empty.
    /// </summary>
    private void PushGetItemListCommonBox(UnityAction action = null, int gachaId = 0)
    {
        if(gachaId > 0)
        {
            GameObject gachaResultPanel = ShowPanelOnTop("WorkerGachaResultPanel", string.Empty);
            gachaResultPanel.GetComponent<WorkerGachaResultScript>().SetWorkerGachaResult(gachaId, getInfo);

            getInfo.Clear();
        }
        else
        {
            GameObject listPanel = Instantiate(AssetManager.Instance.GetPrefab("GetItemListCommonBox", string.Empty), TopCanvas, false);
            AudioSourceManager.Instance.PlaySoundGetItem();
            commonBoxStack.Push(listPanel);

            UnityAction confirm = delegate ()
            {
                PopCommonBox();

                if (action != null)
                    action();
            };

            listPanel.GetComponent<GetItemListScript>().SetGetItemListPanel(getInfo, confirm);

            getInfo.Clear();
        }
    }


    /// <summary>
    /// Precondition: unlockInfo is not empty. The confirm shows the next unlock while any remain,
    /// and otherwise runs the caller's action.
    /// </summary>
    private void PushUnlockCommonBox(UnityAction action = null)
    {
        Debug.Log("PushUnlockCommonBox : " + unlockInfo.Count);
        int unlockId = unlockInfo[0];
        unlockInfo.RemoveAt(0);

        UnityAction confirm = null;
        if (HasUnlock())
        {
            confirm = delegate ()
            {
                PopCommonBox();

                PushUnlockCommonBox(action);
            };
        }
        else
        {
            confirm = delegate ()
            {
                PopCommonBox();

                if (action != null)
                    action();
            };
        }

        // Customer ids open UnlockCustomerPanel through ShowPanelOnTop, which registers it by
        // name, does not push it on the modal stack and does not pause the timer. Other ids open
        // GetItemPanel on the modal stack, record the id in UserManager.Unlock and pause the
        // timer.
        if (DStore.Check.IsCustomer(unlockId))
        {
            GameObject unlockPanel = ShowPanelOnTop("UnlockCustomerPanel", string.Empty);
            unlockPanel.GetComponent<UnlockCustomerScript>().customerId = unlockId;
            unlockPanel.GetComponent<UnlockCustomerScript>().InitUnlockCustomer(confirm);
            unlockPanel = null;
        }
        else
        {
            GameObject unlockPanel = Instantiate(AssetManager.Instance.GetPrefab("GetItemPanel", string.Empty), TopCanvas, false);
            commonBoxStack.Push(unlockPanel);
            unlockPanel.GetComponent<GetItemScript>().SetUnlockPanel(unlockId, confirm);
            UserManager.Instance.Unlock = unlockId;
            TimeManager.Instance.PauseTimer();
        }
    }

    /// <summary>
    /// Resolves the message key through LanguageManager, then pushes the box with the given
    /// callbacks.
    /// </summary>
    public void PushCommonBoxWithConsts(string titleConst, string messageConst, UnityAction confirm, UnityAction cancel)
    {
        string title = LanguageManager.GetText(titleConst);
        string message = LanguageManager.GetText(messageConst);
        PushCommonBox(message, confirm, cancel);
    }

    public void PushCommonBoxWithConsts(string titleConst, string messageConst, UnityAction confirm)
    {
        string title = LanguageManager.GetText(titleConst);
        string message = LanguageManager.GetText(messageConst);
        PushCommonBox(message, confirm);
    }

    public void PushCommonBoxWithConsts(string titleConst, string messageConst)
    {
        string title = LanguageManager.GetText(titleConst);
        string message = LanguageManager.GetText(messageConst);
        PushCommonBox(message);
    }

    /// <summary>
    /// Adds the message as another prepared item, so anything prepared earlier and not yet shown
    /// ends up in the same box. With no callbacks it shows a box with a close button; otherwise it
    /// shows a confirm and cancel box.
    /// </summary>
    public void PushCommonBox(string message, UnityAction confirm, UnityAction cancel, string confirmText = "", string cancelText = "")
    {
        PreparePopUpMessageItem(message);

        if (confirm == null && cancel == null)
            PopUpCheckMessage();
        else
            PopUpConfirmMessage(confirm, cancel, confirmText, cancelText);
    }

    public void PushCommonBox(string message)
    {
        PushCommonBox(message, null, null);
    }

    public void PushCommonBox(string message, UnityAction confirm, string confirmText = "")
    {
        PushCommonBox(message, confirm, null, confirmText);
    }

    /// <summary>
    /// Renames the object to the fixed panel name after creation, whatever name CreatePanel
    /// registered.
    /// </summary>
    public void PushNameBox(UnityAction confirm)
    {
        GameObject nameObject = ShowPanelOnTop("InputNamePanel");
        nameObject.name = "InputNamePanel";

        NameScript nameScript = nameObject.GetComponent<NameScript>();
        nameScript.InitNameScript(confirm);
    }

    public void PushSelectGender(UnityAction confirm)
    {
        GameObject genderObject = ShowPanelOnTop("SelectGenderPanel");
        genderObject.name = "SelectGenderPanel";

        GenderScript genderScript = genderObject.GetComponent<GenderScript>();
        genderScript.InitGenderScript(confirm);
    }

    /// <summary>
    /// Pushes the exchange box on the modal stack, hands it PopCommonBox and the caller's action as
    /// its callbacks, and pauses the timer until the stack empties.
    /// </summary>
    public void PushExchangeResourceBox(int type, int num, int soysauce, UnityAction action)
    {
        AudioSourceManager.Instance.PlaySoundError();
        GameObject exchangeCommonBox = Instantiate(AssetManager.Instance.GetPrefab("ExchangeBox", string.Empty), TopCanvas, false);
        commonBoxStack.Push(exchangeCommonBox);
        ExchangeBox exchangeBox = exchangeCommonBox.GetComponent<ExchangeBox>();
        exchangeBox.InitExchangeBox(LanguageManager.GetText("warning"), LanguageManager.GetText("popupui_info_exchange_resource", LanguageManager.GetName(type), soysauce.ToString()), type, num, Instance.PopCommonBox, action);
        TimeManager.Instance.PauseTimer();
    }

    /// <summary>
    /// Types that DStore.Check.IsResource rejects are ignored, with no sound and no box.
    /// </summary>
    public void PushResourceNotEnoughBox(int type)
    {
        if (DStore.Check.IsResource(type))
        {
            AudioSourceManager.Instance.PlaySoundError();
            PushCommonBox(LanguageManager.GetErrorMessage(90110, LanguageManager.GetName(type)));
        }
    }

    public void PushResourceNotEnoughBox(List<int> types)
    {
        PushResourceNotEnoughBox(types.ToArray());
    }

    /// <summary>
    /// Puts one message per resource type into a single queued popup. For example, types [a, b, c]
    /// where only a and c are resources give one panel with two lines. If no type qualifies,
    /// nothing is shown, but items prepared earlier stay in popUpList.
    /// </summary>
    public void PushResourceNotEnoughBox(params int[] types)
    {
        int count = 0;
        foreach(int type in types)
        {
            if (DStore.Check.IsResource(type))
            {
                PreparePopUpMessageItem(LanguageManager.GetErrorMessage(90110, LanguageManager.GetName(type)));
                count++;
            }
        }

        if (count > 0)
        {
            AudioSourceManager.Instance.PlaySoundError();
            PopUpMessage();
        }
    }

    public void PopAllCommonBox()
    {
        while(commonBoxStack.Count > 0)
        {
            PopCommonBox();
        }
    }

    /// <summary>
    /// On an empty stack nothing is destroyed, but the timer is still resumed.
    /// </summary>
    public void PopCommonBox()
    {
        Debug.Log("commonBoxStack : " + commonBoxStack.Count);
        if (commonBoxStack.Count > 0)
        {
            Destroy(commonBoxStack.Pop());
        }

        if(commonBoxStack.Count == 0)
        {
            TimeManager.Instance.RecoverTimer();
        }
    }

    /// <summary>
    /// Like the other Prepare methods, this only builds the item on hiddenCanvas. A later PopUp
    /// call decides which panel shows it.
    /// </summary>
    public void PreparePopUpTitleItem(string title)
    {
        Transform itemObj = Instantiate(AssetManager.Instance.GetPrefab("PopUpTitleItem", string.Empty), hiddenCanvas, false).transform;
        ((Component)itemObj).GetComponent<Text>().text = title;

        popUpList.Add(itemObj);
    }

    public void PreparePopUpLvUpItem(string Ability, string valueBefore, string valueAfter)
    {
        Transform itemObj = Instantiate(AssetManager.Instance.GetPrefab("PopUpLvUpItem", string.Empty), hiddenCanvas, false).transform;
        ((Component)itemObj.Find("AbilityText")).GetComponent<Text>().text = Ability;
        ((Component)itemObj.Find("ValueBefore")).GetComponent<Text>().text = valueBefore;
        ((Component)itemObj.Find("ValueAfter")).GetComponent<Text>().text = valueAfter;

        popUpList.Add(itemObj);
    }

    /// <summary>
    /// An empty list adds no item.
    /// </summary>
    public void PreparePopUpDiscoveryItem(List<int> discoverList)
    {
        if(discoverList.Count > 0)
        {
            Transform itemObj = Instantiate(AssetManager.Instance.GetPrefab("PopUpDiscoveryItem", string.Empty), hiddenCanvas, false).transform;
            ((Component)itemObj).GetComponent<PopUpDiscoveryItem>().InitPopUpDiscovery(discoverList);
            popUpList.Add(itemObj);
        }
    }

    /// <summary>
    /// Places the floating text at the pointer by dividing screen pixels by the canvas scaleFactor.
    /// For example, a pointer at (540, 960) with scale 1.5 gives (360, 640).
    /// </summary>
    public void PopUpConsumeMessage(int type, int num)
    {
        Vector3 specialPos = Input.mousePosition;
        specialPos.x = specialPos.x / TopCanvas.GetComponent<Canvas>().scaleFactor;
        specialPos.y = specialPos.y / TopCanvas.GetComponent<Canvas>().scaleFactor;
        GameObject consumeMessagePrefab = AssetManager.Instance.GetPrefab("FloatingUpMessage", string.Empty);
        GameObject message = Instantiate(consumeMessagePrefab, TopCanvas, false);
        message.GetComponent<RectTransform>().anchoredPosition = specialPos;

        FloatingUpMessage messageScript = message.GetComponent<FloatingUpMessage>();
        messageScript.SetConsume(type, num);
    }

    /// <summary>
    /// Centres the message by setting both anchors to the middle and zeroing the position.
    /// </summary>
    public void PopUpExperienceChange(int num)
    {
        GameObject message = Instantiate(AssetManager.Instance.GetPrefab("FloatingUpMessage", string.Empty), TopCanvas);
        message.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 0.5f);
        message.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 0.5f);
        message.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

        FloatingUpMessage messageScript = message.GetComponent<FloatingUpMessage>();
        messageScript.SetExperience(num);
    }

    public void PopFloatingUpMessage(string message)
    {
        Vector2 pos = new Vector2();
        PopFloatingUpMessage(message, false);
    }

    /// <summary>
    /// Without atCenter, the message appears at the pointer, converted by the canvas scaleFactor as
    /// in PopUpConsumeMessage.
    /// </summary>
    public void PopFloatingUpMessage(string message, bool atCenter)
    {
        Vector3 specialPos = Input.mousePosition;
        specialPos.x = specialPos.x / TopCanvas.GetComponent<Canvas>().scaleFactor;
        specialPos.y = specialPos.y / TopCanvas.GetComponent<Canvas>().scaleFactor;
        GameObject messagePrefab = AssetManager.Instance.GetPrefab("FloatingUpMessage", string.Empty);
        GameObject messageObj = Instantiate(messagePrefab, TopCanvas);
        if (!atCenter)
        {
            messageObj.GetComponent<RectTransform>().anchoredPosition = specialPos;
        }
        else
        {
            messageObj.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 0.5f);
            messageObj.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 0.5f);
            messageObj.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        }

        FloatingUpMessage messageObjScript = messageObj.GetComponent<FloatingUpMessage>();
        messageObjScript.SetMessageText(message);
    }

    public UIManager PreparePopUpMessageItem(string message)
    {
        return PreparePopUpMessageItem(message, TextAnchor.MiddleCenter);
    }

    /// <summary>
    /// Returns this so calls can be chained before a PopUp call. The item is loaded from Resources
    /// rather than AssetManager.
    /// </summary>
    public UIManager PreparePopUpMessageItem(string message, TextAnchor alignment)
    {
        GameObject popUpMessageItemPrefab = Resources.Load<GameObject>("Prefabs/PopUpMessageItem");
        Transform itemObj = Instantiate(popUpMessageItemPrefab, hiddenCanvas, false).transform;
        Text itemText = itemObj.GetComponent<Text>();
        itemText.text = message;
        itemText.alignment = alignment;
        popUpList.Add(itemObj);

        return this;
    }

    public void PreparePopUpGoToItem(PopUpGoToItem.GoToType type)
    {
        Transform itemObj = Instantiate(AssetManager.Instance.GetPrefab("PopUpGoToItem", string.Empty), hiddenCanvas, false).transform;
        ((Component)itemObj).GetComponent<PopUpGoToItem>().InitGoToItem(type);

        popUpList.Add(itemObj);
    }

    public void PrepareScrollTextItem(string message)
    {
        GameObject popUpMessageItemPrefab = Resources.Load<GameObject>("Prefabs/PopUpScrollTextItem");
        Transform itemObj = Instantiate(popUpMessageItemPrefab, hiddenCanvas, false).transform;
        Text itemText = ((Component)itemObj.Find("Viewport/Content/ScrollText")).GetComponent<Text>();
        itemText.text = message;

        popUpList.Add(itemObj);
    }

    /// <summary>
    /// Moves every prepared item into a new panel and enqueues it. A runner starts only when none
    /// is recorded, so panels appear in order, one at a time.
    /// </summary>
    public void PopUpMessage()
    {
        GameObject items = Resources.Load<GameObject>("Prefabs/PopUpPanel");
        Transform popUpPanel = Instantiate(items, hiddenCanvas, false).transform;
        Transform popUpContent = ((Component)popUpPanel).transform.Find("PopUpContent");

        for (int i = 0; i < popUpList.Count; i++)
        {
            popUpList[i].SetParent(popUpContent);
        }
        popUpList.Clear();

        popUpMessageQueue.Enqueue(((Component)popUpPanel).gameObject);

        if (messageCoroutine == null)
        {
            messageCoroutine = StartCoroutine(PopUpNoneCheckMessage());
        }

    }

    /// <summary>
    /// Same as PopUpMessage, except it first adds the given message as a last prepared item.
    /// </summary>
    public void PopUpMessage(string message)
    {
        PreparePopUpMessageItem(message);

        GameObject items = Resources.Load<GameObject>("Prefabs/PopUpPanel");
        Transform popUpPanel = Instantiate(items, hiddenCanvas, false).transform;
        Transform popUpContent = ((Component)popUpPanel).transform.Find("PopUpContent");

        for (int i = 0; i < popUpList.Count; i++)
        {
            popUpList[i].SetParent(popUpContent);
        }
        popUpList.Clear();

        popUpMessageQueue.Enqueue(((Component)popUpPanel).gameObject);
        
        if(messageCoroutine == null)
        {
            messageCoroutine = StartCoroutine(PopUpNoneCheckMessage());
        }
    }

    /// <summary>
    /// Skips the panel currently shown. It stops the runner, destroys the head of the queue and
    /// starts a new runner for the rest. It does nothing while no runner is recorded.
    /// </summary>
    public void ForcePopUpNextMessage()
    {
        if(messageCoroutine != null)
        {
            StopCoroutine(messageCoroutine);

            Destroy(popUpMessageQueue.Dequeue());

            messageCoroutine = StartCoroutine(PopUpNoneCheckMessage());
        }
    }

    /// <summary>
    /// Each panel is moved to TopCanvas, triggered, held for three seconds and then destroyed.
    /// Peeking first and dequeuing after the wait keeps the visible panel at the head, which
    /// ForcePopUpNextMessage depends on.
    /// </summary>
    IEnumerator PopUpNoneCheckMessage()
    {
        while(popUpMessageQueue.Count > 0)
        {
            Debug.Log("PopUpNoneCheckMessage");
            GameObject _panel = popUpMessageQueue.Peek();
            _panel.transform.SetParent(TopCanvas);
            _panel.GetComponent<Animator>().SetTrigger("OnTrigger");

            yield return new WaitForSeconds(3f);

            Destroy(popUpMessageQueue.Dequeue());


        }

        messageCoroutine = null;
    }

    /// <summary>
    /// The box is pushed on commonBoxStack, and its close button calls PopCommonBox, which destroys
    /// whatever box is on top at that moment, then runs the optional check callback. The timer is
    /// not paused here.
    /// </summary>
    public void PopUpCheckMessage(UnityAction check = null)
    {
        GameObject items = Resources.Load<GameObject>("Prefabs/PopUpPanel");
        Transform popUpPanel = Instantiate(items, hiddenCanvas, false).transform;
        Transform popUpContent = ((Component)popUpPanel).transform.Find("PopUpContent");

        for (int i = 0; i < popUpList.Count; i++)
        {
            popUpList[i].SetParent(popUpContent);
        }
        popUpList.Clear();

        GameObject closeBtnPrefab = Resources.Load<GameObject>("Prefabs/PopUpCloseBtnItem");
        Transform closeBtnObj = Instantiate(closeBtnPrefab, popUpContent, false).transform;
        ((Component)closeBtnObj.Find("Close")).GetComponent<Button>().onClick.AddListener(delegate
        {
            PopCommonBox();
            popUpPanel = null;

            if (check != null)
                check();
        });

        popUpPanel.SetParent(TopCanvas);
        ((Component)popUpPanel).GetComponent<TouchDestroy>().SetWiilDestroy(false);
        ((Component)popUpPanel).GetComponent<Animator>().SetTrigger("OnTrigger");
        AudioSourceManager.Instance.PlaySoundPopUp();
        commonBoxStack.Push(((Component)popUpPanel).gameObject);
    }

    /// <summary>
    /// Both buttons pop the top box before calling their own callback. An empty text falls back to
    /// the localized yes or cancel label.
    /// </summary>
    public void PopUpConfirmMessage(UnityAction confirm = null, UnityAction cancel = null, string confirmText = "", string cancelText = "")
    {
        GameObject items = Resources.Load<GameObject>("Prefabs/PopUpPanel");
        Transform popUpPanel = Instantiate(items, hiddenCanvas, false).transform;
        Transform popUpContent = ((Component)popUpPanel).transform.Find("PopUpContent");

        for (int i = 0; i < popUpList.Count; i++)
        {
            popUpList[i].SetParent(popUpContent);
        }
        popUpList.Clear();

        GameObject confirmItemPrefab = Resources.Load<GameObject>("Prefabs/PopUpConfirmItem");
        Transform confirmItemObj = Instantiate(confirmItemPrefab, popUpContent, false).transform;
        ((Component)confirmItemObj.Find("ConfirmButton")).GetComponent<Button>().onClick.AddListener(delegate
        {
            PopCommonBox();
            popUpPanel = null;

            if(confirm != null)
                confirm();
        });
        ((Component)confirmItemObj.Find("CancelButton")).GetComponent<Button>().onClick.AddListener(delegate
        {
            PopCommonBox();
            popUpPanel = null;

            if (cancel != null)
                cancel();
        });

        if (confirmText.Length > 0)
        {
            ((Component)confirmItemObj.Find("ConfirmButton/ConfirmText")).GetComponent<Text>().text = confirmText;
        }
        else
        {
            ((Component)confirmItemObj.Find("ConfirmButton/ConfirmText")).GetComponent<Text>().text = LanguageManager.GetText("popupui_buttoninfo_yes");
        }

        if(cancelText.Length > 0)
        {
            ((Component)confirmItemObj.Find("CancelButton/CancelText")).GetComponent<Text>().text = cancelText;
        }
        else
        {
            ((Component)confirmItemObj.Find("CancelButton/CancelText")).GetComponent<Text>().text = LanguageManager.GetText("popupui_buttoninfo_cancel");
        }

        popUpPanel.SetParent(TopCanvas);
        ((Component)popUpPanel).GetComponent<TouchDestroy>().SetWiilDestroy(false);
        ((Component)popUpPanel).GetComponent<Animator>().SetTrigger("OnTrigger");
        AudioSourceManager.Instance.PlaySoundPopUp();
        commonBoxStack.Push(((Component)popUpPanel).gameObject);
    }

    public void ShareTo(string title, string text)
    {
        new NativeShare().SetTitle(title).SetText(text).Share();
    }

    /// <summary>
    /// Looks only at the first touch, and only in its Began phase.
    /// </summary>
    public bool CheckTouchUI()
    {
        if(Input.touchCount > 0)
        {
            if(Input.GetTouch(0).phase == TouchPhase.Began)
            {
                if(UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId))
                {
                    touchOverUI = true;
                }
            }
        }

        return touchOverUI;
    }

    public void ShowLoading(AsyncOperation async)
    {
        StartCoroutine(Loading(async));
    }

    /// <summary>
    /// Shows the panel until the operation finishes, with progress rounded up. For example,
    /// progress 0.423 shows "loading... 43%". It forces 100% before hiding, since progress may stop
    /// short of 1.
    /// </summary>
    IEnumerator Loading(AsyncOperation async)
    {
        loadingPanel.SetActive(true);

        while(!async.isDone)
        {
            loadingText.text = "loading... " + Mathf.Ceil(async.progress * 100).ToString() + "%";

            yield return null;
        }

        loadingText.text = "loading... 100%";
        loadingPanel.SetActive(false);
    }

    public void SetWaitingPurchase(bool bWaited)
    {
        bWaitingPurchase = bWaited;
        SetWaitingPanelActive();
    }

    public void SetWaitingRequest(bool bWaited)
    {
        bWaitingRequest = bWaited;
        SetWaitingPanelActive();
    }

    public void SetWaitingFirebase(bool bWaited)
    {
        bWaitingFirebase = bWaited;
        SetWaitingPanelActive();
    }
    
    /// <summary>
    /// For example, a finished purchase with a request still pending keeps the panel up.
    /// </summary>
    private void SetWaitingPanelActive()
    {
        waitingPanel.SetActive(bWaitingPurchase || bWaitingRequest || bWaitingFirebase);
    }

    /// <summary>
    /// Looks up the store UI by path on every call. If that path is absent, only the main UI
    /// changes.
    /// </summary>
    public void SetUIActive(bool active)
    {
        mainScript.gameObject.SetActive(active);
        GameObject storeMainUI = GameObject.Find("StoreCanvas/StoreMainUIPanel");

        if (storeMainUI != null)
            storeMainUI.SetActive(active);
    }

    public void SetMainUIButtonActive(bool active)
    {
        mainScript.MainUIButtonActive(active);
    }

    public void SetMainUIButtonState(DSceneManager.SceneType type)
    {
        mainScript.UpdateButtonScripte(type);
    }

    public void SetMainUIButtonVisible(bool active, bool bAnimation = true)
    {
        Debug.Log("SetMainUIButtonVisible : " + active);

        mainScript.SetOperateButtonVisible(active);
    }

    public void MainUIWhiteFlash()
    {
        mainScript.WhiteFlash();
    }

    public void FreezeResourceUpdate(int resourceType)
    {
        mainScript.FreezeResourceUpdate(resourceType);
    }

    /// <summary>
    /// After unfreezing, re-raises the matching event so listeners catch up with the current total.
    /// 990010 and 990011 both refresh the soy sauce sum, and any other type only unfreezes.
    /// </summary>
    public void RecoverResourceUpdate(int resourceType)
    {
        mainScript.RecoverResourceUpdate(resourceType);

        switch (resourceType)
        {
            case 990001:
                MainCoinChange();
                break;
            case 990004:
                MainSocialPointChange();
                break;
            case 990010:
            case 990011:
                MainSoysauceChange();
                break;
        }
    }

    public void RecoverResourceUpdate()
    {
        mainScript.RecoverResourceUpdate();
    }

    public void HideOperateButtonPanel()
    {
        mainScript.HideOperateButtonPanel();
    }

    public void ShowOperateButtonPanel()
    {
        mainScript.ShowOperateButtonPanel();
    }

    public void SetChannelActive(bool bActive)
    {
        Debug.Log("SetChannelActive : " + bActive);
        bChannelDisplay = bActive;
    }

    /// <summary>
    /// Broadcast chats whose display equals the configured broadcast topic go to the broadcast
    /// marquee. Other broadcast chats go to the channel marquee whatever bChannelDisplay says.
    /// Non-broadcast chats are kept only when their topic is the player's topic and the channel is
    /// enabled. A runner starts for a marquee only when its coroutine field is null.
    /// </summary>
    public void ReceiveMessage(GameData.ChatData chat)
    {
        string broadcastTopic = (string)ConfigManager.GetData("broadcast_topic");

        if (chat.bBroadcast)
        {
            if (chat.display == broadcastTopic)
            {
                broadcastQueue.Enqueue(chat);
                if (broadcastCoroutine == null && chat.display == broadcastTopic)
                {
                    broadcastCoroutine = StartCoroutine(PushMarquee(chat.topic));
                }
            }
            else
            {
                channelQueue.Enqueue(chat);
                if (channelCoroutine == null)
                {
                    channelCoroutine = StartCoroutine(PushMarquee(UserManager.Instance.PlayerBasicData.topic));
                }
            }
        }
        else if (chat.topic == UserManager.Instance.PlayerBasicData.topic && bChannelDisplay)
        {
            channelQueue.Enqueue(chat);
            if (channelCoroutine == null)
            {
                channelCoroutine = StartCoroutine(PushMarquee(chat.topic));
            }
        }
        else
        {
            return;
        }
    }

    /// <summary>
    /// Picks the queue, text and panel that match the topic, then shows each message for
    /// marquee_seconds until the queue is empty. Messages enqueued during a wait are picked up by
    /// the same loop. It ends by clearing its coroutine field, so the next message starts a new
    /// runner.
    /// </summary>
    IEnumerator PushMarquee(string topic)
    {
        float wait = ConfigManager.GetData("marquee_seconds").AsFloat;

        string broadcast_topic = (string)ConfigManager.GetData("broadcast_topic");

        Queue<GameData.ChatData> queue;
        Text text;
        GameObject panel;

        if (topic == broadcast_topic)
        {
            queue = broadcastQueue;
            text = broadcastText;
            panel = broadcastPanel;
        }
        else if (topic == UserManager.Instance.PlayerBasicData.topic)
        {
            queue = channelQueue;
            text = channelText;
            panel = channelPanel;
        }
        else
        {
            yield break;
        }

        panel.SetActive(true);
        while (queue.Count > 0)
        {
            // While paused, the panel is hidden for each frame and shown again, and the current
            // message waits until the pause ends.
            while(pauseMarquee)
            {
                panel.SetActive(false);
                yield return null;
                panel.SetActive(true);
            }
            GameData.ChatData chat_data = queue.Dequeue();
            text.text = chat_data.GetString();
            yield return new WaitForSeconds(wait);
        }
        panel.SetActive(false);

        if (topic == broadcast_topic)
        {
            broadcastCoroutine = null;
        }
        else if (topic == UserManager.Instance.PlayerBasicData.topic)
        {
            channelCoroutine = null;
        }
    }

   

    /// <summary>
    /// Running marquee loops finish their current wait, find their queue empty and end.
    /// </summary>
    public void ClearQueue()
    {
        broadcastQueue.Clear();
        channelQueue.Clear();
    }

    [UnityEngine.Header("Marquee")]
    public GameObject channelPanel;
    public Text channelText;
    public GameObject broadcastPanel;
    public Text broadcastText;
    private Coroutine channelCoroutine;
    private Queue<GameData.ChatData> channelQueue;
    private Coroutine broadcastCoroutine;
    private Queue<GameData.ChatData> broadcastQueue;
    /// <summary>
    /// Checked only for non-broadcast chats in ReceiveMessage.
    /// </summary>
    bool bChannelDisplay;
    /// <summary>
    /// Set by CheckPauseMarquee. While true, PushMarquee hides the marquee panels and holds their
    /// queues.
    /// </summary>
    public bool pauseMarquee;
}
