using LANSATIA;
using LANSATIA.CharacterSystem.AI;
using SELSAREL;
using SELSAREL.Gameplay.Scenary;
using SELSAREL.InteractionSystem;
using SELSAREL.InventorySystem;
using SELSAREL.InventorySystem.UI;
using SELSAREL.ItemSystem;
using SELSAREL.Utilities;
using SELSAREL.WeaponSystem;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>The player's inventory: currency, the four weapons (UMP and P226 owned, the
        /// Benelli M4 and the SNIPER M82 still locked) firing one bullet prefab, and a stack of
        /// medkits; the UMP in hand.</summary>
        static partial void AddInventoryToPlayer(GameObject player)
        {
            var items = new GameObject("Items");
            items.transform.SetParent(player.transform, false);
            GameObject bullet = EngineHost.CreatePrefab("Bullet");
            bullet.tag = "Bullet";
            bullet.AddComponent<Rigidbody>().isKinematic = true;
            bullet.AddComponent<SphereCollider>().radius = 0.25f;
            bullet.AddComponent<Bullet>().Speed = 30f;
            AddWeapon(items.transform, "UMP", true, 30, 120).BulletPrefab = bullet;
            AddWeapon(items.transform, "P226", true, 12, 48).BulletPrefab = bullet;
            AddWeapon(items.transform, "Benelli M4", false, 8, 32).BulletPrefab = bullet;
            AddWeapon(items.transform, "SNIPER M82", false, 5, 20).BulletPrefab = bullet;
            var medkit = new GameObject("Medkit").AddComponent<JUItem>();
            medkit.transform.SetParent(items.transform, false);
            medkit.ItemName = "Medkit";
            medkit.Unlocked = true;
            medkit.ItemQuantity = 1;
            medkit.MaxItemQuantity = 3;

            var inventory = player.AddComponent<JUInventory>();
            inventory.Currency = 1000;
            inventory.CurrentRightHandItemID = 0;
        }

        static Weapon AddWeapon(Transform parent, string name, bool unlocked, int magazine, int reserve)
        {
            var weapon = new GameObject(name).AddComponent<Weapon>();
            weapon.transform.SetParent(parent, false);
            weapon.ItemName = name;
            weapon.Unlocked = unlocked;
            weapon.ItemQuantity = unlocked ? 1 : 0;
            weapon.BulletsPerMagazine = magazine;
            weapon.BulletsAmounts = magazine;
            weapon.TotalBullets = reserve;
            return weapon;
        }

        /// <summary>The scene's ammo rule (free reserve for the player), pickups to walk to, an
        /// explosive target beside an enemy and a crate, hidden zombies woken by a one-shot trigger
        /// (no enemies in the Hub), and the inventory screen.</summary>
        static partial void AddInventoryParts(GameObject player)
        {
            new GameObject("Scene Ammo Rule").AddComponent<JUSceneAmmoRule>().InfinitePlayerReserveAmmo = true;

            AddPickup("Currency Pickup", new Vector3(0f, 0f, 6f), JUDroppedPickup.PickupRewardType.Currency, JUDroppedPickup.WeaponAmmoType.Custom, "Currency", 250);
            AddPickup("UMP Ammo Pickup", new Vector3(3f, 0f, 6f), JUDroppedPickup.PickupRewardType.WeaponAmmo, JUDroppedPickup.WeaponAmmoType.UMP, "", 60);
            AddPickup("Medkit Pickup", new Vector3(6f, 0f, 6f), JUDroppedPickup.PickupRewardType.InventoryItem, JUDroppedPickup.WeaponAmmoType.Custom, "Medkit", 1);
            AddPickup("Flashlight Pickup", new Vector3(-6f, 0f, -6f), JUDroppedPickup.PickupRewardType.InventoryItem, JUDroppedPickup.WeaponAmmoType.Custom, "Flashlight", 1);

            // Protection 10 leaves a bullet hit 40 of its 50 health. The blast (radius 5) reaches
            // the enemy and the crate, not the player.
            GameObject target = CreateObject("Explosive Target", new Vector3(20f, 0f, 20f));
            Inspector.Set(target.AddComponent<JUSimpleExplosiveTarget>(), "protection", 10f);
            target.AddComponent<JUDestructibleDropTable>().Drops.Add(new JUDestructibleDropTable.DropEntry
            {
                RewardType = JUDroppedPickup.PickupRewardType.Currency, TargetName = "Currency", MinAmount = 100, MaxAmount = 100
            });
            if (!buildingHub) CreateEnemy("Training Enemy", new Vector3(22f, 0f, 20f), false);
            CreateObject("Wooden Crate", new Vector3(18f, 0f, 20f)).AddComponent<JUHealth>();

            var zombies = new GameObject("Ambush Zombies");
            zombies.transform.position = new Vector3(-10f, 0f, 20f);
            for (int i = 0; i < 2 && !buildingHub; i++)
            {
                CreateEnemy("Ambush Zombie " + i, new Vector3(-10f + 2f * i, 0f, 24f), true).transform.SetParent(zombies.transform, true);
            }

            var trigger = CreateObject("Ambush Trigger", new Vector3(-10f, 0f, 14f), 1.5f, true).AddComponent<JUOneShotActivationTrigger>();
            trigger.ActivateChildrenOfRoot = true;
            trigger.EnemiesRoot = zombies.transform;
            AddInventoryScreen();
        }

        /// <summary>The inventory screen (I opens it) with its slots and drop area.</summary>
        static void AddInventoryScreen()
        {
            Canvas canvas = CreateCanvas("Inventory UI");
            var manager = canvas.gameObject.AddComponent<InventoryUIManager>();
            var screen = new GameObject("Inventory Screen", typeof(RectTransform));
            screen.transform.SetParent(canvas.transform, false);
            manager.InventoryScreen = screen;
            for (int i = 0; i < 5; i++)
            {
                var slot = AddUI<InventorySlotUI>("Slot " + i, screen.transform, new Vector2(80f, 80f));
                slot.ItemIDToDraw = i;
                slot.ItemIconImage = AddUI<Image>("Icon", slot.transform, new Vector2(64f, 64f));
                slot.ItemQuantityText = AddUI<Text>("Quantity", slot.transform, new Vector2(64f, 20f));
            }

            AddUI<InventorySlotUI>("Empty Slot", screen.transform, new Vector2(80f, 80f));
            AddUI<Image>("Drop Area", screen.transform, new Vector2(300f, 300f)).gameObject.AddComponent<DropArea>();
        }

        static JUDroppedPickup AddPickup(string name, Vector3 position, JUDroppedPickup.PickupRewardType type, JUDroppedPickup.WeaponAmmoType ammo, string target, int amount)
        {
            var pickup = CreateObject(name, position, 0.35f).AddComponent<JUDroppedPickup>();
            pickup.Configure(type, ammo, target, null, amount, false);
            return pickup;
        }

        /// <summary>An "Enemy"-tagged enemy (a zombie if asked) with health, an animated character, a
        /// navmesh agent and a drop table (a currency drop and UMP ammo).</summary>
        static GameObject CreateEnemy(string name, Vector3 position, bool zombie)
        {
            GameObject enemy = CreateObject(name, position);
            enemy.tag = "Enemy";
            enemy.AddComponent<JUHealth>();
            enemy.AddComponent<Animator>();
            enemy.AddComponent<JUCharacterController>().UseDefaultControllerInput = false;
            enemy.AddComponent<NavMeshAgent>();
            if (zombie)
            {
                enemy.AddComponent<JU_AI_Zombie>();
            }

            var drops = enemy.AddComponent<JUEnemyDropTable>();
            drops.Drops.Add(new JUEnemyDropTable.DropEntry
            {
                RewardType = JUDroppedPickup.PickupRewardType.Currency, TargetName = "Currency", MinAmount = 100, MaxAmount = 200
            });
            drops.Drops.Add(new JUEnemyDropTable.DropEntry
            {
                RewardType = JUDroppedPickup.PickupRewardType.WeaponAmmo, AmmoType = JUDroppedPickup.WeaponAmmoType.UMP, MinAmount = 30, MaxAmount = 30
            });
            return enemy;
        }

        /// <summary>Registers "Stage01": the player with the following camera, the event system and
        /// the inventory screen, three "Enemy"-tagged zombies with drop tables and, past them, the
        /// return to SampleScene; the enemy counter creates itself when the stage loads.</summary>
        public static void RegisterStageScene()
        {
            EngineHost.RegisterScene("Stage01", BuildStageScene);
        }

        static void BuildStageScene()
        {
            GameObject player = CreatePlayer();
            AddCameraAndEventSystem(player);
            AddInventoryScreen();
            for (int i = 0; i < 3; i++)
            {
                CreateEnemy("Stage Zombie " + i, new Vector3(-6f + 6f * i, 0f, 30f), true);
            }

            // The return keeps JUSceneTransitionInteractable's defaults (SampleScene, 拠点に戻りますか？); a spawn
            // mode other than None lets the JUTitleStartSpawnPoint there place the player.
            GameObject back = CreateObject("Battle Return", new Vector3(0f, 0f, 45f), 1f, true);
            Inspector.Set(back.AddComponent<JUSceneTransitionInteractable>(), "destinationSpawnMode", JUSceneTransitionInteractable.DestinationSpawnMode.NamedSpawnPoint);
        }
    }
}
