/*
 * Drives one appearance cell in the arrangement stock list. It shows the appearance's name, its
 * image and a remaining/total counter, and it places or selects arranged items on screen through
 * the scene's AppearanceArrange. A tap places the next unused arrangement id, or cycles selection
 * through them when all are placed. A drag scrolls the list until the pointer rises above the
 * stock area, then places one item at the pointer and hands the drag to AppearanceArrange. bDrag
 * and bCreate carry the drag state between the pointer callbacks, and arrangement_ids must be
 * filled after Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

// 外觀Item
public class OwnAppearanceEvent : MonoBehaviour, IPointerClickHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    public ArrangeUI arrangeUI;

    public int appearance_id;               // 現在控制的外觀 Id
    public List<int> arrangement_ids;       // 底下的外觀對應要生成的布置 Id
    public int now_index;                   // 現在選取的序號

    public Image appearanceImage;           // 底圖
    public Text usedText;                   // 已使用多少個
    public Text appearanceText;             // 外觀圖的敘述
    public GameObject arrangedImage;        // 布置好圖
    public UnityAction postAction;
    public bool bDrag;
    public GameObject scrollViewContainer;
    public bool canCreate;

    private List<GameObject> imageList;
    private Sprite spritePicture;

    private Transform appearanceManager;
    private AppearanceArrange appearanceArrange;

    private bool bCreate;

    void Awake()
    {
        // Any ids assigned before Awake, such as from the Inspector, are discarded here.
        arrangement_ids = new List<int>();
        now_index = 0;

        // Needs a scene object named AppearanceManager that carries an AppearanceArrange, or this
        // line throws.
        appearanceManager = GameObject.Find("AppearanceManager").transform;
        appearanceArrange = appearanceManager.GetComponent<AppearanceArrange>();

        imageList = new List<GameObject>();
        arrangedImage.SetActive(false);
    }

    void Start()
    {
        SetFixInformation();
        bDrag = false;
        bCreate = false;
    }

    public void SetFixInformation()
    {
        string appearanceName = LanguageManager.GetName(appearance_id);
        // A lookup result starting with "Not Found" hides the caption instead of showing that
        // text.
        if (!appearanceName.StartsWith("Not Found"))
        {
            appearanceText.text = appearanceName;
            appearanceText.gameObject.SetActive(true);
        }
        else
        {
            appearanceText.gameObject.SetActive(false);
        }

        appearanceImage.sprite = AssetManager.Instance.GetImage(appearance_id);
    }

    public float GetSize()
    {
        // Returns the sprite's pixel width or height, whichever is larger relative to the panel;
        // e.g. panel 100x200 and sprite 150x250 give ratios 1.5 and 1.25, so 150 is returned.
        Vector3 panelSize = GetComponent<RectTransform>().sizeDelta, appearanceSize = appearanceImage.sprite.textureRect.size;
        return ((appearanceSize.x / panelSize.x) > (appearanceSize.y / panelSize.y)) ? appearanceSize.x : appearanceSize.y;
    }

    public void SetScale(float maxSize, float minSize)
    {
        if (appearanceImage.sprite == null)
        {
            Debug.LogError("Sprite Empty : " + appearance_id);
            return;
        }

        var panelSize = gameObject.GetComponent<RectTransform>().sizeDelta;
        var sizeOfAppearance = appearanceImage.sprite.textureRect.size;

        var calRatio = RallaLin.Caculate.GetAppearanceRatio(panelSize, sizeOfAppearance);
        
        // One uniform factor keeps the sprite's aspect ratio.
        appearanceImage.transform.localScale = new Vector3(calRatio, calRatio, calRatio);
    }

    public int GetUsedCount()
    {
        /* 檢查目前已使用外觀次數 */
        int count = (appearance_id == appearanceArrange.backgroundId) ? 1 : 0;
        // Counts 1 if this appearance is the current background, plus one for each arrangement id
        // that AppearanceArrange reports as placed.
        foreach (int arrangeId in arrangement_ids)
        {
            if (appearanceArrange.CheckAppearanceArranged(arrangeId))
                count++;
        }
        return count;
    }

    public int GetNotUsedId()
    {
        // Returns the first arrangement id not yet placed, or 0 when every id is placed or the
        // list is empty.
        foreach (int ornamentId in arrangement_ids)
        {
            if (!(appearanceArrange.CheckAppearanceArranged(ornamentId)))
                return ornamentId;
        }
        return 0;
    }

    public void SetVaryInformation()
    {
        int count = GetUsedCount();
        // Shows remaining over total, e.g. 5 ids with 2 placed gives "3/5"; canCreate gates drag
        // creation in OnDrag.
        usedText.text = (arrangement_ids.Count - count) + "/" + arrangement_ids.Count;
        canCreate = (count < arrangement_ids.Count);
    }

    private void CreateNewAppearance(Vector3 pos, bool bLogCreate)
    {
        int type = DataManager.Instance.GetAppearanceDataById(appearance_id).appearance_type;

        // Only the appearance type decides the action: 850000 calls ChangeBackground and refreshes
        // every item through arrangeUI, the five listed types place the first unused id at pos and
        // update this counter, and any other type does nothing.
        switch (type)
        {
            case 850000:
                appearanceArrange.ChangeBackground(appearance_id);
                arrangeUI.RefreshAppearanceItem();
                break;
            case 852000:
            case 853000:
            case 854000:
            case 855000:
            case 856000:
                appearanceArrange.AddAppearanceToScreen(GetNotUsedId(), pos, bLogCreate);
                SetVaryInformation();
                break;
            default:
                break;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        /* 點擊此外觀時選取下一個外觀顯示 */
        if (bDrag == true)
            return;

        AudioSourceManager.Instance.PlaySoundClick();

        int usedCount = GetUsedCount();

        // When every id is placed, taps select them in turn: with 3 ids, now_index goes 0, 1, 2,
        // 0.
        if (usedCount == arrangement_ids.Count)
        {
            appearanceArrange.Select(arrangement_ids[now_index]);
            now_index = (now_index + 1) % arrangement_ids.Count;
        }
        else
        {
            // 若庫存數足夠
            CreateNewAppearance(Vector3.zero, true);

            if (postAction != null)
                postAction();
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Until an item is created in this drag, drag events go to the scroll view so the list
        // keeps scrolling.
        if (scrollViewContainer && !bCreate)
            scrollViewContainer.SendMessage("OnDrag", eventData);

        Vector3 mousePos = eventData.position;
        // The stock area's screen y through UICamera; moving the pointer above it counts as
        // pulling the item out of the list.
        float buttonDis = appearanceArrange.UICamera.WorldToScreenPoint(arrangeUI.appearanceStock.position).y;

        // bCreate limits creation to once per drag, and the pointer is mapped through mainCamera
        // so the item appears under it before AppearanceArrange takes over the drag.
        if (canCreate && (bCreate == false) && (mousePos.y > buttonDis))
        {
            bCreate = true;
            CreateNewAppearance(appearanceArrange.mainCamera.ScreenToWorldPoint(eventData.position), true);
            appearanceArrange.StartDrag();
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        bDrag = true;
        // Resetting bCreate lets each new drag create one item.
        bCreate = false;
        if (scrollViewContainer)
            scrollViewContainer.SendMessage("OnBeginDrag", eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        bDrag = false;
        // The scroll view gets the end event only if the drag stayed a scroll.
        if (scrollViewContainer && !bCreate)
            scrollViewContainer.SendMessage("OnEndDrag", eventData);
    }
}
