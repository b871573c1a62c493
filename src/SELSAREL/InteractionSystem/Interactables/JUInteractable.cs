using UnityEngine;

namespace SELSAREL.InteractionSystem.Interactables
{
    /// <summary>
    /// Base of everything the player's <see cref="JUInteractionSystem"/> can start. The collider on
    /// this object is the volume the interaction system looks for.
    /// </summary>
    public class JUInteractable : MonoBehaviour
    {
        /// <summary>
        /// On by default, so an interactable added at run time (where the editor-only Reset never
        /// runs) is usable at once.
        /// </summary>
        public bool InteractionEnabled = true;

        protected virtual void Start()
        {
        }

        /// <summary>
        /// Whether the given interaction system may start this interactable now. Derived types add
        /// their own conditions on top of <see cref="InteractionEnabled"/>.
        /// </summary>
        public virtual bool CanInteract(JUInteractionSystem interactionSystem)
        {
            return InteractionEnabled;
        }

        public virtual void Interact()
        {
        }
    }
}
