/*
 * Reduces incoming damage by a set percentage while the character is rolling, through a
 * before-damage hook on the character's health. Awake finds the controller and a health reference.
 * OnEnable registers the hook, and OnDisable and OnDestroy remove it, with isSubscribed keeping
 * both steps idempotent. When no health can be found, a warning is logged and no reduction is
 * applied. The hook passes the damage info through unchanged unless the controller reports
 * rolling, and otherwise multiplies Damage by the fraction left after the reduction.
 */
using LANSATIA;
using UnityEngine;

namespace SELSAREL
{
    [AddComponentMenu("JU TPS/Third Person System/Character Abilities/JU Roll Damage Reduction")]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(JUCharacterController))]
    public sealed class JURollDamageReduction : MonoBehaviour
    {
        [Header("Roll Damage Reduction")]
        [SerializeField, Range(0f, 100f)]
        [Tooltip("Percentage of all incoming damage reduced while the character is rolling.")]
        private float damageReductionPercent = 50f;

        private JUCharacterController character;
        private IHealth characterHealth;
        /// <summary>
        /// True only after the hook was actually registered, so a failed Subscribe leaves nothing
        /// for Unsubscribe to remove.
        /// </summary>
        private bool isSubscribed;

        public float DamageReductionPercent
        {
            get => damageReductionPercent;
            // Values are clamped to 0..100 (150 is stored as 100), as OnValidate does for
            // inspector edits.
            set => damageReductionPercent = Mathf.Clamp(value, 0f, 100f);
        }

        private void Awake()
        {
            ResolveReferences();
        }

        private void OnEnable()
        {
            Subscribe();
        }

        private void OnDisable()
        {
            Unsubscribe();
        }

        private void OnDestroy()
        {
            Unsubscribe();
        }

        private void OnValidate()
        {
            damageReductionPercent = Mathf.Clamp(damageReductionPercent, 0f, 100f);
        }

        private void ResolveReferences()
        {
            if (character == null)
            {
                character = GetComponent<JUCharacterController>();
            }

            // Health is looked up only when it is missing or destroyed; the controller's
            // CharacterHealth is preferred, with any IHealth on this object as fallback.
            if (!HasValidHealth())
            {
                characterHealth = character != null
                    ? character.CharacterHealth
                    : GetComponent<IHealth>();
            }
        }

        private void Subscribe()
        {
            if (isSubscribed)
            {
                return;
            }

            // Resolving again lets a re-enable pick up a health that was missing or destroyed
            // since Awake.
            ResolveReferences();
            if (!HasValidHealth())
            {
                Debug.LogWarning(
                    $"JURollDamageReduction on {name} could not find an IHealth component. Roll damage reduction is disabled.",
                    this);
                return;
            }

            characterHealth.SubscribeOnBeforeDamaged(ReduceDamageWhileRolling);
            isSubscribed = true;
        }

        private void Unsubscribe()
        {
            if (!isSubscribed)
            {
                return;
            }

            // If the health object was destroyed, the removal call is skipped but the flag is
            // still cleared, so a later Subscribe registers afresh.
            if (HasValidHealth())
            {
                characterHealth.UnsubscribeOnBeforeDamaged(ReduceDamageWhileRolling);
            }

            isSubscribed = false;
        }

        private IHealth.DamageInfo ReduceDamageWhileRolling(IHealth.DamageInfo damageInfo)
        {
            if (character == null || !character.IsRolling)
            {
                return damageInfo;
            }

            // With 50, the remaining fraction is 0.5 and 40 damage becomes 20; with 100 it becomes
            // 0.
            float remainingDamage = 1f - (Mathf.Clamp01(damageReductionPercent / 100f));
            damageInfo.Damage *= remainingDamage;
            return damageInfo;
        }

        private bool HasValidHealth()
        {
            if (characterHealth == null)
            {
                return false;
            }

            // A destroyed Unity object still has a non-null C# reference but compares equal to
            // null through Unity's overloaded ==; non-Unity implementations only need a non-null
            // reference.
            return characterHealth is not UnityEngine.Object unityObject
                || unityObject != null;
        }
    }
}
