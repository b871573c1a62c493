/*
 * Keeps a list of costume entries, tracks which are unlocked and which one is equipped, and on
 * equipping shows that costume's object, sets blend shape weights and passes sole-height values to
 * a foot placement component. Unlock flags come from rules re-applied on each refresh: one id is
 * locked on the first refresh, one is always unlocked, shop costumes follow purchase flags kept in
 * PlayerPrefs through JUCostumePurchaseStore, and the rest follow UnlockedByDefault or the default
 * id. Awake refreshes the list and records each renderer's starting blend shape weights before
 * equipping the default, so later equips can reset to those weights. ApplySavedState rebuilds
 * unlocks from the base rules before reapplying a saved list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SELSAREL.CostumeSystem
{
    [DisallowMultipleComponent]
    [AddComponentMenu("JU TPS/Third Person System/Additionals/Costume Manager")]
    public class JUCostumeManager : MonoBehaviour
    {
        /// <summary>
        /// These ids are compared through CostumeIdEquals, ignoring case, so an entry whose
        /// CostumeId is "BodySuit" gets the same always-unlocked rule as "bodysuit".
        /// </summary>
        private const string BodySuitCostumeId = "bodysuit";
        /// <summary>
        /// Checked by IsInitiallyLockedCostume, which locks this id on the first refresh and in
        /// GetBaseUnlockState.
        /// </summary>
        private const string CastOffCostumeId = "Hada";
        /// <summary>
        /// This id and the next are treated as shop costumes even when the entry's
        /// RequiresShopPurchase flag is off, and ClearKnownShopPurchaseRecords clears their
        /// purchase flags.
        /// </summary>
        private const string NutsBunnyCostumeId = "bunny";
        private const string MooMooMaidCostumeId = "maid";

        /// <summary>
        /// Raised only after a successful equip, once visibility, blend shapes and grounding are
        /// applied.
        /// </summary>
        public event Action<CostumeEntry> CostumeEquipped;
        /// <summary>
        /// Raised only when UnlockCostume turns the flag from false to true; the refresh rules and
        /// the reset in ApplySavedState set IsUnlocked directly and raise nothing.
        /// </summary>
        public event Action<CostumeEntry> CostumeUnlocked;

        /// <summary>
        /// Order matters: FindCostume returns the first entry whose id matches exactly
        /// (case-sensitive), and ApplyDefaultCostume falls back to the first unlocked entry.
        /// </summary>
        public List<CostumeEntry> Costumes = new List<CostumeEntry>();
        [Header("Costumes")]
        public Transform CostumeRoot;
        public string DefaultCostumeId = "costume_a";
        public bool ApplyDefaultOnAwake = true;
        public bool KeepDefaultUnlocked = true;

        [Header("Blend Shapes")]
        public bool ApplyBlendShapesOnEquip = true;
        /// <summary>
        /// Without the reset, weights set by the previous costume stay on shapes the new costume
        /// does not list.
        /// </summary>
        public bool ResetBlendShapesBeforeApply = true;

        [Header("Footwear Grounding")]
        public bool ApplyFootwearGroundingOnEquip = true;

        [Header("Setup")]
        public bool AutoCollectDirectChildren;

        /// <summary>
        /// Filled lazily by ResolveFootwearFootPlacement when not assigned in the inspector.
        /// </summary>
        [SerializeField] private JUFootPlacement footwearFootPlacement;

        /// <summary>
        /// Starts empty, so GetEquippedCostume returns null until an equip succeeds, because
        /// FindCostume rejects an empty id.
        /// </summary>
        private string equippedCostumeId = "";
        /// <summary>
        /// Set after the first ApplyDefaultUnlocks that sees at least one entry.
        /// </summary>
        private bool initialLocksApplied;
        /// <summary>
        /// Per renderer, the weights read when cached, indexed by blend shape index;
        /// RestoreDefaultBlendShapeWeights writes them back.
        /// </summary>
        private readonly Dictionary<SkinnedMeshRenderer, float[]> defaultBlendShapeWeights = new Dictionary<SkinnedMeshRenderer, float[]>();

        public string EquippedCostumeId
        {
            get { return equippedCostumeId; }
        }

        /// <summary>
        /// Weights are cached before ApplyDefaultCostume so the recorded defaults are the values
        /// before any costume has changed them.
        /// </summary>
        private void Awake()
        {
            RefreshCostumes();
            CacheDefaultBlendShapeWeights();
            ResolveFootwearFootPlacement();

            if (ApplyDefaultOnAwake)
                ApplyDefaultCostume();
        }

        /// <summary>
        /// Runs in the editor when inspector values change, so entries get an id and display name
        /// without entering play mode.
        /// </summary>
        private void OnValidate()
        {
            EnsureCostumeIds();
        }

        [ContextMenu("Refresh Costumes")]
        public void RefreshCostumes()
        {
            if (AutoCollectDirectChildren)
                CollectDirectChildren();

            EnsureCostumeIds();
            ApplyDefaultUnlocks();
        }

        public bool HasCostume(string costumeId)
        {
            return FindCostume(costumeId) != null;
        }

        public bool IsUnlocked(string costumeId)
        {
            CostumeEntry costume = FindCostume(costumeId);
            return costume != null && costume.IsUnlocked;
        }

        /// <summary>
        /// Returns true for an already unlocked costume too; a shop costume is refused until its
        /// purchase flag is set, and its IsUnlocked is left unchanged.
        /// </summary>
        public bool UnlockCostume(string costumeId, bool autoEquip = false)
        {
            CostumeEntry costume = FindCostume(costumeId);
            if (costume == null)
                return false;

            if (RequiresShopPurchase(costume) && !JUCostumePurchaseStore.IsPurchased(costume.CostumeId))
                return false;

            bool wasUnlocked = costume.IsUnlocked;
            costume.IsUnlocked = true;

            if (!wasUnlocked)
            {
                if (CostumeUnlocked != null)
                    CostumeUnlocked(costume);
            }

            if (autoEquip)
                EquipCostume(costume.CostumeId);

            return true;
        }

        /// <summary>
        /// The purchase is recorded first so the purchase check inside UnlockCostume passes; the
        /// flag is written under the entry's own id.
        /// </summary>
        public bool UnlockCostumeFromShop(string costumeId, bool autoEquip = false)
        {
            CostumeEntry costume = FindCostume(costumeId);
            if (costume == null)
                return false;

            JUCostumePurchaseStore.MarkPurchased(costume.CostumeId);
            return UnlockCostume(costume.CostumeId, autoEquip);
        }

        /// <summary>
        /// Clears the two known shop ids even when they have no entry, then clears and relocks each
        /// shop entry in the list; the equipped costume and its visuals are not changed.
        /// </summary>
        public void ClearShopPurchaseRecords()
        {
            ClearKnownShopPurchaseRecords();

            if (Costumes == null)
                return;

            for (int i = 0; i < Costumes.Count; i++)
            {
                CostumeEntry costume = Costumes[i];
                if (costume == null)
                    continue;

                if (RequiresShopPurchase(costume))
                {
                    JUCostumePurchaseStore.ClearPurchased(costume.CostumeId);
                    costume.IsUnlocked = false;
                }
            }
        }

        public static void ClearKnownShopPurchaseRecords()
        {
            JUCostumePurchaseStore.ClearPurchased(NutsBunnyCostumeId);
            JUCostumePurchaseStore.ClearPurchased(MooMooMaidCostumeId);
        }

        /// <summary>
        /// Unknown or locked ids return false with nothing changed; equipping the already equipped
        /// id runs every step again and raises CostumeEquipped again.
        /// </summary>
        public bool EquipCostume(string costumeId)
        {
            CostumeEntry costume = FindCostume(costumeId);
            if (costume == null || !costume.IsUnlocked)
                return false;

            equippedCostumeId = costume.CostumeId;
            ApplyCostumeVisibility();
            ApplyCostumeBlendShapes(costume);
            ApplyCostumeFootwearGrounding(costume);

            if (CostumeEquipped != null)
                CostumeEquipped(costume);

            return true;
        }

        /// <summary>
        /// With nothing equipped the costume is null, so ApplyCostumeFootwearGrounding sends the
        /// neutral values.
        /// </summary>
        public void RefreshFootwearGrounding()
        {
            ApplyCostumeFootwearGrounding(GetEquippedCostume());
        }

        public CostumeEntry GetEquippedCostume()
        {
            return FindCostume(equippedCostumeId);
        }

        /// <summary>
        /// Null or empty ids and null entries give null; the match is exact and case-sensitive,
        /// unlike the special-id rules.
        /// </summary>
        public CostumeEntry FindCostume(string costumeId)
        {
            if (string.IsNullOrEmpty(costumeId) || Costumes == null)
                return null;

            for (int i = 0; i < Costumes.Count; i++)
            {
                CostumeEntry costume = Costumes[i];
                if (costume != null && costume.CostumeId == costumeId)
                    return costume;
            }

            return null;
        }

        /// <summary>
        /// Returns a new list on each call, in list order, skipping entries with empty ids; this
        /// matches the list ApplySavedState takes.
        /// </summary>
        public List<string> GetUnlockedCostumeIds()
        {
            List<string> unlockedIds = new List<string>();
            if (Costumes == null)
                return unlockedIds;

            for (int i = 0; i < Costumes.Count; i++)
            {
                CostumeEntry costume = Costumes[i];
                if (costume != null && costume.IsUnlocked && !string.IsNullOrEmpty(costume.CostumeId))
                    unlockedIds.Add(costume.CostumeId);
            }

            return unlockedIds;
        }

        /// <summary>
        /// Every entry is first reset to its base state so unlocks absent from the saved list are
        /// dropped; saved ids go through UnlockCostume, so a shop costume without a purchase flag
        /// stays locked and CostumeUnlocked fires for each newly unlocked one.
        /// </summary>
        public void ApplySavedState(List<string> unlockedCostumeIds, string equippedId)
        {
            RefreshCostumes();

            if (Costumes != null)
            {
                for (int i = 0; i < Costumes.Count; i++)
                {
                    CostumeEntry costume = Costumes[i];
                    if (costume != null)
                        costume.IsUnlocked = GetBaseUnlockState(costume);
                }
            }

            if (unlockedCostumeIds != null)
            {
                for (int i = 0; i < unlockedCostumeIds.Count; i++)
                    UnlockCostume(unlockedCostumeIds[i]);
            }

            // A missing or locked saved equip falls back to the default selection.
            if (!string.IsNullOrEmpty(equippedId) && IsUnlocked(equippedId))
                EquipCostume(equippedId);
            else
                ApplyDefaultCostume();
        }

        /// <summary>
        /// Prefers DefaultCostumeId if unlocked, otherwise the first unlocked entry; for example,
        /// with "costume_a" locked and entries [locked, "b" unlocked, "c" unlocked] it equips "b".
        /// With nothing unlocked, no equip happens and the previous one stays.
        /// </summary>
        public void ApplyDefaultCostume()
        {
            RefreshCostumes();

            if (!string.IsNullOrEmpty(DefaultCostumeId) && IsUnlocked(DefaultCostumeId))
            {
                EquipCostume(DefaultCostumeId);
                return;
            }

            if (Costumes == null)
                return;

            for (int i = 0; i < Costumes.Count; i++)
            {
                CostumeEntry costume = Costumes[i];
                if (costume != null && costume.IsUnlocked)
                {
                    EquipCostume(costume.CostumeId);
                    return;
                }
            }
        }

        /// <summary>
        /// Entries with HideWhenNotEquipped off or no root object are left as they are.
        /// </summary>
        private void ApplyCostumeVisibility()
        {
            if (Costumes == null)
                return;

            for (int i = 0; i < Costumes.Count; i++)
            {
                CostumeEntry costume = Costumes[i];
                if (costume == null || costume.CostumeRoot == null || !costume.HideWhenNotEquipped)
                    continue;

                costume.CostumeRoot.SetActive(costume.CostumeId == equippedCostumeId);
            }
        }

        /// <summary>
        /// Settings with a missing renderer or mesh, or an index outside the mesh's blend shape
        /// range, are skipped.
        /// </summary>
        private void ApplyCostumeBlendShapes(CostumeEntry costume)
        {
            if (!ApplyBlendShapesOnEquip || costume == null)
                return;

            if (ResetBlendShapesBeforeApply)
                RestoreDefaultBlendShapeWeights();

            if (costume.BlendShapeSettings == null)
                return;

            for (int i = 0; i < costume.BlendShapeSettings.Count; i++)
            {
                BlendShapeSetting setting = costume.BlendShapeSettings[i];
                if (setting == null || setting.TargetRenderer == null || setting.TargetRenderer.sharedMesh == null)
                    continue;

                // The name is tried first; for example, a name not found with BlendShapeIndex -1
                // resolves to -1 and the setting is skipped.
                int index = ResolveBlendShapeIndex(setting);
                if (index < 0 || index >= setting.TargetRenderer.sharedMesh.blendShapeCount)
                    continue;

                setting.TargetRenderer.SetBlendShapeWeight(index, setting.Weight);
            }
        }

        /// <summary>
        /// Resolved on each call because the field may still be unassigned; the neutral values 0, 1
        /// and 12 match the CostumeEntry defaults for offset, BodyCompensation and TransitionSpeed.
        /// </summary>
        private void ApplyCostumeFootwearGrounding(CostumeEntry costume)
        {
            ResolveFootwearFootPlacement();
            if (footwearFootPlacement == null)
                return;

            if (!ApplyFootwearGroundingOnEquip || costume == null || !costume.EnableFootwearGrounding)
            {
                footwearFootPlacement.SetCostumeFootwearGrounding(0f, 1f, 12f);
                return;
            }

            footwearFootPlacement.SetCostumeFootwearGrounding(
                costume.SoleHeightOffset,
                costume.BodyCompensation,
                costume.TransitionSpeed);
        }

        /// <summary>
        /// Search order is this object, then its parents, then its children including inactive
        /// ones; the first found is kept.
        /// </summary>
        private void ResolveFootwearFootPlacement()
        {
            if (footwearFootPlacement != null)
                return;

            footwearFootPlacement = GetComponent<JUFootPlacement>();

            if (footwearFootPlacement == null)
                footwearFootPlacement = GetComponentInParent<JUFootPlacement>();

            if (footwearFootPlacement == null)
                footwearFootPlacement = GetComponentInChildren<JUFootPlacement>(true);
        }

        private int ResolveBlendShapeIndex(BlendShapeSetting setting)
        {
            if (setting == null || setting.TargetRenderer == null || setting.TargetRenderer.sharedMesh == null)
                return -1;

            if (!string.IsNullOrEmpty(setting.BlendShapeName))
            {
                int index = setting.TargetRenderer.sharedMesh.GetBlendShapeIndex(setting.BlendShapeName);
                if (index >= 0)
                    return index;
            }

            return setting.BlendShapeIndex;
        }

        /// <summary>
        /// Registers every child renderer, inactive ones included, and then renderers named in
        /// settings, which may lie outside this hierarchy; a renderer already registered keeps its
        /// first reading.
        /// </summary>
        private void CacheDefaultBlendShapeWeights()
        {
            defaultBlendShapeWeights.Clear();

            RegisterBlendShapeDefaults(GetComponentsInChildren<SkinnedMeshRenderer>(true));

            if (Costumes == null)
                return;

            for (int costumeIndex = 0; costumeIndex < Costumes.Count; costumeIndex++)
            {
                CostumeEntry costume = Costumes[costumeIndex];
                if (costume == null || costume.BlendShapeSettings == null)
                    continue;

                for (int settingIndex = 0; settingIndex < costume.BlendShapeSettings.Count; settingIndex++)
                {
                    BlendShapeSetting setting = costume.BlendShapeSettings[settingIndex];
                    if (setting == null || setting.TargetRenderer == null)
                        continue;

                    RegisterBlendShapeDefaults(setting.TargetRenderer);
                }
            }
        }

        private void RegisterBlendShapeDefaults(IEnumerable<SkinnedMeshRenderer> renderers)
        {
            if (renderers == null)
                return;

            foreach (SkinnedMeshRenderer renderer in renderers)
                RegisterBlendShapeDefaults(renderer);
        }

        /// <summary>
        /// Renderers without blend shapes are not stored, and a renderer is never read twice.
        /// </summary>
        private void RegisterBlendShapeDefaults(SkinnedMeshRenderer renderer)
        {
            if (renderer == null || renderer.sharedMesh == null || defaultBlendShapeWeights.ContainsKey(renderer))
                return;

            int blendShapeCount = renderer.sharedMesh.blendShapeCount;
            if (blendShapeCount <= 0)
                return;

            float[] weights = new float[blendShapeCount];
            for (int i = 0; i < blendShapeCount; i++)
                weights[i] = renderer.GetBlendShapeWeight(i);

            defaultBlendShapeWeights.Add(renderer, weights);
        }

        /// <summary>
        /// Caches lazily if nothing is stored; the Min guards a mesh whose shape count changed, for
        /// example 5 shapes now and 8 recorded restores only the first 5.
        /// </summary>
        private void RestoreDefaultBlendShapeWeights()
        {
            if (defaultBlendShapeWeights.Count == 0)
                CacheDefaultBlendShapeWeights();

            foreach (KeyValuePair<SkinnedMeshRenderer, float[]> pair in defaultBlendShapeWeights)
            {
                SkinnedMeshRenderer renderer = pair.Key;
                float[] weights = pair.Value;

                if (renderer == null || renderer.sharedMesh == null || weights == null)
                    continue;

                int count = Mathf.Min(renderer.sharedMesh.blendShapeCount, weights.Length);
                for (int i = 0; i < count; i++)
                    renderer.SetBlendShapeWeight(i, weights[i]);
            }
        }

        /// <summary>
        /// The first matching rule wins; an entry matching no rule keeps its current flag, so
        /// unlocks earned at runtime survive a refresh. The default id match here is
        /// case-sensitive.
        /// </summary>
        private void ApplyDefaultUnlocks()
        {
            if (Costumes == null)
                return;

            for (int i = 0; i < Costumes.Count; i++)
            {
                CostumeEntry costume = Costumes[i];
                if (costume == null)
                    continue;

                // An initially locked costume is locked by the first refresh only, so a later
                // refresh keeps an unlock earned since.
                if (IsInitiallyLockedCostume(costume.CostumeId))
                    costume.IsUnlocked &= initialLocksApplied;
                else if (IsAlwaysUnlockedCostume(costume.CostumeId))
                    costume.IsUnlocked = true;
                else if (RequiresShopPurchase(costume))
                    costume.IsUnlocked = JUCostumePurchaseStore.IsPurchased(costume.CostumeId);
                else if (costume.UnlockedByDefault || (KeepDefaultUnlocked && costume.CostumeId == DefaultCostumeId))
                    costume.IsUnlocked = true;
            }

            // Set only once entries exist, so an empty list at the first refresh does not use up
            // the initial lock.
            if (Costumes.Count > 0)
                initialLocksApplied = true;
        }

        /// <summary>
        /// Same rule order as ApplyDefaultUnlocks but returns a fresh state: the initially locked
        /// id always gives false and an entry matching no rule gives false rather than its current
        /// flag.
        /// </summary>
        private bool GetBaseUnlockState(CostumeEntry costume)
        {
            if (costume == null)
                return false;

            if (IsInitiallyLockedCostume(costume.CostumeId))
                return false;

            if (IsAlwaysUnlockedCostume(costume.CostumeId))
                return true;

            if (RequiresShopPurchase(costume))
                return JUCostumePurchaseStore.IsPurchased(costume.CostumeId);

            return costume.UnlockedByDefault || (KeepDefaultUnlocked && string.Equals(costume.CostumeId, DefaultCostumeId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Either the entry's flag or one of the two known shop ids makes a costume a shop costume.
        /// </summary>
        private static bool RequiresShopPurchase(CostumeEntry costume)
        {
            return costume != null && (costume.RequiresShopPurchase || IsKnownShopCostume(costume.CostumeId));
        }

        private static bool IsAlwaysUnlockedCostume(string costumeId)
        {
            return CostumeIdEquals(costumeId, BodySuitCostumeId);
        }

        private static bool IsInitiallyLockedCostume(string costumeId)
        {
            return CostumeIdEquals(costumeId, CastOffCostumeId);
        }

        private static bool IsKnownShopCostume(string costumeId)
        {
            return CostumeIdEquals(costumeId, NutsBunnyCostumeId)
                || CostumeIdEquals(costumeId, MooMooMaidCostumeId);
        }

        private static bool CostumeIdEquals(string left, string right)
        {
            return string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Children are collected only while the list is empty, so inspector entries are never
        /// duplicated; only the first child starts unlocked. Names become ids through NormalizeId,
        /// for example "Summer Dress" becomes "summer_dress".
        /// </summary>
        private void CollectDirectChildren()
        {
            if (CostumeRoot == null)
            {
                Transform root = transform.Find("CostumeRoot");
                if (root != null)
                    CostumeRoot = root;
            }

            if (CostumeRoot == null || Costumes.Count > 0)
                return;

            for (int i = 0; i < CostumeRoot.childCount; i++)
            {
                Transform child = CostumeRoot.GetChild(i);
                if (child == null)
                    continue;

                string id = NormalizeId(child.name);
                Costumes.Add(new CostumeEntry
                {
                    CostumeId = id,
                    DisplayName = child.name,
                    CostumeRoot = child.gameObject,
                    UnlockedByDefault = i == 0,
                    IsUnlocked = i == 0
                });
            }
        }

        /// <summary>
        /// An entry with no id takes its root's name or its position, for example the third entry
        /// without a root becomes "costume_3".
        /// </summary>
        private void EnsureCostumeIds()
        {
            if (Costumes == null)
                return;

            for (int i = 0; i < Costumes.Count; i++)
            {
                CostumeEntry costume = Costumes[i];
                if (costume == null)
                    continue;

                if (string.IsNullOrEmpty(costume.CostumeId))
                {
                    string fallback = costume.CostumeRoot != null ? costume.CostumeRoot.name : "costume_" + (i + 1);
                    costume.CostumeId = NormalizeId(fallback);
                }

                if (string.IsNullOrEmpty(costume.DisplayName))
                    costume.DisplayName = costume.CostumeRoot != null ? costume.CostumeRoot.name : costume.CostumeId;
            }
        }

        /// <summary>
        /// Trims, lowercases with the invariant culture and turns spaces into underscores; an empty
        /// value gives "costume".
        /// </summary>
        private string NormalizeId(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "costume";

            return value.Trim().ToLowerInvariant().Replace(" ", "_");
        }

        [Serializable]
        public class CostumeEntry
        {
            public string CostumeId = "costume_a";
            public string DisplayName = "Costume A";
            [TextArea] public string Description;
            public Sprite Icon;
            public GameObject CostumeRoot;
            /// <summary>
            /// Consulted only when none of the special-id or shop rules applies.
            /// </summary>
            public bool UnlockedByDefault = true;
            public bool IsUnlocked;
            [Tooltip("When enabled, this costume can only be unlocked by a successful shop purchase.")]
            public bool RequiresShopPurchase;
            public bool HideWhenNotEquipped = true;
            public List<BlendShapeSetting> BlendShapeSettings = new List<BlendShapeSetting>();

            [Header("Footwear Grounding")]
            [Tooltip("Enable an additional ground-height correction for shoes whose soles extend below the avatar's normal foot position.")]
            public bool EnableFootwearGrounding;
            [Tooltip("Additional height in metres. Positive values lift both feet and the avatar body without moving the character collider.")]
            [Range(-0.15f, 0.15f)]
            public float SoleHeightOffset;
            [Range(0f, 1f)]
            [Tooltip("How much of the sole offset is also applied to the avatar body. Use 1 to preserve the original leg posture.")]
            public float BodyCompensation = 1f;
            [Min(0f)]
            [Tooltip("How quickly the correction blends when changing costume. Set to 0 for an immediate change.")]
            public float TransitionSpeed = 12f;
        }

        [Serializable]
        public class BlendShapeSetting
        {
            public SkinnedMeshRenderer TargetRenderer;
            public string BlendShapeName;
            [Range(0f, 100f)] public float Weight;
            public int BlendShapeIndex = -1;
        }
    }

    /// <summary>
    /// Purchase flags live in PlayerPrefs as int 1 under a fixed prefix plus the normalized id;
    /// this normalization trims and lowercases but keeps spaces, so "Bunny" and "bunny" share one
    /// key.
    /// </summary>
    internal static class JUCostumePurchaseStore
    {
        public static bool IsPurchased(string costumeId)
        {
            if (string.IsNullOrEmpty(costumeId))
                return false;

            return PlayerPrefs.GetInt("JU_SHOP_COSTUME_PURCHASED_" + NormalizeId(costumeId), 0) == 1;
        }

        public static void MarkPurchased(string costumeId)
        {
            if (string.IsNullOrEmpty(costumeId))
                return;

            PlayerPrefs.SetInt("JU_SHOP_COSTUME_PURCHASED_" + NormalizeId(costumeId), 1);
            // Writes PlayerPrefs to disk at once so the purchase persists.
            PlayerPrefs.Save();
        }

        public static void ClearPurchased(string costumeId)
        {
            if (string.IsNullOrEmpty(costumeId))
                return;

            PlayerPrefs.DeleteKey("JU_SHOP_COSTUME_PURCHASED_" + NormalizeId(costumeId));
        }

        /// <summary>
        /// Callers check for null or empty before calling, so Trim is never called on null here.
        /// </summary>
        private static string NormalizeId(string costumeId)
        {
            return costumeId.Trim().ToLowerInvariant();
        }
    }
}
