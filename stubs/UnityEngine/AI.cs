// Stand-in for Unity's navigation: agents walk straight toward their destination on X and Z.
using System;

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float stoppingDistance;
        public bool updatePosition = true;
        public bool isStopped;
        private Vector3 target;
        private bool hasTarget;

        public float remainingDistance
        {
            get
            {
                if (!hasTarget)
                {
                    return 0f;
                }
                Vector3 position = transform.position;
                float dx = target.x - position.x;
                float dz = target.z - position.z;
                return (float)Math.Sqrt(dx * dx + dz * dz);
            }
        }

        /// <summary>
        /// Always returns true here; Unity returns false when the destination request fails.
        /// </summary>
        public bool SetDestination(Vector3 target)
        {
            this.target = target;
            hasTarget = true;
            return true;
        }

        internal static void StepAll()
        {
            foreach (NavMeshAgent agent in Engine.LiveComponents<NavMeshAgent>())
            {
                if (agent && agent.enabled && agent.gameObject.activeInHierarchy)
                {
                    agent.Move(Time.deltaTime);
                }
            }
        }

        private void Move(float deltaTime)
        {
            if (!hasTarget || isStopped || !updatePosition)
            {
                return;
            }
            float distance = remainingDistance;
            if (distance == 0f || distance < stoppingDistance)
            {
                return;
            }
            // Moves at full speed at once and never turns, unlike Unity's agent, which accelerates
            // and by default faces its path.
            float step = Math.Min(speed * deltaTime, distance);
            Vector3 position = transform.position;
            float t = step / distance;
            position.x += (target.x - position.x) * t;
            position.z += (target.z - position.z) * t;
            transform.position = position;
        }
    }
}
