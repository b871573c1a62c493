/*
 * Holds the stage list and display settings for a stage-select screen, and starts the scene change
 * when a stage is chosen. The read-only properties expose the headings, toggles and per-text
 * styles. TrySortie checks the stage, optionally spends currency, then asks JULoadingScreen to
 * load the scene, handing back any spent currency if loading fails. GetFailureReason repeats most
 * of the same checks to produce a message. Reset and Awake both seed three placeholder stages when
 * the list is empty.
 */
using System;
using System.Collections.Generic;
using SELSAREL.InventorySystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace SELSAREL.SceneManagement
{
    [AddComponentMenu("JU TPS/Scene Management/Sortie Board")]
    public class JUSortieBoard : MonoBehaviour
    {
        /// <summary>
        /// One selectable stage entry, edited in the inspector; SceneName must be set before
        /// TrySortie can succeed.
        /// </summary>
        [Serializable]
        public class SortieStage
        {
            public string Id = "stage_01";
            public string DisplayName = "ベーシック";
            public string Subtitle = "港湾警備基地";
            [TextArea] public string Description = "出撃するステージを選択してください。";
            [Tooltip("画面下部の見出しです。空欄の場合は見出しを表示しません。")]
            public string DetailTitle;
            public string BadgeText = "BASIC";
            public string PlayerLimitText = "6vs6";
            public string SceneName;

            public Sprite Thumbnail;

            [Min(0)] public int RequiredCurrency;
            /// <summary>
            /// When false, RequiredCurrency only gates the affordability check and nothing is spent
            /// on sortie.
            /// </summary>
            public bool ConsumeCurrencyOnSortie;
            public bool Locked;

            /// <summary>
            /// Locked always fails first; a cost of zero or less passes even with a null inventory;
            /// otherwise a non-null inventory must afford the cost, so a 350-cost stage with no
            /// inventory returns false.
            /// </summary>
            public bool CanSortie(JUInventory inventory)
            {
                if (Locked)
                {
                    return false;
                }

                if (RequiredCurrency <= 0)
                {
                    return true;
                }

                return inventory != null && inventory.CanAfford(RequiredCurrency);
            }
        }

        /// <summary>
        /// Per-text override of size, font and position; a null Font falls back to the board-wide
        /// uiFont.
        /// </summary>
        [Serializable]
        public class SortieTextStyle
        {
            [Min(1)] public int FontSize = 14;
            [Tooltip("このテキスト専用のフォントです。未指定の場合はUI Displayの共通フォントを使用します。")]
            public Font Font;
            [Tooltip("自動配置された現在位置からの移動量です。Xは右、Yは上がプラスです。")]
            public Vector2 PositionOffset;
        }

        [Header("UI Display")]
        [Tooltip("出撃画面全体で使用するフォントです。未指定の場合は従来の標準フォントを使用します。")]
        [SerializeField] private Font uiFont;
        [Tooltip("画面左上の Sortie Counter を表示します。")]
        [SerializeField] private bool showHeaderCounter;
        [SerializeField] private string headerCounterText = "Sortie Counter";
        [SerializeField] private string headerGuideText = "出撃するステージを選んでください";
        [Tooltip("画面下部の説明欄に表示する見出しです。")]
        [SerializeField] private string detailTitleText = "依頼内容";
        [Tooltip("ステージ説明文の固定折り返し幅です。解像度が変わっても、このUI幅を基準に同じ位置で改行します。")]
        [Min(1)] [SerializeField] private float descriptionWrapWidth = 510f;
        [Tooltip("ステージ枠の上にある RatingMatch を表示します。")]
        [SerializeField] private bool showModeTitle;
        [SerializeField] private string modeTitleText = "RatingMatch";
        [Tooltip("各ステージ枠の COST と Player Limit の行を表示します。")]
        [SerializeField] private bool showStageCost = false;

        [Header("UI Text Styles (Play Mode Live)")]
        [Tooltip("各項目はPlay中の変更も表示へ反映されます。位置は現在位置からのオフセットです。")]
        [SerializeField] private SortieTextStyle headerCounterStyle = new SortieTextStyle { FontSize = 17 };
        [SerializeField] private SortieTextStyle headerGuideStyle = new SortieTextStyle { FontSize = 13 };
        [SerializeField] private SortieTextStyle closeButtonTextStyle = new SortieTextStyle { FontSize = 18 };
        [SerializeField] private SortieTextStyle modeTitleStyle = new SortieTextStyle { FontSize = 30 };
        [SerializeField] private SortieTextStyle stageBadgeStyle = new SortieTextStyle { FontSize = 18 };
        [SerializeField] private SortieTextStyle stageCostStyle = new SortieTextStyle { FontSize = 10 };
        [SerializeField] private SortieTextStyle stageNameStyle = new SortieTextStyle { FontSize = 17 };
        [SerializeField] private SortieTextStyle stageSubtitleStyle = new SortieTextStyle { FontSize = 11 };
        [SerializeField] private SortieTextStyle detailTitleStyle = new SortieTextStyle { FontSize = 17 };
        [SerializeField] private SortieTextStyle descriptionStyle = new SortieTextStyle { FontSize = 13 };
        [SerializeField] private SortieTextStyle feedbackStyle = new SortieTextStyle { FontSize = 13 };
        [SerializeField] private SortieTextStyle sortieButtonTextStyle = new SortieTextStyle { FontSize = 18 };

        /// <summary>
        /// Passed straight to JULoadingScreen.LoadScene for every sortie.
        /// </summary>
        [SerializeField] private LoadSceneMode loadSceneMode = LoadSceneMode.Single;
        /// <summary>
        /// Returned by reference through Stages, so callers edit this same list.
        /// </summary>
        [SerializeField] private List<SortieStage> stages = new List<SortieStage>();

        /// <summary>
        /// Both events receive the stage involved; a failure for a null stage invokes
        /// OnSortieFailed with null.
        /// </summary>
        public UnityEvent<SortieStage> OnSortieStarted;
        public UnityEvent<SortieStage> OnSortieFailed;

        public List<SortieStage> Stages => stages;
        public Font UIFont => uiFont;
        public bool ShowHeaderCounter => showHeaderCounter;
        public string HeaderCounterText => headerCounterText;
        public string HeaderGuideText => headerGuideText;
        /// <summary>
        /// An emptied field falls back to the built-in heading, so clearing it in the inspector
        /// does not hide the heading.
        /// </summary>
        public string DetailTitleText => string.IsNullOrEmpty(detailTitleText) ? "依頼内容" : detailTitleText;
        /// <summary>
        /// Clamped again to at least 1 in case the serialized value bypasses the Min attribute.
        /// </summary>
        public float DescriptionWrapWidth => Mathf.Max(1f, descriptionWrapWidth);
        public bool ShowModeTitle => showModeTitle;
        public string ModeTitleText => modeTitleText;
        public bool ShowStageCost => showStageCost;
        public SortieTextStyle HeaderCounterStyle => headerCounterStyle;
        public SortieTextStyle HeaderGuideStyle => headerGuideStyle;
        public SortieTextStyle CloseButtonTextStyle => closeButtonTextStyle;
        public SortieTextStyle ModeTitleStyle => modeTitleStyle;
        public SortieTextStyle StageBadgeStyle => stageBadgeStyle;
        public SortieTextStyle StageCostStyle => stageCostStyle;
        public SortieTextStyle StageNameStyle => stageNameStyle;
        public SortieTextStyle StageSubtitleStyle => stageSubtitleStyle;
        public SortieTextStyle DetailTitleStyle => detailTitleStyle;
        public SortieTextStyle DescriptionStyle => descriptionStyle;
        public SortieTextStyle FeedbackStyle => feedbackStyle;
        public SortieTextStyle SortieButtonTextStyle => sortieButtonTextStyle;

        /// <summary>
        /// Runs when the component is added or reset in the editor, so new boards start with sample
        /// stages.
        /// </summary>
        private void Reset()
        {
            EnsureDefaultStages();
        }

        /// <summary>
        /// Also seeds at runtime, but only when the list is null or empty, so a configured list is
        /// left alone.
        /// </summary>
        private void Awake()
        {
            EnsureDefaultStages();
        }

        public bool TrySortie(SortieStage stage, JUInventory inventory = null)
        {
            // Every check that needs no spending runs before any currency is taken; a load already
            // in progress is refused as well.
            if (stage == null || string.IsNullOrEmpty(stage.SceneName) || !stage.CanSortie(inventory) || !JULoadingScreen.CanLoadScene(stage.SceneName) || JULoadingScreen.IsLoading)
            {
                OnSortieFailed?.Invoke(stage);
                return false;
            }

            // Tracks whether currency was actually taken, so a refund only ever returns what was
            // spent.
            bool spentCurrency = false;
            if (stage.ConsumeCurrencyOnSortie && stage.RequiredCurrency > 0)
            {
                // A failed SpendCurrency is treated as nothing spent, so no refund follows.
                if (inventory == null || !inventory.SpendCurrency(stage.RequiredCurrency))
                {
                    OnSortieFailed?.Invoke(stage);
                    return false;
                }

                spentCurrency = true;
            }

            // The callback refunds and reports failure; it clears the captured spentCurrency flag,
            // so if it runs before LoadScene returns false, the check below does not refund a
            // second time.
            bool loadRequested = JULoadingScreen.LoadScene(stage.SceneName, loadSceneMode, () =>
            {
                if (spentCurrency && inventory != null)
                {
                    inventory.AddCurrency(stage.RequiredCurrency);
                    spentCurrency = false;
                }

                OnSortieFailed?.Invoke(stage);
            }, null);

            // LoadScene refused the request: return spent currency and report failure without
            // raising OnSortieStarted.
            if (!loadRequested)
            {
                if (spentCurrency && inventory != null)
                {
                    inventory.AddCurrency(stage.RequiredCurrency);
                }

                OnSortieFailed?.Invoke(stage);
                return false;
            }

            // Raised only once the load request has been accepted, after any currency was spent.
            OnSortieStarted?.Invoke(stage);
            return true;
        }

        /// <summary>
        /// Returns a message for the first problem found, or an empty string when none applies. It
        /// checks lock before scene name, so a locked stage with no scene reports the lock. It does
        /// not check whether a load is already running, so an empty result does not guarantee
        /// TrySortie succeeds.
        /// </summary>
        public string GetFailureReason(SortieStage stage, JUInventory inventory = null)
        {
            if (stage == null)
            {
                return "ステージが設定されていません";
            }

            if (stage.Locked)
            {
                return "このステージは未開放です";
            }

            if (string.IsNullOrEmpty(stage.SceneName))
            {
                return "移動先シーン名が未設定です";
            }

            if (!JULoadingScreen.CanLoadScene(stage.SceneName))
            {
                return "移動先シーンがビルド設定に登録されていません";
            }

            // Checked even when ConsumeCurrencyOnSortie is false, matching CanSortie, which also
            // requires affordability.
            if (stage.RequiredCurrency > 0)
            {
                if (inventory == null || !inventory.CanAfford(stage.RequiredCurrency))
                {
                    return "通貨が不足しています";
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Replaces a null or empty list with three samples; their SceneName is empty, so TrySortie
        /// fails on them until scenes are assigned, and the third stage is also locked.
        /// </summary>
        private void EnsureDefaultStages()
        {
            if (stages != null && stages.Count > 0)
            {
                return;
            }

            stages = new List<SortieStage>
            {
                new SortieStage { Id = "stage_basic_01", DisplayName = "ベーシック", Subtitle = "港湾警備基地", Description = "標準的な交戦エリアです。出撃先シーン名を設定してください。", SceneName = "", BadgeText = "BASIC", PlayerLimitText = "6vs6", RequiredCurrency = 350 },
                new SortieStage { Id = "stage_basic_02", DisplayName = "ベーシック", Subtitle = "整備基地", Description = "中距離戦向けのエリアです。出撃先シーン名を設定してください。", SceneName = "", BadgeText = "BASIC", PlayerLimitText = "6vs6", RequiredCurrency = 400 },
                new SortieStage { Id = "stage_ace_01", DisplayName = "エースマッチ", Subtitle = "暗礁宙域", Description = "高難度の出撃エリアです。出撃先シーン名を設定してください。", SceneName = "", BadgeText = "ACE", PlayerLimitText = "6vs6", RequiredCurrency = 0, Locked = true }
            };
        }
    }
}
