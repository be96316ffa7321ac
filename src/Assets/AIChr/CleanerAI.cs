/*
 * Keeps a NavMesh agent roaming. It starts in nextWander, walks to a random store position, waits
 * one second once the agent reports zero remaining distance, then picks another. Update polls the
 * status enum each frame, and the coroutines write the next state back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class CleanerAI : MonoBehaviour
{
    public enum AIStatus
    {
        nextClean,
        goCleanWalking,
        cleaning,
        nextWander,
        goWanderWalking,
        wandering,
    }

    private NavMeshAgent charater;

    public AIStatus status;

    // Start is called before the first frame update
    void Start()
    {
        charater = gameObject.GetComponent<NavMeshAgent>();

        status = AIStatus.nextWander;
    }

    // Update is called once per frame
    void Update()
    {
        switch (status)
        {
            // nextClean sets no destination, so the arrival test in goCleanWalking works on
            // whatever path the agent already has.
            case AIStatus.nextClean:
                status = AIStatus.goCleanWalking;
                break;

            case AIStatus.goCleanWalking:
                if (!charater.pathPending && charater.remainingDistance == 0)
                {
                    status = AIStatus.cleaning;
                    StartCoroutine(Cleaning());
                }
                break;

            case AIStatus.cleaning:

                break;

            case AIStatus.nextWander:
                NextWander();
                status = AIStatus.goWanderWalking;
                break;

            case AIStatus.goWanderWalking:
                if (!charater.pathPending && charater.remainingDistance == 0)
                {
                    // Switching state first keeps this arrival branch from starting Wandering
                    // twice.
                    status = AIStatus.wandering;
                    StartCoroutine(Wandering());
                }
                break;

            case AIStatus.wandering:
                break;
        }
    }

    void NextWander()
    {
        charater.SetDestination(DStore.Caculate.GetRandomPositionInStore());
    }

    IEnumerator Cleaning()
    {
        // Yields one frame and leaves status as cleaning.
        yield return null;
    }

    IEnumerator Wandering()
    {
        yield return new WaitForSeconds(1);
        status = AIStatus.nextWander;
    }
}
