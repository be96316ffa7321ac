/*
 * Drives one placed store object in the store editor: it turns a GameData.Placement record into a
 * world transform and back, and handles tap, long press and drag input. Dragging snaps the target
 * to GRID_WIDTH steps, Update eases the object toward targetPosition while tilting it by its
 * speed, and TurnLeft and TurnRight animate quarter turns in a coroutine. Selecting lifts the
 * object to SELECT_HEIGHT; deselecting lowers it and pushes pending changes through
 * editManager.UpdateObject. Collision checks and the collision preview go through EditStoreManager
 * and only run while this object is its selectEditPlacement. SetData has to be called before
 * anything that reads the record.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DStore;
using UnityEngine;

public class PlacementScript : MonoBehaviour
{
    private static GameObject selectObject;
    public int placement_id;
    /// <summary>
    /// Placement record given by SetData; PositionToPlacement overwrites its position and rotation
    /// from targetPosition and the current y angle.
    /// </summary>
    private GameData.Placement __data;
    public float RotateTime = 0.3f;
    private Vector3 selectPos;
    private Vector3 selectAngle;
    private GameObject model;
    private bool firstHit;
    private RaycastHit hit;
    /// <summary>
    /// Size of one grid step in world units, read from config in Start; drags move only in whole
    /// multiples of it.
    /// </summary>
    private float GRID_WIDTH;
    /// <summary>
    /// World position at mouse-down; drag targets are this plus the pointer's floor offset, and
    /// ResetPositionAndRotate returns here.
    /// </summary>
    public Vector3 initObjectPos;
    public float initRotate;
    private Vector3 initPointPos;
    /// <summary>
    /// Counts snapped steps taken in CheckMoveOverGrid; reset on each mouse-down.
    /// </summary>
    private int dragCount;
    private CameraDrag cameraDrag;
    private Renderer[] renders;
    public EditStoreManager editManager;
    private Vector3 startPosition;
    /// <summary>
    /// Update eases from startPosition to targetPosition; lastPosition gives the per-frame velocity
    /// used for the tilt.
    /// </summary>
    private Vector3 targetPosition;
    private Vector3 lastPosition;
    private Vector3 lastVelocity;
    public Vector3 startAngle;
    /// <summary>
    /// Y offset of the queued quarter turns relative to startAngle; alreadyTurn is the part the
    /// running animation has already covered.
    /// </summary>
    public float targetAngleY;
    private IEnumerator coroutine;
    private float alreadyTurn;
    /// <summary>
    /// Awake uses 0.3 to set passTime, then Start replaces it with 0.05, so Update's animation
    /// window is 0.1 seconds.
    /// </summary>
    private float MOVE_TIME = 0.3f;
    private float MAX_ANGLE = 15f;
    public float SELECT_HEIGHT = 1f;
    public float MAX_DEGREE = 25f;
    /// <summary>
    /// Seconds since the last move began; Update animates only while this is at most 2 * MOVE_TIME.
    /// </summary>
    public float passTime;
    private bool isCollider;
    /// <summary>
    /// Set by any move or turn; on release a selected object with this set is pushed to
    /// UpdateObject instead of being deselected.
    /// </summary>
    private bool bChangeState;
    /// <summary>
    /// Pending change that SetEditSelect(false) and SetSelect(false) push to the edit manager.
    /// </summary>
    public bool bNeedUpdateData;
    private bool bDrag;
    private float notEditTouchTime;
    /// <summary>
    /// Set once a long press has entered edit mode, so the rest of that touch's drag and release
    /// are ignored; cleared on the next mouse-down.
    /// </summary>
    private bool clickOverAction;
    public bool bSelect;

    public GameData.Placement Data
    {
        // Refreshes position and rotation from the transform first, so callers always get the
        // current layout.
        get
        {
            PositionToPlacement();
            return __data;
        }
    }

    public bool ChangeState
    {
        get
        {
            return bChangeState;
        }
    }

    private void Awake()
    {
        // Looks the managers up by object name, so the scene must contain objects named
        // EditManager and StoreCamera.
        editManager = GameObject.Find("EditManager").GetComponent<EditStoreManager>();
        cameraDrag = GameObject.Find("StoreCamera").GetComponent<CameraDrag>();
        renders = GetComponentsInChildren<Renderer>();
        bSelect = false;
        // passTime becomes 0.6; once Start sets MOVE_TIME to 0.05 it is already past the
        // 0.1-second window, so no move plays on spawn.
        passTime = 2f * MOVE_TIME;
    }

    private void Start()
    {
        bDrag = false;
        GRID_WIDTH = ConfigManager.GetData("store_unit_width").AsFloat;
        firstHit = true;
        dragCount = 0;
        MOVE_TIME = 0.05f;
        lastVelocity = Vector3.zero;
        ResetData();
    }

    /// <summary>
    /// Collapses the move animation onto the current position, so a later Update frame does not
    /// pull the object back toward an old target.
    /// </summary>
    public void ResetData()
    {
        startPosition = transform.position;
        targetPosition = transform.position;
        lastPosition = transform.position;
    }

    /// <summary>
    /// Eases position with SmoothStep over MOVE_TIME; passTime runs on to 2 * MOVE_TIME, where t is
    /// already clamped to 1, so the second half only settles the tilt. With MOVE_TIME 0.05, at
    /// passTime 0.025 t is 0.5 and the object is halfway along.
    /// </summary>
    private void Update()
    {
        passTime += Time.deltaTime;
        if (passTime <= 2f * MOVE_TIME)
        {
            float t = Mathf.SmoothStep(0f, 1f, passTime / MOVE_TIME);
            transform.position = Vector3.Lerp(startPosition, targetPosition, t);
            if (bSelect)
            {
                // The collision preview follows the object while it is selected.
                editManager.UpdateCollisionPositionAndRotate(transform.position, transform.eulerAngles);
            }
            // Doubled per-frame velocity; its rotated x/z parts become tilt angles, clamped to
            // plus or minus MAX_DEGREE.
            Vector3 v = 2f * (transform.position - lastPosition) / Time.deltaTime;
            Vector3 vector = new Vector3(v.z * Mathf.Cos(transform.eulerAngles.y / 6.28318548f) + v.x * Mathf.Sin(transform.eulerAngles.y / 6.28318548f), transform.eulerAngles.y, v.z * Mathf.Sin(transform.eulerAngles.y / 6.28318548f) - v.x * Mathf.Cos(transform.eulerAngles.y / 6.28318548f));
            vector.x = Mathf.Min(Mathf.Max(vector.x, -MAX_DEGREE), MAX_DEGREE);
            vector.z = Mathf.Min(Mathf.Max(vector.z, -MAX_DEGREE), MAX_DEGREE);
            Vector3 eulerAngles = transform.eulerAngles;
            // Unity reports euler angles in 0 to 360; moving values above 180 to negative keeps
            // the Lerp toward a small signed tilt from turning the long way round.
            if (eulerAngles.x > 180f)
            {
                eulerAngles.x -= 360f;
            }
            if (eulerAngles.z > 180f)
            {
                eulerAngles.z -= 360f;
            }
            transform.eulerAngles = Vector3.Lerp(eulerAngles, vector, t);
            lastPosition = transform.position;
            lastVelocity = v;
            return;
        }
        // Outside the animation window the tilt is cleared and only the y rotation is kept.
        transform.eulerAngles = new Vector3(0f, transform.eulerAngles.y, 0f);
    }

    private void OnMouseDown()
    {
        notEditTouchTime = 0f;
        clickOverAction = false;
        // Camera dragging blocks input only while this object is not selected, so a selected
        // object can still be dragged.
        bDrag = (cameraDrag.bDrag && !bSelect);
        if (cameraDrag.IsTouchOverUI)
        {
            return;
        }
        if (!editManager.bGridMode || bDrag || editManager.bOpenPanel)
        {
            return;
        }
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        dragCount = 0;
        // Stores the object position and the pointer projected to the floor, so OnMouseDrag moves
        // the object by the pointer's offset and does not jump it under the pointer.
        initObjectPos = new Vector3(transform.position.x, transform.position.y, transform.position.z);
        initPointPos = editManager.TransPosToFloor(ray, Input.mousePosition);
        // firstHit blocks re-entry until OnMouseUp re-arms it; each new gesture starts with
        // bChangeState cleared.
        if (Physics.Raycast(ray, out hit) && hit.transform == transform && firstHit)
        {
            bChangeState = false;
            firstHit = false;
            Vector3 localScale = transform.localScale;
        }
    }

    private void OnMouseDrag()
    {
        if(clickOverAction) return;
        bDrag = (cameraDrag.bDrag && !bSelect);
        if (cameraDrag.IsTouchOverUI)
        {
            return;
        }
        notEditTouchTime += Time.deltaTime;
        if (bDrag || editManager.bOpenPanel)
        {
            return;
        }
        // Outside grid mode, holding on one's own store longer than shelf_touch_time seconds
        // enters edit mode, opens the edit panel and selects this object.
        if (!editManager.bGridMode && editManager.storeManager.IsMe())
        {
            if (notEditTouchTime > ConfigManager.GetData("shelf_touch_time").AsFloat)
            {
                editManager.GridMode(true);
                editManager.storeMainUI.EditPanelTrigger(true);
                SelectThis();
                clickOverAction = true;
            }
            return;
        }
        // Example: object at (3,1,5), pressed at floor (3.2,0,5.1), pointer now at (4.4,0,5.1)
        // gives (4.2,1,5), which MovePlacement then snaps.
        Vector3 v = initObjectPos + (editManager.TransPosToFloor(Input.mousePosition) - initPointPos);
        if (bSelect)
        {
            // Camera drag is turned off so moving the object does not also pan the view; OnMouseUp
            // turns it back on.
            cameraDrag.enabled = false;
            // Starts from hit.transform, the object hit at mouse-down; the sound plays only when
            // the snapped target actually changes.
            if (MovePlacement(hit.transform.position, v))
            {
                AudioSourceManager.Instance.PlaySoundShelfMove();
            }
        }
    }

    private void OnMouseUp()
    {
        if(clickOverAction) return;
        cameraDrag.enabled = true;
        if (cameraDrag.IsTouchOverUI)
        {
            return;
        }
        if (bDrag || editManager.bOpenPanel)
        {
            return;
        }
        // A tap outside grid mode opens this placement through ClickOnPlacement.
        if (!editManager.bGridMode)
        {
            AudioSourceManager.Instance.PlaySoundShelf();
            editManager.ClickOnPlacement(this);
            return;
        }
        CheckCollsion();
        if (!bSelect)
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hit))
            {
				// An unselected object is selected on tap only if the edit manager accepts the
				// selection position; otherwise an error message pops up.
				if(!editManager.CheckSelectPosition()){
					UIManager.Instance.PreparePopUpMessageItem (LanguageManager.GetErrorMessage(90205));
					UIManager.Instance.PopUpMessage();
				}
                else if (hit.transform == transform)
                {
                    AudioSourceManager.Instance.PlaySoundShelf();
                    SelectThis();
                }
            }
        }
        else if (bChangeState || editManager.CheckCollision(__data))
        {
            editManager.UpdateObject(placement_id);
        }
        else
        {
            SetEditSelect(false);
        }
        firstHit = true;
    }

    public void ResetPosition()
    {
        // targetPosition is set as well, so a running Update ease does not carry the object away
        // from the restored spot.
        targetPosition = selectPos;
        transform.position = selectPos;
        transform.eulerAngles = selectAngle;
        editManager.UpdateCollisionPositionAndRotate(transform.position, transform.eulerAngles);
        PositionToPlacement();
        CheckCollsion();
    }

    public bool MovePlacement(Vector3 _targetPosition)
    {
        return MovePlacement(transform.position, _targetPosition);
    }

    /// <summary>
    /// Keeps the start height and snaps the target; only when the snapped target is at least one
    /// grid step away does it start Update's ease, mark the change and return true, otherwise
    /// nothing changes and it returns false.
    /// </summary>
    public bool MovePlacement(Vector3 _startPosition, Vector3 _targetPosition)
    {
        Vector3 vector = CheckMoveOverGrid(new Vector3(_targetPosition.x, _startPosition.y, _targetPosition.z), _startPosition);
        if (_startPosition != vector)
        {
            startPosition = _startPosition;
            targetPosition = vector;
            passTime = 0f;
            CheckCollsion();
			Debug.Log("MovePlacement : " + placement_id);
            bChangeState = true;
            bNeedUpdateData = true;
            return true;
        }
        return false;
    }

    public void SelectThis()
    {
        // Does nothing while the edit manager is creating or placing; initRotate is kept for
        // ResetPositionAndRotate.
        if (!editManager.IsCreateOrPlace())
        {
            initRotate = __data.rotation;
            SetEditSelect(true);
            isCollider = editManager.CheckCollision(__data);
            editManager.UpdateCollision(isCollider);
        }
    }

    private void CheckCollsion()
    {
        // Acts only for the object the edit manager currently has selected.
        if (editManager.selectEditPlacement != null && editManager.selectEditPlacement == this)
        {
            PositionToPlacement();
            isCollider = editManager.CheckCollision(__data);
            editManager.UpdateCollision(isCollider);
        }
    }

    /// <summary>
    /// Converts the centre in targetPosition to the record's corner position, swapping footprint
    /// sides on quarter turns. Example: width 2, height 1, y angle 90, target (5,_,7) gives
    /// position_x 4.5, position_y 6, rotation 90.
    /// </summary>
    public void PositionToPlacement()
    {
        int num = __data.shelfData.shelf_width;
        int num2 = __data.shelfData.shelf_height;
        // eulerAngles.y lies in 0 to 360, so this yields 0, 90, 180, 270 or 360.
        int num3 = Mathf.RoundToInt(transform.eulerAngles.y / 90f) * 90;
        if (num3 == 90 || num3 == 270)
        {
            int num4 = num;
            num = num2;
            num2 = num4;
        }
        __data.position_x = targetPosition.x - num / 2f;
        __data.position_y = targetPosition.z - num2 / 2f;
        __data.rotation = num3;
    }

    /// <summary>
    /// Reverse of PositionToPlacement: adds half the rotated footprint back to the corner to get
    /// the centre.
    /// </summary>
    private Vector3 PlacementToPotision(GameData.Placement placement)
    {
        float num = placement.position_x;
        float num2 = placement.position_y;
        int num3 = Mathf.RoundToInt((float)placement.shelfData.shelf_width);
        int num4 = Mathf.RoundToInt((float)placement.shelfData.shelf_height);
        int num5 = Mathf.RoundToInt((float)placement.rotation);
        if (num5 == 90 || num5 == 270)
        {
            int num6 = num3;
            num3 = num4;
            num4 = num6;
        }
        float num7 = 0f;
        // SetData assigns __data before calling this, so the type code matches the given record;
        // wall-like types sit at height 0.5, and shelf, checkout and any other code at 0.
        switch (__data.shelfTypeData.shelf_type_code)
        {
            case "shelf":
            case "checkout":
                num7 = 0f;
                break;
            case "wall":
            case "wallNav":
            case "entry":
            case "exit":
            case "wareStore":
                num7 = 0.5f;
                break;
        }
        return new Vector3(num + (float)num3 / 2f, num7, num2 + (float)num4 / 2f);
    }

    public void SetData(GameData.Placement _data)
    {
        __data = _data;
        Vector3 position = PlacementToPotision(__data);
        transform.eulerAngles = new Vector3(0f, (float)__data.rotation, 0f);
        transform.position = position;
    }

    public void InitModel()
    {
        InitModel(__data.shelfData.prefab);
    }

    public void InitModel(string name)
    {
        // A second call does not instantiate again but starts UpgradeShelf instead.
        if (model != null)
        {
            StartCoroutine(UpgradeShelf(name));
            return;
        }
        // The model is parented to this object, so it follows every move and turn of the
        // placement.
        model = Instantiate(AssetManager.Instance.GetPrefab(name, "prefab"), transform);
        model.name = name;
        model.transform.Rotate(0f, 180f, 0f);
    }

    private IEnumerator UpgradeShelf(string name)
    {
        yield return null;
    }

    public void ResetPositionAndRotate()
    {
        Debug.Log("ResetPosition : " + initObjectPos + ", Angles : " + initRotate);
        // Animates back to the mouse-down position at SELECT_HEIGHT, while the rotation saved by
        // SelectThis is restored at once.
        passTime = 0f;
        startPosition = transform.position;
        targetPosition = new Vector3(initObjectPos.x, SELECT_HEIGHT, initObjectPos.z);
        transform.eulerAngles = new Vector3(0f, initRotate, 0f);
    }

    public void SetPositionGrid(Vector3 p)
    {
        // PositionToPlacement then rebuilds the record from targetPosition and the current y
        // angle.
        transform.position = Utils.GetGridPosition(p);
        PositionToPlacement();
    }

    public string GetStringData()
    {
        // Serializes the record with JsonUtility after refreshing it from the transform.
        PositionToPlacement();
        return JsonUtility.ToJson(__data);
    }

    public void SetEditSelect(bool bSelect)
    {
        // Selecting syncs the collision preview to the transform before the manager is told;
        // deselecting first pushes any pending change, then clears the manager's selection.
        if (bSelect)
        {
            editManager.UpdateCollisionPositionAndRotate(transform.position, transform.eulerAngles);
            editManager.ClickOnPlacement(this);
            return;
        }
        if (bNeedUpdateData)
        {
            editManager.UpdateObject(placement_id);
        }
        editManager.ClickOnPlacement(null);
    }

    public void SetSelect(bool b)
    {
        // Selecting saves position and angle for ResetPosition and starts lifting to
        // SELECT_HEIGHT; deselecting pushes pending data and starts lowering to y 0, both through
        // Update's ease.
        bSelect = b;
        if (bSelect)
        {
            selectPos = transform.position;
            selectAngle = transform.eulerAngles;
            targetAngleY = 0f;
            alreadyTurn = 0f;
            passTime = 0f;
            startPosition = transform.position;
            targetPosition = new Vector3(transform.position.x, SELECT_HEIGHT, transform.position.z);
            return;
        }
        if (bNeedUpdateData)
        {
            editManager.UpdateObject(placement_id);
        }
        passTime = 0f;
        startPosition = transform.position;
        targetPosition = new Vector3(transform.position.x, 0f, transform.position.z);
    }

    public void TurnLeft()
    {
        // A turn started during another one stops the old coroutine; subtracting alreadyTurn makes
        // up for the part already turned, because startAngle is read from the half-turned
        // transform. Turning right, 30 degrees in, then right again: targetAngleY 90 + 90 - 30 =
        // 150, ending 180 past the first start.
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
        }
        bChangeState = true;
        bNeedUpdateData = true;
        startAngle = transform.eulerAngles;
        targetAngleY -= 90f;
        targetAngleY -= alreadyTurn;
        alreadyTurn = 0f;
        editManager.UpdateObject(placement_id);
        // Example: y 180 gives (90 / 90) % 4 * 90 = 90.
        __data.rotation = Mathf.RoundToInt((startAngle.y - 90f) / 90f) % 4 * 90;
        coroutine = TurnAnimation();
        StartCoroutine(coroutine);
    }

    public void TurnRight()
    {
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
        }
        bChangeState = true;
        bNeedUpdateData = true;
        startAngle = transform.eulerAngles;
        targetAngleY += 90f;
        targetAngleY -= alreadyTurn;
        alreadyTurn = 0f;
        editManager.UpdateObject(placement_id);
        // Example: y 270 gives (360 / 90) = 4, and 4 % 4 * 90 = 0.
        __data.rotation = Mathf.RoundToInt((startAngle.y + 90f) / 90f) % 4 * 90;
        coroutine = TurnAnimation();
        StartCoroutine(coroutine);
    }

    private IEnumerator TurnAnimation()
    {
        Vector3 targetAngle = startAngle;
        // The end angle is rounded to a multiple of 90, so an interrupted turn still ends on a
        // quarter turn.
        targetAngle.y = Mathf.Round((startAngle.y + targetAngleY) / 90f) * 90f;
        for (float t = 0f; t < RotateTime; t += Time.deltaTime)
        {
            // Eases the angle over RotateTime seconds and moves the collision preview along each
            // frame; when the loop ends, the preview is placed at the exact target and collision
            // is checked again.
            Vector3 vector = Vector3.Lerp(startAngle, targetAngle, Mathf.SmoothStep(0f, 1f, t / RotateTime));
            transform.eulerAngles = vector;
            alreadyTurn = vector.y - startAngle.y;
            editManager.UpdateCollisionPositionAndRotate(transform.position, vector);
            yield return null;
        }
        editManager.UpdateCollisionPositionAndRotate(transform.position, targetAngle);
        CheckCollsion();
        targetAngleY = 0f;
        alreadyTurn = 0f;
    }

    private Vector3 CheckMoveOverGrid(Vector3 v1, Vector3 v2)
    {
        // Snaps the target to the grid and accepts it only if it is at least a full step from v2
        // on x or z. With GRID_WIDTH 1 and v2.x 3: target 3.4 rounds to 3 and v2 is returned; 3.6
        // rounds to 4 and is accepted.
        v1.x = Mathf.Round(v1.x / GRID_WIDTH) * GRID_WIDTH;
        v1.z = Mathf.Round(v1.z / GRID_WIDTH) * GRID_WIDTH;
        if (Mathf.Abs(v1.x - v2.x) >= GRID_WIDTH || Mathf.Abs(v1.z - v2.z) >= GRID_WIDTH)
        {
            dragCount++;
            return v1;
        }
        return v2;
    }

    public bool IsNew()
    {
        // Level 0 marks a placement that has not been built up yet.
        return __data.shelf_level == 0;
    }

    public bool IsPlace()
    {
        return __data.place;
    }

    public bool IsCollider()
    {
        return isCollider;
    }

    public Vector2 GetPickUpPos()
    {
        // Picks one of the shelf's facing directions at random and adds the current y rotation to
        // find which side customers pick items from.
        List<int> shelf_forward = __data.shelfData.shelf_forward;
        int index = UnityEngine.Random.Range (0, shelf_forward.Count);
        float activeView = shelf_forward [index] + transform.localEulerAngles.y;
        Vector2 result = new Vector2(-1f, -1f);
        float num = __data.shelfData.shelf_width;
        float num2 = __data.shelfData.shelf_height;
        // On odd quarter turns the world footprint swaps width and depth.
        if (Mathf.RoundToInt(transform.eulerAngles.y / 90f) % 2 != 0)
        {
            float numSwap = num;
            num = num2;
            num2 = numSwap;
        }
        float num3 = UnityEngine.Random.Range(-num / 2f, num / 2f);
        float num4 = UnityEngine.Random.Range(-num2 / 2f, num2 / 2f);
        float num5 = transform.position.x + num / 2f;
        float num6 = transform.position.x - num / 2f;
        float num7 = transform.position.z + num2 / 2f;
        float num8 = transform.position.z - num2 / 2f;
        // The chosen side gets a point half a unit outside the footprint at a random place along
        // that side: 0 below min z, 1 left of min x, 2 above max z, 3 right of max x. A negative
        // rounded value matches no case and (-1,-1) is returned.
        switch ((int)Mathf.Round(activeView / 90f) % 4)
        {
            case 0:
                result.x = transform.position.x + num3;
                result.y = num8 - 0.5f;
                break;
            case 1:
                result.x = num6 - 0.5f;
                result.y = transform.position.z + num4;
                break;
            case 2:
                result.x = transform.position.x + num3;
                result.y = num7 + 0.5f;
                break;
            case 3:
                result.x = num5 + 0.5f;
                result.y = transform.position.z + num4;
                break;
        }
        return result;
    }

    public void CameraFocus(bool bEdit)
    {
        cameraDrag.CameraFocus(transform.position, bEdit, 0f);
    }
}
