// Example host: the player's costumes and the shop stand of SampleScene.
using SELSAREL;
using SELSAREL.CostumeSystem;
using SELSAREL.InventorySystem;
using UnityEngine;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>The costume ids the placeholder art stands for: the default one, the always
        /// unlocked bodysuit, the two shop costumes and the one that starts locked.</summary>
        public static readonly string[] CostumeNames = { "Costume A", "bodysuit", "bunny", "maid", "Hada" };

        /// <summary>A character under the player holding a "CostumeRoot" of blank costume objects,
        /// with its foot placement and the costume manager that collects them.</summary>
        static partial void AddCostumeToPlayer(GameObject player)
        {
            // Built inactive so the manager wakes with its fields set, as a saved scene holds them.
            var character = new GameObject("Character");
            character.SetActive(false);
            character.transform.SetParent(player.transform, false);
            var costumeRoot = new GameObject("CostumeRoot");
            costumeRoot.transform.SetParent(character.transform, false);
            foreach (string costumeName in CostumeNames)
                new GameObject(costumeName).transform.SetParent(costumeRoot.transform, false);

            character.AddComponent<JUFootPlacement>();
            var costumes = character.AddComponent<JUCostumeManager>();
            costumes.AutoCollectDirectChildren = true;
            character.SetActive(true);
        }

        /// <summary>The shop stand: its default products (UMP ammo, the "bunny" and "maid"
        /// costumes) and the interactable that opens the shop screen, built on demand.</summary>
        static partial void AddShopParts(GameObject player)
        {
            GameObject stand = CreateObject("Shop Stand", new Vector3(6f, 0f, -6f), 1f, true);
            stand.AddComponent<JUShop>();
            stand.AddComponent<JUShopInteractable>();
        }
    }
}
