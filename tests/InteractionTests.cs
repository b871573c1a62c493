/*
 * Drives the interactables in SampleScene and the scenes it leads to, using simulated keys and
 * clicks. The player is placed beside an object by name, E opens its confirm dialog, and the Yes
 * or No buttons are clicked by name. The checks cover what an open dialog holds back (movement,
 * camera, cursor, input module, AI, pausing, damage) and gives back on closing. Scene loads go
 * through JULoadingScreen and are waited on with WaitForLoad. The sortie board tests add a stage
 * selection screen that spends the player's inventory currency.
 */
using LANSATIA;
using LANSATIA.CharacterSystem.AI;
using SELSAREL;
using SELSAREL.CameraSystems;
using SELSAREL.InteractionSystem;
using SELSAREL.InventorySystem;
using SELSAREL.InventorySystem.UI;
using SELSAREL.SceneManagement;
using SELSAREL.TitleMenu;
using SELSAREL.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The interaction system, the healing station, the scene transition and the loading screen, through SampleScene.</summary>
    public class InteractionTests : SceneTest
    {
        static IHealth Health => Player.GetComponent<IHealth>();

        static JUCharacterController Controller => Player.GetComponent<JUCharacterController>();

        /// <summary>
        /// Places the player 1.2 m along x from the named object, within its reach; GameObject.Find
        /// needs the object to exist and be active.
        /// </summary>
        static void StandBy(string objectName) => Player.transform.position = GameObject.Find(objectName).transform.position + new Vector3(1.2f, 0f, 0f);

        /// <summary>
        /// Returns the host's click result; most tests assert it to show the button was found and
        /// could be clicked.
        /// </summary>
        static bool Click(string objectName) => EngineHost.Click(GameObject.Find(objectName));

        /// <summary>
        /// A canvas counts as open only when it exists and holds a Button; both lookups go by name.
        /// </summary>
        static bool IsOpen(string canvasName) => GameObject.Find(canvasName) != null && GameObject.Find(canvasName).GetComponentInChildren<Button>() != null;

        static string ActiveScene => SceneManager.GetActiveScene().name;

        /// <summary>
        /// Steps one frame at a time for at most 120 frames and stops as soon as loading ends; it
        /// does not fail on timeout itself, so the asserts after it catch a load that never
        /// finished.
        /// </summary>
        static void WaitForLoad()
        {
            for (int i = 0; i < 120 && JULoadingScreen.IsLoading; i++) Frames(1);
        }

        /// <summary>
        /// Adds an AI character at z 30 and returns its AI component, so tests can read whether the
        /// dialog paused it.
        /// </summary>
        static JU_AI_Zombie AddZombie()
        {
            var zombie = new GameObject("Zombie");
            zombie.transform.position = new Vector3(0f, 0f, 30f);
            zombie.AddComponent<JUCharacterController>();
            return zombie.AddComponent<JU_AI_Zombie>();
        }

        /// <summary>
        /// Canvas names used with IsOpen to tell which dialog E opened.
        /// </summary>
        const string HealCanvas = "JU Healing Confirm Canvas";
        const string GateCanvas = "JU Scene Transition Confirm Canvas";

        [Fact]
        public void HealingStation_YesHealsTheWoundedPlayerWhileTheDialogHoldsEverything()
        {
            Start();
            JU_AI_Zombie zombie = AddZombie();
            var station = Find<JUHealingInteractable>();
            bool healed = false;
            station.OnHealed.AddListener(() => healed = true);
            // The player is wounded so the station offers healing.
            Health.DoDamage(40f);
            StandBy("Healing Station");
            Press(KeyCode.E);

            // While the dialog is open, player input and damage are off, the zombie is paused, the
            // cursor is free and visible, and the camera and standalone input module are disabled.
            Assert.Equal("体力を回復しますか？", GameObject.Find("Message").GetComponent<Text>().text);
            Assert.True(JUBlockingUIState.IsAnyOpen);
            Assert.False(Controller.UseDefaultControllerInput);
            Assert.True(Health.IsInvencible);
            Assert.False(zombie.enabled);
            Assert.False(zombie.MoveEnabled);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.True(Cursor.visible);
            Assert.False(Find<TPSCameraController>().enabled);
            Assert.False(Find<StandaloneInputModule>().enabled);

            // Yes heals to MaxHealth, raises OnHealed, plays the Heal clip at a point and gives
            // back damage and AI.
            Assert.True(Click("Yes Button"));
            Assert.Equal(Health.MaxHealth, Health.Health);
            Assert.True(healed);
            Assert.Contains(AudioSource.ClipsPlayedAtPoint, clip => clip.name == "Heal");
            Assert.False(Health.IsInvencible);
            Assert.True(zombie.enabled);
            // The station is removed by the next frame, since Unity destroys objects at the end of
            // a frame.
            Frames(1);
            Assert.Null(Find<JUHealingInteractable>());
        }

        [Fact]
        public void HealingStation_NoClosesAndGivesEverythingBack()
        {
            Start();
            JU_AI_Zombie zombie = AddZombie();
            var station = Find<JUHealingInteractable>();
            bool canceled = false;
            station.OnCanceled.AddListener(() => canceled = true);
            Health.DoDamage(40f);
            StandBy("Healing Station");
            Press(KeyCode.E);

            // No heals nothing, leaving 60, and gives back input, damage, AI, cursor lock, camera
            // and the standalone module.
            Assert.True(Click("No Button"));
            Assert.True(canceled);
            Assert.Equal(60f, Health.Health);
            Assert.False(JUBlockingUIState.IsAnyOpen);
            Assert.True(Controller.UseDefaultControllerInput);
            Assert.False(Health.IsInvencible);
            Assert.True(zombie.enabled);
            Assert.True(zombie.MoveEnabled);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.False(Cursor.visible);
            Assert.True(Find<TPSCameraController>().enabled);
            Assert.True(Find<StandaloneInputModule>().enabled);
            Frames(1);
            // The station stays after a cancel, and no Input System UI module was added in place
            // of the standalone one.
            Assert.NotNull(Find<JUHealingInteractable>());
            Assert.Null(Find<UnityEngine.InputSystem.UI.InputSystemUIInputModule>());
        }

        [Fact]
        public void HealingStation_AddAmountHealsOnlyTheSetAmount()
        {
            Start();
            var station = Find<JUHealingInteractable>();
            // In AddAmount mode only healthToAdd is given: 60 + 15 = 75.
            Example.Inspector.Set(station, "healMode", JUHealingInteractable.HealMode.AddAmount);
            Example.Inspector.Set(station, "healthToAdd", 15f);
            Health.DoDamage(40f);
            StandBy("Healing Station");
            Press(KeyCode.E);
            Click("Yes Button");

            Assert.Equal(75f, Health.Health);
        }

        [Fact]
        public void HealingStation_IsNotOfferedAtFullHealthOrToTheDead()
        {
            Start();
            // At full health, and again once dead, E opens no dialog and nothing blocks.
            StandBy("Healing Station");
            Press(KeyCode.E);
            Assert.False(IsOpen(HealCanvas));

            Health.Kill();
            Press(KeyCode.E);
            Assert.False(IsOpen(HealCanvas));
            Assert.False(JUBlockingUIState.IsAnyOpen);
        }

        [Fact]
        public void InteractionSystem_StartsTheNearestInReachAndNothingUnderAnOpenScreen()
        {
            Start();
            // From the spawn point the station is out of reach, so E does nothing even though the
            // player is wounded.
            Health.DoDamage(40f);
            Press(KeyCode.E);
            Assert.False(IsOpen(HealCanvas));

            var screen = new GameObject("Open Screen");
            // Any open screen stops interactions, even with the station in reach.
            JUBlockingUIState.SetOpen(screen, true);
            StandBy("Healing Station");
            Press(KeyCode.E);
            Assert.False(IsOpen(HealCanvas));

            JUBlockingUIState.SetOpen(screen, false);
            // Between the station (0.8 m away) and the gate (1.2 m away), both in reach.
            Player.transform.position = new Vector3(-7.8f, 0f, 0f);
            Press(KeyCode.E);
            // The nearer station wins over the gate.
            Assert.True(IsOpen(HealCanvas));
            Assert.False(IsOpen(GateCanvas));

            // The open dialog blocks a second interaction.
            Player.transform.position = new Vector3(-8.8f, 0f, 0f);
            Press(KeyCode.E);
            Assert.False(IsOpen(GateCanvas));
        }

        [Fact]
        public void SceneTransition_YesLoadsTheHubAndPlacesThePlayerAtItsSpawnPoint()
        {
            Start();
            var gate = Find<JUSceneTransitionInteractable>();
            bool started = false;
            gate.OnTransitionStarted.AddListener(() => started = true);
            StandBy("Hub Gate");
            Press(KeyCode.E);

            // The gate dialog also forbids pausing and disables the camera.
            Assert.Equal("拠点に戻りますか？", GameObject.Find("Message").GetComponent<Text>().text);
            Assert.False(JUPauseGame.AllowSetPaused);
            Assert.True(JUBlockingUIState.IsAnyOpen);
            Assert.False(Find<TPSCameraController>().enabled);

            // Yes raises OnTransitionStarted, starts loading and allows pausing again before the
            // load completes.
            Assert.True(Click("Yes Button"));
            Assert.True(started);
            Assert.True(JULoadingScreen.IsLoading);
            Assert.True(JUPauseGame.AllowSetPaused);
            WaitForLoad();

            Assert.False(JULoadingScreen.IsLoading);
            // After the load the player stands on the Hub spawn point, and the pending spawn
            // helper object has been removed.
            Assert.Equal("Hub", ActiveScene);
            Assert.Equal(GameObject.Find("PlayerSpawnPoint").transform.position, Player.transform.position);
            Assert.Null(GameObject.Find("JU Pending Scene Spawn"));
        }

        [Fact]
        public void PauseKeyPausesUnlessAnOpenDialogForbidsIt()
        {
            Start();
            // P toggles the time scale between 0 and 1.
            Press(KeyCode.P);
            Assert.Equal(0f, Time.timeScale);
            Press(KeyCode.P);
            Assert.Equal(1f, Time.timeScale);

            // With the gate dialog open, P leaves the time scale at 1.
            StandBy("Hub Gate");
            Press(KeyCode.E);
            Press(KeyCode.P);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void SceneTransition_NoClosesAndStays()
        {
            Start();
            var gate = Find<JUSceneTransitionInteractable>();
            bool canceled = false;
            gate.OnCanceled.AddListener(() => canceled = true);
            StandBy("Hub Gate");
            Press(KeyCode.E);

            // Five frames after No, nothing has loaded, and movement, camera, cursor and pausing
            // are back.
            Assert.True(Click("No Button"));
            Frames(5);
            Assert.True(canceled);
            Assert.Equal("SampleScene", ActiveScene);
            Assert.False(JULoadingScreen.IsLoading);
            Assert.True(JUPauseGame.AllowSetPaused);
            Assert.False(JUBlockingUIState.IsAnyOpen);
            Assert.True(Controller.CanMove);
            Assert.True(Find<TPSCameraController>().enabled);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        }

        [Fact]
        public void SceneTransition_ToAnUnregisteredSceneFails()
        {
            Start();
            var gate = Find<JUSceneTransitionInteractable>();
            // A destination that is not registered raises OnTransitionFailed instead of loading,
            // and the dialog is closed.
            Example.Inspector.Set(gate, "destinationSceneName", "Nowhere");
            bool failed = false;
            gate.OnTransitionFailed.AddListener(() => failed = true);
            StandBy("Hub Gate");
            Press(KeyCode.E);
            Click("Yes Button");
            Frames(5);

            Assert.True(failed);
            Assert.False(JULoadingScreen.IsLoading);
            Assert.Equal("SampleScene", ActiveScene);
            Assert.False(JUBlockingUIState.IsAnyOpen);
        }

        [Fact]
        public void SceneTransition_ATitleStartSpawnPointClaimsThePlacement()
        {
            // Registered before Start so the gate can load it; the scene is built by the sample
            // scene builder, plus the camera described below.
            EngineHost.RegisterScene("Title", () =>
            {
                Example.Scenes.BuildSampleScene();
                // A camera that follows nothing and never started.
                var spare = new GameObject("Spare Camera");
                spare.AddComponent<TPSCameraController>();
                spare.SetActive(false);
            });
            Start();
            // Points the gate at the registered Title scene.
            Example.Inspector.Set(Find<JUSceneTransitionInteractable>(), "destinationSceneName", "Title");
            StandBy("Hub Gate");
            Press(KeyCode.E);
            Click("Yes Button");
            WaitForLoad();

            // The player is placed on the scene's JUTitleStartSpawnPoint.
            Assert.Equal("Title", ActiveScene);
            Vector3 start = Find<JUTitleStartSpawnPoint>().transform.position;
            Assert.Equal(start, Player.transform.position);
            // Every camera jumped behind the player, the one that followed nothing too.
            Vector3 behind = start + new Vector3(0f, 2f, -4f);
            // Inactive cameras are included by passing true, and each must be within 1 cm of the
            // spot 2 up and 4 back from the start.
            Assert.All(Object.FindObjectsOfType<TPSCameraController>(true), c => Assert.True(Vector3.Distance(behind, c.transform.position) < 0.01f, c.name));
        }

        [Fact]
        public void CostumeChange_YesLoadsTheCostumeScreen()
        {
            Start();
            StandBy("Costume Change");
            Press(KeyCode.E);
            // The costume dialog's Yes loads AnimationPreview.
            Assert.Equal("衣装変更画面に移動しますか？", GameObject.Find("Message").GetComponent<Text>().text);
            Assert.True(Click("Yes Button"));
            WaitForLoad();
            Assert.Equal("AnimationPreview", ActiveScene);
        }

        [Fact]
        public void BattleReturn_YesLoadsSampleSceneOntoItsTitleStartSpawnPoint()
        {
            Start();
            // The stage is loaded directly through SceneManager, without the loading screen.
            SceneManager.LoadScene("Stage01");
            Frames(2);
            // The stage holds the player's HUD: the following camera locks the cursor, I opens the inventory.
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Press(KeyCode.I);
            Assert.True(Find<InventoryUIManager>().InventoryScreen.activeSelf);
            Press(KeyCode.I);

            // Battle Return goes back to SampleScene, and the player lands on its title start
            // point.
            StandBy("Battle Return");
            Press(KeyCode.E);
            Assert.Equal("拠点に戻りますか？", GameObject.Find("Message").GetComponent<Text>().text);
            Assert.True(Click("Yes Button"));
            WaitForLoad();
            Assert.Equal("SampleScene", ActiveScene);
            Assert.Equal(Find<JUTitleStartSpawnPoint>().transform.position, Player.transform.position);
        }

        /// <summary>
        /// Returns the player's inventory, adding one if the player has none, so currency can
        /// always be set.
        /// </summary>
        static JUInventory Inventory => Player.GetComponent<JUInventory>() != null ? Player.GetComponent<JUInventory>() : Player.AddComponent<JUInventory>();

        static string Text(string objectName) => GameObject.Find(objectName).GetComponent<Text>().text;

        /// <summary>Clicks a stage card; the cards are rebuilt, so the old ones go at the end of the frame.</summary>
        static void Pick(string stageId)
        {
            Assert.True(Click(stageId));
            Frames(1);
        }

        /// <summary>
        /// Registers the stage scene before Start, sets the currency, then opens the board with E.
        /// </summary>
        void OpenSortie(int currency)
        {
            Example.Scenes.RegisterStageScene();
            Start();
            Inventory.Currency = currency;
            StandBy("Sortie Board");
            Press(KeyCode.E);
        }

        [Fact]
        public void SortieBoard_ACardShowsItsStageAndSortieSpendsTheCostToLoadIt()
        {
            // The open board blocks the player like the dialogs do and shows four stage cards.
            OpenSortie(500);
            Assert.True(JUSortieUI.IsAnySortieOpen);
            Assert.True(JUBlockingUIState.IsAnyOpen);
            Assert.False(Controller.CanMove);
            Assert.False(Find<TPSCameraController>().enabled);
            Assert.Equal(4, GameObject.Find("Stages").transform.childCount);

            // Picking a card updates the description to that stage.
            Pick("stage_02");
            Assert.Equal("中距離戦向けのエリアです。", Text("Description"));
            Pick("stage_01");
            Assert.Equal("標準的な交戦エリアです。", Text("Description"));
            // Sortie spends the stage's cost, 500 - 100 = 400, and loads Stage01.
            Assert.True(Click("Sortie"));

            Assert.Equal(400, Inventory.Currency);
            Assert.True(JULoadingScreen.IsLoading);
            WaitForLoad();
            Assert.Equal("Stage01", ActiveScene);
        }

        [Fact]
        public void SortieBoard_RefusesLockedPoorAndUnsetStagesWithTheirReasonAndSpendsNothing()
        {
            OpenSortie(500);
            var board = Find<JUSortieBoard>();
            var sortie = GameObject.Find("Sortie").GetComponent<Button>();

            // stage_ace, Stages[3], is locked: the button is disabled, its label reads LOCKED, and
            // the board gives the locked reason.
            Pick("stage_ace");
            Assert.False(sortie.interactable);
            Assert.Equal("LOCKED", sortie.GetComponentInChildren<Text>().text);
            Assert.Equal("このステージは未開放です", board.GetFailureReason(board.Stages[3], Inventory));

            // stage_02, Stages[1], costs more than 500: the disabled button ignores the click,
            // TrySortie refuses, and the reason is the currency one.
            Pick("stage_02");
            Assert.False(sortie.interactable);
            Click("Sortie");
            Assert.False(board.TrySortie(board.Stages[1], Inventory));
            Assert.Equal("通貨が不足しています", board.GetFailureReason(board.Stages[1], Inventory));

            // stage_03 is affordable and unlocked but has no destination scene, so Sortie only
            // shows feedback.
            Pick("stage_03");
            Assert.True(sortie.interactable);
            Click("Sortie");
            Assert.Equal("移動先シーン名が未設定です", Text("Feedback"));

            // After the refusals, currency is still 500 and nothing has loaded.
            Frames(3);
            Assert.Equal(500, Inventory.Currency);
            Assert.False(JULoadingScreen.IsLoading);
            Assert.Equal("SampleScene", ActiveScene);
        }

        [Fact]
        public void SortieBoard_EscapeOrTheCrossClosesAndGivesInputBack()
        {
            OpenSortie(0);
            // Escape closes the board and gives back movement, camera and cursor lock.
            Press(KeyCode.Escape);
            Assert.False(JUSortieUI.IsAnySortieOpen);
            Assert.False(JUBlockingUIState.IsAnyOpen);
            Assert.True(Controller.CanMove);
            Assert.True(Find<TPSCameraController>().enabled);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

            // Opened again while open, it still gives the camera and the cursor back on closing.
            Press(KeyCode.E);
            Assert.True(JUSortieUI.IsAnySortieOpen);
            // OpenSortie returns true even when the board is already open.
            Assert.True(Find<JUSortieUI>().OpenSortie());
            Assert.True(Click("Close"));
            Assert.False(JUSortieUI.IsAnySortieOpen);
            Assert.True(Controller.CanMove);
            Assert.True(Find<TPSCameraController>().enabled);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        }

        [Fact]
        public void LoadingScreen_AcceptsOneRegisteredLoadAndHoldsUntilItsPredicate()
        {
            Start();
            // A scene that is not registered is refused both by the check and by LoadScene, and no
            // load starts.
            Assert.False(JULoadingScreen.CanLoadScene("Nowhere"));
            Assert.False(JULoadingScreen.LoadScene("Nowhere", LoadSceneMode.Single, null, null));
            Assert.False(JULoadingScreen.IsLoading);

            bool finished = false, failed = false;
            // The third argument is called on failure; the fourth is polled, and loading stays on
            // until it returns true.
            Assert.True(JULoadingScreen.LoadScene("Hub", LoadSceneMode.Single, () => failed = true, () => finished));
            // A second load is refused while one is running.
            Assert.False(JULoadingScreen.LoadScene("SampleScene", LoadSceneMode.Single, null, null));
            Frames(5);

            // The scene has switched within five frames, but the overlay stays until the predicate
            // turns true.
            Assert.Equal("Hub", ActiveScene);
            Assert.True(JULoadingScreen.IsLoading);
            Assert.NotNull(GameObject.Find("Loading Overlay"));

            // One frame after the predicate turns true, loading ends, the overlay is removed and
            // the failure callback has not run.
            finished = true;
            Frames(1);
            Assert.False(JULoadingScreen.IsLoading);
            Assert.Null(GameObject.Find("Loading Overlay"));
            Assert.False(failed);
        }
    }
}
