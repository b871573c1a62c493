using UnityEngine;
using UnityEngine.Events;

namespace LANSATIA
{
    /// <summary>
    /// Anything with health that can be damaged, healed and reset.
    /// </summary>
    public interface IHealth : IIsDead
    {
        /// <summary>
        /// A hit as it is asked for, before protection and the before-damaged hooks.
        /// </summary>
        public struct DamageInfo
        {
            public float Damage;
            public Vector3 HitPosition;
            public Vector3 HitDirection;
            public Vector3 HitOriginPosition;
            public GameObject DamageOwner;
        }

        /// <summary>
        /// What a hit did: RealDamage is the health actually taken, SuggestiveDamage what was
        /// asked for.
        /// </summary>
        public struct DamageResultInfo
        {
            public IHealth DamagedObject;
            public GameObject DamageOwner;
            public Vector3 HitPosition;
            public Vector3 HitDirection;
            public Vector3 HitOriginPosition;
            public float RealDamage;
            public float SuggestiveDamage;
            public bool WasKilled;
        }

        public struct AddedHealthInfo
        {
            public float HealthAdded;
            public Object Source;
        }

        /// <summary>
        /// Runs before a hit is applied and returns the hit to apply, so it may change the damage.
        /// </summary>
        public delegate DamageInfo BeforeDamagedAction(DamageInfo damageInfo);

        float Protection { get; set; }
        float Health { get; }
        float MaxHealth { get; }
        float NormalizedHealth { get; }
        bool IsInvencible { get; set; }

        event UnityAction<DamageResultInfo> OnDamaged;
        event UnityAction<AddedHealthInfo> OnHealthAdded;
        event UnityAction OnResetHealth;

        DamageResultInfo DoDamage(float damage);
        DamageResultInfo DoDamage(DamageInfo info);
        void AddHealth(AddedHealthInfo info);
        void SetHealth(float health);
        void SetMaxHealth(float maxHealth);
        void ResetHealth();
        void SubscribeOnBeforeDamaged(BeforeDamagedAction callback);
        void UnsubscribeOnBeforeDamaged(BeforeDamagedAction callback);
    }
}
