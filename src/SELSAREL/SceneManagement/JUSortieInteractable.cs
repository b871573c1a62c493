/*
 * Opens a sortie screen for the sortie board on this object when the player interacts with it
 * through a trigger collider. Start and every Interact call fill in any unassigned references: the
 * board from this object, the sortie UI and inventory UI manager from the scene, and the inventory
 * from the object tagged Player. CanInteract refuses while a sortie or shop is flagged open,
 * optionally while the inventory UI is open, and until both board and UI are set.
 */
using SELSAREL;
using SELSAREL.InteractionSystem;
using SELSAREL.InteractionSystem.Interactables;
using SELSAREL.InventorySystem;
using SELSAREL.InventorySystem.UI;
using UnityEngine;

namespace SELSAREL.SceneManagement
{
    [AddComponentMenu("JU TPS/Interaction System/Interactables/JU Sortie Interactable")]
    [RequireComponent(typeof(Collider))]
    public class JUSortieInteractable : JUInteractable
    {
        [SerializeField] private bool blockWhenInventoryOpen = true;
        [SerializeField] private JUSortieBoard sortieBoard;
        [SerializeField] private JUSortieUI sortieUI;
        [SerializeField] private JUInventory playerInventory;
        [SerializeField] private InventoryUIManager inventoryUIManager;

        /// <summary>
        /// When the component is added in the editor, interaction is turned on, the board is taken
        /// from this object, and the collider is made a trigger.
        /// </summary>
        private void Reset()
        {
            InteractionEnabled = true;
            sortieBoard = GetComponent<JUSortieBoard>();

            Collider col = GetComponent<Collider>();
            if (col)
            {
                col.isTrigger = true;
            }
        }

        protected override void Start()
        {
            base.Start();
            ResolveDefaults();
        }

        public override bool CanInteract(JUInteractionSystem interactionSystem)
        {
            if (!InteractionEnabled || JUSortieUI.IsAnySortieOpen || JUShopUI.IsAnyShopOpen)
            {
                return false;
            }
            if (blockWhenInventoryOpen && inventoryUIManager && inventoryUIManager.IsOpened)
            {
                return false;
            }
            // Before Start has resolved the references, either may still be null, so interaction
            // stays off until then.
            return sortieBoard != null && sortieUI != null;
        }

        public override void Interact()
        {
            // References that have become null since Start are looked up again before opening.
            ResolveDefaults();

            if (sortieUI == null || sortieBoard == null)
            {
                return;
            }

            // The inventory and inventory UI manager are passed as found and may still be null.
            sortieUI.OpenSortie(sortieBoard, playerInventory, inventoryUIManager);
        }

        private void ResolveDefaults()
        {
            if (sortieBoard == null)
            {
                sortieBoard = GetComponent<JUSortieBoard>();
            }

            if (sortieUI == null)
            {
                sortieUI = FindObjectOfType<JUSortieUI>();
            }

            // With no sortie UI in the scene, a bare one is created, so sortieUI is never null
            // after this method.
            if (sortieUI == null)
            {
                GameObject uiRoot = new GameObject("JU Sortie UI");
                sortieUI = uiRoot.AddComponent<JUSortieUI>();
            }

            if (inventoryUIManager == null)
            {
                inventoryUIManager = FindObjectOfType<InventoryUIManager>();
            }

            if (playerInventory == null)
            {
                // Only the first Player-tagged object is used; if none exists, playerInventory
                // stays null and is looked up again on the next call.
                GameObject player = GameObject.FindGameObjectWithTag("Player");
                if (player)
                {
                    playerInventory = player.GetComponent<JUInventory>();
                }
            }
        }
    }
}
