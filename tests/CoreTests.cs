/*
 * Tests utility components, UI mesh graphics and interface behaviours in the sample scene. Each
 * test calls Start, then moves time on with Frames or Seconds. It checks positions, active flags,
 * scene names and rebuilt mesh sizes. Private fields of scene components are read by name through
 * Example.Inspector, and extra objects are built with Example.Scenes.
 */
using SELSAREL.UI;
using UnityEngine.UI;
using SELSAREL.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class UtilityTests : SceneTest
    {
        [Fact]
        public void AutoMoveMovesPerSecondOrPerFrameInItsSpace()
        {
            Start();
            var mover = Find<JUAutoMove>();
            float z = mover.transform.position.z;
            Seconds(1f);
            // In world space with delta time, the mover travels about one unit along z in one
            // second.
            Assert.InRange(mover.transform.position.z - z, 0.95f, 1.05f);

            mover.UseDeltaTime = false;
            mover.MoveSpace = Space.Self;
            mover.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            Vector3 before = mover.transform.position;
            Frames(2);
            // Without delta time, it moves one unit per frame. Turned 90° about y, its local
            // forward is world +x, so two frames add (2, 0, 0).
            Assert.True(Vector3.Distance(before + new Vector3(2f, 0f, 0f), mover.transform.position) < 1e-3f);
        }

        [Fact]
        public void AutoDisableDeactivatesAfterItsSeconds()
        {
            Start();
            GameObject timed = Find<AutoDisable>().gameObject;
            Seconds(1.9f);
            Assert.True(timed.activeSelf);
            Seconds(0.2f);
            // The object is still active at 1.9 s and inactive by 2.1 s, so it switches off at
            // about two seconds.
            Assert.False(timed.activeSelf);
        }

        [Fact]
        public void QuitButtonEndsTheRun()
        {
            Start();
            Assert.True(EngineHost.Click(GameObject.Find("Quit Button")));
            Assert.True(EngineHost.QuitRequested);
            int frames = Time.frameCount;
            Seconds(1f);
            // Once quit is requested, Seconds no longer advances Time.frameCount.
            Assert.Equal(frames, Time.frameCount);

            // Clears the quit request from the button so the second half starts from a host that
            // has not been asked to quit.
            EngineHost.Reset();
            // QuitOnAwake is read in Awake, so it is set while the object is still inactive.
            var go = new GameObject("Quitter");
            go.SetActive(false);
            go.AddComponent<QuitApplication>().QuitOnAwake = true;
            Assert.False(EngineHost.QuitRequested);
            // Awake runs on activation, which reads QuitOnAwake and requests the quit at once.
            go.SetActive(true);
            Assert.True(EngineHost.QuitRequested);
        }

        [Fact]
        public void LevelTransitionLoadsHubOnlyForThePlayer()
        {
            Start();
            GameObject trigger = Find<SimpleLevelTransition>().gameObject;
            // A crate moved into the trigger must not change the scene; only the player does.
            GameObject other = Scenes(trigger.transform.position + Vector3.up * 5f);
            other.transform.position = trigger.transform.position;
            Frames(2);
            Assert.Equal("SampleScene", SceneManager.GetActiveScene().name);

            Player.transform.position = trigger.transform.position;
            Frames(2);
            Assert.Equal("Hub", SceneManager.GetActiveScene().name);
            // The player object survives the load into Hub.
            Assert.NotNull(Player);
        }

        [Fact]
        public void WalkingEastReachesTheHubWhichShowsNoEnemyCounter()
        {
            Start();
            EngineHost.SetKey(KeyCode.D, true);
            // Walks for at most 600 frames and stops as soon as the active scene is no longer
            // SampleScene.
            for (int i = 0; i < 600 && SceneManager.GetActiveScene().name == "SampleScene"; i++) Frames(1);
            EngineHost.SetKey(KeyCode.D, false);
            Frames(2);
            Assert.Equal("Hub", SceneManager.GetActiveScene().name);
            Assert.Null(Find<JUEnemyCounterUI>());
        }

        /// <summary>
        /// Builds a crate with a Rigidbody at the given point, so it can take part in trigger
        /// contacts like a moving body.
        /// </summary>
        static GameObject Scenes(Vector3 position)
        {
            GameObject go = Example.Scenes.CreateObject("Crate", position);
            go.AddComponent<Rigidbody>();
            return go;
        }

        [Fact]
        public void MeshColliderCorrectMovesEveryChildUnderMesh()
        {
            Start();
            var mesh = Find<MeshColliderCorrect>();
            Assert.Equal(3, mesh.transform.childCount);
            Seconds(2f);
            Assert.Equal(0, mesh.transform.childCount);
            // Within two seconds, all three children are moved from the component's own transform
            // to the Mesh object's transform.
            Assert.Equal(3, mesh.Mesh.transform.childCount);
        }
    }
}

namespace Tests
{
    public class GraphicTests : SceneTest
    {
        [Fact]
        public void ArcRebuildsItsRingWhenItsPropertiesChange()
        {
            Start();
            var arc = Find<UICircularArcGraphic>();
            // 240 segments over 300 degrees: 200 segments, 201 rows of 4 vertices, 3 bands of 2 triangles each.
            Assert.Equal(201 * 4, arc.LastMeshVertices.Length);
            Assert.Equal(200 * 3 * 6, arc.LastMeshIndices.Length);

            arc.FillAmount = 0.5f;
            Frames();
            // Half the fill keeps 100 of the 200 segments, giving 101 rows of 4 vertices.
            Assert.Equal(101 * 4, arc.LastMeshVertices.Length);

            arc.FillAmount = 0f;
            Frames();
            // An arc with no fill builds no vertices at all.
            Assert.Empty(arc.LastMeshVertices);
        }

        [Fact]
        public void TickMarksRebuildWithTheirCountAndMarker()
        {
            Start();
            var ticks = Find<UITacticalTimerDecorationGraphic>();
            // 52 ticks of 4 vertices each, plus 3 vertices for the top marker.
            Assert.Equal(52 * 4 + 3, ticks.LastMeshVertices.Length);

            ticks.TickCount = 5;
            ticks.TopMarkerSize = 0f;
            Frames();
            // A count of 5 is raised to 12, and a marker size of zero drops the 3 marker vertices,
            // leaving 12 quads of 4 vertices and 6 indices each.
            Assert.Equal(12, ticks.TickCount);
            Assert.Equal(12 * 4, ticks.LastMeshVertices.Length);
            Assert.Equal(12 * 6, ticks.LastMeshIndices.Length);
        }
    }
}

namespace Tests
{
    public class InterfaceTests : SceneTest
    {
        [Fact]
        public void TutorialZoneShowsItsMessageToThePlayerOnly()
        {
            Start();
            var zone = Find<SELSAREL.Tutorial.TutorialTextTrigger>();
            // The zone's generated UI root and canvas group are read from its fields by name; the
            // root starts hidden under a Canvas.
            var root = Example.Inspector.Get<GameObject>(zone, "generatedRoot");
            var group = Example.Inspector.Get<CanvasGroup>(zone, "canvasGroup");
            Assert.False(root.activeSelf);
            Assert.NotNull(root.GetComponentInParent<Canvas>());

            GameObject crate = Example.Scenes.CreateObject("Crate", zone.transform.position);
            crate.AddComponent<Rigidbody>();
            Frames(3);
            Assert.False(root.activeSelf);
            Object.Destroy(crate);

            Player.transform.position = zone.transform.position;
            Frames(2);
            Assert.True(root.activeSelf);
            // Two frames after entry the hint is partway through its fade, and after another 0.3 s
            // it is fully opaque.
            Assert.InRange(group.alpha, 0.01f, 0.99f);
            Seconds(0.3f);
            Assert.Equal(1f, group.alpha);
            Assert.StartsWith("「人類は", Example.Inspector.Get<Text>(zone, "messageText").text);

            Player.transform.position = new Vector3(0f, 0f, 20f);
            Seconds(0.5f);
            Assert.False(root.activeSelf);

            // A player put away inside the zone sends no exit; the hint still goes.
            Player.transform.position = zone.transform.position;
            Seconds(0.5f);
            Assert.True(root.activeSelf);
            Player.SetActive(false);
            Seconds(0.5f);
            Assert.False(root.activeSelf);
        }

        [Fact]
        public void TutorialShowOnlyOnceKeepsItHiddenOnReturn()
        {
            Start();
            var zone = Find<SELSAREL.Tutorial.TutorialTextTrigger>();
            var root = Example.Inspector.Get<GameObject>(zone, "generatedRoot");
            // With ShowOnlyOnce set, the first visit shows the hint and the second leaves it
            // hidden.
            Example.Inspector.Get<SELSAREL.Tutorial.TutorialTextTrigger.MessageSettings>(zone, "message").ShowOnlyOnce = true;
            for (int visit = 0; visit < 2; visit++)
            {
                Player.transform.position = zone.transform.position;
                Seconds(0.5f);
                Assert.Equal(visit == 0, root.activeSelf);
                Player.transform.position = new Vector3(0f, 0f, 20f);
                Seconds(0.5f);
            }
        }

        [Fact]
        public void ButtonsPlayClickAndHoverSoundsAndGetTheShadow()
        {
            Start();
            var source = Find<JUUIButtonAudioFeedback>().GetComponent<AudioSource>();
            GameObject button = GameObject.Find("Menu Button");
            Assert.True(EngineHost.Click(button));
            EngineHost.PointerEnter(button);
            // The click sound is recorded first, then the hover sound.
            Assert.Equal(new[] { "UI Click", "UI Hover" }, source.PlayedClips.ConvertAll(c => c.name));
            Assert.NotNull(button.GetComponent<LeTai.TrueShadow.TrueShadowInteractionAnimation>());

            button.GetComponent<Button>().interactable = false;
            EngineHost.PointerEnter(button);
            // Hovering a button that is not interactable plays nothing, so the count stays at two.
            Assert.Equal(2, source.PlayedClips.Count);
        }

        [Fact]
        public void ButtonsAddedLaterAreFoundByTheRefresh()
        {
            Start();
            var source = Find<JUUIButtonAudioFeedback>().GetComponent<AudioSource>();
            Button late = Example.Scenes.AddUI<Image>("Late Button", Find<Canvas>().transform, new Vector2(80f, 30f)).gameObject.AddComponent<Button>();
            late.onClick.Invoke();
            // A button added after Start is not hooked yet, so its click plays no sound; within
            // 0.6 s the refresh finds it and the next click plays one.
            Assert.Empty(source.PlayedClips);
            Seconds(0.6f);
            late.onClick.Invoke();
            Assert.Single(source.PlayedClips);
        }

        [Fact]
        public void RootMotionToggleSwitchesTheAnimator()
        {
            Start();
            var animator = Find<CombatGirlsCharacterPack.AnimatorControl>().GetComponent<Animator>();
            Toggle toggle = GameObject.Find("Root Motion Toggle").GetComponent<Toggle>();
            toggle.isOn = false;
            // Setting the toggle changes the animator's applyRootMotion at once, with no frame in
            // between.
            Assert.False(animator.applyRootMotion);
            toggle.isOn = true;
            Assert.True(animator.applyRootMotion);
        }
    }
}
