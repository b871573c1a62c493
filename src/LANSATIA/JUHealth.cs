/*
 * Keeps a health value between 0 and the maximum and turns requested hits into real loss. DoDamage
 * passes each hit through the before-damaged hooks in subscription order, then subtracts
 * protection unless the owner is dead or invincible, raises OnDamaged and, if health reached 0,
 * calls Die. Die sets IsDead and raises OnDeath once per life, and only ResetHealth clears it.
 * Update regenerates health once Delay seconds have passed since the last hit that took health.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace LANSATIA
{
    /// <summary>
    /// Health of a character or object: hits pass through the before-damaged hooks, then
    /// protection and invincibility; death happens once; health regenerates after a quiet period.
    /// </summary>
    [AddComponentMenu("JU TPS/Third Person System/JU Health")]
    [DisallowMultipleComponent]
    public class JUHealth : MonoBehaviour, IHealth
    {
        [System.Serializable]
        public struct HealthRegenerationSettings
        {
            /// <summary>
            /// Seconds after the last hit before regeneration starts.
            /// </summary>
            public float Delay;

            /// <summary>
            /// Health regained per second; 0 turns regeneration off.
            /// </summary>
            public float Speed;
        }

        [SerializeField] private float health = 100f;
        [SerializeField] private float maxHealth = 100f;
        [SerializeField] private float protection;
        [SerializeField] private bool isInvencible;

        public HealthRegenerationSettings HealthRegeneration = new HealthRegenerationSettings { Delay = 5f, Speed = 0f };

        private readonly List<IHealth.BeforeDamagedAction> beforeDamaged = new List<IHealth.BeforeDamagedAction>();
        private float lastDamageTime;

        /// <summary>
        /// Negative values become 0, so protection never adds to a hit.
        /// </summary>
        public float Protection { get => protection; set => protection = Mathf.Max(0f, value); }
        public float Health => health;
        public float MaxHealth => maxHealth;
        /// <summary>
        /// A maximum of 0 gives 0 instead of dividing by zero.
        /// </summary>
        public float NormalizedHealth => maxHealth > 0f ? health / maxHealth : 0f;
        public bool IsInvencible { get => isInvencible; set => isInvencible = value; }
        public bool IsDead { get; private set; }

        public event UnityAction<IHealth.DamageResultInfo> OnDamaged;
        public event UnityAction<IHealth.AddedHealthInfo> OnHealthAdded;
        public event UnityAction OnResetHealth;
        public event UnityAction OnDeath;

        private void Update()
        {
            if (IsDead || HealthRegeneration.Speed <= 0f || health >= maxHealth)
            {
                return;
            }

            // lastDamageTime starts at 0, so regeneration also waits until Delay seconds into
            // play.
            if (Time.time - lastDamageTime < HealthRegeneration.Delay)
            {
                return;
            }

            // Example: Speed 10 over a 0.02 s frame adds 0.2, capped at maxHealth.
            health = Mathf.Min(maxHealth, health + HealthRegeneration.Speed * Time.deltaTime);
        }

        public IHealth.DamageResultInfo DoDamage(float damage)
        {
            // The hit lands on this object's own position, with no direction and no owner.
            return DoDamage(new IHealth.DamageInfo
            {
                Damage = damage,
                HitPosition = transform.position,
                HitOriginPosition = transform.position
            });
        }

        public IHealth.DamageResultInfo DoDamage(IHealth.DamageInfo info)
        {
            // Taken before the hooks run, so SuggestiveDamage is what the caller asked for even
            // when a hook changes it.
            float suggestiveDamage = info.Damage;

            // A copy of the list, so a hook may unsubscribe itself while it runs.
            foreach (IHealth.BeforeDamagedAction hook in beforeDamaged.ToArray())
            {
                // Each hook receives the previous hook's result.
                info = hook(info);
            }

            // Example: 25 damage against protection 10 takes 15, while 5 damage takes nothing, and
            // a negative damage never heals.
            float realDamage = IsDead || isInvencible ? 0f : Mathf.Max(0f, info.Damage - protection);
            bool wasKilled = false;
            if (realDamage > 0f)
            {
                health = Mathf.Clamp(health - realDamage, 0f, maxHealth);
                // Only a hit that took health restarts the regeneration delay.
                lastDamageTime = Time.time;
                wasKilled = health <= 0f;
            }

            var result = new IHealth.DamageResultInfo
            {
                DamagedObject = this,
                DamageOwner = info.DamageOwner,
                HitPosition = info.HitPosition,
                HitDirection = info.HitDirection,
                HitOriginPosition = info.HitOriginPosition,
                RealDamage = realDamage,
                SuggestiveDamage = suggestiveDamage,
                WasKilled = wasKilled
            };

            // Raised for every hit, fully blocked ones included, and before Die, so listeners see
            // WasKilled ahead of OnDeath.
            OnDamaged?.Invoke(result);

            if (wasKilled)
            {
                Die();
            }

            return result;
        }

        public void AddHealth(IHealth.AddedHealthInfo info)
        {
            // A dead character is not healed; ResetHealth revives it.
            if (IsDead)
            {
                return;
            }

            // A negative amount counts as 0, though OnHealthAdded still reports the amount as
            // given.
            health = Mathf.Clamp(health + Mathf.Max(0f, info.HealthAdded), 0f, maxHealth);
            OnHealthAdded?.Invoke(info);
        }

        /// <summary>
        /// Setting 0 kills; a positive value does not revive a dead character.
        /// </summary>
        public void SetHealth(float value)
        {
            health = Mathf.Clamp(value, 0f, maxHealth);
            if (health <= 0f)
            {
                Die();
            }
        }

        public void SetMaxHealth(float value)
        {
            // Health is lowered to fit, but Die does not run even when both reach 0.
            maxHealth = Mathf.Max(0f, value);
            health = Mathf.Clamp(health, 0f, maxHealth);
        }

        public void ResetHealth()
        {
            health = maxHealth;
            // Clearing IsDead lets a later Die raise OnDeath again.
            IsDead = false;
            OnResetHealth?.Invoke();
        }

        public void Kill()
        {
            health = 0f;
            Die();
        }

        public void SubscribeOnBeforeDamaged(IHealth.BeforeDamagedAction callback)
        {
            if (callback != null)
            {
                // Duplicates are kept, so a hook added twice runs twice.
                beforeDamaged.Add(callback);
            }
        }

        public void UnsubscribeOnBeforeDamaged(IHealth.BeforeDamagedAction callback)
        {
            // List.Remove drops only the first matching entry.
            beforeDamaged.Remove(callback);
        }

        private void Die()
        {
            // Makes OnDeath fire once per life, whichever path ends in Die.
            if (IsDead)
            {
                return;
            }

            IsDead = true;
            OnDeath?.Invoke();
        }
    }
}
