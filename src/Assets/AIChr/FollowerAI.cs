/*
 * Drives a companion that alternates between trailing a leader and browsing random shelves, then
 * walks to an exit and removes itself. Other code must assign leader before Start, which reads its
 * components, and exit before leaving is used. Update polls the status enum, while the Following
 * and ShoppingWait coroutines run timed phases and pick the next state using the leader's
 * MainCustomerAI status. The follower destroys itself once its leader is gone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class FollowerAI : MonoBehaviour
{
    public enum AIStatus
    {
        followOrShop,
        following,
        shopping,
        shoppingWalk,
        shoppingWait,
        leaving,
        leavingWalk,
    }

    [HideInInspector] public GameObject leader;

    [HideInInspector] public Vector3 exit;

    private Transform leaderTrans;

    private NavMeshAgent charater;
    private Transform charaterTrans;

    private List<GameObject> allShelf;
    private Transform target;
    private Vector3 targetPos;

    private MainCustomerAI leaderAI;

    public AIStatus status;

    private bool followFirstTime;

    /// <summary>
    /// Sets how many seconds each following phase lasts; it is drawn once at Start between 5 and
    /// 10, so every phase of this follower lasts the same.
    /// </summary>
    private float followingTime;

    private float minDistance = 0.3f;

    // Start is called before the first frame update
    void Start()
    {
        charater = gameObject.GetComponent<NavMeshAgent>();
        charaterTrans = gameObject.GetComponent<Transform>();

        allShelf = new List<GameObject>(GameObject.FindGameObjectsWithTag("shelf"));

        status = AIStatus.followOrShop;

        followFirstTime = true;

        followingTime = Random.Range(5f, 10f);

        leaderAI = leader.GetComponent<MainCustomerAI>();

        leaderTrans = leader.GetComponent<Transform>();
    }

    // Update is called once per frame
    void Update()
    {
        if (leader == null)
        {
            Destroy(this.gameObject);
            return;
        }

        switch (status)
        {
            case AIStatus.followOrShop:
                // Follows when the leader is at paidBill or any later enum value, on the first
                // decision, or when an integer in 0–99 exceeds 50, which is 49 chances in 100;
                // otherwise it shops.
                if (leaderAI.status >= MainCustomerAI.AIStatus.paidBill || Random.Range(0, 100) > 50 || followFirstTime)
                {
                    followFirstTime = false;
                    status = AIStatus.following;
                    StartCoroutine(Following());
                }
                else
                {
                    status = AIStatus.shopping;
                }     
                break;

            case AIStatus.following:
                break;

            case AIStatus.shopping:
                GoShopping();

                status = AIStatus.shoppingWalk;
                break;

            case AIStatus.shoppingWalk:
                if (charater.remainingDistance < minDistance)
                {
                    // Setting the destination to its current position halts the agent once it is
                    // within minDistance of the pick-up point.
                    charater.SetDestination(charaterTrans.position);
                    status = AIStatus.shoppingWait;
                    StartCoroutine(ShoppingWait());
                }
                break;

            case AIStatus.shoppingWait:
                FaceDirection(target.position.x, target.position.z);
                break;

            case AIStatus.leaving:
                GoLeaving();
                break;

            case AIStatus.leavingWalk:
                if (charater.remainingDistance == 0)
                {
                    Destroy(gameObject);
                }
                break;
        }
    }

    void FaceDirection(float posX, float posZ)
    {
        float dirX, dirZ;
        dirX = posX - transform.position.x;
        dirZ = posZ - transform.position.z;

        float angle = Mathf.Atan2(dirX, dirZ);
        Quaternion targetRotation = Quaternion.Euler(0, angle / 3.1415927f * 180, 0);
        transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * 5);
    }

    IEnumerator Following()
    {
        float countTime = 0;

        while (countTime < followingTime)
        {
            // Unity's == reports a destroyed leader as null; Destroy takes effect at frame end, so
            // break ends the loop.
            if (leaderTrans == null)
            {
                Destroy(this.gameObject);
                break;
            }

            // Beyond 0.5 units the agent re-targets the leader's current position each frame;
            // closer than that it is told to stand still.
            if (Vector3.Distance(transform.position, leaderTrans.position) > 0.5f)
                charater.SetDestination(leaderTrans.position);
            else
                charater.SetDestination(transform.position);

            yield return null;
            // Time is counted after the yield, adding each frame's deltaTime until followingTime
            // is reached.
            countTime += Time.deltaTime;
        }

        status = AIStatus.followOrShop;
    }

    void GoShopping()
    {
        // The integer upper bound is exclusive, so any shelf in the list can be picked, including
        // the same one twice in a row.
        int shelfNum = Random.Range(0, allShelf.Count);
        target = allShelf[shelfNum].GetComponent<Transform>();

        Vector2 pickPoint = target.GetComponent<PlacementScript>().GetPickUpPos();
        float x = pickPoint.x;
        float y = 0;
        float z = pickPoint.y;
        targetPos = new Vector3(x, y, z);

        charater.SetDestination(targetPos);
    }

    void GoLeaving()
    {
        charater.SetDestination(exit);

        status = AIStatus.leavingWalk;
    }

    IEnumerator ShoppingWait()
    {
        float waitingTime = Random.Range(3f, 7f);
        yield return new WaitForSeconds(waitingTime);

        if (leaderAI.status >= MainCustomerAI.AIStatus.paidBill || Random.Range(0, 100) > 50)
            status = AIStatus.followOrShop;
        else
            status = AIStatus.shopping;
    }
}
