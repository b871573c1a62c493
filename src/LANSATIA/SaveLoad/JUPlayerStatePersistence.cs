/*
 * Captures the character's inventory, weapon ammo, equipped items and costumes into a PlayerState
 * and keeps it in a static store keyed by profile, which outlives this component. The state can
 * also be mirrored to PlayerPrefs as JSON. Awake fills the store from PlayerPrefs. Start waits
 * restoreDelayFrames frames, applies the stored state, and then applies the separate
 * preview-costume keys. Saves happen on a timed coroutine and when the component is disabled or
 * the application quits. Restoring matches each saved entry to a live item by item name,
 * GameObject name or switch id, always on the same hand.
 */
using SELSAREL;
using SELSAREL.CostumeSystem;
using SELSAREL.InventorySystem;
using SELSAREL.ItemSystem;
using SELSAREL.WeaponSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace LANSATIA.SaveLoad
{
    /// <summary>
    /// Entries live in a static field, so they survive component destruction and scene changes for
    /// as long as that field lives. Null and empty ids share the "default" entry.
    /// </summary>
    public static class PlayerStateStore
    {
        /// <summary>
        /// Callers get the stored instances themselves, so editing a returned PlayerState changes
        /// the store directly without calling Set.
        /// </summary>
        private static readonly Dictionary<string, JUPlayerStatePersistence.PlayerState> States = new Dictionary<string, JUPlayerStatePersistence.PlayerState>();

        /// <summary>
        /// Returns the existing entry, or inserts a new one whose ProfileId is already the
        /// normalized key.
        /// </summary>
        public static JUPlayerStatePersistence.PlayerState GetOrCreate(string profileId)
        {
            profileId = NormalizeProfileId(profileId);
            if (!States.TryGetValue(profileId, out JUPlayerStatePersistence.PlayerState state))
            {
                state = new JUPlayerStatePersistence.PlayerState { ProfileId = profileId };
                States.Add(profileId, state);
            }

            return state;
        }

        public static bool TryGet(string profileId, out JUPlayerStatePersistence.PlayerState state)
        {
            return States.TryGetValue(NormalizeProfileId(profileId), out state);
        }

        /// <summary>
        /// A null state is ignored. The state's ProfileId is overwritten with the normalized key,
        /// so JSON loaded with a different id is re-keyed to this profile.
        /// </summary>
        public static void Set(string profileId, JUPlayerStatePersistence.PlayerState state)
        {
            if (state == null)
            {
                return;
            }

            profileId = NormalizeProfileId(profileId);
            state.ProfileId = profileId;
            States[profileId] = state;
        }

        public static void Clear(string profileId)
        {
            States.Remove(NormalizeProfileId(profileId));
        }

        /// <summary>
        /// For example, null or "" both become "default", so they collide with a profile literally
        /// named "default".
        /// </summary>
        private static string NormalizeProfileId(string profileId)
        {
            return string.IsNullOrEmpty(profileId) ? "default" : profileId;
        }
    }

    [AddComponentMenu("LANSATIA TPS/Save Load/LANSATIA Player State Persistence")]
    [RequireComponent(typeof(JUInventory))]
    public class JUPlayerStatePersistence : MonoBehaviour
    {
        [Header("Profile")]
        [SerializeField] private string profileId = "default";
        [SerializeField] private bool loadOnStart = true;
        [SerializeField] private bool saveOnDisable = true;
        [SerializeField] private bool saveOnApplicationQuit = true;

        [Header("Auto Save")]
        [SerializeField] private bool autoSave = true;
        /// <summary>
        /// The interval is read once, when AutoSaveRoutine builds its WaitForSeconds. A change
        /// takes effect only when the routine restarts.
        /// </summary>
        [SerializeField, Min(0.1f)] private float autoSaveInterval = 1.0f;

        [Header("Restore")]
        [SerializeField] private bool restoreCurrency = true;
        [SerializeField] private bool restoreItemUnlockAndQuantity = true;
        [SerializeField] private bool restoreWeaponAmmo = true;
        [SerializeField] private bool restoreEquippedItems = true;
        [SerializeField] private bool restoreCostume = true;
        /// <summary>
        /// When on, SaveNow also writes JSON under PlayerPrefsKey, and Awake and LoadNow read it
        /// back into the store.
        /// </summary>
        [SerializeField] private bool persistToPlayerPrefs = false;
        [SerializeField] private bool clearStateOnStart = false;
        /// <summary>
        /// With 0, the loop in LoadAfterSetup does not run and the load happens synchronously
        /// inside Start. With 1, it happens on the next frame.
        /// </summary>
        [SerializeField, Min(0)] private int restoreDelayFrames = 1;

        [Header("Events")]
        public UnityEvent OnStateSaved;
        public UnityEvent OnStateLoaded;

        private JUInventory inventory;
        private JUCharacterController character;
        private JUCostumeManager costumeManager;
        private Coroutine autoSaveRoutine;
        /// <summary>
        /// Set in OnApplicationQuit so the OnDisable that follows during shutdown does not save a
        /// second time.
        /// </summary>
        private bool applicationQuitting;

        /// <summary>
        /// The profile id is appended so that different profiles use separate PlayerPrefs entries.
        /// </summary>
        private string PlayerPrefsKey => "JU_PLAYER_STATE_" + profileId;
        private string PreviewCostumeKey => "JU_PREVIEW_EQUIPPED_COSTUME_" + profileId;
        private string PreviewUnlockedCostumesKey => "JU_PREVIEW_UNLOCKED_COSTUMES_" + profileId;

        private void Awake()
        {
            inventory = GetComponent<JUInventory>();
            character = GetComponent<JUCharacterController>();
            // Passing true finds the costume manager even on an inactive child.
            costumeManager = GetComponentInChildren<JUCostumeManager>(true);

            // Runs before anything loads. It wipes the memory entry, all three PlayerPrefs keys
            // and the shop purchase records, then flushes PlayerPrefs to disk.
            if (clearStateOnStart)
            {
                PlayerStateStore.Clear(profileId);
                PlayerPrefs.DeleteKey(PlayerPrefsKey);
                PlayerPrefs.DeleteKey(PreviewCostumeKey);
                PlayerPrefs.DeleteKey(PreviewUnlockedCostumesKey);
                if (costumeManager != null)
                {
                    costumeManager.ClearShopPurchaseRecords();
                }

                PlayerPrefs.Save();
            }

            // Done in Awake so the store is filled before Start's delayed load. It replaces any
            // in-memory state for this profile with the PlayerPrefs copy.
            if (persistToPlayerPrefs)
            {
                LoadStoreFromPlayerPrefs();
            }
        }

        private void Start()
        {
            if (loadOnStart)
            {
                StartCoroutine(LoadAfterSetup());
            }

            if (autoSave)
            {
                autoSaveRoutine = StartCoroutine(AutoSaveRoutine());
            }
        }

        /// <summary>
        /// A disable ends the autosave routine, so a later enable starts it again; the first one
        /// starts in Start.
        /// </summary>
        private void OnEnable()
        {
            // The null check skips the first enable, which comes before Start has created the
            // routine. Stopping the old handle first keeps only one routine running.
            if (autoSave && autoSaveRoutine != null)
            {
                StopCoroutine(autoSaveRoutine);
                autoSaveRoutine = StartCoroutine(AutoSaveRoutine());
            }
        }

        private void OnDisable()
        {
            // When quitting, OnApplicationQuit has already saved, so this save is skipped.
            if (saveOnDisable && !applicationQuitting)
            {
                SaveNow();
            }
        }

        private void OnApplicationQuit()
        {
            applicationQuitting = true;

            if (saveOnApplicationQuit)
            {
                SaveNow();
            }
        }

        [ContextMenu("Save Player State")]
        public void SaveNow()
        {
            if (inventory == null)
            {
                inventory = GetComponent<JUInventory>();
            }

            if (inventory == null)
            {
                return;
            }

            PlayerState state = CaptureState();
            PlayerStateStore.Set(profileId, state);

            if (persistToPlayerPrefs)
            {
                PlayerPrefs.SetString(PlayerPrefsKey, JsonUtility.ToJson(state));
                PlayerPrefs.Save();
            }

            OnStateSaved?.Invoke();
        }

        [ContextMenu("Load Player State")]
        public void LoadNow()
        {
            if (inventory == null)
            {
                inventory = GetComponent<JUInventory>();
            }

            if (inventory == null)
            {
                return;
            }

            if (!PlayerStateStore.TryGet(profileId, out PlayerState state))
            {
                if (!persistToPlayerPrefs || !LoadStoreFromPlayerPrefs() || !PlayerStateStore.TryGet(profileId, out state))
                {
                    return;
                }
            }

            ApplyState(state);
            OnStateLoaded?.Invoke();
        }

        [ContextMenu("Clear Player State")]
        public void ClearState()
        {
            PlayerStateStore.Clear(profileId);
            PlayerPrefs.DeleteKey(PlayerPrefsKey);
            PlayerPrefs.DeleteKey(PreviewCostumeKey);
            PlayerPrefs.DeleteKey(PreviewUnlockedCostumesKey);

            if (costumeManager == null)
            {
                costumeManager = GetComponentInChildren<JUCostumeManager>(true);
            }

            if (costumeManager != null)
            {
                costumeManager.ClearShopPurchaseRecords();
            }

            PlayerPrefs.Save();
        }

        /// <summary>
        /// Writes straight into the stored state. It reaches PlayerPrefs only on the next SaveNow
        /// with persistence on. An existing key is updated in place, so keys stay unique.
        /// </summary>
        public void SetCustomString(string key, string value)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            PlayerState state = PlayerStateStore.GetOrCreate(profileId);
            state.ProfileId = profileId;
            StringState entry = state.CustomStrings.Find(x => x.Key == key);

            if (entry == null)
            {
                entry = new StringState { Key = key };
                state.CustomStrings.Add(entry);
            }

            entry.Value = value;
            PlayerStateStore.Set(profileId, state);
        }

        /// <summary>
        /// Returns defaultValue when the key is empty, the profile has no state, or the key is
        /// absent. A key stored with a null value returns null, not the default.
        /// </summary>
        public string GetCustomString(string key, string defaultValue = "")
        {
            if (string.IsNullOrEmpty(key))
            {
                return defaultValue;
            }

            if (!PlayerStateStore.TryGet(profileId, out PlayerState state))
            {
                return defaultValue;
            }

            StringState entry = state.CustomStrings.Find(x => x.Key == key);
            return entry == null ? defaultValue : entry.Value;
        }

        private IEnumerator LoadAfterSetup()
        {
            for (int i = 0; i < restoreDelayFrames; i++)
            {
                yield return null;
            }

            LoadNow();
            // Runs after LoadNow, even when nothing was loaded, so the preview keys override the
            // costume that RestoreCostume just set.
            ApplyPreviewCostumeState();
        }

        private IEnumerator AutoSaveRoutine()
        {
            WaitForSeconds wait = new WaitForSeconds(autoSaveInterval);

            // The first save comes one full interval after the routine starts.
            while (enabled)
            {
                yield return wait;
                SaveNow();
            }
        }

        private PlayerState CaptureState()
        {
            // The stored object is reused, so CustomStrings and Version are kept while Items and
            // Weapons are rebuilt from scratch on each capture.
            PlayerState state = PlayerStateStore.GetOrCreate(profileId);
            state.ProfileId = profileId;
            state.Currency = inventory.Currency;
            state.EquippedRightHandItemId = inventory.CurrentRightHandItemID;
            state.EquippedLeftHandItemId = inventory.CurrentLeftHandItemID;
            state.Items.Clear();
            state.Weapons.Clear();
            CaptureCostumeState(state);

            // Builds the item list lazily if the inventory has not set it up yet.
            if (inventory.AllItems == null)
            {
                inventory.SetupItems();
            }

            if (inventory.AllItems != null)
            {
                foreach (JUItem item in inventory.AllItems)
                {
                    if (item == null)
                    {
                        continue;
                    }

                    // Each non-null item lands in exactly one list: weapons in Weapons, with their
                    // ammo fields, and everything else in Items.
                    if (item is Weapon weapon)
                    {
                        state.Weapons.Add(CaptureWeaponState(weapon));
                    }
                    else
                    {
                        state.Items.Add(CaptureItemState(item));
                    }
                }
            }

            return state;
        }

        private ItemState CaptureItemState(JUItem item)
        {
            // Items that are not holdable are recorded with IsLeftHandItem false.
            JUHoldableItem holdable = item as JUHoldableItem;
            return new ItemState
            {
                ItemName = item.ItemName,
                GameObjectName = item.name,
                SwitchId = item.ItemSwitchID,
                IsLeftHandItem = holdable != null && holdable.IsLeftHandItem,
                Unlocked = item.Unlocked,
                Quantity = item.ItemQuantity
            };
        }

        private WeaponState CaptureWeaponState(Weapon weapon)
        {
            ItemState itemState = CaptureItemState(weapon);
            return new WeaponState
            {
                ItemName = itemState.ItemName,
                GameObjectName = itemState.GameObjectName,
                SwitchId = itemState.SwitchId,
                IsLeftHandItem = itemState.IsLeftHandItem,
                Unlocked = itemState.Unlocked,
                Quantity = itemState.Quantity,
                BulletsInMagazine = weapon.BulletsAmounts,
                TotalBullets = weapon.TotalBullets,
                InfiniteAmmo = weapon.InfiniteAmmo
            };
        }

        private void ApplyState(PlayerState state)
        {
            if (state == null)
            {
                return;
            }

            // Unlike CaptureState, this also rebuilds when the array is empty, not only when it is
            // null.
            if (inventory.AllItems == null || inventory.AllItems.Length == 0)
            {
                inventory.SetupItems();
            }

            if (restoreCurrency)
            {
                // A negative saved value is floored, e.g. -5 becomes 0. The event then tells
                // listeners the new amount.
                inventory.Currency = Mathf.Max(0, state.Currency);
                inventory.OnCurrencyChanged?.Invoke(inventory.Currency);
            }

            if (restoreItemUnlockAndQuantity)
            {
                // Weapons go through the item pass too, for unlock and quantity. Their ammo is
                // applied separately below.
                ApplyItemStates(state.Items);
                ApplyItemStates(state.Weapons);
            }

            if (restoreWeaponAmmo)
            {
                ApplyWeaponStates(state.Weapons);
            }

            // Visibility is refreshed after unlock changes and before items are equipped.
            inventory.RefreshInBodyItemVisibility();

            if (restoreEquippedItems)
            {
                RestoreEquippedItems(state);
            }

            if (restoreCostume)
            {
                RestoreCostume(state);
            }
        }

        private void CaptureCostumeState(PlayerState state)
        {
            if (state == null)
            {
                return;
            }

            if (state.UnlockedCostumeIds == null)
            {
                state.UnlockedCostumeIds = new List<string>();
            }

            state.UnlockedCostumeIds.Clear();
            state.EquippedCostumeId = "";

            if (costumeManager == null)
            {
                costumeManager = GetComponentInChildren<JUCostumeManager>(true);
            }

            if (costumeManager == null)
            {
                return;
            }

            state.EquippedCostumeId = costumeManager.EquippedCostumeId;
            state.UnlockedCostumeIds.AddRange(costumeManager.GetUnlockedCostumeIds());
        }

        private void RestoreCostume(PlayerState state)
        {
            if (state == null)
            {
                return;
            }

            if (costumeManager == null)
            {
                costumeManager = GetComponentInChildren<JUCostumeManager>(true);
            }

            if (costumeManager == null)
            {
                return;
            }

            costumeManager.ApplySavedState(state.UnlockedCostumeIds, state.EquippedCostumeId);
        }

        private void ApplyItemStates<T>(List<T> states) where T : ItemState
        {
            if (states == null)
            {
                return;
            }

            foreach (T itemState in states)
            {
                JUItem item = FindItem(itemState);
                if (item == null)
                {
                    continue;
                }

                item.Unlocked = itemState.Unlocked;
                // For example, a saved 12 with a MaxItemQuantity of 10 restores as 10. Negative
                // values become 0.
                item.ItemQuantity = Mathf.Clamp(itemState.Quantity, 0, item.MaxItemQuantity);
            }
        }

        private void ApplyWeaponStates(List<WeaponState> states)
        {
            if (states == null)
            {
                return;
            }

            foreach (WeaponState weaponState in states)
            {
                Weapon weapon = FindItem(weaponState) as Weapon;
                if (weapon == null)
                {
                    continue;
                }

                // For example, a saved 40 with a BulletsPerMagazine of 30 restores as 30. The
                // reserve is only floored at 0, with no upper cap.
                weapon.BulletsAmounts = Mathf.Clamp(weaponState.BulletsInMagazine, 0, weapon.BulletsPerMagazine);
                weapon.TotalBullets = Mathf.Max(0, weaponState.TotalBullets);
                weapon.InfiniteAmmo = weaponState.InfiniteAmmo;
            }
        }

        /// <summary>
        /// Switches through the character controller when there is one, otherwise directly through
        /// the inventory. true means the right hand and false the left. The saved ids, -1 by
        /// default, are passed on unchanged.
        /// </summary>
        private void RestoreEquippedItems(PlayerState state)
        {
            if (character == null)
            {
                character = GetComponent<JUCharacterController>();
            }

            if (character != null)
            {
                character.SwitchToItem(state.EquippedRightHandItemId, true);
                character.SwitchToItem(state.EquippedLeftHandItemId, false);
            }
            else
            {
                inventory.SwitchToItem(state.EquippedRightHandItemId, true);
                inventory.SwitchToItem(state.EquippedLeftHandItemId, false);
            }
        }

        /// <summary>
        /// Returns the first match in AllItems, so items that share a name resolve to the earliest
        /// one. An item matched by name wins over an earlier one that only shares the switch id.
        /// </summary>
        private JUItem FindItem(ItemState state)
        {
            if (state == null || inventory.AllItems == null)
            {
                return null;
            }

            // Holds the first item that matched only by switch id, returned when no item matches
            // by name.
            JUItem switchIdMatch = null;
            foreach (JUItem item in inventory.AllItems)
            {
                if (item == null)
                {
                    continue;
                }

                if (IsSameItem(item, state))
                {
                    // IsSameItem may have matched on either name. This check separates a name
                    // match, returned at once, from a switch-id-only match.
                    if (item.ItemName == state.ItemName || item.name == state.GameObjectName)
                    {
                        return item;
                    }

                    if (switchIdMatch == null)
                    {
                        switchIdMatch = item;
                    }
                }
            }

            return switchIdMatch;
        }

        private bool IsSameItem(JUItem item, ItemState state)
        {
            JUHoldableItem holdable = item as JUHoldableItem;
            // Items that are not holdable always pass the hand check. A holdable on the other hand
            // never matches, even when its name is identical.
            bool sameHand = holdable == null || holdable.IsLeftHandItem == state.IsLeftHandItem;

            // Empty saved names are skipped, so an item with a blank name cannot match a blank
            // saved name.
            if (!string.IsNullOrEmpty(state.ItemName) && item.ItemName == state.ItemName && sameHand)
            {
                return true;
            }

            if (!string.IsNullOrEmpty(state.GameObjectName) && item.name == state.GameObjectName && sameHand)
            {
                return true;
            }

            // Last resort: the same switch id on the same hand.
            return item.ItemSwitchID == state.SwitchId && sameHand;
        }

        /// <summary>
        /// Returns true only when the key exists, holds non-empty text and parses to a non-null
        /// state. That state then replaces the memory entry for this profile.
        /// </summary>
        private bool LoadStoreFromPlayerPrefs()
        {
            if (!PlayerPrefs.HasKey(PlayerPrefsKey))
            {
                return false;
            }

            string json = PlayerPrefs.GetString(PlayerPrefsKey);
            if (string.IsNullOrEmpty(json))
            {
                return false;
            }

            PlayerState state = JsonUtility.FromJson<PlayerState>(json);
            if (state == null)
            {
                return false;
            }

            PlayerStateStore.Set(profileId, state);
            return true;
        }

        private void ApplyPreviewCostumeState()
        {
            // Does nothing unless costumes are restored and at least one preview key exists.
            if (!restoreCostume || (!PlayerPrefs.HasKey(PreviewCostumeKey) && !PlayerPrefs.HasKey(PreviewUnlockedCostumesKey)))
            {
                return;
            }

            if (costumeManager == null)
            {
                costumeManager = GetComponentInChildren<JUCostumeManager>(true);
            }

            if (costumeManager == null)
            {
                return;
            }

            string savedEquippedCostumeId = PlayerPrefs.GetString(PreviewCostumeKey, "");
            // A missing id, or one the manager cannot find, falls back to the costume currently
            // equipped.
            if (string.IsNullOrEmpty(savedEquippedCostumeId) || costumeManager.FindCostume(savedEquippedCostumeId) == null)
            {
                savedEquippedCostumeId = costumeManager.EquippedCostumeId;
            }

            // The preview list is pipe-separated and merged into the currently unlocked ids,
            // skipping empty and duplicate ids. For example, "a||b" with [a] already unlocked
            // gives [a, b].
            List<string> unlockedCostumeIds = costumeManager.GetUnlockedCostumeIds();
            string savedUnlockedCostumes = PlayerPrefs.GetString(PreviewUnlockedCostumesKey, "");
            if (!string.IsNullOrEmpty(savedUnlockedCostumes))
            {
                string[] ids = savedUnlockedCostumes.Split('|');
                foreach (string id in ids)
                {
                    if (!string.IsNullOrEmpty(id) && !unlockedCostumeIds.Contains(id))
                    {
                        unlockedCostumeIds.Add(id);
                    }
                }
            }

            costumeManager.ApplySavedState(unlockedCostumeIds, savedEquippedCostumeId);
        }

        /// <summary>
        /// Serialized with JsonUtility, which writes only the public fields shown. Version starts
        /// at 1 and is not read anywhere in this component.
        /// </summary>
        [Serializable]
        public class PlayerState
        {
            public int Version = 1;
            public string ProfileId = "default";
            public int Currency;
            /// <summary>
            /// Both stay -1 until a capture fills them from the inventory's current item ids.
            /// </summary>
            public int EquippedRightHandItemId = -1;
            public int EquippedLeftHandItemId = -1;
            public string EquippedCostumeId = "";
            public List<string> UnlockedCostumeIds = new List<string>();
            public List<ItemState> Items = new List<ItemState>();
            public List<WeaponState> Weapons = new List<WeaponState>();
            /// <summary>
            /// Captures leave this list alone. Only SetCustomString changes it.
            /// </summary>
            public List<StringState> CustomStrings = new List<StringState>();
        }

        [Serializable]
        public class ItemState
        {
            public string ItemName;
            public string GameObjectName;
            public int SwitchId;
            public bool IsLeftHandItem;
            public bool Unlocked;
            public int Quantity;
        }

        [Serializable]
        public class WeaponState : ItemState
        {
            public int BulletsInMagazine;
            public int TotalBullets;
            public bool InfiniteAmmo;
        }

        [Serializable]
        public class StringState
        {
            public string Key;
            public string Value;
        }
    }
}
