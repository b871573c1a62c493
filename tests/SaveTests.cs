/*
 * Checks that the player's state survives scene loads and new runs: currency, items, ammo,
 * equipped items, costumes, custom strings and a picked-up holdable item. Each test changes the
 * player through the SceneTest host loop. It then either loads a scene through the loading screen,
 * so the outgoing player saves and the incoming one restores, or calls NewRun to start again on
 * the same PlayerPrefs file. Persistence settings must be registered through PersistenceSettings
 * before Start builds SampleScene.
 */
using System.Linq;
using Example;
using LANSATIA.SaveLoad;
using SELSAREL.CostumeSystem;
using SELSAREL.InventorySystem;
using SELSAREL.ItemSystem;
using SELSAREL.SceneManagement;
using SELSAREL.WeaponSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>The player's state persistence and the saved holdable item, through SampleScene and
    /// the scene loads that follow.</summary>
    public class SaveTests : SceneTest
    {
        /// <summary>
        /// PlayerPrefs key holding the default state as JSON; the auto-save test parses it back and
        /// the clear tests expect it gone.
        /// </summary>
        const string StateKey = "JU_PLAYER_STATE_default";

        /// <summary>
        /// These helpers look the object up again on every use, because a scene load or new run
        /// replaces the player.
        /// </summary>
        static JUInventory Inventory => Player.GetComponent<JUInventory>();

        static JUPlayerStatePersistence Persistence => Player.GetComponent<JUPlayerStatePersistence>();

        static JUCostumeManager Costumes => Find<JUCostumeManager>();

        /// <summary>
        /// First throws if no inventory item has that name, so a misspelt name fails the test at
        /// once.
        /// </summary>
        static JUItem Item(string name) => Inventory.AllItems.First(i => i.ItemName == name);

        static Weapon Gun(string name) => (Weapon)Item(name);

        /// <summary>
        /// Find also searches inactive objects, so the flashlight is found while it is still locked
        /// and hidden.
        /// </summary>
        static GeneralHoldableObject Flashlight => Find<GeneralHoldableObject>();

        /// <summary>Builds SampleScene with the player's persistence set as a scene file would set it.</summary>
        static void PersistenceSettings(params (string field, object value)[] fields)
        {
            // Called after Scenes.RegisterAll, this builder is the one used for SampleScene; each
            // field is set by name on the new player's persistence right after the scene is built.
            EngineHost.RegisterScene("SampleScene", () =>
            {
                Scenes.BuildSampleScene();
                foreach (var (field, value) in fields)
                    Inspector.Set(GameObject.FindGameObjectWithTag("Player").GetComponent<JUPlayerStatePersistence>(), field, value);
            });
        }

        /// <summary>Loads the scene through the loading screen and lets the new player restore itself.</summary>
        static void LoadThroughLoadingScreen(string scene)
        {
            Assert.True(JULoadingScreen.LoadScene(scene, LoadSceneMode.Single, null, null));
            // Waits at most 120 frames; the next assert fails if loading timed out or ended in
            // another scene.
            for (int i = 0; i < 120 && JULoadingScreen.IsLoading; i++) Frames(1);
            Assert.Equal(scene, SceneManager.GetActiveScene().name);
            // Two more frames let the new player restore the saved state before the test reads it.
            Frames(2);
        }

        /// <summary>Ends this run and starts a new one of the program on the same PlayerPrefs file.</summary>
        void NewRun(params (string field, object value)[] fields)
        {
            // Reset ends the old run, and the same PlayerPrefsPath carries over only what was
            // written to PlayerPrefs, as the test without PlayerPrefs shows by starting again from
            // 1000.
            EngineHost.Reset();
            EngineHost.EchoLog = false;
            EngineHost.PlayerPrefsPath = PrefsPath;
            Scenes.RegisterAll();
            PersistenceSettings(fields);
            Start();
            Frames(2);
        }

        [Fact]
        public void ASceneLoadKeepsCurrencyItemsAmmoEquippedItemsAndCostume()
        {
            Start();
            // The player starts with 1000, so spending 250 leaves the 750 checked after the load.
            Assert.True(Inventory.SpendCurrency(250));
            Item("Benelli M4").Unlocked = true;
            Item("Medkit").ItemQuantity = 3;
            Gun("UMP").BulletsAmounts = 7;
            Gun("UMP").TotalBullets = 40;
            Gun("P226").InfiniteAmmo = true;
            Inventory.SwitchToItem(Item("Benelli M4").ItemSwitchID, true);
            // The second argument also equips hada, which the load must keep equipped.
            Assert.True(Costumes.UnlockCostume("hada", true));

            // The old player saves as it is disabled by the unload; the Hub's player restores it.
            LoadThroughLoadingScreen("Hub");

            Assert.Equal(750, Inventory.Currency);
            Assert.True(Item("Benelli M4").Unlocked);
            Assert.True(Item("Benelli M4").gameObject.activeSelf);
            Assert.Equal(3, Item("Medkit").ItemQuantity);
            Assert.Equal(7, Gun("UMP").BulletsAmounts);
            Assert.Equal(40, Gun("UMP").TotalBullets);
            Assert.True(Gun("P226").InfiniteAmmo);
            Assert.Equal(Item("Benelli M4").ItemSwitchID, Inventory.CurrentRightHandItemID);
            Assert.Equal("hada", Costumes.EquippedCostumeId);

            // A later item that shares the medkit's switch id keeps its own saved state.
            var ration = new GameObject("Ration").AddComponent<JUItem>();
            ration.ItemName = "Ration";
            ration.transform.SetParent(Item("Medkit").transform.parent, false);
            // After SetupItems rescans, saving, lowering the medkit to 1 and loading must bring
            // back 3, so the ration does not take the medkit's saved entry.
            Inventory.SetupItems();
            Persistence.SaveNow();
            Item("Medkit").ItemQuantity = 1;
            Persistence.LoadNow();
            Assert.True(Item("Medkit").Unlocked);
            Assert.Equal(3, Item("Medkit").ItemQuantity);
        }

        [Fact]
        public void TheAutoSaveStoresTheStateEverySecond()
        {
            Start();
            Inventory.AddCurrency(5);
            // Nothing is stored yet: the auto-save has not reached its one-second mark.
            Assert.False(PlayerStateStore.TryGet("default", out _));

            Seconds(1.1f);

            Assert.True(PlayerStateStore.TryGet("default", out JUPlayerStatePersistence.PlayerState state));
            Assert.Equal(1005, state.Currency);
            // The starting 1000 plus 5 gives 1005; the state holds four weapons and the medkit and
            // flashlight as plain items, in that order.
            Assert.Equal(4, state.Weapons.Count);
            Assert.Equal(new[] { "Medkit", "Flashlight" }, state.Items.Select(i => i.ItemName));
            Assert.Equal(1005, JsonUtility.FromJson<JUPlayerStatePersistence.PlayerState>(PlayerPrefs.GetString(StateKey)).Currency);
        }

        [Fact]
        public void CurrencySpentInOneRunIsStillSpentInTheNext()
        {
            Start();
            // The bunny costume costs the whole 1000, so the balance is 0 before and after the new
            // run.
            BuyAtTheShopStand("bunny");
            Assert.Equal(0, Inventory.Currency);

            NewRun();

            Assert.Equal(0, Inventory.Currency);
        }

        [Fact]
        public void WithoutPlayerPrefsANewRunStartsFromTheScene()
        {
            // With persistToPlayerPrefs off, SaveNow keeps the 1234 only in memory, which the new
            // run lacks, so it starts from the scene's 1000 again.
            PersistenceSettings(("persistToPlayerPrefs", false));
            Start();
            Inventory.AddCurrency(234);
            Persistence.SaveNow();

            NewRun(("persistToPlayerPrefs", false));

            Assert.Equal(1000, Inventory.Currency);
        }

        [Fact]
        public void SavedValuesOutOfRangeAreClampedOnRestore()
        {
            // Every value is out of range; restore clamps currency to 0, nine medkits to 3, 99
            // magazine bullets to 30 and the negative total to 0.
            var state = new JUPlayerStatePersistence.PlayerState { Currency = -5 };
            state.Items.Add(new JUPlayerStatePersistence.ItemState { ItemName = "Medkit", SwitchId = -1, Unlocked = true, Quantity = 9 });
            state.Weapons.Add(new JUPlayerStatePersistence.WeaponState { ItemName = "UMP", Unlocked = true, Quantity = 1, BulletsInMagazine = 99, TotalBullets = -1 });
            PlayerPrefs.SetString(StateKey, JsonUtility.ToJson(state));
            PlayerPrefs.Save();

            Start();
            Frames(1);

            Assert.Equal(0, Inventory.Currency);
            Assert.Equal(3, Item("Medkit").ItemQuantity);
            Assert.Equal(30, Gun("UMP").BulletsAmounts);
            Assert.Equal(0, Gun("UMP").TotalBullets);
        }

        [Fact]
        public void ClearStateForgetsTheStoreAndThePlayerPrefs()
        {
            PlayerPrefs.SetString("JU_PREVIEW_EQUIPPED_COSTUME_default", "bodysuit");
            Start();
            Persistence.SetCustomString("note", "kept");
            Persistence.SaveNow();
            Assert.True(PlayerPrefs.HasKey(StateKey));

            // ClearState drops the in-memory entry, the state key, the preview costume key and the
            // custom strings.
            Persistence.ClearState();

            Assert.False(PlayerStateStore.TryGet("default", out _));
            Assert.False(PlayerPrefs.HasKey(StateKey));
            Assert.False(PlayerPrefs.HasKey("JU_PREVIEW_EQUIPPED_COSTUME_default"));
            Assert.Equal("gone", Persistence.GetCustomString("note", "gone"));
        }

        [Fact]
        public void ClearStateOnStartForgetsTheLastRun()
        {
            Start();
            Inventory.AddCurrency(500);
            Persistence.SaveNow();

            // clearStateOnStart makes the new run drop the saved 1500: it starts from 1000 and the
            // state key is deleted.
            NewRun(("clearStateOnStart", true));

            Assert.Equal(1000, Inventory.Currency);
            Assert.False(PlayerPrefs.HasKey(StateKey));
        }

        [Fact]
        public void ThePreviewCostumeKeysMergeIntoTheRestoredCostume()
        {
            Start();
            Assert.True(Costumes.EquipCostume("bodysuit"));
            // The preview keys hold unlocked ids separated by a double bar and one equipped id;
            // the next restoring player reads them.
            PlayerPrefs.SetString("JU_PREVIEW_UNLOCKED_COSTUMES_default", "hada||bunny");
            PlayerPrefs.SetString("JU_PREVIEW_EQUIPPED_COSTUME_default", "unknown");

            LoadThroughLoadingScreen("Hub");

            // An unknown preview id keeps the restored costume; a shop costume never bought stays locked.
            Assert.Equal("bodysuit", Costumes.EquippedCostumeId);
            Assert.True(Costumes.IsUnlocked("hada"));
            Assert.False(Costumes.IsUnlocked("bunny"));

            PlayerPrefs.SetString("JU_PREVIEW_EQUIPPED_COSTUME_default", "hada");
            LoadThroughLoadingScreen("SampleScene");

            Assert.Equal("hada", Costumes.EquippedCostumeId);

            // A locked preview id falls back to the default costume; the unlocked ones stay unlocked.
            PlayerPrefs.SetString("JU_PREVIEW_EQUIPPED_COSTUME_default", "bunny");
            LoadThroughLoadingScreen("Hub");

            // bunny was never bought, so its preview id is refused and costume_a, the default,
            // replaces the restored costume.
            Assert.Equal("costume_a", Costumes.EquippedCostumeId);
            Assert.True(Costumes.IsUnlocked("hada"));
        }

        [Fact]
        public void CustomStringsStayWithTheState()
        {
            Start();
            Assert.Equal("none", Persistence.GetCustomString("stage", "none"));
            Persistence.SetCustomString("stage", "Stage01");
            // An empty key is ignored, so the store ends with the single stage entry.
            Persistence.SetCustomString("", "ignored");
            Persistence.SaveNow();
            // Changed after SaveNow, yet the plain load still brings back Stage02, so the unload
            // saves again.
            Persistence.SetCustomString("stage", "Stage02");

            SceneManager.LoadScene("Hub");
            Frames(3);

            Assert.Equal("Stage02", Persistence.GetCustomString("stage"));
            Assert.Equal("none", Persistence.GetCustomString("", "none"));
            Assert.Single(PlayerStateStore.GetOrCreate("default").CustomStrings);
        }

        [Fact]
        public void APickedUpFlashlightIsStillUnlockedInANewRun()
        {
            Start();
            Assert.False(Flashlight.Unlocked);
            Player.transform.position = GameObject.Find("Flashlight Pickup").transform.position;
            Frames(1);
            Press(KeyCode.F);
            Assert.True(Flashlight.gameObject.activeSelf);

            NewRun();

            Assert.True(Flashlight.Unlocked);
            Assert.True(Flashlight.gameObject.activeSelf);
            // The flashlight also keeps its own PlayerPrefs entry, keyed by its path under the
            // player, apart from StateKey.
            Assert.Contains("\"Unlocked\":true", PlayerPrefs.GetString("JU_SAVE_ITEM_Player/Items/Flashlight"));
        }
    }
}
