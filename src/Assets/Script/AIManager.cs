/*
 * Runs the store's simulated characters. It spawns staff from the current floor's party and spawns
 * customers outside and inside the store, at rates worked out from the summed customer flow. It
 * also sends idle staff to restock shelves and pick up garbage. A task's state is kept in the
 * scene hierarchy: the parent transform of a shelf or garbage item tells whether it still waits
 * for a worker or is being handled, while idleWorkers and busyWorkers track who is free.
 * characterSpawnOn starts spawning and work one frame later through coroutines, characterSpawnOff
 * stops them and destroys what was spawned, and worker and customer scripts report back through
 * WorkDone, WorkerLocking, CallCheckOut and the reward pop methods.
 */
using DStore;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AIManager : MonoBehaviour
{
    public GameObject storeCamera;

    /// <summary>
    /// Twelve street points, read as three groups of four consecutive entries (indices 0-3, 4-7,
    /// 8-11). A group is chosen with Random.Range(0, Count / 4) and a point inside it with group *
    /// 4 + Random.Range(0, 4).
    /// </summary>
    private List<Vector3> outDoorEnd;

    /// <summary>
    /// Two corner points; each outdoor customer gets one of them at random as targetCorner.
    /// </summary>
    private List<Vector3> outDoorCorner;

    /// <summary>
    /// Two entry points handed to outdoor customers. The tutorial spawns use [0] for the outdoor
    /// customer and [1] for the in-store customer.
    /// </summary>
    private List<Vector3> storeEntry;

    public Transform employeeManager;

    public Transform worekrBubbles;

    /// <summary>
    /// Found by the "checkout" tag when the staff spawn; its first descendant transform marks where
    /// the checkout worker appears.
    /// </summary>
    private GameObject checkoutCounter;

    /// <summary>
    /// The worker serving the till. It stays in busyWorkers so the Working loop never hands it a
    /// shelf or garbage task. It is null when no party member spawned or after LeaveCheckOutMember,
    /// and CallCheckOut and the coin pop both check for that.
    /// </summary>
    private WorkerAI checkoutMemberAI;

    /// <summary>
    /// Workers free for a task; the Working loop always takes element 0. A worker should be in only
    /// one of idleWorkers and busyWorkers at a time, which WorkDone and WorkerLocking check before
    /// moving it.
    /// </summary>
    public List<WorkerAI> idleWorkers;

    public List<WorkerAI> busyWorkers;

    /// <summary>
    /// Keeps the NormalSpawn loop running; set in characterSpawnOn and cleared in
    /// characterSpawnOff.
    /// </summary>
    private bool isSpawn;

    /// <summary>
    /// Handle of the running Working coroutine, kept so it can be stopped before the staff are
    /// rebuilt or spawning is turned off.
    /// </summary>
    private Coroutine workingProgram;

    public Transform customerManager;

    public Transform customerBubbles;

    private Dictionary<int, int> customerContainer;

    /// <summary>
    /// Handle of the NormalSpawn coroutine, stopped in characterSpawnOff.
    /// </summary>
    private Coroutine spawnProgram;

    private List<MainCustomerAI> shoppingCustomers;

    /// <summary>
    /// The customer the checkout worker is serving, set by CallCheckOut. CheckOutEnd and
    /// WorkerRespawn call CheckoutEnd on it.
    /// </summary>
    private MainCustomerAI checkoutCustomer;

    private List<MainCustomerAI> checkoutQueue;

    /// <summary>
    /// Counter for customers' NavMeshAgent avoidancePriority; reset to 1 on spawn start and bumped
    /// once per outdoor customer.
    /// </summary>
    private int customerPriority;

    public Camera bubbleCamera;

    public StoreLayoutManager storeLayoutManager;

    public StoreManager storeManager;

    public AIInteractManager aiInteractManager;

    /// <summary>
    /// Parent of all shelves; on spawn start each ShelfAI below it gets StatusSetting, and in-store
    /// customers get this root to look for shelves in.
    /// </summary>
    public GameObject shelfFullStockRoot;

    /// <summary>
    /// Shelves waiting for a restock; the Working loop moves a shelf from here to shelfReplenishing
    /// once it assigns a worker, so no shelf gets two workers.
    /// </summary>
    public Transform outOfStockShelf;

    public Transform shelfReplenishing;

    /// <summary>
    /// Garbage not yet assigned. The Working loop moves each item to garbageProcessing when it
    /// assigns a worker, and GarbageCleanCancel or WorkerRespawn put items back here.
    /// </summary>
    public Transform garbageUnprocessed;

    public Transform garbageProcessing;

    // Flag used when working coroutine stopped. Help us recover working process.
    private bool workPending = false;

    /// <summary>
    /// Set when the tutorial customer is sent into the store and cleared when the outdoor tutorial
    /// customer spawns.
    /// </summary>
    public bool tutorialGetIn = false;

    /// <summary>
    /// The lists are created here so that later callbacks and spawn methods never find them null.
    /// The street coordinates are fixed world positions.
    /// </summary>
    private void Awake()
    {
        idleWorkers = new List<WorkerAI>();
        idleWorkers.Clear();
        busyWorkers = new List<WorkerAI>();
        busyWorkers.Clear();
        outDoorEnd = new List<Vector3>();
        outDoorEnd.Clear();
        outDoorEnd.Add(new Vector3(-1f, 0f, 38f));
        outDoorEnd.Add(new Vector3(-2f, 0f, 38f));
        outDoorEnd.Add(new Vector3(-15f, 0f, 24f));
        outDoorEnd.Add(new Vector3(-15f, 0f, 25f));
        outDoorEnd.Add(new Vector3(-15f, 0f, -1f));
        outDoorEnd.Add(new Vector3(-15f, 0f, -2f));
        outDoorEnd.Add(new Vector3(-1f, 0f, -15f));
        outDoorEnd.Add(new Vector3(-2f, 0f, -15f));
        outDoorEnd.Add(new Vector3(24f, 0f, -15f));
        outDoorEnd.Add(new Vector3(24f, 0f, -15f));
        outDoorEnd.Add(new Vector3(38f, 0f, -2f));
        outDoorEnd.Add(new Vector3(38f, 0f, -1f));
        outDoorCorner = new List<Vector3>();
        outDoorCorner.Clear();
        outDoorCorner.Add(new Vector3(-1f, 0f, -1f));
        outDoorCorner.Add(new Vector3(-2f, 0f, -2f));
        storeEntry = new List<Vector3>();
        storeEntry.Clear();
        storeEntry.Add(new Vector3(-1f, 0f, 1.5f));
        storeEntry.Add(new Vector3(1f, 0f, 1.5f));
        shoppingCustomers = new List<MainCustomerAI>();
    }

    /// <summary>
    /// Entry point that starts the simulation. It resets the flags and the priority counter,
    /// refreshes every shelf's status, then starts staff spawning and customer spawning as
    /// coroutines that begin on the next frame.
    /// </summary>
    public void characterSpawnOn()
    {
        isSpawn = true;
        // workPending must be false here, or StartWorking, reached through WorkerSpawnNextFrame,
        // would not start the Working coroutine.
        workPending = false;
        aiInteractManager.interactable = true;
        shoppingCustomers.Clear();
        customerPriority = 1;

        var shelvesTemp = shelfFullStockRoot.GetComponentsInChildren<ShelfAI>();
        foreach (var s in shelvesTemp)
        {
            s.StatusSetting();
        }

        StartCoroutine(WorkerSpawnNextFrame());
        StartCoroutine(CustomerSpawnOnNextFrame());
    }

    /// <summary>
    /// Stops both coroutines and tears down all spawned characters, bubbles and garbage. Shelves
    /// that were being restocked or were out of stock get TempStatus instead.
    /// </summary>
    public void characterSpawnOff()
    {
        if (spawnProgram != null)
        {
            StopCoroutine(spawnProgram);
        }
        if (workingProgram != null)
        {
            StopCoroutine(workingProgram);
        }
        workingProgram = null;
        // Clearing workPending lets a later StartWorking launch a fresh Working coroutine, since
        // the stopped one can no longer clear the flag itself.
        workPending = false;

        isSpawn = false;
        aiInteractManager.interactable = false;
        // Shelves under replenishing and out-of-stock get TempStatus on shutdown; shelves already
        // restocked are left as they are.
        var shelvesTemp = shelfReplenishing.GetComponentsInChildren<ShelfAI>();
        foreach (var s in shelvesTemp)
        {
            s.TempStatus();
        }
        shelvesTemp = outOfStockShelf.GetComponentsInChildren<ShelfAI>();
        foreach (var s in shelvesTemp)
        {
            s.TempStatus();
        }
        //clean
        Utils.DestoryAllChildren(employeeManager);
        Utils.DestoryAllChildren(customerManager);
        Utils.DestoryAllChildren(garbageProcessing);
        Utils.DestoryAllChildren(garbageUnprocessed);
        Utils.DestoryAllChildren(worekrBubbles);
        Utils.DestoryAllChildren(customerBubbles);
        // The lists are cleared after the objects are destroyed, so no destroyed WorkerAI is left
        // in them for a later Working loop to pick.
        idleWorkers.Clear();
        busyWorkers.Clear();
    }

    /// <summary>
    /// Rebuilds only the staff, for example after the party changes, while customers keep running.
    /// Unfinished work is handed back to the queues so the new workers pick it up.
    /// </summary>
    public void WorkerRespawn()
    {
        if (workingProgram != null)
        {
            StopCoroutine(workingProgram);
        }
        workingProgram = null;
        workPending = false;

        //clean
        idleWorkers.Clear();
        busyWorkers.Clear();

        Utils.DestoryAllChildren(employeeManager);
        Utils.DestoryAllChildren(worekrBubbles);

        // Garbage that old workers were cleaning goes back to the unprocessed queue, untagged.
        // GetChild(0) is used each time because SetParent removes the child from
        // garbageProcessing, so childCount falls to zero and the loop ends.
        while (garbageProcessing.childCount > 0)
        {
            garbageProcessing.GetChild(0).tag = "Untagged";
            garbageProcessing.GetChild(0).SetParent(garbageUnprocessed);
        }

        // Shelves being restocked get TempStatus only; unlike garbage, they are not moved back to
        // outOfStockShelf here.
        var shelvesTemp = shelfReplenishing.GetComponentsInChildren<ShelfAI>();
        foreach (var s in shelvesTemp)
        {
            s.TempStatus();
        }

        // Ends any checkout in progress, since the checkout worker serving it has just been
        // destroyed.
        if (checkoutCustomer != null)
        {
            checkoutCustomer.CheckoutEnd();
        }

        WorkerSpawnStart();
        // Starts a new Working coroutine; workPending was cleared above, so StartWorking does not
        // skip it.
        StartWorking();
    }


    /// <summary>
    /// A party slot of -1 means the slot is empty.
    /// </summary>
    private static bool PartyMemberIsNull(int member)
    {
        return member == -1;
    }

    /// <summary>
    /// Spawns the current floor's party, with party index floor - 1, so floor 1 reads party 0. The
    /// first non-empty member becomes the checkout worker at the counter. The rest spawn idle at
    /// random store positions. If every slot is empty, nothing spawns and checkoutMemberAI keeps
    /// its old value.
    /// </summary>
    private void WorkerSpawnStart()
    {
        // A copy of party_members is made so that RemoveAll does not alter the party data itself.
        List<int> partyMembers = new List<int>(storeManager.GetPartyData().GetPartyByNumber(storeLayoutManager.floor - 1).party_members);

        partyMembers.RemoveAll(PartyMemberIsNull);

        if (partyMembers.Count == 0)
        {
            return;
        }

        string workerPrefabName = DataManager.Instance.GetWorkerDataById(partyMembers[0]).prefab;

        checkoutCounter = GameObject.FindGameObjectWithTag("checkout");
        // GetComponentsInChildren includes the counter's own transform at index 0, so [1] is its
        // first descendant, used as the spawn point.
        GameObject member = Instantiate(AssetManager.Instance.GetPrefab(workerPrefabName), checkoutCounter.GetComponentsInChildren<Transform>()[1].position, Quaternion.identity, employeeManager);
        member.name = workerPrefabName;

        GameObject memberBubble = Instantiate(AssetManager.Instance.GetPrefab("Bubble"), worekrBubbles);
        memberBubble.name = workerPrefabName + "_bubble";
        memberBubble.GetComponent<BubbleEvent>().ClearBubble();

        checkoutMemberAI = member.AddComponent<WorkerAI>();
        checkoutMemberAI.workerId = partyMembers[0];
        checkoutMemberAI.bubbleCamera = bubbleCamera;
        checkoutMemberAI.bubble = memberBubble.GetComponent<BubbleEvent>();
        checkoutMemberAI.storeCamera = storeCamera;

        checkoutMemberAI.IsCheckoutMember = true;
        checkoutMemberAI.aiManager = this;
        checkoutMemberAI.GoCheckout(checkoutCounter.transform);
        // The checkout worker goes straight into busyWorkers and never into idleWorkers, so it is
        // kept out of restocking and cleaning.
        busyWorkers.Add(checkoutMemberAI);

        GameObject tempWorker;
        WorkerAI tempWorkerAI;
        // Starts at 1 because index 0 was used for the checkout worker. A member whose prefab is
        // missing is skipped; its index still counts toward the avoidance priority.
        for (int i = 1; i < partyMembers.Count; i++)
        {
            string tempWorkerName = DataManager.Instance.GetWorkerDataById(partyMembers[i]).prefab;
            GameObject tempPrefab = AssetManager.Instance.GetPrefab(tempWorkerName);
            if (tempPrefab == null)
            {
                continue;
            }
            tempWorker = Instantiate(tempPrefab, DStore.Caculate.GetRandomPositionInStore(), Quaternion.identity, employeeManager);
            tempWorker.name = tempWorkerName;

            memberBubble = Instantiate(AssetManager.Instance.GetPrefab("Bubble"), worekrBubbles);
            memberBubble.name = tempWorkerName + "_bubble";
            memberBubble.GetComponent<BubbleEvent>().ClearBubble();

            tempWorkerAI = tempWorker.AddComponent<WorkerAI>();
            tempWorkerAI.workerId = partyMembers[i];
            tempWorkerAI.bubbleCamera = bubbleCamera;
            tempWorkerAI.bubble = memberBubble.GetComponent<BubbleEvent>();
            tempWorkerAI.storeCamera = storeCamera;

            tempWorkerAI.IsCheckoutMember = false;
            tempWorkerAI.aiManager = this;
            // Lower avoidancePriority means more important to NavMeshAgent avoidance: member 1
            // gets 98, member 2 gets 97. Customers, capped below 90, outrank all workers.
            tempWorker.GetComponent<UnityEngine.AI.NavMeshAgent>().avoidancePriority = 99 - i;
            idleWorkers.Add(tempWorkerAI);
        }

        tempWorker = null;
        tempWorkerAI = null;
    }

    /// <summary>
    /// Waits one frame, then spawns the staff, seeds the starting garbage and starts the work loop,
    /// in that order, so the loop finds both workers and garbage from the start.
    /// </summary>
    private IEnumerator WorkerSpawnNextFrame()
    {
        yield return null;

        WorkerSpawnStart();
        InitGenerateGarbage();
        StartWorking();
    }

    /// <summary>
    /// Returns a fresh copy of the customer ids the player has reached, so the caller can keep it
    /// while the source list changes.
    /// </summary>
    private List<int> GetSelfCustomers()
    {
        List<int> selfCustomers = new List<int>();
        selfCustomers.Clear();
        selfCustomers.AddRange(UserManager.Instance.GetCustomerReachLv());
        return selfCustomers;
    }

    private List<int> GetVisitCustomers()
    {
        List<int> socialCustomers = new List<int>();
        return socialCustomers;
    }

    /// <summary>
    /// Turns the summed customer flow into a spawn interval and an entry rate. It spawns a random
    /// number of customers inside the store right away, then starts the regular street spawning.
    /// </summary>
    private IEnumerator CustomerSpawnOnNextFrame()
    {
        yield return null;

        float nowFlow = 0f;

        Dictionary<int, Revenue.CustomerCalculateData> _calculateData = RevenueManager.Instance.CalculateCustomerData(false, DNetworkManager.Now).dict;
        foreach (Revenue.CustomerCalculateData data in _calculateData.Values)
        {
            nowFlow += data.flow;
        }

        float spawnMaxPeriod = ConfigManager.GetData("customer_spawn_max_period").AsFloat;
        float spawnMinPeriod = ConfigManager.GetData("customer_spawn_min_period").AsInt;
        float spawnTolerance = ConfigManager.GetData("customer_spawn_tolerance").AsInt;
        Debug.Log("nowFlow: " + nowFlow);
        // The interval shrinks by half a second per spawnTolerance of flow. For example, max 10,
        // tolerance 4 and flow 8 give 10 - (8 / 4) * 0.5 = 9 seconds.
        float spawnTime = spawnMaxPeriod - (nowFlow / spawnTolerance) * 0.5f;
        int getInStorePeriod = ConfigManager.GetData("customer_getin_max_period").AsInt;
        // Once the interval reaches its floor, the extra flow shortens the entry period instead.
        // With max 10, min 2, tolerance 4 and flow 80, the interval clamps to 2. Then (int)(80 - 8
        // * 4) / getInTolerance = 48 / 10 = 4 in integer division, which is taken off the entry
        // period. The result is not allowed below customer_getin_min_period.
        if (spawnTime < spawnMinPeriod)
        {
            spawnTime = spawnMinPeriod;
            int getInStoreMinPeriod = ConfigManager.GetData("customer_getin_min_period").AsInt;
            int getInTolerance = ConfigManager.GetData("customer_getin_tolerance").AsInt;
            getInStorePeriod -= (int)(nowFlow - (spawnMaxPeriod - spawnMinPeriod) * spawnTolerance) / getInTolerance;
            getInStorePeriod = Mathf.Max(getInStoreMinPeriod, getInStorePeriod);
        }

        // One in-store customer per customer_getin_tolerance of flow, capped at
        // customer_getin_max_number. The integer range below includes 0 and the cap.
        int specialSpawnNumber = (int)nowFlow / ConfigManager.GetData("customer_getin_tolerance").AsInt;
        specialSpawnNumber = Mathf.Min(ConfigManager.GetData("customer_getin_max_number").AsInt, specialSpawnNumber);

        int ranCustomerNumber = Random.Range(0, specialSpawnNumber + 1);

        SpecialSpawn(ranCustomerNumber);

        spawnProgram = StartCoroutine(NormalSpawn(spawnTime, getInStorePeriod));
    }

    /// <summary>
    /// Spawns one street customer every spawnTime seconds while isSpawn holds. Each walks from a
    /// point in one street group to a point in a different group, and some are marked to enter the
    /// store.
    /// </summary>
    private IEnumerator NormalSpawn(float spawnTime = 5f, int getInStoreRate = 3)
    {
        Debug.Log("spawnTime: " + spawnTime + " getInStoreRate: " + getInStoreRate);
        // Starting the counter at the highest possible rate plus one means the first known
        // customer enters at once. After each entry the counter resets to 0, so with a rate of 3
        // four customers walk past before the next known customer goes in.
        int getInStoreCount = ConfigManager.GetData("customer_getin_max_period").AsInt + 1;
        GameObject bubble = null;

        List<int> customers = GetSelfCustomers();
        
        int count = 0;
        while (isSpawn && count < 100)
        {
            // The id list is rebuilt only when the number of reached customers changes, so newly
            // reached customers appear without a copy being made every cycle.
            if (customers.Count != UserManager.Instance.GetCustomerReachLv().Count)
            {
                customers = GetSelfCustomers();
            }
            if (customers.Count > 0)
            {
                int ran = UnityEngine.Random.Range(0, customers.Count);
                string workerPrefabName = DataManager.Instance.GetCustomerDataById(customers[ran]).prefab;
                
                int cornerCount = outDoorEnd.Count;
                int lastCorner = Random.Range(0, cornerCount / 4);
                int corner = 0;
                int tries = 0;
                // Picks an end group other than the start group; the try cap of 100 keeps the loop
                // finite.
                do
                {
                    corner = Random.Range(0, cornerCount / 4);
                    tries++;
                }
                while (corner == lastCorner && tries < 100);
                int startPoint = lastCorner * 4 + Random.Range(0, 4);
                int endPoint = corner * 4 + Random.Range(0, 4);

                GameObject tempPrefab = AssetManager.Instance.GetPrefab(customers[ran]);
                // If the prefab is missing, no customer spawns this cycle; the loop still waits
                // the full interval.
                if (tempPrefab == null)
                {
                    yield return new WaitForSeconds(spawnTime);
                    continue;
                }
                GameObject tempCustomer = Instantiate(tempPrefab, outDoorEnd[startPoint], Quaternion.identity, customerManager);
                // The prefab's in-store MainCustomerAI is turned off while the added
                // OutDoorCustomerAI walks the street; CustomerGetInStore later sets it up for
                // shopping.
                tempCustomer.GetComponent<MainCustomerAI>().enabled = false;
                tempCustomer.name = workerPrefabName;
                // Wraps the counter into 0-89: counter 91 gives priority 1, keeping customers
                // below the workers' 90s.
                tempCustomer.GetComponent<UnityEngine.AI.NavMeshAgent>().avoidancePriority = customerPriority % 90;
                customerPriority++;
                OutDoorCustomerAI tempCustomerAI = tempCustomer.AddComponent<OutDoorCustomerAI>();
                tempCustomerAI.customerId = customers[ran];
                
                int ranEndCorner = Random.Range(0, 2);
                tempCustomerAI.targetCorner = outDoorCorner[ranEndCorner];

                int tempIndex = 0;
                // Start points in the upper half of outDoorEnd (index 6 and above for twelve
                // points) mark the customer as far from the entry.
                if (startPoint >= cornerCount / 2)
                {
                    tempIndex = startPoint - cornerCount / 2;
                    tempCustomerAI.farAwayFromEnrty = true;
                }
                else
                {
                    tempCustomerAI.farAwayFromEnrty = false;
                    tempIndex = startPoint + cornerCount / 2;
                }

                tempCustomerAI.targetEnd = outDoorEnd[endPoint];
                tempCustomerAI.storeEntry = storeEntry;
                // Only customers in PlayerCustomerData can enter, and only when the counter has
                // passed the rate. Every other spawn, known or not, raises the counter.
                if (UserManager.Instance.PlayerCustomerData.ContainsKey(customers[ran]) && getInStoreCount > getInStoreRate)
                {
                    tempCustomerAI.willGoInStore = true;
                    getInStoreCount = 0;
                }
                else
                {
                    tempCustomerAI.willGoInStore = false;
                    ++getInStoreCount;
                }
                tempCustomerAI.aiManager = this;
                bubble = Instantiate(AssetManager.Instance.GetPrefab("Bubble"), customerBubbles);
                bubble.GetComponent<BubbleEvent>().ClearBubble();
                bubble.name = workerPrefabName + "_bubble";
                tempCustomerAI.bubbleCamera = bubbleCamera;
                tempCustomerAI.bubble = bubble.GetComponent<BubbleEvent>();
                tempCustomerAI.storeCamera = storeCamera;
                tempCustomerAI.normalInit();
                bubble = null;
            }
            yield return new WaitForSeconds(spawnTime);
        }
    }

    /// <summary>
    /// Places spawnCount customers straight inside the store at random positions. Each gets its
    /// level, a bubble and an exit point anywhere on the street.
    /// </summary>
    private void SpecialSpawn(int spawnCount)
    {
        int specialCustomerCount = spawnCount;
        MainCustomerAI tempCustomerAI = null;
        GameObject tempCustomer = null;
        GameObject bubble = null;
        for (; specialCustomerCount > 0; specialCustomerCount--)
        {
            List<int> customers = GetSelfCustomers();
            int ran = Random.Range(0, customers.Count);
            // Draws new ids until one is in PlayerCustomerData, with up to 1000 tries. If none
            // matches, the last draw is used anyway.
            for (int i = 0; !UserManager.Instance.PlayerCustomerData.ContainsKey(customers[ran]) && i < 1000; ran = Random.Range(0, customers.Count), i++)
            {

            }
            Debug.Log("SpecialSpawn : " + customers[ran]);
            tempCustomer = Instantiate(AssetManager.Instance.GetPrefab(customers[ran]), DStore.Caculate.GetRandomPositionInStore(), Quaternion.identity, customerManager);
            tempCustomerAI = tempCustomer.GetComponent<MainCustomerAI>();
            tempCustomerAI.customerId = customers[ran];
            tempCustomerAI.customerLv = UserManager.Instance.GetCustomerLevel(customers[ran]);
            bubble = Instantiate(AssetManager.Instance.GetPrefab("Bubble"), customerBubbles);
            bubble.GetComponent<BubbleEvent>().ClearBubble();

            tempCustomerAI.bubbleCamera = bubbleCamera;
            tempCustomerAI.bubble = bubble.GetComponent<BubbleEvent>();
            tempCustomerAI.storeCamera = storeCamera;
            tempCustomerAI.shelfFullStockRoot = shelfFullStockRoot;
            tempCustomerAI.aiManager = this;
            // The true argument is the flag this path passes to normalInit, unlike the false
            // passed for customers walking in from the street.
            tempCustomerAI.normalInit(true);
            tempCustomer.name = "CustomerAlone";
            int cornerCount = outDoorEnd.Count;
            // Exit point is a random group times four plus a random offset, e.g. group 2 and
            // offset 1 give index 9.
            int ranEndCorner = UnityEngine.Random.Range(0, cornerCount / 4);
            ranEndCorner *= 4;
            ranEndCorner += UnityEngine.Random.Range(0, 4);
            tempCustomerAI.endPoint = outDoorEnd[ranEndCorner];
        }
        tempCustomerAI = null;
        tempCustomer = null;
        bubble = null;
    }

    /// <summary>
    /// Same in-store placement as SpecialSpawn but for a given id, at level 1, and with
    /// normalInit(false).
    /// </summary>
    public void SpecificCustomerSpawn(int customerId)
    {
        MainCustomerAI tempCustomerAI = null;
        GameObject tempCustomer = null;
        GameObject bubble = null;
        Debug.Log("SpecificCustomerSpawn : " + customerId);
        tempCustomer = Instantiate(AssetManager.Instance.GetPrefab(customerId), DStore.Caculate.GetRandomPositionInStore(), Quaternion.identity, customerManager);
        tempCustomerAI = tempCustomer.GetComponent<MainCustomerAI>();
        tempCustomerAI.customerId = customerId;
        tempCustomerAI.customerLv = 1;
        bubble = Instantiate(AssetManager.Instance.GetPrefab("Bubble"), customerBubbles);
        bubble.GetComponent<BubbleEvent>().ClearBubble();

        tempCustomerAI.bubbleCamera = bubbleCamera;
        tempCustomerAI.bubble = bubble.GetComponent<BubbleEvent>();
        tempCustomerAI.storeCamera = storeCamera;
        tempCustomerAI.shelfFullStockRoot = shelfFullStockRoot;
        tempCustomerAI.aiManager = this;
        tempCustomerAI.normalInit(false);
        tempCustomer.name = "CustomerAlone";
        int cornerCount = outDoorEnd.Count;
        int ranEndCorner = UnityEngine.Random.Range(0, cornerCount / 4);
        ranEndCorner *= 4;
        ranEndCorner += UnityEngine.Random.Range(0, 4);
        tempCustomerAI.endPoint = outDoorEnd[ranEndCorner];
    }

    /// <summary>
    /// Guarded by workPending so that only one Working coroutine runs at a time; once the loop has
    /// set the flag, repeat calls do nothing.
    /// </summary>
    public void StartWorking()
    {
        if (!workPending)
        {
            workingProgram = StartCoroutine(Working());
        }
    }

    /// <summary>
    /// Assignment loop. After a half-second delay, it hands out one task per frame to the first
    /// idle worker, restocking out-of-stock shelves before any garbage. When a queue item is
    /// assigned it is moved to the matching in-progress parent so no one else takes it. When no
    /// worker is free or both queues are empty, it waits two seconds and checks again; it runs
    /// until the coroutine is stopped.
    /// </summary>
    public IEnumerator Working()
    {
        yield return new WaitForSeconds(0.5f);
        
        workPending = true;

        while (workPending)
        {
            while (idleWorkers.Count > 0)
            {
                if (outOfStockShelf.childCount > 0)
                {
                    WorkerAI tempAI = idleWorkers[0];
                    tempAI.GoReplenish(outOfStockShelf.GetChild(0).GetComponent<ShelfAI>());
                    outOfStockShelf.GetChild(0).SetParent(shelfReplenishing);
                    busyWorkers.Add(tempAI);
                    idleWorkers.RemoveAt(0);
                }
                else if (garbageUnprocessed.childCount > 0)
                {
                    WorkerAI tempAI = idleWorkers[0];
                    tempAI.GoCleaning(garbageUnprocessed.GetChild(0));
                    garbageUnprocessed.GetChild(0).SetParent(garbageProcessing);
                    busyWorkers.Add(tempAI);
                    idleWorkers.RemoveAt(0);
                }
                // Leaves the inner loop once both queues are empty, even if workers are still
                // free, so the coroutine sleeps instead of spinning each frame.
                if (outOfStockShelf.childCount == 0 && garbageUnprocessed.childCount == 0)
                {
                    break;
                }
                yield return null;
            }
            yield return new WaitForSeconds(2f);
        }

    }

    /// <summary>
    /// Called by a worker when it finishes; it becomes idle only if it was busy and is not already
    /// idle, so repeat calls add no duplicates.
    /// </summary>
    public void WorkDone(WorkerAI worker)
    {
        Debug.Log("WorkDone: " + worker);
        if (busyWorkers.Contains(worker) && !idleWorkers.Contains(worker))
        {
            busyWorkers.Remove(worker);
            idleWorkers.Add(worker);
        }
    }

    /// <summary>
    /// Takes an idle worker out of the pool so the Working loop cannot assign it; it returns
    /// through WorkDone.
    /// </summary>
    public void WorkerLocking(WorkerAI worker)
    {
        if (idleWorkers.Contains(worker) && !busyWorkers.Contains(worker))
        {
            Debug.Log("WorkerLocking: " + worker);
            idleWorkers.Remove(worker);
            busyWorkers.Add(worker);
        }
    }

    /// <summary>
    /// Seeds the floor with garbage from the summed flow: flow times throw_garbage_rate percent, at
    /// most 5 pieces. The float bound rounds up, e.g. flow 10 at 25% gives 2.5, which spawns 3
    /// pieces.
    /// </summary>
    public void InitGenerateGarbage()
    {
        float nowFlow = 0f;

        Dictionary<int, Revenue.CustomerCalculateData> _calculateData = RevenueManager.Instance.CalculateCustomerData(false, DNetworkManager.Now).dict;
        foreach (Revenue.CustomerCalculateData data in _calculateData.Values)
        {
            nowFlow += data.flow;
        }

        float genRate = (ConfigManager.GetData("throw_garbage_rate").AsFloat / 100);
        float genMax = Mathf.Min(nowFlow * genRate, 5);

        for (int i = 0; i < genMax; i++)
        {
            GenerateGarbage(DStore.Caculate.GetRandomPositionInStore());
        }
    }

    /// <summary>
    /// New garbage goes under garbageUnprocessed, which puts it in the Working loop's cleaning
    /// queue.
    /// </summary>
    public void GenerateGarbage(Vector3 position)
    {
        GameObject garbage = Instantiate(AssetManager.Instance.GetPrefab("Garbage"), position, Quaternion.identity, garbageUnprocessed);
        garbage.name = "Garbage";
    }

    /// <summary>
    /// Puts an item that was being cleaned back in the unprocessed queue so another worker can be
    /// assigned to it.
    /// </summary>
    public void GarbageCleanCancel(Transform garbage)
    {
        garbage.SetParent(garbageUnprocessed);
    }

    /// <summary>
    /// Prepares a street customer who has entered the store for shopping. throw_garbage_rate is
    /// used as a percent here: Random.Range(0, 100) gives 0-99, so a rate of 25 matches 25 of the
    /// 100 values.
    /// </summary>
    public void CustomerGetInStore(MainCustomerAI customerAI)
    {
        customerAI.shelfFullStockRoot = shelfFullStockRoot;
        customerAI.aiManager = this;
        float genRate = ConfigManager.GetData("throw_garbage_rate").AsFloat;
        int ranNumber = UnityEngine.Random.Range(0, 100);
        if (ranNumber < genRate)
        {
            customerAI.throwGarbage = true;
        }
        else
        {
            customerAI.throwGarbage = false;
        }
        customerAI.normalInit(false);
    }

    /// <summary>
    /// Linear scan of shoppingCustomers by id; true on the first match.
    /// </summary>
    public bool CheckCustomerIsShopping(int customerId)
    {
        for (int i = 0; i < shoppingCustomers.Count; i++)
        {
            if (shoppingCustomers[i].customerId == customerId)
            {
                return true;
            }
        }
        return false;
    }

    public void CheckoutGetCoinPop()
    {
        StartCoroutine(CheckoutGetCoinPopCoroutine());
    }

    /// <summary>
    /// Shows a coin at the checkout worker's screen position for three seconds; nothing happens if
    /// there is no checkout worker.
    /// </summary>
    private IEnumerator CheckoutGetCoinPopCoroutine()
    {
        if (checkoutMemberAI != null)
        {
            Vector3 screenPos = checkoutMemberAI.GetScreenPos();
            GameObject GetCoin = Instantiate(AssetManager.Instance.GetPrefab("GetCoin"), worekrBubbles);
            GetCoin.transform.position = screenPos;
            yield return new WaitForSeconds(3f);
            Destroy(GetCoin);
        }
    }

    /// <summary>
    /// Shows a pending customer bonus once. The amount is passed in before ClearCustomerBonusInfo
    /// resets it, and a zero bonus shows nothing.
    /// </summary>
    public void FallDownRewardPop(MainCustomerAI customerAI)
    {
        if (InfoManager.Instance.customerBonusInfo != 0)
        {
            StartCoroutine(RewardPopCoroutine(customerAI, InfoManager.Instance.customerBonusInfo));
            InfoManager.Instance.ClearCustomerBonusInfo();
        }
    }

    public void GetinRewardPop(OutDoorCustomerAI customerAI)
    {
        if (InfoManager.Instance.customerBonusInfo != 0)
        {
            StartCoroutine(RewardPopCoroutine(customerAI, InfoManager.Instance.customerBonusInfo));
            InfoManager.Instance.ClearCustomerBonusInfo();
        }
    }

    /// <summary>
    /// Builds the social coin popup with a " +N" label at the customer's screen position and
    /// removes it after three seconds; the overload below does the same for street customers.
    /// </summary>
    private IEnumerator RewardPopCoroutine(MainCustomerAI customerAI, int bonusNum)
    {
        Vector3 screenPos = customerAI.GetScreenPos();
        GameObject GetCoin = Instantiate(AssetManager.Instance.GetPrefab("GetCoin"), worekrBubbles);
        GetCoin.transform.Find("CoinImage").GetComponent<Image>().sprite = AssetManager.Instance.GetImage("SocialCoin");
        GetCoin.transform.Find("CoinImage/RewardNumText").gameObject.SetActive(true);
        GetCoin.transform.Find("CoinImage/RewardNumText").GetComponent<Text>().text = " +" + bonusNum.ToString();
        GetCoin.transform.position = screenPos;
        yield return new WaitForSeconds(3f);
        Destroy(GetCoin);
    }

    private IEnumerator RewardPopCoroutine(OutDoorCustomerAI customerAI, int bonusNum)
    {
        Vector3 screenPos = customerAI.GetScreenPos();
        GameObject GetCoin = Instantiate(AssetManager.Instance.GetPrefab("GetCoin"), worekrBubbles);
        GetCoin.transform.Find("CoinImage").GetComponent<Image>().sprite = AssetManager.Instance.GetImage("SocialCoin");
        GetCoin.transform.Find("CoinImage/RewardNumText").gameObject.SetActive(true);
        GetCoin.transform.Find("CoinImage/RewardNumText").GetComponent<Text>().text = " +" + bonusNum.ToString();
        GetCoin.transform.position = screenPos;
        yield return new WaitForSeconds(3f);
        Destroy(GetCoin);
    }

    /// <summary>
    /// Places the tutorial customer, given by the tutorial_customer_getin_id config, at the inner
    /// entry point. It is held still by setting its destination to its own position and playing the
    /// idle animation, and is returned so the caller can drive it.
    /// </summary>
    public MainCustomerAI TutorialSpawnInStore()
    {
        string workerPrefabName = DataManager.Instance.GetCustomerDataById(ConfigManager.GetData("tutorial_customer_getin_id").AsInt).prefab;
        GameObject tempPrefab = AssetManager.Instance.GetPrefab(workerPrefabName);
        GameObject tempCustomer = Instantiate(tempPrefab, storeEntry[1], Quaternion.identity, customerManager);
        tempCustomer.name = "Tutorial_Customer";
        tempCustomer.GetComponent<MainCustomerAI>().shelfFullStockRoot = shelfFullStockRoot;
        tempCustomer.GetComponent<MainCustomerAI>().aiManager = this;
        GameObject bubble = Instantiate(AssetManager.Instance.GetPrefab("Bubble"), customerBubbles);
        bubble.GetComponent<BubbleEvent>().ClearBubble();
        bubble.name = DataManager.Instance.GetCustomerDataById(ConfigManager.GetData("tutorial_customer_getin_id").AsInt).prefab + "_bubble";
        tempCustomer.GetComponent<MainCustomerAI>().bubbleCamera = bubbleCamera;
        tempCustomer.GetComponent<MainCustomerAI>().bubble = bubble.GetComponent<BubbleEvent>();
        tempCustomer.GetComponent<MainCustomerAI>().parameterInit();
        tempCustomer.GetComponent<UnityEngine.AI.NavMeshAgent>().SetDestination(tempCustomer.transform.position);
        tempCustomer.GetComponent<Animator>().SetTrigger("idle");
        return tempCustomer.GetComponent<MainCustomerAI>();
    }

    /// <summary>
    /// Spawns the tutorial street customer at the outer entry point instead of a street end point.
    /// It never enters the store on its own and is set up through TutorialInit instead of
    /// normalInit.
    /// </summary>
    public OutDoorCustomerAI TutorialSpawnOutDoor()
    {
        string workerPrefabName = DataManager.Instance.GetCustomerDataById(ConfigManager.GetData("tutorial_customer_getin_id").AsInt).prefab;
        Debug.Log("TutorialSpawnOutDoor : " + workerPrefabName);
        int cornerCount = outDoorEnd.Count;
        int lastCorner = Random.Range(0, cornerCount / 4);
        int corner = 0;
        int count = 0;
        do
        {
            ++count;
            corner = Random.Range(0, cornerCount / 4);
        }
        while (corner == lastCorner && count < 1000);

        int startPoint = lastCorner * 4 + Random.Range(0, 4);
        int endPoint = corner * 4 + Random.Range(0, 4);

        GameObject tempPrefab = AssetManager.Instance.GetPrefab(workerPrefabName);
        GameObject tempCustomer = Instantiate(tempPrefab, storeEntry[0], Quaternion.identity, customerManager);
        tempCustomer.GetComponent<MainCustomerAI>().enabled = false;
        tempCustomer.name = "CustomerAlone";
        tempCustomer.GetComponent<UnityEngine.AI.NavMeshAgent>().avoidancePriority = customerPriority % 90;
        customerPriority++;
        OutDoorCustomerAI tempCustomerAI = tempCustomer.AddComponent<OutDoorCustomerAI>();
        tempCustomerAI.customerId = ConfigManager.GetData("tutorial_customer_getin_id").AsInt;

        int ranEndCorner = Random.Range(0, 2);
        tempCustomerAI.targetCorner = outDoorCorner[ranEndCorner];

        int tempIndex = 0;
        if (startPoint >= cornerCount / 2)
        {
            tempIndex = startPoint - cornerCount / 2;
            tempCustomerAI.farAwayFromEnrty = false;
        }
        else
        {
            tempCustomerAI.farAwayFromEnrty = false;
            tempIndex = startPoint + cornerCount / 2;
        }

        tempCustomerAI.targetEnd = outDoorEnd[endPoint];
        tempCustomerAI.storeEntry = storeEntry;
        tempCustomerAI.willGoInStore = false;
        tempCustomerAI.aiManager = this;
        GameObject bubble = Instantiate(AssetManager.Instance.GetPrefab("Bubble"), customerBubbles);
        bubble.GetComponent<BubbleEvent>().ClearBubble();
        bubble.name = workerPrefabName + "_bubble";
        tempCustomerAI.bubbleCamera = bubbleCamera;
        tempCustomerAI.bubble = bubble.GetComponent<BubbleEvent>();
        tempCustomerAI.storeCamera = storeCamera;
        tempCustomerAI.TutorialInit();
        // Clears the flag that TutorialCustomerGetInStore sets, so the tutorial can wait for this
        // customer's entry.
        tutorialGetIn = false;
        return tempCustomerAI;
    }

    /// <summary>
    /// Like CustomerGetInStore, but with a fixed 50% garbage chance, and it sets tutorialGetIn so
    /// the tutorial can see that the customer is inside.
    /// </summary>
    public void TutorialCustomerGetInStore(MainCustomerAI customerAI)
    {
        customerAI.shelfFullStockRoot = shelfFullStockRoot;
        customerAI.aiManager = this;
        if (UnityEngine.Random.Range(0, 100) < 50)
        {
            customerAI.throwGarbage = true;
        }
        else
        {
            customerAI.throwGarbage = false;
        }
        customerAI.normalInit(false);
        tutorialGetIn = true;
    }

    /// <summary>
    /// Asks the checkout worker to serve a customer and records that customer for CheckOutEnd. It
    /// returns false when no checkout worker is present, and unlocks the worker first if it is the
    /// one selected in aiInteractManager.
    /// </summary>
    public bool CallCheckOut(MainCustomerAI customer)
    {
        if (checkoutMemberAI != null)
        {
            checkoutCustomer = customer;
            checkoutMemberAI.CheckOutAction();
            if (aiInteractManager.selectedWorker == checkoutMemberAI)
            {
                aiInteractManager.UnlockWorker();
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Passes the end of checkout on to the customer recorded by CallCheckOut.
    /// </summary>
    public void CheckOutEnd()
    {
        checkoutCustomer.CheckoutEnd();
    }

    public void LeaveCheckOutMember()
    {
        checkoutMemberAI = null;
    }

    public void EnterCheckOutMember(WorkerAI worker)
    {
        checkoutMemberAI = worker;
    }
}
