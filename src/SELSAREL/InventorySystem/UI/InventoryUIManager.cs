/*
 * Keeps one open/closed flag that flips each time the key goes down, and mirrors it onto the
 * screen object when one is assigned.
 */
using UnityEngine;

namespace SELSAREL.InventorySystem.UI
{
    /// <summary>
    /// Opens and closes the inventory screen with ToggleKey. The slots under it refresh on opening.
    /// </summary>
    [AddComponentMenu("JU TPS/Inventory System/UI/Inventory UI Manager")]
    public class InventoryUIManager : MonoBehaviour
    {
        public KeyCode ToggleKey = KeyCode.I;
        public GameObject InventoryScreen;

        /// <summary>
        /// Starts false, matching the screen that Start hides, so the first key press opens it.
        /// </summary>
        public bool IsOpened { get; private set; }

        private void Start()
        {
            if (InventoryScreen)
            {
                InventoryScreen.SetActive(false);
            }
        }

        private void Update()
        {
            if (!Input.GetKeyDown(ToggleKey))
            {
                return;
            }

            IsOpened = !IsOpened;
            if (InventoryScreen)
            {
                InventoryScreen.SetActive(IsOpened);
            }

            if (IsOpened)
            {
                // The true argument includes inactive slots, so hidden slots under this object are
                // refreshed too; closing refreshes nothing.
                foreach (InventorySlotUI slot in GetComponentsInChildren<InventorySlotUI>(true))
                {
                    slot.RefreshSlot();
                }
            }
        }
    }
}
