/*
 * Acts as a damageable health component that explodes when its health reaches zero. DoDamage
 * lowers health by the damage less Protection. The hit that takes health to zero raises OnDamaged,
 * then OnDeath, then Explode. Explode spawns the override prefab or the grenade's explosion prefab
 * at ExplosionPoint and can destroy this object. Kill takes the same death path directly, while
 * SetHealth only changes the values.
 */
using UnityEngine;
using UnityEngine.Events;
using LANSATIA;

namespace SELSAREL.Utilities
{
    /// <summary>
    /// Lets a normal damageable object explode when its health runs out.
    /// </summary>
    [AddComponentMenu("JU TPS/Utilities/Shoot Explosive Object")]
    public class JUShootExplosiveObject : MonoBehaviour, IHealth, IIsDead
    {
        /// <summary>
        /// A flat amount subtracted from each hit's damage; the setter keeps it at zero or above.
        /// </summary>
        [SerializeField]
        private float _protection;

        [Header("Health")]
        [SerializeField]
        private float _health = 1f;

        [SerializeField]
        private float _maxHealth = 1f;

        [SerializeField]
        private bool _isInvencible;

        [Header("Explosion")]
        public SELSAREL.WeaponSystem.Granade GranadeSource;
        public GameObject ExplosionPrefabOverride;
        public Transform ExplosionPoint;
        public float DestroyExplosionPrefabAfter = 5f;
        public bool DestroyThisObject = true;

        [Header("Events")]
        public UnityEvent OnExplode;

        public float Protection
        {
            get => _protection;
            set => _protection = Mathf.Max(0f, value);
        }

        public float Health => _health;
        public float MaxHealth => _maxHealth;
        /// <summary>
        /// MaxHealth is at least 1 after Awake, so the zero guard only matters for the serialized
        /// value before then.
        /// </summary>
        public float NormalizedHealth => MaxHealth > 0f ? Health / MaxHealth : 0f;

        public bool IsInvencible
        {
            get => _isInvencible;
            set => _isInvencible = value;
        }

        public bool IsDead { get; private set; }

        public event UnityAction<IHealth.DamageResultInfo> OnDamaged;
        public event UnityAction<IHealth.AddedHealthInfo> OnHealthAdded;
        public event UnityAction OnResetHealth;
        public event UnityAction OnDeath;

        private void Reset()
        {
            // Editor reset hook: picks up a grenade on this object or its children, including
            // inactive ones, as the explosion source.
            GranadeSource = GetComponentInChildren<SELSAREL.WeaponSystem.Granade>(true);
            ExplosionPoint = transform;
        }

        private void Awake()
        {
            if (!GranadeSource)
                GranadeSource = GetComponentInChildren<SELSAREL.WeaponSystem.Granade>(true);

            if (!ExplosionPoint)
                ExplosionPoint = transform;

            // Max health is kept at 1 or more, and a stored health of zero or less counts as full,
            // so the object never starts dead; for example, health 0 with max 5 starts at 5.
            _maxHealth = Mathf.Max(1f, _maxHealth);
            _health = Mathf.Clamp(_health <= 0f ? _maxHealth : _health, 0f, _maxHealth);
            IsDead = _health <= 0f;
        }

        public IHealth.DamageResultInfo DoDamage(float damage)
        {
            return DoDamage(new IHealth.DamageInfo{ Damage = damage });
        }

        public IHealth.DamageResultInfo DoDamage(IHealth.DamageInfo info)
        {
            float suggestiveDamage = info.Damage;
            // Dead or invincible objects take 0 damage. Example: health 1, Protection 0.5 and
            // damage 2 give a real damage of 1.5, so health clamps to 0 and the object dies.
            // Protection 3 with damage 2 gives 0 damage and no change.
            float realDamage = IsDead || IsInvencible ? 0f : Mathf.Max(0f, info.Damage - Protection);

            if (!IsDead)
            {
                _health = Mathf.Clamp(_health - realDamage, 0f, _maxHealth);
                IsDead = _health <= 0f;
            }

            // WasKilled is true only on the killing hit, since later hits deal 0 damage; an
            // already dead object still raises OnDamaged but never explodes again.
            IHealth.DamageResultInfo result = new IHealth.DamageResultInfo
            {
                SuggestiveDamage = suggestiveDamage,
                RealDamage = realDamage,
                WasKilled = IsDead && realDamage > 0f,
                HitPosition = info.HitPosition,
                HitDirection = info.HitDirection,
                HitOriginPosition = info.HitOriginPosition,
                DamageOwner = info.DamageOwner,
                DamagedObject = this
            };

            OnDamaged?.Invoke(result);

            if (result.WasKilled)
            {
                OnDeath?.Invoke();
                Explode();
            }

            return result;
        }

        /// <summary>
        /// Prefers ExplosionPrefabOverride, then the grenade's explosion prefab; with neither,
        /// nothing is spawned, but OnExplode and the destroy step still run.
        /// </summary>
        public void Explode()
        {
            GameObject prefab = ExplosionPrefabOverride;

            if (!prefab && GranadeSource)
                prefab = GranadeSource.ExplosionPrefab;

            if (prefab)
            {
                Transform point = ExplosionPoint ? ExplosionPoint : transform;
                GameObject explosion = Instantiate(prefab, point.position, point.rotation);

                // A value of 0 or less leaves the spawned explosion in the scene.
                if (DestroyExplosionPrefabAfter > 0f)
                    Destroy(explosion, DestroyExplosionPrefabAfter);
            }

            OnExplode?.Invoke();

            if (DestroyThisObject)
                Destroy(gameObject);
        }

        public void AddHealth(IHealth.AddedHealthInfo info)
        {
            if (IsDead)
                return;

            // Negative amounts count as 0 and the result is capped at max health; a dead object
            // ignores healing, so ResetHealth is needed to revive it.
            _health = Mathf.Clamp(_health + Mathf.Max(0f, info.HealthAdded), 0f, _maxHealth);
            OnHealthAdded?.Invoke(info);
        }

        /// <summary>
        /// Setting 0 marks the object dead without raising OnDeath or exploding, and a positive
        /// value revives it without raising OnResetHealth.
        /// </summary>
        public void SetHealth(float health)
        {
            _health = Mathf.Clamp(health, 0f, _maxHealth);
            IsDead = _health <= 0f;
        }

        /// <summary>
        /// Lowering the max also trims current health; for example, health 8 with a new max of 5
        /// leaves 5.
        /// </summary>
        public void SetMaxHealth(float maxHealth)
        {
            _maxHealth = Mathf.Max(1f, maxHealth);
            _health = Mathf.Clamp(_health, 0f, _maxHealth);
        }

        public void ResetHealth()
        {
            _health = _maxHealth;
            IsDead = false;
            OnResetHealth?.Invoke();
        }

        /// <summary>
        /// Bypasses Protection and invincibility and goes straight to OnDeath and Explode; it does
        /// nothing once the object is dead.
        /// </summary>
        public void Kill()
        {
            if (IsDead)
                return;

            _health = 0f;
            IsDead = true;
            OnDeath?.Invoke();
            Explode();
        }

        public void SubscribeOnBeforeDamaged(IHealth.BeforeDamagedAction callback)
        {
        }

        public void UnsubscribeOnBeforeDamaged(IHealth.BeforeDamagedAction callback)
        {
        }
    }
}
