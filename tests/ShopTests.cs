/*
 * Covers the costume manager, the shop's purchase rules and the shop screen, each test starting
 * SampleScene with the player holding 1000 currency. CostumeTests equip and unlock by id and check
 * which child of CostumeRoot shows and which events fire. ShopTests call JUShop directly: a
 * purchase spends the price and gives every reward, while a refusal changes nothing and reports a
 * reason. ShopScreenTests open the shop by its stand or in code and buy through the generated
 * panel, checking that movement, camera and cursor are taken while it is open and given back on
 * closing.
 */
using System.Collections.Generic;
using System.Linq;
using SELSAREL;
using SELSAREL.CostumeSystem;
using SELSAREL.InventorySystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class CostumeTests : SceneTest
    {
        /// <summary>
        /// Looks the object up by child name, which can differ from the id: costume_a is the child
        /// Costume A.
        /// </summary>
        static GameObject CostumeObject(string name) =>
            Find<JUCostumeManager>().CostumeRoot.Find(name).gameObject;

        [Fact]
        public void CostumesComeFromCostumeRootAndOnlyTheEquippedOneShows()
        {
            Start();
            var costumes = Find<JUCostumeManager>();
            // Ids come in CostumeRoot order; costume_a is equipped at start and only its object is
            // active.
            Assert.Equal(new[] { "costume_a", "bodysuit", "bunny", "maid", "hada" }, costumes.Costumes.Select(c => c.CostumeId));
            Assert.Equal("costume_a", costumes.EquippedCostumeId);
            Assert.True(CostumeObject("Costume A").activeSelf);
            Assert.False(CostumeObject("bodysuit").activeSelf);

            var equipped = new List<string>();
            costumes.CostumeEquipped += c => equipped.Add(c.CostumeId);
            // Setting grounding on bodysuit before equipping shows that equipping passes its 0.05
            // sole height offset on to JUFootPlacement.
            costumes.Costumes[1].EnableFootwearGrounding = true;
            costumes.Costumes[1].SoleHeightOffset = 0.05f;
            Assert.True(costumes.EquipCostume("bodysuit"));
            // The event fires once, for bodysuit, and of all names in Scenes.CostumeNames only
            // bodysuit's object stays active.
            Assert.Equal(new[] { "bodysuit" }, equipped);
            Assert.Equal(new[] { "bodysuit" }, Example.Scenes.CostumeNames.Where(n => CostumeObject(n).activeSelf));
            Assert.Equal(0.05f, Find<JUFootPlacement>().SoleHeightOffset);
        }

        [Fact]
        public void ALockedOrUnknownCostumeIsRefused()
        {
            Start();
            var costumes = Find<JUCostumeManager>();
            var equipped = new List<string>();
            costumes.CostumeEquipped += c => equipped.Add(c.CostumeId);

            // hada exists but is locked and swimsuit is no costume at all; all four calls fail
            // without firing the event or changing what shows.
            Assert.False(costumes.IsUnlocked("hada"));
            Assert.False(costumes.EquipCostume("hada"));
            Assert.False(costumes.EquipCostume("swimsuit"));
            Assert.False(costumes.UnlockCostume("swimsuit"));
            Assert.Empty(equipped);
            Assert.Equal("costume_a", costumes.EquippedCostumeId);
            Assert.True(CostumeObject("Costume A").activeSelf);
        }

        [Fact]
        public void AShopCostumeUnlocksOnlyAfterItsPurchaseWhichPlayerPrefsRemember()
        {
            Start();
            var costumes = Find<JUCostumeManager>();
            // bunny is a shop costume: the plain unlock refuses it and only UnlockCostumeFromShop
            // works, here also equipping it.
            Assert.False(costumes.UnlockCostume("bunny"));
            Assert.False(costumes.EquipCostume("bunny"));

            var unlocked = new List<string>();
            costumes.CostumeUnlocked += c => unlocked.Add(c.CostumeId);
            Assert.True(costumes.UnlockCostumeFromShop("bunny", true));
            Assert.Equal(new[] { "bunny" }, unlocked);
            Assert.Equal("bunny", costumes.EquippedCostumeId);
            // The purchase is recorded as 1 under a per-costume PlayerPrefs key, while maid stays
            // locked.
            Assert.Equal(1, PlayerPrefs.GetInt("JU_SHOP_COSTUME_PURCHASED_bunny"));
            Assert.False(costumes.IsUnlocked("maid"));

            // A plain reload builds a new manager that still sees bunny unlocked from the record.
            SceneManager.LoadScene("SampleScene");
            Frames(2);
            costumes = Find<JUCostumeManager>();
            Assert.True(costumes.IsUnlocked("bunny"));
            Assert.Equal("bunny", costumes.EquippedCostumeId); // the player's state persistence brings the equipped costume back

            // Clearing the records deletes the key and relocks bunny, and the plain unlock still
            // refuses it.
            costumes.ClearShopPurchaseRecords();
            Assert.False(costumes.IsUnlocked("bunny"));
            Assert.False(PlayerPrefs.HasKey("JU_SHOP_COSTUME_PURCHASED_bunny"));
            Assert.False(costumes.UnlockCostume("bunny"));
        }
    }
}

namespace Tests
{
    public class ShopTests : SceneTest
    {
        static JUShop Shop => Find<JUShop>();
        static JUInventory Buyer => Player.GetComponent<JUInventory>();
        /// <summary>
        /// OfType skips items of other types before matching the name; First throws if none match.
        /// </summary>
        static T Item<T>(string name) where T : SELSAREL.ItemSystem.JUItem => Buyer.AllItems.OfType<T>().First(i => i.ItemName == name);

        static JUShop.ShopProduct AddProduct(string id, int price, params JUShop.ShopReward[] rewards)
        {
            // Added products join the scene's shop list and are bought by id like the built-in
            // ones.
            var product = new JUShop.ShopProduct { ProductId = id, Price = price, Rewards = rewards.ToList() };
            Shop.Products.Add(product);
            return product;
        }

        [Fact]
        public void APurchaseSpendsThePriceAndGivesItsRewards()
        {
            Start();
            var succeeded = new List<string>();
            Shop.OnPurchaseSucceeded.AddListener(p => succeeded.Add(p.ProductId));
            var picked = new List<string>();
            Buyer.OnPickUpItem += i => picked.Add(i.ItemName);
            var ump = Item<SELSAREL.WeaponSystem.Weapon>("UMP");
            // smg_ammo adds 30 to this total for a price of 100, leaving 900.
            int bullets = ump.TotalBullets;

            Assert.True(Shop.TryPurchase("smg_ammo", Buyer));
            Assert.Equal(bullets + 30, ump.TotalBullets);
            Assert.Equal(900, Buyer.Currency);
            Assert.Equal(1, Shop.GetProduct("smg_ammo").PurchasedCount);

            var benelli = Item<SELSAREL.WeaponSystem.Weapon>("Benelli M4");
            // Price 50 and a reward of 200 take the balance from 900 to 1050; AutoEquip puts the
            // Benelli in the right hand, with quantity 1, and OnPickUpItem reports it once.
            AddProduct("benelli_pack", 50,
                new JUShop.ShopReward { Type = JUShop.ShopReward.RewardType.InventoryItem, TargetName = "Benelli M4", Amount = 1, AutoEquip = true },
                new JUShop.ShopReward { Type = JUShop.ShopReward.RewardType.Currency, Amount = 200 });
            Assert.True(Shop.TryPurchase("benelli_pack", Buyer));
            Assert.True(benelli.Unlocked);
            Assert.Equal(1, benelli.ItemQuantity);
            Assert.Equal(benelli.ItemSwitchID, Buyer.CurrentRightHandItemID);
            Assert.Equal(new[] { "Benelli M4" }, picked);
            Assert.Equal(1050, Buyer.Currency);

            // bunny costs 1000, leaving 50; the success event lists the three products in purchase
            // order.
            Assert.True(Shop.TryPurchase("bunny", Buyer));
            Assert.Equal(50, Buyer.Currency);
            Assert.True(Player.GetComponentInChildren<JUCostumeManager>().IsUnlocked("bunny"));
            Assert.Equal(new[] { "smg_ammo", "benelli_pack", "bunny" }, succeeded);
        }

        [Fact]
        public void ARefusedPurchaseChangesNothingAndSaysWhy()
        {
            Start();
            var failed = new List<string>();
            Shop.OnPurchaseFailed.AddListener(p => failed.Add(p?.ProductId));
            var ump = Item<SELSAREL.WeaponSystem.Weapon>("UMP");
            var medkit = Item<SELSAREL.ItemSystem.JUItem>("Medkit");
            int bullets = ump.TotalBullets;
            var ammo = Shop.GetProduct("smg_ammo");

            // One refusal: the reason matches, both CanPurchase and TryPurchase refuse, and the
            // count, the 1000 balance, UMP bullets, single medkit and last failure event are as
            // before.
            void Refused(JUShop.ShopProduct product, string reason)
            {
                int count = product.PurchasedCount;
                Assert.Equal(reason, Shop.GetFailureReason(product, Buyer));
                Assert.False(Shop.CanPurchase(product, Buyer));
                Assert.False(Shop.TryPurchase(product, Buyer));
                Assert.Equal(count, product.PurchasedCount);
                Assert.Equal(1000, Buyer.Currency);
                Assert.Equal(bullets, ump.TotalBullets);
                Assert.Equal(1, medkit.ItemQuantity);
                Assert.Equal(product.ProductId, failed.Last());
            }

            // Three refusals of smg_ammo, each undone before the next: locked, sold out at 10 of
            // 10, and a price of 1001 against the 1000 held.
            ammo.PurchaseLocked = true;
            Refused(ammo, "製品版で解放されます");
            ammo.PurchaseLocked = false;
            ammo.PurchasedCount = ammo.MaxPurchaseCount;
            Assert.True(ammo.IsSoldOut);
            Assert.Equal("購入回数10/10", ammo.PurchaseCountText);
            Refused(ammo, "購入上限です");
            ammo.PurchasedCount = 0;
            ammo.Price = 1001;
            Refused(ammo, "通貨が不足しています");

            // Products whose rewards cannot be given share one reason: ammo for M9, an empty
            // reward list and an unknown costume id.
            Refused(AddProduct("m9_ammo", 10, new JUShop.ShopReward { Type = JUShop.ShopReward.RewardType.WeaponAmmo, TargetName = "M9" }), "アイテムを受け取れません");
            // One ungivable reward refuses the whole product: the currency reward of 5 is not
            // paid, since the balance stays 1000.
            Refused(AddProduct("medkits", 10,
                new JUShop.ShopReward { Type = JUShop.ShopReward.RewardType.Currency, Amount = 5 },
                new JUShop.ShopReward { Type = JUShop.ShopReward.RewardType.InventoryItem, TargetName = "Medkit", Amount = 3 }), "アイテムを受け取れません");
            Refused(AddProduct("nothing", 10), "アイテムを受け取れません");
            Refused(AddProduct("swimsuit", 10, new JUShop.ShopReward { Type = JUShop.ShopReward.RewardType.CostumeUnlock, TargetName = "swimsuit" }), "アイテムを受け取れません");

            // maid unlocked outside the shop is then refused as already unlocked.
            Player.GetComponentInChildren<JUCostumeManager>().UnlockCostumeFromShop("maid");
            Refused(Shop.GetProduct("maid"), "すでにアンロック済みです");
            // Without a buyer inventory bunny gets its own reason; an unknown id and a null
            // product also fail.
            Assert.Equal("購入者インベントリがありません", Shop.GetFailureReason(Shop.GetProduct("bunny")));
            Assert.False(Shop.TryPurchase("bunny"));
            Assert.False(Shop.TryPurchase("unknown", Buyer));
            Assert.Equal("商品が設定されていません", Shop.GetFailureReason(null, Buyer));
        }
    }
}

namespace Tests
{
    public class ShopScreenTests : SceneTest
    {
        static JUInventory Buyer => Player.GetComponent<JUInventory>();
        static JUCharacterController Controller => Player.GetComponent<JUCharacterController>();
        /// <summary>
        /// Text and Click resolve product rows and detail parts under this generated panel.
        /// </summary>
        static Transform Panel => Find<SELSAREL.InventorySystem.UI.JUShopUI>().transform.Find("Generated Shop Canvas/Shop Screen/Shop Panel");
        static string Text(string path) => Panel.Find(path).GetComponent<UnityEngine.UI.Text>().text;
        static bool Click(string path) => EngineHost.Click(Panel.Find(path).gameObject);

        [Fact]
        public void TheStandOpensTheShopWhereTheSelectedProductIsBought()
        {
            Start();
            var ui = Find<SELSAREL.InventorySystem.UI.JUShopUI>();
            Assert.False(ui.IsOpen);
            CursorLockMode lockBefore = Cursor.lockState;
            bool visibleBefore = Cursor.visible;

            Interact("Shop Stand");
            // Opening marks the blocking UI state, stops movement and the third-person camera, and
            // frees and shows the cursor.
            Assert.True(ui.IsOpen);
            Assert.True(SELSAREL.InventorySystem.UI.JUShopUI.IsAnyShopOpen);
            Assert.True(SELSAREL.UI.JUBlockingUIState.IsAnyOpen);
            Assert.False(Controller.CanMove);
            Assert.False(Find<SELSAREL.CameraSystems.TPSCameraController>().enabled);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.True(Cursor.visible);
            Assert.Equal("所持通貨  1,000", Text("Header/Currency"));
            Transform rows = Panel.Find("ProductListPanel/Products");
            // One row per product, named by product id, in shop order; prices show thousands
            // separators.
            Assert.Equal(new[] { "smg_ammo", "bunny", "maid" }, Enumerable.Range(0, rows.childCount).Select(i => rows.GetChild(i).name));
            Assert.Equal("ナッツバニー", Text("ProductListPanel/Products/bunny/NameBackground/Name"));
            Assert.Equal("1,000", Text("ProductListPanel/Products/bunny/Price"));
            Assert.Equal("100", Text("ProductListPanel/Products/smg_ammo/Price"));

            // Clicking a row fills the detail panel; buying bunny for 1000 leaves 0 and unlocks
            // the costume.
            Assert.True(Click("ProductListPanel/Products/bunny"));
            Assert.Equal("ナッツバニー", Text("ProductDetailPanel/ProductName"));
            Assert.Equal("購入回数0/1", Text("ProductDetailPanel/PurchaseState"));
            Assert.True(Click("ProductDetailPanel/PurchaseButton"));
            Assert.Equal("購入しました", Text("ProductListPanel/Feedback"));
            Assert.Equal(0, Buyer.Currency);
            Assert.True(Player.GetComponentInChildren<JUCostumeManager>().IsUnlocked("bunny"));
            // Read after a second of frames, the header shows 0 and the bought costume's button no
            // longer responds.
            Seconds(1f);
            Assert.Equal("所持通貨  0", Text("Header/Currency"));
            Assert.Equal("アンロック済み", Text("ProductDetailPanel/PurchaseState"));
            Assert.Equal("購入済み", Text("ProductDetailPanel/PurchaseButton/Text"));
            Assert.False(Panel.Find("ProductDetailPanel/PurchaseButton").GetComponent<UnityEngine.UI.Button>().interactable);

            // The balance drops after the screen last looked: the purchase is refused with its reason.
            Buyer.AddCurrency(150);
            // At 150 the screen sees enough for smg_ammo at 100; spending 100 behind it leaves 50,
            // so the click is refused with the currency reason and the count stays 0.
            Frames(1);
            Assert.True(Click("ProductListPanel/Products/smg_ammo"));
            Buyer.SpendCurrency(100);
            Assert.True(Click("ProductDetailPanel/PurchaseButton"));
            Assert.Equal("通貨が不足しています", Text("ProductListPanel/Feedback"));
            Assert.Equal(50, Buyer.Currency);
            Assert.Equal(0, Find<JUShop>().GetProduct("smg_ammo").PurchasedCount);

            // Escape closes the shop and restores movement, camera and the cursor state saved
            // before opening.
            Press(KeyCode.Escape);
            Assert.False(ui.IsOpen);
            Assert.False(SELSAREL.InventorySystem.UI.JUShopUI.IsAnyShopOpen);
            Assert.True(Controller.CanMove);
            Assert.True(Find<SELSAREL.CameraSystems.TPSCameraController>().enabled);
            Assert.Equal(lockBefore, Cursor.lockState);
            Assert.Equal(visibleBefore, Cursor.visible);

            // Opened again while open, it still gives the camera and the cursor back on closing.
            Interact("Shop Stand");
            // A second OpenShop on the open shop returns true, and one Escape still restores the
            // state from before the first opening.
            Assert.True(ui.OpenShop());
            Press(KeyCode.Escape);
            Assert.True(Controller.CanMove);
            Assert.True(Find<SELSAREL.CameraSystems.TPSCameraController>().enabled);
            Assert.Equal(lockBefore, Cursor.lockState);
            Assert.Equal(visibleBefore, Cursor.visible);
        }

        [Fact]
        public void AHandBuiltShopScreenBuysThroughItsPurchaseButton()
        {
            Start();
            var screen = new GameObject("Hand-Built Shop Screen", typeof(RectTransform));
            var rows = Example.Scenes.AddUI<RectTransform>("Rows", screen.transform, new Vector2(300f, 200f));
            var purchase = Example.Scenes.AddUI<UnityEngine.UI.Image>("Buy", screen.transform, new Vector2(100f, 40f)).gameObject.AddComponent<UnityEngine.UI.Button>();
            var host = new GameObject("Hand-Built Shop");
            // The host stays inactive while screen, rows root and button are set by name, so the
            // shop UI starts up only once they are in place.
            host.SetActive(false);
            var ui = host.AddComponent<SELSAREL.InventorySystem.UI.JUShopUI>();
            Example.Inspector.Set(ui, "shopScreen", screen);
            Example.Inspector.Set(ui, "productsRoot", rows);
            Example.Inspector.Set(ui, "purchaseButton", purchase);
            host.SetActive(true);

            Assert.True(ui.OpenShop());
            // With no row clicked, the purchase buys smg_ammo, the first product, for 100.
            Assert.True(EngineHost.Click(purchase.gameObject));
            Assert.Equal(900, Buyer.Currency);
            Assert.Equal(1, Find<JUShop>().GetProduct("smg_ammo").PurchasedCount);
        }

        [Fact]
        public void ALockedProductKeepsItsButtonShut()
        {
            Start();
            // Locking maid makes its button show the locked label and refuse clicks, leaving no
            // feedback, spending or unlock.
            Find<JUShop>().GetProduct("maid").PurchaseLocked = true;
            Interact("Shop Stand");
            Assert.True(Click("ProductListPanel/Products/maid"));
            Assert.Equal("【製品版で解放されます】", Text("ProductDetailPanel/PurchaseButton/Text"));
            Assert.False(Panel.Find("ProductDetailPanel/PurchaseButton").GetComponent<UnityEngine.UI.Button>().interactable);
            Click("ProductDetailPanel/PurchaseButton");
            Assert.Equal("", Text("ProductListPanel/Feedback"));
            Assert.Equal(1000, Buyer.Currency);
            Assert.False(Player.GetComponentInChildren<JUCostumeManager>().IsUnlocked("maid"));
        }

        [Fact]
        public void NothingOpensWhileAnotherShopTheSortieOrTheInventoryScreenIsOpen()
        {
            EngineHost.RegisterScene("Stage01", Example.Scenes.BuildSampleScene);
            Start();
            var stand = Find<JUShopInteractable>();
            var ui = Find<SELSAREL.InventorySystem.UI.JUShopUI>();
            // The stand accepts interaction only while no shop, sortie screen or inventory screen
            // is open.
            Assert.True(stand.CanInteract(null));

            Interact("Shop Stand");
            Assert.False(stand.CanInteract(null));
            Press(KeyCode.Escape);

            Interact("Sortie Board");
            Assert.True(SELSAREL.SceneManagement.JUSortieUI.IsAnySortieOpen);
            Assert.False(stand.CanInteract(null));
            // With the sortie screen open, interacting with the stand does not open the shop.
            Interact("Shop Stand");
            Assert.False(ui.IsOpen);
            Press(KeyCode.Escape);
            Assert.False(SELSAREL.SceneManagement.JUSortieUI.IsAnySortieOpen);

            Press(KeyCode.I);
            Assert.True(Find<SELSAREL.InventorySystem.UI.InventoryUIManager>().IsOpened);
            Assert.False(stand.CanInteract(null));
            Assert.False(ui.OpenShop());
            Assert.False(ui.IsOpen);
        }
    }
}
