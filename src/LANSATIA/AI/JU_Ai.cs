using UnityEngine;

namespace LANSATIA.AI
{
    /// <summary>
    /// Navigation helpers shared by the AI characters.
    /// </summary>
    public static class JU_Ai
    {
        /// <summary>
        /// The closest walkable point. The world has no baked navmesh here: every point counts as
        /// walkable, so it is the position itself.
        /// </summary>
        public static bool ClosestToNavMesh(Vector3 position, out Vector3 closestPoint)
        {
            closestPoint = position;
            return true;
        }
    }
}
