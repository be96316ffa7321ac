using UnityEngine;
using UnityEngine.AI;

public class AnimatorControllerNav : MonoBehaviour
{
    public Animator animator;

    // Start is called before the first frame update
    void Start()
    {
        animator = gameObject.GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
        // Feeds the agent's current speed into the animator's velocity parameter every frame.
        animator.SetFloat("velocity", GetComponent<NavMeshAgent>().velocity.magnitude);
    }
}
