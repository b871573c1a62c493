/*
 * Tests the sample scene's inventory, pickups, drop tables, currency, ammo reloads, pickup
 * notifications, inventory drop area, stage enemy counter, ambush trigger, AI pausing and
 * explosive target. Each test calls Start() first. It then moves the player's transform, simulates
 * keys, mouse buttons, frames and seconds, and asserts on components it finds in the scene. Small
 * helpers resolve the player's JUInventory, look up items by name, list dropped pickups and build
 * a bullet that does not move. The figures the tests rely on are a starting balance of 1000, 300
 * per currency pickup and a medkit that counts as full at 3.
 */
using System.Linq;
using LANSATIA;
using LANSATIA.CharacterSystem.AI;
using SELSAREL.Gameplay.Scenary;
using SELSAREL.InteractionSystem;
using SELSAREL.InventorySystem;
using SELSAREL.InventorySystem.UI;
using SELSAREL.ItemSystem;
using SELSAREL.UI;
using SELSAREL.Utilities;
using SELSAREL.WeaponSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class InventoryTests : SceneTest
    {
        /// <summary>
        /// Expression-bodied, so the component is looked up again on every access and follows
        /// whatever Player the current test has.
        /// </summary>
        static JUInventory Inventory => Player.GetComponent<JUInventory>();

        /// <summary>
        /// First throws when no item of type T carries that name, so a misspelt item fails the test
        /// at the lookup instead of as a later null reference.
        /// </summary>
        static T Item<T>(string name) where T : JUItem => Inventory.AllItems.OfType<T>().First(i => i.ItemName == name);

        /// <summary>
        /// Unity's FindObjectsOfType skips inactive objects, so pickups that are hidden or already
        /// destroyed are not counted.
        /// </summary>
        static JUDroppedPickup[] Pickups() => Object.FindObjectsOfType<JUDroppedPickup>();

        /// <summary>Walks the player to the pickup and presses the pickup key.</summary>
        static void PickUp(GameObject pickup)
        {
            // Standing exactly on the pickup and letting a frame pass is what makes it the
            // inventory's ItemToPickUp before F is pressed, as PlayerPicksUpCurrencyAmmoAndItems
            // asserts.
            Player.transform.position = pickup.transform.position;
            Frames(1);
            Press(KeyCode.F);
        }

        /// <summary>
        /// Speed 0 and a kinematic body keep the bullet where it is placed, so its small collider
        /// overlaps whatever sits at that point. Owner decides whose shot it is: an enemy-owned
        /// bullet is expected to leave the explosive target standing.
        /// </summary>
        static GameObject Shoot(Vector3 at, GameObject owner)
        {
            var go = new GameObject("Bullet") { tag = "Bullet" };
            go.transform.position = at;
            go.AddComponent<Rigidbody>().isKinematic = true;
            go.AddComponent<SphereCollider>().radius = 0.1f;
            var bullet = go.AddComponent<Bullet>();
            bullet.Speed = 0f;
            bullet.Owner = owner;
            return go;
        }

        [Fact]
        public void EnemyDeathDropsItsTableAsPickups()
        {
            Start();
            GameObject enemy = GameObject.Find("Training Enemy");
            var table = enemy.GetComponent<JUEnemyDropTable>();
            GameObject coin = EngineHost.CreatePrefab("Coin Model");
            // MinDrops equal to MaxDrops fixes this entry at exactly 2 coins. The expected total
            // of 4 is these two plus the one currency and one UMP ammo pickup that the later
            // assertions find.
            table.Drops.Add(new JUEnemyDropTable.DropEntry { DropModelPrefab = coin, RewardType = JUDroppedPickup.PickupRewardType.Currency, MinDrops = 2, MaxDrops = 2 });
            int spawned = 0;
            table.OnDropObjectSpawned.AddListener(_ => spawned++);

            // 500 damage is expected to kill the enemy, and that death produces the drops.
            enemy.GetComponent<JUHealth>().DoDamage(500f);
            Frames(1);

            Assert.Equal(4, spawned);
            // Only pickups within 1 unit of the enemy are counted, so pickups placed elsewhere in
            // the scene don't change the result.
            JUDroppedPickup[] drops = Pickups().Where(p => (p.transform.position - enemy.transform.position).magnitude < 1f).ToArray();
            Assert.Equal(4, drops.Length);
            JUDroppedPickup currency = drops.Single(p => p.name == "Dropped Currency");
            // The currency amount is rolled, so either 100 or 200 is accepted.
            Assert.True(currency.Amount == 100 || currency.Amount == 200);
            Assert.Equal("UMP", drops.Single(p => p.name == "Dropped WeaponAmmo").TargetName);
            Assert.Equal(2, drops.Count(p => p.name.StartsWith("Coin Model")));

            // A second death call does not drop again.
            table.Drop();
            Assert.Equal(4, spawned);
        }

        [Fact]
        public void DestructibleDropTableDropsOnce()
        {
            Start();
            var table = GameObject.Find("Explosive Target").GetComponent<JUDestructibleDropTable>();
            int drops = 0;
            table.OnDrop.AddListener(() => drops++);

            // Two direct Drop calls must raise OnDrop once. Single below would also throw if a
            // second currency pickup had been spawned.
            table.Drop();
            table.Drop();

            Assert.Equal(1, drops);
            JUDroppedPickup pickup = Pickups().Single(p => p.name == "Dropped Currency");
            Assert.Equal(100, pickup.Amount);
            Assert.Equal(JUDroppedPickup.PickupRewardType.Currency, pickup.RewardType);
        }

        [Fact]
        public void PlayerPicksUpCurrencyAmmoAndItems()
        {
            Start();
            Weapon ump = Item<Weapon>("UMP");
            JUItem medkit = Item<JUItem>("Medkit");
            int changedTo = -1;
            // changedTo starts at -1, so an event that is never raised fails the assertion at
            // 1300.
            Inventory.OnCurrencyChanged += total => changedTo = total;

            GameObject currency = GameObject.Find("Currency Pickup");
            Player.transform.position = currency.transform.position;
            Frames(1);
            Assert.Same(currency.GetComponent<JUDroppedPickup>(), Inventory.ItemToPickUp);
            Press(KeyCode.F);
            // 1000 at start plus the pickup's 300 gives 1300.
            Assert.Equal(1300, Inventory.Currency);
            Assert.Equal(1300, changedTo);
            // Unity's overloaded == treats a destroyed object as null, so this checks that
            // collecting the pickup destroyed it.
            Assert.True(currency == null);

            PickUp(GameObject.Find("UMP Ammo Pickup"));
            // The notification test shows this pickup as x60, and 180 is the UMP reserve after
            // those rounds are added.
            Assert.Equal(180, ump.TotalBullets);

            PickUp(GameObject.Find("Medkit Pickup"));
            Assert.Equal(2, medkit.ItemQuantity);
            // With all three pickups collected nothing is left in range, so the selection is
            // cleared.
            Assert.Null(Inventory.ItemToPickUp);
        }

        [Fact]
        public void FullItemOrMissingWeaponIsRefusedAndStays()
        {
            Start();
            // At quantity 3 the medkit counts as full, so the pickup is refused and stays in the
            // world.
            Item<JUItem>("Medkit").ItemQuantity = 3;
            GameObject medkit = GameObject.Find("Medkit Pickup");
            PickUp(medkit);
            Assert.True(medkit != null);
            Assert.Equal(3, Item<JUItem>("Medkit").ItemQuantity);

            var railgun = medkit.GetComponent<JUDroppedPickup>();
            // The same pickup is reconfigured as ammo for "Railgun", a weapon the inventory lacks.
            // TryCollect returns false and, a frame later, the object still exists.
            railgun.Configure(JUDroppedPickup.PickupRewardType.WeaponAmmo, "Railgun", null, 10, false);
            Assert.False(railgun.TryCollect(Inventory));
            Frames(1);
            Assert.True(medkit != null);

            // A locked item is unlocked and, with AutoEquip, put in hand.
            var benelli = medkit.GetComponent<JUDroppedPickup>();
            // The last argument of true puts the weapon in hand, which is checked against its
            // ItemSwitchID.
            benelli.Configure(JUDroppedPickup.PickupRewardType.InventoryItem, "Benelli M4", null, 1, true);
            Assert.True(benelli.TryCollect(Inventory));
            Assert.True(Item<Weapon>("Benelli M4").Unlocked);
            Assert.Equal(Item<Weapon>("Benelli M4").ItemSwitchID, Inventory.CurrentRightHandItemID);
        }

        [Fact]
        public void FCollectsACoinNextToAFullMedkitDrop()
        {
            Start();
            Item<JUItem>("Medkit").ItemQuantity = 3;
            GameObject medkit = GameObject.Find("Medkit Pickup");
            // A currency pickup 0.5 units from the full medkit must still be collected by the F
            // press, and the medkit must stay.
            GameObject.Find("Currency Pickup").transform.position = medkit.transform.position + new Vector3(0.5f, 0f, 0f);
            PickUp(medkit);
            Assert.Equal(1300, Inventory.Currency);
            Assert.True(medkit != null);
        }

        [Fact]
        public void InventorySpendsOnlyWhatItHas()
        {
            Start();
            int events = 0;
            Inventory.OnCurrencyChanged += _ => events++;

            // An amount above the balance and a negative amount are both rejected, and neither
            // changes the balance of 1000.
            Assert.False(Inventory.SpendCurrency(1001));
            Assert.False(Inventory.SpendCurrency(-5));
            Assert.Equal(1000, Inventory.Currency);
            Assert.True(Inventory.SpendCurrency(400));
            // Adding zero raises no event, so events counts only the successful 400 spend (1000 -
            // 400 = 600).
            Inventory.AddCurrency(0);
            Assert.Equal(600, Inventory.Currency);
            Assert.Equal(1, events);

            // A locked weapon can't be held; -1 empties the hand.
            Inventory.SwitchToItem(Item<Weapon>("SNIPER M82").ItemSwitchID, true);
            Assert.Equal(-1, Inventory.CurrentRightHandItemID);
            // EquipItem takes the global switch id from GetGlobalItemSwitchID, while
            // CurrentRightHandItemID is compared against the item's own ItemSwitchID.
            Inventory.EquipItem(JUInventory.GetGlobalItemSwitchID(Item<Weapon>("P226"), Inventory));
            Assert.Equal(Item<Weapon>("P226").ItemSwitchID, Inventory.CurrentRightHandItemID);
            // The locked sniper's object stays inactive after the failed switch.
            Assert.False(Item<Weapon>("SNIPER M82").gameObject.activeSelf);
        }

        [Fact]
        public void PickupNotificationsShowNameAmountAndTotalThenFade()
        {
            Start();
            PickUp(GameObject.Find("UMP Ammo Pickup"));
            PickUp(GameObject.Find("Currency Pickup"));

            var ui = Find<JUPickupNotificationUI>();
            Text[] texts = ui.GetComponentsInChildren<Text>();
            // The notice shows the name of the ammo's weapon, the amount with an x prefix, the
            // total with a thousands separator and the +300 change.
            Assert.Contains(texts, t => t.name == "Item Name" && t.text == "UMP");
            Assert.Contains(texts, t => t.name == "Amount" && t.text == "x60");
            Assert.Contains(texts, t => t.name == "Currency Total" && t.text == "所持通貨 ◆ 1,300");
            Assert.Contains(texts, t => t.name == "Currency Delta" && t.text == "+300");

            // After four seconds every notice row and the currency panel must be gone.
            Seconds(4f);
            Assert.DoesNotContain(ui.GetComponentsInChildren<Transform>(), t => t.name.StartsWith("Pickup Notice"));
            // Unity's implicit bool conversion on GameObject is false for null, so this asserts
            // that no active panel of that name is found.
            Assert.False(GameObject.Find("Currency Pickup Panel"));
        }

        [Fact]
        public void AmmoRuleKeepsOnlyThePlayersReserve()
        {
            Start();
            Weapon ump = Item<Weapon>("UMP");
            // With an empty magazine, holding fire for a frame must spawn no bullet.
            ump.BulletsAmounts = 0;
            EngineHost.SetMouseButton(0, true);
            Frames(1);
            Assert.Null(GameObject.Find("Bullet(Clone)"));
            EngineHost.SetMouseButton(0, false);
            // R reloads the empty UMP to a full 30, with 120 left in reserve.
            Press(KeyCode.R);
            Assert.Equal(30, ump.BulletsAmounts);
            Assert.Equal(120, ump.TotalBullets);

            // The gun is owned by the training enemy, not the player. From 10 rounds its reload
            // ends at 30 with 70 in reserve.
            var enemyGun = new GameObject("Enemy Gun").AddComponent<Weapon>();
            enemyGun.Owner = GameObject.Find("Training Enemy");
            enemyGun.BulletsAmounts = 10;
            enemyGun.Reload();
            Assert.Equal(30, enemyGun.BulletsAmounts);
            Assert.Equal(70, enemyGun.TotalBullets);

            // Unity's Destroy takes effect at the end of the frame, hence the frame before
            // reloading. Without the JUSceneAmmoRule a reserve of 20 fills only 20 of the magazine
            // and leaves 0.
            Object.Destroy(Find<JUSceneAmmoRule>().gameObject);
            Frames(1);
            ump.BulletsAmounts = 0;
            ump.TotalBullets = 20;
            ump.Reload();
            Assert.Equal(20, ump.BulletsAmounts);
            Assert.Equal(0, ump.TotalBullets);
        }

        [Fact]
        public void DroppingASlotOnTheDropAreaDropsItsItem()
        {
            Start();
            Press(KeyCode.I);
            Assert.True(Find<InventoryUIManager>().IsOpened);
            GameObject dropArea = GameObject.Find("Drop Area");
            InventorySlotUI slot = GameObject.Find("Slot 1").GetComponent<InventorySlotUI>();
            Assert.Equal("1", slot.ItemQuantityText.text);

            // Dropping the slot's icon on the drop area drops the P226: it becomes locked, its
            // quantity text is emptied and its icon is hidden.
            Assert.True(EngineHost.Drop(dropArea, slot.ItemIconImage.gameObject));
            Weapon p226 = Item<Weapon>("P226");
            Assert.False(p226.Unlocked);
            Assert.Equal("", slot.ItemQuantityText.text);
            Assert.False(slot.ItemIconImage.enabled);

            // Picked up again, the item shows in its slot again.
            PickUp(Pickups().Single(p => p.TargetName == "P226").gameObject);
            Assert.True(p226.Unlocked);
            // Closing and reopening the screen makes the slot show the regained item again.
            Press(KeyCode.I);
            Press(KeyCode.I);
            Assert.Equal("1", slot.ItemQuantityText.text);

            // An empty slot has nothing to drop.
            int before = Pickups().Length;
            EngineHost.Drop(dropArea, GameObject.Find("Empty Slot"));
            Frames(1);
            Assert.Equal(before, Pickups().Length);
        }

        [Fact]
        public void EnemyCounterCountsDownInAStage()
        {
            // The stage scene is registered before Start so that it can be loaded by name below.
            Example.Scenes.RegisterStageScene();
            Start();
            // The starting scene has no counter. It appears only once Stage01 is loaded.
            Assert.Null(Find<JUEnemyCounterUI>());
            SceneManager.LoadScene("Stage01");
            Frames(2);

            Assert.NotNull(Find<JUEnemyCounterUI>());
            Text text = Object.FindObjectsOfType<Text>().First(t => t.name == "Enemy Counter Text");
            // The count of 3 sits inside a rich-text size tag between the two Japanese words.
            Assert.Equal("残敵数<size=30>3</size>体", text.text);

            JUHealth[] enemies = GameObject.FindGameObjectsWithTag("Enemy").Select(e => e.GetComponent<JUHealth>()).ToArray();
            enemies[0].Kill();
            // The test waits a second before each check of the counter text.
            Seconds(1f);
            Assert.Equal("残敵数<size=30>2</size>体", text.text);

            // A tagged root whose health sits on a child, put away when killed, counts as dead.
            var root = new GameObject("Tagged Enemy Root") { tag = "Enemy" };
            var body = new GameObject("Body");
            body.transform.SetParent(root.transform, false);
            JUHealth bodyHealth = body.AddComponent<JUHealth>();
            // The new root raises the count from 2 back to 3, because its health sits on the child
            // Body.
            Seconds(1f);
            Assert.Equal("残敵数<size=30>3</size>体", text.text);
            bodyHealth.Kill();
            // After the body is killed, the root is deactivated, and from then on it no longer
            // counts.
            root.SetActive(false);

            enemies[1].Kill();
            enemies[2].Kill();
            Seconds(1f);
            // Once no enemy is left, the text switches from the count to the cleared message.
            Assert.Equal("殲滅完了", text.text);
        }

        [Fact]
        public void AStageLoadedBesideAnotherKeepsItsEnemyCounterInItself()
        {
            Example.Scenes.RegisterStageScene();
            Start();
            // Stage01 is loaded additively, so the starting scene stays loaded beside it.
            SceneManager.LoadScene("Stage01", LoadSceneMode.Additive);
            Frames(2);

            var counter = Find<JUEnemyCounterUI>();
            // The counter must live in Stage01, not in the scene that was already loaded.
            Assert.Equal("Stage01", counter.gameObject.scene.name);
            Text text = Object.FindObjectsOfType<Text>().First(t => t.name == "Enemy Counter Text");
            // Comparing the scene of the text's root shows that the counter's UI was built in the
            // same scene as the counter.
            Assert.Equal(counter.gameObject.scene, text.transform.root.gameObject.scene);
        }

        [Fact]
        public void TriggerWakesHiddenZombiesOnceAimedAtThePlayer()
        {
            Start();
            // Passing true includes inactive objects. Both zombies start hidden.
            JU_AI_Zombie[] zombies = Object.FindObjectsOfType<JU_AI_Zombie>(true);
            Assert.Equal(2, zombies.Length);
            Assert.All(zombies, z => Assert.False(z.gameObject.activeSelf));

            var trigger = Find<JUOneShotActivationTrigger>();
            int activations = 0;
            trigger.OnActivated.AddListener(() => activations++);
            Player.transform.position = trigger.transform.position;
            Frames(2);

            Assert.True(trigger.HasActivated);
            // After firing, the trigger's collider is disabled.
            Assert.False(trigger.GetComponent<Collider>().enabled);
            Collider playerCollider = Player.GetComponent<Collider>();
            Assert.All(zombies, z =>
            {
                Assert.True(z.gameObject.activeSelf);
                Assert.Same(playerCollider, z.OverrideTarget);
                Assert.Same(playerCollider, z.CurrentTarget);
                Assert.Equal(JU_AI_Zombie.ZombieState.Chasing, z.CurrentState);
                // Each woken zombie targets the player's collider, is chasing, and has its field
                // of view widened to 180 degrees.
                Assert.Equal(180f, z.FieldOfView.Angle);
            });

            // Zombies chase the player.
            Player.transform.position = new Vector3(-10f, 0f, 0f);
            // Movement is measured only along z: half a second later the first zombie's z must be
            // lower.
            float before = zombies[0].transform.position.z;
            Seconds(0.5f);
            Assert.Equal(JU_AI_Zombie.ZombieState.Chasing, zombies[0].CurrentState);
            Assert.True(zombies[0].transform.position.z < before);

            // Hidden again, they stay hidden: the trigger and Activate() fire only once.
            foreach (JU_AI_Zombie zombie in zombies) zombie.gameObject.SetActive(false);
            trigger.Activate();
            Assert.All(zombies, z => Assert.False(z.gameObject.activeSelf));
            // activations stays at 1, so the direct Activate() call raised no second event.
            Assert.Equal(1, activations);
        }

        [Fact]
        public void PauseScopeFreezesAndRestoresEachAI()
        {
            Start();
            // Activating the trigger first makes the zombies active, which FindObjectsOfType needs
            // in order to return them.
            Find<JUOneShotActivationTrigger>().Activate();
            JU_AI_Zombie[] zombies = Object.FindObjectsOfType<JU_AI_Zombie>();
            // The second zombie is given a non-default state (no movement, animator speed 1.5) so
            // the test can check that each AI gets back its own values.
            zombies[1].MoveEnabled = false;
            zombies[1].Character.anim.speed = 1.5f;

            JUAIPauseScope.BeginPause();
            // Pauses nest: after two BeginPause calls, one EndPause leaves the AIs frozen and the
            // second restores them.
            JUAIPauseScope.BeginPause();
            Assert.All(zombies, z =>
            {
                Assert.False(z.enabled);
                Assert.False(z.MoveEnabled);
                Assert.Equal(0f, z.Character.anim.speed);
            });

            JUAIPauseScope.EndPause();
            Assert.False(zombies[0].enabled);

            JUAIPauseScope.EndPause();
            Assert.True(zombies[0].enabled && zombies[0].MoveEnabled);
            Assert.Equal(1f, zombies[0].Character.anim.speed);
            Assert.True(zombies[1].enabled);
            Assert.False(zombies[1].MoveEnabled);
            // The second zombie gets back MoveEnabled false and speed 1.5, not the 1 and true of
            // the first one.
            Assert.Equal(1.5f, zombies[1].Character.anim.speed);

            // An unmatched EndPause is ignored: the next BeginPause still freezes.
            JUAIPauseScope.EndPause();
            JUAIPauseScope.BeginPause();
            Assert.False(zombies[0].enabled);
            JUAIPauseScope.EndPause();
            Assert.True(zombies[0].enabled);
        }

        [Fact]
        public void PlayerBulletExplodesTargetDamagingOnlyEnemies()
        {
            Start();
            GameObject target = GameObject.Find("Explosive Target");
            JUHealth enemy = GameObject.Find("Training Enemy").GetComponent<JUHealth>();
            JUHealth crate = GameObject.Find("Wooden Crate").GetComponent<JUHealth>();
            JUHealth player = Player.GetComponent<JUHealth>();

            // An enemy-owned bullet at the target leaves the target standing.
            Shoot(target.transform.position, GameObject.Find("Training Enemy"));
            Frames(2);
            Assert.True(target != null);

            // A trigger with nothing to damage lets the bullet through.
            GameObject through = Shoot(GameObject.Find("Ambush Trigger").transform.position, Player);
            Frames(2);
            Assert.True(through != null);

            // Protection 10: the player's first bullet leaves 10 of 50, the second explodes it.
            Player.transform.position = new Vector3(20f, 0f, 15f);
            // The shots are fired through CombatTests.Fire from the player's new position.
            CombatTests.Fire();
            Assert.Equal(10f, target.GetComponent<JUSimpleExplosiveTarget>().Health);
            CombatTests.Fire();

            // The explosion destroys the target and kills the enemy, but leaves the crate and the
            // player at full health. It also drops the target's 100 currency, as in
            // DestructibleDropTableDropsOnce.
            Assert.True(target == null);
            Assert.True(enemy.IsDead);
            Assert.Equal(crate.MaxHealth, crate.Health);
            Assert.Equal(player.MaxHealth, player.Health);
            Assert.Contains(Pickups(), p => p.name == "Dropped Currency" && p.Amount == 100);
        }
    }
}
