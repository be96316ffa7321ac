// Engine stand-in for UnityEngine.AI.NavMeshAgent and NavMeshObstacle: there is no navigation mesh; an
// agent walks in a straight line to its destination at its speed each frame (turning to face its way at
// its angular speed), and remainingDistance reaches exactly 0 on arrival. Obstacles keep their settings.
using System;

namespace UnityEngine.AI
{
    public sealed class NavMeshAgent : Behaviour
    {
        float moveSpeed = 3.5f;
        float turnSpeed = 120f;
        float stopDistance;
        int priority = 50;
        // Walking state (readonly holder: a copy made by Instantiate starts standing).
        sealed class Walk
        {
            public bool path, targetSet;
            public Vector3 target, velocity;
        }

        readonly Walk run = new Walk();

        public float speed { get { return moveSpeed; } set { moveSpeed = value; } }
        public float angularSpeed { get { return turnSpeed; } set { turnSpeed = value; } }
        public int avoidancePriority { get { return priority; } set { priority = Math.Max(0, Math.Min(99, value)); } }

        /// <summary>Paths are straight lines, found at once.</summary>
        public bool pathPending { get { return false; } }

        public Vector3 velocity { get { return run.velocity; } }

        /// <summary>The last destination set (the agent's position before any).</summary>
        public Vector3 destination
        {
            get { return run.targetSet ? run.target : transform.position; }
            set { SetDestination(value); }
        }

        /// <summary>Distance left along the straight path; exactly 0 once arrived or without a path.</summary>
        public float remainingDistance { get { return run.path ? Vector3.Distance(transform.position, run.target) : 0f; } }

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            run.target = target;
            run.targetSet = true;
            run.path = true;
            if (Vector3.Distance(transform.position, target) <= Math.Max(stopDistance, 1e-4f)) Arrive();
            return true;
        }

        // Without a stopping distance the agent stands on the destination; with one it stops where it is.
        void Arrive()
        {
            if (stopDistance <= 0f) transform.position = run.target;
            run.path = false;
            run.velocity = Vector3.zero;
        }

        void OnDisable()
        {
            run.path = false;
            run.velocity = Vector3.zero;
        }

        void Update()
        {
            float dt = Time.deltaTime;
            if (!run.path) { run.velocity = Vector3.zero; return; }
            if (dt <= 0f) return;
            var position = transform.position;
            var toTarget = run.target - position;
            float distance = toTarget.magnitude;
            if (distance <= Math.Max(stopDistance, 1e-5f)) { Arrive(); return; }
            float step = moveSpeed * dt;
            if (distance - stopDistance <= step)
            {
                var end = stopDistance > 0f ? position + toTarget / distance * (distance - stopDistance) : run.target;
                run.velocity = (end - position) / dt;
                transform.position = end;
                Face(toTarget, dt);
                run.path = false;
                return;
            }
            var next = position + toTarget / distance * step;
            run.velocity = (next - position) / dt;
            transform.position = next;
            Face(toTarget, dt);
        }

        // Turns about the up axis toward the walking direction, at most angularSpeed degrees a second.
        void Face(Vector3 direction, float dt)
        {
            direction.y = 0f;
            if (direction.sqrMagnitude < 1e-8f) return;
            var want = Quaternion.LookRotation(direction);
            var have = transform.rotation;
            float angle = Quaternion.Angle(have, want);
            float maxTurn = turnSpeed * dt;
            transform.rotation = angle <= maxTurn || angle <= 0f ? want : Quaternion.Slerp(have, want, maxTurn / angle);
        }
    }

    public sealed class NavMeshObstacle : Behaviour
    {
        Vector3 boxSize = Vector3.one;
        bool carve;

        public Vector3 size { get { return boxSize; } set { boxSize = value; } }
        public bool carving { get { return carve; } set { carve = value; } }
    }
}
