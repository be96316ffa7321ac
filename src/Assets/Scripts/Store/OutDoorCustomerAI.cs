/*
 * Drives a shopper walking outside the store along a NavMesh and decides, when the player taps it,
 * whether it turns in. One of the two init methods must run first, because they fetch the
 * NavMeshAgent and Animator that Update uses every frame and set the starting status. Update is a
 * state machine: each ready state sets a destination and moves to its walking state, and each
 * walking state polls for arrival before moving on. PopXBubble handles taps and may change
 * willGoInStore and status, unlock the customer and request a reward. On reaching the inner entry
 * the customer hands its data to MainCustomerAI and disables this component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using static FileData;
using UnityEngine.UI;
using UnityEngine.Events;

public class OutDoorCustomerAI : MonoBehaviour {
    NavMeshAgent charater;

    public int customerId;

    /// <summary>
    /// Each destination has a ready state, in which Update issues the path for one frame, and a
    /// walking state, in which it waits for arrival. Update does nothing in none, so the tutorial
    /// customer stands still until PopXBubble moves it.
    /// </summary>
    public enum AIStatus
    {
        none,

        readyToEntryOutSide,
        walkingToEntryOutSide,
        readyToEntryInSide,
        walkingToEntryInSide,

        readyToCorner,
        walkingToCorner,
        readyToEnd,
        walkingToEnd
    }
    public AIStatus status;
    public AIManager aiManager;

    public Vector3 targetCorner;
    public Vector3 targetEnd;
    /// <summary>
    /// Index 0 is the point outside the door and index 1 the point inside, so both must exist once
    /// the customer heads in.
    /// </summary>
    public List<Vector3> storeEntry;

    public bool willGoInStore;
    /// <summary>
    /// When set, the first trip toward the entry detours via targetCorner. WalkToEntryOutSide
    /// clears it, so the second attempt goes straight to the door.
    /// </summary>
    public bool farAwayFromEnrty;

    private Animator animator;
    private float customerHeight;

    /// <summary>
    /// Percent chance that a tap persuades an already unlocked customer to go in. It is compared
    /// with a roll from 0 to 99.
    /// </summary>
    public int getInStoreRate;
    /// <summary>
    /// Tap limit: once touchCount passes it, the customer becomes angry.
    /// </summary>
    private int tryGetInTimes;

    /// <summary>
    /// Set for cooldownTime seconds by BetouchCoolDown. PopXBubble ignores taps while it is true.
    /// </summary>
    private bool touchCooldown;
    private float cooldownTime = 0.5f;
    /// <summary>
    /// Counts accepted non-tutorial taps and is reset to 0 when a tap wins the customer over.
    /// </summary>
    private int touchCount;
    private bool getAngry;

    public bool isTutorial;
    private int tutorialHitCount;

    public Camera bubbleCamera;
    public BubbleEvent bubble;
    private bool bubbleAlive;
    /// <summary>
    /// Seconds the bubble follows the customer after a tap before it is cleared.
    /// </summary>
    private float bubbleLifeTime = 1.0f;

    public GameObject storeCamera;

    /// <summary>
    /// Sets up a regular customer: agent, animator, flags, entry chance and head height, then the
    /// starting status.
    /// </summary>
    public void normalInit()
    {
        charater = GetComponent<NavMeshAgent>();
        charater.avoidancePriority = Random.Range(1, 50);
        animator = GetComponent<Animator>();

        bubbleAlive = false;
        touchCooldown = false;
        getAngry = false;
        isTutorial = false;

        tryGetInTimes = (int)ConfigManager.GetData("try_getin_times_limit");
        int spd = UserManager.Instance.GetTotalFriendly(DNetworkManager.Now);
        int needSpd = DataManager.Instance.GetRevenueLevelDataByLevel(UserManager.Instance.PlayerBasicData.revenue_level).need_fri;
        // Friendliness as a rounded percent of what the current revenue level needs, and every 5
        // points adds 1 to the entry chance. Example: 300 of 1000 gives 30 and extraLevel 6, so
        // with a lower limit of 20 the chance is 26 before the upper cap.
        int avaliableCusLevel = Mathf.RoundToInt((float)spd / needSpd * 100);
        int extraLevel = avaliableCusLevel / 5;
        getInStoreRate = ConfigManager.GetData("try_getin_lower_limit").AsInt + extraLevel;
        if (getInStoreRate > ConfigManager.GetData("try_getin_upper_limit").AsInt)
        {
            getInStoreRate = ConfigManager.GetData("try_getin_upper_limit").AsInt;
        }

        // Height is the vertical span of all skinned and plain mesh renderers on the model plus
        // 0.5. It is used to place the bubble above the head.
        float tempMinY = 99999;
        float tempMaxY = -99999;
        SkinnedMeshRenderer[] sMeshRenderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
        MeshRenderer[] meshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
        if(sMeshRenderers.Length > 0)
        {
            for(int i = 0; i < sMeshRenderers.Length; i++)
            {
                if(sMeshRenderers[i].bounds.min.y < tempMinY)
                {
                    tempMinY = sMeshRenderers[i].bounds.min.y;
                }
                if (sMeshRenderers[i].bounds.max.y > tempMaxY)
                {
                    tempMaxY = sMeshRenderers[i].bounds.max.y;
                }
            }
        }
        if (meshRenderers.Length > 0)
        {
            for (int i = 0; i < meshRenderers.Length; i++)
            {
                if (meshRenderers[i].bounds.min.y < tempMinY)
                {
                    tempMinY = meshRenderers[i].bounds.min.y;
                }
                if (meshRenderers[i].bounds.max.y > tempMaxY)
                {
                    tempMaxY = meshRenderers[i].bounds.max.y;
                }
            }
        }
        customerHeight = tempMaxY - tempMinY + 0.5f;

        // Customers already meant to enter head for the door. The rest first walk to the corner,
        // where a tap may still send them in.
        if (willGoInStore)
        {
            status = AIStatus.readyToEntryOutSide;
        }
        else
        {
            status = AIStatus.readyToCorner;
        }
    }

    /// <summary>
    /// Same setup as normalInit but without the entry-chance config. The customer starts in none
    /// with the idle trigger, so it stays put until tapped twice in PopXBubble.
    /// </summary>
    public void TutorialInit()
    {
        charater = GetComponent<NavMeshAgent>();
        charater.avoidancePriority = Random.Range(1, 50);
        animator = GetComponent<Animator>();

        bubbleAlive = false;
        touchCooldown = false;
        getAngry = false;
        isTutorial = true;
        tutorialHitCount = 0;

        float tempMinY = 99999;
        float tempMaxY = -99999;
        SkinnedMeshRenderer[] sMeshRenderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
        MeshRenderer[] meshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
        if (sMeshRenderers.Length > 0)
        {
            for (int i = 0; i < sMeshRenderers.Length; i++)
            {
                if (sMeshRenderers[i].bounds.min.y < tempMinY)
                {
                    tempMinY = sMeshRenderers[i].bounds.min.y;
                }
                if (sMeshRenderers[i].bounds.max.y > tempMaxY)
                {
                    tempMaxY = sMeshRenderers[i].bounds.max.y;
                }
            }
        }
        if (meshRenderers.Length > 0)
        {
            for (int i = 0; i < meshRenderers.Length; i++)
            {
                if (meshRenderers[i].bounds.min.y < tempMinY)
                {
                    tempMinY = meshRenderers[i].bounds.min.y;
                }
                if (meshRenderers[i].bounds.max.y > tempMaxY)
                {
                    tempMaxY = meshRenderers[i].bounds.max.y;
                }
            }
        }
        customerHeight = tempMaxY - tempMinY + 0.5f;

        status = AIStatus.none;
        animator.SetTrigger("idle");
    }

    void Update()
    {
        // Feeds the agent's speed to the animator each frame so the animation follows the
        // movement.
        animator.SetFloat("velocity", charater.velocity.magnitude);
        switch (status)
        {
            case AIStatus.readyToEntryOutSide:
                WalkToEntryOutSide();
                break;
            case AIStatus.walkingToEntryOutSide:
                // pathPending is checked first because remainingDistance is not meaningful until
                // the agent has finished computing the path. Without it, a fresh destination could
                // read as already reached.
                if (!charater.pathPending && charater.remainingDistance < 0.2f)
                {
                    status = AIStatus.readyToEntryInSide;
                    if (isTutorial) { aiManager.tutorialGetIn = true; }
                }
                break;
            case AIStatus.readyToEntryInSide:
                WalkToEntryInSide();
                break;
            case AIStatus.walkingToEntryInSide:
                if (!charater.pathPending && charater.remainingDistance < 0.1f)
                {
                    Debug.Log("Get in Store");
                    // Hands over to a MainCustomerAI expected on this same object, copying the id,
                    // level, cameras, bubble and exit point. This component then disables itself
                    // so its Update stops.
                    MainCustomerAI mainCus = GetComponent<MainCustomerAI>();
                    mainCus.enabled = true;
                    mainCus.customerId = customerId;
                    mainCus.customerLv = UserManager.Instance.GetCustomerLevel(customerId);
                    mainCus.bubbleCamera = bubbleCamera;
                    mainCus.bubble = bubble;
                    mainCus.storeCamera = storeCamera;
                    mainCus.endPoint = targetEnd;
                    if (isTutorial)
                    {
                        aiManager.TutorialCustomerGetInStore(mainCus);
                    }
                    else
                    {
                        aiManager.CustomerGetInStore(mainCus);
                    }
                    this.enabled = false;
                }
                break;
            case AIStatus.readyToCorner:
                WalkToCorner();
                break;
            case AIStatus.walkingToCorner:
                // At the corner, willGoInStore decides the next leg. A tap during the walk may
                // have set it, which turns the customer toward the door instead of the exit.
                if (!charater.pathPending && charater.remainingDistance < 0.5f)
                    {
                if (willGoInStore)
                {
                    status = AIStatus.readyToEntryOutSide;
                }
                        else
                {
                    status = AIStatus.readyToEnd;
                }
            }
                break;
            case AIStatus.readyToEnd:
                WalkToEnd();
                break;
            case AIStatus.walkingToEnd:
                if (!charater.pathPending && charater.remainingDistance < 0.1f)
                {
                    // The bubble is a separate object, so it is destroyed together with the
                    // customer.
                    Destroy(bubble.gameObject);
                    Destroy(this.gameObject);
                }
                break;
            default:
                break;
        }
    }

    private void WalkToEntryOutSide()
    {
        // With the flag set, the first call only walks to the corner. The corner arrival in Update
        // then returns to readyToEntryOutSide, and the next call takes the door branch.
        if (farAwayFromEnrty)
        {
            WalkToCorner();
            farAwayFromEnrty = false;
        }
        else
        {
            charater.SetDestination(storeEntry[0]);
            status = AIStatus.walkingToEntryOutSide;
        }
    }

    private void WalkToEntryInSide()
    {
        charater.SetDestination(storeEntry[1]);
        status = AIStatus.walkingToEntryInSide;
    }

    private void WalkToCorner()
    {
        charater.SetDestination(targetCorner);
        status = AIStatus.walkingToCorner;
    }

    private void WalkToEnd()
    {
        charater.SetDestination(targetEnd);
        status = AIStatus.walkingToEnd;
    }

    /// <summary>
    /// Handles a tap on the customer. Taps are ignored while the store camera object is inactive or
    /// during the 0.5 second cooldown started by the previous accepted tap.
    /// </summary>
    public void PopXBubble()
    {
        if (!storeCamera.activeSelf)
        {
            return;
        }
        
        if(touchCooldown)
        {
            //is cooldown
        }
        else
        {
            if(willGoInStore)
            {
                // A customer already heading in shows hearts while touchCount is at most
                // tryGetInTimes. Example with a limit of 3: counts 0 to 3 give hearts, and the
                // fifth tap makes it angry and sends it past the store.
                if(touchCount <= tryGetInTimes)
                {
                    bubble.PopHeartBubble();
                }
                else if (touchCount > tryGetInTimes)
                {
                    bubble.PopAngryBubble();
                    getAngry = true;
                    willGoInStore = false;
                }
            }
            else if(!willGoInStore)
            {
                if(isTutorial)
                {
                    // Tutorial: the first tap always shows the refusal bubble, and the second wins
                    // the customer over and unlocks it if allowed. This branch returns before
                    // touchCount and the bubble countdown, so the bubble is placed once at head
                    // height and does not follow the customer.
                    if(tutorialHitCount != 0)
                    {
                        bubble.PopHeartBubble();
                        bubble.transform.position = GetScreenPos();
                        willGoInStore = true;
                        status = AIStatus.readyToEntryOutSide;
                        if (!UserManager.Instance.PlayerCustomerData.ContainsKey(customerId) && CheckUnlock())
                        {
                            UnlockCustomer();
                        }
                    }
                    else
                    {
                        tutorialHitCount += 1;
                        bubble.PopNotBubble();
                        bubble.transform.position = GetScreenPos();
                    }
                    StartCoroutine(BetouchCoolDown());
                    return;
                }
                // After more than tryGetInTimes taps, a customer that has not agreed becomes
                // angry, and every later tap shows the angry bubble.
                if (touchCount > tryGetInTimes)
                {
                    getAngry = true;
                }
                if (getAngry == false)
                {
                    // c runs from 0 to 99, so a chance of 26 succeeds on 26 of 100 rolls.
                    int c = Random.Range(0, 100);
                    Debug.Log("getInStoreRate : " + c + "/" + getInStoreRate);
                    // A locked customer whose requirements are met agrees at once, without the
                    // roll. It is unlocked and a get-in reward is requested.
                    if (!UserManager.Instance.PlayerCustomerData.ContainsKey(customerId) && CheckUnlock())
                    {
                        UnlockCustomer();
                        GetCustomerGetInReward();
                        bubble.PopHeartBubble();
                        willGoInStore = true;
                        status = AIStatus.readyToEntryOutSide;
                        touchCount = 0;
                    }
                    else if (c < getInStoreRate && UserManager.Instance.PlayerCustomerData.ContainsKey(customerId))
                    {
                        GetCustomerGetInReward();
                        bubble.PopHeartBubble();
                        willGoInStore = true;
                        status = AIStatus.readyToEntryOutSide;
                        touchCount = 0;
                    }
                    else
                    {
                        // For a locked customer, shows only the first unmet reason, checked in
                        // order: the first level-1 appear item not owned, then friendliness, then
                        // speed. Revenue level is also part of CheckUnlock but has no message
                        // here.
                        if(!UserManager.Instance.PlayerCustomerData.ContainsKey(customerId))
                        {
                            int needFri = DataManager.Instance.GetCustomerDataById(customerId).need_fri;
                            int needSpd = DataManager.Instance.GetCustomerDataById(customerId).need_spd;
                            if (!UserManager.Instance.PlayerGoodData.HasOwnGood(DataManager.Instance.GetCustomerLevelData(customerId, 1).appear_item[0]))
                            {
                                UIManager.Instance.PopFloatingUpMessage(LanguageManager.GetText("not_sell_customer_need"), true);
                            }
                            else if (UserManager.Instance.GetTotalFriendly(DNetworkManager.Now) < needFri)
                            {
                                UIManager.Instance.PopFloatingUpMessage(LanguageManager.GetText("fri_not_reach_customer_need", new string[] { needFri.ToString() }), true);
                            } else if(UserManager.Instance.GetTotalSpeed(DNetworkManager.Now) < needSpd)
                            {
                                UIManager.Instance.PopFloatingUpMessage(LanguageManager.GetText("spd_not_reach_customer_need", new string[] { needSpd.ToString() }), true);
                            }
                        }
                        bubble.PopNotBubble();
                    }
                }
                else if (getAngry == true)
                {
                    bubble.PopAngryBubble();
                }
            }
            // Runs for every non-tutorial tap that got past the cooldown, whatever bubble was
            // shown.
            StartCoroutine(BetouchCoolDown());
            touchCount += 1;
            // Only one countdown runs at a time, so a tap while the bubble is alive does not
            // extend its life.
            if (!bubbleAlive)
            {
                StartCoroutine(BubbleLifeCountDown());
            }
        }
    }

    /// <summary>
    /// Keeps the bubble at head height each frame for bubbleLifeTime seconds, since the customer
    /// may be walking, then clears it.
    /// </summary>
    IEnumerator BubbleLifeCountDown()
    {
        bubbleAlive = true;
        float timeCount = 0;
        Vector3 screenPos = new Vector3(transform.position.x, transform.position.y + customerHeight, transform.position.z);
        while (timeCount < bubbleLifeTime)
        {
            screenPos = new Vector3(transform.position.x, transform.position.y + customerHeight, transform.position.z);
            bubble.transform.position = screenPos;
            timeCount += Time.deltaTime;
            yield return null;
        }
        bubbleAlive = false;
        bubble.ClearBubble();
    }

    IEnumerator BetouchCoolDown()
    {
        touchCooldown = true;
        yield return new WaitForSeconds(cooldownTime);
        touchCooldown = false;
    }

    /// <summary>
    /// Returns a world position customerHeight above the customer's pivot, not a screen coordinate.
    /// </summary>
    public Vector3 GetScreenPos()
    {
        Vector3 screenPos = new Vector3(transform.position.x, transform.position.y + customerHeight, transform.position.z);
        return screenPos;
    }

    /// <summary>
    /// Unlockable only if the player owns every level-1 appear item and total speed, total
    /// friendliness and revenue level each reach the customer's requirements. An empty item list
    /// leaves the goods condition true.
    /// </summary>
    private bool CheckUnlock()
    {
        var customerData = DataManager.Instance.GetCustomerDataById(customerId);
        var customerLevelData = customerData.GetLevelDataByLv(1);
        var isGoodReachHighestSpd = true;

        foreach (var goodItem in customerLevelData.appear_item)
        {
            if (!UserManager.Instance.PlayerGoodData.HasOwnGood(goodItem))
            {
                isGoodReachHighestSpd = false;
            }
        }
        var isSpdReachNeedSpd = UserManager.Instance.GetTotalSpeed(DNetworkManager.Now) >= customerData.need_spd;
        var isFriReachNeedFri = UserManager.Instance.GetTotalFriendly(DNetworkManager.Now) >= customerData.need_fri;
        var isRevenueLevelEnough = UserManager.Instance.PlayerBasicData.revenue_level >= customerLevelData.revenue_level;
        var isFirstLevelUnlockable = isGoodReachHighestSpd && isSpdReachNeedSpd && isFriReachNeedFri && isRevenueLevelEnough;

        return isFirstLevelUnlockable;
    }

    // 解鎖顧客
    public void UnlockCustomer()
    {
        // Repeats the owned and CheckUnlock tests so the method can be called directly. On success
        // it sends the unlock request without the blocking mask and shows the get-item UI when the
        // request completes.
        if (UserManager.Instance.PlayerCustomerData.ContainsKey(customerId))
        {
            return;
        }

        if (CheckUnlock())
        {
            GeneralGetRequest request = new GeneralGetRequest("game/store/unlockCustomer", "customer_id", customerId.ToString());
            request.bMask = false;
            request.SetCompleteAction(() => {
                UIManager.Instance.ShowGetItem(false);
            });
            DNetworkManager.Instance.PushRequest(request).StartSend();
        }
        else
        {
            return;
        }
    }

    // 顧客進店獎勵
    public void GetCustomerGetInReward()
    {
        // Refuses locally when the daily counter belongs to today, with days split at updateHour,
        // and no bonus is left. Otherwise the server decides, and on completion the manager shows
        // the reward popup for this customer. PopXBubble sends the customer in either way.
        int updateHour = (int)ConfigManager.GetData("default_update_hour");
        if (DStore.Date.IsToday(UserManager.Instance.PlayerBasicData.CustomerUpdate, updateHour) && UserManager.Instance.PlayerBasicData.CustomerBonusLeft <= 0)
        {
            UIManager.Instance.PopFloatingUpMessage(LanguageManager.GetErrorMessage((int)ErrorCode.Error_CustomerTimesTodayToLimit));
            return;
        }
        GeneralGetRequest request = new GeneralGetRequest(
                "game/store/getCustomerBonus", "type", "getin");
        request.bMask = false;
        request.SetCompleteAction(() =>
        {
            aiManager.GetinRewardPop(this);
        });
        DNetworkManager.Instance.PushRequest(request).StartSend();
    }

}
