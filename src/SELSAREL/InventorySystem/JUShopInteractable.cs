/*
 * An interactable that opens a shop UI for a buyer's inventory. ResolveDefaults fills any missing
 * references at Start and again on each Interact: the shop from this object, a shop UI found in
 * the scene or created, the inventory UI manager, and the buyer from the object tagged Player.
 * CanInteract refuses while any shop or sortie UI is open, or optionally while the inventory UI is
 * open, and needs both the shop and the UI set.
 */
using SELSAREL.InteractionSystem;
using SELSAREL.InteractionSystem.Interactables;
using SELSAREL.InventorySystem.UI;
using UnityEngine;

namespace SELSAREL.InventorySystem
{
    [AddComponentMenu("JU TPS/Interaction System/Interactables/JU Shop Interactable")]
    [RequireComponent(typeof(Collider))]
    public class JUShopInteractable : JUInteractable
    {
        [SerializeField] private JUShop shop;
        [SerializeField] private JUShopUI shopUI;
        [SerializeField] private JUInventory buyerInventory;
        [SerializeField] private InventoryUIManager inventoryUIManager;
        [SerializeField] private bool blockWhenInventoryOpen = true;

        /// <summary>
        /// Editor defaults: interaction is enabled, and the required collider is made a trigger.
        /// </summary>
        private void Reset()
        {
            InteractionEnabled = true;
            shop = GetComponent<JUShop>();

            Collider interactionCollider = GetComponent<Collider>();
            if (interactionCollider)
            {
                interactionCollider.isTrigger = true;
            }
        }

        protected override void Start()
        {
            base.Start();
            ResolveDefaults();
        }

        public override bool CanInteract(SELSAREL.InteractionSystem.JUInteractionSystem interactionSystem)
        {
            if (!InteractionEnabled || JUShopUI.IsAnyShopOpen || SceneManagement.JUSortieUI.IsAnySortieOpen)
                return false;

            if (blockWhenInventoryOpen && inventoryUIManager && inventoryUIManager.IsOpened)
                return false;

            // CanInteract does not resolve anything itself, so it depends on references set in the
            // inspector or filled during Start.
            return shop != null && shopUI != null;
        }

        public override void Interact()
        {
            ResolveDefaults();
            if (shopUI == null || shop == null)
                return;

            shopUI.OpenShop(shop, buyerInventory, inventoryUIManager);
        }

        private void ResolveDefaults()
        {
            if (shop == null)
                shop = GetComponent<JUShop>();

            if (shopUI == null)
                shopUI = FindObjectOfType<JUShopUI>();

            // Creates a shop UI when the scene has none. It is stored in the field, so later calls
            // reuse it.
            if (shopUI == null)
            {
                GameObject shopUIObject = new GameObject("JU Shop UI");
                shopUI = shopUIObject.AddComponent<JUShopUI>();
            }

            if (inventoryUIManager == null)
                inventoryUIManager = FindObjectOfType<InventoryUIManager>();

            if (buyerInventory == null)
            {
                // The buyer stays null when no object is tagged Player or that object has no
                // JUInventory, and OpenShop is still called with that null buyer.
                GameObject player = GameObject.FindGameObjectWithTag("Player");
                if (player)
                {
                    buyerInventory = player.GetComponent<JUInventory>();
                }
            }
        }
    }
}
