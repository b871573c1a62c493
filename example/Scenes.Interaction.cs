using System.Collections.Generic;
using System.Reflection;
using SELSAREL.CameraSystems;
using SELSAREL.InteractionSystem;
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

        /// <summary>The camera that follows the player, the scene's event system, the spawn point a
        /// scene transition lands on, and the interactables west of the player: a healing station and
        /// a gate back to the Hub.</summary>
        static partial void AddInteractionParts(GameObject player)
        {
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            camera.AddComponent<TPSCameraController>().TargetToFollow = player.transform;

            var eventSystem = new GameObject("EventSystem");
            eventSystem.AddComponent<EventSystem>();
            eventSystem.AddComponent<StandaloneInputModule>();

            new GameObject("PlayerSpawnPoint").transform.position = new Vector3(-2f, 0f, 6f);

            GameObject healing = CreateObject("Healing Station", new Vector3(-6f, 0f, 0f), 1f, true);
            JUHealingInteractable heal = healing.AddComponent<JUHealingInteractable>();
            SetField(heal, "healSound", new AudioClip { name = "Heal" });

            GameObject gate = CreateObject("Hub Gate", new Vector3(-10f, 0f, 0f), 1f, true);
            JUSceneTransitionInteractable transition = gate.AddComponent<JUSceneTransitionInteractable>();
            SetField(transition, "destinationSceneName", "Hub");
            SetField(transition, "destinationSpawnMode", JUSceneTransitionInteractable.DestinationSpawnMode.NamedSpawnPoint);
        }

        /// <summary>Sets a serialised field the way a scene file would.</summary>
        static void SetField(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }
    }
}
