/*
 * Moves its object every frame by Movement in MoveSpace, per second when UseDeltaTime is on,
 * otherwise per frame.
 */
using UnityEngine;

namespace SELSAREL.Utilities
{
    [AddComponentMenu("JU TPS/Utilities/Auto Move")]
    public class JUAutoMove : MonoBehaviour
    {
        public bool UseDeltaTime = true;
        public Vector3 Movement;
        public Space MoveSpace;

        void Update()
        {
            transform.Translate(Movement * (UseDeltaTime ? Time.deltaTime : 1), MoveSpace);
        }
    }
}
