using SELSAREL;
using SELSAREL.CameraSystems;
using SELSAREL.InteractionSystem;
using SELSAREL.SceneManagement;
using SELSAREL.TitleMenu;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>The player's interaction system: E starts the nearest interactable in reach.</summary>
        static partial void AddInteractionToPlayer(GameObject player)
        {
            player.AddComponent<JUInteractionSystem>();
        }

        /// <summary>The camera that follows the player, the scene's event system, the pause, the spawn point a
        /// scene transition lands on, the start spawn point a return from battle lands on (not in the
        /// Hub), and four interactables west of the player: a healing station, a gate back to the Hub,
        /// the sortie board, whose stages name the scene "Stage01", and the way to the costume-change
        /// screen (AnimationPreview).</summary>
        static partial void AddInteractionParts(GameObject player)
        {
            AddCameraAndEventSystem(player);

            new GameObject("PlayerSpawnPoint").transform.position = new Vector3(-2f, 0f, 6f);
            if (!buildingHub) new GameObject("Title Start Spawn Point").AddComponent<JUTitleStartSpawnPoint>().transform.position = new Vector3(-12f, 0f, 3f);
            new GameObject("Pause Game").AddComponent<JUPauseGame>();

            GameObject healing = CreateObject("Healing Station", new Vector3(-6f, 0f, 0f), 1f, true);
            JUHealingInteractable heal = healing.AddComponent<JUHealingInteractable>();
            Inspector.Set(heal, "healSound", new AudioClip { name = "Heal" });

            GameObject gate = CreateObject("Hub Gate", new Vector3(-10f, 0f, 0f), 1f, true);
            JUSceneTransitionInteractable transition = gate.AddComponent<JUSceneTransitionInteractable>();
            Inspector.Set(transition, "destinationSceneName", "Hub");
            Inspector.Set(transition, "destinationSpawnMode", JUSceneTransitionInteractable.DestinationSpawnMode.NamedSpawnPoint);

            GameObject boardObject = CreateObject("Sortie Board", new Vector3(-14f, 0f, 0f), 1f, true);
            JUSortieBoard board = boardObject.AddComponent<JUSortieBoard>();
            board.Stages.Clear();
            board.Stages.Add(new JUSortieBoard.SortieStage { Id = "stage_01", DisplayName = "ベーシック", Subtitle = "港湾警備基地", Description = "標準的な交戦エリアです。", SceneName = "Stage01", RequiredCurrency = 100, ConsumeCurrencyOnSortie = true });
            board.Stages.Add(new JUSortieBoard.SortieStage { Id = "stage_02", DisplayName = "ベーシック", Subtitle = "整備基地", Description = "中距離戦向けのエリアです。", SceneName = "Stage01", RequiredCurrency = 100000, ConsumeCurrencyOnSortie = true });
            board.Stages.Add(new JUSortieBoard.SortieStage { Id = "stage_03", DisplayName = "演習", Subtitle = "準備中", Description = "出撃先はまだ決まっていません。", SceneName = "" });
            board.Stages.Add(new JUSortieBoard.SortieStage { Id = "stage_ace", DisplayName = "エースマッチ", Subtitle = "暗礁宙域", Description = "高難度の出撃エリアです。", SceneName = "Stage01", Locked = true });
            boardObject.AddComponent<JUSortieInteractable>();

            GameObject wardrobe = CreateObject("Costume Change", new Vector3(-18f, 0f, 0f), 1f, true);
            JUSceneTransitionInteractable toPreview = wardrobe.AddComponent<JUSceneTransitionInteractable>();
            Inspector.Set(toPreview, "destinationSceneName", "AnimationPreview");
            Inspector.Get<JUSceneTransitionInteractable.DialogTextSettings>(toPreview, "text").Message = "衣装変更画面に移動しますか？";
        }

        /// <summary>The camera that follows the player and the scene's event system.</summary>
        static void AddCameraAndEventSystem(GameObject player)
        {
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            camera.AddComponent<TPSCameraController>().TargetToFollow = player.transform;

            var eventSystem = new GameObject("EventSystem");
            eventSystem.AddComponent<EventSystem>();
            eventSystem.AddComponent<StandaloneInputModule>();
        }
    }
}
