using System.Collections.Generic;
using SELSAREL.ItemSystem;
using UnityEngine;
using UnityEngine.Events;

namespace SELSAREL.InventorySystem
{
    /// <summary>
    /// The items and currency a character carries. AllItems are the JUItems among the owner's
    /// children. Item switch IDs count per hand; a global switch ID is the index in AllItems.
    /// </summary>
    [AddComponentMenu("JU TPS/Inventory System/Inventory")]
    public class JUInventory : MonoBehaviour
    {
        [Header("Currency")]
        public int Currency;

        /// <summary>
        /// Raised with the new total on every change made here; callers that set Currency directly
        /// raise it themselves.
        /// </summary>
        public UnityAction<int> OnCurrencyChanged;

        /// <summary>
        /// Raised for each item picked up or granted. Never null.
        /// </summary>
        public UnityAction<JUItem> OnPickUpItem = delegate { };

        [Header("Items")]
        public JUItem[] AllItems;
        public int CurrentRightHandItemID = -1;
        public int CurrentLeftHandItemID = -1;

        [Header("Pick Up")]
        public KeyCode PickUpKey = KeyCode.F;
        public float PickUpRadius = 1f;
        public JUItem ItemToPickUp;

        private void Awake()
        {
            if (AllItems == null || AllItems.Length == 0)
            {
                SetupItems();
            }
        }

        private void Start()
        {
            RefreshInBodyItemVisibility();
        }

        /// <summary>
        /// ItemToPickUp is the nearest pickup in reach; the pickup key collects the nearest one that
        /// can be collected.
        /// </summary>
        private void Update()
        {
            List<JUDroppedPickup> pickups = FindPickupsInReach();
            ItemToPickUp = pickups.Count > 0 ? pickups[0] : null;
            if (Input.GetKeyDown(PickUpKey))
            {
                foreach (JUDroppedPickup pickup in pickups)
                {
                    if (pickup.TryCollect(this))
                    {
                        break;
                    }
                }
            }
        }

        public bool CanAfford(int amount)
        {
            return amount >= 0 && Currency >= amount;
        }

        /// <summary>
        /// Takes the amount from Currency. Returns false and leaves Currency as it was when the
        /// amount is negative or more than Currency.
        /// </summary>
        public bool SpendCurrency(int amount)
        {
            if (!CanAfford(amount))
            {
                return false;
            }

            Currency -= amount;
            OnCurrencyChanged?.Invoke(Currency);
            return true;
        }

        /// <summary>
        /// Adds a positive amount to Currency; zero or less is ignored.
        /// </summary>
        public void AddCurrency(int amount)
        {
            if (amount <= 0)
            {
                return;
            }

            Currency += amount;
            OnCurrencyChanged?.Invoke(Currency);
        }

        /// <summary>
        /// Collects the JUItems among this object's children (inactive ones too) and numbers the
        /// holdable ones per hand.
        /// </summary>
        public void SetupItems()
        {
            List<JUItem> items = new List<JUItem>();
            int rightID = 0;
            int leftID = 0;
            foreach (JUItem item in GetComponentsInChildren<JUItem>(true))
            {
                if (item.gameObject == gameObject)
                {
                    continue;
                }

                if (item is JUHoldableItem holdable)
                {
                    holdable.ItemSwitchID = holdable.IsLeftHandItem ? leftID++ : rightID++;
                    if (holdable.Owner == null)
                    {
                        holdable.Owner = gameObject;
                    }

                    if (holdable.TPSControllerUser == null)
                    {
                        holdable.TPSControllerUser = GetComponent<JUCharacterController>();
                    }
                }

                items.Add(item);
            }

            AllItems = items.ToArray();
        }

        /// <summary>
        /// Shows the unlocked items on the body and hides the locked ones.
        /// </summary>
        public void RefreshInBodyItemVisibility()
        {
            if (AllItems == null)
            {
                return;
            }

            foreach (JUItem item in AllItems)
            {
                if (item != null && item.gameObject.activeSelf != item.Unlocked)
                {
                    item.gameObject.SetActive(item.Unlocked);
                }
            }

            if (GetHandItem(CurrentRightHandItemID, false) == null)
            {
                CurrentRightHandItemID = -1;
            }

            if (GetHandItem(CurrentLeftHandItemID, true) == null)
            {
                CurrentLeftHandItemID = -1;
            }
        }

        /// <summary>
        /// The item's index in the inventory's AllItems, or -1.
        /// </summary>
        public static int GetGlobalItemSwitchID(JUItem item, JUInventory inventory)
        {
            if (item == null || inventory == null || inventory.AllItems == null)
            {
                return -1;
            }

            return System.Array.IndexOf(inventory.AllItems, item);
        }

        /// <summary>
        /// Puts the item with this global switch ID in its hand. Locked or missing items are not
        /// equipped.
        /// </summary>
        public void EquipItem(int globalItemSwitchID)
        {
            if (AllItems == null || globalItemSwitchID < 0 || globalItemSwitchID >= AllItems.Length)
            {
                return;
            }

            JUHoldableItem holdable = AllItems[globalItemSwitchID] as JUHoldableItem;
            if (holdable == null || !holdable.Unlocked)
            {
                return;
            }

            SwitchToItem(holdable.ItemSwitchID, !holdable.IsLeftHandItem);
        }

        /// <summary>
        /// Holds the item with this hand switch ID; -1, a locked or a missing item empties the hand.
        /// </summary>
        public void SwitchToItem(int itemSwitchID, bool rightHand = true)
        {
            JUHoldableItem holdable = GetHandItem(itemSwitchID, !rightHand);
            int id = holdable != null ? itemSwitchID : -1;
            if (rightHand)
            {
                CurrentRightHandItemID = id;
            }
            else
            {
                CurrentLeftHandItemID = id;
            }
        }

        internal JUHoldableItem GetHandItem(int itemSwitchID, bool leftHand)
        {
            if (AllItems == null || itemSwitchID < 0)
            {
                return null;
            }

            foreach (JUItem item in AllItems)
            {
                if (item is JUHoldableItem holdable && holdable && holdable.Unlocked &&
                    holdable.IsLeftHandItem == leftHand && holdable.ItemSwitchID == itemSwitchID)
                {
                    return holdable;
                }
            }

            return null;
        }

        /// <summary>
        /// The pickups in the world (not this inventory's own) within PickUpRadius, nearest first.
        /// </summary>
        private List<JUDroppedPickup> FindPickupsInReach()
        {
            List<JUDroppedPickup> pickups = new List<JUDroppedPickup>();
            foreach (Collider collider in Physics.OverlapSphere(transform.position, PickUpRadius))
            {
                JUDroppedPickup pickup = collider.GetComponentInParent<JUDroppedPickup>();
                if (pickup == null || !pickup.enabled || pickup.transform.IsChildOf(transform))
                {
                    continue;
                }

                pickups.Add(pickup);
            }

            pickups.Sort((a, b) => Vector3.Distance(transform.position, a.transform.position)
                .CompareTo(Vector3.Distance(transform.position, b.transform.position)));
            return pickups;
        }
    }
}
