using SELSAREL.InteractionSystem.Interactables;
using SELSAREL.UI;
using UnityEngine;

namespace SELSAREL.InteractionSystem
{
    /// <summary>
    /// Sits on the player. On the interact input it starts the nearest interactable in reach that
    /// accepts this system; nothing starts while a blocking screen or dialog is open.
    /// </summary>
    [AddComponentMenu("JU TPS/Interaction System/JU Interaction System")]
    public class JUInteractionSystem : MonoBehaviour
    {
        [SerializeField, Min(0f)] private float interactionDistance = 2f;
        [SerializeField] private KeyCode interactKey = KeyCode.E;
        [SerializeField] private LayerMask interactableLayers = ~0;

        private void Update()
        {
            // A dialog or menu owns the input while it is open, so no second interaction starts
            // under it.
            if (JUBlockingUIState.IsAnyOpen)
            {
                return;
            }

            if (!Input.GetKeyDown(interactKey))
            {
                return;
            }

            JUInteractable interactable = FindNearestInteractable();
            if (interactable != null)
            {
                interactable.Interact();
            }
        }

        /// <summary>
        /// The nearest enabled interactable whose collider lies within reach and whose
        /// CanInteract accepts this system, or null.
        /// </summary>
        private JUInteractable FindNearestInteractable()
        {
            Vector3 origin = transform.position;
            Collider[] colliders = Physics.OverlapSphere(origin, interactionDistance, interactableLayers, QueryTriggerInteraction.Collide);

            JUInteractable nearest = null;
            float nearestDistance = float.MaxValue;
            for (int i = 0; i < colliders.Length; i++)
            {
                Collider col = colliders[i];
                if (col == null || col.transform.root == transform.root)
                {
                    continue;
                }

                JUInteractable interactable = col.GetComponentInParent<JUInteractable>();
                if (interactable == null || !interactable.isActiveAndEnabled || !interactable.CanInteract(this))
                {
                    continue;
                }

                float distance = (col.bounds.ClosestPoint(origin) - origin).sqrMagnitude;
                if (distance < nearestDistance)
                {
                    nearest = interactable;
                    nearestDistance = distance;
                }
            }

            return nearest;
        }
    }
}
