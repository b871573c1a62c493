/*
 * Binds a UI toggle to the Animator on the same GameObject, so switching the toggle turns root
 * motion on or off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CombatGirlsCharacterPack
{
    public class AnimatorControl : MonoBehaviour
    {
        private Animator animator;

        public Toggle rootMotionToggle;

        void Start()
        {
            animator = GetComponent<Animator>();
            // rootMotionToggle must be assigned before Start runs.
            rootMotionToggle.onValueChanged.AddListener(ToggleRootMotion);
        }

        public void ToggleRootMotion(bool enableRootMotion)
        {
            animator.applyRootMotion = enableRootMotion;
        }
    }
}
