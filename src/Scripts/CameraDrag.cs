/*
 * Moves a rig carrying one or more cameras over a store floor from mouse wheel, mouse drag,
 * one-finger pan and multi-finger pinch and twist input. Update turns screen points into floor
 * points through the edit manager, translates the rig by their difference, then clamps it with
 * PositionLimited against the floor box bounds, shifted by the floor-to-camera vector of the
 * screen-center ray. Coroutines ease pitch, yaw, focus point and orthographic size over time.
 * While they run, bAnimationFinish is false and Update skips input. In orthographic mode
 * FixedCameraHeight pins the rig at CAMERA_MAX_Z and slides it back along its view line.
 */
using UnityEngine;
using System.Collections;
using DStore;
using System.Collections.Generic;
using System;

public class CameraDrag : MonoBehaviour
{
    /// <summary>
    /// InitPosition copies this to every camera in camera_list, and it selects the branch taken by
    /// ZoomIn, PositionLimited and FixedCameraHeight.
    /// </summary>
    public bool orthographic;
    public Camera storeCamera;
    public List<Camera> camera_list;

    /// <summary>
    /// Orthographic size bounds read from config in Awake; ZoomIn clamps the size into this range.
    /// </summary>
    private float VIEW_SIZE_MAX;         // 最遠
    private float VIEW_SIZE_MIN;          // 最近
    private const float ROTATE_DEGREE_MAX = 10;
    private const float ROTATE_DEGREE_MIN = -10;
    /// <summary>
    /// Duration in seconds of the CameraRotate and CameraAnimation coroutines.
    /// </summary>
    private float ROTATE_MAX_TIME = 0.5f;
    /// <summary>
    /// Perspective ZoomIn clamps the rig height into [4, 10]; in orthographic mode
    /// FixedCameraHeight always puts the rig at the maximum.
    /// </summary>
    private float CAMERA_MAX_Z = 10;
    private float CAMERA_MIN_Z = 4;
    /// <summary>
    /// Normal-view pitch, replaced in Start by the child camera's x rotation and restored by
    /// GeneralCamera.
    /// </summary>
    private float rotate_x = 30;

    /// <summary>
    /// Previous mouse position while the left button is held; each frame's pan is measured from it
    /// and it then moves to the current position.
    /// </summary>
    private Vector3 dragOrigin;

    [SerializeField]
    private float rotate_editor_x = 60;

    /// <summary>
    /// Latched when a press starts over UI; while it or bTouchOnOther is set, Update ignores input
    /// until every finger and the left mouse button are released.
    /// </summary>
    private bool    touchOverUI;
    private bool bAnimationFinish;
    public bool bTouchOnOther;
    private bool _bDrag;
    public bool bDrag { get { return _bDrag; } }
    public bool IsTouchOverUI { get { return touchOverUI; } }

    private Coroutine cameraAnimation;

    public float visible_angle { get { return rotate_editor_x; } }

    public float AngleY { get { return transform.eulerAngles.y; } }

    /// <summary>
    /// Horizontal drag length summed over the current press; past 0.01 the gesture counts as a
    /// drag.
    /// </summary>
    private float distance = 0;
    public StoreLayoutManager layoutManager;
    public EditStoreManager editManager;

    private void Awake()
    {
        // The casts require the config values to be boxed floats; any other boxed type throws
        // InvalidCastException.
        VIEW_SIZE_MAX = (float)ConfigManager.GetData("camera_view_distance_max");
        VIEW_SIZE_MIN = (float)ConfigManager.GetData("camera_view_distance_min");
        bAnimationFinish = true;
        bTouchOnOther = false;
        // Runs in Awake, so camera_list must already be assigned.
        InitPosition();
    }

    /// <summary>
    /// Clears the flags so an animation that did not reach its end does not leave input blocked
    /// when the component is enabled again.
    /// </summary>
    private void OnDisable()
    {
        bAnimationFinish = true;
        bTouchOnOther = false;
    }

    void Start()
    {
        touchOverUI = false;
        // Reads the first Camera found on this object or its children.
        rotate_x = GetComponentInChildren<Camera>().transform.eulerAngles.x;
    }
    public void InitPosition()
    {
        for (int i = 0; i < camera_list.Count; i++)
        {
            camera_list[i].orthographic = orthographic;
            if (orthographic) {
                camera_list[i].nearClipPlane = -50; //讓相機中不會顯示到0,0,0點周圍的物件
            }
        }
        if (orthographic)
        {
            
            SetOrthographicSize(11);
            // FixedCameraHeight raises the start point to CAMERA_MAX_Z and shifts x and z back
            // along the view direction.
            transform.position = FixedCameraHeight(new Vector3(-20, 27.5f, -20));
        }
        else
        {
            transform.position = new Vector3(-20, 27.5f, -20);
        }
        distance = 0;
    }

    void Update()
    {
        if (touchOverUI||bTouchOnOther)
        {
            if (Input.touchCount == 0&&!Input.GetMouseButton(0))
            {
                touchOverUI = false;
                bTouchOnOther = false;
            }
            return;
        }

        // Checked before the animation guard so a press that begins on UI stays latched for its
        // whole duration.
        if (Utils.IsPointerOverGameObject())
        {
            touchOverUI = true;
            return;
        }
        if (!bAnimationFinish) return;
        float wheel = Input.GetAxis("Mouse ScrollWheel");

        if (wheel > 0f || wheel< 0f)
        {
            // Scrolling forward gives a negative step, which shrinks the orthographic size or
            // lowers the perspective camera toward the cursor.
            ZoomIn(-wheel*3,Input.mousePosition);
        }


        Vector3 offset = Vector3.zero;

        // With two or more fingers, one frame can pinch-zoom, twist-rotate and pan around the
        // finger centroid.
        if (Input.touchCount >= 2)
        {
            Vector2 originPosition =Vector2.zero;
            Vector2 position = Vector2.zero;
            Vector2 originVec = Vector2.zero;
            float oriDis = 0;
            float dis = 0;
            float angle = 0;
            // Each finger is paired with the next one, wrapping around. For two fingers moving
            // from 200 px apart to 300 px apart, oriDis is 400, dis is 600, and ratio is -200, so
            // ZoomIn gets -2 and zooms in.
            for (int i=0; i<Input.touchCount; ++i)
            {
                Touch touch_i = Input.GetTouch(i);
                Touch touch_j = Input.GetTouch((i + 1) % Input.touchCount);
                Vector2 origin_i = touch_i.position - touch_i.deltaPosition;
                Vector2 origin_j = touch_j.position - touch_j.deltaPosition;
                originPosition += touch_i.position - touch_i.deltaPosition;
                position += touch_i.position;
                oriDis += (origin_i - origin_j).magnitude;
                dis += (touch_i.position - touch_j.position).magnitude;
            }
            originPosition /= Input.touchCount;
            position /= Input.touchCount;
            // Sums, over all fingers, the unsigned angle between each finger's offset from the
            // previous centroid and its offset from the current centroid. The sign is taken from
            // the cross product's z, so a counterclockwise twist on screen adds negative degrees.
            for (int i = 0; i < Input.touchCount; ++i)
            {
                Touch touch = Input.GetTouch(i);
                Vector2 origin_i = touch.position - touch.deltaPosition;
                Vector3 v1 = origin_i - originPosition;
                Vector3 v2 = touch.position - position;
                float agl = Vector3.Angle(v1, v2);
                angle += Vector3.Cross(v1, v2).z > 0 ? -agl : agl;
            }
            float ratio = oriDis - dis;
            ZoomIn(ratio*0.01f,position);
            RotateY(angle);
            // Floor point under the previous centroid minus the one under the current centroid, so
            // the floor follows the fingers.
            offset = -TouchToFloorPosition(position) + TouchToFloorPosition(originPosition);
            _bDrag = true;
        }
        else if (Input.touchCount == 1)
        {
            Touch touch = Input.GetTouch(0);
            // The previous finger position is rebuilt from deltaPosition.
            Vector2 origin = touch.position - touch.deltaPosition;
            offset = -TouchToFloorPosition(touch.position) + TouchToFloorPosition(origin);
        }
        else
        {
            if (Input.GetMouseButtonDown(0))
            {
                dragOrigin = Input.mousePosition;
                // A fresh click only records the start point; panning begins on the next frame.
                return;
            }
            else if (Input.GetMouseButton(0))
            {
                offset = -TouchToFloorPosition(Input.mousePosition) + TouchToFloorPosition(dragOrigin);
                dragOrigin = Input.mousePosition;
            }
            else
            {
                // Nothing is pressed, so the gesture ends and the drag state resets.
                distance = 0;
                _bDrag = false;
                return;
            }
        }

        // Only horizontal motion is kept and added to the drag length.
        offset.y = 0;
        distance += Vector3.Distance(offset, Vector3.zero);
        if (distance > 0.01f)
        {
            _bDrag = true;
            // Called on every moving frame once the threshold is passed, not just once.
            editManager.DragCamera();
        }

        transform.Translate(offset, Space.World);
        PositionLimited();
        StopCameraAnimation();
    }

    /// <summary>
    /// Keeps the rig within the floor box bounds after every move, zoom, rotation and animation
    /// step.
    /// </summary>
    private void PositionLimited()
    {
        if (orthographic)
        {
            //偏移出內容物的計算，讓2個碰撞點各別產生地板平面，用以計算相機可偏移的界線
            Vector3 pos = transform.position;
            Vector3 camOffset = Vector3.Normalize(FloorToCameraVector());
            // Scales the unit vector so its y equals the rig height. For example, (0.5, 0.7, 0.5)
            // at height 10 becomes about (7.1, 10, 7.1), shifting each bound by 7.1.
            camOffset = camOffset *(pos.y / camOffset.y);
            pos.x = Mathf.Min(Mathf.Max(pos.x, editManager.floorBox.bounds.min.x + camOffset.x), editManager.floorBox.bounds.max.x + camOffset.x);
            pos.z = Mathf.Min(Mathf.Max(pos.z, editManager.floorBox.bounds.min.z + camOffset.z), editManager.floorBox.bounds.max.z + camOffset.z);
            // Clamping x and z can move the view line, so the height is re-pinned afterwards.
            transform.position = FixedCameraHeight(pos);
        }
        else
        {
            //偏移出內容物的計算，讓2個碰撞點各別產生地板平面，用以計算相機可偏移的界線
            Vector3 pos = transform.position;
            // Here the vector is used as returned, without normalizing or scaling.
            Vector3 camOffset = FloorToCameraVector();
            pos.x = Mathf.Min(Mathf.Max(pos.x, editManager.floorBox.bounds.min.x + camOffset.x), editManager.floorBox.bounds.max.x + camOffset.x);
            pos.z = Mathf.Min(Mathf.Max(pos.z, editManager.floorBox.bounds.min.z + camOffset.z), editManager.floorBox.bounds.max.z + camOffset.z);
            transform.position = pos;
        }
        
    }

    private Vector3 TouchToFloorPosition(Vector3 pos)
    {
        
        return editManager.TransPosToFloor(pos);
    }

    private Vector3 TouchToFloorPosition()
    {
        return TouchToFloorPosition(Input.mousePosition);
    }
    private Vector3 FloorToCameraVector()
    {
        // The ray comes from Camera.main through the screen center, not from a listed camera.
        Ray ray = Camera.main.ScreenPointToRay(new Vector2(Screen.width/2, Screen.height/2));
        return editManager.FloorToCameraVector(ray);
    }
    private void CheckPositionLimit()
    {
        Vector3 pos = layoutManager.GetScreenCenterGrid();
    }

    /// <summary>
    /// Orthographic mode changes the size of all listed cameras. Perspective mode moves the rig
    /// along the view ray toward the screen point, offset by angles derived from the field of view.
    /// </summary>
    private void ZoomIn(float dis,Vector2 screenOffset)
    {
        if (orthographic)
        {
            Camera.main.orthographicSize += dis;
            SetOrthographicSize(Mathf.Min(Mathf.Max(Camera.main.orthographicSize, VIEW_SIZE_MIN), VIEW_SIZE_MAX));
        }
        else
        {
            Vector3 pos = transform.position;
            // At a height limit, a step beyond that limit is ignored, but a step back is allowed.
            if (pos.y <= CAMERA_MIN_Z && dis < 0 || pos.y >= CAMERA_MAX_Z && dis > 0)
                return;
            float fov = Camera.main.fieldOfView;
            // Horizontal angle is approximated as the field of view times the aspect ratio, scaled
            // by the cursor's offset from center. At screen center both theta and fi are 0.
            float theta = -fov * ((1.0f * Screen.width) / Screen.height)
                * (screenOffset.x - 0.5f*Screen.width) / Screen.width;
            float fi = -fov * (screenOffset.y - 0.5f * Screen.height) / Screen.height;
            Vector3 n = Camera.main.transform.eulerAngles;
            // For a centered cursor, pitch 30 and dis -1: y drops by 0.5, and x and z each grow by
            // about 0.866.
            pos.y += dis * Mathf.Sin(Mathf.PI * (n.x+fi) / 180f);
            float factor = dis * Mathf.Cos(Mathf.PI * (n.x + fi) / 180f);
            float offset = dis * Mathf.Sin(Mathf.PI * theta / 180f);
            pos.x -= factor - offset;
            pos.z -= factor + offset; 
            pos.y = Mathf.Min(Mathf.Max(pos.y, CAMERA_MIN_Z), CAMERA_MAX_Z);
            transform.position = pos;
            
        }
        PositionLimited();
        

    }

    /// <summary>
    /// Rotates about the floor point at screen center. It records that point, applies the new yaw,
    /// then places the rig back along the new reversed forward direction at its current height, so
    /// the same point stays centered.
    /// </summary>
    public void RotateY(float degree)
    {
        Vector3 originFloorPos = TouchToFloorPosition(new Vector2((float)(Screen.width / 2), (float)(Screen.height / 2)));
        float newAngle = transform.eulerAngles.y - degree;
        Vector3 newEulerAngles = transform.eulerAngles;
        newEulerAngles.y = newAngle;
        transform.eulerAngles = newEulerAngles;
        Quaternion rotate = Quaternion.Euler(newEulerAngles);
        Vector3 dir = -(rotate * Vector3.forward);
        // Adding (height / dir.y) steps of dir to a floor point at y 0 gives a point at the
        // current height.
        var target_pos = originFloorPos+ transform.position.y / dir.y * dir  ;
        transform.position = FixedCameraHeight(target_pos);
        PositionLimited();
        // The new yaw is passed on without wrapping into 0 to 360.
        layoutManager.UpdateDegree(newAngle);
    }

    /// <summary>
    /// The argument is an offset, not a destination: the rig is translated by its x and z.
    /// </summary>
    public void MoveToPosition(Vector3 pos)
    {
        pos.y = 0;
        transform.Translate(pos, Space.World);
    }

    /// <summary>
    /// Each frame eases the angles toward targetAngles and the pivot from the starting center floor
    /// point toward floorPos. The rig is then rebuilt from the pivot along the view direction. The
    /// current angles are reread every frame, so each step covers a fraction of the remaining gap.
    /// </summary>
    IEnumerator CameraAnimation(Vector3 targetAngles, Vector3 floorPos)
    {
        bAnimationFinish = false;
        Vector3 camOffset = Vector3.Normalize(FloorToCameraVector());
        Vector3 floorOriginPos = TouchToFloorPosition(new Vector2((float)(Screen.width / 2), (float)(Screen.height / 2)));
        for (float t = 0f; t < ROTATE_MAX_TIME; t += Time.deltaTime)
        {
            float ratio = Mathf.SmoothStep(0f, 1f, t / ROTATE_MAX_TIME);
            Vector3 angle = transform.eulerAngles - (transform.eulerAngles - targetAngles) * ratio;
            transform.eulerAngles = angle;
            Quaternion rotate = Quaternion.Euler(angle);
            Vector3 dir = -(rotate * Vector3.forward);
            var target_pos = floorOriginPos  - (floorOriginPos - floorPos) * ratio + transform.position.y / dir.y * dir;
            transform.position = FixedCameraHeight(target_pos);
            PositionLimited();
            
            yield return null;
        }
        bAnimationFinish = true;
    }

    /// <summary>
    /// Like CameraAnimation, but the pivot stays at the current center floor point, so only the
    /// angles change.
    /// </summary>
    IEnumerator CameraRotate(Vector3 targetAngles)
    {
        bAnimationFinish = false;
        Vector3 floorPos = TouchToFloorPosition(new Vector2((float)(Screen.width / 2), (float)(Screen.height / 2)));
        Vector3 camOffset = Vector3.Normalize(FloorToCameraVector());
        for (float t = 0f; t < ROTATE_MAX_TIME; t += Time.deltaTime)
        {
            float ratio = Mathf.SmoothStep(0f, 1f, t / ROTATE_MAX_TIME);
            Vector3 angle = transform.eulerAngles - (transform.eulerAngles - targetAngles) * ratio;
            transform.eulerAngles = angle;
            Quaternion rotate = Quaternion.Euler(angle);
            Vector3 dir = -(rotate * Vector3.forward);
            Vector3 targetPos = floorPos + transform.position.y / dir.y * dir ;
            transform.position = FixedCameraHeight(targetPos);
            PositionLimited();
            yield return null;
        }
        bAnimationFinish = true;
    }

    public void EditorCamera()
    {
        StopCameraAnimation();
        // Keeps the current yaw and eases the pitch to the edit angle.
        cameraAnimation = StartCoroutine(CameraRotate(new Vector3(rotate_editor_x, AngleY, 0)));
    }
    public void GeneralCamera()
    {
        StopCameraAnimation();
        cameraAnimation = StartCoroutine(CameraRotate(new Vector3(rotate_x, AngleY, 0)));
    }

    /// <summary>
    /// Edit focus tilts to the edit pitch and moves the pivot. Otherwise the view zooms over 1
    /// second, to size 6.5 when orthographic or a distance of 15 in perspective.
    /// </summary>
    public void CameraFocus(Vector3 pos,bool bEdit,float distance = 0)
    {
        if (orthographic)
        {
            
            if (bEdit){
                CameraFocusAndRotate(pos, 5);
            }
            else
                CameraFocus(pos, 1, 6.5f);
        }
        else{
            if (bEdit)
                CameraFocusAndRotate(pos, 15);
            else
                CameraFocus(pos, 1, 15);
        }
    }

    public void StopCameraAnimation()
    {
        // Only the last started animation is tracked, and starting a new one first stops it.
        if(cameraAnimation!=null)
        {
            StopCoroutine(cameraAnimation);
            cameraAnimation = null;
        }
    }

    public void CameraFocus(Vector3 pos, float time, float distance) {
        StopCameraAnimation();
        cameraAnimation = StartCoroutine(ZoomIn(pos, time, distance));
    }

    public void CameraFocusAndRotate(Vector3 pos,float distance) {
        StopCameraAnimation();
        // The target comes from the layout manager with a fixed 0.1.
        Vector3 target=layoutManager.GetScreenPosition(pos, 0.1f);
        cameraAnimation = StartCoroutine(CameraAnimation(new Vector3(rotate_editor_x, AngleY, 0), target));
    }

    /// <summary>
    /// Eases the rig toward the target and, when orthographic, the size from its starting value to
    /// distance. Time advances after the yield, so the first frame uses ratio 0.
    /// </summary>
    IEnumerator ZoomIn(Vector3 pos, float maxTime, float distance)
    {
        var target = FixedCameraHeight(layoutManager.GetScreenPosition(pos,distance));
        float time = 0f;
        float originSize = Camera.main.orthographicSize;
        bAnimationFinish = false;
        

        while (time < maxTime)
        {
            float ratio = Mathf.SmoothStep(0f, 1f, time / maxTime);
            if (orthographic)
            {
                SetOrthographicSize(originSize - (originSize - distance) * ratio);
            }
            // The current position is reread each frame, so the approach compounds toward the
            // target.
            transform.position = FixedCameraHeight(transform.position - (transform.position - target) * ratio);
            yield return null;
            time += Time.deltaTime;
        }
        bAnimationFinish = true;
    }

    IEnumerator CameraRotateAndFocus(Vector3 pos, float maxTime, float distance)
    {
        Vector3 target = layoutManager.GetScreenPosition(pos, distance);
        bAnimationFinish = false;
        float time = 0f;
        float originSize = Camera.main.orthographicSize;
        Vector3 floorPos = TouchToFloorPosition(new Vector2((float)(Screen.width / 2), (float)(Screen.height / 2)));
        Vector3 camOffset = Vector3.Normalize(FloorToCameraVector());
        while (time < maxTime/3f)
        {
            if (orthographic)
            {
                float ratio = Mathf.SmoothStep(0f, 1f, time / maxTime);
                SetOrthographicSize(originSize - (originSize - distance) * ratio*3);
            }
            else
            {
                float ratio = Mathf.SmoothStep(0f, 1f, time / maxTime);
                transform.position = transform.position - (transform.position - target)*ratio;
            }
            float angleRatio= Mathf.SmoothStep(0f, 1f, time / maxTime);
            Vector3 angle = transform.eulerAngles - (transform.eulerAngles - target) * angleRatio;
            transform.eulerAngles = angle;
            Quaternion rotate = Quaternion.Euler(angle);
            Vector3 dir = -(rotate * Vector3.forward);
            Vector3 targetPos = floorPos + transform.position.y / dir.y * dir ;
            transform.position = FixedCameraHeight(targetPos);
            PositionLimited();
            yield return null;
            time += Time.deltaTime;
        }
        bAnimationFinish = true;
    }

    /// <summary>
    /// Sets the same size on every listed camera so they stay in step.
    /// </summary>
    private void SetOrthographicSize(float size)
    {
        foreach (var cam in camera_list)
        {
            cam.orthographicSize = size;
        }
    }


    public void Screenshot()
    {
        StartCoroutine(RecordFrameWithCamera());
    }

    /// <summary>
    /// Renders storeCamera into a temporary screen-sized render texture and copies it into an RGB24
    /// texture, then hands that texture to the share panel.
    /// </summary>
    IEnumerator RecordFrameWithCamera()
    {
        //保证截图时不被遮挡
        yield return new WaitForEndOfFrame();

        RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 1);
        storeCamera.targetTexture = rt;
        storeCamera.Render();

        //激活这个rt, 并从中中读取像素。
        RenderTexture previousActive = RenderTexture.active;
        RenderTexture.active = rt;
        Rect readRect = new Rect(0, 0, Screen.width, Screen.height);
        Texture2D screenShot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        // ReadPixels reads from the active render texture, which is why rt is made active first.
        screenShot.ReadPixels(readRect, 0, 0);
        screenShot.Apply();
        storeCamera.targetTexture = null;
        // Restores the previous target and active texture before the temporary one is destroyed.
        RenderTexture.active = previousActive;
        Destroy(rt);

        GameObject panel=UIManager.Instance.ShowPanel("SharePanel", false, false);
        panel.GetComponent<SharePanel>().Init(screenShot, 0);

    }
    /// <summary>
    /// Slides the point back along the horizontal view direction so it sits at CAMERA_MAX_Z on the
    /// same view line. With pitch 30, yaw 45 and pos.y 0, offset is 10 / tan 30 ≈ 17.32, and x and
    /// z each drop by about 12.25.
    /// </summary>
    public Vector3 FixedCameraHeight(Vector3 pos)
    {
        if (!orthographic)
            return pos;
        Vector3 n = transform.eulerAngles;
        float dis = CAMERA_MAX_Z - pos.y;
        float offset = dis/ Mathf.Tan(n.x * Mathf.PI / 180f);
        float x = offset* Mathf.Sin(n.y * Mathf.PI / 180f);
        float z = offset* Mathf.Cos(n.y * Mathf.PI / 180f);
        return new Vector3(pos.x-x, CAMERA_MAX_Z, pos.z-z);
    }
}
