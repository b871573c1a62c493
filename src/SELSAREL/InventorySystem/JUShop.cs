/*
 * Sells configured products to a JUInventory buyer. Each ShopProduct has a price, a purchase
 * counter with an optional limit and a list of ShopReward entries; these grant weapon ammo,
 * inventory items, currency or a costume unlock. TryPurchase checks the buyer, the product and
 * every reward through CanGrantRewards, then spends currency, grants the rewards, raises
 * PurchasedCount and fires OnPurchaseSucceeded. Any failed check fires OnPurchaseFailed instead.
 * GetFailureReason runs a similar sequence of checks to build a message for UI, and CanPurchase
 * treats an empty message as success. Costume rewards go through a JUCostumeManager found near the
 * buyer, and an empty product list is seeded with defaults.
 */
using System;
using System.Collections.Generic;
using SELSAREL.CostumeSystem;
using SELSAREL.ItemSystem;
using SELSAREL.WeaponSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace SELSAREL.InventorySystem
{
    [AddComponentMenu("JU TPS/Third Person System/Additionals/Shop")]
    public class JUShop : MonoBehaviour
    {
        /// <summary>
        /// One grant made when a product is bought. Which fields matter depends on Type: TargetName
        /// names a weapon, item or costume, and ItemReference is matched by item name for
        /// InventoryItem. Amount is clamped to at least 1 when checked and granted, and AutoEquip
        /// is used by item and costume rewards.
        /// </summary>
        [Serializable]
        public class ShopReward
        {
            public enum RewardType
            {
                WeaponAmmo,
                InventoryItem,
                Currency,
                CostumeUnlock
            }

            public RewardType Type;
            /// <summary>
            /// Compared with a weapon's ItemName or GameObject name for ammo and with an item's
            /// names for inventory items; for costume rewards it is passed as the costume key.
            /// </summary>
            public string TargetName = "P226";
            public JUItem ItemReference;
            [Min(1)] public int Amount = 20;
            public bool AutoEquip;
        }

        /// <summary>
        /// A sellable entry with display text, a price and a purchase counter. PurchasedCount is a
        /// serialized field, and TryPurchase raises it on this same instance.
        /// </summary>
        [Serializable]
        public class ShopProduct
        {
            /// <summary>
            /// A MaxPurchaseCount of 0 means unlimited. For example, with MaxPurchaseCount 10 and
            /// PurchasedCount 10, IsSoldOut is true, while a limit of 0 never sells out.
            /// </summary>
            public bool HasPurchaseLimit => MaxPurchaseCount > 0;
            public bool IsSoldOut => HasPurchaseLimit && PurchasedCount >= MaxPurchaseCount;

            /// <summary>
            /// Counter text for UI. It is a fixed placeholder when there is no limit; otherwise 3
            /// purchases of 10 are formatted as 3/10 after the prefix.
            /// </summary>
            public string PurchaseCountText
            {
                get
                {
                    if (!HasPurchaseLimit)
                    {
                        return "購入回数--";
                    }

                    return $"購入回数{PurchasedCount}/{MaxPurchaseCount}";
                }
            }
            /// <summary>
            /// Falls back to ProductId when the list name is null, empty or whitespace.
            /// </summary>
            public string ResolvedListDisplayName
            {
                get
                {
                    if (!string.IsNullOrWhiteSpace(LeftListDisplayName))
                    {
                        return LeftListDisplayName;
                    }

                    return ProductId;
                }
            }

            /// <summary>
            /// Chains the fallbacks: the detail name, then the list name, then ProductId.
            /// </summary>
            public string ResolvedDetailDisplayName
            {
                get
                {
                    if (!string.IsNullOrWhiteSpace(DetailDisplayName))
                    {
                        return DetailDisplayName;
                    }

                    return ResolvedListDisplayName;
                }
            }
            /// <summary>
            /// A display category only; the purchase logic here reads Rewards, not this value.
            /// </summary>
            public enum ProductType
            {
                Ammunition,
                Costume
            }
            [Header("Display")] public ProductType Type;
            public string ProductId = "p226_ammo";
            /// <summary>
            /// FormerlySerializedAs keeps values that were saved under the old DisplayName field.
            /// </summary>
            [FormerlySerializedAs("DisplayName")]
            public string LeftListDisplayName = "P226 Ammo";

            [InspectorName("Right Detail Display Name")]
            [TextArea(1, 3)]
            public string DetailDisplayName;
            [TextArea] public string Description;
            public string BadgeText = "Ammo";
            public Sprite Icon;
            [Min(0)] public int Price = 20;
            [Min(0)] public int MaxPurchaseCount = 10;
            /// <summary>
            /// When set, TryPurchase fails, and GetFailureReason returns its locked message before
            /// it checks for a buyer.
            /// </summary>
            [Header("Purchase")]
            [InspectorName("Lock Purchase Button")]
            [Tooltip("有効にすると、この商品の購入ボタンを無効化します。")]
            public bool PurchaseLocked;
            /// <summary>
            /// Raised only after a successful purchase, and compared against MaxPurchaseCount by
            /// IsSoldOut.
            /// </summary>
            [Min(0)] public int PurchasedCount;
            /// <summary>
            /// A null or empty list makes the product impossible to buy, because CanGrantRewards
            /// rejects it.
            /// </summary>
            [Header("Rewards")]
            public List<ShopReward> Rewards = new List<ShopReward>();
        }

        /// <summary>
        /// The buyer used whenever a caller passes no live override.
        /// </summary>
        [SerializeField] private JUInventory buyerInventory;
        [SerializeField] private List<ShopProduct> products = new List<ShopProduct>();

        /// <summary>
        /// Invoked with the product, which is null when a lookup by id found nothing.
        /// </summary>
        public UnityEvent<ShopProduct> OnPurchaseSucceeded;
        public UnityEvent<ShopProduct> OnPurchaseFailed;

        public JUInventory BuyerInventory { get => buyerInventory; set => buyerInventory = value; }
        public List<ShopProduct> Products => products;

        /// <summary>
        /// Seeds the default catalogue when the component is reset in the editor.
        /// </summary>
        private void Reset()
        {
            EnsureDefaultProducts();
        }

        /// <summary>
        /// Replaces an empty list with the defaults before any purchase can run.
        /// </summary>
        private void Awake()
        {
            EnsureDefaultProducts();
        }

        /// <summary>
        /// Every check runs before currency is spent, so a rejected purchase leaves the buyer's
        /// currency and items unchanged.
        /// </summary>
        public bool TryPurchase(ShopProduct product, JUInventory buyerOverride = null)
        {
            // Unity's implicit bool treats a destroyed object as false, so a destroyed override
            // falls back to the serialized buyer.
            JUInventory buyer = buyerOverride ? buyerOverride : buyerInventory;
            if (!buyer || product == null || product.PurchaseLocked || product.IsSoldOut || !buyer.CanAfford(product.Price) ||
                !CanGrantRewards(product, buyer))
            {
                OnPurchaseFailed?.Invoke(product);
                return false;
            }

            // A false result from SpendCurrency still fails the purchase; nothing has been granted
            // at this point.
            if (!buyer.SpendCurrency(product.Price))
            {
                OnPurchaseFailed?.Invoke(product);
                return false;
            }

            // Rewards are granted and the counter is raised before the event fires, so listeners
            // see the updated PurchasedCount.
            GrantRewards(product, buyer);
            product.PurchasedCount++;
            OnPurchaseSucceeded?.Invoke(product);
            return true;
        }

        /// <summary>
        /// An unknown id yields null, which the main overload reports as a failure.
        /// </summary>
        public bool TryPurchase(string productId, JUInventory buyerOverride = null)
        {
            return TryPurchase(GetProduct(productId), buyerOverride);
        }

        /// <summary>
        /// A linear search that returns the first match. Null entries are skipped, and a later
        /// product with a duplicate id can't be reached by id.
        /// </summary>
        public ShopProduct GetProduct(string productId)
        {
            foreach (ShopProduct product in products)
            {
                if (product != null && product.ProductId == productId)
                {
                    return product;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the message for the first failing condition, or an empty string. Costume
        /// ownership is tested before the sold-out test.
        /// </summary>
        public string GetFailureReason(ShopProduct product, JUInventory buyerOverride = null)
        {
            JUInventory buyer = buyerOverride ? buyerOverride : buyerInventory;
            if (product == null)
            {
                return "商品が設定されていません";
            }

            // A locked product reports its locked message even when no buyer is set.
            if (product.PurchaseLocked)
            {
                return "製品版で解放されます";
            }

            if (!buyer)
            {
                return "購入者インベントリがありません";
            }

            // Tested before IsSoldOut. For a one-time costume bought once (PurchasedCount 1 of 1),
            // the already-unlocked message is shown rather than the limit message.
            if (IsCostumeAlreadyUnlocked(product, buyer))
            {
                return "すでにアンロック済みです";
            }

            if (product.IsSoldOut)
            {
                return "購入上限です";
            }

            if (!buyer.CanAfford(product.Price))
            {
                return "通貨が不足しています";
            }

            if (!CanGrantRewards(product, buyer))
            {
                return "アイテムを受け取れません";
            }

            // An empty string means success for CanPurchase.
            return string.Empty;
        }

        public bool CanPurchase(ShopProduct product, JUInventory buyerOverride = null)
        {
            return string.IsNullOrEmpty(GetFailureReason(product, buyerOverride));
        }

        /// <summary>
        /// True only when the product has at least one costume reward and every costume reward is
        /// already unlocked. A product without costume rewards returns false.
        /// </summary>
        public bool IsCostumeAlreadyUnlocked(ShopProduct product, JUInventory buyerOverride = null)
        {
            JUInventory buyer = buyerOverride ? buyerOverride : buyerInventory;
            if (product == null || !buyer || product.Rewards == null)
            {
                return false;
            }

            bool hasCostumeReward = false;
            foreach (ShopReward reward in product.Rewards)
            {
                if (reward == null || reward.Type != ShopReward.RewardType.CostumeUnlock)
                {
                    continue;
                }

                hasCostumeReward = true;

                // Looked up for each reward; a missing manager counts as not unlocked.
                JUCostumeManager costumeManager = FindCostumeManager(buyer);
                if (!costumeManager || !costumeManager.IsUnlocked(reward.TargetName))
                {
                    return false;
                }
            }

            return hasCostumeReward;
        }

        /// <summary>
        /// A dry run of GrantRewards. It rejects a null or empty list, null entries, and any reward
        /// whose target is missing or can't take the amount. Currency rewards have no case and
        /// pass.
        /// </summary>
        private bool CanGrantRewards(ShopProduct product, JUInventory buyer)
        {
            if (product.Rewards == null || product.Rewards.Count == 0)
            {
                return false;
            }

            foreach (ShopReward reward in product.Rewards)
            {
                if (reward == null)
                {
                    return false;
                }

                switch (reward.Type)
                {
                    case ShopReward.RewardType.WeaponAmmo:
                        // Ammo needs a matching weapon in the buyer's AllItems.
                        if (!FindWeapon(buyer, reward.TargetName))
                        {
                            return false;
                        }
                        break;
                    case ShopReward.RewardType.InventoryItem:
                        JUItem inventoryItem = FindInventoryItem(buyer, reward);
                        // Uses the same clamped amount as GrantInventoryItem, so an Amount of 0 is
                        // checked as 1.
                        if (!inventoryItem || !CanReceiveItem(inventoryItem, Mathf.Max(1, reward.Amount)))
                        {
                            return false;
                        }
                        break;
                    case ShopReward.RewardType.CostumeUnlock:
                        JUCostumeManager costumeManager = FindCostumeManager(buyer);
                        // Rejects unknown costumes and costumes already unlocked, so the same
                        // costume can't be bought twice.
                        if (!costumeManager || !costumeManager.HasCostume(reward.TargetName) ||
                            costumeManager.IsUnlocked(reward.TargetName))
                        {
                            return false;
                        }
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Relies on CanGrantRewards having passed, which means the list is non-empty and has no
        /// null entries.
        /// </summary>
        private void GrantRewards(ShopProduct product, JUInventory buyer)
        {
            foreach (ShopReward reward in product.Rewards)
            {
                switch (reward.Type)
                {
                    case ShopReward.RewardType.WeaponAmmo:
                        Weapon weapon = FindWeapon(buyer, reward.TargetName);
                        if (weapon)
                        {
                            // Adds the clamped amount to TotalBullets; for example, an Amount of
                            // 30 adds 30.
                            weapon.TotalBullets += Mathf.Max(1, reward.Amount);
                        }
                        break;
                    case ShopReward.RewardType.InventoryItem:
                        GrantInventoryItem(buyer, reward);
                        break;
                    case ShopReward.RewardType.Currency:
                        buyer.AddCurrency(Mathf.Max(1, reward.Amount));
                        break;
                    case ShopReward.RewardType.CostumeUnlock:
                        JUCostumeManager costumeManager = FindCostumeManager(buyer);
                        if (costumeManager)
                        {
                            costumeManager.UnlockCostumeFromShop(reward.TargetName, reward.AutoEquip);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Marks the item unlocked, then adds one unit at a time until the amount is reached or the
        /// quantity hits MaxItemQuantity. For example, a locked item at quantity 8 with max 10 and
        /// amount 5 gains 2.
        /// </summary>
        private void GrantInventoryItem(JUInventory buyer, ShopReward reward)
        {
            JUItem item = FindInventoryItem(buyer, reward);
            if (!item)
            {
                return;
            }

            int amount = Mathf.Max(1, reward.Amount);

            // A locked item passed CanReceiveItem whatever its quantity, so the loop below
            // enforces the cap.
            item.Unlocked = true;
            for (int i = 0; i < amount; i++)
            {
                if (item.ItemQuantity >= item.MaxItemQuantity)
                {
                    break;
                }

                item.AddItem();
            }

            // Refreshes the on-body visuals and fires the pick-up event, so listeners react as if
            // the item had been collected.
            buyer.RefreshInBodyItemVisibility();
            buyer.OnPickUpItem.Invoke(item);

            if (reward.AutoEquip)
            {
                // Equipping goes through the inventory's global switch id for this item.
                int switchId = JUInventory.GetGlobalItemSwitchID(item, buyer);
                buyer.EquipItem(switchId);
            }
        }

        /// <summary>
        /// A locked item always passes. An unlocked item must fit: quantity 9, max 10 and amount 2
        /// give 11, which is more than 10, so it fails.
        /// </summary>
        private bool CanReceiveItem(JUItem item, int amount)
        {
            if (!item)
            {
                return false;
            }

            if (!item.Unlocked)
            {
                return true;
            }

            return item.ItemQuantity + amount <= item.MaxItemQuantity;
        }

        /// <summary>
        /// Returns the first Weapon in AllItems whose ItemName or GameObject name equals
        /// weaponName; items that aren't weapons are passed over.
        /// </summary>
        private Weapon FindWeapon(JUInventory buyer, string weaponName)
        {
            if (!buyer || buyer.AllItems == null)
            {
                return null;
            }

            foreach (JUItem item in buyer.AllItems)
            {
                // Skips destroyed weapon entries, which Unity's bool conversion reports as false.
                if (item is Weapon weaponItem && !weaponItem)
                {
                    continue;
                }

                if (item is Weapon foundWeapon && (foundWeapon.ItemName == weaponName || foundWeapon.name == weaponName))
                {
                    return foundWeapon;
                }
            }

            return null;
        }

        /// <summary>
        /// For each item, the ItemReference name is tried before TargetName, so the first item in
        /// list order that matches either one wins.
        /// </summary>
        private JUItem FindInventoryItem(JUInventory buyer, ShopReward reward)
        {
            if (!buyer || buyer.AllItems == null || reward == null)
            {
                return null;
            }

            foreach (JUItem item in buyer.AllItems)
            {
                if (!item)
                {
                    continue;
                }

                if (reward.ItemReference && item.ItemName == reward.ItemReference.ItemName)
                {
                    return item;
                }

                // An empty TargetName turns off name matching, so it can't match items with empty
                // names.
                if (!string.IsNullOrEmpty(reward.TargetName) && (item.ItemName == reward.TargetName || item.name == reward.TargetName))
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Searches the buyer and its children, inactive ones included, then falls back to the
        /// buyer's parents.
        /// </summary>
        private JUCostumeManager FindCostumeManager(JUInventory buyer)
        {
            if (!buyer)
            {
                return null;
            }

            JUCostumeManager chosen = buyer.GetComponentInChildren<JUCostumeManager>(true);
            if (chosen)
            {
                return chosen;
            }

            return buyer.GetComponentInParent<JUCostumeManager>();
        }

        /// <summary>
        /// Fills the list only when it is null or empty, so a catalogue edited in the Inspector is
        /// kept.
        /// </summary>
        private void EnsureDefaultProducts()
        {
            if (products != null && products.Count > 0)
            {
                return;
            }

            // Defaults: one ammo product limited to 10 purchases and two costume products limited
            // to 1 purchase each.
            products = new List<ShopProduct>
            {
                new ShopProduct
                {
                    Type = ShopProduct.ProductType.Ammunition,
                    ProductId = "smg_ammo",
                    LeftListDisplayName = "サブマシンガンの弾薬",
                    Description = "サブマシンガン（UMP）の予備弾薬を補充します。",
                    BadgeText = "弾薬",
                    Price = 100,
                    MaxPurchaseCount = 10,
                    PurchasedCount = 0,
                    Rewards = new List<ShopReward>
                    {
                        new ShopReward
                        {
                            Type = ShopReward.RewardType.WeaponAmmo,
                            TargetName = "UMP",
                            Amount = 30
                        }
                    }
                },
                new ShopProduct
                {
                    Type = ShopProduct.ProductType.Costume,
                    ProductId = "bunny",
                    LeftListDisplayName = "ナッツバニー",
                    Description = "購入すると衣装がアンロックされ、衣装変更画面で使用できるようになります。",
                    BadgeText = "コスチューム",
                    Price = 1000,
                    MaxPurchaseCount = 1,
                    PurchasedCount = 0,
                    Rewards = new List<ShopReward>
                    {
                        new ShopReward
                        {
                            Type = ShopReward.RewardType.CostumeUnlock,
                            TargetName = "bunny",
                            Amount = 1,
                            AutoEquip = false
                        }
                    }
                },
                new ShopProduct
                {
                    Type = ShopProduct.ProductType.Costume,
                    ProductId = "maid",
                    LeftListDisplayName = "モーモーメイド",
                    Description = "購入すると衣装がアンロックされ、衣装変更画面で使用できるようになります。",
                    BadgeText = "コスチューム",
                    Price = 1000,
                    MaxPurchaseCount = 1,
                    PurchasedCount = 0,
                    Rewards = new List<ShopReward>
                    {
                        new ShopReward
                        {
                            Type = ShopReward.RewardType.CostumeUnlock,
                            TargetName = "maid",
                            Amount = 1,
                            AutoEquip = false
                        }
                    }
                }
            };
        }
    }
}
