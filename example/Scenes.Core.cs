using CombatGirlsCharacterPack;
using SELSAREL.Tutorial;
using SELSAREL.UI;
using SELSAREL.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>The utilities: a mover heading into a mesh that sheds its pieces, a timed
        /// object, the HUD's quit button and the trigger that loads the Hub.</summary>
        static partial void AddCoreParts(GameObject player)
        {
            GameObject mover = CreateObject("Auto Mover", new Vector3(0f, 0f, -4f));
            mover.AddComponent<Rigidbody>().isKinematic = true;
            mover.AddComponent<JUAutoMove>().Movement = new Vector3(0f, 0f, 1f);

            GameObject debris = new GameObject("Debris");
            GameObject mesh = CreateObject("Mesh Collider Correct", new Vector3(0f, 0f, -1.5f));
            mesh.AddComponent<MeshColliderCorrect>().Mesh = debris;
            for (int i = 0; i < 3; i++) new GameObject("Piece " + i).transform.SetParent(mesh.transform);

            new GameObject("Auto Disable").AddComponent<AutoDisable>().SecondsToDisable = 2f;
            QuitApplication quit = new GameObject("Quit Application").AddComponent<QuitApplication>();
            CreateObject("Level Transition", new Vector3(10f, 0f, 0f), 1f, true).AddComponent<SimpleLevelTransition>();

            Canvas hud = CreateCanvas("HUD");
            AddUI<UICircularArcGraphic>("Timer Arc", hud.transform, new Vector2(200f, 200f));
            AddUI<UITacticalTimerDecorationGraphic>("Timer Ticks", hud.transform, new Vector2(200f, 200f));

            var feedback = new GameObject("Button Audio Feedback").AddComponent<JUUIButtonAudioFeedback>();
            Inspector.Set(feedback, "clickSound", new AudioClip { name = "UI Click", length = 0.2f });
            Inspector.Set(feedback, "hoverSound", new AudioClip { name = "UI Hover", length = 0.1f });
            AddUI<Image>("Menu Button", hud.transform, new Vector2(160f, 40f)).gameObject.AddComponent<Button>();
            AddUI<Image>("Quit Button", hud.transform, new Vector2(160f, 40f)).gameObject.AddComponent<Button>().onClick.AddListener(quit._QuitApp);

            Toggle rootMotion = AddUI<Image>("Root Motion Toggle", hud.transform, new Vector2(40f, 40f)).gameObject.AddComponent<Toggle>();
            var character = new GameObject("Animated Character");
            character.AddComponent<Animator>();
            character.AddComponent<AnimatorControl>().rootMotionToggle = rootMotion;

            CreateObject("Tutorial Zone", new Vector3(0f, 0f, 6f), 1f, true).AddComponent<TutorialTextTrigger>();
        }

        public static Canvas CreateCanvas(string name)
        {
            var canvasObject = new GameObject(name, typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            return canvasObject.GetComponent<Canvas>();
        }

        public static T AddUI<T>(string name, Transform parent, Vector2 size) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            ((RectTransform)go.transform).sizeDelta = size;
            return go.AddComponent<T>();
        }
    }
}
