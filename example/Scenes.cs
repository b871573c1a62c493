using UnityEngine;

namespace Example
{
    /// <summary>
    /// The scenes the code loads by name, built in code as a scene would hold them. Each part of
    /// the game adds its objects in its own file (Scenes.*.cs) through the partial methods below.
    /// </summary>
    public static partial class Scenes
    {
        public static void RegisterAll()
        {
            EngineHost.RegisterScene("SampleScene", BuildSampleScene);
            EngineHost.RegisterScene("Hub", BuildHubScene);
            RegisterStageScene();
            RegisterMoreScenes();
        }

        static partial void RegisterMoreScenes();
        static partial void AddHealthToPlayer(GameObject player);
        static partial void AddInventoryToPlayer(GameObject player);
        static partial void AddInteractionToPlayer(GameObject player);
        static partial void AddCostumeToPlayer(GameObject player);
        static partial void AddSaveToPlayer(GameObject player);
        static partial void AddCoreParts(GameObject player);
        static partial void AddHealthParts(GameObject player);
        static partial void AddInventoryParts(GameObject player);
        static partial void AddInteractionParts(GameObject player);
        static partial void AddShopParts(GameObject player);

        public static void BuildSampleScene()
        {
            GameObject player = CreatePlayer();
            AddCoreParts(player);
            AddHealthParts(player);
            AddInventoryParts(player);
            AddInteractionParts(player);
            AddShopParts(player);
        }

        /// <summary>Set while the Hub is built: the base without SampleScene's practice enemies and start spawn point.</summary>
        static bool buildingHub;

        /// <summary>The Hub, where SimpleLevelTransition and the Hub Gate lead.</summary>
        static void BuildHubScene()
        {
            buildingHub = true;
            BuildSampleScene();
            buildingHub = false;
        }

        /// <summary>The "Player"-tagged player: a body collider, a rigidbody and the player's components.</summary>
        public static GameObject CreatePlayer()
        {
            var player = new GameObject("Player") { tag = "Player" };
            player.AddComponent<Rigidbody>().isKinematic = true;
            player.AddComponent<SphereCollider>();
            AddHealthToPlayer(player);
            AddInventoryToPlayer(player);
            AddInteractionToPlayer(player);
            AddCostumeToPlayer(player);
            AddSaveToPlayer(player);
            return player;
        }

        /// <summary>A plain object with a sphere collider, placed in the scene.</summary>
        public static GameObject CreateObject(string name, Vector3 position, float radius = 0.5f, bool trigger = false)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            var col = go.AddComponent<SphereCollider>();
            col.radius = radius;
            col.isTrigger = trigger;
            return go;
        }
    }
}
