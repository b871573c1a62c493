using SELSAREL;
using SELSAREL.FX;
using SELSAREL.TitleMenu;
using SELSAREL.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>The animation preview tool, the demo ending and the title it returns to.</summary>
        static partial void RegisterMoreScenes()
        {
            EngineHost.RegisterScene("AnimationPreview", BuildAnimationPreviewScene);
            EngineHost.RegisterScene("DemoEnding", BuildDemoEndingScene);
            EngineHost.RegisterScene("TitleScene", BuildTitleScene);
        }

        /// <summary>
        /// A camera with the studio background, the character under "CharacterRoot" with the
        /// player's costumes under "CostumeRoot", the preview manager with three motions (the last one
        /// locked as in the trial build) and the preview UI with the shared settings screen.
        /// </summary>
        public static void BuildAnimationPreviewScene()
        {
            var cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
            cameraObject.transform.position = new Vector3(0f, 1f, 3f);
            cameraObject.AddComponent<Camera>();
            cameraObject.AddComponent<AnimationPreviewBackgroundController>();
            cameraObject.AddComponent<OrbitCameraController>();

            var root = new GameObject("CharacterRoot");
            var character = new GameObject("Character");
            character.transform.SetParent(root.transform, false);
            character.AddComponent<Animator>().avatar = new Avatar { name = "Character Avatar", isHuman = true };
            character.AddComponent<JUCharacterController>().UseDefaultControllerInput = false;
            character.AddComponent<JUFootPlacement>();
            character.AddComponent<BodyLeanInert>();
            var costumes = new GameObject("CostumeRoot");
            costumes.transform.SetParent(root.transform, false);
            foreach (string costume in CostumeNames)
            {
                new GameObject(costume).transform.SetParent(costumes.transform, false);
            }

            GameObject dome = EngineHost.CreatePrefab("Dome");
            dome.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Dome Gradient" };

            var manager = new GameObject("Animation Preview Manager").AddComponent<AnimationPreviewManager>();
            manager.rifleGirlDomePrefab = dome;
            manager.previewMotions = new[]
            {
                PreviewMotion("Idle", 2f, false),
                PreviewMotion("Walk", 1f, false),
                PreviewMotion("Dance", 4f, true)
            };

            var ui = new GameObject("Animation Preview UI").AddComponent<AnimationPreviewUI>();
            ui.showCurrentClipText = true;
            ui.showSpeedText = true;
            ui.sharedSettingsPrefab = CreateSettingsScreenPrefab();
        }

        /// <summary>The ending picture with its music, returning to "TitleScene" on a click.</summary>
        public static void BuildDemoEndingScene()
        {
            var screen = new GameObject("Demo Ending").AddComponent<JUDemoEndingScreen>();
            Inspector.Set(screen, "backgroundSprite", new Sprite { name = "Demo Ending" });
            Inspector.Set(screen, "bgm", new AudioClip { name = "Ending Theme", length = 90f });
        }

        /// <summary>The title screen the demo ending returns to; nothing of it is scripted here.</summary>
        public static void BuildTitleScene()
        {
            new GameObject("Title");
        }

        static AnimationPreviewManager.PreviewMotion PreviewMotion(string name, float length, bool trialLocked)
        {
            return new AnimationPreviewManager.PreviewMotion
            {
                DisplayName = name,
                Motion = new AnimationClip { name = name + " Clip", length = length },
                DisableSelection = trialLocked
            };
        }

        /// <summary>The shared settings screen: a "BG" backdrop and a content panel.</summary>
        static GameObject CreateSettingsScreenPrefab()
        {
            GameObject settings = EngineHost.CreatePrefab("Settings Screen");
            settings.AddComponent<RectTransform>();
            settings.AddComponent<JU_UISettings>();
            new GameObject("BG", typeof(RectTransform), typeof(Image)).transform.SetParent(settings.transform, false);
            new GameObject("Content", typeof(RectTransform)).transform.SetParent(settings.transform, false);
            return settings;
        }
    }
}
