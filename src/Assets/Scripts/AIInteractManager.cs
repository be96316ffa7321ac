/*
 * Turns single-finger taps on the store into commands. Tapping a worker selects it. A later tap on
 * an out-of-stock shelf, free garbage, a free checkout counter or an opened floor grid sends it
 * there. Holding an in-store customer for a second starts a drag that can fling it off screen.
 * Update raycasts each new touch and routes the hit, coroutines carry the timed parts through
 * shared fields, and UnlockWorker clears the selection fields and stops the coroutines that read
 * them. The customer chain runs TouchCustomerCount, DragOutCustomer and FlowOutCustomer, each
 * starting the next only when its condition holds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DStore;

public class AIInteractManager : MonoBehaviour
{
    /// <summary>
    /// Master switch checked at the top of Update; while false, new taps are ignored, though
    /// coroutines already running keep going.
    /// </summary>
    public bool interactable;
    public CameraDrag cameraDrag;
    public AIManager aiManager;

    private GameObject dragArrow;
    private GameObject dragOutHint;
    public Transform bubbleCanvas;
    public Camera bubbleCamera;
    /// <summary>
    /// False while a finger is down: set false on a tap's Began phase and back to true by Update
    /// once touchCount is zero, which ends the hold loop in TouchCustomerCount.
    /// </summary>
    private bool touchEnd;
    private Vector2 mouseOriginPos;
    /// <summary>
    /// Customer being held; set after a successful BeTouched and read every frame by
    /// TouchCustomerCount.
    /// </summary>
    private Transform customerInStore;
    private Color redArrowColor = new Color(0.98823529411f, 0.29411764705f, 0.13333333333f, 1f);
    private Color greenArrowColor= new Color(0.19607843137f, 0.94117647058f, 0.61568627450f, 1f);

    /// <summary>
    /// Seconds a selected worker stays selected without a new command, read from the
    /// worker_locking_time config entry.
    /// </summary>
    private float workerLockingTime;
    /// <summary>
    /// GameObject name of the selected worker, empty when none is selected; selection checks and
    /// the countdown coroutine compare workers by this name.
    /// </summary>
    private string selectedName;
    public WorkerAI selectedWorker;
    /// <summary>
    /// Seconds since the selection or the last move command; WorkerSelectedCountDown adds to it
    /// each frame and a floor tap resets it.
    /// </summary>
    private float selectedCountDown;
    /// <summary>
    /// Coroutine handles are kept so UnlockWorker and Update can stop them and so a second copy is
    /// not started while one is stored.
    /// </summary>
    private Coroutine workerSelectCDCoroutine;
    private GameObject movePointer;
    private Coroutine showMPCoroutine;
    private GameObject selectedCircle;
    private Coroutine showSCCoroutine;

    public bool isTutorial;

    // Start is called before the first frame update
    void Start()
    {
        mouseOriginPos = Vector2.zero;
        selectedName = string.Empty;
        selectedWorker = null;
        workerLockingTime = ConfigManager.GetData("worker_locking_time").AsFloat;
        touchEnd = true;
        dragOutHint = null;
        // The pointer and circle markers are created once as hidden children and afterwards only
        // moved and toggled.
        movePointer = Instantiate(AssetManager.Instance.GetPrefab("MovePointer"), transform);
        movePointer.SetActive(false);
        selectedCircle = Instantiate(AssetManager.Instance.GetPrefab("SelectedCircle"), transform);
        selectedCircle.SetActive(false);
    }

    void Update()
    {
        // Skips input while disabled, while the camera is being dragged or while the pointer is
        // over UI, so a camera pan or a UI tap never issues a command.
        if (!interactable || !cameraDrag.isActiveAndEnabled || cameraDrag.bDrag)
        {
            return;
        }
        if (Utils.IsPointerOverUI())
        {
            return;
        }
        // Only the Began phase of the first touch issues commands; the rest of that touch is
        // followed by the coroutines.
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.GetTouch(0).position);

                if(!interactable || !cameraDrag.isActiveAndEnabled || cameraDrag.bDrag)
                {
                    return;
                }
                if (Utils.IsPointerOverUI())
                {
                    return;
                }

                touchEnd = false;

                RaycastHit hit;
                if (Physics.Raycast(ray, out hit))
                {
                    // In-store customers start the one-second hold check only when BeTouched
                    // returns true, while outdoor ones just pop their bubble; bTouchOnOther tells
                    // the camera this touch hit an object.
                    if (hit.collider.gameObject.layer == 8 && hit.collider.tag == "Customer")
                    {
                        AudioSourceManager.Instance.PlaySoundCustomer();
                        cameraDrag.bTouchOnOther = true;
                        if (hit.collider.GetComponent<MainCustomerAI>().isActiveAndEnabled)
                        {
                            bool ret = hit.collider.GetComponent<MainCustomerAI>().BeTouched();
                            if (ret)
                            {
                                customerInStore = hit.transform;
                                StartCoroutine(TouchCustomerCount());
                            }
                        }
                        else if (hit.collider.GetComponent<OutDoorCustomerAI>().isActiveAndEnabled)
                        {
                            hit.collider.GetComponent<OutDoorCustomerAI>().PopXBubble();
                        }

                        return;
                    }
                    else if (hit.collider.gameObject.layer == 8 && hit.collider.tag == "Worker")
                    {
                        // A different worker takes the selection only if IsWorkerLockable allows
                        // it; the previous worker is released first, on its side with Unlocking
                        // and here with UnlockWorker, which also stops the old countdown and
                        // circle coroutines and clears their handles.
                        if (selectedName != hit.collider.gameObject.name)
                        {
                            WorkerAI worker = hit.collider.GetComponent<WorkerAI>();
                            if (worker.IsWorkerLockable())
                            {
                                if (selectedWorker != null)
                                {
                                    selectedWorker.Unlocking();
                                }
                                UnlockWorker();

                                AudioSourceManager.Instance.PlaySoundWorker();
                                selectedName = hit.collider.gameObject.name;
                                selectedWorker = hit.collider.GetComponent<WorkerAI>();
                                selectedCountDown = 0;
                                selectedWorker.LockingAndClearWork();
                                if (workerSelectCDCoroutine == null)
                                {
                                    workerSelectCDCoroutine = StartCoroutine(WorkerSelectedCountDown());
                                }
                                if (showSCCoroutine == null)
                                {
                                    showSCCoroutine = StartCoroutine(ShowSelectedCircle());
                                }
                                Debug.Log("Locking worker: " + selectedName);
                            }
                        }
                        else if (selectedName == hit.collider.gameObject.name)
                        {
                            selectedWorker.Unlocking();
                            UnlockWorker();
                        }
                        cameraDrag.bTouchOnOther = true;
                        return;
                    }
                    else
                    {
                        // With a worker selected, the tapped object becomes its order; the
                        // branches are tried in turn and the first match wins.
                        if (selectedWorker != null)
                        {
                            // Only an out-of-stock shelf takes the order; a tap on a stocked shelf
                            // returns and keeps the selection.
                            if (hit.collider.gameObject.layer == 16 && hit.collider.tag == "shelf")
                            {
                                ShelfAI shelf = hit.collider.GetComponent<ShelfAI>();
                                if (shelf.CheckShelfStatus(ShelfAI.ShelfStatus.OUT_OF_STOCK))
                                {
                                    selectedWorker.GoReplenish(shelf);
                                    UnlockWorker();
                                }
                                return;
                            }
                            else if (hit.collider.name == "Garbage" && hit.collider.tag != "ocupy")
                            {
                                selectedWorker.GoCleaning(hit.collider.transform);
                                UnlockWorker();
                                return;
                            }
                            else if (hit.collider.name == "checkoutCounter" && hit.collider.GetComponentsInChildren<Transform>()[1].tag != "ocupy")
                            {
                                selectedWorker.GoCheckout(hit.collider.transform);
                                UnlockWorker();
                                return;
                            }
                            else
                            {
                                OpenGrid grid = hit.collider.GetComponent<OpenGrid>();
                                if (grid != null && grid.opened)
                                {
                                    // The previous pointer coroutine is stopped so its 1.25 s
                                    // timer cannot hide the marker placed by this tap.
                                    if (showMPCoroutine != null)
                                    {
                                        StopCoroutine(showMPCoroutine);
                                    }
                                    showMPCoroutine = StartCoroutine(ShowMovePointer(hit.point));
                                    selectedWorker.MoveTo(hit.point);
                                    // Resetting the countdown gives the worker another full lock
                                    // period after each move, so several moves can be chained.
                                    selectedCountDown = 0;
                                    return;
                                }

                                //hit empty, clear worker
                                selectedWorker.Unlocking();
                                UnlockWorker();

                                return;
                            }
                        }
                    }
                }
            }
        }
        // Reached only when the early-return checks above pass, so touchEnd is updated only on
        // those frames.
        if (Input.touchCount == 0)
        {
            touchEnd = true;
        }
    }

    /// <summary>
    /// Clears only this manager's selection state and hides the circle; it does not call the
    /// worker's Unlocking, so callers releasing the worker call that first, while the order
    /// branches skip it after giving the worker a task.
    /// </summary>
    public void UnlockWorker()
    {
        if(selectedWorker != null)
        {
            Debug.Log("Unlock worker: " + selectedName);
            selectedName = string.Empty;
            selectedWorker = null;
            if(showSCCoroutine != null)
            {
                StopCoroutine(showSCCoroutine);
            }
            showSCCoroutine = null;
            selectedCircle.SetActive(false);
            if (workerSelectCDCoroutine != null)
            {
                StopCoroutine(workerSelectCDCoroutine);
            }
            workerSelectCDCoroutine = null;
        }
    }

    /// <summary>
    /// Captures the name at start, so if another worker is selected meanwhile the loop exits
    /// without releasing the new one. With a lock time of 5, an idle worker is released after a
    /// little over 5 seconds of frames, and each MoveTo restarts the count at 0.
    /// </summary>
    private IEnumerator WorkerSelectedCountDown()
    {
        string coroutineWorkerName = selectedName;
        while (selectedCountDown <= workerLockingTime && selectedName == coroutineWorkerName)
        {
            selectedCountDown += Time.deltaTime;
            yield return null;
        }
        if (selectedName == coroutineWorkerName)
        {
            selectedWorker.Unlocking();
            UnlockWorker();
        }
        // When UnlockWorker stops this coroutine this line is not reached, which is why
        // UnlockWorker nulls the handle itself.
        workerSelectCDCoroutine = null;
    }

    private IEnumerator ShowMovePointer(Vector3 pos)
    {
        // Uses the hit's x and z but a fixed height of 0.01, just above y = 0.
        movePointer.transform.position = new Vector3(pos.x, 0.01f, pos.z);
        movePointer.SetActive(true);
        movePointer.GetComponent<Animator>().SetTrigger("OnTrigger");
        // Hidden after 1.25 s unless Update stops this coroutine first for a newer tap.
        yield return new WaitForSeconds(1.25f);
        movePointer.SetActive(false);
    }

    private IEnumerator ShowSelectedCircle()
    {
        Vector3 selectedWorkerPos = selectedWorker.transform.position;
        selectedCircle.transform.position = new Vector3(selectedWorkerPos.x, 0.01f, selectedWorkerPos.z);
        selectedCircle.SetActive(true);
        // Follows the worker every frame until the selection is cleared.
        while (selectedWorker != null)
        {
            selectedWorkerPos = selectedWorker.transform.position;
            selectedCircle.transform.position = new Vector3(selectedWorkerPos.x, 0.01f, selectedWorkerPos.z);
            yield return null;
        }
        selectedCircle.SetActive(false);
    }

    /// <summary>
    /// The hint's circle fills from 0 to 1 over one second while the finger stays down. Releasing
    /// at 0.6 s leaves touchTime below 1 and no drag starts; holding the full second hands the
    /// customer to DragOutCustomer.
    /// </summary>
    private IEnumerator TouchCustomerCount()
    {
        float touchTime = 0;
        if (dragOutHint == null)
        {
            // Created on first use, then reused by toggling it.
            dragOutHint = Instantiate(AssetManager.Instance.GetPrefab("DragOutHint"), bubbleCanvas, false);
        }
        else
        {
            dragOutHint.SetActive(true);
        }
        while (!touchEnd && touchTime < 1)
        {
            dragOutHint.transform.position = customerInStore.GetComponent<MainCustomerAI>().GetScreenPos();
            dragOutHint.transform.Find("Circle").GetComponent<Image>().fillAmount = touchTime;
            touchTime += Time.deltaTime;
            yield return null;
        }
        dragOutHint.SetActive(false);
        dragOutHint.transform.Find("Circle").GetComponent<Image>().fillAmount = 0;
        if (touchTime >= 1)
        {
            StartCoroutine(DragOutCustomer(customerInStore));
        }
    }

    private IEnumerator DragOutCustomer(Transform customer)
    {
        //Create drag arrow
        if (dragArrow == null)
        {
            dragArrow = Instantiate(AssetManager.Instance.GetPrefab("DragArrow"), bubbleCanvas, false);
            dragArrow.transform.position = customer.position;
        }
        customer.GetComponent<MainCustomerAI>().BeDraged();
        Vector2 mouseLastPos = bubbleCamera.WorldToScreenPoint(customer.position);
        // The customer's screen position is taken once; the arrow is measured from that point for
        // the whole drag.
        Vector2 customerPosOnScreen = bubbleCamera.WorldToScreenPoint(customer.position);
        float lastTheta = 0;
        while (Input.touchCount > 0)
        {
            //Calculate arrow
            Vector2 mousePosOnScreen = Input.GetTouch(0).position;

            // 57.29578 converts radians to degrees, giving the finger's angle around the customer;
            // the rotation is theta - 270, so a finger straight right (theta 0) gives -270 and one
            // straight above (theta 90) gives -180.
            float theta = Mathf.Atan2(mousePosOnScreen.y - customerPosOnScreen.y, mousePosOnScreen.x - customerPosOnScreen.x) * 57.29578f;
            dragArrow.transform.localEulerAngles = new Vector3(0, 0, theta - 90 - 180);
            float distance = Vector2.Distance(mousePosOnScreen, customerPosOnScreen);
            // The arrow's height equals the finger's pixel distance from the customer, with its
            // width fixed at 84.
            dragArrow.GetComponent<RectTransform>().sizeDelta = new Vector2(84, distance);
            // Scales with camera zoom relative to an orthographic size of 5; at size 10 the arrow
            // is drawn twice as large.
            float cameraScale = bubbleCamera.orthographicSize / 5;
            dragArrow.transform.localScale = new Vector3(cameraScale, cameraScale, 1);
            mouseLastPos = Input.mousePosition;
            lastTheta = theta - 90;
            // 100 pixels is the throw threshold, and the color shows whether releasing now would
            // throw the customer.
            if (distance > 100)
            {
                dragArrow.GetComponent<Image>().color = greenArrowColor;                
            }
            else
            {
                dragArrow.GetComponent<Image>().color = redArrowColor;
            }

            yield return null;
        }
        // After release the last position decides: beyond 100 pixels the customer is thrown,
        // otherwise its previous status is restored.
        if(Vector2.Distance(mouseLastPos, customerPosOnScreen) > 100)
        {
            float x = Mathf.Abs(30 * Mathf.Tan(lastTheta * Mathf.Deg2Rad));

            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            Vector3 mouseOnPlane = Vector3.zero;

            if (Physics.Raycast(ray, out hit))
            {
                mouseOnPlane = hit.point;
            }

            // The target lies opposite the touched ground point, ten times as far from the
            // customer: customer at (0,0,0) and hit at (1,0,2) give (-10,0,-20). If the raycast
            // misses, mouseOnPlane stays at the world origin and the direction comes from that.
            Vector3 outPoint = customer.position - 10 * (mouseOnPlane - customer.position);
            StartCoroutine(FlowOutCustomer(customer, outPoint));
        }
        else
        {
            //Drag but not flow out
            customer.GetComponent<MainCustomerAI>().ResumeStatus();
        }


        // The arrow is destroyed after every drag, so the next drag creates a new one.
        Destroy(dragArrow);
        dragArrow = null;
        yield break;
    }

    private IEnumerator FlowOutCustomer(Transform customer, Vector3 outPoint)
    {
        // Throwing a customer clears the tutorial flag.
        if (isTutorial)
        {
            isTutorial = false;
        }
        AudioSourceManager.Instance.PlaySoundCustomerFly();
        // The NavMeshAgent is disabled so it no longer drives the position that is set by hand
        // below.
        customer.GetComponent<UnityEngine.AI.NavMeshAgent>().enabled = false;

        Vector3 customerOriPos = customer.position;
        Vector2 player2DPosition = Camera.main.WorldToScreenPoint(customer.position);

        while (player2DPosition.x < Screen.width 
            && player2DPosition.x > 0 
            && player2DPosition.y < Screen.height 
            && player2DPosition.y > 0)
        {
            // Lerp by Time.deltaTime moves a fraction of the remaining distance each frame, about
            // 1/60 at 60 fps, so the customer slows as it nears outPoint; the loop ends once its
            // screen point is off screen or on an edge, then LifeEnd runs.
            customer.position = Vector3.Lerp(customer.position, outPoint, Time.deltaTime);
            player2DPosition = Camera.main.WorldToScreenPoint(customer.position);
            yield return null;
        }
        customer.GetComponent<MainCustomerAI>().LifeEnd();
    }
}
