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
        /// Moves the player onto this point and returns true, or returns false (and moves nothing)
        /// when the player is missing or this point is disabled.
        /// </summary>
        public bool TryApplyBattleReturnPlacement(GameObject player)
        {
            if (player == null || !isActiveAndEnabled)
            {
                return false;
            }

            Rigidbody rb = player.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
                rb.position = transform.position;
                rb.rotation = transform.rotation;
            }

            player.transform.SetPositionAndRotation(transform.position, transform.rotation);
            return true;
        }
    }
}
