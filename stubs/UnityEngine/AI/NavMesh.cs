// Stand-in for UnityEngine.AI: no navmesh is baked. An agent walks its transform straight toward
// its destination at its speed each frame and stops within stoppingDistance; paths are never
// pending and the agent is always on the mesh. Obstacles are only switched on and off.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour, Engine.ITicked
    {
        private const float Arrived = 1e-4f;

        private Vector3 target;
        private bool moving;

        public float speed = 3.5f;
        public float stoppingDistance;
        public bool updatePosition = true;
        public bool updateRotation = true;

        public bool pathPending { get { return false; } }
        public bool isOnNavMesh { get { return true; } }

        public Vector3 destination
        {
            get { return target; }
            set { target = value; moving = true; }
        }

        /// <summary>Straight-line distance left (the whole path, as there is no navmesh to route on).</summary>
        public float remainingDistance { get { return moving ? Vector3.Distance(transform.position, target) : 0f; } }

        public Vector3 steeringTarget { get { return moving ? target : transform.position; } }

        public Vector3 desiredVelocity
        {
            get
            {
                if (!moving || speed <= 0f || remainingDistance <= stoppingDistance + Arrived) return Vector3.zero;
                return (target - transform.position).normalized * speed;
            }
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            moving = false;
            return true;
        }

        void Engine.ITicked.FixedTick() { }

        void Engine.ITicked.Tick()
        {
            Vector3 velocity = desiredVelocity;
            if (!moving) return;
            Vector3 toTarget = target - transform.position;
            float left = toTarget.magnitude - stoppingDistance;
            if (left <= Arrived)
            {
                moving = false;
                return;
            }
            if (velocity == Vector3.zero) return;
            if (updateRotation) transform.rotation = Quaternion.LookRotation(new Vector3(velocity.x, 0f, velocity.z));
            if (!updatePosition) return;
            if (speed * Time.deltaTime >= left)
            {
                transform.position = target - toTarget.normalized * stoppingDistance;
                moving = false;
            }
            else transform.position += velocity * Time.deltaTime;
        }
    }

    public class NavMeshObstacle : Behaviour
    {
    }
}
