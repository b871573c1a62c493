// Example host: the player's state persistence and the player's saved flashlight.
using LANSATIA.SaveLoad;
using SELSAREL.ItemSystem;
using UnityEngine;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>The player keeps its currency, items, ammo, equipped items and costume across
        /// scene loads (in memory, profile "default") and runs (in PlayerPrefs); its flashlight,
        /// locked until picked up, saves its unlocked state and quantity for every scene.</summary>
        static partial void AddSaveToPlayer(GameObject player)
        {
            Inspector.Set(player.AddComponent<JUPlayerStatePersistence>(), "persistToPlayerPrefs", true);

            var item = new GameObject("Flashlight").AddComponent<GeneralHoldableObject>();
            item.transform.SetParent(player.transform.Find("Items"), false);
            item.ItemName = "Flashlight";
            item.MaxItemQuantity = 1;
            item.gameObject.AddComponent<JUSaveLoadGeneralItem>().SaveMode = SaveLoadModes.Global;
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
