// Example host: the player's state persistence and a saved holdable item lying in the scene.
using LANSATIA.SaveLoad;
using SELSAREL.ItemSystem;
using UnityEngine;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>The player keeps its currency, items, ammo, equipped items and costume across
        /// scene loads (in memory, profile "default"); the scene also holds a flashlight whose
        /// unlocked state and quantity are saved for that scene.</summary>
        static partial void AddSaveToPlayer(GameObject player)
        {
            player.AddComponent<JUPlayerStatePersistence>();

            GameObject flashlight = CreateObject("Flashlight", new Vector3(-6f, 0f, -6f), 0.3f, true);
            var item = flashlight.AddComponent<GeneralHoldableObject>();
            item.ItemName = "Flashlight";
            item.MaxItemQuantity = 1;
            flashlight.AddComponent<JUSaveLoadGeneralItem>();
        }

        /// <summary>A new run of the program starts with an empty in-memory store, as a new
        /// process would (the host keeps one process across runs).</summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ForgetPlayerStateOfLastRun()
        {
            PlayerStateStore.Clear("default");
        }
    }
}
