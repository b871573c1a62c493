/*
 * Scenery object that takes damage through IHealth and explodes once when its health reaches zero.
 * On exploding it spawns an effect and sound, damages other IHealth components inside a sphere,
 * spawns a replacement object, runs drop tables, raises OnExploded and can destroy itself. Bullet
 * collisions and triggers feed DoDamage with a hit worth maxHealth. Filters can limit valid damage
 * to bullets, and further to bullets whose owner is under a Player-tagged transform. The
 * hasExploded flag stops every later explosion, and CheckDeathState keeps IsDead matched to
 * health, raising death events only on the change to dead.
 */
using LANSATIA;
using SELSAREL.InventorySystem;
using SELSAREL.WeaponSystem;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace SELSAREL.Gameplay.Scenary
{
    [AddComponentMenu("JU TPS/Gameplay/Scenary/Simple Explosive Target")]
    public class JUSimpleExplosiveTarget : MonoBehaviour, IHealth, IIsDead
    {
        [Header("Health")]
        [SerializeField][Min(1)] private float maxHealth = 50f;
        /// <summary>
        /// Clamped into 0..maxHealth in Awake and OnValidate, so a larger inspector value never
        /// survives play start.
        /// </summary>
        [SerializeField] private float health = 50f;
        /// <summary>
        /// Flat amount taken off each incoming hit in DoDamage, never below zero real damage.
        /// </summary>
        [SerializeField] private float protection;
        [SerializeField] private bool isInvincible;
        /// <summary>
        /// DoDamage checks both filters against DamageOwner, so any caller that leaves the owner
        /// unset is refused while either filter is on.
        /// </summary>
        [SerializeField] private bool explodeOnlyByBullet = true;
        [SerializeField] private bool explodeOnlyByPlayerBullet = true;
        [SerializeField] private string bulletTag = "Bullet";
        /// <summary>
        /// Read only by DamageTargets, where it makes each target pass a raycast test before it
        /// takes explosion damage.
        /// </summary>
        [SerializeField] private bool requireLineOfSight;

        [Header("Explosion")]
        [SerializeField][Min(0f)] private float explosionRadius = 5f;
        [SerializeField][Min(0f)] private float explosionDamage = 100f;
        /// <summary>
        /// Defaults to every layer, so the overlap sphere considers all colliders until this is
        /// narrowed.
        /// </summary>
        [SerializeField] private LayerMask damageLayers = ~0;
        /// <summary>
        /// An empty or null array lets every IHealth in range be damaged; see HasAllowedTargetTag.
        /// </summary>
        [SerializeField] private string[] damageTargetTags = { "Enemy" };
        [SerializeField] private LayerMask lineOfSightBlockingLayers = ~0;
        /// <summary>
        /// When true, an IHealth with several colliders in the sphere is hit once rather than once
        /// per collider.
        /// </summary>
        [SerializeField] private bool damageEachHealthOnlyOnce = true;

        [Header("Effects")]
        [SerializeField] private GameObject explosionEffectPrefab;
        [SerializeField][Min(0f)] private float destroyExplosionEffectAfter = 5f;
        [SerializeField] private AudioClip explosionSound;
        [SerializeField][Min(0f)] private float explosionSoundVolume = 1f;

        [SerializeField] private GameObject destroyedObjectPrefab;
        [Header("After Explosion")]
        [SerializeField] private bool destroyOriginalObject = true;
        /// <summary>
        /// When true the position offset is added in world axes; when false it is a local point, so
        /// the object's rotation and scale apply to it.
        /// </summary>
        [SerializeField] private bool alignDestroyedObjectToOriginalPosition = true;
        [SerializeField] private Vector3 destroyedObjectPositionOffset;
        [SerializeField] private Vector3 destroyedObjectEulerOffset;
        /// <summary>
        /// Zero keeps the spawned replacement for good; any positive value schedules its
        /// destruction after that many seconds.
        /// </summary>
        [SerializeField][Min(0f)] private float destroyDestroyedObjectAfter;
        [SerializeField] private bool callDropTables = true;

        [Header("Events")]
        public UnityEvent OnExploded;
        public event UnityAction<IHealth.DamageResultInfo> OnDamaged;
        public UnityEvent<IHealth.DamageResultInfo> OnDamagedEvent;
        public event UnityAction OnDeath;
        public event UnityAction<IHealth.AddedHealthInfo> OnHealthAdded;
        public UnityEvent<IHealth.AddedHealthInfo> OnHealthAddedEvent;
        public event UnityAction OnResetHealth;
        public UnityEvent OnResetHealthEvent;
        public UnityEvent OnDeathEvent;

        public bool IsDead { get; private set; }
        public float Protection { get => protection; set => protection = value; }
        public float Health => health;
        public float MaxHealth => maxHealth;
        /// <summary>
        /// Example: health 25 and maxHealth 50 give 0.5; the guard returns 0 instead of dividing by
        /// a non-positive max.
        /// </summary>
        public float NormalizedHealth => maxHealth > 0f ? health / maxHealth : 0f;
        public bool IsInvencible { get => isInvincible; set => isInvincible = value; }

        /// <summary>
        /// Set before any explosion work runs and cleared only by ResetHealth, so Explode
        /// re-entered during its own damage pass returns at once.
        /// </summary>
        private bool hasExploded;

        /// <summary>
        /// Unity calls this when the component is added or reset in the editor, restoring the
        /// default tuning.
        /// </summary>
        private void Reset()
        {
            maxHealth = 50f;
            health = maxHealth;
            explosionRadius = 5f;
            explosionDamage = 100f;
            damageTargetTags = new string[] { "Enemy" };
        }

        private void OnValidate()
        {
            // The floor of 1 matches the Min attribute and keeps NormalizedHealth away from
            // division by zero.
            maxHealth = Mathf.Max(1f, maxHealth);
            health = Mathf.Clamp(health, 0f, maxHealth);
            // notify is false so editing values in the inspector never raises death events.
            CheckDeathState(false);
        }

        private void Awake()
        {
            health = Mathf.Clamp(health, 0f, maxHealth);
            CheckDeathState(false);
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (collision == null || hasExploded)
                return;

            if (!IsBullet(collision.gameObject))
                return;

            // The hit is worth maxHealth, so it kills from full health only when protection is
            // zero; with maxHealth 50 and protection 10 one hit leaves health at 10.
            DoDamage(new IHealth.DamageInfo
            {
                Damage = maxHealth,
                HitPosition = collision.contactCount > 0 ? collision.GetContact(0).point : transform.position,
                HitDirection = collision.relativeVelocity.sqrMagnitude > 0f ? -collision.relativeVelocity.normalized : -transform.forward,
                HitOriginPosition = collision.transform.position,
                DamageOwner = collision.gameObject
            });
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other == null || hasExploded)
                return;

            if (!IsBullet(other.gameObject))
                return;

            // Triggers report no contact point or velocity, so the point is the bullet collider's
            // nearest point and the direction runs from the bullet toward this object.
            DoDamage(new IHealth.DamageInfo
            {
                Damage = maxHealth,
                HitPosition = other.ClosestPoint(transform.position),
                HitDirection = (transform.position - other.transform.position).normalized,
                HitOriginPosition = other.transform.position,
                DamageOwner = other.gameObject
            });
        }

        public IHealth.DamageResultInfo DoDamage(float damage)
        {
            // No DamageOwner is set, so with explodeOnlyByBullet or explodeOnlyByPlayerBullet on,
            // the filters in the full overload turn this call into zero damage.
            return DoDamage(new IHealth.DamageInfo
            {
                Damage = damage,
                HitPosition = transform.position,
                HitDirection = Vector3.zero,
                HitOriginPosition = transform.position
            });
        }

        public IHealth.DamageResultInfo DoDamage(IHealth.DamageInfo info)
        {
            // Refused hits still return a result, with zero real damage and WasKilled false, so
            // callers always get a value.
            if (hasExploded || IsDead || isInvincible)
                return BuildDamageResult(info, 0f, false);

            // Each filter works on its own: with only the player filter on, a non-bullet owner
            // whose own hierarchy is Player-tagged still gets through.
            if ((explodeOnlyByBullet && !IsBullet(info.DamageOwner)) ||
                (explodeOnlyByPlayerBullet && !IsPlayerDamageOwner(info.DamageOwner)))
            {
                return BuildDamageResult(info, 0f, false);
            }

            float realDamage = Mathf.Max(0f, info.Damage - protection);
            // Health only falls here because realDamage is never negative; the clamp keeps it at
            // zero or above.
            health = Mathf.Clamp(health - realDamage, 0f, maxHealth);

            bool wasKilled = health <= 0f;
            var resultInfo = BuildDamageResult(info, realDamage, wasKilled);

            // Damage events fire before death and explosion, so listeners see the hit while the
            // object still exists.
            OnDamaged?.Invoke(resultInfo);
            OnDamagedEvent?.Invoke(resultInfo);

            if (wasKilled)
            {
                // Death events run before Explode, so OnDeath listeners run before the blast
                // damages neighbours.
                CheckDeathState(true);
                Explode(info);
            }

            return resultInfo;
        }

        /// <summary>
        /// Works on a dead target that has not exploded, for example after SetHealth(0), and
        /// revives it without any event apart from the health-added pair.
        /// </summary>
        public void AddHealth(IHealth.AddedHealthInfo info)
        {
            if (hasExploded)
                return;

            // Negative amounts count as zero, so this method can never lower health.
            health = Mathf.Clamp(health + Mathf.Max(0f, info.HealthAdded), 0f, maxHealth);

            if (health > 0f)
                IsDead = false;

            OnHealthAdded?.Invoke(info);
            OnHealthAddedEvent?.Invoke(info);
        }

        public void SetHealth(float value)
        {
            // Setting zero raises death events but does not explode; later DoDamage calls are then
            // refused because IsDead is true.
            health = Mathf.Clamp(value, 0f, maxHealth);
            CheckDeathState(true);
        }

        public void SetMaxHealth(float value)
        {
            maxHealth = Mathf.Max(1f, value);
            health = Mathf.Clamp(health, 0f, maxHealth);
            // Shrinking the maximum can clamp health down, but a value of at least 1 keeps health
            // above zero, so this cannot trigger death.
            CheckDeathState(true);
        }

        /// <summary>
        /// Clears hasExploded so the object can blow up again, but does nothing useful once
        /// destroyOriginalObject has removed it.
        /// </summary>
        public void ResetHealth()
        {
            hasExploded = false;
            IsDead = false;
            health = maxHealth;

            OnResetHealth?.Invoke();
            OnResetHealthEvent?.Invoke();
        }

        /// <summary>
        /// Skips invincibility and the bullet filters, and reports this object as the damage owner
        /// of the blast.
        /// </summary>
        public void Kill()
        {
            if (hasExploded)
                return;

            health = 0f;
            CheckDeathState(true);

            Explode(new IHealth.DamageInfo
            {
                Damage = maxHealth,
                HitPosition = transform.position,
                HitDirection = Vector3.zero,
                HitOriginPosition = transform.position,
                DamageOwner = gameObject
            });
        }

        public void SubscribeOnBeforeDamaged(IHealth.BeforeDamagedAction callback) { }
        public void UnsubscribeOnBeforeDamaged(IHealth.BeforeDamagedAction callback) { }

        /// <summary>
        /// Unlike Kill it leaves health and IsDead unchanged, so no death events fire and IsDead
        /// can still read false after the blast.
        /// </summary>
        [ContextMenu("Explode Now")]
        public void ExplodeNow()
        {
            Explode(new IHealth.DamageInfo
            {
                Damage = maxHealth,
                HitPosition = transform.position,
                HitDirection = Vector3.zero,
                HitOriginPosition = transform.position,
                DamageOwner = gameObject
            });
        }

        private void Explode(IHealth.DamageInfo cause)
        {
            if (hasExploded)
                return;

            hasExploded = true;

            // Order matters: effects appear first, neighbours are damaged while this object still
            // exists, then replacement and drops follow.
            SpawnExplosionEffect();
            DamageTargets(cause);
            SpawnDestroyedObject();
            DropItems();

            OnExploded?.Invoke();

            if (destroyOriginalObject)
                Destroy(gameObject);
        }

        private void DamageTargets(IHealth.DamageInfo cause)
        {
            // Trigger colliders are included, so trigger volumes on targets in range are found
            // too.
            Collider[] colliders = Physics.OverlapSphere(
                transform.position,
                explosionRadius,
                damageLayers,
                QueryTriggerInteraction.Collide);

            HashSet<IHealth> alreadyDamaged = damageEachHealthOnlyOnce ?
                new HashSet<IHealth>() :
                null;

            for (int i = 0; i < colliders.Length; i++)
            {
                Collider targetCollider = colliders[i];

                if (targetCollider == null)
                    continue;

                // The IHealth is looked up from the collider upward, so a collider on a child bone
                // still reaches the health on its parent.
                IHealth targetHealth = targetCollider.GetComponentInParent<IHealth>();

                if (targetHealth == null)
                    continue;

                // Skips this object's own colliders so the blast does not damage itself.
                if ((ReferenceEquals(targetHealth, this)))
                    continue;

                if (targetHealth.IsDead)
                    continue;

                // The set is filled before the tag and line-of-sight checks, so a health whose
                // first found collider fails them is skipped for its other colliders as well.
                if (alreadyDamaged != null && !alreadyDamaged.Add(targetHealth))
                    continue;

                Component targetComponent = targetHealth as Component;
                GameObject targetObject = targetComponent ? targetComponent.gameObject : targetCollider.gameObject;

                if (!HasAllowedTargetTag(targetCollider.transform, targetObject))
                    continue;

                if (requireLineOfSight && IsBlocked(targetCollider))
                    continue;

                Vector3 hitPosition = targetCollider.ClosestPoint(transform.position);
                Vector3 hitDirection = (hitPosition - transform.position).normalized;

                // Zero happens when the blast centre lies inside the target collider, where its
                // nearest point is the centre itself; the object's forward is used then.
                if (hitDirection == Vector3.zero)
                    hitDirection = transform.forward;

                targetHealth.DoDamage(new IHealth.DamageInfo
                {
                    Damage = explosionDamage,
                    HitPosition = hitPosition,
                    HitDirection = hitDirection,
                    HitOriginPosition = transform.position,
                    DamageOwner = cause.DamageOwner ? cause.DamageOwner : gameObject
                });
            }
        }

        /// <summary>
        /// Passes when any non-empty tag matches the health object, the hit collider, its root, or
        /// any ancestor of the hit collider.
        /// </summary>
        private bool HasAllowedTargetTag(Transform hitTransform, GameObject healthObject)
        {
            if (damageTargetTags == null || damageTargetTags.Length == 0)
                return true;

            for (int i = 0; i < damageTargetTags.Length; i++)
            {
                string tag = damageTargetTags[i];

                if (string.IsNullOrEmpty(tag))
                    continue;

                if (healthObject && healthObject.tag == tag)
                    return true;

                if (hitTransform && hitTransform.tag == tag)
                    return true;

                if (hitTransform && hitTransform.root && hitTransform.root.tag == tag)
                    return true;

                Transform current = hitTransform ? hitTransform.parent : null;
                while (current != null)
                {
                    if (current.tag == tag)
                        return true;

                    current = current.parent;
                }
            }

            return false;
        }

        private bool IsBlocked(Collider targetCollider)
        {
            Vector3 origin = transform.position;
            // Aims at the centre of the collider's bounds, not at the nearest point used for the
            // damage hit position.
            Vector3 targetPosition = targetCollider.bounds.center;

            Vector3 direction = targetPosition - origin;
            float distance = direction.magnitude;

            // A target at the blast centre is never treated as blocked.
            if (distance <= 0.01f)
                return false;

            // Triggers are ignored, so only solid colliders on the blocking layers can cut line of
            // sight.
            if (!Physics.Raycast(
                origin,
                direction.normalized,
                out RaycastHit hit,
                distance,
                lineOfSightBlockingLayers,
                QueryTriggerInteraction.Ignore))
            {
                return false;
            }

            if (hit.collider == targetCollider)
                return false;

            IHealth hitHealth = hit.collider.GetComponentInParent<IHealth>();
            IHealth targetHealth = targetCollider.GetComponentInParent<IHealth>();

            // The first hit may be another collider of the same target, such as a second limb,
            // which still counts as visible.
            if (hitHealth != null && targetHealth != null && ReferenceEquals(hitHealth, targetHealth))
                return false;

            return true;
        }

        private void SpawnExplosionEffect()
        {
            if (explosionEffectPrefab != null)
            {
                GameObject effect = Instantiate(
                    explosionEffectPrefab,
                    transform.position,
                    transform.rotation);

                // Activated in case the prefab asset is saved inactive.
                effect.SetActive(true);

                if (destroyExplosionEffectAfter > 0f)
                    Destroy(effect, destroyExplosionEffectAfter);
            }

            if (explosionSound != null)
            {
                // PlayClipAtPoint plays from its own temporary source, so the sound outlives this
                // object's destruction.
                AudioSource.PlayClipAtPoint(
                    explosionSound,
                    transform.position,
                    explosionSoundVolume);
            }
        }

        private void SpawnDestroyedObject()
        {
            if (destroyedObjectPrefab == null)
                return;

            Vector3 position = alignDestroyedObjectToOriginalPosition ?
                transform.position + destroyedObjectPositionOffset :
                transform.TransformPoint(destroyedObjectPositionOffset);

            // The euler offset is applied after this object's rotation, so it is relative to the
            // object's own axes.
            Quaternion rotation = transform.rotation * Quaternion.Euler(destroyedObjectEulerOffset);

            GameObject spawned = Instantiate(
                destroyedObjectPrefab,
                position,
                rotation);

            spawned.SetActive(true);

            if (destroyDestroyedObjectAfter > 0f)
                Destroy(spawned, destroyDestroyedObjectAfter);
        }

        private void DropItems()
        {
            if (!callDropTables)
                return;

            // Only drop tables on this same GameObject are run, not those on children.
            JUDestructibleDropTable[] dropTables = GetComponents<JUDestructibleDropTable>();

            for (int i = 0; i < dropTables.Length; i++)
            {
                if (dropTables[i] != null)
                    dropTables[i].Drop();
            }
        }

        private bool IsBullet(GameObject obj)
        {
            if (obj == null)
                return false;

            // A matching tag is enough; otherwise a Bullet component on the object or one of its
            // parents marks it.
            if (!string.IsNullOrEmpty(bulletTag) && obj.tag == bulletTag)
                return true;

            return obj.GetComponent<Bullet>() != null ||
                   obj.GetComponentInParent<Bullet>() != null;
        }

        private bool IsPlayerDamageOwner(GameObject damageOwner)
        {
            if (damageOwner == null)
                return false;

            Bullet bullet = damageOwner.GetComponent<Bullet>();

            if (bullet == null)
                bullet = damageOwner.GetComponentInParent<Bullet>();

            // A bullet is traced back to the shooter it reports; any other owner is checked as it
            // is.
            GameObject owner = bullet != null ? bullet.GetOwner() : damageOwner;

            if (owner == null)
                return false;

            Transform current = owner.transform;

            // Walks from the owner up to the root, so a shooter nested under a Player-tagged
            // object counts.
            while (current != null)
            {
                if (current.CompareTag("Player"))
                    return true;

                current = current.parent;
            }

            return false;
        }

        private void CheckDeathState(bool notify)
        {
            bool shouldBeDead = health <= 0f;

            // Runs only on a change, so repeated calls never raise death events twice.
            if (IsDead == shouldBeDead)
                return;

            IsDead = shouldBeDead;

            // Events fire only for the change to dead; coming back to life raises nothing here.
            if (notify && IsDead)
            {
                OnDeath?.Invoke();
                OnDeathEvent?.Invoke();
            }
        }

        private IHealth.DamageResultInfo BuildDamageResult(IHealth.DamageInfo info, float realDamage, bool killed)
        {
            // SuggestiveDamage holds the requested amount and RealDamage the amount after
            // protection, or zero when the hit was refused.
            return new IHealth.DamageResultInfo
            {
                DamagedObject = this,
                DamageOwner = info.DamageOwner,
                HitDirection = info.HitDirection,
                HitOriginPosition = info.HitOriginPosition,
                HitPosition = info.HitPosition,
                RealDamage = realDamage,
                SuggestiveDamage = info.Damage,
                WasKilled = killed
            };
        }

        /// <summary>
        /// Draws the explosion radius in the scene view while the object is selected, as a filled
        /// sphere with a solid outline.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = new Color(1f, 0.45f, 0f, 0.35f);
            Gizmos.DrawSphere(transform.position, explosionRadius);

            Gizmos.color = new Color(1f, 0.2f, 0f, 1f);
            Gizmos.DrawWireSphere(transform.position, explosionRadius);
        }
    }
}
