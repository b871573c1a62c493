/*
 * A JUItem subclass used as a world pickup that grants currency, ammo for a matching weapon, or
 * quantity of an inventory item. Configure stores the reward and mirrors it into the inherited
 * item fields. TryCollect looks up the target in the inventory's AllItems, applies the reward,
 * fires OnPickedUp and a notification, and by default destroys the object.
 * ConfigurePickupComponents switches between a falling dynamic rigidbody with its collider and a
 * static trigger sphere. DisablePickupPhysicsAfter keeps at most one pending switch in
 * disablePhysicsRoutine.
 */
using System.Collections;
using SELSAREL.InventorySystem.UI;
using SELSAREL.ItemSystem;
using SELSAREL.WeaponSystem;
using UnityEngine;
using UnityEngine.Events;

namespace SELSAREL.InventorySystem
{
    [AddComponentMenu("JU TPS/Inventory System/Dropped Pickup")]
    public class JUDroppedPickup : JUItem
    {
        /// <summary>
        /// Currency amounts are rounded up to a multiple of this in RoundCurrencyUp.
        /// </summary>
        private const int CurrencyRoundingUnit = 100;

        public enum PickupRewardType
        {
            InventoryItem,
            WeaponAmmo,
            Currency
        }

        public enum WeaponAmmoType
        {
            Custom,
            P226,
            UMP,
            BenelliM4,
            SniperM82
        }

        [Header("Drop Reward")]
        public PickupRewardType RewardType;
        public WeaponAmmoType AmmoType;
        public string TargetName;
        public JUItem ItemReference;
        [Min(1)] public int Amount = 1;
        public bool AutoEquip = false;
        public bool DestroyAfterPickup = true;

        [Header("Pickup Notification")]
        public string NotificationNameOverride;
        public Sprite NotificationIconOverride;
        public AudioClip PickupSound;

        [Header("Pickup Setup")]
        public bool AutoSetupPickupComponents = true;

        public UnityEvent<JUInventory> OnPickedUp;

        /// <summary>
        /// Radius of any sphere collider this class adds or reuses, floored at 0.05.
        /// </summary>
        public float PickupColliderRadius = 0.35f;
        /// <summary>
        /// Handle of the pending delayed physics switch, or null when none is pending.
        /// </summary>
        private Coroutine disablePhysicsRoutine;

        private void Awake()
        {
            if (AutoSetupPickupComponents)
            {
                EnsurePickupComponents();
            }
        }

        private void Reset()
        {
            ItemName = "Dropped Pickup";
            MaxItemQuantity = 999;
            ItemQuantity = 1;
            Unlocked = true;

            EnsurePickupComponents();
        }

        /// <summary>
        /// Uses the Custom ammo type, so for ammo rewards targetName passes through unchanged.
        /// </summary>
        public void Configure(PickupRewardType rewardType, string targetName, JUItem itemReference, int amount, bool autoEquip)
        {
            Configure(rewardType, WeaponAmmoType.Custom, targetName, itemReference, amount, autoEquip);
        }

        public void Configure(PickupRewardType rewardType, WeaponAmmoType ammoType, string targetName, JUItem itemReference, int amount, bool autoEquip)
        {
            RewardType = rewardType;
            AmmoType = ammoType;
            TargetName = rewardType == PickupRewardType.WeaponAmmo ? ResolveAmmoTargetName(ammoType, targetName) : targetName;
            ItemReference = itemReference;
            // Currency is rounded up, for example 250 becomes 300 and 0 becomes 100. Other types
            // are floored at 1.
            Amount = rewardType == PickupRewardType.Currency ? RoundCurrencyUp(amount) : Mathf.Max(1, amount);
            AutoEquip = autoEquip;

            // Display name comes from the target name first, then the referenced item's name, then
            // the reward type's enum name.
            string resolvedName = !string.IsNullOrEmpty(TargetName) ? TargetName :
                itemReference ? itemReference.ItemName : RewardType.ToString();

            ItemName = resolvedName;
            ItemQuantity = Amount;
            // Only ever raises MaxItemQuantity, so ItemQuantity never exceeds it.
            MaxItemQuantity = Mathf.Max(MaxItemQuantity, Amount);
            Unlocked = true;
        }

        /// <summary>
        /// Example: 101 gives ceil(1.01) = 2, so 200. Exactly 100 stays 100.
        /// </summary>
        private static int RoundCurrencyUp(int amount)
        {
            int safeAmount = Mathf.Max(1, amount);
            return Mathf.CeilToInt(safeAmount / (float)CurrencyRoundingUnit) * CurrencyRoundingUnit;
        }

        /// <summary>
        /// Returns false and leaves the pickup in the world when no inventory is given, no matching
        /// item is found, or the item's stack is already full. Currency always succeeds.
        /// </summary>
        public bool TryCollect(JUInventory inventory)
        {
            if (inventory == null)
                return false;

            bool collected = false;
            JUItem collectedItem = null;
            int collectedAmount = Mathf.Max(1, Amount);
            // For currency this is re-read after the add, so the notification shows the new total.
            // Other rewards pass the unchanged total.
            int collectedCurrencyTotal = inventory.Currency;

            switch (RewardType)
            {
                case PickupRewardType.Currency:
                    inventory.AddCurrency(collectedAmount);
                    collectedCurrencyTotal = inventory.Currency;
                    collected = true;
                    break;

                case PickupRewardType.WeaponAmmo:
                    collectedItem = FindInventoryItem(inventory);
                    // A matching item that is not a Weapon becomes null here, so the ammo is not
                    // collected.
                    collected = AddWeaponAmmo(inventory, collectedItem as Weapon);
                    break;

                case PickupRewardType.InventoryItem:
                    collectedItem = FindInventoryItem(inventory);
                    collected = AddInventoryItem(inventory, collectedItem);
                    break;
            }

            if (!collected)
                return false;

            inventory.RefreshInBodyItemVisibility();
            inventory.ItemToPickUp = null;
            OnPickedUp?.Invoke(inventory);
            NotifyPickup(inventory, collectedItem, collectedAmount, collectedCurrencyTotal);

            if (DestroyAfterPickup)
            {
                Destroy(gameObject);
            }

            return true;
        }

        private bool AddWeaponAmmo(JUInventory inventory, Weapon weapon)
        {
            if (weapon == null)
                return false;

            // Ammo is added straight to TotalBullets, with no limit applied in this method.
            weapon.TotalBullets += Mathf.Max(1, Amount);

            if (inventory.OnPickUpItem != null)
            {
                inventory.OnPickUpItem(weapon);
            }

            return true;
        }

        private bool AddInventoryItem(JUInventory inventory, JUItem item)
        {
            if (item == null)
                return false;

            int addAmount = Mathf.Max(1, Amount);
            // A locked item is always accepted and gets unlocked. An unlocked item already at its
            // max is rejected. Items are added one at a time until the max is reached: with
            // quantity 8, max 10 and Amount 5, only 2 are added, the method still returns true,
            // and the rest is not kept.
            bool canAddMoreStack = !item.Unlocked || item.ItemQuantity < item.MaxItemQuantity;
            if (item.Unlocked && !canAddMoreStack)
                return false;

            item.Unlocked = true;
            for (int i = 0; i < addAmount; i++)
            {
                if (item.ItemQuantity >= item.MaxItemQuantity)
                    break;

                item.AddItem();
            }

            if (inventory.OnPickUpItem != null)
            {
                inventory.OnPickUpItem(item);
            }

            if (AutoEquip)
            {
                // Equips the item through its global switch ID in the inventory.
                int switchID = JUInventory.GetGlobalItemSwitchID(item, inventory);
                inventory.EquipItem(switchID);
            }

            return true;
        }

        private void NotifyPickup(JUInventory inventory, JUItem collectedItem, int amount, int currencyTotal)
        {
            if (RewardType == PickupRewardType.Currency)
            {
                JUPickupNotificationUI.NotifyCurrencyPickup(inventory, amount, currencyTotal, PickupSound);
                return;
            }

            string displayName = ResolveNotificationName(collectedItem);
            // The override icon wins, then the found item's icon, then this pickup's own icon.
            Sprite displayIcon = NotificationIconOverride != null ? NotificationIconOverride :
                collectedItem != null ? collectedItem.ItemIcon : ItemIcon;

            // The final flag tells the notification UI whether this was an ammo pickup.
            JUPickupNotificationUI.NotifyItemPickup(inventory, collectedItem, displayName, displayIcon,
                amount, PickupSound, RewardType == PickupRewardType.WeaponAmmo);
        }

        /// <summary>
        /// Falls back in order: override, found item's name, TargetName, own ItemName, then the
        /// enum name.
        /// </summary>
        private string ResolveNotificationName(JUItem collectedItem)
        {
            if (!string.IsNullOrEmpty(NotificationNameOverride))
                return NotificationNameOverride;

            if (collectedItem != null && !string.IsNullOrEmpty(collectedItem.ItemName))
                return collectedItem.ItemName;

            if (!string.IsNullOrEmpty(TargetName))
                return TargetName;

            if (!string.IsNullOrEmpty(ItemName))
                return ItemName;

            return RewardType.ToString();
        }

        /// <summary>
        /// Returns the first item in AllItems that passes any rule: same ItemName as ItemReference,
        /// the ammo name table, TargetName against ItemName or the object name, or, only when there
        /// is no target name and no reference, this pickup's ItemName. The rules are checked per
        /// item, so an earlier item that passes a looser rule wins over a later item that matches
        /// ItemReference.
        /// </summary>
        private JUItem FindInventoryItem(JUInventory inventory)
        {
            if (inventory == null || inventory.AllItems == null)
                return null;

            foreach (JUItem item in inventory.AllItems)
            {
                if (item == null)
                    continue;

                if (ItemReference != null && item.ItemName == ItemReference.ItemName)
                    return item;

                if (RewardType == PickupRewardType.WeaponAmmo && IsMatchingAmmoItem(item))
                    return item;

                if (!string.IsNullOrEmpty(TargetName) && (item.ItemName == TargetName || item.name == TargetName))
                    return item;

                if (string.IsNullOrEmpty(TargetName) && ItemReference == null && item.ItemName == ItemName)
                    return item;
            }

            return null;
        }

        /// <summary>
        /// Custom and any other type return false, so custom ammo relies on TargetName or
        /// ItemReference.
        /// </summary>
        private bool IsMatchingAmmoItem(JUItem item)
        {
            if (item == null)
                return false;

            switch (AmmoType)
            {
                case WeaponAmmoType.P226:
                    return item.ItemName == "P226" || item.name == "P226";

                case WeaponAmmoType.UMP:
                    return item.ItemName == "UMP" || item.name == "UMP" ||
                           item.ItemName == "UMP5" || item.name == "UMP5";

                case WeaponAmmoType.BenelliM4:
                    return item.ItemName == "Benelli M4" || item.name == "Benelli M4";

                case WeaponAmmoType.SniperM82:
                    return item.ItemName == "SNIPER M82" || item.name == "SNIPER M82" ||
                           item.ItemName == "M82" || item.name == "M82";

                default:
                    return false;
            }
        }

        /// <summary>
        /// The names returned here are also accepted by IsMatchingAmmoItem, so the TargetName rule
        /// in FindInventoryItem finds the same weapons.
        /// </summary>
        public static string ResolveAmmoTargetName(WeaponAmmoType ammoType, string customTargetName)
        {
            switch (ammoType)
            {
                case WeaponAmmoType.P226:
                    return "P226";

                case WeaponAmmoType.UMP:
                    return "UMP";

                case WeaponAmmoType.BenelliM4:
                    return "Benelli M4";

                case WeaponAmmoType.SniperM82:
                    return "SNIPER M82";

                default:
                    return customTargetName;
            }
        }

        private void EnsurePickupComponents()
        {
            ConfigurePickupComponents(true, false);
        }

        public void ConfigurePickupComponents(bool usePhysics, bool colliderIsTrigger)
        {
            // The Item layer is applied to the whole hierarchy only if that layer exists in the
            // project.
            int itemLayer = LayerMask.NameToLayer("Item");
            if (itemLayer >= 0)
            {
                SetLayerRecursively(transform, itemLayer);
            }

            // Without physics, every collider in the hierarchy, inactive ones included, is turned
            // off. Then the first SphereCollider on this object is re-enabled as a trigger, or one
            // is added. Any extra spheres on this object stay off.
            if (!usePhysics)
            {
                foreach (Collider pickupCollider in GetComponentsInChildren<Collider>(true))
                {
                    pickupCollider.enabled = false;
                }

                SphereCollider remainingCollider = null;
                foreach (SphereCollider pickupCollider in GetComponents<SphereCollider>())
                {
                    if (remainingCollider == null)
                    {
                        remainingCollider = pickupCollider;
                    }
                    else
                    {
                        pickupCollider.enabled = false;
                    }
                }

                if (remainingCollider == null)
                {
                    remainingCollider = gameObject.AddComponent<SphereCollider>();
                }

                remainingCollider.radius = Mathf.Max(0.05f, PickupColliderRadius);
                remainingCollider.isTrigger = true;
                remainingCollider.enabled = true;
            }
            else
            {
                // With physics, only the first collider on this object is enabled and given the
                // trigger flag, or a sphere is added. Child colliders are left as they are.
                Collider existingCollider = GetComponent<Collider>();
                if (existingCollider == null)
                {
                    SphereCollider pickupCollider = gameObject.AddComponent<SphereCollider>();
                    pickupCollider.radius = Mathf.Max(0.05f, PickupColliderRadius);
                    pickupCollider.isTrigger = colliderIsTrigger;
                }
                else
                {
                    existingCollider.enabled = true;
                    existingCollider.isTrigger = colliderIsTrigger;
                }
            }

            Rigidbody rb = GetComponent<Rigidbody>();
            if (usePhysics)
            {
                if (rb == null)
                {
                    rb = gameObject.AddComponent<Rigidbody>();
                }

                rb.isKinematic = false;
                rb.useGravity = true;
                rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            }
            else if (rb != null)
            {
                // Kinematic with zeroed velocities, so the pickup stays where it lies.
                rb.isKinematic = true;
                rb.useGravity = false;
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }
        }

        public void DisablePickupPhysics()
        {
            // Cancels any pending delayed switch before switching now.
            if (disablePhysicsRoutine != null)
            {
                StopCoroutine(disablePhysicsRoutine);
                disablePhysicsRoutine = null;
            }

            ConfigurePickupComponents(false, true);
        }

        public void DisablePickupPhysicsAfter(float seconds)
        {
            // Restarting replaces an earlier timer rather than stacking a second one. A negative
            // delay counts as 0.
            if (disablePhysicsRoutine != null)
            {
                StopCoroutine(disablePhysicsRoutine);
            }

            disablePhysicsRoutine = StartCoroutine(DisablePickupPhysicsAfterRoutine(Mathf.Max(0f, seconds)));
        }

        private IEnumerator DisablePickupPhysicsAfterRoutine(float seconds)
        {
            if (seconds > 0f)
            {
                yield return new WaitForSeconds(seconds);
            }

            // The handle is cleared before DisablePickupPhysics runs, so that call does not stop
            // this running coroutine.
            disablePhysicsRoutine = null;
            DisablePickupPhysics();
        }

        /// <summary>
        /// Depth-first over every descendant, including inactive ones.
        /// </summary>
        private void SetLayerRecursively(Transform target, int layer)
        {
            target.gameObject.layer = layer;
            for (int i = 0; i < target.childCount; i++)
            {
                SetLayerRecursively(target.GetChild(i), layer);
            }
        }
    }
}
