/*
 * Moves a stock worker through a random set of shelves and then back to the warehouse, where it
 * despawns. Start picks the shelves and puts them on a stack. Update is a state machine that sets
 * a destination, waits for arrival and starts the Replenishing coroutine, which after a random
 * wait picks the next shelf or the trip back. On reaching wareStore it sets the WorkerSpawn
 * respawn flag, then destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// 店員補貨的AI
/// </summary>
public class ReplenishmentMemberAI : MonoBehaviour
{
    /// <summary>
    /// 店員的導航與Transform
    /// </summary>
    private NavMeshAgent charater;
    private Transform charaterTrans;

    /// <summary>
    /// 所有貨架
    /// </summary>
    private List<GameObject> allShelf;

    /// <summary>
    /// 補貨的Stack
    /// </summary>
    private Stack<GameObject> replenishmentList;

    /// <summary>
    /// 貨架Obj/Pos
    /// </summary>
    private Transform target;
    private Vector3 targetPos;
    [HideInInspector]
    public Transform wareStore;

    public enum AIStatus
    {
        nextShelf,
        walking,
        replenish,
        rest,
        restWalk
    }
    /// <summary>
    /// 補貨員的各種狀態
    /// </summary>
    public AIStatus status;

    // Use this for initialization
    void Start()
    {
        charater = gameObject.GetComponent<NavMeshAgent>();
        charaterTrans = gameObject.GetComponent<Transform>();

        // 取得貨架，挑幾個架子補貨
        allShelf = new List<GameObject>(GameObject.FindGameObjectsWithTag("shelf"));
        // Integer Random.Range excludes the max, so the count runs from 1 to the number of
        // shelves. Each picked shelf is removed, so none is visited twice.
        var listSize = Random.Range(1, allShelf.Count + 1);
        replenishmentList = new Stack<GameObject>();
        for (int i = 0; i < listSize; i++)
        {
            var randIndex = Random.Range(0, allShelf.Count);
            replenishmentList.Push(allShelf[randIndex]);
            allShelf.RemoveAt(randIndex);
        }

        // 先走去下一個架子
        status = AIStatus.nextShelf;
    }

    // Update is called once per frame
    void Update()
    {
        switch (status)
        {
            case AIStatus.nextShelf:
                NextShelf();
                status = AIStatus.walking;
                break;
            case AIStatus.walking:
                // Arrival needs the distance to reach exactly zero. The state changes in the same
                // frame, so the coroutine starts only once per shelf.
                if (!charater.pathPending && charater.remainingDistance == 0.0f)
                {
                    status = AIStatus.replenish;
                    StartCoroutine(Replenishing());
                }
                break;
            case AIStatus.replenish:
                FaceDirection(target.position.x, target.position.z);
                break;
            case AIStatus.rest:
                charater.SetDestination(wareStore.position);
                status = AIStatus.restWalk;
                break;
            case AIStatus.restWalk:
                if (!charater.pathPending && charater.remainingDistance == 0.0f)
                {
                    wareStore.GetComponent<WorkerSpawn>().replenishmentMemberRespawn = true;
                    Destroy(gameObject);
                }
                break;
        }
    }

    /// <summary>
    /// 拿下一個要補貨的貨架，導航位置
    /// </summary>
    private void NextShelf()
    {
        target = replenishmentList.Pop().GetComponent<Transform>();
        Vector2 pickUpPos = target.GetComponent<PlacementScript>().GetPickUpPos();
        float targetX = pickUpPos.x;
        // The pickup point is a 2D position whose y holds the world z, and the height is fixed at
        // 0.
        float targetY = 0;
        float targetZ = pickUpPos.y;

        targetPos = new Vector3(targetX, targetY, targetZ);

        charater.SetDestination(targetPos);
    }

    /// <summary>
    /// 朝向目標
    /// </summary>
    private void FaceDirection(float posX, float posZ)
    {
        float dollX, dollZ;
        dollX = posX - charaterTrans.position.x;
        dollZ = posZ - charaterTrans.position.z;
        
        // Atan2(dx, dz) is the yaw from +Z toward +X in radians; a target straight along +X gives
        // 90 degrees. Slerp at Time.deltaTime * 5 turns part of the way each frame.
        float rotY = Mathf.Atan2(dollX, dollZ);
        var _lookRot = Quaternion.Euler(0, rotY / Mathf.PI * 180, 0);
        charaterTrans.rotation = Quaternion.Slerp(charaterTrans.rotation, _lookRot, Time.deltaTime * 5f);
    }

    /// <summary>
    /// 補貨，等待時間到進行下一動作
    /// </summary>
    IEnumerator Replenishing()
    {
        float replenishTime = Random.Range(3.0f, 7.0f);
        yield return new WaitForSeconds(replenishTime);

        if (replenishmentList.Count == 0)
        {
            status = AIStatus.rest;
        }
        else
        {
            status = AIStatus.nextShelf;
        }
    }
}
