/*
 * Drives one store worker as a per-frame state machine on a NavMeshAgent: Update reads status and
 * either waits for arrival at a destination or keeps the worker facing its job target, while
 * coroutines time the actual replenish, clean and checkout work. An external manager hands out
 * jobs through GoReplenish, GoCleaning and GoCheckout, and each finished or abandoned job is
 * reported back through aiManager.WorkDone. Claims between workers are shared through the "ocupy"
 * tag on target transforms and through the shelf's stock status. Locking pauses the worker:
 * IsWorkerLockable must be consulted first, because LockingAndClearWork does nothing while
 * isWorking is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class WorkerAI : MonoBehaviour
{
    /// <summary>
    /// Each "go…Walking" state is left by Update once the agent arrives, and the state after it is
    /// where the timed work runs; nextWander lasts a single frame before becoming goWanderWalking.
    /// </summary>
    public enum AIStatus { 
        goCheckoutWalking = 0, 
        checkOut = 1, 
        goReplenishWalking = 2, 
        replenishing = 3, 
        goCleanWalking = 4, 
        cleaning = 5, 
        nextWander = 6, 
        goWanderWalking = 7, 
        wandering = 8,
        locking = 9 
    };

    /// <summary>
    /// Cast from the worker's data size in Start; DEFAULT leaves the field initializers for broom,
    /// clean distance and offsets in place.
    /// </summary>
    public enum ModelSize{DEFAULT = 0, BOY_SMALL = 1, BOY_MEDIUM = 2, BOY_LARGE = 3, GIRL_MEDIUM = 4};

    public int workerId;
	public bool IsCheckoutMember = false;
    public Vector3 checkoutDirection;

    NavMeshAgent charater;
    /// <summary>
    /// World-space distance from the feet to the speech bubble, measured from renderer bounds in
    /// Start and used by GetScreenPos.
    /// </summary>
    float workerHeight;
    ShelfAI targetShelf;
    /// <summary>
    /// Current job target (shelf, garbage or checkout spot); Update reads its tag and position, so
    /// it must be set before a walking status is entered.
    /// </summary>
    Transform target;
    /// <summary>
    /// True only while a work coroutine runs; it blocks locking and is cleared when the work
    /// finishes.
    /// </summary>
    public bool isWorking = false;
    /// <summary>
    /// Holds the Wandering coroutine so a new job or a lock can stop the 60-second wait early.
    /// </summary>
    Coroutine nowCoroutine;

    public AIManager aiManager;
    public Camera bubbleCamera;
    public BubbleEvent bubble;
    private float bubbleLifeTime = 5f;
    /// <summary>
    /// Set while BubbleLifeCountDown runs so repeated refusals do not restart the bubble every
    /// frame.
    /// </summary>
    private bool bubbleAlive;
    public GameObject storeCamera;
    private bool talkCycleOn;
    Coroutine bubbleCoroutine;


    public AIStatus status;
    private ModelSize modelSize;
    /// <summary>
    /// Arrival tolerance for garbage, compared with the agent's remaining distance, because the
    /// walk goes to the garbage's own position.
    /// </summary>
    private float cleanDistance = 0.3f;
    /// <summary>
    /// Local offset of the carried stock box; BroomDistance plays the same role for the broom.
    /// </summary>
    private Vector3 boxDistance;
    private Vector3 BroomDistance;
    private string broomName = "BroomBoyS";

    public  float replenishTime;
    public float cleanTime;
    public float checkoutTime;

    Animator animator;

    void Awake() {
        animator = GetComponent<Animator>();
        charater = GetComponent<NavMeshAgent>();
        bubbleAlive = false;
        talkCycleOn = true;
    }

    void Start()
    {
        // Default is to start wandering; a worker flagged as a checkout member starts idle at the
        // counter instead.
        status = AIStatus.nextWander;
        if (IsCheckoutMember)
        {
            status = AIStatus.checkOut;
            animator.SetTrigger("idle");
        }

        //Set Adpative Speed 
        int workerSpeed = UserManager.Instance.GetPlayerWorkerDataById(workerId).worker_sp;
        float moveMax = ConfigManager.GetData("worker_move_max").AsFloat;
        float moveMin = ConfigManager.GetData("worker_move_min").AsFloat;
        float maxSpeed = ConfigManager.GetData("worker_move_max_spd").AsFloat;
        // Speed scales linearly with the worker's stat and is floored at the minimum, e.g. max 2,
        // reference 100, stat 50 gives 1, raised to 1.2 if the minimum is 1.2; there is no upper
        // clamp.
        float moveSpeed = moveMax * ((float)workerSpeed / maxSpeed);
        if (moveSpeed < moveMin){moveSpeed = moveMin;}
        charater.speed = moveSpeed;

        //Set Adpative Clean Time 

        float cleanFastest = ConfigManager.GetData("worker_clean_fastest_time").AsFloat;
        float cleanSlowest = ConfigManager.GetData("worker_clean_slowest_time").AsFloat;
        float cleanFastestSpeed = ConfigManager.GetData("worker_clean_fastest_spd").AsFloat;
        // Time shrinks as speed grows: fastest 3 s at reference 100 and stat 50 gives 3 / 0.5 = 6
        // s, capped at the slowest value; a stat of zero gives infinity, which the cap also
        // catches, and a stat above the reference drops below the fastest time.
        cleanTime = cleanFastest / ((float)workerSpeed / cleanFastestSpeed);
        if (cleanTime > cleanSlowest){cleanTime = cleanSlowest;}


        //Set Adpative  Replenish Time 
        float replenishFastest = ConfigManager.GetData("worker_replenish_fastest_time").AsFloat;
        float replenishSlowest = ConfigManager.GetData("worker_replenish_slowest_time").AsFloat;
        float replenishFastestSpeed = ConfigManager.GetData("worker_replenish_fastest_spd").AsFloat;
        // Same inverse-speed rule and cap as the clean time.
        replenishTime = replenishFastest / ((float)workerSpeed / replenishFastestSpeed);
        if (replenishTime > replenishSlowest) { replenishTime = replenishSlowest; }

        //Set Adpative Checkout Time 
        float checkoutFastest = ConfigManager.GetData("worker_checkout_fastest_time").AsFloat;
        float checkoutSlowest = ConfigManager.GetData("worker_checkout_slowest_time").AsFloat;
        float checkoutFastestSpeed = ConfigManager.GetData("worker_checkout_fastest_spd").AsFloat;
        // Same inverse-speed rule and cap as the clean time.
        checkoutTime = checkoutFastest / ((float)workerSpeed / checkoutFastestSpeed);
        if (checkoutTime > checkoutSlowest) { checkoutTime = checkoutSlowest; }

        // Size comes from static worker data, while the speed stat above comes from the player's
        // own copy of the worker.
        modelSize = (ModelSize)DataManager.Instance.GetWorkerDataById(workerId).size;

        switch (modelSize)
        {
            case ModelSize.BOY_SMALL:
                broomName = "BroomBoyS";
                cleanDistance = 0.2f;
                boxDistance = new Vector3(0f, 0.1f, 0.3f);
                BroomDistance = new Vector3(0f, 0.7f, 0.23f);
                if (IsCheckoutMember) { 
                    Debug.Log("checkoutDirection: " + checkoutDirection);
                    // A checkout member is shifted along checkoutDirection by a size-specific
                    // amount so the model lines up with the counter; the large model is moved
                    // backwards instead.
                    transform.position = transform.position + checkoutDirection * 0.14f;
                }
                break;
            case ModelSize.BOY_MEDIUM:
                broomName = "BroomBoyM";
                cleanDistance = 0.2f;
                boxDistance = new Vector3(0f, 0.1f, 0.4f);
                BroomDistance = new Vector3(0f, 0.35f, 0.30f);
                if (IsCheckoutMember) { 
                    Debug.Log("checkoutDirection: " + checkoutDirection);
                    transform.position = transform.position + checkoutDirection * 0.07f; 
                }
                break;
            case ModelSize.BOY_LARGE:
                broomName = "BroomBoyL";
                cleanDistance = 0.45f;
                boxDistance = new Vector3(0f, 0.1f, 0.5f);
                BroomDistance = new Vector3(0f, 0.7f, 0.45f);
                if (IsCheckoutMember) {
                    Debug.Log("checkoutDirection: " + checkoutDirection);
                    transform.position = transform.position - checkoutDirection * 0.21f; 
                }
                break;
            case ModelSize.GIRL_MEDIUM:
                broomName = "BroomGirlM";
                cleanDistance = 0.2f;
                boxDistance = new Vector3(0f, 0.1f, 0.3f);
                BroomDistance = new Vector3(0f, 0.7f, 0.23f);
                if (IsCheckoutMember){ 
                    Debug.Log("checkoutDirection: " + checkoutDirection);
                    transform.position = transform.position + checkoutDirection * 0.14f; 
                }
                break;
            default:
                break;
        }

        // Sentinels that any real bound replaces; skinned and plain renderers are merged into one
        // vertical extent.
        float workerBottom = 99999f;
        float workerTop = -99999f;
        SkinnedMeshRenderer[] skinnedMeshChildren = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
        MeshRenderer[] modelChildren = gameObject.GetComponentsInChildren<MeshRenderer>();
        if (skinnedMeshChildren.Length > 0)
        {
            for (int x = 0; x < skinnedMeshChildren.Length; x ++)
            {
                if (skinnedMeshChildren[x].bounds.min.y < workerBottom) { workerBottom = skinnedMeshChildren[x].bounds.min.y; }
                if (skinnedMeshChildren[x].bounds.max.y > workerTop) { workerTop = skinnedMeshChildren[x].bounds.max.y ;}
            }
        }

        if (modelChildren.Length > 0)
        {
            for (int x = 0; x < modelChildren.Length; x++)
            {
                if (modelChildren[x].bounds.min.y < workerBottom) { workerBottom = modelChildren[x].bounds.min.y; }
                if (modelChildren[x].bounds.max.y > workerTop) { workerTop = modelChildren[x].bounds.max.y; }
            }
        }
        // Height of the whole model plus a fixed 0.5 margin so the bubble floats clear of the
        // head.
        workerHeight = workerTop - workerBottom + 0.5f;
    }

    void Update()
    {
        // Drives the walk blend from the agent's actual speed, so stopping the agent also stops
        // the walk animation.
        animator.SetFloat("velocity", charater.velocity.magnitude);
        bubbleFollowing ();

        switch (status)
        {
            case AIStatus.goCheckoutWalking:
                // pathPending is checked first because remainingDistance is not valid until the
                // path has been computed.
                if (!charater.pathPending && charater.remainingDistance == 0 )
                {
                    // Targets the current position so the agent stops exactly where it arrived.
                    charater.SetDestination(transform.position); 
                    status = AIStatus.checkOut;
                    EnterCheckout();
                }
                // The status guard matters because EnterCheckout has just tagged the spot "ocupy"
                // itself; without it the worker would quit on its own claim.
                if (target.tag == "ocupy" && status != AIStatus.checkOut)
                {
                    WorkBreak();
                }
                break;
            case AIStatus.checkOut:
                FaceDirection(transform.position.x + checkoutDirection.x, transform.position.z + checkoutDirection.z);
                break;
            case AIStatus.goCleanWalking:
                // Uses a tolerance rather than zero because the garbage object sits at the
                // destination.
                if (!charater.pathPending && charater.remainingDistance < (cleanDistance))
                {
                    charater.SetDestination(transform.position);
                    status = AIStatus.cleaning;
                    StartCoroutine(Cleaning());
                }
                // Another worker's Cleaning tags the garbage "ocupy", so anyone still walking to
                // it gives up; the guard spares the worker whose own coroutine just set the tag.
                if (target.tag == "ocupy" && status != AIStatus.cleaning)
                {
                    WorkBreak();
                }
                break;
            case AIStatus.cleaning:
                FaceDirection(target.position.x, target.position.z);
                break;
            case AIStatus.goReplenishWalking:
                if (!charater.pathPending && charater.remainingDistance == 0)
                {
                    status = AIStatus.replenishing;
                    StartCoroutine(Replenishing());
                }
                // If the shelf is no longer out of stock before arrival, someone else has handled
                // it and this worker breaks off.
                if (!targetShelf.CheckShelfStatus(ShelfAI.ShelfStatus.OUT_OF_STOCK) && status != AIStatus.replenishing){
                    WorkBreak();
                }
                break;
            case AIStatus.replenishing:
                FaceDirection(target.position.x, target.position.z);
                break;
            case AIStatus.nextWander:
                // Picks a random point in the store and moves on the same frame, so only one
                // destination is requested.
                NextWander();
                status = AIStatus.goWanderWalking;
                break;
            case AIStatus.goWanderWalking:
                if (!charater.pathPending && charater.remainingDistance == 0)
                {
                    status = AIStatus.wandering;
                    // The handle is kept so GoReplenish, GoCleaning, GoCheckout or a lock can cut
                    // the wait short.
                    nowCoroutine = StartCoroutine(Wandering());
                }
                break;
            case AIStatus.wandering:
                break;
            case AIStatus.locking:
                break;
            default:
                break;
        }
    }

    /**  wandering  **/
    private void NextWander()
    {
        charater.SetDestination(DStore.Caculate.GetRandomPositionInStore());
    }

    IEnumerator Wandering()
    {
        // Fixed pause at each wander point before choosing the next one.
        yield return new WaitForSeconds(60f);
        status = AIStatus.nextWander;
    }

    /** Replenish **/
    public void GoReplenish(ShelfAI targetShelfPara)
    {
        // Only the wander wait is stopped; from a checkout post the worker first leaves the
        // counter, which frees the spot.
        if (status == AIStatus.wandering){if (nowCoroutine != null){StopCoroutine(nowCoroutine);}}
        if (IsCheckoutMember){ LeaveCheckout();}
        targetShelf = targetShelfPara;
        target = targetShelf.transform;
        // The 2D pick-up point holds x and z; the destination is put on the ground plane at y = 0.
        Vector2 pickUpPos = targetShelf.GetComponent<PlacementScript>().GetPickUpPos();
        float posx = pickUpPos.x;
        float posz = pickUpPos.y;
        Vector3 shelfPos = new Vector3(posx, 0.0f, posz);
        charater.SetDestination(shelfPos);
        status = AIStatus.goReplenishWalking;
    }

    IEnumerator Replenishing()
    {
        // Blocks locking until the box is put away.
        isWorking = true;
        targetShelf.ReplenishmentStart();

        // The box is parented to the worker so it moves with it, at the size-specific local
        // offset.
        GameObject stockBox = Instantiate(AssetManager.Instance.GetPrefab("StockBox", string.Empty), transform);
        stockBox.transform.localPosition = boxDistance;

        stockBox.GetComponent<Animator>().SetTrigger("pre_replenish");
        animator.SetTrigger("pre_replenish");

        bubble.StartActionCountDown(replenishTime);

        // Duration comes from the adaptive time computed in Start, shown to the player by the
        // bubble countdown.
        yield return new WaitForSeconds(replenishTime);

        // The shelf is released before the end animation so other logic sees it restocked
        // immediately.
        targetShelf.ReplenishmentComplete();
        targetShelf = null;

        stockBox.GetComponent<Animator>().SetTrigger("end_replenish");
        animator.SetTrigger("end_replenish");

        // Waits one second so the end animation can play before the box is removed and the worker
        // is freed.
        yield return new WaitForSeconds(1f);
        Destroy(stockBox);
        status = AIStatus.nextWander;
        isWorking = false;
        aiManager.WorkDone(this);
    }

    /**  Cleaning  **/
    public void GoCleaning(Transform targetGarbage)
    {
        // Same release of wander and checkout as in GoReplenish before taking the new job.
        if (status == AIStatus.wandering) { if (nowCoroutine != null) { StopCoroutine(nowCoroutine); } }
        if (IsCheckoutMember) { LeaveCheckout(); }
        target = targetGarbage;

        charater.SetDestination(target.position);
        status = AIStatus.goCleanWalking;
    }

    IEnumerator Cleaning()
    {
        isWorking = true;
        // A local copy keeps the garbage reachable even after target is cleared later in the
        // coroutine.
        Transform destroyTarget = target;
        GameObject broom = Instantiate(AssetManager.Instance.GetPrefab(broomName, string.Empty), transform);
        broom.transform.localPosition = BroomDistance;

        animator.SetTrigger("pre_clean");
        broom.GetComponent<Animator>().SetTrigger("pre_clean");

        // Claims the garbage so other workers walking to it break off in Update.
        destroyTarget.tag = "ocupy"; 

        bubble.StartActionCountDown(cleanTime);

        yield return new WaitForSeconds(cleanTime);
        // Hidden at the end of the timer, then destroyed after the end animation.
        destroyTarget.gameObject.SetActive(false);

        broom.GetComponent<Animator>().SetTrigger("end_clean");
        animator.SetTrigger("end_clean");

        yield return new WaitForSeconds(1f);
        target = null;
        Destroy(destroyTarget.gameObject);
        Destroy(broom);

        status = AIStatus.nextWander;
        isWorking = false;
        Destroy(destroyTarget.gameObject);
        aiManager.WorkDone(this);
    }

    /** CheckOut **/

    public void GoCheckout(Transform checkoutCounter)
    {
        // Any pending wander wait is stopped regardless of the current status.
        if (nowCoroutine != null) { StopCoroutine(nowCoroutine); }

        // GetComponentsInChildren lists the counter's own transform first, so index 1 is its first
        // descendant, used as the standing spot.
        target = checkoutCounter.GetComponentsInChildren<Transform>()[1];

        // The facing direction runs from the standing spot to the descendant at index 3, flattened
        // to the ground plane.
        float direx = checkoutCounter.GetComponentsInChildren<Transform>()[3].position.x - target.transform.position.x;
        float direz = checkoutCounter.GetComponentsInChildren<Transform>()[3].position.z - target.transform.position.z;
        float tmpRotateAmount = Mathf.Atan2(direx, direz);
        checkoutDirection = new Vector3(direx, 0.0f, direz);
        
        charater.SetDestination(target.position);
        status = AIStatus.goCheckoutWalking;
    }

    void EnterCheckout()
    {
        aiManager.EnterCheckOutMember(this);
        // Marks the spot as taken so other workers sent to it abandon their walk.
        target.tag = "ocupy";
        IsCheckoutMember = true;
    }

    public void LeaveCheckout(){
        // Callers that take a new job overwrite this status; MoveTo does not, so a member moved
        // that way stays in locking.
        status = AIStatus.locking;
        aiManager.LeaveCheckOutMember();
        // Untagging frees the spot for the next checkout member.
        target.tag = "Untagged";
        IsCheckoutMember = false;
        target = null;
    }


    public void CheckOutAction(){
        animator.SetTrigger("check_out");
        StartCoroutine(Checkouting());
    }

    IEnumerator Checkouting(){
        // Held busy for the adaptive checkout time so a lock request is refused meanwhile.
        isWorking = true;
        bubble.StartActionCountDown(checkoutTime);

        yield return new WaitForSeconds(checkoutTime);
        animator.SetTrigger("idle");

        isWorking = false;
        // The manager is told the checkout ended before the coin pop is requested.
        aiManager.CheckOutEnd ();
        aiManager.CheckoutGetCoinPop ();
    }

    public bool IsWorkerLockable()
    {
        // A worker that is not working can always be locked; otherwise a "not" bubble explains the
        // refusal.
        if(!isWorking) { return true;}
        else
        {
            // Only pops a new bubble when none is showing, so repeated calls do not stack them.
            if(!bubbleAlive)
            {
                if (bubbleCoroutine != null) { StopCoroutine(bubbleCoroutine);}
                bubble.PopNotBubble();
                bubbleCoroutine = StartCoroutine(BubbleLifeCountDown());
            }
            return false;
        }
    }

    /// <summary>
    /// Cancels whatever the worker is heading to, stops it, turns it toward the store camera to
    /// greet, and registers it as locked; it does nothing while isWorking is true.
    /// </summary>
    public void LockingAndClearWork()
    {
        if(!isWorking)
        {
            // At the counter the worker only greets; status and checkout membership are left
            // unchanged.
            if (status == AIStatus.checkOut) 
            { 
                transform.LookAt(GameObject.Find("StoreCamera").transform); 
                animator.SetTrigger("greeting");
            }
            else if (status == AIStatus.goCleanWalking) 
            { 
                // The garbage is handed back to the manager so another worker can be sent to it.
                aiManager.GarbageCleanCancel(target); 
                target = null;
                charater.SetDestination(transform.position);
                animator.SetTrigger("greeting");
                transform.LookAt(GameObject.Find("StoreCamera").transform);
                status = AIStatus.locking;
                aiManager.WorkerLocking(this);
            }
            else if (status == AIStatus.goReplenishWalking) 
            { 
                // The shelf's replenish claim is dropped so it can be assigned again.
                targetShelf.ReplenishCancel(); 
                targetShelf = null;
                charater.SetDestination(transform.position);
                animator.SetTrigger("greeting");
                transform.LookAt(GameObject.Find("StoreCamera").transform);
                status = AIStatus.locking;
                aiManager.WorkerLocking(this);
            }
            else {
                // Covers wandering and other states; stopping the wander wait keeps it from
                // setting nextWander during the lock.
                if (nowCoroutine != null) { StopCoroutine(nowCoroutine); }
                charater.SetDestination(transform.position);
                animator.SetTrigger("greeting");
                transform.LookAt(GameObject.Find("StoreCamera").transform);
                status = AIStatus.locking;
                aiManager.WorkerLocking(this);
            }
        }
    }

    public void Unlocking()
    {
        // Checkout members stay at the counter; others report free and resume with a 60-second
        // wander wait.
        if(!IsCheckoutMember)
        {
            aiManager.WorkDone(this);
            status = AIStatus.wandering;
            nowCoroutine = StartCoroutine(Wandering());
        }

    }


    /// <summary>
    /// Abandons the current job when its target was taken, showing a refusal bubble and a head
    /// shake before wandering.
    /// </summary>
    public void WorkBreak(){
        if(!bubbleAlive)
        {
            if (bubbleCoroutine != null) { StopCoroutine(bubbleCoroutine);}
            bubble.PopNotBubble();
            bubbleCoroutine = StartCoroutine(BubbleLifeCountDown());
        }
        animator.SetTrigger("shake_head");
        targetShelf = null;
        target = null;
        charater.SetDestination(transform.position);
        status = AIStatus.wandering;
        nowCoroutine = StartCoroutine(Wandering());
        // Reports the worker free so the manager can assign a new job.
        aiManager.WorkDone(this);
    }

    /** MoveTo **/
    public void  MoveTo(Vector3 pos){
        // Releasing the counter first keeps the checkout spot from staying tagged after the worker
        // walks away.
        if (IsCheckoutMember){ LeaveCheckout();}
        charater.SetDestination(pos);
    }

    IEnumerator BubbleLifeCountDown()
    {
        bubbleAlive = true;
        float timeCount = 0;

        // Counts frame time up to bubbleLifeTime (5 s), then clears the bubble and the handle.
        while (timeCount < bubbleLifeTime)
        {
            timeCount += Time.deltaTime;
            yield return null;
        }
        bubbleAlive = false;
        bubble.ClearBubble();
        bubbleCoroutine = null;
    }

    private void bubbleFollowing(){
        // Runs every frame from Update so the bubble tracks the worker's head.
        bubble.transform.position = GetScreenPos();
    }

    IEnumerator TalkCycle()
    {
        while (talkCycleOn)
        {
            // Random.Range with ints excludes the maximum, so values 0 and 1 out of 0–9 give a 20%
            // chance to speak each cycle.
            int randTalk = Random.Range(0, 10);
            if (randTalk < 2) // want talk
            {                
                string talkString = GetMatchConditionTalk();

                if (bubbleCoroutine != null){StopCoroutine(bubbleCoroutine);}
                bubble.PopChatBubble(talkString);
                bubbleCoroutine = StartCoroutine(BubbleLifeCountDown());
            }
            // The integer range 20–41 yields a wait of 20 to 40 seconds between attempts.
            int randomTime = UnityEngine.Random.Range(20, 41);
            yield return new WaitForSeconds(randomTime);
        }
    }

    /// <summary>
    /// Collects every talk whose condition holds now and returns one at random; entries of
    /// condition type 0 always qualify.
    /// </summary>
    string GetMatchConditionTalk(){
        List<FileData.WorkerTalkInfoData> workerEvent = DataManager.Instance.GetWorkerEventTalkIds(workerId);
        List<string> matchTalk = new List<string>();
        for (int x = 0; x < workerEvent.Count; x++)
        {
            switch(workerEvent[x].condition_type)
            {
                case 0:
                    matchTalk.Add(workerEvent[x].talk_id_string);
                    break;
                case 1:
                    // Type 1 matches when the worker is in the party named by the condition.
                    if (UserManager.Instance.WorkAtWhatParty(workerEvent[x].condition) != -1) { matchTalk.Add(workerEvent[x].talk_id_string); }
                    break;
                case 2:
                    if (aiManager.CheckCustomerIsShopping(workerEvent[x].condition)){ matchTalk.Add(workerEvent[x].talk_id_string); }
                    break;
                case 3:
                    // Type 3 matches only on the calendar day given by the entry's date string.
                    System.DateTime dateTime = DStore.Date.ParseDateTime(workerEvent[x].dateString);
                    if (DStore.Date.IsToday(dateTime))
                    {
                        Debug.Log("talkString match date");
                        matchTalk.Add(workerEvent[x].talk_id_string);
                    }
                    break;
                case 4:
                    // Type 4 adds the talk once for each current buff whose id equals the
                    // condition, so repeated matches weigh that talk more.
                    List<GameData.Buff> currentBuffs = BuffManager.Instance.GetCurrentBuff(DNetworkManager.Now).list;
                    for (int y = 0; y < currentBuffs.Count; y++)
                    {
                        if (currentBuffs[y].id == workerEvent[x].condition){ matchTalk.Add(workerEvent[x].talk_id_string); }
                    }
                    break;
                case 5:
                    break;
            }
        }
        // Uniform pick over the collected list, with the upper bound exclusive.
        int randTalk = UnityEngine.Random.Range(0, matchTalk.Count);
        return matchTalk[randTalk];
    }

    /** Worker BubblePos **/
    public Vector3 GetScreenPos(){
        // Bubble anchor is straight above the worker's pivot by workerHeight.
        return new Vector3(transform.position.x, transform.position.y + workerHeight, transform.position.z);
    }

    private void FaceDirection (float posX, float posZ)
    {
        float direction_x = posX - transform.position.x;
        float direction_z = posZ - transform.position.z;
        // Atan2(x, z) gives the yaw measured from +z toward +x, e.g. a target along +x gives π/2,
        // which becomes 90°.
        float rotateAmount = Mathf.Atan2(direction_x, direction_z);

        Quaternion targetSlerp = Quaternion.Euler(0.0f, rotateAmount / Mathf.PI * 180, 0.0f);
        // Turns a fraction of the way each frame, so the worker rotates smoothly instead of
        // snapping.
        transform.rotation = Quaternion.Slerp(transform.rotation, targetSlerp, Time.deltaTime * 5);
    }
}
