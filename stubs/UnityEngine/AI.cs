// Stand-in for the Unity engine: NavMeshAgent state (every point counts as on the navmesh; nothing moves by itself).
namespace UnityEngine.AI
{
    public partial class NavMeshAgent : Behaviour
    {
        /// <summary>True while the agent is enabled on an active object.</summary>
        public bool isOnNavMesh
        {
            get { return isActiveAndEnabled; }
        }

        public bool isStopped { get; set; }
        public Vector3 velocity { get; set; }

        // Nothing sets a destination, so the agent never has a path: it stands where it is.
        public bool hasPath => false;
        public Vector3 destination => transform.position;
        public float remainingDistance => 0f;

        /// <summary>Moves the agent straight to the position and drops its path.</summary>
        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ResetPath();
            return true;
        }

        public void ResetPath()
        {
            velocity = Vector3.zero;
        }
    }
}
