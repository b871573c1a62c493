using SELSAREL.CameraSystems;
using UnityEngine;

namespace SELSAREL.TitleMenu
{
    /// <summary>
    /// Where the player stands in the title/base scene. When the player comes back from a battle,
    /// the scene transition lets this point place the player; disable it to leave the placement to
    /// the transition's own spawn settings.
    /// </summary>
    [AddComponentMenu("JU TPS/Title Menu/JU Title Start Spawn Point")]
    public class JUTitleStartSpawnPoint : MonoBehaviour
    {
        /// <summary>
        /// Moves the player onto this point, snaps the cameras after it and returns true, or returns
        /// false (and moves nothing) when the player is missing or this point is disabled.
        /// </summary>
        public bool TryApplyBattleReturnPlacement(GameObject player)
        {
            if (player == null || !isActiveAndEnabled)
            {
                return false;
            }

            // As the scene transition's own placement: the controller is off around the teleport,
            // and the cameras on the player (or on nothing) jump along instead of lerping.
            CharacterController controller = player.GetComponent<CharacterController>();
            if (controller != null) controller.enabled = false;

            Rigidbody rb = player.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
                rb.position = transform.position;
                rb.rotation = transform.rotation;
            }

            player.transform.SetPositionAndRotation(transform.position, transform.rotation);
            Physics.SyncTransforms();
            if (controller != null) controller.enabled = true;

            foreach (JUCameraController cameraController in FindObjectsOfType<JUCameraController>(true))
            {
                if (cameraController.TargetToFollow == null || cameraController.TargetToFollow.root == player.transform.root)
                {
                    cameraController.SnapCameraToFollowTarget();
                }
            }

            return true;
        }
    }
}
