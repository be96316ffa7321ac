/*
 * Drives one store customer through a per-frame state machine in Update, keyed on status: it walks
 * to a random set of shelves, waits at each, queues at a randomly chosen checkout, is served, then
 * leaves and destroys itself. normalInit (which calls parameterInit) must run first, because it
 * builds the shelf lists, checkout slots and NavMeshAgent reference that Update relies on.
 * Checkout slots are shared with other customers through Transform tags: a customer marks its slot
 * "ocupy" and resets it to "Untagged" when moving ahead or finishing. Touching or dragging parks
 * the current status and destination in resumeStatus/resumeDestination and restores them later. A
 * speech bubble is kept above the head and timed out by coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class MainCustomerAI : MonoBehaviour
{
    //custom
    public int customerId;
    public int customerLv;
    /// <summary>
    /// Parent whose child ShelfAI components become this customer's candidate shelves.
    /// </summary>
    public GameObject shelfFullStockRoot;
    public AIManager aiManager;
    public Vector3 endPoint;

    //global
    private Animator animator;
    private NavMeshAgent charater;
    private List<ShelfAI> allShelf;
    /// <summary>
    /// Shelves not yet chosen for this visit; picks are removed so the same shelf isn't pushed
    /// twice during normalInit.
    /// </summary>
    private List<ShelfAI> unShopShelf;
    /// <summary>
    /// Shelves still to visit; GoShopping pops one per trip and an empty stack sends the customer
    /// to the checkout.
    /// </summary>
    private Stack<ShelfAI> shoppingList;
    private GameObject[] checkoutList;
    private GameObject checkout;
    /// <summary>
    /// Every Transform under the chosen checkout, including the checkout's own at index 0 since
    /// GetComponentsInChildren includes the root; queue logic only uses indexes from 2 upward as
    /// standing spots.
    /// </summary>
    private Transform[] checkoutTarget;
    private ShelfAI targetShelf;
    private Transform target;
    private Vector3 targetPos;
    /// <summary>
    /// Vertical size of the rendered model plus a margin, used to place the bubble above the head.
    /// </summary>
    private float customerHeight;
    /// <summary>
    /// Exit position looked up by tag in GoLeaving; GetOutStore walks two units along -Z from it.
    /// </summary>
    [HideInInspector] public Vector3 exit;
    private float shelfStopDistance = 0.5f;
    /// <summary>
    /// Remaining path length under which a walking customer claims or advances its checkout slot.
    /// </summary>
    private float ocupyDistance = 1.5f;
    /// <summary>
    /// Remaining path length to checkoutTarget[2] at which GoCheckOut starts choosing a free slot.
    /// </summary>
    private float checkOutDistance = 3f;
    private float newDirectionX;
    private float newDirectionZ;
    private float bubbleLifeTime = 5f;

    //status_quo
    public AIStatus status;
    /// <summary>
    /// Status and destination saved by BeTouched or ShoppingWait and restored by ResumeStatus.
    /// </summary>
    public AIStatus resumeStatus;
    public Vector3 resumeDestination;
    private float countStart;
    private float checkOutTime;
    private float timeCount;
    private int needGood;
    private string talkIdString;
    private int feelType;
    private bool feeling;
    /// <summary>
    /// When set, one garbage drop happens near the next shelf arrival and the flag clears itself.
    /// </summary>
    public bool throwGarbage = false;
    /// <summary>
    /// Index into checkoutTarget of the slot held or headed for; 99 marks no slot.
    /// </summary>
    private int queueNum;
    /// <summary>
    /// Special spawns skip the need bubble on entering.
    /// </summary>
    private bool spSpawn;

    //bubble
    public Camera bubbleCamera;
    public BubbleEvent bubble;
    public GameObject storeCamera;

    /// <summary>
    /// Prepares a fresh customer: resets state, picks a wanted good and fills the shopping stack,
    /// then sets getInStore so the next Update starts walking.
    /// </summary>
    public void normalInit(bool isSpecial = false)
    {
        parameterInit();
        spSpawn = isSpecial;

        // One favorite is picked at random; with an empty list needGood keeps its current value.
        var needList = DataManager.Instance.GetCustomerLevelData(customerId, customerLv).favorite;
        if (needList.Count > 0)
        {
            var index = Random.Range(0, needList.Count);
            needGood = needList[index];
        }

        // The integer Random.Range excludes its upper bound, so the shelf count is 1 to
        // min(shelves, 9); with 4 shelves maxShelfCount is 5 and the count is 1–4. The count > 0
        // guard covers a store with no shelves.
        var maxShelfCount = Mathf.Min(unShopShelf.Count + 1, 10);
        var shoppingCount = Random.Range(1, maxShelfCount);
        for (int i = 0; i < shoppingCount; i++)
        {
            if (unShopShelf.Count > 0)
            {
                var index = Random.Range(0, unShopShelf.Count);
                shoppingList.Push(unShopShelf[index]);
                unShopShelf.RemoveAt(index);
            }
        }

        status = AIStatus.getInStore;
    }

    /// <summary>
    /// Caches components, picks a random checkout, rebuilds shelf collections and measures height;
    /// leaves status at none, so normalInit is what actually starts the customer.
    /// </summary>
    public void parameterInit()
    {
        charater = GetComponent<NavMeshAgent>();
        // Random priority from 1 to 49 makes crowded agents yield to each other unevenly instead
        // of deadlocking on equal priority.
        charater.avoidancePriority = Random.Range(1, 50);
        animator = GetComponent<Animator>();

        // Any object tagged "checkout" can be picked; its children become this customer's queue
        // slots.
        checkoutList = GameObject.FindGameObjectsWithTag("checkout");
        var index = Random.Range(0, checkoutList.Length);
        checkout = checkoutList[index];
        checkoutTarget = checkout.GetComponentsInChildren<Transform>();

        allShelf = new List<ShelfAI>(shelfFullStockRoot.GetComponentsInChildren<ShelfAI>());
        unShopShelf = new List<ShelfAI>(allShelf);
        shoppingList = new Stack<ShelfAI>();

        // Takes the lowest and highest bounds Y over all skinned and static renderers; for example
        // min 0 and max 1.8 give a height of 1.8 + 0.5 = 2.3.
        var min = 99999f;
        var max = -99999f;
        var skins = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
        var meshs = gameObject.GetComponentsInChildren<MeshRenderer>();
        if (skins.Length > 0)
        {
            for (int i = 0; i < skins.Length; i++)
            {
                if (skins[i].bounds.min.y < min)
                {
                    min = skins[i].bounds.min.y;
                }
                if (skins[i].bounds.max.y > max)
                {
                    max = skins[i].bounds.max.y;
                }
            }
        }
        if (meshs.Length > 0)
        {
            for (int i = 0; i < meshs.Length; i++)
            {
                if (meshs[i].bounds.min.y < min)
                {
                    min = meshs[i].bounds.min.y;
                }
                if (meshs[i].bounds.max.y > max)
                {
                    max = meshs[i].bounds.max.y;
                }
            }
        }

        customerHeight = max - min + 0.5f;
        // Start with no checkout slot and a zeroed touch timer.
        queueNum = 99;
        timeCount = 0;

        status = AIStatus.none;
    }

    // Update is called once per frame
    void Update()
    {
        // Drives locomotion blending from the agent's actual speed, so stopping the agent also
        // stops the walk animation.
        animator.SetFloat("velocity", charater.velocity.magnitude);

        BubbleFollowing();
        switch (status)
        {
            case AIStatus.getInStore:
                GoShopping();
                if (!spSpawn)
                {
                    PopNeedBubble();
                }
                // GoShopping switches to readyToleaveWalk when the stack is empty, so that choice
                // must not be overwritten here.
                if (status != AIStatus.readyToleaveWalk)
                {
                    status = AIStatus.getInStoreWalk;
                }
                break;
            case AIStatus.getInStoreWalk:
                if (!charater.pathPending)
                {
                    // A remaining distance of exactly zero is treated as arrival; the pathPending
                    // check stops a not-yet-computed path from reading as already arrived.
                    if (charater.remainingDistance == 0)
                    {
                        status = AIStatus.shoppingWait;
                        // An out-of-stock shelf makes ShoppingWait skip the browsing delay.
                        StartCoroutine(ShoppingWait(targetShelf.CheckShelfStatus(ShelfAI.ShelfStatus.OUT_OF_STOCK)));
                    }
                }
                break;
            case AIStatus.shopping:
                GoShopping();
                status = AIStatus.shoppingWalk;
                break;
            case AIStatus.shoppingWalk:
                if (!charater.pathPending)
                {
                    // Drops garbage once while closing in on the shelf; clearing the flag first
                    // stops repeat drops on later frames.
                    if (charater.remainingDistance < 2 && throwGarbage)
                    {
                        throwGarbage = false;
                        aiManager.GenerateGarbage(transform.position);
                    }

                    if (charater.remainingDistance == 0)
                    {
                        status = AIStatus.shoppingWait;
                        StartCoroutine(ShoppingWait(targetShelf.CheckShelfStatus(ShelfAI.ShelfStatus.OUT_OF_STOCK)));
                    }
                }
                break;
            case AIStatus.shoppingWait:
                // Keeps turning toward the shelf while ShoppingWait runs.
                FaceDirection(target.position.x, target.position.z);
                break;
            case AIStatus.goCheckOut:
                GoCheckOut();
                break;
            case AIStatus.waitingCheckOut:
                WaitingCheckOut();
                break;
            case AIStatus.checkOutWalk:
                if (!charater.pathPending)
                {
                    if (charater.remainingDistance == 0)
                    {
                        // On arrival the slot is claimed; the Transform's name decides between
                        // being served (the counter spot) and waiting in line.
                        target.tag = "ocupy";

                        if (target.name == "CheckoutTarget")
                        {
                            status = AIStatus.checkOut;
                            StartCoroutine(CheckOut());
                        }
                        else if (target.name == "CheckoutQueue")
                        {
                            countStart = Time.time;
                            status = AIStatus.checkOutQueue;
                        }
                    }
                    else
                    {
                        // Close to the slot but not there: move one slot ahead if it is free,
                        // otherwise claim the current one so others skip it.
                        if (charater.remainingDistance < ocupyDistance)
                        {
                            // Slot 2 is the front spot, so only customers at index 3 or higher can
                            // advance.
                            if (queueNum > 2)
                            {
                                if (checkoutTarget[queueNum - 1].tag != "ocupy")
                                {
                                    checkoutTarget[queueNum].tag = "Untagged";
                                    target = checkoutTarget[queueNum - 1];
                                    queueNum--;
                                    charater.SetDestination(target.position);
                                }
                                else
                                {
                                    target.tag = "ocupy";
                                }
                            }
                            else
                            {
                                target.tag = "ocupy";
                            }
                        }
                        else
                        {
                            // Slots are untagged until claimed within ocupyDistance, so rechecking
                            // each frame moves the customer to whichever slot is currently first
                            // free.
                            CheckOutWalk();
                        }
                    }
                }
                break;
            case AIStatus.checkOutQueue:
                // Queued customers face the slot ahead and poll it each frame in CheckOutQueue.
                FaceDirection(checkoutTarget[queueNum - 1].position.x, checkoutTarget[queueNum - 1].position.z);
                CheckOutQueue();
                break;
            case AIStatus.checkOut:
                FaceDirection(checkout.GetComponent<Transform>().position.x, checkout.GetComponent<Transform>().position.z);
                break;
            case AIStatus.readyToLeave:
                GoLeaving();
                break;
            case AIStatus.readyToleaveWalk:
                // These leaving steps chain exit → two units past the exit → endPoint → destroy.
                if (charater.remainingDistance == 0)
                {
                    GetOutStore();
                }
                break;
            case AIStatus.leaveStoreWalk:
                if (charater.remainingDistance == 0)
                {
                    GoToEnd();
                }
                break;
            case AIStatus.leaving:
                if (charater.remainingDistance == 0)
                {
                    LifeEnd();
                }
                break;
            // After two seconds without a second touch the saved status and destination are
            // restored.
            case AIStatus.touched:
                timeCount += Time.deltaTime;
                if (timeCount > 2)
                {
                    ResumeStatus();
                    timeCount = 0;
                }
                break;
            case AIStatus.fallDown:
                timeCount += Time.deltaTime;
                if (timeCount > 2)
                {
                    ResumeStatus();
                    timeCount = 0;
                }
                break;
        }
    }

    /// <summary>
    /// Pops the next shelf and walks to its pick-up spot; with an empty stack it sends the customer
    /// toward leaving.
    /// </summary>
    private void GoShopping()
    {
        if (shoppingList.Count == 0)
        {
            status = AIStatus.readyToleaveWalk;
            return;
        }

        targetShelf = shoppingList.Pop();
        target = targetShelf.transform;
        // The pick-up spot is a 2D point whose y is used as world Z, with world Y set to 0.
        Vector2 buyPos = targetShelf.GetComponent<PlacementScript>().GetPickUpPos();
        float x = buyPos.x;
        float y = 0f;
        float z = buyPos.y;
        targetPos = new Vector3(x, y, z);
        charater.SetDestination(targetPos);

        var popText = false;
        talkIdString = string.Empty;
        // No random chat on the first trip from the entrance, which shows the need bubble instead.
        if (status != AIStatus.getInStore)
        {
            float random = Random.Range(0f, 100f);
            if (random < 100)
            {
                talkIdString = DataManager.Instance.GetCustomerRandomTalkId(customerId);
                popText = true;
                PopChatBubble();
            }
            else if (random >= 40 && random < 60)
            {
                talkIdString = DataManager.Instance.GetCustomerEventTalkId(customerId);
                popText = true;
                PopChatBubble();
            }
            else
            {
                popText = false;
            }
        }

        // Starts the five-second timeout for whichever bubble was just shown.
        if (popText || status == AIStatus.getInStore)
        {
            StartCoroutine(BubbleLifeCountDown());
        }
    }

    /// <summary>
    /// Browses at a shelf, then either sends the customer to the checkout or back to GoShopping. If
    /// the customer is being dragged, the next status goes into resumeStatus so the drag isn't
    /// interrupted.
    /// </summary>
    private IEnumerator ShoppingWait(bool skip)
    {
        float waitingTime = Random.Range(8.0f, 12.0f);
        // idleSP is 0 or 1; with 1 the wait is split 30/70 around a special idle animation, so a
        // 10 s wait becomes 3 s, trigger, 7 s.
        int idleSP = Random.Range(0, 2);

        if (!skip)
        {
            if (idleSP == 0)
            {
                yield return new WaitForSeconds(waitingTime);
            }
            else if (idleSP == 1)
            {
                yield return new WaitForSeconds(waitingTime * 0.3f);
                GetComponent<Animator>().SetTrigger("idleSP");
                yield return new WaitForSeconds(waitingTime * 0.7f);
            }

            // Only a real browse calls CheckSoldOut; a skipped wait leaves the shelf untouched.
            targetShelf.CheckSoldOut();
        }
        else
        {
            // Yield one frame so the coroutine still ends asynchronously.
            yield return null;
        }

        if (shoppingList.Count == 0)
        {
            // Slot 2 is the front spot; GoCheckOut reads the remaining distance to it.
            target = checkoutTarget[2];
            charater.SetDestination(target.position);
            if (status == AIStatus.draged)
            {
                resumeStatus = AIStatus.goCheckOut;
                resumeDestination = transform.position;
            }
            else
            {
                status = AIStatus.goCheckOut;
            }

            // Rolls 0–99: under 10 checks whether the wanted good is owned, 10–19 compares total
            // friendliness with the revenue level's max_fri, 20–29 compares speed with max_spd,
            // and 30–99 keeps the previous feelType and feeling.
            int random = Random.Range(0, 100);
            if (random < 10)
            {
                feelType = 0;
                feeling = UserManager.Instance.PlayerGoodData.goodDict.ContainsKey(needGood);
            }
            else if (10 <= random && random < 20)
            {
                feelType = 1;
                var data = DataManager.Instance.GetRevenueLevelDataByLevel(UserManager.Instance.PlayerBasicData.revenue_level);
                feeling = UserManager.Instance.GetTotalFriendly(DNetworkManager.Now, true) > data.max_fri;
            }
            else if (20 <= random && random < 30)
            {
                feelType = 2;
                var data = DataManager.Instance.GetRevenueLevelDataByLevel(UserManager.Instance.PlayerBasicData.revenue_level);
                feeling = UserManager.Instance.GetTotalSpeed(DNetworkManager.Now, true) > data.max_spd;
            }
        }
        else if (status == AIStatus.draged)
        {
            resumeStatus = AIStatus.shopping;
            resumeDestination = transform.position;
        }
        else
        {
            status = AIStatus.shopping;
        }
    }

    /// <summary>
    /// Once within checkOutDistance of the front spot, walk to the first free slot, or wait if
    /// every slot from index 2 is taken.
    /// </summary>
    private void GoCheckOut()
    {
        if (charater.remainingDistance < checkOutDistance)
        {
            for (int i = 2; i < checkoutTarget.Length; i++)
            {
                if (checkoutTarget[i].tag != "ocupy")
                {
                    CheckOutWalk();
                    status = AIStatus.checkOutWalk;
                    break;
                }
                else
                {
                    if (i == checkoutTarget.Length - 1)
                    {
                        status = AIStatus.waitingCheckOut;
                    }
                }
            }
        }
    }

    /// <summary>
    /// If a slot has freed up, walk to it; otherwise take another shopping trip to a random shelf
    /// so the customer keeps moving instead of standing in place.
    /// </summary>
    private void WaitingCheckOut()
    {
        for (int i = 2; i < checkoutTarget.Length; i++)
        {
            if (checkoutTarget[i].tag != "ocupy")
            {
                CheckOutWalk();
                status = AIStatus.checkOutWalk;
                return;
            }
        }

        //go shopping again
        int random = Random.Range(0, allShelf.Count - 1);
        shoppingList.Push(allShelf[random]);
        status = AIStatus.shopping;
    }

    /// <summary>
    /// Chooses the lowest free slot from index 2 and records it in queueNum; with none free it
    /// returns queueNum to 99 and falls back to waiting.
    /// </summary>
    private void CheckOutWalk()
    {
        for (int i = 2; i < checkoutTarget.Length; i++)
        {
            if (checkoutTarget[i].tag != "ocupy")
            {
                target = checkoutTarget[i];
                queueNum = i;
                charater.SetDestination(target.position);
                return;
            }
        }
        queueNum = 99;
        status = AIStatus.waitingCheckOut;
    }

    /// <summary>
    /// Moves up one slot when the one ahead frees, releasing the current slot's tag first so the
    /// customer behind can take it.
    /// </summary>
    private void CheckOutQueue()
    {
        if (checkoutTarget[queueNum - 1].tag != "ocupy")
        {
            checkoutTarget[queueNum].tag = "Untagged";
            target = checkoutTarget[queueNum - 1];
            queueNum--;
            charater.SetDestination(target.position);
            status = AIStatus.checkOutWalk;
        }
    }

    /// <summary>
    /// Asks the manager each frame until it accepts this customer.
    /// </summary>
    private IEnumerator CheckOut()
    {
        while (!aiManager.CallCheckOut(this))
        {
            yield return null;
        }
    }

    /// <summary>
    /// Frees the counter slot and starts leaving on the next Update.
    /// </summary>
    public void CheckoutEnd()
    {
        target.tag = "Untagged";
        status = AIStatus.readyToLeave;
    }

    private void GoLeaving()
    {
        exit = GameObject.FindGameObjectWithTag("exit").transform.position;
        charater.SetDestination(exit);
        status = AIStatus.readyToleaveWalk;
    }

    private void GetOutStore()
    {
        Vector3 end = new Vector3(exit.x, exit.y, exit.z - 2f);
        charater.SetDestination(end);
        status = AIStatus.leaveStoreWalk;
    }

    private void GoToEnd()
    {
        charater.SetDestination(endPoint);
        status = AIStatus.leaving;
    }

    /// <summary>
    /// The bubble is a separate object, so it is destroyed along with the customer.
    /// </summary>
    public void LifeEnd()
    {
        Destroy(bubble.gameObject);
        Destroy(gameObject);
    }

    /// <summary>
    /// Eases the Y rotation toward a point on the ground plane.
    /// </summary>
    private void FaceDirection(float posX, float posZ)
    {
        var xDistance = posX - transform.position.x;
        var zDistance = posZ - transform.position.z;
        // Atan2(x, z) measures yaw from +Z toward +X, matching Unity's Y rotation; a target
        // straight along +X gives π/2, i.e. 90°.
        var angle = Mathf.Atan2(xDistance, zDistance);
        Quaternion targetRotation = Quaternion.Euler(0.0f, angle / Mathf.PI * 180, 0.0f);
        // A Slerp factor of deltaTime × 5 turns partway each frame, so the turn eases in over
        // several frames.
        transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * 5.0f);
    }

    /// <summary>
    /// First touch stops the customer and returns true; a second touch within two seconds knocks
    /// them down, shows a heart and requests the reward; any touch during checkout or a fall
    /// returns false and does nothing.
    /// </summary>
    public bool BeTouched()
    {
        if (status != AIStatus.touched && status != AIStatus.fallDown && status != AIStatus.checkOutWalk && status != AIStatus.checkOutQueue && status != AIStatus.checkOut)
        {
            resumeStatus = status;
            resumeDestination = charater.destination;
            // Setting the destination to the current position halts the agent while keeping the
            // old destination saved.
            charater.SetDestination(transform.position);
            status = AIStatus.touched;
            timeCount = 0;
            animator.SetTrigger("almostFall");
            return true;
        }
        else if (status == AIStatus.touched)
        {
            // Resetting timeCount gives the fall its own two seconds before ResumeStatus.
            status = AIStatus.fallDown;
            timeCount = 0;
            animator.SetTrigger("fall");
            bubble.PopHeartBubble();
            StartCoroutine(BubbleLifeCountDown());
            GetCustomerFalldownReward();
            return false;
        }

        return false;
    }

    /// <summary>
    /// Update has no case for draged, so the customer does nothing until ResumeStatus runs.
    /// </summary>
    public void BeDraged()
    {
        status = AIStatus.draged;
        animator.SetTrigger("fear");
    }

    /// <summary>
    /// Restores the saved status and path; when the saved point is where the customer already
    /// stands, the idle trigger is set.
    /// </summary>
    public void ResumeStatus()
    {
        status = resumeStatus;
        charater.SetDestination(resumeDestination);
        if (resumeDestination == transform.position)
        {
            animator.SetTrigger("idle");
        }
    }

    /// <summary>
    /// Bubbles are shown only while the store camera is active.
    /// </summary>
    private void PopNeedBubble()
    {
        if (storeCamera.activeSelf == false)
        {
            return;
        }
        bubble.PopNeedBubble(needGood);
    }

    private void PopChatBubble()
    {
        if (storeCamera.activeSelf == false)
        {
            return;
        }
        bubble.PopChatBubble(talkIdString);
    }

    /// <summary>
    /// feelType chooses which bubble shows the feeling result computed in ShoppingWait.
    /// </summary>
    private void PopFeelBubble()
    {
        if (storeCamera.activeSelf == false)
        {
            return;
        }
        switch (feelType)
        {
            case 0:
                bubble.PopBuyNeedBubble(feeling);
                break;
            case 1:
                bubble.PopSatisfactionBubble(feeling);
                break;
            case 2:
                bubble.PopPatientBubble(feeling);
                break;
        }
    }

    /// <summary>
    /// Runs every frame so the bubble follows the customer's head.
    /// </summary>
    private void BubbleFollowing()
    {
        Vector3 screenPos = new Vector3(transform.position.x, transform.position.y + customerHeight, transform.position.z);
        bubble.transform.position = screenPos;
    }

    /// <summary>
    /// Places the bubble, waits one frame plus bubbleLifeTime seconds, then clears it.
    /// </summary>
    IEnumerator BubbleLifeCountDown()
    {
        Vector3 screenPos = new Vector3(transform.position.x, transform.position.y + customerHeight, transform.position.z);
        bubble.transform.position = screenPos;
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(bubbleLifeTime);

        bubble.ClearBubble();
    }

    /// <summary>
    /// Despite the name, this returns a world-space point customerHeight above the customer, the
    /// same spot the bubble uses.
    /// </summary>
    public Vector3 GetScreenPos()
    {
        return new Vector3(transform.position.x, transform.position.y + customerHeight, transform.position.z);
    }

    public void GetCustomerFalldownReward()
    {
        var customerUpdateHour = (int)ConfigManager.GetData("default_update_hour");
        // When the customer data was refreshed today (per the configured update hour) and no bonus
        // remains, only a message is shown and no request is sent.
        if (DStore.Date.IsToday(UserManager.Instance.PlayerBasicData.CustomerUpdate, customerUpdateHour) && UserManager.Instance.PlayerBasicData.CustomerBonusLeft <= 0)
        {
            UIManager.Instance.PopFloatingUpMessage(LanguageManager.GetErrorMessage(90223));
        }
        else
        {
            // The reward popup is shown only after the server request completes.
            GeneralGetRequest request = new GeneralGetRequest("game/store/getCustomerBonus", "type", "falldown");
            request.bMask = false;
            request.SetCompleteAction(() =>
            {
                aiManager.FallDownRewardPop(this);

            });
            DNetworkManager.Instance.PushRequest(request).StartSend();
        }
    }

    public enum AIStatus
    {
        none,
        getInStore,
        getInStoreWalk,
        shopping,
        shoppingWalk,
        shoppingWait,
        goCheckOut,
        waitingCheckOut,
        checkOutWalk,
        checkOutQueue,
        checkOut,
        readyToLeave,
        /// <summary>
        /// paidBill is an alias with the same value as readyToLeave, so a switch can't hold
        /// separate cases for both, and readyToleaveWalk takes the next value.
        /// </summary>
        paidBill = readyToLeave,
        readyToleaveWalk,
        leaveStore,
        leaveStoreWalk,
        leaving,
        touched,
        fallDown,
        draged
    }
}
