/*
 * Tests the animation preview scene, the costume flow between it and the sample scene, and the
 * demo ending scene. Each test calls Start(), loads a scene by name, and then clicks named UI
 * objects, presses keys or calls AnimationPreviewManager directly. It checks manager state and
 * events, UI texts, camera positions, saved costumes and the active scene. Named prefers an active
 * object over an inactive one of the same name, because rebuilt UI rows keep their old objects
 * until the frame ends.
 */
using System.Linq;
using LANSATIA.SaveLoad;
using SELSAREL;
using SELSAREL.CostumeSystem;
using SELSAREL.SceneManagement;
using SELSAREL.TitleMenu;
using SELSAREL.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The animation preview scene: its manager, its UI and its camera background.</summary>
    public class PreviewTests : SceneTest
    {
        /// <summary>
        /// Looked up again on every access, so after a reload the test gets the new scene's
        /// manager.
        /// </summary>
        static AnimationPreviewManager Manager => Find<AnimationPreviewManager>();

        /// <summary>
        /// SceneManager.LoadScene finishes only on a later frame, so two frames pass before the
        /// scene's objects are queried.
        /// </summary>
        static void Load(string scene)
        {
            SceneManager.LoadScene(scene);
            Frames(2);
        }

        /// <summary>The object of that name, an active one first (rebuilt rows leave their old ones until the frame ends).</summary>
        static GameObject Named(string name) =>
            Object.FindObjectsOfType<Transform>(true).Where(t => t.name == name).OrderBy(t => t.gameObject.activeInHierarchy ? 0 : 1).First().gameObject;

        static string TextOf(string name) => Named(name).GetComponent<Text>().text;

        /// <summary>
        /// Fails with the object's name when EngineHost.Click returns false. The test that clicks a
        /// disabled button calls EngineHost.Click directly for that reason.
        /// </summary>
        static void Click(string name) => Assert.True(EngineHost.Click(Named(name)), name + " took no click");

        [Fact]
        public void ManagerFindsTheCharacterAndBuildsItsEnvironment()
        {
            Start();
            Load("AnimationPreview");
            AnimationPreviewManager manager = Manager;
            Assert.Equal("Character", manager.targetAnimator.name);
            Assert.Equal("CharacterRoot", manager.characterRoot.name);
            // A fresh load starts with an empty status message.
            Assert.Equal("", manager.StatusMessage);

            // The dome prefab is set and shown; the floor stays, hidden, and the grid waits.
            GameObject dome = Named("[Preview] RifleGirl Dome Background");
            Assert.True(dome.activeSelf);
            Assert.False(Named("Preview Floor").GetComponent<Renderer>().enabled);
            GameObject grid = Named("Preview Grid");
            Assert.False(grid.activeSelf);
            // The grid holds 50 children, each a line with two points.
            Assert.Equal(2 * 25, grid.transform.childCount);
            Assert.Equal(2, grid.transform.GetChild(0).GetComponent<LineRenderer>().positionCount);

            // With the dome off, the floor is shown and the grid appears. ToggleGrid then hides
            // it.
            manager.useRifleGirlDomeBackground = false;
            Frames(1);
            Assert.False(dome.activeSelf);
            Assert.True(Named("Preview Floor").GetComponent<Renderer>().enabled);
            Assert.True(grid.activeSelf);
            manager.ToggleGrid();
            Assert.False(grid.activeSelf);

            // A manager that made no grid on start makes and shows one on the first toggle.
            var later = new GameObject("Later Manager");
            // The object is inactive while the manager is added, so Unity runs none of its startup
            // until both fields are set. Activating it then starts it with no grid.
            later.SetActive(false);
            var gridless = later.AddComponent<AnimationPreviewManager>();
            gridless.createGridOnStart = false;
            gridless.useRifleGirlDomeBackground = false;
            later.SetActive(true);
            Assert.False(gridless.IsGridVisible);
            gridless.ToggleGrid();
            Assert.True(gridless.IsGridVisible);
            Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name == "Preview Grid");
        }

        [Fact]
        public void ManagerPlaysPausesResumesAndStopsAMotion()
        {
            Start();
            Load("AnimationPreview");
            AnimationPreviewManager manager = Manager;
            var clips = new System.Collections.Generic.List<string>();
            var speeds = new System.Collections.Generic.List<float>();
            var loops = new System.Collections.Generic.List<bool>();
            manager.CurrentClipChanged += clips.Add;
            manager.PlaybackSpeedChanged += speeds.Add;
            manager.LoopPlaybackChanged += loops.Add;
            var character = manager.targetAnimator.GetComponent<JUCharacterController>();

            // Playing a motion turns off the character's inverse kinematics and foot placement.
            // Stop turns them back on.
            manager.PlayClip(1);
            Assert.Equal("Walk", manager.CurrentClipName);
            Assert.False(character.InverseKinematics);
            Assert.False(manager.targetAnimator.GetComponent<JUFootPlacement>().enabled);

            manager.Pause();
            Assert.True(manager.IsPaused);
            manager.Resume();
            Assert.False(manager.IsPaused);
            // A negative speed is clamped to 0.01.
            manager.SetPlaybackSpeed(-3f);
            Assert.Equal(0.01f, manager.playbackSpeed);
            manager.SetPlaybackSpeed(1f);
            // Looping starts on, so this toggle turns it off, which is the single false recorded
            // in loops.
            manager.ToggleLoopPlayback();

            // Without loop the clip holds its last frame, paused, once it has run its length.
            Seconds(1.1f);
            Assert.True(manager.IsPaused);
            Assert.Equal("Walk (Paused)", clips.Last());

            manager.Stop();
            Assert.Equal("None", manager.CurrentClipName);
            Assert.True(character.InverseKinematics);
            Assert.True(manager.targetAnimator.GetComponent<JUFootPlacement>().enabled);
            // Play, Pause, Resume, the pause at the clip's end and Stop each raise one clip event.
            // Only the two SetPlaybackSpeed calls raise speed events.
            Assert.Equal(new[] { "Walk", "Walk (Paused)", "Walk", "Walk (Paused)", "None" }, clips);
            Assert.Equal(new[] { 0.01f, 1f }, speeds);
            Assert.Equal(new[] { false }, loops);
        }

        [Fact]
        public void LoopingMotionStartsOverAtItsEnd()
        {
            Start();
            Load("AnimationPreview");
            AnimationPreviewManager manager = Manager;
            manager.PlayClip(1);
            // With the default loop on, 1.5 seconds is past the point where the non-looping test
            // paused, yet Walk is still playing.
            Seconds(1.5f);
            Assert.False(manager.IsPaused);
            Assert.Equal("Walk", manager.CurrentClipName);
        }

        [Fact]
        public void LockedMotionIsRefusedWithItsMessage()
        {
            Start();
            Load("AnimationPreview");
            AnimationPreviewManager manager = Manager;
            manager.PlayClip(0);
            // Motion 2 is locked in the trial, so the request sets the trial-version message and
            // leaves Idle playing.
            manager.PlayClip(manager.previewMotions[2].Motion);
            Assert.Equal("このモーションは体験版では選択できません。", manager.StatusMessage);
            Assert.Equal("Idle", manager.CurrentClipName);
        }

        [Fact]
        public void ManagerWithoutAnimatorReportsIt()
        {
            Start();
            Load("AnimationPreview");
            Object.Destroy(Find<Animator>());
            // Destroy is deferred, so a frame passes before the references are refreshed.
            Frames(1);
            AnimationPreviewManager manager = Manager;
            manager.RefreshCharacterReferences(false);
            // Without an Animator, the refresh reports the missing character and PlayClip reports
            // an unassigned target. No clip starts.
            Assert.StartsWith("No character Animator found.", manager.StatusMessage);
            manager.PlayClip(manager.previewMotions[0].Motion);
            Assert.StartsWith("Target Animator is not assigned.", manager.StatusMessage);
            Assert.Equal("None", manager.CurrentClipName);
        }

        [Fact]
        public void UiListsTheMotionsAndPlaysTheClickedOne()
        {
            Start();
            Load("AnimationPreview");
            Assert.True(Named("Motion 1").GetComponent<Button>().interactable);
            Assert.False(Named("Motion 3").GetComponent<Button>().interactable);
            // Clicking the locked, non-interactable motion button starts nothing.
            EngineHost.Click(Named("Motion 3"));
            Assert.Equal("None", Manager.CurrentClipName);

            Click("Motion 2");
            Assert.Equal("Current: Walk", TextOf("Current Clip"));
            Click("Pause");
            Assert.Equal("Current: Walk (Paused)", TextOf("Current Clip"));
            Click("Speed 1.5");
            Assert.Equal("再生速度 x1.5", TextOf("Playback Speed"));
            Click("Loop Toggle");
            Assert.Equal("ループ OFF", Named("Loop Toggle").GetComponentInChildren<Text>().text);
            Click("Stop");
            Assert.Equal("Current: None", TextOf("Current Clip"));
            // Play after Stop starts Idle.
            Click("Play");
            Assert.Equal("Current: Idle", TextOf("Current Clip"));

            var orbit = Find<OrbitCameraController>();
            Click("First Person Toggle");
            Assert.True(orbit.IsFirstPersonPreview);
            Assert.Equal("一人称視点 ON", Named("First Person Toggle").GetComponentInChildren<Text>().text);
            // Resetting the camera also leaves first-person preview.
            Click("Reset Camera");
            Assert.False(orbit.IsFirstPersonPreview);
        }

        [Fact]
        public void RightDragTurnsTheCameraAroundTheCharacterAndWMovesItForward()
        {
            Start();
            Load("AnimationPreview");
            Transform camera = Find<OrbitCameraController>().transform;
            // framed is the camera's starting position, kept so the reset can be checked against
            // it.
            Vector3 centre = Manager.GetPreviewBounds().center, framed = camera.position;
            EngineHost.SetMouseButton(1, true);
            Frames(1);
            EngineHost.SetMousePosition(new Vector2(300f, 0f));
            Frames(1);
            EngineHost.SetMouseButton(1, false);
            // A 300-pixel right-drag orbits the camera: its distance to the bounds' centre stays
            // the same to three decimals, while it moves more than a unit.
            Assert.Equal((framed - centre).magnitude, (camera.position - centre).magnitude, 3);
            Assert.True((camera.position - framed).magnitude > 1f);

            Vector3 turned = camera.position, forward = camera.forward;
            EngineHost.SetKey(KeyCode.W, true);
            Seconds(0.5f);
            EngineHost.SetKey(KeyCode.W, false);
            // Holding W for 0.5 seconds moves the camera 1 unit along its forward, which is 2
            // units per second.
            Assert.Equal(1f, Vector3.Dot(camera.position - turned, forward), 2);

            Click("Reset Camera");
            Assert.Equal(framed, camera.position);
        }

        [Fact]
        public void UiEquipsACostumeAfterConfirmationAndSavesIt()
        {
            Start();
            Load("AnimationPreview");
            var costumes = Find<JUCostumeManager>();
            Assert.Equal("costume_a", costumes.EquippedCostumeId);
            GameObject dialog = Named("Preview Confirmation Dialog");

            Click("Costume 5");
            // The first click on Costume 5 unlocks "hada" without asking. The second click opens
            // the confirmation.
            Assert.True(costumes.IsUnlocked("hada"));
            Assert.False(dialog.activeSelf);
            Click("Costume 5");
            Assert.True(dialog.activeSelf);
            Click("No");
            Assert.Equal("costume_a", costumes.EquippedCostumeId);
            Click("Costume 5");
            Click("Yes");
            Assert.Equal("hada", costumes.EquippedCostumeId);
            Assert.False(Named("Costume A").activeSelf);
            // Yes equips the costume, hides the Costume A object and saves the id under a
            // PlayerPrefs key ending in the profile name "default".
            Assert.Equal("hada", PlayerPrefs.GetString("JU_PREVIEW_EQUIPPED_COSTUME_default"));

            // A new visit starts with the saved costume while the shared player state holds none.
            PlayerStateStore.Clear("default");
            Load("AnimationPreview");
            Assert.Equal("hada", Find<JUCostumeManager>().EquippedCostumeId);
        }

        [Fact]
        public void ACostumeBoughtInTheShopIsEquippedHereAndWornBackInSampleScene()
        {
            Start();
            // The costume is bought in the sample scene, then Costume Change and its Yes lead to
            // the preview. Frames(3) gives the scene change time to finish.
            BuyAtTheShopStand("bunny");
            Press(KeyCode.Escape);
            Interact("Costume Change");
            Click("Yes Button");
            Frames(3);

            Click("Costume 3");
            Click("Yes");
            Assert.Equal("bunny", Find<JUCostumeManager>().EquippedCostumeId);
            Click("Return Button");
            Click("Yes");
            Frames(3);
            // After returning, the player's own JUCostumeManager wears the costume chosen in the
            // preview.
            Assert.Equal("bunny", Player.GetComponentInChildren<JUCostumeManager>().EquippedCostumeId);
        }

        [Fact]
        public void HideKeyAndSettingsKeyToggleTheirScreens()
        {
            Start();
            Load("AnimationPreview");
            GameObject canvas = Named("Animation Preview Canvas");
            // H toggles the whole preview canvas.
            Press(KeyCode.H);
            Assert.False(canvas.activeSelf);
            Press(KeyCode.H);
            Assert.True(canvas.activeSelf);

            GameObject settings = Named("Shared Settings Screen");
            Press(KeyCode.Escape);
            Assert.True(settings.activeSelf);
            Press(KeyCode.Escape);
            Assert.False(settings.activeSelf);
            // Escape opens the settings again, and Close() shuts them the same way a second Escape
            // does.
            Press(KeyCode.Escape);
            settings.GetComponent<JU_UISettings>().Close();
            Assert.False(settings.activeSelf);
        }

        [Fact]
        public void ReturnButtonAsksThenLoadsSampleScene()
        {
            Start();
            Load("AnimationPreview");
            Click("Return Button");
            Assert.True(Named("Preview Confirmation Dialog").activeSelf);
            // Clicking Return only asks. The scene is still the preview until Yes is clicked.
            Assert.Equal("AnimationPreview", SceneManager.GetActiveScene().name);
            Click("Yes");
            // Yes starts the loading screen, and three frames later the sample scene is active and
            // loading has ended.
            Assert.True(JULoadingScreen.IsLoading);
            Frames(3);
            Assert.Equal("SampleScene", SceneManager.GetActiveScene().name);
            Assert.False(JULoadingScreen.IsLoading);
        }

        [Fact]
        public void ReturnRefusedByTheLoadingScreenAsksAgain()
        {
            Start();
            Load("AnimationPreview");
            Click("Return Button");
            // A load already started through JULoadingScreen makes the return load refused, and
            // the dialog is shown again.
            Assert.True(JULoadingScreen.LoadScene("TitleScene", LoadSceneMode.Single, null, null));
            Click("Yes");
            Assert.True(Named("Preview Confirmation Dialog").activeSelf);
        }

        [Fact]
        public void BackgroundBuildsTheGradientQuadAndRemovesItWhenDisabled()
        {
            Start();
            Load("AnimationPreview");
            var background = Find<AnimationPreviewBackgroundController>();
            GameObject quad = Named("Animation Preview Studio Background (Runtime)");
            Assert.Equal(background.transform, quad.transform.parent);
            // The runtime quad hangs under the background controller, 900 units ahead along its
            // local z.
            Assert.Equal(900f, quad.transform.localPosition.z, 3);
            Material material = quad.GetComponent<MeshRenderer>().sharedMaterial;
            Assert.Equal(background.topColor, material.GetColor("_TopColor"));

            background.bottomColor = Color.black;
            Frames(1);
            // Colour changes reach the same material a frame later.
            Assert.Equal(Color.black, material.GetColor("_BottomColor"));

            background.useStudioBackground = false;
            Frames(1);
            // Turning the studio background off hides the quad, while disabling the component
            // destroys it.
            Assert.False(quad.activeSelf);
            background.enabled = false;
            Frames(1);
            Assert.True(quad == null);
        }
    }

    /// <summary>The demo ending: fade-in with music, then a click returns to the title.</summary>
    public class DemoEndingTests : SceneTest
    {
        [Fact]
        public void TheExampleStartsInTheSceneItsSecondArgumentNames()
        {
            // Main returns 0 and leaves DemoEnding active with its background fully opaque.
            Assert.Equal(0, Example.Program.Main(new[] { "3", "DemoEnding" }));
            Assert.Equal("DemoEnding", SceneManager.GetActiveScene().name);
            Assert.Equal(1f, Find<JUDemoEndingScreen>().GetComponentsInChildren<Image>().First(i => i.name == "Background").color.a, 3);
        }

        [Fact]
        public void EndingFadesInWithMusicAndAClickAfterFiveSecondsLoadsTheTitle()
        {
            Start();
            SceneManager.LoadScene("DemoEnding");
            Frames(2);
            var screen = Find<JUDemoEndingScreen>();
            var music = screen.GetComponent<AudioSource>();
            Image picture = screen.GetComponentsInChildren<Image>().First(i => i.name == "Background");
            Assert.True(music.isPlaying);
            // Right after loading, the music is playing and the picture is almost transparent.
            Assert.True(picture.color.a < 0.1f);

            Seconds(2f);
            // After two seconds the picture is fully opaque and the music is at full volume.
            Assert.Equal(1f, picture.color.a, 3);
            Assert.Equal(1f, music.volume, 3);

            Press(KeyCode.Mouse0);
            // A click before five seconds is ignored.
            Assert.Equal("DemoEnding", SceneManager.GetActiveScene().name);
            Seconds(3f);
            // Three more seconds, five in all, pass before this click, and it loads the title.
            Press(KeyCode.Mouse0);
            Frames(3);
            Assert.Equal("TitleScene", SceneManager.GetActiveScene().name);
        }
    }
}
