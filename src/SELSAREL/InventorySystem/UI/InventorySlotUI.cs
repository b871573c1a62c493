using SELSAREL.ItemSystem;
using UnityEngine;
using UnityEngine.UI;

namespace SELSAREL.InventorySystem.UI
{
    /// <summary>
    /// One slot of the inventory screen. ItemIDToDraw is the global switch ID of the item it shows;
    /// -1 marks an empty slot.
    /// </summary>
    [AddComponentMenu("JU TPS/Inventory System/UI/Inventory Slot")]
    public class InventorySlotUI : MonoBehaviour
    {
        public JUInventory Inventory;
        public int ItemIDToDraw = -1;
        public Image ItemIconImage;
        public Text ItemQuantityText;

        /// <summary>
        /// Takes the slot's item out of the inventory: it is locked, emptied and leaves the hand
        /// that held it. A pickup of it is left at the owner's feet. The slot keeps the item and shows
        /// nothing while it is locked.
        /// </summary>
        public void Drop()
        {
            JUItem item = GetItem();
            if (item == null || !item.Unlocked)
            {
                return;
            }

            int quantity = Mathf.Max(1, item.ItemQuantity);
            item.Unlocked = false;
            item.ItemQuantity = 0;
            Inventory.RefreshInBodyItemVisibility();

            GameObject dropped = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            dropped.name = "Dropped " + item.ItemName;
            dropped.transform.position = Inventory.transform.position + Inventory.transform.forward;
            dropped.transform.localScale = Vector3.one * 0.25f;
            JUDroppedPickup pickup = dropped.AddComponent<JUDroppedPickup>();
            pickup.Configure(JUDroppedPickup.PickupRewardType.InventoryItem, item.ItemName, item, quantity, false);
        }

        /// <summary>
        /// Shows the item's icon and quantity, or nothing for an empty slot or a locked item.
        /// </summary>
        public void RefreshSlot()
        {
            JUItem item = GetItem();
            bool show = item != null && item.Unlocked;
            if (ItemIconImage)
            {
                ItemIconImage.sprite = show ? item.ItemIcon : null;
                ItemIconImage.enabled = show;
            }

            if (ItemQuantityText)
            {
                ItemQuantityText.text = show ? item.ItemQuantity.ToString() : "";
            }
        }

        private JUItem GetItem()
        {
            if (Inventory == null)
            {
                GameObject player = GameObject.FindGameObjectWithTag("Player");
                Inventory = player ? player.GetComponent<JUInventory>() : null;
            }

            if (Inventory == null || Inventory.AllItems == null || ItemIDToDraw < 0 || ItemIDToDraw >= Inventory.AllItems.Length)
            {
                return null;
            }

            return Inventory.AllItems[ItemIDToDraw];
        }
    }
}
