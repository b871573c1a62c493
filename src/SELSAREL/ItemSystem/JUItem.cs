using UnityEngine;

namespace SELSAREL.ItemSystem
{
    /// <summary>
    /// An item an inventory can hold. Quantity never rises above MaxItemQuantity through AddItem.
    /// </summary>
    [AddComponentMenu("JU TPS/Item System/Item")]
    public class JUItem : MonoBehaviour
    {
        [Header("Item")]
        public string ItemName = "Item";
        public Sprite ItemIcon;
        public int ItemSwitchID = -1;
        public bool Unlocked;
        public int ItemQuantity;
        public int MaxItemQuantity = 1;

        /// <summary>
        /// Adds one to the quantity, up to MaxItemQuantity.
        /// </summary>
        public void AddItem()
        {
            if (ItemQuantity < MaxItemQuantity)
            {
                ItemQuantity++;
            }
        }
    }
}
