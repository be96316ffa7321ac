/*
 * Sends a worker to each object tagged shelf, found once at Start, in list order, then back to its
 * store, where it removes itself. Update reads the status enum each frame. One-shot states set a
 * NavMesh destination and advance, walking states wait for arrival, and the CargoChecking
 * coroutine ends each 3–7 second stop by choosing the next shelf or rest. Other code must set
 * wareStore before rest is reached.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class CargoCheckerAI : MonoBehaviour
{
    public enum AIStatus
    {
        nextShelf,
        walking,
        cargoChecking,
        rest,
        restWalk,
    }

    private NavMeshAgent charater;
    private Transform charaterTrans;

    /// <summary>
    /// Holds the shelves still to visit, consumed from the front so each is checked once; it must
    /// be non-empty whenever NextShelf runs.
    /// </summary>
    private List<GameObject> allShelf;
    private Transform target;
    private Vector3 targetPos;
    [HideInInspector] public Transform wareStore;

    public AIStatus status;

    // Start is called before the first frame update
    void Start()
    {
        charater = gameObject.GetComponent<NavMeshAgent>();
        charaterTrans = gameObject.GetComponent<Transform>();

        allShelf = new List<GameObject>(GameObject.FindGameObjectsWithTag("shelf"));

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
                if (!charater.pathPending && charater.remainingDistance == 0)
                {
                    // Status changes before the coroutine starts, so this arrival branch cannot
                    // start a second timer on the next frame.
                    status = AIStatus.cargoChecking;
                    StartCoroutine(CargoChecking());
                }
                break;

            case AIStatus.cargoChecking:
                FaceDirection(target.position.x, target.position.z);
                break;

            case AIStatus.rest:
                charater.SetDestination(wareStore.position);
                status = AIStatus.restWalk;
                break;

            case AIStatus.restWalk:
                if (!charater.pathPending && charater.remainingDistance == 0)
                {
                    wareStore.GetComponent<WorkerSpawn>().cargoCheckerRespawn = true;

                    Destroy(gameObject);
                }
                break;
        }
    }

    void NextShelf()
    {
        target = allShelf[0].GetComponent<Transform>();
        allShelf.RemoveAt(0);

        Vector2 pickPoint = target.GetComponent<PlacementScript>().GetPickUpPos();
        float x = pickPoint.x;
        float y = 0;
        // The pick-up point is a 2D floor position: its y becomes world z, and height is fixed at
        // 0.
        float z = pickPoint.y;
        targetPos = new Vector3(x, y, z);

        charater.SetDestination(targetPos);
    }

    void FaceDirection(float posX, float posZ)
    {
        float dirX, dirZ;
        dirX = posX - charaterTrans.position.x;
        dirZ = posZ - charaterTrans.position.z;

        // Atan2(x, z) gives yaw measured from +Z toward +X, as Euler Y expects: a target straight
        // along +X yields π/2, or 90 degrees.
        float angle = Mathf.Atan2(dirX, dirZ);
        Quaternion targetRotation = Quaternion.Euler(0, angle / 3.1415927f * 180, 0);
        charaterTrans.rotation = Quaternion.Slerp(charaterTrans.rotation, targetRotation, Time.deltaTime * 5);
    }

    IEnumerator CargoChecking()
    {
        float cargoCheckTime = Random.Range(3f, 7f);
        yield return new WaitForSeconds(cargoCheckTime);

        if (allShelf.Count == 0)
        {
            status = AIStatus.rest;
        }
        else
        {
            status = AIStatus.nextShelf;
        }
    }
}
