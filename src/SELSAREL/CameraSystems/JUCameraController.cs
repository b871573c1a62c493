using UnityEngine;

namespace SELSAREL.CameraSystems
{
    /// <summary>
    /// Base camera controller: follows <see cref="TargetToFollow"/> at an offset and locks the
    /// mouse for play. The TPS and FPS controllers add nothing of their own.
    /// </summary>
    public class JUCameraController : MonoBehaviour
    {
        public Transform TargetToFollow;

        [SerializeField] protected Vector3 followOffset = new Vector3(0f, 2f, -4f);
        [SerializeField, Min(0f)] protected float followSpeed = 10f;
        [SerializeField] private bool lockMouseOnStart = true;

        /// <summary>Locks (or frees) the cursor and hides (or shows) it.</summary>
        public static void LockMouse(bool lockMouse, bool hideMouse)
        {
            Cursor.lockState = lockMouse ? CursorLockMode.Locked : CursorLockMode.None;
            Cursor.visible = !hideMouse;
        }

        protected virtual void Start()
        {
            if (lockMouseOnStart)
            {
                LockMouse(true, true);
            }

            SnapCameraToFollowTarget();
        }

        protected virtual void LateUpdate()
        {
            if (TargetToFollow == null)
            {
                return;
            }

            float t = followSpeed <= 0f ? 1f : Mathf.Clamp01(followSpeed * Time.deltaTime);
            transform.position += (GetFollowPosition() - transform.position) * t;
            transform.rotation = TargetToFollow.rotation;
        }

        /// <summary>
        /// Puts the camera on its follow position at once, with no smoothing. A camera that follows
        /// nothing takes the "Player"-tagged object first.
        /// </summary>
        public void SnapCameraToFollowTarget()
        {
            if (TargetToFollow == null)
            {
                GameObject player = GameObject.FindGameObjectWithTag("Player");
                if (player == null)
                {
                    return;
                }

                TargetToFollow = player.transform;
            }

            transform.SetPositionAndRotation(GetFollowPosition(), TargetToFollow.rotation);
        }

        private Vector3 GetFollowPosition()
        {
            return TargetToFollow.position + TargetToFollow.rotation * followOffset;
        }
    }
}
