/*
 * Lets the player place, drag, flip, scale, raise and remove decoration sprites over a background,
 * with undo and saving. Update turns mouse or touch input into operation-button presses, selection
 * and the Drag coroutine. Edits start from Select, which snapshots the object's position and data,
 * and end in Record, which pushes an ArrangeStep onto the undo stack and rewrites a temporary
 * save. Placed objects live in the static appearanceOnScreen dictionary keyed by arrangement id,
 * and NewAppearance keeps it to one object per id. Zoom is an index into ArrangeUI's lists,
 * animated by CameraAnimation, which also rescales the operation panel and minimum collider size;
 * layouts load from UserManager and are sent as JSON through DNetworkManager.
 */
using DStore;
using static GameData;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class AppearanceArrange : MonoBehaviour
{
	public int maxAppearance = 100;

	/// <summary>
	/// Number of placed objects; reads 0 before Awake has created the dictionary.
	/// </summary>
	public static int appearanceOnScreenCount
    {
		get { return appearanceOnScreen != null ? appearanceOnScreen.Count : 0; }
	}

    /// <summary>
    /// True while the undo stack holds at least one step, including zoom steps.
    /// </summary>
    public bool HasModify { get { return operatingStack.Count > 0; } }

    //判斷觸控到 UI 
    private bool touchOverUI = false;
    //按下觸控的位置
    private Vector3 mouseDownPos;
    //單位距離，鏡頭移動時，
    private float unitDistance;
    //移動的距離，用來計算觸控是移動還是純點一下
    private float touchMove;
    //觸控判斷
    private Vector3 initPos;
    //物件初始狀態
    private Arrangement initArrangement;
    //拖動起始位置
    Vector3 startPos;
    //選中的物件
    public ArrangementScript selectedObject;
    //射線打到的物件
    private ArrangementScript hitObject;
    //判斷拖動是否啟用
    bool startDrag;
    //填充閃爍用
    bool flashing;

    /// <summary>
    /// Gates all selection and dragging in Update; set only through SwitchArrangeMode.
    /// </summary>
    bool arrangeMode;

    //已擺放物件
    static Dictionary<int, ArrangementScript> appearanceOnScreen;

    /// <summary>
    /// Arrangement ids already picked by clicks at the current spot; TestHitAll uses it to step
    /// through overlapping objects, and it is cleared when every object under the pointer has had a
    /// turn or when a new object is added.
    /// </summary>
    List<int> alreadyClickList;

    /// <summary>
    /// Undo history; Recover pops the newest step first.
    /// </summary>
    Stack<ArrangeStep> operatingStack;

    /// <summary>
    /// The running camera tween, kept so a new zoom can stop it before starting another.
    /// </summary>
    Coroutine cameraCoroutine;

    /// <summary>
    /// Next z depth to hand out; starts at 1 and only grows, so each object created or raised later
    /// gets a lower z than all earlier ones.
    /// </summary>
    int zOrderCount;

    /// <summary>
    /// Minimum collider size for placed objects, 0.75 per axis times the zoom ratio; stays zero
    /// until the first CameraAnimation finishes.
    /// </summary>
    Vector2 minSize;

    Material spriteFlashMaterial;

    /// <summary>
    /// Cached collider bounds of the selected object, used to place the operation panel below it;
    /// refreshed on select, scale and zoom.
    /// </summary>
    Bounds selectedObjectBounds;

    ArrangeUI arrangeUI;

    RaycastHit2D hit;

    public RectTransform appearanceStock;
    public Camera mainCamera;
    public Camera UICamera;
    public SpriteRenderer background;
    public SpriteRenderer streetRoad;
    public RectTransform arrangePanel;
    public GameObject disableRoot;
    public GameObject operationPanel;
    public SpriteRenderer touchRangeSprite;

    [Header("Operation")]
    public BoxCollider2D confirmSprite;
    public BoxCollider2D removeSprite;
    public BoxCollider2D flipSprite;
    public BoxCollider2D goTopSprite;
    public BoxCollider2D scaleSprite;

    /// <summary>
    /// Operation button collider pressed on the last mouse down; an action runs on release only if
    /// the release lands on this same collider.
    /// </summary>
    BoxCollider2D hitSprite;

    void Awake()
    {
        spriteFlashMaterial = Resources.Load("Materials/SpriteFlash") as Material;

        // Replaces the static dictionary, so objects recorded by an earlier instance are
        // forgotten.
        appearanceOnScreen = new Dictionary<int, ArrangementScript>();
        alreadyClickList = new List<int>();
        operatingStack = new Stack<ArrangeStep>();
        zOrderCount = 1;
    }

    void Start()
    {
        startDrag = false;
        flashing = false;
        arrangeMode = false;

        // Loads save slot 0 as soon as the scene starts.
        LoadArrangements(0);
    }

    void Update()
    {
        // Once a press starts over UI, all scene input is ignored until every touch and the left
        // button are released, so a press that begins on a panel never moves or selects objects.
        if (touchOverUI)
        {
            if (Input.touchCount == 0 && !Input.GetMouseButton(0))
            {
                touchOverUI = false;
            }
            return;
        }
        if (Utils.IsPointerOverGameObject())
        {
            touchOverUI = true;
            return;
        }
        // Down and up are checked separately against the operation buttons: the down remembers the
        // button in hitSprite, the up runs it only if it matches, and either way the event is
        // consumed here.
        if ((Input.GetMouseButtonDown(0) && TestHitUI(false))
            || (Input.GetMouseButtonUp(0) && TestHitUI(true)))
        { //如果有命中 UI 把滑鼠事件關掉
            return;
        }
        
        // A down that missed every button clears the remembered one, so a later release over a
        // button does nothing.
        if (Input.GetMouseButtonDown(0))
        {
            hitSprite = null;
        }

        if (!arrangeMode)
        {
            return;
        }

        // While Drag is moving an object startDrag is true; because coroutines resume after
        // Update, the release frame is still seen with startDrag set, so ending a drag does not
        // also select or deselect.
        if (arrangeMode && !startDrag)
        {
            if (Input.GetMouseButtonDown(0))
            {
                // Drag always moves the object that is already selected; a press starts it only
                // when something was selected before this press.
                hitObject = TestHit();
                if(selectedObject != null)
                {
                    StartCoroutine(Drag());
                }
            }
            if (Input.GetMouseButtonUp(0))
            {
                // A click counts only if press and release hit the same object. Releasing on an
                // object already picked in this cycle hands the choice to TestHitAll, which moves
                // on to another object under the pointer.
                if (hitObject != null && TestHit() == hitObject)
                {
                    if (alreadyClickList.IndexOf(hitObject.arrangementId) >= 0)
                    {
                        TestHitAll();
                    }
                    else
                    {
                        Select(hitObject);
                    }
                }
                else
                {
                    // Releasing on empty space or on a different object than was pressed
                    // deselects, which also removes an object that was never confirmed.
                    UnSelect();
                }
            }
        }
    }

    /// <summary>
    /// With bProcess false (mouse down) it only remembers which operation button is under the
    /// pointer; with bProcess true (mouse up) it plays the click sound and runs that button's
    /// action if it is the one remembered. Returns true whenever any of the five button colliders
    /// is hit, so the caller drops the event; the first matching collider in the hit array wins.
    /// </summary>
    private bool TestHitUI(bool bProcess)
    {
        Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit2D[] hits;
        hits = Physics2D.GetRayIntersectionAll(ray);
        if (hits.Length > 0)
        {
            for (int j = 0; j < hits.Length; j++)
            {
               
                if(hits[j].collider == confirmSprite)
                {
                    if (bProcess)
                    {
                        if (hitSprite == confirmSprite)
                        {
                            AudioSourceManager.Instance.PlaySoundClick();
                            ConfirmAppearance();
                        }
                    }
                    else
                    {
                        hitSprite = confirmSprite;
                    }
                    return true;
                }
                else if (hits[j].collider == removeSprite)
                {
                    if (bProcess)
                    {
                        if (hitSprite == removeSprite)
                        {
                            AudioSourceManager.Instance.PlaySoundClick();
                            RemoveAppearance();
                        }
                    }
                    else
                    {
                        hitSprite = removeSprite;
                    }
                    return true;
                }
                else if (hits[j].collider == flipSprite)
                {
                    if (bProcess)
                    {
                        if (hitSprite == flipSprite)
                        {
                            AudioSourceManager.Instance.PlaySoundClick();
                            FlipAppearance();
                        }
                    }
                    else
                    {
                        hitSprite = flipSprite;
                    }
                    return true;
                }
                else if (hits[j].collider == goTopSprite)
                {
                    if (bProcess)
                    {
                        if (hitSprite == goTopSprite)
                        {
                            AudioSourceManager.Instance.PlaySoundClick();
                            AppearanceGoTop();
                        }
                    }
                    else
                    {
                        hitSprite = goTopSprite;
                    }
                    return true;
                }
                else if (hits[j].collider == scaleSprite)
                {
                    if (bProcess)
                    {
                        if (hitSprite == scaleSprite)
                        {
                            AudioSourceManager.Instance.PlaySoundClick();
                            ScaleAppearance();
                        }
                    }
                    else
                    {
                        hitSprite = scaleSprite;
                    }
                    return true;
                }
            }
        }
        return false;
    }
    
    /// <summary>
    /// Returns the ArrangementScript on the first collider the pointer ray returns, or null when
    /// nothing or a non-arrangement collider is hit; the hit is also kept in the hit field.
    /// </summary>
    private ArrangementScript TestHit()
	{
        Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
        if (hit = Physics2D.GetRayIntersection(ray))
        {
            var select = hit.collider.GetComponent<ArrangementScript>();
            if (select != null)
            {
                return select;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns true when obj's GameObject is among all colliders the pointer ray crosses.
    /// </summary>
    private bool TestHitAll(ArrangementScript obj)
    {
        Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit2D[] hits;
        hits = Physics2D.GetRayIntersectionAll(ray);
        for (int i = 0; i < hits.Length; i++)
        {
            if (obj.gameObject == hits[i].collider.gameObject)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Cycles through stacked objects under the pointer. The first hit whose id is not yet in
    /// alreadyClickList is selected; if all were picked, the list is cleared and the first
    /// arrangement in the hit array is selected again. Example: A, B and C overlap and A is
    /// selected; further clicks pick B, then C, then A with the list restarted. With no arrangement
    /// under the pointer it deselects.
    /// </summary>
    private void TestHitAll()
    {
        Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit2D[] hits;
        hits = Physics2D.GetRayIntersectionAll(ray);
        bool bClick = false;
        ArrangementScript frontmost = null;
        for (int i = 0; i < hits.Length; i++)
        {
            var select = hits[i].collider.GetComponent<ArrangementScript>();
            if (select != null && alreadyClickList.IndexOf(select.arrangementId) < 0)
            {
                Select(select);
                AudioSourceManager.Instance.PlaySoundClick();
                bClick = true;
                break;
            }
            else if (select != null && frontmost == null)
            {
                frontmost = select;
            }
        }

        if (!bClick)
        {
            alreadyClickList.Clear();
            if (frontmost != null)
            {
                Select(frontmost);
                AudioSourceManager.Instance.PlaySoundClick();
            }
            else
            {
                UnSelect();
            }
        }
    }

    /// <summary>
    /// Ends the current selection. A dragged move is recorded for undo only if the object was
    /// already confirmed, then marked as settled; an object never confirmed is removed from the
    /// screen.
    /// </summary>
    public void UnSelect()
	{
        if(selectedObject != null)
        {
            selectedObject.Select = false;
            if (!selectedObject.comfirmPosition)
            {
                if (selectedObject.comfirm)
                {
                    RecordOperating();
                }
                selectedObject.comfirmPosition = true;
            }
            if (!selectedObject.comfirm)
            {
                ArrangementScript _selectedObject = selectedObject;
                // Cleared first because RemoveAppearance(ArrangementScript) calls UnSelect again
                // while selectedObject is set, which would loop back here.
                selectedObject = null;
                RemoveAppearance(_selectedObject);
            }
        }

        selectedObject = null;
        SetOperationPanelActive(false);
    }
    
    public void Select(int arrangement_id)
    {
        // Throws KeyNotFoundException if the id has no object on screen.
        var select = appearanceOnScreen[arrangement_id];
        Select(select);
    }

    private void Select(ArrangementScript obj)
	{
        if (obj != null && !alreadyClickList.Contains(obj.arrangementId))
        {
            alreadyClickList.Add(obj.arrangementId);
        }
        if (selectedObject != null && obj == selectedObject)//被選擇是同一個物件時，不做任何事情
            return;//直接返回

        // Deselecting the previous object may record its move or remove it if it was never
        // confirmed.
        UnSelect();
        
        if (obj != null)
        {
            selectedObject = obj;
            selectedObject.Select = true;

            // initPos and initArrangement taken here are what RecordOperating and RemoveAppearance
            // later pass to undo steps.
            initPos = selectedObject.transform.position;
            initArrangement = selectedObject.Data;
            startPos = selectedObject.transform.position;                //取得拖曳開始的距離（底圖的transform）由Camera移至碰撞到的物件
            SetOperationPanelActive(true);

            selectedObjectBounds = selectedObject.GetComponent<BoxCollider2D>().bounds;
            SetOperationPanelPosition();
        }
    }

    private void SetOperationPanelActive(bool bActive)
    {
        operationPanel.SetActive(bActive);
        touchRangeSprite.gameObject.SetActive(bActive);
    }

    /// <summary>
    /// Combines the five operation buttons' collider extents through DStore.Utils.MaxRange;
    /// SetOperationPanelPosition scales it by zoom as the button offset.
    /// </summary>
    private Vector3 GetOperationOffset()
    {
        return DStore.Utils.MaxRange(confirmSprite.bounds.extents, removeSprite.bounds.extents, flipSprite.bounds.extents, scaleSprite.bounds.extents, goTopSprite.bounds.extents);
    }

    private Vector3 GetOperationPosition()
    {
        return DStore.Utils.MaxRange(confirmSprite.transform.localPosition, removeSprite.transform.localPosition, flipSprite.transform.localPosition, scaleSprite.transform.localPosition, goTopSprite.transform.localPosition);
    }

    /// <summary>
    /// Places the operation panel just below the selected object: its y is the object's y minus the
    /// collider half-height and the button offset times the zoom ratio sizeScale. For example, with
    /// scaleList[0] = 5 and the current entry 10, sizeScale is 2, so an offset.y of 0.5 adds 1 unit
    /// of gap. The y is raised when the buttons would fall below the middle of arrangePanel's rect,
    /// and x is kept inside the right screen edge or its mirror across x = 0.
    /// </summary>
    private void SetOperationPanelPosition()
    {
        if (selectedObject != null)
        {
            float sizeScale = ArrangeUI.scaleList[cameraScale] / ArrangeUI.scaleList[0];
            Vector3 offset = GetOperationOffset();
            Vector3 pos = GetOperationPosition();

            var arrangePanelRect = Utils.RectTransformToScreenSpace(arrangePanel);
            float limitScreenMinY = arrangePanelRect.yMin + arrangePanelRect.height / 2;

            Vector3 maxSceenPos = mainCamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0));
            Vector3 newPos = selectedObject.transform.position - new Vector3(0, selectedObjectBounds.extents.y + offset.y * sizeScale, 0);

            if (selectedObject.transform.position.y - (selectedObjectBounds.extents.y + offset.y * sizeScale + pos.y) < limitScreenMinY)
            {
                newPos.y = limitScreenMinY + pos.y;
            }
            if (selectedObject.transform.position.x + pos.x + offset.x * 2 * sizeScale > maxSceenPos.x)
            {
                newPos.x = maxSceenPos.x - pos.x - offset.x * 2 * sizeScale;
            }
            else if (selectedObject.transform.position.x - pos.x - offset.x * 2 * sizeScale < -maxSceenPos.x)
            {
                newPos.x = -maxSceenPos.x + pos.x + offset.x * 2 * sizeScale;
            }

            operationPanel.transform.localPosition = newPos;

            // Keeps the highlight frame on the object as the panel moves.
            SetTouchRange();
        }
    }
   
    //============ Start Drag

    public void StartDrag()
    {
        StartCoroutine(Drag());
    }

    /// <summary>
    /// Moves the selected object with the pointer while the left button is held, then either
    /// removes it or clamps it into the play area.
    /// </summary>
    private IEnumerator Drag()
    {
        Vector3 beginMousePoint = GetMouseWorldPoint();
        ArrangementScript obj = TestHit();                                  //取得點擊的物件
        bool bCheckOnce = false;

        // Limits come from arrangePanel's rect: the lowest allowed y is its vertical middle and
        // the highest is half a height above its top.
        var rect = Utils.RectTransformToScreenSpace(arrangePanel);
        float limitScreenMinY = rect.yMin + rect.height / 2;
        float limitScreenMaxY = rect.yMax + rect.height / 2;
        // Editor-only view of the two limits, shown for 3 seconds.
        Debug.DrawLine(new Vector3(-100, limitScreenMinY), new Vector3(100, limitScreenMinY), Color.green, 3.0f);
        Debug.DrawLine(new Vector3(-100, limitScreenMaxY), new Vector3(100, limitScreenMaxY), Color.green, 3.0f);

        if (selectedObject != null) 
        {
            startPos = selectedObject.transform.position;                //取得拖曳開始的距離（底圖的transform）由Camera移至碰撞到的物件
        }
        else
        {
            yield break;
        }

        while (Input.GetMouseButton(0))
        {
            Vector3 worldPoint = GetMouseWorldPoint();
            float moveDistanceX = worldPoint.x - beginMousePoint.x;
            float moveDistanceY = worldPoint.y - beginMousePoint.y;
            bCheckOnce = true;
            // Movement under 0.02 units on both axes is ignored and beginMousePoint is kept, so
            // slow motion adds up until it passes the threshold; only then does the object jump by
            // the whole accumulated delta.
            if (Mathf.Abs(moveDistanceX) > 0.02f || Mathf.Abs(moveDistanceY) > 0.02f)
            {
                if (selectedObject != null)
                {
                    startDrag = true;
                    selectedObject.transform.position = new Vector3(selectedObject.transform.position.x + moveDistanceX, selectedObject.transform.position.y + moveDistanceY, selectedObject.transform.position.z);

                    // Marks the move as unconfirmed so UnSelect or ConfirmAppearance records it
                    // for undo.
                    selectedObject.comfirmPosition = false;
                    //差距大才會開啟拖曳
                    beginMousePoint = GetMouseWorldPoint();
                }      
                SetOperationPanelPosition();
            }
            yield return null;
        }

        if (selectedObject != null)
        {
            // Releasing more than 2.5 units below the bottom of arrangePanel's rect removes the
            // object; passing startPos makes the undo step put it back where this drag began, not
            // where it was dropped.
            if (selectedObject.transform.position.y < rect.yMin - 2.5f)
            {
                startDrag = false;
                RemoveAppearance(selectedObject, startPos);
                yield break;
            }
            else
            {
                // Otherwise x is clamped to the rect's horizontal span and y between
                // limitScreenMinY plus half the sprite height and limitScreenMaxY, so the sprite's
                // lower edge stays above the lower limit.
                selectedObject.transform.position = new Vector3(Mathf.Max(Mathf.Min(selectedObject.transform.position.x, rect.xMax), rect.xMin), Mathf.Max(Mathf.Min(selectedObject.transform.position.y, limitScreenMaxY), limitScreenMinY + selectedObject.render.bounds.extents.y), selectedObject.transform.position.z);
                SetOperationPanelPosition();
            }
        }
        startDrag = false;
    }

    private Vector3 GetMouseWorldPoint()
    {
        Vector3 mousePoint = Input.mousePosition;
        // Setting depth to minus the camera's z projects the pointer onto the z = 0 plane when the
        // camera sits on the negative z side.
        mousePoint.z = -mainCamera.transform.position.z;
        Vector3 worldPoint = mainCamera.ScreenToWorldPoint(mousePoint);
        return worldPoint;
    }

    //============ End Drag

    #region Mark Operating

    public void ClearRecover()
    {
        // Drops all undo history without changing the scene.
        operatingStack.Clear();
    }

    /// <summary>
    /// Records the position captured at Select and initArrangement, not the current position, so it
    /// is called before the change it guards.
    /// </summary>
    public void RecordOperating()
    {
        if (selectedObject != null)
        {
            Record(new ArrangeChangeStep(this, selectedObject, initPos, initArrangement));
        }
    }

    private void Record(ArrangeStep step)
    {
        operatingStack.Push(step);
        // Every recorded step also rewrites the temporary save, which CheckPreviousArrange offers
        // to restore later.
        SaveTemp();
    }

    public void Recover()
    {
        // Deselecting first can push a step for a pending dragged move, which the pop below then
        // undoes at once, so undo first reverts an unsettled move.
        UnSelect();

        if (operatingStack.Count > 0)
        {
            ArrangeStep step = operatingStack.Pop();
            step.Recover();
            SaveTemp();
            UpdateArrangeList();
        }
        else
        {
            // With nothing to undo, a "cannot_recover" message pops up.
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("cannot_recover"));
            UIManager.Instance.PopUpMessage();
        }

        SetOperationPanelActive(false);
    }

    /// <summary>
    /// Base undo step; subclasses override Recover to put back one change.
    /// </summary>
    private class ArrangeStep
    {
        public ArrangeStep()
        {
        }
        public virtual void Recover()
        {

        }
    }

    /// <summary>
    /// Undoes a zoom by returning to the stored scale index without recording a new step.
    /// </summary>
    private class ArrangeScaleStep : ArrangeStep
    {
        public int scale;

        private AppearanceArrange manager;
        public ArrangeScaleStep(AppearanceArrange _manager, int _scale)
        {
            manager = _manager;
            scale = _scale;
        }

        public override void Recover()
        {
            manager.SetArrangementSize(scale, false);
        }
    }

    /// <summary>
    /// Undoes placing a new object by destroying it and dropping its id, if it is still on screen.
    /// </summary>
    private class ArrangeNewStep : ArrangeStep
    {
        public int arrangementId;

        public ArrangeNewStep(int _id)
        {
            arrangementId = _id;
        }

        public override void Recover()
        {
            if (appearanceOnScreen.ContainsKey(arrangementId))
            {
                Debug.Log("Recover new " + arrangementId);
                Destroy(appearanceOnScreen[arrangementId].gameObject);
                appearanceOnScreen.Remove(arrangementId);
            }
        }
    }

    /// <summary>
    /// Undoes an edit or a removal; the data is stored as a Clone made when the step is built.
    /// </summary>
    private class ArrangeChangeStep : ArrangeStep
    {
        private int arrangementId;
        private int appearanceId;
        private Arrangement data;
        private Vector3 position;

        private AppearanceArrange manager;
        public ArrangeChangeStep(AppearanceArrange _manager, ArrangementScript _arrangement, Vector3 _position, Arrangement _data)
        {
            manager = _manager;
            arrangementId = _arrangement.arrangementId;
            appearanceId = _arrangement.appearancId;
            data = _data.Clone();
            position = _position;
        }

        public override void Recover()
        {
            Debug.Log("Recover change " + arrangementId);
            // If the object is still placed, its data and position are restored in place; if it
            // was removed, NewAppearance builds a new one from the snapshot and marks it
            // confirmed.
            if (appearanceOnScreen.ContainsKey(arrangementId))
            {
                appearanceOnScreen[arrangementId].Data = data;
                appearanceOnScreen[arrangementId].transform.position = position;
            }
            else
            {
                var ownAppearance = manager.NewAppearance(arrangementId, position, data);
                ownAppearance.comfirm = true;
            }
        }
    }

    /// <summary>
    /// Undoes ClearAllAppearance by rebuilding every cleared object; the loop stops at the shortest
    /// of the four lists.
    /// </summary>
    private class ArrangeClearStep : ArrangeStep
    {
        private List<int> arrangementIds;
        private List<int> appearanceIds;
        private List<Arrangement> datas;
        private List<Vector3> positions;

        private AppearanceArrange manager;
        public ArrangeClearStep(AppearanceArrange _manager, List<int> _arrangementIds, List<int> _appearanceIds, List<Arrangement> _datas, List<Vector3> _positions)
        {
            manager = _manager;
            arrangementIds = _arrangementIds;
            appearanceIds = _appearanceIds;
            datas = new List<Arrangement>();
            foreach (Arrangement a in _datas)
            {
                datas.Add(a.Clone());
            }
            positions = _positions;
        }

        public override void Recover()
        {
            for(int i = 0; i < arrangementIds.Count && i < appearanceIds.Count && i < positions.Count && i < datas.Count; i++)
            {
                Debug.Log("Recover clear " + arrangementIds[i]);
                var ownAppearance = manager.NewAppearance(arrangementIds[i], positions[i], datas[i]);
                ownAppearance.comfirm = true;
            }
        }
    }

    #endregion

    #region Arrange Data
    /// <summary>
    /// Loads a numbered layout kept by UserManager; Start uses slot 0.
    /// </summary>
    public void LoadArrangements(int number = 0)
	{
        ArrangeSave arrangeSave = UserManager.Instance.GetArrangeSaveByNumber(number);
        LoadArrangements(arrangeSave);
    }
    
    public void LoadArrangements(ArrangeSave arrangeSave)
    {
        // The dictionary is emptied before children are destroyed so NewAppearance does not
        // destroy them a second time; Destroy only takes effect at the end of the frame.
        appearanceOnScreen.Clear();
        ArrangementScript[] arrangements = GetComponentsInChildren<ArrangementScript>();
        foreach (ArrangementScript i in arrangements)
		{
			Destroy(i.gameObject);
		}

        // The background comes from the player's appearance data, not from the layout being
        // loaded.
        backgroundId = UserManager.Instance.PlayerAppearanceData.background;
        string bgAsset = DataManager.Instance.GetAppearanceDataById(backgroundId).picture;
        background.sprite = AssetManager.Instance.GetImage(bgAsset);

        // Restores the saved zoom without adding an undo step.
        SetArrangementSize(arrangeSave.scale, false);

        List<Arrangement> arrangements2 = arrangeSave.arrangements;

        foreach (Arrangement arrange in arrangements2)
        {
            FileData.AppearanceData data = DataManager.Instance.GetAppearanceDataById(arrange.appearance_id);

            // Entries whose appearance id has no data are skipped; loaded objects are marked
            // confirmed so deselecting them does not remove them.
            if(data != null)
            {
                var newObj = NewAppearance(arrange.arrangement_id, new Vector3(arrange.position_x, arrange.position_y, 0), arrange);
                newObj.comfirm = true;
            }
        }
    }
    
	/// <summary>
	/// Unpacks flip, scale and layer order from a saved Arrangement.
	/// </summary>
	public ArrangementScript NewAppearance(int arrangement_id, [UnityEngine.Internal.DefaultValue("Vector3.zero")] Vector3 initPos, Arrangement _arrangement)
    {
        return NewAppearance(arrangement_id, initPos, _arrangement.bFlip, _arrangement.scale, _arrangement.prior);
    }
    
    /// <summary>
    /// Builds an object from the owned appearance for the arrangement id, with a fresh z, that
    /// appearance's prefab and name, and a layer order of prior or, when prior is 0, the
    /// appearance's default layer_order. The new Data holds only flip, scale and layer order. An
    /// object already placed under the same id is destroyed and replaced, so each id is on screen
    /// at most once.
    /// </summary>
    public ArrangementScript NewAppearance(int arrangement_id, [UnityEngine.Internal.DefaultValue("Vector3.zero")] Vector3 initPos, bool bFlip, int scale, int prior)
    {
		var ownAppearance = UserManager.Instance.GetOwnAppearanceById(arrangement_id);
		initPos.z = -GetAppearanceZOrder();
		GameObject newAppearance = Instantiate(AssetManager.Instance.GetPrefab(ownAppearance.picture), transform);
        newAppearance.transform.position = initPos;
		newAppearance.name = ownAppearance.appearance_id.ToString();
		SpriteRenderer renderer = newAppearance.GetComponent<SpriteRenderer>();
        if (prior == 0)
        {
            prior = ownAppearance.layer_order;
        }
        renderer.sortingOrder = prior;
		ArrangementScript arrangmentScript = newAppearance.GetComponent<ArrangementScript>();
		arrangmentScript.appearancId = ownAppearance.appearance_id;
		arrangmentScript.arrangementId = ownAppearance.arrangement_id;
        arrangmentScript.mainCamera = this.mainCamera;
        arrangmentScript.InitColliderSize(minSize);
        arrangmentScript.Data = new Arrangement() { bFlip = bFlip, scale = scale, prior = prior };

        if (appearanceOnScreen.ContainsKey(ownAppearance.arrangement_id))
        {
            Destroy(appearanceOnScreen[ownAppearance.arrangement_id].gameObject);
            appearanceOnScreen.Remove(ownAppearance.arrangement_id);
        }
        appearanceOnScreen.Add(ownAppearance.arrangement_id, arrangmentScript);
        return arrangmentScript;
    }

    //加入物件到畫面上（新建的）
    public ArrangementScript AddAppearanceToScreen(int arrangement_id, Vector3 pos, bool bLogCreate = false)
    {
        // Adds a new object with no flip, scale 0 and its default layer order, then selects it. It
        // stays unconfirmed, so deselecting before ConfirmAppearance removes it; bLogCreate makes
        // the confirm record an ArrangeNewStep.
        var obj = NewAppearance(arrangement_id, pos, false, 0, 0);
        obj.bLogCreate = bLogCreate;

        // The click cycle restarts with the new object.
        alreadyClickList.Clear();
        Select(obj);
        return obj;
    }

    public void ChangeBackground(int id)
	{
		// Only changes the sprite and stored id; the change is sent with the next save request.
		backgroundId = id;
		string asset = DataManager.Instance.GetAppearanceDataById(backgroundId).picture;
        background.sprite = AssetManager.Instance.GetImage(asset);
    }

    public void SwitchArrangeMode(bool arrange)
    {
        arrangeMode = arrange;

        // Reapplying the current zoom moves the camera to the y for the new mode, taken from
        // cameraPosYArrangeList or cameraPosYList.
        SetArrangementSize();

        if (!arrange)
        {
            UnSelect();
        }
    }
    
    /// <summary>
    /// Collects Data of each ArrangementScript under this object, ordered by layer order ascending
    /// and, for equal order, by descending local z. Example: with equal order, x at z -3 and y at z
    /// -5 give y.z - x.z = -2, so the z -3 object comes first.
    /// </summary>
    private List<Arrangement> GetAllArrangementData()
    {
        List<Arrangement> arrangements = new List<Arrangement>();

        List<ArrangementScript> objs = GetComponentsInChildren<ArrangementScript>().ToList();

        objs.Sort((x, y) => 
        {
            if (x.Prior == y.Prior)
            {
                return Mathf.FloorToInt(y.transform.localPosition.z - x.transform.localPosition.z);
            }
            else
                return x.Prior - y.Prior;
        });

        foreach(ArrangementScript i in objs)
		{
			Arrangement arrangement = i.Data;
			arrangements.Add(arrangement);
		}
		return arrangements;
    }

    /// <summary>
    /// Saves slot 0: the layout JSON is nested as a string inside the request body with the slot
    /// number and background id, and on success a click on the shared return button is simulated.
    /// </summary>
    public void SaveArrangements()
    {
        // Deselecting first settles a pending move and removes an unconfirmed new object before
        // the layout is read.
        UnSelect();

        ArrangeSave save = new ArrangeSave();
        save.arrangements = GetAllArrangementData();
        save.scale = cameraScale;

        SimpleJSON.JSONNode data = SimpleJSON.JSON.Parse("{}");
        data["number"] = 0;
        data["background"] = backgroundId;
        data["arrangements"] = JsonUtility.ToJson(save);

        AppearanceRequest request = new AppearanceRequest();
        request.data = data.ToString();
        request.type = AppearanceRequest.RequestType.SAVE_ARRANGE;
        request.SetCompleteAction(new UnityEngine.Events.UnityAction(() =>
        {
            ExecuteEvents.Execute(UIManager.Instance.returnButton.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        }));
        DNetworkManager.Instance.PushRequest(request);
        DNetworkManager.Instance.StartSend();
    }

    /// <summary>
    /// Same request as SaveArrangements but for the given slot, showing an "appearance_save"
    /// message on success instead of leaving the screen.
    /// </summary>
    public void SaveArchive(int number)
    {
        UnSelect();

        ArrangeSave save = new ArrangeSave();
        save.arrangements = GetAllArrangementData();
        save.scale = cameraScale;

        SimpleJSON.JSONNode data = SimpleJSON.JSON.Parse("{}");
        data["number"] = number;
        data["background"] = backgroundId;
        data["arrangements"] = JsonUtility.ToJson(save);

        AppearanceRequest request = new AppearanceRequest();
        request.data = data.ToString();
        request.type = AppearanceRequest.RequestType.SAVE_ARRANGE;
        request.SetCompleteAction(new UnityEngine.Events.UnityAction(() =>
        {
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("appearance_save"));
            UIManager.Instance.PopUpMessage();
        }));
        DNetworkManager.Instance.PushRequest(request);
        DNetworkManager.Instance.StartSend();
    }
    #endregion

    /// <summary>
    /// Removes every placed object as one undoable step: each is moved under disableRoot rather
    /// than destroyed, and its id, data and position are captured for ArrangeClearStep.
    /// </summary>
    public void ClearAllAppearance()
    {
        List<int> arrangementIds = new List<int>();
        List<int> appearanceIds = new List<int>();
        List<Arrangement> datas = new List<Arrangement>();
        List<Vector3> positions = new List<Vector3>();
        foreach (var pair in appearanceOnScreen)
        {
            arrangementIds.Add(pair.Key);
            appearanceIds.Add(pair.Value.appearancId);
            datas.Add(pair.Value.Data);
            positions.Add(pair.Value.transform.position);
            pair.Value.transform.parent = disableRoot.transform;
        }

        appearanceOnScreen.Clear();

        Record(new ArrangeClearStep(this, arrangementIds, appearanceIds, datas, positions));

        SetOperationPanelActive(false);
        UpdateArrangeList();
    }

    /// <summary>
    /// Accepts the selected object. A new object records an ArrangeNewStep once and clears
    /// bLogCreate; an existing one records its selection-time state if it was dragged. Marking the
    /// position settled keeps UnSelect from recording the same move again.
    /// </summary>
    public void ConfirmAppearance()
    {
        if (selectedObject != null)
        {
            selectedObject.comfirm = true;
            Debug.Log("ConfirmAppearance bLogCreate : " + selectedObject.bLogCreate + ", comfirmPosition : " + selectedObject.comfirmPosition);
            if (selectedObject.bLogCreate)
            {
                Record(new ArrangeNewStep(selectedObject.arrangementId));
                selectedObject.bLogCreate = false;
            }
            else if (!selectedObject.comfirmPosition)
            {
                RecordOperating();
            }

            selectedObject.comfirmPosition = true;
        }

        UnSelect();
    }

    public void RemoveAppearance()
    {
        RemoveAppearance(selectedObject);
    }

    /// <summary>
    /// Deselects first, then removes the object at its current position.
    /// </summary>
    public void RemoveAppearance(ArrangementScript arrangementScript)
    {
        if (selectedObject != null)
        {
            UnSelect();
        }
        RemoveAppearance(arrangementScript, arrangementScript.transform.position);
    }

    public void RemoveAppearance(ArrangementScript arrangementScript, Vector3 position)
    {
        if (arrangementScript == null)
            return;
        // The object is moved under disableRoot instead of destroyed; undo builds a new one rather
        // than reusing it.
        arrangementScript.transform.parent = disableRoot.transform;
        Debug.Log("RemoveAppearance : " + arrangementScript.appearancId);
        appearanceOnScreen.Remove(arrangementScript.arrangementId);
        // Objects whose bLogCreate is still set leave no undo step; others record initArrangement,
        // the data taken at the last Select, with the given position.
        if (!arrangementScript.bLogCreate)
        {
            Record(new ArrangeChangeStep(this, arrangementScript, position, initArrangement));
        }
        
        SetOperationPanelActive(false);
        UpdateArrangeList();
    }

    /// <summary>
    /// Records before flipping so the step holds the pre-flip state.
    /// </summary>
    public void FlipAppearance()
    {
        if (selectedObject == null)
            return;
        RecordOperating();

        selectedObject.Flip = !selectedObject.Flip;
    }

    /// <summary>
    /// Raises the object to the configured appearance_top_order layer and gives it the next, lowest
    /// z.
    /// </summary>
    public void AppearanceGoTop()
    {
        if (selectedObject == null)
            return;
        RecordOperating();

        selectedObject.Prior = ConfigManager.GetData("appearance_top_order").AsInt;
        Vector3 pos = selectedObject.transform.position;
        pos.z = -GetAppearanceZOrder();
        selectedObject.transform.position = pos;
    }

    /// <summary>
    /// Steps the object to its next scale, then rebuilds its collider, highlight frame, cached
    /// bounds and panel position in that order, since panel placement reads the new bounds.
    /// </summary>
    public void ScaleAppearance()
    {
        if (selectedObject == null)
            return;
        RecordOperating();

        selectedObject.ScaleNext();
        selectedObject.InitColliderSize();
        SetTouchRange();
        selectedObjectBounds = selectedObject.GetComponent<BoxCollider2D>().bounds;
        SetOperationPanelPosition();
    }

    /// <summary>
    /// Centres the highlight sprite on the selected object and sizes it from the collider. Example:
    /// collider width 2, sprite half-width 0.5 and localScale.x 1 give size.x = 2 / 0.5 / 2 × 1 =
    /// 2. Needs a selected object.
    /// </summary>
    public void SetTouchRange()
    {
        Vector3 scale = selectedObject.GetColliderSize();

        touchRangeSprite.transform.position = selectedObject.transform.position;
        touchRangeSprite.size = new Vector2((scale.x / touchRangeSprite.sprite.bounds.extents.x) / 2 * selectedObject.transform.localScale.x, (scale.y / touchRangeSprite.sprite.bounds.extents.y) / 2 * selectedObject.transform.localScale.y);
    }

    /// <summary>
    /// True when the arrangement id currently has an object on screen.
    /// </summary>
    public bool CheckAppearanceArranged(int arrangementId)
    {
        return appearanceOnScreen.ContainsKey(arrangementId);
    }

    /// <summary>
    /// Refreshes the arrangement list UI. The first call finds the object named ArrangePanel and
    /// caches its ArrangeUI; later calls reuse the cache. Nothing happens if it is missing.
    /// </summary>
    public void UpdateArrangeList()
    {
        GameObject timelineUI = null;
        if (arrangeUI == null)
        {
            timelineUI = GameObject.Find("ArrangePanel");
        }
        else
        {
            arrangeUI.RefreshAppearanceItem();
        }
        
        if (timelineUI == null)
            return;
        arrangeUI = timelineUI.GetComponent<ArrangeUI>();
        if (arrangeUI == null)
            return;
        arrangeUI.RefreshAppearanceItem();
    }

    public int backgroundId;
    /// <summary>
    /// Returns the current counter and then increments it; the first call gives 1.
    /// </summary>
    public int GetAppearanceZOrder()
    {
        return zOrderCount++;
    }

    #region Scale
    /// <summary>
    /// Index into ArrangeUI.scaleList and the two camera y lists; it changes as soon as a zoom is
    /// requested, before the animation ends.
    /// </summary>
    public int cameraScale;

    /// <summary>
    /// Moves to the previous scale index; at index 0 nothing happens, since SetArrangementSize
    /// rejects -1.
    /// </summary>
    public void ZoomIn()
    {
        SetArrangementSize(cameraScale - 1, true);
    }

    public void ZoomOut()
    {
        SetArrangementSize(cameraScale + 1, true);
    }

    /// <summary>
    /// Reapplies the current zoom without recording; used by SwitchArrangeMode.
    /// </summary>
    public void SetArrangementSize()
    {
        SetArrangementSize(cameraScale, false);
    }

    public void SetArrangementSize(int target, bool bRecord)
    {
        // Indexes that are negative or past any of the three lists are ignored, so ZoomIn and
        // ZoomOut stop at the ends of the lists.
        if (target >= ArrangeUI.scaleList.Length
            || target >= ArrangeUI.cameraPosYArrangeList.Length || target >= ArrangeUI.cameraPosYList.Length || target < 0)
        {
            return;
        }
        //實作方法有兩種
        //1. cam.orthographicSize:物件大小不變，畫面尺寸依照width/height比例調整顯示大小，畫面尺寸會隨著螢幕大小改變
        //2. cam.pixelRect      :物件大小不變，調整scene中顯示真實像素大小，控制顯示真正需要的大小，不會隨著螢幕大小改變

        //這邊使用1
        float ratio = 1f;
        float scale = ArrangeUI.scaleList[target] * ratio;
        float pos = arrangeMode ? ArrangeUI.cameraPosYArrangeList[target] : ArrangeUI.cameraPosYList[target];
        // Stops any unfinished tween so two never drive the camera at once; the new one starts
        // from wherever the camera stopped.
        if (cameraCoroutine != null)
        {
            StopCoroutine(cameraCoroutine);
        }
        cameraCoroutine = StartCoroutine(CameraAnimation(scale, pos));
        // The index from before the change is recorded so undo can return to it.
        if (bRecord)
        {
            Record(new ArrangeScaleStep(this, cameraScale));
        }
        cameraScale = target;
    }

    /// <summary>
    /// Tweens orthographic size and camera y over 0.2 seconds with SmoothStep, scaling the
    /// operation panel and the selected object's minimum collider by the ratio to scaleList[0].
    /// Example: scaleList[0] = 5 and an end size of 10 give a panel scale of 2 and a minimum
    /// collider of 1.5.
    /// </summary>
    private IEnumerator CameraAnimation(float endScale, float endPosY)
    {
        float MAX_TIME = 0.2f;
        float start = mainCamera.orthographicSize;
        Vector3 pos = mainCamera.transform.localPosition;
        for (float t = 0f; t < MAX_TIME; t += Time.deltaTime)
        {
            float sizeScale = Mathf.SmoothStep(start, endScale, t / MAX_TIME);
            operationPanel.transform.localScale = new Vector3(sizeScale / ArrangeUI.scaleList[0], sizeScale / ArrangeUI.scaleList[0], 1);
            mainCamera.orthographicSize = sizeScale;
            mainCamera.transform.localPosition = new Vector3(pos.x, Mathf.SmoothStep(pos.y, endPosY, t / MAX_TIME), pos.z);
            UpdateselectedObjectBounds(new Vector2(0.75f * sizeScale / ArrangeUI.scaleList[0], 0.75f * sizeScale / ArrangeUI.scaleList[0]));
            SetOperationPanelPosition();
            yield return null;
        }

        // The loop stops before t reaches 0.2, so the end values are set exactly afterwards, and
        // every placed object gets the new minimum collider size.
        minSize = new Vector2(0.75f,0.75f) * ArrangeUI.scaleList[cameraScale] / ArrangeUI.scaleList[0];
        foreach (var pair in appearanceOnScreen)
        {
            pair.Value.InitColliderSize(minSize);
        }
        mainCamera.orthographicSize = endScale;
        mainCamera.transform.localPosition = new Vector3(pos.x, endPosY, pos.z);
        UpdateselectedObjectBounds(minSize);
        SetOperationPanelPosition();
    }

    private void UpdateselectedObjectBounds(Vector2 _min)
    {
        if (selectedObject != null)
        {
            selectedObject.InitColliderSize(_min);
            selectedObjectBounds = selectedObject.GetComponent<BoxCollider2D>().bounds;
        }
    }
    #endregion
    
    /// <summary>
    /// Offers to restore the temporary save left by an earlier session: confirming loads it,
    /// cancelling clears it. An empty stored string means there is none.
    /// </summary>
    public void CheckPreviousArrange()
    {
        //檢查是否有前一次的編曲檔
        string saved = SaveManager.Load<string>(true, "Arrange", string.Empty);
        ArrangeSave _arrangeSave = JsonUtility.FromJson<ArrangeSave>(saved);
        if (!string.IsNullOrEmpty(saved))
        {
            UIManager.Instance.PreparePopUpMessageItem(LanguageManager.GetText("has_temp_appearance"));
            UIManager.Instance.PopUpConfirmMessage(() =>
                    {
                        LoadArrangements(_arrangeSave);
                    }, () =>
                     {
                         ClearTempSave();
                     });
        }
    }

    #region Temp Save
    /// <summary>
    /// Writes the current layout and zoom index under the "Arrange" key; Record calls it after
    /// every step.
    /// </summary>
    public void SaveTemp()
    {
        ArrangeSave save = new ArrangeSave();
        save.arrangements = GetAllArrangementData();
        save.scale = cameraScale;

        SaveManager.Save<string>(true, "Arrange", JsonUtility.ToJson(save));
    }

    public void ClearTempSave()
    {
        // An empty string is what CheckPreviousArrange treats as no temporary save.
        SaveManager.Save<string>(true, "Arrange", string.Empty);
    }
    #endregion
}
