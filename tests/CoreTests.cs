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
            Assert.InRange(mover.transform.position.z - z, 0.95f, 1.05f);

            mover.UseDeltaTime = false;
            mover.MoveSpace = Space.Self;
            mover.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            Vector3 before = mover.transform.position;
            Frames(2);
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
            Assert.False(timed.activeSelf);
        }

        [Fact]
        public void QuitApplicationEndsTheRun()
        {
            Start();
            Find<QuitApplication>()._QuitApp();
            Assert.True(EngineHost.QuitRequested);

            EngineHost.Reset();
            var go = new GameObject("Quitter");
            go.AddComponent<QuitApplication>().QuitOnAwake = true;
            Assert.False(EngineHost.QuitRequested);
            go.SetActive(false);
            go.SetActive(true);
            Assert.False(EngineHost.QuitRequested);
            new GameObject("Quit On Awake", typeof(QuitOnAwakeHost));
            Assert.True(EngineHost.QuitRequested);
        }

        class QuitOnAwakeHost : MonoBehaviour
        {
            void Awake()
            {
                // QuitOnAwake is read in Awake, so it must be set before the object wakes.
                var host = new GameObject("Inactive");
                host.SetActive(false);
                host.AddComponent<QuitApplication>().QuitOnAwake = true;
                host.SetActive(true);
            }
        }

        [Fact]
        public void LevelTransitionLoadsHubOnlyForThePlayer()
        {
            Start();
            GameObject trigger = Find<SimpleLevelTransition>().gameObject;
            GameObject other = Scenes(trigger.transform.position + Vector3.up * 5f);
            other.transform.position = trigger.transform.position;
            Frames(2);
            Assert.Equal("SampleScene", SceneManager.GetActiveScene().name);

            Player.transform.position = trigger.transform.position;
            Frames(2);
            Assert.Equal("Hub", SceneManager.GetActiveScene().name);
            Assert.NotNull(Player);
        }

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
            Assert.Equal(101 * 4, arc.LastMeshVertices.Length);

            arc.FillAmount = 0f;
            Frames();
            Assert.Empty(arc.LastMeshVertices);
        }

        [Fact]
        public void TickMarksRebuildWithTheirCountAndMarker()
        {
            Start();
            var ticks = Find<UITacticalTimerDecorationGraphic>();
            Assert.Equal(52 * 4 + 3, ticks.LastMeshVertices.Length);

            ticks.TickCount = 5;
            ticks.TopMarkerSize = 0f;
            Frames();
            Assert.Equal(12, ticks.TickCount);
            Assert.Equal(12 * 4, ticks.LastMeshVertices.Length);
            Assert.Equal(12 * 6, ticks.LastMeshIndices.Length);
        }
    }
}
