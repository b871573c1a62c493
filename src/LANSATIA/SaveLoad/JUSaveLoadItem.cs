using SELSAREL.ItemSystem;
using System;
using UnityEngine;

namespace LANSATIA.SaveLoad
{
    /// <summary>
    /// Saves the unlocked state and quantity of the item T on this object to PlayerPrefs when the
    /// object is disabled (a scene unload, the end of the run) or Save is called, and gives them
    /// back to the item when the object wakes again, before any Start can hide a locked item. In
    /// Scene mode the saved state belongs to the scene the object is in; in Global mode one state is
    /// shared by every scene that holds an object at the same place in the hierarchy.
    /// </summary>
    public class JUSaveLoadItem<T> : MonoBehaviour, ISave where T : JUItem
    {
        public SaveLoadModes SaveMode = SaveLoadModes.Scene;

        private T item;

        /// <summary>
        /// "JU_SAVE_ITEM_", the scene name in Scene mode, then the object's hierarchy path.
        /// </summary>
        private string SaveKey
        {
            get
            {
                string path = name;
                for (Transform parent = transform.parent; parent != null; parent = parent.parent)
                {
                    path = parent.name + "/" + path;
                }

                string scene = SaveMode == SaveLoadModes.Scene ? gameObject.scene.name + ":" : "";
                return "JU_SAVE_ITEM_" + scene + path;
            }
        }

        private void Awake()
        {
            Load();
        }

        private void OnDisable()
        {
            Save();
        }

        public void Save()
        {
            if (!FindItem())
            {
                return;
            }

            ItemSaveState state = new ItemSaveState { Unlocked = item.Unlocked, Quantity = item.ItemQuantity };
            PlayerPrefs.SetString(SaveKey, JsonUtility.ToJson(state));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Nothing changes when no state was saved for this object; a saved quantity is kept
        /// between 0 and MaxItemQuantity.
        /// </summary>
        private void Load()
        {
            if (!FindItem() || !PlayerPrefs.HasKey(SaveKey))
            {
                return;
            }

            ItemSaveState state = JsonUtility.FromJson<ItemSaveState>(PlayerPrefs.GetString(SaveKey));
            if (state == null)
            {
                return;
            }

            item.Unlocked = state.Unlocked;
            item.ItemQuantity = Mathf.Clamp(state.Quantity, 0, item.MaxItemQuantity);
        }

        private bool FindItem()
        {
            if (item == null)
            {
                item = GetComponent<T>();
            }

            return item != null;
        }

        [Serializable]
        private class ItemSaveState
        {
            public bool Unlocked;
            public int Quantity;
        }
    }
}
