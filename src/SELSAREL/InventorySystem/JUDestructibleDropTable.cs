/*
 * Rolls a list of drop entries and spawns pickup objects around this object when Drop is called,
 * either from the inspector context menu or from other code. Drop walks the entries, applies each
 * entry's chance and a random spawn count, and hands each spawn to SpawnDrop. SpawnDrop places a
 * prefab, or a small sphere when there is none, near the renderer-bounds center or the transform,
 * attaches an optional particle, and sets up a JUDroppedPickup on it with a random amount. With
 * dropOnlyOnce set, hasDropped blocks repeat calls. Each spawned object is reported through
 * OnDropObjectSpawned, and OnDrop fires once afterwards if anything spawned.
 */
using SELSAREL.ItemSystem;
using UnityEngine;
using UnityEngine.Events;

namespace SELSAREL.InventorySystem
{
    [AddComponentMenu("JU TPS/Inventory System/Destructible Drop Table")]
    public class JUDestructibleDropTable : MonoBehaviour
    {
        [Header("Drop Settings")]
        [SerializeField] private bool dropOnlyOnce = true;
        [SerializeField] private bool spawnFromRendererBoundsCenter = true;
        [SerializeField] private System.Collections.Generic.List<DropEntry> drops = new System.Collections.Generic.List<DropEntry>();

        public UnityEvent OnDrop;
        public UnityEvent<GameObject> OnDropObjectSpawned;

        /// <summary>
        /// Set at the start of the first Drop call even if every roll then fails, so with
        /// dropOnlyOnce an empty roll still uses up the single drop.
        /// </summary>
        private bool hasDropped = false;
        public System.Collections.Generic.List<DropEntry> Drops => drops;

        private void Reset()
        {
            // Editor defaults: one guaranteed currency entry of 10 to 20.
            // JUDroppedPickup.Configure rounds currency up to a multiple of 100, so any amount in
            // that range becomes 100.
            drops = new System.Collections.Generic.List<DropEntry>()
            {
                new DropEntry()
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
                return;

            hasDropped = true;
            bool spawnedAnyDrop = false;
            for (int i = 0; i < drops.Count; i++)
            {
                DropEntry entry = drops[i];
                if (entry == null || !entry.Enabled)
                    continue;

                // Random.value never exceeds 1, so a DropChance of 1 never skips the entry.
                if (Random.value > entry.DropChance)
                    continue;

                // Counts are clamped so min is at least 1 and max is at least min. The integer
                // Random.Range excludes its upper bound, hence the +1; for example MinDrops 0 and
                // MaxDrops 3 give 1 to 3 spawns.
                int minDrops = Mathf.Max(1, entry.MinDrops);
                int maxDrops = Mathf.Max(minDrops, entry.MaxDrops);
                int spawnCount = Random.Range(minDrops, maxDrops + 1);

                for (int spawn = 0; spawn < spawnCount; spawn++)
                {
                    GameObject droppedObject = SpawnDrop(entry);
                    if (droppedObject != null)
                    {
                        spawnedAnyDrop = true;
                        OnDropObjectSpawned?.Invoke(droppedObject);
                    }
                }
            }

            if (spawnedAnyDrop)
            {
                OnDrop?.Invoke();
            }
        }

        private GameObject SpawnDrop(DropEntry entry)
        {
            // LocalSpawnOffset is rotated into world space by this object's rotation. The jitter
            // is a random point inside a sphere of SpawnRadius, and a negative radius counts as 0.
            Vector3 position = GetSpawnOrigin() + transform.TransformDirection(entry.LocalSpawnOffset);
            Vector3 randomOffset = Random.insideUnitSphere * Mathf.Max(0f, entry.SpawnRadius);
            position += randomOffset;
            // Stops the jitter from pushing the drop below origin height plus the offset's raw
            // local y, which is used here without the rotation applied above.
            position.y = Mathf.Max(position.y, GetSpawnOrigin().y + entry.LocalSpawnOffset.y);

            // CreatePrimitive makes the sphere at the world origin with default scale, so its
            // name, position and scale are set just below.
            GameObject droppedObject = entry.DropModelPrefab ?
                Instantiate(entry.DropModelPrefab, position, entry.DropModelPrefab.transform.rotation) :
                GameObject.CreatePrimitive(PrimitiveType.Sphere);

            if (!entry.DropModelPrefab)
            {
                droppedObject.name = $"Dropped {entry.RewardType}";
                droppedObject.transform.position = position;
                droppedObject.transform.localScale = Vector3.one * 0.25f;
            }

            // Forces the object active so that a prefab saved inactive still appears.
            droppedObject.SetActive(true);
            AttachDropParticle(entry, droppedObject);

            // An existing pickup on the prefab is reused. A newly added one runs its Awake default
            // setup first, and the lines below then override it with this entry's settings.
            JUDroppedPickup pickup = droppedObject.GetComponent<JUDroppedPickup>();
            if (pickup == null)
            {
                pickup = droppedObject.AddComponent<JUDroppedPickup>();
            }

            // Same clamping as the drop count. Configure may still change the amount, rounding
            // currency up, and replace the target name for named ammo types.
            int minAmount = Mathf.Max(1, entry.MinAmount);
            int maxAmount = Mathf.Max(minAmount, entry.MaxAmount);
            int amount = Random.Range(minAmount, maxAmount + 1);
            pickup.Configure(entry.RewardType, entry.AmmoType, entry.TargetName, entry.ItemReference, amount, entry.AutoEquip);
            pickup.NotificationNameOverride = entry.NotificationNameOverride;
            pickup.NotificationIconOverride = entry.NotificationIconOverride;
            pickup.PickupSound = entry.PickupSound;
            pickup.AutoSetupPickupComponents = false;
            pickup.ConfigurePickupComponents(entry.UsePhysics, entry.PickupColliderIsTrigger);

            // Fetched after ConfigurePickupComponents, which adds a Rigidbody when UsePhysics is
            // true. The impulse pushes in a random horizontal direction scaled by HorizontalForce
            // and lifts by UpwardForce.
            Rigidbody rigidbody = droppedObject.GetComponent<Rigidbody>();
            if (entry.UsePhysics && rigidbody != null)
            {
                Vector2 horizontal = Random.insideUnitCircle.normalized * entry.HorizontalForce;
                Vector3 force = new Vector3(horizontal.x, entry.UpwardForce, horizontal.y);
                rigidbody.AddForce(force, ForceMode.Impulse);
            }

            // After PhysicsDuration seconds the pickup switches to a kinematic trigger that stays
            // where it landed.
            if (entry.UsePhysics && entry.DisablePhysicsAfterDelay)
            {
                pickup.DisablePickupPhysicsAfter(entry.PhysicsDuration);
            }

            return droppedObject;
        }

        private Vector3 GetSpawnOrigin()
        {
            if (spawnFromRendererBoundsCenter && TryGetRenderBounds(out Bounds bounds))
            {
                return bounds.center;
            }

            return transform.position;
        }

        /// <summary>
        /// Looks only at renderers on this object, not its children, and skips disabled ones. The
        /// union of their bounds is built with Encapsulate. Returns false when no enabled renderer
        /// exists, and GetSpawnOrigin then falls back to transform.position.
        /// </summary>
        private bool TryGetRenderBounds(out Bounds bounds)
        {
            bounds = default;
            Renderer[] renderers = GetComponents<Renderer>();
            bool hasBounds = false;

            foreach (Renderer renderer in renderers)
            {
                if (renderer == null || !renderer.enabled)
                    continue;

                if (!hasBounds)
                {
                    bounds = renderer.bounds;
                    hasBounds = true;
                }
                else
                {
                    bounds.Encapsulate(renderer.bounds);
                }
            }

            return hasBounds;
        }

        private void AttachDropParticle(DropEntry entry, GameObject spawned)
        {
            if (entry.DropParticlePrefab == null || spawned == null)
                return;

            // Parented to the dropped object, so the particle follows it and is destroyed with it.
            GameObject particleObject = Instantiate(entry.DropParticlePrefab, spawned.transform);
            particleObject.transform.localPosition = entry.ParticleLocalPosition;
            particleObject.transform.localRotation = Quaternion.Euler(entry.ParticleLocalEulerAngles);
            particleObject.transform.localScale = entry.ParticleLocalScale;
            particleObject.SetActive(true);
        }

        [System.Serializable]
        public class DropEntry
        {
            public bool Enabled = true;
            [Range(0f, 1f)] public float DropChance = 1f;
            [Min(1)] public int MinDrops = 1;
            [Min(1)] public int MaxDrops = 1;

            [Header("World Model")]
            public GameObject DropModelPrefab;
            public Vector3 LocalSpawnOffset;
            public float SpawnRadius = 0.15f;
            public float UpwardForce = 1.5f;
            public float HorizontalForce = 0.8f;
            public bool PickupColliderIsTrigger = false;

            [Header("Drop Particle")]
            public GameObject DropParticlePrefab;
            public Vector3 ParticleLocalPosition;
            public Vector3 ParticleLocalEulerAngles;

            [Header("Drop Physics")]
            public bool UsePhysics = true;
            public bool DisablePhysicsAfterDelay = true;
            [Min(0f)] public float PhysicsDuration = 1.2f;
            public Vector3 ParticleLocalScale = Vector3.one;

            [Header("Reward")]
            public JUDroppedPickup.PickupRewardType RewardType;
            public JUDroppedPickup.WeaponAmmoType AmmoType;
            public string TargetName;
            public JUItem ItemReference;
            [Min(1)] public int MinAmount = 1;
            [Min(1)] public int MaxAmount = 1;
            public bool AutoEquip;

            [Header("Pickup Notification")]
            public string NotificationNameOverride;
            public Sprite NotificationIconOverride;
            public AudioClip PickupSound;
        }
    }
}
