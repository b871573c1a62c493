// Stand-in for the Unity engine: NavMeshAgent state (every point counts as on the navmesh; nothing moves by itself).
namespace UnityEngine.AI
{
    public partial class NavMeshAgent : Behaviour
    {
        private Vector3 destinationPoint;

        /// <summary>True while the agent is enabled on an active object.</summary>
        public bool isOnNavMesh
        {
            get { return isActiveAndEnabled; }
        }

        public bool isStopped { get; set; }
        public bool hasPath { get; private set; }
        public Vector3 velocity { get; set; }

        public Vector3 destination
        {
            get { return hasPath ? destinationPoint : transform.position; }
            set { SetDestination(value); }
        }

        /// <summary>Straight-line distance to the destination, or 0 without a path.</summary>
        public float remainingDistance
        {
            get { return hasPath ? Vector3.Distance(transform.position, destinationPoint) : 0f; }
        }

        public bool SetDestination(Vector3 target)
        {
            destinationPoint = target;
            hasPath = true;
            return true;
        }

        /// <summary>Moves the agent straight to the position and drops its path.</summary>
        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ResetPath();
            return true;
        }

        public void ResetPath()
        {
            hasPath = false;
            velocity = Vector3.zero;
        }
    }
}
