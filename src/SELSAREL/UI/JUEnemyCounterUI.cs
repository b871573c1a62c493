/*
 * Shows a live count of tagged enemies in a screen-space UI, along with an objective line and a
 * notice line. A static hook runs on every scene load and adds a counter to any scene that has
 * "Enemy"-tagged objects but no counter yet. Each instance rescans on a throttled interval. It
 * counts the tagged objects, optionally leaving out those whose IIsDead reports dead, and writes
 * the number through a format string. A short size bounce plays when the count drops, driven every
 * frame by unscaled time. The runtime-built UI is re-styled from the serialized fields on each
 * refresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using LANSATIA;

namespace SELSAREL.UI
{
    /// <summary>
    /// A counter found in a loaded scene stops the bootstrap from adding another, so one placed by
    /// hand takes over from the automatic one.
    /// </summary>
    [AddComponentMenu("JU TPS/UI/Enemy Counter UI")]
    public class JUEnemyCounterUI : MonoBehaviour
    {
        /// <summary>
        /// Tag used to find enemies while the game runs; the bootstrap scene check always uses the
        /// literal "Enemy" instead. When this is empty, the count is zero.
        /// </summary>
        [SerializeField, Header("Counter")]
        private string enemyTag = "Enemy";

        /// <summary>
        /// When set, an enemy counts only while no IIsDead found by IsDead reports dead.
        /// </summary>
        [SerializeField]
        private bool ignoreDeadHealthObjects = true;

        /// <summary>
        /// When set, enemies seen once stay in trackedEnemies after they are deactivated, so they
        /// still count until destroyed or dead.
        /// </summary>
        [SerializeField]
        private bool includeInactiveObjects = true;

        /// <summary>
        /// Seconds of unscaled time between rescans; 0.25 gives four scans per second.
        /// </summary>
        [SerializeField, Min(0.05f)]
        private float refreshInterval = 0.25f;

        /// <summary>
        /// Composite format string; {0} receives the count wrapped in a rich-text size tag.
        /// </summary>
        [SerializeField, Header("Enemy Count Text")]
        private string remainingFormat = "残敵数{0}体";

        /// <summary>
        /// Shown instead of the format once the count is zero or less and no bounce is playing.
        /// </summary>
        [SerializeField]
        private string completedText = "殲滅完了";

        [SerializeField, Header("Count Decrease Animation")]
        private bool useCountDecreaseBounce = true;

        /// <summary>
        /// Font-size factor at the start of a bounce. GetCountBounceScale clamps it again to 0.5 to
        /// 1, so values set from script stay in range.
        /// </summary>
        [SerializeField, Range(0.5f, 1f), Tooltip("残数が減った直後の数字倍率です。")]
        private float countBounceMinimumScale = 0.85f;

        /// <summary>
        /// Peak factor reached at 55% of the bounce, clamped to 1 to 1.25.
        /// </summary>
        [SerializeField, Range(1f, 1.25f), Tooltip("縮小後に少しだけ跳ね返る数字倍率です。")]
        private float countBounceOvershootScale = 1.05f;

        /// <summary>
        /// Bounce length in unscaled seconds; it is floored at 0.05 before dividing, so it can
        /// never divide by zero.
        /// </summary>
        [SerializeField, Min(0.05f), Tooltip("縮小から等倍へ戻るまでの実時間です。")]
        private float countBounceDuration = 0.28f;

        /// <summary>
        /// The UI is built only when this is set and neither counterText nor legacyCounterText has
        /// been assigned.
        /// </summary>
        [SerializeField, Header("Enemy Count UI")]
        private bool createUIOnAwake = true;

        /// <summary>
        /// Selects legacy Text with an OS font instead of TextMeshPro for every runtime-built
        /// label.
        /// </summary>
        [SerializeField]
        private bool useLegacyTextForJapanese = true;

        /// <summary>
        /// Either label may be assigned by hand; ApplyCounterUISettings re-styles whichever is
        /// non-null on every refresh.
        /// </summary>
        [SerializeField]
        private TMP_Text counterText;

        [SerializeField]
        private Text legacyCounterText;

        /// <summary>
        /// When this is null, CreateCanvas builds an overlay canvas.
        /// </summary>
        [SerializeField]
        private Canvas targetCanvas;

        /// <summary>
        /// Offset from the canvas's top-left corner, because the root anchor and pivot are both
        /// (0,1); y is negative to go down.
        /// </summary>
        [SerializeField]
        private Vector2 anchoredPosition = new Vector2(24f, -24f);

        /// <summary>
        /// Text area size. The background root grows by twice backgroundPadding around it.
        /// </summary>
        [SerializeField]
        private Vector2 size = new Vector2(360f, 72f);

        [SerializeField]
        private int fontSize = 30;

        [SerializeField]
        private FontStyle fontStyle = FontStyle.Bold;

        [SerializeField]
        private Font font;

        [SerializeField]
        private TMP_FontAsset tmpFont;

        [SerializeField]
        private Color textColor = Color.white;

        [SerializeField]
        private bool useOutline = true;

        [SerializeField]
        private Color outlineColor = new Color(0f, 0f, 0f, 0.75f);

        /// <summary>
        /// The TextMeshPro outline width is used as is; legacy Outline uses it times 4 as a pixel
        /// offset.
        /// </summary>
        [SerializeField, Range(0f, 1f)]
        private float outlineWidth = 0.25f;

        [SerializeField]
        private bool useBackground = true;

        [SerializeField]
        private Color backgroundColor = new Color(0f, 0f, 0f, 0.45f);

        /// <summary>
        /// Horizontal and vertical inset of the text inside the background; 18 and 8 turn a 360x72
        /// text area into a 396x88 root.
        /// </summary>
        [SerializeField]
        private Vector2 backgroundPadding = new Vector2(18f, 8f);

        /// <summary>
        /// Hides or shows the whole objective root, including the notice line under it.
        /// </summary>
        [SerializeField, Header("Objective UI")]
        private bool showObjective = true;

        [SerializeField]
        private string objectiveText = "目標-敵を倒しながら帰還地点を目指す";

        /// <summary>
        /// Top-left offset of the objective block; the default places it below the counter block.
        /// </summary>
        [SerializeField]
        private Vector2 objectiveAnchoredPosition = new Vector2(24f, -108f);

        [SerializeField]
        private Vector2 objectiveSize = new Vector2(720f, 48f);

        [SerializeField, Min(1f)]
        private int objectiveFontSize = 22;

        [SerializeField]
        private Font objectiveFont;

        [SerializeField]
        private TMP_FontAsset objectiveTMPFont;

        [SerializeField]
        private Color objectiveTextColor = Color.white;

        [SerializeField]
        private bool objectiveUseOutline = true;

        [SerializeField]
        private Color objectiveOutlineColor = new Color(0f, 0f, 0f, 0.8f);

        [SerializeField, Range(0f, 1f)]
        private float objectiveOutlineWidth = 0.2f;

        [SerializeField]
        private FontStyle objectiveFontStyle = FontStyle.Normal;

        /// <summary>
        /// A blank value hides the notice line even while the objective is shown.
        /// </summary>
        [SerializeField]
        private string demoLimitationNoticeText = "※体験版では煽りモーションが限定されています";

        /// <summary>
        /// Last counted value; the count runs only on rescans, not on every frame.
        /// </summary>
        public int CurrentEnemyCount { get; private set; }
        /// <summary>
        /// -1 means nothing counted yet, so the first count never starts a bounce.
        /// </summary>
        private int lastCount = -1;
        /// <summary>
        /// Unscaled start time of the running bounce; any negative value means no bounce is
        /// playing.
        /// </summary>
        private float countBounceStartedAt = -1f;
        /// <summary>
        /// Enemies remembered across scans when inactive objects are included; destroyed entries
        /// are pruned during counting.
        /// </summary>
        private readonly List<GameObject> trackedEnemies = new List<GameObject>();
        private RectTransform counterRootRect;
        private RectTransform counterTextRect;
        private Image counterBackground;
        private Outline legacyCounterOutline;
        private RectTransform objectiveRootRect;
        private TMP_Text objectiveTMPText;
        private Text objectiveLegacyText;
        private Outline objectiveLegacyOutline;
        private RectTransform demoLimitationNoticeRect;
        private TMP_Text demoLimitationNoticeTMPText;
        private Text demoLimitationNoticeLegacyText;
        private Outline demoLimitationNoticeLegacyOutline;
        /// <summary>
        /// Unscaled time of the next allowed rescan; 0 at start, so the first Update rescans at
        /// once.
        /// </summary>
        private float nextRefreshTime;

        /// <summary>
        /// Runs once before the first scene loads. Removing the handler before adding it keeps a
        /// single subscription if this is called again.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void RegisterSceneBootstrap()
        {
            SceneManager.sceneLoaded -= EnsureCounterAfterSceneLoad;
            SceneManager.sceneLoaded += EnsureCounterAfterSceneLoad;
        }

        /// <summary>
        /// Called for every loaded scene, including additive loads.
        /// </summary>
        private static void EnsureCounterAfterSceneLoad(Scene scene, LoadSceneMode loadMode)
        {
            if (scene.name == "SampleScene")
            {
                return;
            }

            if (!SceneContainsEnemy(scene))
            {
                return;
            }

            // The search includes inactive objects in all loaded scenes, so a disabled counter
            // anywhere also blocks the bootstrap.
            if (FindObjectsOfType<JUEnemyCounterUI>(true).Length > 0)
            {
                return;
            }

            // New objects land in the active scene, so the object is moved into the loaded scene
            // to be unloaded with it. AddComponent then runs Awake, which builds the UI with
            // default settings.
            GameObject bootstrap = new GameObject("EnemyCountUI (Auto)");
            SceneManager.MoveGameObjectToScene(bootstrap, scene);
            bootstrap.AddComponent<JUEnemyCounterUI>();
        }

        /// <summary>
        /// Returns true when the scene holds at least one object tagged "Enemy", active or not. An
        /// invalid or unloaded scene gives false.
        /// </summary>
        private static bool SceneContainsEnemy(Scene scene)
        {
            if (!scene.IsValid() || !scene.isLoaded)
            {
                return false;
            }

            try
            {
                // The search covers every loaded scene, so each object is filtered down to the one
                // being checked.
                GameObject[] objects = FindObjectsOfType<GameObject>(true);
                for (int i = 0; i < objects.Length; i++)
                {
                    GameObject candidate = objects[i];
                    if (candidate == null || candidate.scene != scene)
                    {
                        continue;
                    }

                    // CompareTag throws UnityException for a tag that is not defined in the
                    // project; the catch below turns that into a warning and a false result.
                    if (candidate.CompareTag("Enemy"))
                    {
                        return true;
                    }
                }
            }
            catch (UnityException)
            {
                Debug.LogWarning("EnemyCounterUI: Tag 'Enemy' is not registered.");
            }

            return false;
        }

        /// <summary>
        /// Awake runs before OnEnable, so the UI objects exist before the first refresh writes to
        /// them.
        /// </summary>
        private void Awake()
        {
            if (createUIOnAwake && counterText == null && legacyCounterText == null)
            {
                CreateRuntimeUI();
            }
        }

        /// <summary>
        /// Each enable starts from a fresh scan and shows the count at once instead of waiting for
        /// the interval.
        /// </summary>
        private void OnEnable()
        {
            RebuildTrackedEnemies();
            RefreshNow();
        }

        /// <summary>
        /// The second scan, after every Awake and OnEnable of the loaded scene has run, sees
        /// objects that were created or tagged after this component was enabled. It matters only
        /// when inactive objects are tracked, since active ones are found on every count anyway.
        /// </summary>
        private void Start()
        {
            if (!includeInactiveObjects)
            {
                return;
            }

            RebuildTrackedEnemies();
            RefreshNow();
        }

        private void Update()
        {
            // The bounce advances every frame, even between throttled rescans, so the size
            // animates smoothly.
            UpdateCountDecreaseBounce();

            if (Time.unscaledTime < nextRefreshTime)
            {
                return;
            }

            // Unscaled time keeps the counter updating while Time.timeScale is 0.
            nextRefreshTime = Time.unscaledTime + refreshInterval;
            RefreshNow();
            ApplyRuntimeUISettings();
        }

        /// <summary>
        /// Also callable from the component's context menu in the editor.
        /// </summary>
        [ContextMenu("Refresh Now")]
        public void RefreshNow()
        {
            CurrentEnemyCount = CountEnemies();
            if (CurrentEnemyCount != lastCount)
            {
                // Only a drop from a real earlier count bounces: 5 to 4 starts one, 4 to 6 does
                // not, and the first count from -1 does not. A new drop restarts a running bounce.
                bool shouldBounce = lastCount >= 0 && CurrentEnemyCount < lastCount;
                lastCount = CurrentEnemyCount;
                if (shouldBounce && useCountDecreaseBounce)
                {
                    countBounceStartedAt = Time.unscaledTime;
                }
            }

            UpdateText(CurrentEnemyCount);
            ApplyRuntimeUISettings();
        }

        /// <summary>
        /// Without inactive tracking, this is simply a count of the currently active tagged
        /// objects. With it, active finds are added to trackedEnemies and the whole list is
        /// counted, so deactivated enemies stay counted.
        /// </summary>
        private int CountEnemies()
        {
            GameObject[] enemies = FindActiveEnemyObjects();
            if (!includeInactiveObjects)
            {
                return CountLivingEnemies(enemies);
            }

            for (int i = 0; i < enemies.Length; i++)
            {
                AddTrackedEnemy(enemies[i]);
            }

            int count = 0;
            // The loop runs backwards so RemoveAt does not skip the next entry. Destroyed objects
            // compare equal to null through Unity's overload.
            for (int i = trackedEnemies.Count - 1; i >= 0; i--)
            {
                GameObject enemy = trackedEnemies[i];
                if (enemy == null)
                {
                    trackedEnemies.RemoveAt(i);
                    continue;
                }

                if (ignoreDeadHealthObjects && IsDead(enemy))
                {
                    continue;
                }

                count++;
            }

            return count;
        }

        /// <summary>
        /// Counts the given objects, skipping null entries and, when enabled, dead ones.
        /// </summary>
        private int CountLivingEnemies(GameObject[] enemies)
        {
            int count = 0;
            for (int i = 0; i < enemies.Length; i++)
            {
                GameObject enemy = enemies[i];
                if (enemy == null)
                {
                    continue;
                }

                if (ignoreDeadHealthObjects && IsDead(enemy))
                {
                    continue;
                }

                count++;
            }

            return count;
        }

        /// <summary>
        /// Fills trackedEnemies with every tagged object in loaded scenes, inactive ones included,
        /// so enemies disabled before the first scan are still counted. The list is cleared even
        /// when tracking is off, so a later count finds no leftovers.
        /// </summary>
        private void RebuildTrackedEnemies()
        {
            trackedEnemies.Clear();
            if (!includeInactiveObjects)
            {
                return;
            }

            if (string.IsNullOrEmpty(enemyTag))
            {
                return;
            }

            try
            {
                GameObject[] objects = FindObjectsOfType<GameObject>(true);
                for (int i = 0; i < objects.Length; i++)
                {
                    GameObject gameObject = objects[i];
                    // Objects without a valid, loaded scene are skipped, so only scene instances
                    // are tracked.
                    if (gameObject == null || !gameObject.scene.IsValid() || !gameObject.scene.isLoaded || !gameObject.CompareTag(enemyTag))
                    {
                        continue;
                    }

                    AddTrackedEnemy(gameObject);
                }
            }
            catch (UnityException)
            {
                Debug.LogWarning("EnemyCounterUI: Tag '" + enemyTag + "' is not registered.");
            }
        }

        /// <summary>
        /// The Contains check keeps each object listed once, because every count adds all active
        /// finds again.
        /// </summary>
        private void AddTrackedEnemy(GameObject enemy)
        {
            if (enemy != null && !trackedEnemies.Contains(enemy))
            {
                trackedEnemies.Add(enemy);
            }
        }

        /// <summary>
        /// FindGameObjectsWithTag returns only active objects. An undefined tag throws
        /// UnityException, which is logged and turned into an empty result.
        /// </summary>
        private GameObject[] FindActiveEnemyObjects()
        {
            if (string.IsNullOrEmpty(enemyTag))
            {
                return new GameObject[0];
            }

            try
            {
                return GameObject.FindGameObjectsWithTag(enemyTag);
            }
            catch (UnityException)
            {
                Debug.LogWarning("EnemyCounterUI: Tag '" + enemyTag + "' is not registered.");
                return new GameObject[0];
            }
        }

        /// <summary>
        /// The dead flag is looked up on the object itself, then its children, then its parents, so
        /// the tag can sit on either the root or a child of the health component. An object with no
        /// IIsDead is treated as alive. Inactive ones are searched too, so an enemy deactivated on
        /// death is still found dead.
        /// </summary>
        private bool IsDead(GameObject enemy)
        {
            IIsDead target = enemy.GetComponent<IIsDead>();
            if (target == null)
            {
                target = enemy.GetComponentInChildren<IIsDead>(true);
            }

            if (target == null)
            {
                target = enemy.GetComponentInParent<IIsDead>(true);
            }

            // The first IIsDead found is the one used, so one on the object itself hides any on
            // its children or parents.
            return target != null && target.IsDead;
        }

        /// <summary>
        /// Builds the label and writes it to both the TextMeshPro and the legacy label, whichever
        /// are set.
        /// </summary>
        private void UpdateText(int count)
        {
            string displayText;
            // Because a bounce keeps the numeric form, the final kill first bounces a 0 and only
            // switches to completedText when the bounce ends.
            if (count <= 0 && countBounceStartedAt < 0f)
            {
                displayText = completedText;
            }
            else
            {
                // The count gets its own rich-text size. At fontSize 30 and the starting scale
                // 0.85, 25.5 rounds to 26, giving "<size=26>". It is never below 1.
                int countSize = Mathf.Max(1, Mathf.RoundToInt(Mathf.Max(1, fontSize) * GetCountBounceScale()));
                string enlargedCount = string.Format("<size={0}>{1}</size>", countSize, count);
                // A format without {0} drops the number, and a placeholder index above 0 makes
                // string.Format throw FormatException.
                displayText = string.Format(remainingFormat, enlargedCount);
            }

            if (counterText != null)
            {
                counterText.text = displayText;
            }

            if (legacyCounterText != null)
            {
                legacyCounterText.text = displayText;
            }
        }

        /// <summary>
        /// Per-frame driver for the bounce. It redraws the label at the current scale and clears
        /// the start time once the duration has passed.
        /// </summary>
        private void UpdateCountDecreaseBounce()
        {
            if (countBounceStartedAt < 0f)
            {
                return;
            }

            // Turning the option off during a bounce ends it at once and redraws at normal size.
            if (!useCountDecreaseBounce)
            {
                countBounceStartedAt = -1f;
                UpdateText(CurrentEnemyCount);
                return;
            }

            float duration = Mathf.Max(0.05f, countBounceDuration);
            float normalizedTime = Mathf.Clamp01((Time.unscaledTime - countBounceStartedAt) / duration);
            UpdateText(CurrentEnemyCount);
            // The closing redraw runs after the marker is cleared, so a count of 0 switches to
            // completedText on this frame.
            if (normalizedTime >= 1f)
            {
                countBounceStartedAt = -1f;
                UpdateText(CurrentEnemyCount);
            }
        }

        /// <summary>
        /// Returns the font-size factor for the current bounce time, or 1 when no bounce is
        /// playing.
        /// </summary>
        private float GetCountBounceScale()
        {
            if (!useCountDecreaseBounce || countBounceStartedAt < 0f)
            {
                return 1f;
            }

            float duration = Mathf.Max(0.05f, countBounceDuration);
            float normalizedTime = Mathf.Clamp01((Time.unscaledTime - countBounceStartedAt) / duration);
            float minimumScale = Mathf.Clamp(countBounceMinimumScale, 0.5f, 1f);
            float overshootScale = Mathf.Clamp(countBounceOvershootScale, 1f, 1.25f);
            // The first 55% eases from the minimum to the overshoot. With 0.28 s and the defaults,
            // the size goes from 0.85 to 1.05 over about 0.154 s.
            if (normalizedTime < 0.55f)
            {
                float phase = Mathf.SmoothStep(0f, 1f, normalizedTime / 0.55f);
                return Mathf.Lerp(minimumScale, overshootScale, phase);
            }

            // The last 45% eases from the overshoot back to 1. At the 0.55 split both branches
            // give the overshoot, so the size curve has no jump.
            float returnPhase = Mathf.SmoothStep(0f, 1f, (normalizedTime - 0.55f) / 0.45f);
            return Mathf.Lerp(overshootScale, 1f, returnPhase);
        }

        /// <summary>
        /// Builds the counter block on the target canvas or on a new one, then the objective block,
        /// then applies every style setting once. It must run before the fields holding these
        /// objects are read by the Apply methods.
        /// </summary>
        private void CreateRuntimeUI()
        {
            Canvas canvas = targetCanvas;
            if (canvas == null)
            {
                canvas = CreateCanvas();
            }

            GameObject root = new GameObject("Enemy Counter UI", typeof(RectTransform), typeof(Image));
            // Each new UI object copies the canvas's layer, so it renders with the canvas.
            root.layer = canvas.gameObject.layer;
            counterRootRect = root.GetComponent<RectTransform>();
            counterRootRect.SetParent(canvas.transform, false);
            counterRootRect.anchorMin = new Vector2(0f, 1f);
            counterRootRect.anchorMax = new Vector2(0f, 1f);
            counterRootRect.pivot = new Vector2(0f, 1f);

            // The root's Image is the background panel. Raycasts are off, so it never blocks
            // clicks on other UI.
            counterBackground = root.GetComponent<Image>();
            counterBackground.raycastTarget = false;

            GameObject textObject = new GameObject("Enemy Counter Text", typeof(RectTransform));
            counterTextRect = textObject.GetComponent<RectTransform>();
            textObject.layer = root.layer;
            counterTextRect.SetParent(counterRootRect, false);
            // The text stretches over the root; ApplyCounterUISettings later sets its offsets to
            // the padding.
            counterTextRect.anchorMin = Vector2.zero;
            counterTextRect.anchorMax = Vector2.one;

            if (useLegacyTextForJapanese)
            {
                Text legacyText = textObject.AddComponent<Text>();
                legacyText.alignment = TextAnchor.MiddleLeft;
                // An assigned font wins; otherwise an OS font is created at the counter's font
                // size.
                legacyText.font = font != null ? font : ResolveJapaneseFont(fontSize);
                legacyText.fontSize = fontSize;
                legacyText.fontStyle = fontStyle;
                legacyText.color = textColor;
                legacyText.raycastTarget = false;
                // Overflow in both directions keeps a long label on one line, drawn past the rect
                // instead of wrapped or cut.
                legacyText.horizontalOverflow = HorizontalWrapMode.Overflow;
                legacyText.verticalOverflow = VerticalWrapMode.Overflow;
                // The outline is always added; ApplyCounterUISettings enables it only when
                // useOutline is set.
                legacyCounterOutline = textObject.AddComponent<Outline>();
                legacyCounterOutline.useGraphicAlpha = true;
                legacyCounterText = legacyText;
            }
            else
            {
                TextMeshProUGUI text = textObject.AddComponent<TextMeshProUGUI>();
                text.alignment = TextAlignmentOptions.MidlineLeft;
                // With no tmpFont, TextMeshPro keeps its default font asset.
                if (tmpFont != null)
                {
                    text.font = tmpFont;
                }
                text.fontSize = fontSize;
                text.fontStyle = ConvertFontStyle(fontStyle);
                text.color = textColor;
                text.raycastTarget = false;
                text.enableWordWrapping = false;
                // ApplyCounterUISettings sets the outline again on every refresh, so useOutline
                // can also be toggled later.
                if (useOutline)
                {
                    text.outlineColor = outlineColor;
                    text.outlineWidth = outlineWidth;
                }
                counterText = text;
            }

            CreateObjectiveUI(canvas);
            ApplyRuntimeUISettings();
        }

        /// <summary>
        /// Builds the objective root with a stretched text child and a notice child pinned to its
        /// top-left. Text, fonts and placement are left to ApplyObjectiveUISettings, which
        /// CreateRuntimeUI calls right after.
        /// </summary>
        private void CreateObjectiveUI(Canvas canvas)
        {
            GameObject objectiveRoot = new GameObject("Objective UI", typeof(RectTransform));
            objectiveRoot.layer = canvas.gameObject.layer;
            objectiveRootRect = objectiveRoot.GetComponent<RectTransform>();
            objectiveRootRect.SetParent(canvas.transform, false);
            objectiveRootRect.anchorMin = new Vector2(0f, 1f);
            objectiveRootRect.anchorMax = new Vector2(0f, 1f);
            objectiveRootRect.pivot = new Vector2(0f, 1f);

            GameObject objectiveTextObject = new GameObject("Objective Text", typeof(RectTransform));
            objectiveTextObject.layer = objectiveRoot.layer;
            RectTransform textRect = objectiveTextObject.GetComponent<RectTransform>();
            textRect.SetParent(objectiveRootRect, false);
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            // Zero offsets make the text rect match the objective root exactly.
            textRect.offsetMin = Vector2.zero;
            textRect.offsetMax = Vector2.zero;

            if (useLegacyTextForJapanese)
            {
                objectiveLegacyText = objectiveTextObject.AddComponent<Text>();
                objectiveLegacyText.alignment = TextAnchor.MiddleLeft;
                objectiveLegacyText.raycastTarget = false;
                objectiveLegacyText.horizontalOverflow = HorizontalWrapMode.Overflow;
                objectiveLegacyText.verticalOverflow = VerticalWrapMode.Overflow;
                objectiveLegacyOutline = objectiveTextObject.AddComponent<Outline>();
                objectiveLegacyOutline.useGraphicAlpha = true;
            }
            else
            {
                objectiveTMPText = objectiveTextObject.AddComponent<TextMeshProUGUI>();
                objectiveTMPText.alignment = TextAlignmentOptions.MidlineLeft;
                objectiveTMPText.raycastTarget = false;
                objectiveTMPText.enableWordWrapping = false;
            }

            GameObject demoLimitationNoticeObject = new GameObject("Demo Limitation Notice Text", typeof(RectTransform));
            demoLimitationNoticeObject.layer = objectiveRoot.layer;
            demoLimitationNoticeRect = demoLimitationNoticeObject.GetComponent<RectTransform>();
            demoLimitationNoticeRect.SetParent(objectiveRootRect, false);
            // Top-left anchor and pivot let ApplyObjectiveUISettings place the notice one
            // objective height below the top of the root.
            demoLimitationNoticeRect.anchorMin = new Vector2(0f, 1f);
            demoLimitationNoticeRect.anchorMax = new Vector2(0f, 1f);
            demoLimitationNoticeRect.pivot = new Vector2(0f, 1f);

            if (useLegacyTextForJapanese)
            {
                demoLimitationNoticeLegacyText = demoLimitationNoticeObject.AddComponent<Text>();
                demoLimitationNoticeLegacyText.alignment = TextAnchor.MiddleLeft;
                demoLimitationNoticeLegacyText.raycastTarget = false;
                demoLimitationNoticeLegacyText.horizontalOverflow = HorizontalWrapMode.Overflow;
                demoLimitationNoticeLegacyText.verticalOverflow = VerticalWrapMode.Overflow;
                demoLimitationNoticeLegacyOutline = demoLimitationNoticeObject.AddComponent<Outline>();
                demoLimitationNoticeLegacyOutline.useGraphicAlpha = true;
            }
            else
            {
                demoLimitationNoticeTMPText = demoLimitationNoticeObject.AddComponent<TextMeshProUGUI>();
                demoLimitationNoticeTMPText.alignment = TextAlignmentOptions.MidlineLeft;
                demoLimitationNoticeTMPText.raycastTarget = false;
                demoLimitationNoticeTMPText.enableWordWrapping = false;
            }

        }

        /// <summary>
        /// Pushes the serialized settings onto the runtime UI. It is called from every refresh, so
        /// changes made while playing show up within one interval.
        /// </summary>
        private void ApplyRuntimeUISettings()
        {
            ApplyCounterUISettings();
            ApplyObjectiveUISettings();
        }

        private void ApplyCounterUISettings()
        {
            if (counterRootRect != null)
            {
                counterRootRect.anchoredPosition = anchoredPosition;
                // With the background on, the root grows by padding on both sides while the text
                // insets by the same amount, so the text area keeps the configured size.
                counterRootRect.sizeDelta = useBackground ? size + backgroundPadding * 2f : size;
            }

            if (counterBackground != null)
            {
                counterBackground.enabled = useBackground;
                counterBackground.color = backgroundColor;
            }

            if (counterTextRect != null)
            {
                counterTextRect.offsetMin = useBackground ? backgroundPadding : Vector2.zero;
                // offsetMax is measured from the top-right corner, so the padding is negated to
                // move inward.
                counterTextRect.offsetMax = useBackground ? -backgroundPadding : Vector2.zero;
            }

            if (legacyCounterText != null)
            {
                if (font != null)
                {
                    legacyCounterText.font = font;
                }
                else if (legacyCounterText.font == null)
                {
                    legacyCounterText.font = ResolveJapaneseFont(fontSize);
                }
                legacyCounterText.fontSize = Mathf.Max(1, fontSize);
                legacyCounterText.fontStyle = fontStyle;
                legacyCounterText.color = textColor;
                legacyCounterText.supportRichText = true;
            }

            if (legacyCounterOutline != null)
            {
                legacyCounterOutline.enabled = useOutline;
                legacyCounterOutline.effectColor = outlineColor;
                // The shadow offset is width times 4 in pixels, right and down: 0.25 gives (1,
                // -1).
                legacyCounterOutline.effectDistance = new Vector2(outlineWidth * 4f, -outlineWidth * 4f);
            }

            // This also re-styles a TextMeshPro label assigned in the inspector, overriding its
            // own font size, color and outline.
            if (counterText != null)
            {
                if (tmpFont != null)
                {
                    counterText.font = tmpFont;
                }
                counterText.fontSize = Mathf.Max(1, fontSize);
                counterText.fontStyle = ConvertFontStyle(fontStyle);
                counterText.color = textColor;
                counterText.richText = true;
                // A width of 0 turns the TextMeshPro outline off.
                counterText.outlineWidth = useOutline ? outlineWidth : 0f;
                counterText.outlineColor = outlineColor;
            }
        }

        private void ApplyObjectiveUISettings()
        {
            if (objectiveRootRect != null)
            {
                // Deactivating the root also hides the notice line, which is its child.
                objectiveRootRect.gameObject.SetActive(showObjective);
                objectiveRootRect.anchoredPosition = objectiveAnchoredPosition;
                objectiveRootRect.sizeDelta = objectiveSize;
            }

            if (demoLimitationNoticeRect != null)
            {
                bool hasNotice = showObjective && !string.IsNullOrWhiteSpace(demoLimitationNoticeText);
                demoLimitationNoticeRect.gameObject.SetActive(hasNotice);
                // Placed one objective height below the root's top: with a height of 48, the
                // notice starts at y = -48, just under the objective line.
                demoLimitationNoticeRect.anchoredPosition = new Vector2(0f, -objectiveSize.y);
                demoLimitationNoticeRect.sizeDelta = objectiveSize;
            }

            if (objectiveLegacyText != null)
            {
                objectiveLegacyText.text = objectiveText ?? string.Empty;
                if (objectiveFont != null)
                {
                    objectiveLegacyText.font = objectiveFont;
                }
                else if (objectiveLegacyText.font == null)
                {
                    objectiveLegacyText.font = ResolveJapaneseFont(objectiveFontSize);
                }
                objectiveLegacyText.fontSize = Mathf.Max(1, objectiveFontSize);
                objectiveLegacyText.fontStyle = objectiveFontStyle;
                objectiveLegacyText.color = objectiveTextColor;
            }

            if (objectiveLegacyOutline != null)
            {
                objectiveLegacyOutline.enabled = objectiveUseOutline;
                objectiveLegacyOutline.effectColor = objectiveOutlineColor;
                objectiveLegacyOutline.effectDistance = new Vector2(objectiveOutlineWidth * 4f, -objectiveOutlineWidth * 4f);
            }

            if (objectiveTMPText != null)
            {
                objectiveTMPText.text = objectiveText ?? string.Empty;
                if (objectiveTMPFont != null)
                {
                    objectiveTMPText.font = objectiveTMPFont;
                }
                objectiveTMPText.fontSize = Mathf.Max(1, objectiveFontSize);
                objectiveTMPText.fontStyle = ConvertFontStyle(objectiveFontStyle);
                objectiveTMPText.color = objectiveTextColor;
                objectiveTMPText.outlineWidth = objectiveUseOutline ? objectiveOutlineWidth : 0f;
                objectiveTMPText.outlineColor = objectiveOutlineColor;
            }

            // The notice shares the objective's font, size, style, color and outline settings.
            if (demoLimitationNoticeLegacyText != null)
            {
                demoLimitationNoticeLegacyText.text = demoLimitationNoticeText ?? string.Empty;
                if (objectiveFont != null)
                {
                    demoLimitationNoticeLegacyText.font = objectiveFont;
                }
                else if (demoLimitationNoticeLegacyText.font == null)
                {
                    demoLimitationNoticeLegacyText.font = ResolveJapaneseFont(objectiveFontSize);
                }
                demoLimitationNoticeLegacyText.fontSize = Mathf.Max(1, objectiveFontSize);
                demoLimitationNoticeLegacyText.fontStyle = objectiveFontStyle;
                demoLimitationNoticeLegacyText.color = objectiveTextColor;
            }

            if (demoLimitationNoticeLegacyOutline != null)
            {
                demoLimitationNoticeLegacyOutline.enabled = objectiveUseOutline;
                demoLimitationNoticeLegacyOutline.effectColor = objectiveOutlineColor;
                demoLimitationNoticeLegacyOutline.effectDistance = new Vector2(objectiveOutlineWidth * 4f, -objectiveOutlineWidth * 4f);
            }

            if (demoLimitationNoticeTMPText != null)
            {
                demoLimitationNoticeTMPText.text = demoLimitationNoticeText ?? string.Empty;
                if (objectiveTMPFont != null)
                {
                    demoLimitationNoticeTMPText.font = objectiveTMPFont;
                }
                demoLimitationNoticeTMPText.fontSize = Mathf.Max(1, objectiveFontSize);
                demoLimitationNoticeTMPText.fontStyle = ConvertFontStyle(objectiveFontStyle);
                demoLimitationNoticeTMPText.color = objectiveTextColor;
                demoLimitationNoticeTMPText.outlineWidth = objectiveUseOutline ? objectiveOutlineWidth : 0f;
                demoLimitationNoticeTMPText.outlineColor = objectiveOutlineColor;
            }
        }

        private Canvas CreateCanvas()
        {
            GameObject canvasObject = new GameObject("Enemy Counter Canvas", typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            // New objects go to the active scene, so the canvas is moved to this counter's scene
            // to be unloaded with it.
            SceneManager.MoveGameObjectToScene(canvasObject, gameObject.scene);
            Canvas canvas = canvasObject.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A sort order of 150 draws this canvas above overlay canvases with lower sort orders.
            canvas.sortingOrder = 150;

            CanvasScaler scaler = canvasObject.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            // Scales against 1920x1080, weighting width and height equally, so offsets stay in
            // proportion at other resolutions.
            scaler.matchWidthOrHeight = 0.5f;

            return canvas;
        }

        /// <summary>
        /// Tries a list of OS font names at the requested size. If that returns null, it uses the
        /// built-in legacy runtime font, then an OS Arial. A size below 1 is raised to 1.
        /// </summary>
        private Font ResolveJapaneseFont(int requestedSize)
        {
            Font osFont = Font.CreateDynamicFontFromOSFont(new[] { "Yu Gothic UI", "Yu Gothic", "Meiryo", "MS Gothic", "Arial Unicode MS" }, Mathf.Max(1, requestedSize));
            if (osFont != null) return osFont;

            Font legacyRuntimeFont = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            if (legacyRuntimeFont != null) return legacyRuntimeFont;

            return Font.CreateDynamicFontFromOSFont("Arial", Mathf.Max(1, requestedSize));
        }

        /// <summary>
        /// Maps the legacy FontStyle to TextMeshPro flags. BoldAndItalic becomes both flags, and
        /// any other value becomes Normal.
        /// </summary>
        private static FontStyles ConvertFontStyle(FontStyle style)
        {
            switch (style)
            {
                case FontStyle.Bold: return FontStyles.Bold;
                case FontStyle.Italic: return FontStyles.Italic;
                case FontStyle.BoldAndItalic: return FontStyles.Bold | FontStyles.Italic;
                default: return FontStyles.Normal;
            }
        }
    }
}
