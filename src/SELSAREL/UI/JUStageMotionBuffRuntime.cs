/*
 * Applies at most one reward buff per component to a player character. Auto-recovery heals in
 * ticks from Update. Damage reduction hooks the health component's before-damage callback. Gun
 * damage up is read by other code through the static GetGunDamageMultiplier. ApplyBuff first
 * clears any previous buff, resolves the health component and stores the values. ClearActiveBuff
 * removes the damage hook and resets state, and it also runs on disable and destroy.
 */
using System;
using LANSATIA;
using UnityEngine;

namespace SELSAREL.UI
{
    [DisallowMultipleComponent]
    public sealed class JUStageMotionBuffRuntime : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the last instance to awake is the one the static query uses; it is
        /// cleared on destroy only if it still points at this instance.
        /// </summary>
        private static JUStageMotionBuffRuntime activeInstance;
        private JUCharacterController player;
        private IHealth activeHealth;
        private JUStageMotionCountdownSettings.RewardBuffType activeType;
        private float activeEffectValue;
        private float autoRecoveryElapsed;
        private float autoRecoveryTickInterval = 0.5f;
        public bool HasActiveBuff { get; private set; }

        private void Awake()
        {
            activeInstance = this;
        }

        private void Update()
        {
            if (!HasActiveBuff || activeType != JUStageMotionCountdownSettings.RewardBuffType.AutoRecovery || !HasValidHealth())
            {
                return;
            }

            // Elapsed time is reset while dead or at full health, so healing cannot bank time and
            // arrive in a burst later.
            if (activeHealth.IsDead || activeHealth.Health <= 0f || activeHealth.Health >= activeHealth.MaxHealth)
            {
                autoRecoveryElapsed = 0f;
                return;
            }

            float tickInterval = Mathf.Max(0.1f, autoRecoveryTickInterval);
            autoRecoveryElapsed += Time.deltaTime;
            if (autoRecoveryElapsed < tickInterval)
            {
                return;
            }

            // Example: with a 0.5 interval and 1.3 seconds elapsed, 2 ticks complete and 0.3
            // carries over. The heal is value × interval × ticks, so the effect value is healing
            // per second: a value of 4 heals 4 here.
            int completedTicks = Mathf.Max(1, Mathf.FloorToInt(autoRecoveryElapsed / tickInterval));
            autoRecoveryElapsed -= completedTicks * tickInterval;
            activeHealth.AddHealth(new IHealth.AddedHealthInfo
            {
                HealthAdded = Mathf.Max(0f, activeEffectValue) * tickInterval * completedTicks,
                Source = this
            });
        }

        private void OnDisable()
        {
            ClearActiveBuff();
        }

        private void OnDestroy()
        {
            ClearActiveBuff();
            if (activeInstance == this)
            {
                activeInstance = null;
            }
        }

        public bool ApplyBuff(JUCharacterController targetPlayer, JUStageMotionCountdownSettings.RewardBuffType type, float effectValue, float recoveryTickInterval)
        {
            // Clearing first removes any earlier damage-reduction hook, so subscriptions never
            // stack across repeated calls.
            ClearActiveBuff();
            if (targetPlayer == null)
            {
                return false;
            }

            player = targetPlayer;
            activeHealth = player.CharacterHealth;
            if (activeHealth == null)
            {
                activeHealth = player.GetComponentInChildren<JUHealth>(true);
            }

            activeType = type;
            // Gun damage up only needs the player reference, so it is the one type accepted
            // without a usable health component.
            if (activeType != JUStageMotionCountdownSettings.RewardBuffType.GunDamageUp && !HasValidHealth())
            {
                player = null;
                activeHealth = null;
                return false;
            }

            activeEffectValue = Mathf.Max(0f, effectValue);
            autoRecoveryTickInterval = Mathf.Max(0.1f, recoveryTickInterval);
            autoRecoveryElapsed = 0f;
            HasActiveBuff = true;

            if (activeType == JUStageMotionCountdownSettings.RewardBuffType.DamageReduction && HasValidHealth())
            {
                activeHealth.SubscribeOnBeforeDamaged(ReduceIncomingDamage);
            }

            return true;
        }

        public void ClearActiveBuff()
        {
            // Unsubscribes under the same condition ApplyBuff used to subscribe.
            if (HasActiveBuff && activeType == JUStageMotionCountdownSettings.RewardBuffType.DamageReduction && HasValidHealth())
            {
                activeHealth.UnsubscribeOnBeforeDamaged(ReduceIncomingDamage);
            }

            HasActiveBuff = false;
            player = null;
            activeHealth = null;
            activeEffectValue = 0f;
            autoRecoveryElapsed = 0f;
        }

        public static float GetGunDamageMultiplier(GameObject damageOwner)
        {
            if (activeInstance == null ||
                !activeInstance.HasActiveBuff ||
                activeInstance.activeType != JUStageMotionCountdownSettings.RewardBuffType.GunDamageUp ||
                !activeInstance.IsPlayerOwner(damageOwner))
            {
                return 1f;
            }

            // The effect value is a percentage: 25 gives a multiplier of 1.25, and negative values
            // are treated as 0.
            return 1f + Mathf.Max(0f, activeInstance.activeEffectValue) / 100f;
        }

        private IHealth.DamageInfo ReduceIncomingDamage(IHealth.DamageInfo damageInfo)
        {
            if (!HasActiveBuff || activeType != JUStageMotionCountdownSettings.RewardBuffType.DamageReduction)
            {
                return damageInfo;
            }

            // Example: 30 scales damage by 0.7, and values of 100 or more remove the damage
            // entirely.
            float reductionRate = Mathf.Clamp01(activeEffectValue / 100f);
            damageInfo.Damage *= 1f - reductionRate;
            return damageInfo;
        }

        private bool IsPlayerOwner(GameObject damageOwner)
        {
            if (damageOwner == null || player == null)
            {
                return false;
            }

            Transform ownerTransform = damageOwner.transform;
            Transform playerTransform = player.transform;
            // A match in either direction of the hierarchy counts, so both a child object of the
            // player and an ancestor of the player qualify.
            return ownerTransform == playerTransform || ownerTransform.IsChildOf(playerTransform) || playerTransform.IsChildOf(ownerTransform);
        }

        private bool HasValidHealth()
        {
            if (activeHealth == null)
            {
                return false;
            }

            UnityEngine.Object unityObject = activeHealth as UnityEngine.Object;
            // A health object that is not a Unity object casts to null and is accepted. A
            // destroyed Unity object compares equal to null and is rejected.
            return ReferenceEquals(unityObject, null) || unityObject != null;
        }
    }
}
