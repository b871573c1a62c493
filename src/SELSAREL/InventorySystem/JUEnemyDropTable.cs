/*
 * Spawns reward pickups around an enemy when its death event fires, or on demand through the "Drop
 * Now" context menu. OnEnable looks for an IIsDead source on this object, then its children, then
 * its parents, and subscribes Drop to OnDeath; OnDisable removes that handler. Drop rolls each
 * entry's chance and count, and SpawnDrop builds one world object per drop, attaches a particle
 * and configures a JUDroppedPickup with a random amount. It can also launch the object with an
 * impulse. The hasDropped flag persists across calls, so with dropOnlyOnce set a second death or
 * manual call does nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using LANSATIA;
using SELSAREL.ItemSystem;

namespace SELSAREL.InventorySystem
{
    [AddComponentMenu("JU TPS/Inventory System/Enemy Drop Table")]
    public class JUEnemyDropTable : MonoBehaviour
    {
        [Serializable]
        public class DropEntry
        {
            public bool Enabled = true;
            /// <summary>
            /// Compared against Random.value, so 1 always passes and 0 passes only when the roll is
            /// exactly 0.
            /// </summary>
            [Range(0f, 1f)] public float DropChance = 1f;
            /// <summary>
            /// Drop clamps this to at least 1 and raises MaxDrops to it when lower, so Min 3 with
            /// Max 1 always spawns 3.
            /// </summary>
            [Min(1)] public int MinDrops = 1;
            [Min(1)] public int MaxDrops = 1;

            [Header("World Model")]
            public GameObject DropModelPrefab;
            /// <summary>
            /// Offset in this object's local space; its y is also added to the object's world
            /// height to set a floor for the spawn height.
            /// </summary>
            public Vector3 LocalSpawnOffset = new Vector3(0f, 0.2f, 0f);
            public float SpawnRadius = 0.35f;
            public float UpwardForce = 1.5f;
            public float HorizontalForce = 0.8f;

            [Header("Drop Physics")]
            public bool UsePhysics = false;
            public bool PickupColliderIsTrigger = false;
            public bool DisablePhysicsAfterDelay = true;
            /// <summary>
            /// Read only when both UsePhysics and DisablePhysicsAfterDelay are set.
            /// </summary>
            [Min(0f)] public float PhysicsDuration = 1.2f;

            [Header("Drop Particle")]
            public GameObject DropParticlePrefab;
            public Vector3 ParticleLocalPosition;
            public Vector3 ParticleLocalEulerAngles;
            public Vector3 ParticleLocalScale = Vector3.one;

            [Header("Reward")]
            public JUDroppedPickup.PickupRewardType RewardType;
            public JUDroppedPickup.WeaponAmmoType AmmoType;
            public string TargetName;
            public JUItem ItemReference;
            [Min(1)] public int MinAmount = 1;
            [Min(1)] public int MaxAmount = 1;
            public bool AutoEquip = false;

            [Header("Pickup Notification")]
            public string NotificationNameOverride;
            public Sprite NotificationIconOverride;
            public AudioClip PickupSound;
        }

        [Header("Drop Settings")]
        [SerializeField] private bool dropOnlyOnce = true;
        [SerializeField] private List<DropEntry> drops = new List<DropEntry>();

        public UnityEvent OnDrop;
        public UnityEvent<GameObject> OnDropObjectSpawned;
        public List<DropEntry> Drops => drops;

        private IIsDead deathSource;
        /// <summary>
        /// Set on the first Drop call even if every chance roll fails and nothing spawns.
        /// </summary>
        private bool hasDropped;

        private void OnEnable()
        {
            ResolveDeathSource();
            if (deathSource != null)
            {
                // The matching removal in OnDisable keeps a disable and re-enable cycle from
                // subscribing Drop twice.
                deathSource.OnDeath += Drop;
            }
        }

        private void OnDisable()
        {
            if (deathSource != null)
            {
                deathSource.OnDeath -= Drop;
            }
        }

        private void Reset()
        {
            // Editor default when the component is added or reset: one currency entry paying 10 to
            // 20.
            drops = new List<DropEntry>
            {
                new DropEntry
                {
                    RewardType = JUDroppedPickup.PickupRewardType.Currency,
                    TargetName = "Currency",
                    MinAmount = 10,
                    MaxAmount = 20,
                    DropChance = 1f
                }
            };
        }

        [ContextMenu("Drop Now")]
        public void Drop()
        {
            if (dropOnlyOnce && hasDropped)
            {
                return;
            }

            // Marked before the rolls, so a death that spawns nothing still uses up the single
            // drop.
            hasDropped = true;
            bool spawnedAny = false;

            for (int i = 0; i < drops.Count; i++)
            {
                DropEntry entry = drops[i];
                if (entry == null || !entry.Enabled || UnityEngine.Random.value > entry.DropChance)
                {
                    continue;
                }

                int dropCount = UnityEngine.Mathf.Max(1, entry.MinDrops);
                int maxCount = UnityEngine.Mathf.Max(dropCount, entry.MaxDrops);
                // The int overload of Random.Range excludes its upper bound, hence the +1:
                // MinDrops 2 and MaxDrops 4 give 2, 3 or 4 objects.
                dropCount = UnityEngine.Random.Range(dropCount, maxCount + 1);

                for (int count = 0; count < dropCount; count++)
                {
                    GameObject spawned = SpawnDrop(entry);
                    if (spawned != null)
                    {
                        spawnedAny = true;
                        OnDropObjectSpawned?.Invoke(spawned);
                    }
                }
            }

            if (spawnedAny)
            {
                // Fires once per Drop call and only when at least one object was spawned.
                OnDrop?.Invoke();
            }
        }

        private GameObject SpawnDrop(DropEntry entry)
        {
            Vector3 spawnPosition = transform.TransformPoint(entry.LocalSpawnOffset);
            // Adds a random point within SpawnRadius; a negative radius is clamped to 0, which
            // leaves no scatter.
            spawnPosition += UnityEngine.Random.insideUnitSphere * UnityEngine.Mathf.Max(0f, entry.SpawnRadius);
            // Keeps the drop from starting below the offset height: with the object at y 0, an
            // offset y of 0.2 and a scatter of -0.3, y becomes 0.2, not -0.1.
            spawnPosition.y = UnityEngine.Mathf.Max(spawnPosition.y, transform.position.y + entry.LocalSpawnOffset.y);

            // Without a prefab, a plain sphere primitive stands in for the drop.
            GameObject spawned = entry.DropModelPrefab
                ? Instantiate(entry.DropModelPrefab, spawnPosition, entry.DropModelPrefab.transform.rotation)
                : GameObject.CreatePrimitive(PrimitiveType.Sphere);

            // The primitive is created without the computed position, so it is moved there here
            // and shrunk to a quarter size.
            if (!entry.DropModelPrefab)
            {
                spawned.name = string.Format("Dropped {0}", entry.RewardType);
                spawned.transform.position = spawnPosition;
                spawned.transform.localScale = Vector3.one * 0.25f;
            }

            // Activates the copy even if the prefab was saved inactive.
            spawned.SetActive(true);
            AttachDropParticle(entry, spawned);

            // Reuses a pickup component already on the prefab and adds one only when it is
            // missing.
            JUDroppedPickup pickup = spawned.GetComponent<JUDroppedPickup>();
            if (pickup == null)
            {
                pickup = spawned.AddComponent<JUDroppedPickup>();
            }

            int minAmount = UnityEngine.Mathf.Max(1, entry.MinAmount);
            int maxAmount = UnityEngine.Mathf.Max(minAmount, entry.MaxAmount);
            // Same inclusive roll as the drop count: MinAmount 10 and MaxAmount 20 give any value
            // from 10 to 20.
            int amount = UnityEngine.Random.Range(minAmount, maxAmount + 1);
            pickup.Configure(entry.RewardType, entry.AmmoType, entry.TargetName, entry.ItemReference, amount, entry.AutoEquip);
            pickup.NotificationNameOverride = entry.NotificationNameOverride;
            pickup.NotificationIconOverride = entry.NotificationIconOverride;
            pickup.PickupSound = entry.PickupSound;
            pickup.AutoSetupPickupComponents = false;
            pickup.ConfigurePickupComponents(entry.UsePhysics, entry.PickupColliderIsTrigger);

            Rigidbody body = spawned.GetComponent<Rigidbody>();
            if (entry.UsePhysics && body != null)
            {
                // Normalizing the random point keeps only its direction, so the sideways push
                // always has HorizontalForce as its size.
                Vector2 horizontal = UnityEngine.Random.insideUnitCircle.normalized * entry.HorizontalForce;
                Vector3 force = new Vector3(horizontal.x, entry.UpwardForce, horizontal.y);
                // An impulse changes the velocity at once, scaled by the body's mass.
                body.AddForce(force, ForceMode.Impulse);
            }

            if (entry.UsePhysics && entry.DisablePhysicsAfterDelay)
            {
                pickup.DisablePickupPhysicsAfter(entry.PhysicsDuration);
            }

            return spawned;
        }

        private void AttachDropParticle(DropEntry entry, GameObject spawned)
        {
            if (entry.DropParticlePrefab == null || spawned == null)
            {
                return;
            }

            // Parented to the drop so the effect moves with it, and its local values below are
            // relative to the drop.
            GameObject particle = Instantiate(entry.DropParticlePrefab, spawned.transform);
            particle.transform.localPosition = entry.ParticleLocalPosition;
            particle.transform.localRotation = Quaternion.Euler(entry.ParticleLocalEulerAngles);
            particle.transform.localScale = entry.ParticleLocalScale;
            particle.SetActive(true);
        }

        /// <summary>
        /// Searches this object, then its children, then its parents, and keeps the first source
        /// found; a cached source skips the search.
        /// </summary>
        private void ResolveDeathSource()
        {
            if (deathSource != null)
            {
                return;
            }

            deathSource = GetComponent<IIsDead>();
            if (deathSource == null)
            {
                deathSource = GetComponentInChildren<IIsDead>();
            }
            if (deathSource == null)
            {
                deathSource = GetComponentInParent<IIsDead>();
            }
        }
    }
}
