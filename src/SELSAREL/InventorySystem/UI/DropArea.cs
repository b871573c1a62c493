/*
 * Handles UI drops. When the dragged object belongs to an InventorySlotUI that holds an item, it
 * drops that item and refreshes the slot.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace SELSAREL.InventorySystem.UI
{
    public class DropArea : MonoBehaviour, IDropHandler
    {
        public void OnDrop(PointerEventData eventData)
        {
            InventorySlotUI slot = eventData.pointerDrag.GetComponentInParent<InventorySlotUI>();
            if (slot != null)
            {
                // A negative ItemIDToDraw means the slot shows no item, so there is nothing to
                // drop.
                if (slot.ItemIDToDraw <= -1)
                {
                    return;
                }
                slot.Drop();
                slot.RefreshSlot();

            }
        }
    }
}
