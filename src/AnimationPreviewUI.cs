/*
 * Builds and runs the on-screen interface of an animation preview scene: a screen-space canvas
 * with motion, costume, facial-expression and guide panels, a right-hand playback column, a return
 * button, a shared settings screen and a yes/no confirmation dialog. Awake resolves scene
 * references and builds the canvas once. Start restores saved costume state and fills the lists.
 * Update reapplies the inspector layout every frame and rebuilds a list only when its state hash
 * changes. Playback state arrives through preview-manager events subscribed in OnEnable, and
 * clicks go out as calls on that manager, the orbit camera and the costume manager. When
 * useShopStyleGeneratedPanels is off, OnGUI draws the same lists with IMGUI instead.
 */
using LANSATIA.SaveLoad;
using SELSAREL.CostumeSystem;
using SELSAREL.SceneManagement;
using SELSAREL.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class AnimationPreviewUI : MonoBehaviour
{
    /// <summary>
    /// Both preview keys are completed with the suffix "default" in InitializeCostumeState and
    /// SaveCostumeState. Renaming a prefix means values stored under the old key are no longer
    /// read.
    /// </summary>
    private const string PreviewCostumeKeyPrefix = "JU_PREVIEW_EQUIPPED_COSTUME_";
    /// <summary>
    /// The unlocked costume IDs are kept as one PlayerPrefs string joined with '|' and split on the
    /// same character when read back.
    /// </summary>
    private const string PreviewUnlockedCostumesKeyPrefix = "JU_PREVIEW_UNLOCKED_COSTUMES_";

    /// <summary>
    /// One selectable expression. ApplyFacialExpression samples ExpressionClip when it is set.
    /// Otherwise it looks up BlendShapeName on FaceRenderer's shared mesh and writes Weight,
    /// clamped to 0-100, to that single shape.
    /// </summary>
    [System.Serializable]
    public class FacialExpressionEntry
    {
        public string DisplayName = "表情1";

        [Tooltip("複数のBlendShapeをまとめて適用する表情AnimationClipです。設定した場合はこちらを優先します。")]
        public AnimationClip ExpressionClip;

        [Tooltip("表情BlendShapeを持つ顔のSkinned Mesh Rendererです。")]
        public SkinnedMeshRenderer FaceRenderer;

        [Tooltip("RendererのBlendShape名を正確に入力してください。")]
        public string BlendShapeName;

        [Range(0.0f, 100.0f)]
        public float Weight = 100.0f;
    }

    /// <summary>
    /// Records which action the confirmation dialog's yes button performs. CloseConfirmation puts
    /// it back to None, so a stale action cannot run twice.
    /// </summary>
    private enum ConfirmationAction
    {
        None,
        ReturnToScene,
        EquipCostume
    }

    /// <summary>
    /// Type of activeTab. Awake copies defaultTab into it, and only the tab buttons in DrawTabs
    /// change it afterwards.
    /// </summary>
    public enum PreviewTab
    {
        Animation,
        Costume
    }

    [Header("References")]
    public AnimationPreviewManager previewManager;
    public OrbitCameraController orbitCamera;
    public JUCostumeManager costumeManager;
    /// <summary>
    /// When empty, this falls back to the built-in LegacyRuntime.ttf. Every Text made by CreateText
    /// uses it, so ResolveReferences must run before any UI is built.
    /// </summary>
    public Font defaultFont;

    [Header("Visibility")]
    public bool startVisible = true;
    public KeyCode toggleUIKey = KeyCode.H;
    public string hideUIButtonLabel = "UIを隠す";
    /// <summary>
    /// While the UI is hidden, a left mouse press anywhere brings it back. Update checks this after
    /// the toggle key.
    /// </summary>
    public bool showUIOnScreenClick = true;

    [Header("Cursor")]
    public bool unlockCursorOnStart = true;
    /// <summary>
    /// When true, Update reapplies the unlocked, visible cursor every frame, which overrides
    /// anything else that locks it.
    /// </summary>
    public bool keepCursorUnlocked = true;

    [Header("Canvas")]
    public Vector2 referenceResolution = new Vector2(1920, 1080);
    public CanvasScaler.ScreenMatchMode screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
    [Range(0.0f, 1.0f)]
    public float matchWidthOrHeight = 0.5f;

    [Header("Generated UI Mode")]
    [Tooltip("ショップUIと同じuGUI方式で各枠を生成し、枠の位置・サイズとフォントサイズを分離します。")]
    public bool useShopStyleGeneratedPanels = true;

    [Header("Generated UI Style")]
    [Tooltip("モーション・衣装・操作などの外枠へ細いラインを表示します。")]
    public bool showPanelBorders = true;
    public Color panelBorderColor = new Color(0.22f, 0.68f, 0.92f, 0.90f);
    [Min(0.0f)]
    public float panelBorderThickness = 1f;

    [Tooltip("一覧項目と操作ボタンへ細いラインを表示します。")]
    public bool showButtonBorders = true;
    public Color buttonBorderColor = new Color(0.25f, 0.48f, 0.62f, 0.72f);
    [Min(0.0f)]
    public float buttonBorderThickness = 1f;

    public Color titleSeparatorColor = new Color(0.22f, 0.68f, 0.92f, 0.72f);
    [Min(0.0f)]
    public float titleSeparatorThickness = 1f;

    [Header("Tabs")]
    public bool showTabs = false;
    public PreviewTab defaultTab = PreviewTab.Animation;
    public string animationTabLabel = "Animation";
    public string costumeTabLabel = "Costume";
    /// <summary>
    /// Only the Y value is read. DrawTabs centres the two tabs horizontally on the screen.
    /// </summary>
    public Vector2 tabBarPosition = new Vector2(0.0f, 24.0f);
    public Vector2 tabSize = new Vector2(170.0f, 40.0f);
    public float tabSpacing = 8.0f;
    public float tabBarPadding = 6.0f;
    public int tabFontSize = 22;
    public Color tabBarColor = new Color(0.025f, 0.04f, 0.065f, 0.90f);
    public Color activeTabColor = new Color(0.10f, 0.46f, 0.65f, 0.98f);
    public Color inactiveTabColor = new Color(0.075f, 0.11f, 0.16f, 0.94f);
    public Color tabHoverColor = new Color(0.13f, 0.58f, 0.78f, 1.00f);
    public Color activeTabTextColor = Color.white;
    public Color inactiveTabTextColor = new Color(0.72f, 0.79f, 0.86f, 1.00f);

    [Header("Clip List")]
    public bool showClipList = true;
    public string clipListTitle = "MOTION LIBRARY";
    [Tooltip("基準解像度上の左上座標です。Xで左右、Yで上下に移動します。")]
    public Vector2 clipPanelPosition = new Vector2(24.0f, 120.0f);
    [Tooltip("モーション一覧枠の幅と高さです。")]
    public Vector2 clipPanelSize = new Vector2(340.0f, 680.0f);
    [HideInInspector]
    public float leftPanelWidth = 340.0f;
    [HideInInspector]
    public float clipPanelBottomMargin = 260.0f;
    public float clipPanelPadding = 12.0f;
    public float clipTitleHeight = 28.0f;
    public float clipButtonHeight = 38.0f;
    public float clipButtonSpacing = 8.0f;
    public int clipTitleFontSize = 16;
    public int clipButtonFontSize = 14;
    public int clipEmptyFontSize = 13;
    public Color clipPanelColor = new Color(0.025f, 0.04f, 0.065f, 0.90f);
    public Color clipTitleColor = new Color(0.35f, 0.85f, 1.00f, 1.00f);
    public Color clipButtonColor = new Color(0.075f, 0.11f, 0.16f, 0.94f);
    public Color clipButtonHoverColor = new Color(0.10f, 0.46f, 0.65f, 0.98f);
    public Color clipButtonTextColor = new Color(0.90f, 0.96f, 1.00f, 1.00f);
    public Color clipButtonHoverTextColor = Color.white;
    public Color clipEmptyTextColor = Color.white;

    [TextArea]
    public string emptyClipMessage = "No motions configured\nAdd Display Name and Motion entries on Animation Preview Manager.";

    [Header("Costume Preview")]
    public bool showCostumeTab = true;
    /// <summary>
    /// When no JUCostumeManager exists under the character root, ResolveCostumeManager adds one to
    /// the root, hands it the child named "CostumeRoot" and asks it to refresh its costumes.
    /// </summary>
    public bool autoAddCostumeManagerToCharacterRoot = true;
    public bool autoCollectCostumesFromDirectChildren = true;
    /// <summary>
    /// When true, clicking a locked row unlocks it directly through UnlockCostume, and the row's
    /// state label shows the unlock label instead of the locked label.
    /// </summary>
    public bool allowDebugUnlockInPreview = true;
    /// <summary>
    /// After a confirmed equip, RefreshPreviewAfterCostumeChange also asks the orbit camera to
    /// re-target and frame the character.
    /// </summary>
    public bool frameCameraAfterCostumeChange = false;
    public string costumeListTitle = "衣装一覧";
    public string costumeEmptyMessage = "No costumes found\nAdd JUCostumeManager and set Costume entries.";
    public string costumeLockedLabel = "LOCKED";
    public string costumeEquippedLabel = "EQUIPPED";
    public string costumeEquipButtonLabel = "EQUIP";
    public string costumeUnlockButtonLabel = "UNLOCK";
    [Tooltip("基準解像度上の左上座標です。Xで左右、Yで上下に移動します。")]
    public Vector2 costumePanelPosition = new Vector2(1298.0f, 120.0f);
    [Tooltip("コスチューム一覧枠の幅と高さです。")]
    public Vector2 costumePanelSize = new Vector2(340.0f, 360.0f);
    public float costumePanelPadding = 12.0f;
    public float costumeRowHeight = 58.0f;
    public float costumeRowSpacing = 6.0f;
    public int costumeTitleFontSize = 18;
    public int costumeNameFontSize = 16;
    public int costumeStateFontSize = 12;
    public Color costumePanelColor = new Color(0.025f, 0.04f, 0.065f, 0.90f);
    public Color costumeRowColor = new Color(0.075f, 0.11f, 0.16f, 0.94f);
    public Color costumeSelectedRowColor = new Color(0.10f, 0.46f, 0.65f, 0.98f);
    public Color costumeRowHoverColor = new Color(0.11f, 0.30f, 0.42f, 0.98f);
    public Color costumeLockedRowColor = new Color(0.04f, 0.055f, 0.075f, 0.88f);
    public Color costumeAccentColor = new Color(0.35f, 0.85f, 1.00f, 1.00f);
    public Color costumeTextColor = new Color(0.90f, 0.96f, 1.00f, 1.00f);
    public Color costumeSelectedTextColor = Color.white;

    [Header("Facial Expression List")]
    public bool showExpressionPanel = false;
    public string expressionPanelTitle = "表情変更一覧";
    [Tooltip("基準解像度上の左上座標です。Xで左右、Yで上下に移動します。")]
    public Vector2 expressionPanelPosition = new Vector2(24.0f, 820.0f);
    [Tooltip("表情一覧枠の幅と高さです。")]
    public Vector2 expressionPanelSize = new Vector2(340.0f, 150.0f);
    public float expressionPanelPadding = 12.0f;
    /// <summary>
    /// The code also clamps this with Mathf.Max(1, ...) before dividing, so a zero that bypasses
    /// the inspector still yields one column.
    /// </summary>
    [Min(1)]
    public int expressionButtonColumns = 2;
    public float expressionButtonHeight = 42.0f;
    public float expressionButtonSpacing = 8.0f;
    public int expressionTitleFontSize = 16;
    public int expressionButtonFontSize = 14;
    public Color expressionPanelColor = new Color(0.025f, 0.04f, 0.065f, 0.90f);
    public Color expressionTitleColor = new Color(0.35f, 0.85f, 1.00f, 1.00f);
    public Color expressionButtonColor = new Color(0.075f, 0.11f, 0.16f, 0.94f);
    public Color expressionButtonSelectedColor = new Color(0.10f, 0.46f, 0.65f, 0.98f);
    public Color expressionButtonTextColor = Color.white;
    /// <summary>
    /// When true, every configured single-blend-shape expression is zeroed before a new one is
    /// applied. ResetConfiguredSingleBlendShapes checks this flag itself, so the clip path also
    /// skips that reset when it is off.
    /// </summary>
    public bool resetOtherConfiguredExpressions = true;
    public List<FacialExpressionEntry> facialExpressions = new List<FacialExpressionEntry>
    {
        new FacialExpressionEntry { DisplayName = "表情1" },
        new FacialExpressionEntry { DisplayName = "表情2" }
    };

    [Header("Operation Guide")]
    public bool showOperationGuide = true;
    public string operationGuideTitle = "操作方法";
    [TextArea(1, 4)]
    public string operationGuideText = "マウス右ドラッグ：カメラを移動\u3000＋\u3000WASDでカメラ移動";
    [Tooltip("基準解像度上の左上座標です。Xで左右、Yで上下に移動します。")]
    public Vector2 operationGuidePosition = new Vector2(390.0f, 900.0f);
    [Tooltip("操作方法枠の幅と高さです。")]
    public Vector2 operationGuideSize = new Vector2(890.0f, 70.0f);
    [Tooltip("ONの場合は短いGameビューに合わせて下段のY座標を自動補正します。手動調整する場合はOFFにしてください。")]
    public bool keepBottomPanelsInsideGameView = true;
    public float operationGuidePadding = 12.0f;
    public int operationGuideTitleFontSize = 15;
    public int operationGuideFontSize = 15;
    public TextAnchor operationGuideAlignment = TextAnchor.MiddleCenter;
    public Color operationGuidePanelColor = new Color(0.025f, 0.04f, 0.065f, 0.90f);
    public Color operationGuideTitleColor = new Color(0.35f, 0.85f, 1.00f, 1.00f);
    public Color operationGuideTextColor = Color.white;

    [Header("Return Navigation")]
    public string returnSceneName = "SampleScene";
    public string returnButtonLabel = "戻る";
    public string returnConfirmationMessage = "戻りますか？";
    public Vector2 returnButtonSize = new Vector2(150.0f, 46.0f);
    public Vector2 returnButtonPosition = new Vector2(24.0f, 24.0f);

    [Header("Shared Settings")]
    [Tooltip("タイトル画面・ポーズ画面と同じ設定画面Prefabです。")]
    public GameObject sharedSettingsPrefab;

    [FormerlySerializedAs("returnPopupKey")]
    public KeyCode settingsKey = KeyCode.Escape;
    public Color settingsOverlayColor = new Color(0f, 0f, 0f, 0.88f);
    /// <summary>
    /// Added after the automatic centring in ApplyFixedSettingsContentLayout, so it moves the whole
    /// settings content from its centred place.
    /// </summary>
    public Vector2 settingsContentOffset = Vector2.zero;

    [Header("Confirmation Dialog")]
    public string costumeConfirmationMessage = "衣装を変更しますか？";
    public string confirmYesLabel = "はい";
    public string confirmNoLabel = "いいえ";
    public Vector2 confirmationPanelSize = new Vector2(520.0f, 250.0f);
    public Vector2 confirmationButtonSize = new Vector2(160.0f, 44.0f);
    public Color confirmationOverlayColor = new Color(0f, 0f, 0f, 0.68f);
    public Color confirmationPanelColor = new Color(0.07f, 0.09f, 0.12f, 0.98f);
    public Color confirmationTextColor = Color.white;
    public int confirmationFontSize = 24;

    [Header("Top Status")]
    public bool showCurrentClipText = false;
    public bool showSpeedText = false;
    public bool showStatusText = true;
    public string currentClipPrefix = "Current: ";
    /// <summary>
    /// Passed to string.Format with the playback speed as argument 0. The 0.0 pattern keeps one
    /// decimal, so a speed of 1.5 fills the placeholder with "1.5" and 1 becomes "1.0".
    /// </summary>
    public string speedTextFormat = "再生速度 x{0:0.0}";
    public Vector2 currentClipSize = new Vector2(760.0f, 48.0f);
    /// <summary>
    /// The clip and status texts are anchored to the top centre of the canvas, so a negative Y
    /// moves them down from the top edge.
    /// </summary>
    public Vector2 currentClipAnchoredPosition = new Vector2(0.0f, -78.0f);
    public Vector2 speedTextSize = new Vector2(320.0f, 40.0f);
    /// <summary>
    /// The speed text is anchored and pivoted to the top-right corner, so (-24, -24) keeps it 24
    /// units in from both edges.
    /// </summary>
    public Vector2 speedTextAnchoredPosition = new Vector2(-24.0f, -24.0f);
    public Vector2 statusTextSize = new Vector2(900.0f, 70.0f);
    public Vector2 statusTextAnchoredPosition = new Vector2(0.0f, -118.0f);
    public int currentClipFontSize = 22;
    public int speedFontSize = 22;
    public int statusFontSize = 18;
    public Color currentClipColor = Color.white;
    public Color speedTextColor = Color.white;
    public Color statusTextColor = new Color(1.00f, 0.86f, 0.50f, 1.00f);

    [Header("Right Controls")]
    public bool showRightControls = true;
    [Tooltip("アニメーション確認シーン専用の一人称視点切り替えボタンを表示します。")]
    public bool showFirstPersonButton = true;
    [Tooltip("基準解像度上の左上座標です。Xで左右、Yで上下に移動します。")]
    public Vector2 rightPanelPosition = new Vector2(1654.0f, 500.0f);
    [Tooltip("コマンド枠の幅と高さです。")]
    public Vector2 rightPanelSize = new Vector2(250.0f, 430.0f);
    public Color rightPanelColor = new Color(0.025f, 0.04f, 0.065f, 0.90f);
    public int rightPanelPaddingLeft = 12;
    public int rightPanelPaddingRight = 12;
    public int rightPanelPaddingTop = 12;
    public int rightPanelPaddingBottom = 12;
    public float rightPanelSpacing = 6.0f;
    public int controlButtonFontSize = 14;
    public float controlButtonHeight = 36.0f;
    public float speedButtonHeight = 32.0f;
    public float speedLabelHeight = 22.0f;
    public int speedLabelFontSize = 14;
    public Color controlButtonColor = new Color(0.075f, 0.11f, 0.16f, 0.98f);
    public Color controlButtonHighlightedColor = new Color(0.10f, 0.46f, 0.65f, 1.00f);
    public Color controlButtonPressedColor = new Color(0.06f, 0.32f, 0.48f, 1.00f);
    public Color controlButtonTextColor = new Color(0.90f, 0.96f, 1.00f, 1.00f);
    public Color speedLabelColor = new Color(0.35f, 0.85f, 1.00f, 1.00f);
    public string refreshLabel = "REFRESH";
    public string playLabel = "再生";
    public string pauseLabel = "一時停止";
    public string stopLabel = "停止";
    public string loopOnLabel = "ループ ON";
    public string loopOffLabel = "ループ OFF";
    public string playbackSpeedLabel = "再生速度";
    public string frameLabel = "FRAME";
    public string resetFacingLabel = "RESET FACING";
    public string firstPersonOffLabel = "一人称視点 OFF";
    public string firstPersonOnLabel = "一人称視点 ON";
    public string resetCameraLabel = "カメラをリセット";
    public string gridOnLabel = "GRID ON";
    public string gridOffLabel = "GRID OFF";

    private Canvas canvas;
    private GameObject canvasObject;
    private Text currentClipText;
    private Text speedText;
    private Text statusText;
    private Button loopButton;
    private Button firstPersonButton;
    private Button gridButton;
    private Button returnButton;
    /// <summary>
    /// Keyed by the values in speedOptions. ApplyGeneratedDesignStyle highlights the button whose
    /// key approximately equals the manager's current playback speed.
    /// </summary>
    private readonly Dictionary<float, Button> speedButtons = new Dictionary<float, Button>();
    private RectTransform rightPanelRect;
    private VerticalLayoutGroup rightPanelLayout;
    private RectTransform generatedMotionPanelRect;
    private RectTransform generatedMotionRowsRoot;
    private ScrollRect generatedMotionScrollRect;
    private Text generatedMotionTitleText;
    /// <summary>
    /// Hash of the last built motion list. int.MinValue is the sentinel that forces the next
    /// refresh check to rebuild, and OnValidate and RebuildClipButtons reset it for that reason.
    /// </summary>
    private int generatedMotionStateHash = int.MinValue;
    private RectTransform generatedCostumePanelRect;
    private RectTransform generatedCostumeRowsRoot;
    private ScrollRect generatedCostumeScrollRect;
    private Text generatedCostumeTitleText;
    private int generatedCostumeStateHash = int.MinValue;
    private RectTransform generatedExpressionPanelRect;
    private RectTransform generatedExpressionRowsRoot;
    private ScrollRect generatedExpressionScrollRect;
    private Text generatedExpressionTitleText;
    private int generatedExpressionStateHash = int.MinValue;
    private RectTransform generatedOperationPanelRect;
    private Text generatedOperationTitleText;
    private Text generatedOperationBodyText;
    private GameObject confirmationRoot;
    private Text confirmationMessageText;
    private GameObject settingsPanel;
    private JU_UISettings sharedSettingsScreen;
    private Image settingsBackgroundImage;
    /// <summary>
    /// Parallel arrays: each content rect's anchoredPosition is stored at the same index in
    /// settingsContentBasePositions when the layout is captured.
    /// </summary>
    private RectTransform[] settingsContentRects;
    private Vector2[] settingsContentBasePositions;
    /// <summary>
    /// Offset that moves the bounds centre of the settings content onto the centre of the settings
    /// root. It is measured once, and settingsContentLayoutCaptured records that it is valid.
    /// </summary>
    private Vector2 settingsContentCenterCorrection;
    private bool settingsContentLayoutCaptured;
    /// <summary>
    /// Scroll state for the IMGUI clip list. It has to live across OnGUI calls because
    /// GUI.BeginScrollView returns the new position.
    /// </summary>
    private Vector2 clipScrollPosition;
    /// <summary>
    /// IMGUI styles are built lazily by EnsureGuiStyles inside OnGUI. OnValidate sets them all back
    /// to null so inspector edits rebuild them.
    /// </summary>
    private GUIStyle clipPanelStyle;
    private GUIStyle clipTitleStyle;
    private GUIStyle clipButtonStyle;
    private GUIStyle clipEmptyStyle;
    private GUIStyle tabBarStyle;
    private GUIStyle activeTabStyle;
    private GUIStyle inactiveTabStyle;
    private GUIStyle costumePanelStyle;
    private GUIStyle costumeTitleStyle;
    private GUIStyle costumeRowStyle;
    private GUIStyle costumeEquippedRowStyle;
    private GUIStyle costumeLockedRowStyle;
    private GUIStyle costumeNameStyle;
    private GUIStyle costumeEquippedNameStyle;
    private GUIStyle costumeStateStyle;
    private GUIStyle costumeEmptyStyle;
    private GUIStyle expressionPanelStyle;
    private GUIStyle expressionTitleStyle;
    private GUIStyle expressionButtonStyle;
    private GUIStyle expressionSelectedButtonStyle;
    private GUIStyle operationGuidePanelStyle;
    private GUIStyle operationGuideTitleStyle;
    private GUIStyle operationGuideTextStyle;
    /// <summary>
    /// Shared by OnGUI, the canvas toggle and the click-to-show check in Update. It is changed only
    /// through SetUIVisible.
    /// </summary>
    private bool uiVisible;
    private PreviewTab activeTab;
    private Vector2 costumeScrollPosition;
    private Vector2 expressionScrollPosition;
    /// <summary>
    /// Index of the last applied facial expression, or -1 before any. It is part of the expression
    /// state hash, so a selection change recolours the buttons.
    /// </summary>
    private int activeExpressionIndex = -1;
    /// <summary>
    /// Baseline blend-shape weights for each renderer touched by an expression clip. A renderer is
    /// stored only the first time it is seen, so later restores always return to that first
    /// capture.
    /// </summary>
    private readonly Dictionary<SkinnedMeshRenderer, float[]> expressionInitialWeights = new Dictionary<SkinnedMeshRenderer, float[]>();
    private ConfirmationAction pendingConfirmationAction = ConfirmationAction.None;
    /// <summary>
    /// Costume ID waiting for confirmation. It is null for the return action and after
    /// CloseConfirmation.
    /// </summary>
    private string pendingCostumeId;
    /// <summary>
    /// Each value becomes one speed button in the right panel, in this order, labelled x0.5, x1.0
    /// and x1.5.
    /// </summary>
    private readonly float[] speedOptions = { 0.5f, 1.0f, 1.5f };

    /// <summary>
    /// The order matters: ResolveReferences supplies the font and manager that BuildUI needs,
    /// EnsureEventSystem lets the generated buttons receive input, and SetUIVisible runs after the
    /// canvas exists so it can hide it.
    /// </summary>
    private void Awake()
    {
        activeTab = defaultTab;
        ResolveReferences();
        EnsureEventSystem();
        BuildUI();
        SetUIVisible(startVisible);
        ApplyPreviewCursorState();
    }

    /// <summary>
    /// When the window regains focus, the unlocked, visible cursor state is applied again.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            ApplyPreviewCursorState();
        }
    }

    /// <summary>
    /// Unity runs Awake before OnEnable on the same component, so a manager found by
    /// ResolveReferences is already available here. If there is still none, the label events are
    /// never subscribed.
    /// </summary>
    private void OnEnable()
    {
        if (previewManager == null)
        {
            return;
        }

        previewManager.CurrentClipChanged += UpdateCurrentClip;
        previewManager.PlaybackSpeedChanged += UpdateSpeed;
        previewManager.LoopPlaybackChanged += UpdateLoopLabel;
        previewManager.GridVisibilityChanged += UpdateGridLabel;
        previewManager.StatusChanged += UpdateStatus;
    }

    /// <summary>
    /// InitializeCostumeState runs before the costume rows are built so they show the restored
    /// equip and unlock state. The Update* handlers are then called once with the current values so
    /// the labels are right without waiting for a change event.
    /// </summary>
    private void Start()
    {
        ApplyPreviewCursorState();
        InitializeCostumeState();
        RebuildGeneratedCostumeRows();
        RebuildClipButtons();
        RebuildGeneratedExpressionRows();
        if (previewManager != null)
        {
            UpdateCurrentClip(previewManager.CurrentClipName);
            UpdateSpeed(previewManager.playbackSpeed);
            UpdateLoopLabel(previewManager.LoopPlayback);
            UpdateGridLabel(previewManager.IsGridVisible);
            UpdateStatus(previewManager.StatusMessage);
        }
    }

    /// <summary>
    /// The layout and style passes run every frame so inspector edits made during play show at
    /// once. The Refresh calls rebuild a list only when its hash differs from the one stored at the
    /// last rebuild.
    /// </summary>
    private void Update()
    {
        ApplyRightPanelLayout();
        ApplyGeneratedMotionPanelLayout();
        ApplyGeneratedCostumePanelLayout();
        ApplyGeneratedExpressionPanelLayout();
        ApplyGeneratedOperationPanelLayout();
        RefreshGeneratedMotionPanelIfNeeded();
        RefreshGeneratedCostumePanelIfNeeded();
        RefreshGeneratedExpressionPanelIfNeeded();
        ApplyGeneratedDesignStyle();
        if (keepCursorUnlocked)
        {
            ApplyPreviewCursorState();
        }

        // While the settings panel is open, the key asks the shared screen to close. CloseSettings
        // is registered on its OnClose event. The screen is opened only when the confirmation
        // dialog is not showing.
        if (settingsKey != KeyCode.None && Input.GetKeyDown(settingsKey))
        {
            if (settingsPanel != null && settingsPanel.activeSelf)
            {
                sharedSettingsScreen.Close();
            }
            else if (confirmationRoot == null || !confirmationRoot.activeSelf)
            {
                OpenSettings();
            }
        }

        // Returning here skips the click-to-show check, so a mouse press in the same frame as the
        // hide key does not bring the UI straight back.
        if (toggleUIKey != KeyCode.None && Input.GetKeyDown(toggleUIKey))
        {
            ToggleUIVisibility();
            return;
        }

        // Any left mouse press counts, wherever it lands, but only while the UI is hidden and
        // showUIOnScreenClick is on.
        if (!uiVisible && showUIOnScreenClick && Input.GetMouseButtonDown(0))
        {
            SetUIVisible(true);
        }
    }

    /// <summary>
    /// Removes the same five handlers that OnEnable added, so a disabled component gets no more
    /// label updates.
    /// </summary>
    private void OnDisable()
    {
        if (previewManager == null)
        {
            return;
        }

        previewManager.CurrentClipChanged -= UpdateCurrentClip;
        previewManager.PlaybackSpeedChanged -= UpdateSpeed;
        previewManager.LoopPlaybackChanged -= UpdateLoopLabel;
        previewManager.GridVisibilityChanged -= UpdateGridLabel;
        previewManager.StatusChanged -= UpdateStatus;
    }

    /// <summary>
    /// Detaches the listener added in CreateSharedSettings so the settings screen no longer calls
    /// into this component once it is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        if (sharedSettingsScreen != null)
        {
            sharedSettingsScreen.OnClose.RemoveListener(CloseSettings);
        }
    }

    /// <summary>
    /// Dropping the styles makes EnsureGuiStyles rebuild them with the new colours. Setting the
    /// hashes to int.MinValue forces the next Update to rebuild all three lists. The design pass is
    /// run at once only in play mode.
    /// </summary>
    private void OnValidate()
    {
        clipPanelStyle = null;
        clipTitleStyle = null;
        clipButtonStyle = null;
        clipEmptyStyle = null;
        tabBarStyle = null;
        activeTabStyle = null;
        inactiveTabStyle = null;
        costumePanelStyle = null;
        costumeTitleStyle = null;
        costumeRowStyle = null;
        costumeEquippedRowStyle = null;
        costumeLockedRowStyle = null;
        costumeNameStyle = null;
        costumeEquippedNameStyle = null;
        costumeStateStyle = null;
        costumeEmptyStyle = null;
        expressionPanelStyle = null;
        expressionTitleStyle = null;
        expressionButtonStyle = null;
        expressionSelectedButtonStyle = null;
        operationGuidePanelStyle = null;
        operationGuideTitleStyle = null;
        operationGuideTextStyle = null;
        generatedMotionStateHash = int.MinValue;
        generatedCostumeStateHash = int.MinValue;
        generatedExpressionStateHash = int.MinValue;

        if (Application.isPlaying)
        {
            ApplyGeneratedDesignStyle();
        }
    }

    /// <summary>
    /// Writes Cursor.lockState and Cursor.visible only when they differ from the wanted unlocked,
    /// visible state, so the per-frame call from Update has nothing to do most of the time.
    /// </summary>
    private void ApplyPreviewCursorState()
    {
        if (!unlockCursorOnStart)
        {
            return;
        }

        if (Cursor.lockState != CursorLockMode.None)
        {
            Cursor.lockState = CursorLockMode.None;
        }

        if (!Cursor.visible)
        {
            Cursor.visible = true;
        }
    }

    /// <summary>
    /// IMGUI fallback. It returns early when hidden or when the uGUI panels are in use.
    /// ResolveReferences searches the scene only for references that are still null.
    /// </summary>
    private void OnGUI()
    {
        if (!uiVisible)
        {
            return;
        }

        if (useShopStyleGeneratedPanels)
        {
            return;
        }

        ResolveReferences();
        EnsureGuiStyles();

        if (showClipList)
        {
            DrawClipList();
        }

        if (showCostumeTab)
        {
            DrawCostumeTab();
        }

        if (showExpressionPanel)
        {
            DrawExpressionPanel();
        }

        if (showOperationGuide)
        {
            DrawOperationGuide();
        }
    }

    /// <summary>
    /// Draws the motion list in screen pixels, so every reference-resolution value is multiplied by
    /// the UI scale. The panel height is at least 120 scaled units. A button press sends the
    /// entry's array index to the manager's PlayClip.
    /// </summary>
    private void DrawClipList()
    {
        float scale = GetUIScaleFactor();
        float panelX = clipPanelPosition.x * scale;
        float panelY = clipPanelPosition.y * scale;
        float panelWidth = Mathf.Max(1.0f, clipPanelSize.x * scale);
        float panelHeight = Mathf.Max(120.0f * scale, clipPanelSize.y * scale);
        float padding = clipPanelPadding * scale;
        float titleHeight = clipTitleHeight * scale;

        GUI.Box(new Rect(panelX, panelY, panelWidth, panelHeight), GUIContent.none, clipPanelStyle);
        GUI.Label(new Rect(panelX + padding, panelY + (10.0f * scale), panelWidth - padding * 2.0f, titleHeight), clipListTitle, clipTitleStyle);

        float listTop = panelY + padding + titleHeight + (8.0f * scale);
        Rect viewRect = new Rect(panelX + padding, listTop, panelWidth - padding * 2.0f, panelHeight - (listTop - panelY) - padding);
        // The button loop skips entries that are null or have no Motion, while the content height
        // comes from the manager's ValidMotionCount. The row counter therefore differs from the
        // array index that PlayClip receives.
        AnimationPreviewManager.PreviewMotion[] validMotions = previewManager != null ? previewManager.previewMotions : null;
        int validCount = previewManager != null ? previewManager.ValidMotionCount : 0;
        float buttonHeight = clipButtonHeight * scale;
        float rowHeight = (clipButtonHeight + clipButtonSpacing) * scale;
        // For example, with 5 valid motions at scale 1, a button height of 38, spacing of 8 and
        // padding of 12, the content is 5 * 46 + 12 = 242 units tall. With none, it is a fixed 96
        // for the message.
        float contentHeight = validCount > 0 ? validCount * rowHeight + padding : 96.0f * scale;
        // 18 scaled units are kept free for the vertical scrollbar, which the final true argument
        // of BeginScrollView always shows.
        Rect contentRect = new Rect(0.0f, 0.0f, viewRect.width - 18.0f * scale, contentHeight);

        clipScrollPosition = GUI.BeginScrollView(viewRect, clipScrollPosition, contentRect, false, true);

        // EndScrollView must be called before this early return, because IMGUI requires every
        // BeginScrollView to be paired with an End.
        if (validMotions == null || validCount == 0)
        {
            GUI.Label(new Rect(0.0f, 0.0f, contentRect.width, 82.0f * scale), emptyClipMessage, clipEmptyStyle);
            GUI.EndScrollView();
            return;
        }

        int row = 0;
        for (int i = 0; i < validMotions.Length; i++)
        {
            AnimationPreviewManager.PreviewMotion entry = validMotions[i];
            if (entry == null || entry.Motion == null) continue;
            string label = entry.GetDisplayName();
            Rect buttonRect = new Rect(0.0f, row * rowHeight, contentRect.width, buttonHeight);
            // GUI.enabled is saved and restored so that a motion flagged DisableSelection greys
            // out only its own button.
            bool previousEnabled = GUI.enabled;
            GUI.enabled = previousEnabled && !entry.DisableSelection;
            bool clicked = GUI.Button(buttonRect, label, clipButtonStyle);
            GUI.enabled = previousEnabled;

            if (clicked && previewManager != null)
            {
                previewManager.PlayClip(i);
            }
            row++;
        }

        GUI.EndScrollView();
    }

    /// <summary>
    /// Two tabs side by side, centred horizontally. At scale 1, the width is 170 * 2 + 8 = 348, so
    /// on a 1920-pixel screen startX is (1920 - 348) / 2 = 786. The bar box extends tabBarPadding
    /// beyond the tabs on every side.
    /// </summary>
    private void DrawTabs()
    {
        float scale = GetUIScaleFactor();
        float tabWidth = tabSize.x * scale;
        float tabHeight = tabSize.y * scale;
        float spacing = tabSpacing * scale;
        float padding = tabBarPadding * scale;
        float totalWidth = tabWidth * 2.0f + spacing;
        float startX = (Screen.width - totalWidth) * 0.5f;
        float y = tabBarPosition.y * scale;

        GUI.Box(new Rect(startX - padding, y - padding, totalWidth + padding * 2.0f, tabHeight + padding * 2.0f), GUIContent.none, tabBarStyle);

        Rect animationTabRect = new Rect(startX, y, tabWidth, tabHeight);
        Rect costumeTabRect = new Rect(startX + tabWidth + spacing, y, tabWidth, tabHeight);

        if (GUI.Button(animationTabRect, animationTabLabel, activeTab == PreviewTab.Animation ? activeTabStyle : inactiveTabStyle))
        {
            activeTab = PreviewTab.Animation;
        }

        // The costume tab button is drawn only when showCostumeTab is set, so otherwise activeTab
        // cannot change to Costume here.
        if (showCostumeTab && GUI.Button(costumeTabRect, costumeTabLabel, activeTab == PreviewTab.Costume ? activeTabStyle : inactiveTabStyle))
        {
            activeTab = PreviewTab.Costume;
        }
    }

    private void DrawCostumeTab()
    {
        // The forced refresh searches the character root again on every draw, so the list follows
        // a character swap at once.
        ResolveCostumeManager(true);

        float scale = GetUIScaleFactor();
        float padding = costumePanelPadding * scale;
        Rect panelRect = GetCostumePanelRect(scale);

        GUI.Box(panelRect, GUIContent.none, costumePanelStyle);
        GUI.Label(new Rect(panelRect.x + padding, panelRect.y + 8.0f * scale, panelRect.width - padding * 2.0f, 32.0f * scale), costumeListTitle, costumeTitleStyle);

        if (costumeManager == null || costumeManager.Costumes == null || costumeManager.Costumes.Count == 0)
        {
            GUI.Label(new Rect(panelRect.x + padding, panelRect.y + 72.0f * scale, panelRect.width - padding * 2.0f, 120.0f * scale), costumeEmptyMessage, costumeEmptyStyle);
            return;
        }

        float listTop = panelRect.y + 52.0f * scale;
        Rect viewRect = new Rect(panelRect.x + padding, listTop, panelRect.width - padding * 2.0f, panelRect.height - 64.0f * scale);
        float rowHeight = costumeRowHeight * scale;
        float rowStep = (costumeRowHeight + costumeRowSpacing) * scale;
        // Only non-null entries get a row, so they alone are counted for the scroll content
        // height.
        int validCount = 0;
        for (int i = 0; i < costumeManager.Costumes.Count; i++)
        {
            if (costumeManager.Costumes[i] != null) validCount++;
        }
        Rect contentRect = new Rect(0.0f, 0.0f, viewRect.width - 18.0f * scale, validCount * rowStep + 8.0f * scale);

        costumeScrollPosition = GUI.BeginScrollView(viewRect, costumeScrollPosition, contentRect, false, true);

        int row = 0;
        for (int i = 0; i < costumeManager.Costumes.Count; i++)
        {
            JUCostumeManager.CostumeEntry costume = costumeManager.Costumes[i];
            if (costume == null) continue;
            Rect rowRect = new Rect(0.0f, row * rowStep, contentRect.width, rowHeight);
            // A row is locked, equipped or plain, in that priority. Equipped requires unlocked and
            // an ID equal to the manager's EquippedCostumeId.
            bool unlocked = costume.IsUnlocked;
            bool equipped = unlocked && costumeManager.EquippedCostumeId == costume.CostumeId;
            GUIStyle rowStyle = !unlocked ? costumeLockedRowStyle : equipped ? costumeEquippedRowStyle : costumeRowStyle;

            // A click on a locked row unlocks it when debug unlock is allowed. A click on an
            // unlocked row that is not equipped opens the confirmation dialog. A click on the
            // equipped row does nothing.
            if (GUI.Button(rowRect, GUIContent.none, rowStyle))
            {
                if (!unlocked)
                {
                    if (allowDebugUnlockInPreview)
                    {
                        costumeManager.UnlockCostume(costume.CostumeId, false);
                    }
                }
                else if (!equipped)
                {
                    RequestCostumeEquip(costume.CostumeId);
                }
            }

            // The name takes the row width minus the state column and both side insets. At scale 1
            // on a 300-wide row, that is 300 - 92 - 32 = 176.
            float nameX = 16.0f * scale;
            float stateWidth = 92.0f * scale;
            GUI.Label(new Rect(rowRect.x + nameX, rowRect.y + 3.0f * scale, rowRect.width - stateWidth - nameX * 2.0f, rowRect.height - 6.0f * scale), costume.DisplayName, equipped ? costumeEquippedNameStyle : costumeNameStyle);
            string state = !unlocked ? (allowDebugUnlockInPreview ? costumeUnlockButtonLabel : costumeLockedLabel) : equipped ? costumeEquippedLabel : costumeEquipButtonLabel;
            GUI.Label(new Rect(rowRect.x + rowRect.width - stateWidth - nameX, rowRect.y + 3.0f * scale, stateWidth, rowRect.height - 6.0f * scale), state, costumeStateStyle);
            row++;
        }

        GUI.EndScrollView();
    }

    /// <summary>
    /// Builds the hierarchy Panel &gt; Title plus Scroll View &gt; Viewport &gt; Content. The
    /// viewport's RectMask2D clips the rows, and Content is anchored and pivoted at the top so a
    /// taller sizeDelta grows downward. RebuildGeneratedMotionRows fills Content.
    /// </summary>
    private void CreateGeneratedMotionPanel(Transform parent)
    {
        generatedMotionPanelRect = CreatePanel("Motion List", parent, clipPanelColor);
        // Layout is applied before the title exists. ApplyGeneratedMotionPanelLayout skips the
        // missing title, and the typography pass finds no rows yet.
        ApplyGeneratedMotionPanelLayout();

        generatedMotionTitleText = CreateText("Title", generatedMotionPanelRect, clipTitleFontSize, TextAnchor.MiddleCenter, clipTitleColor);
        generatedMotionTitleText.text = clipListTitle;
        generatedMotionTitleText.fontStyle = FontStyle.Bold;
        generatedMotionTitleText.resizeTextForBestFit = false;
        RectTransform titleRect = generatedMotionTitleText.rectTransform;
        titleRect.anchorMin = new Vector2(0.0f, 1.0f);
        titleRect.anchorMax = new Vector2(1.0f, 1.0f);
        titleRect.pivot = new Vector2(0.5f, 1.0f);
        titleRect.anchoredPosition = new Vector2(0.0f, -8.0f);
        titleRect.sizeDelta = new Vector2(-clipPanelPadding * 2.0f, clipTitleHeight);

        GameObject scrollViewObject = new GameObject("Scroll View", typeof(RectTransform), typeof(ScrollRect));
        scrollViewObject.transform.SetParent(generatedMotionPanelRect, false);
        RectTransform scrollRect = scrollViewObject.GetComponent<RectTransform>();
        scrollRect.anchorMin = Vector2.zero;
        scrollRect.anchorMax = Vector2.one;
        scrollRect.offsetMin = new Vector2(clipPanelPadding, clipPanelPadding);
        // The scroll area is inset by the padding on three sides and, at the top, by padding +
        // title + 8. With the defaults that is 12 + 28 + 8 = 48 units below the panel top.
        scrollRect.offsetMax = new Vector2(-clipPanelPadding, -(clipPanelPadding + clipTitleHeight + 8.0f));

        GameObject viewportObject = new GameObject("Viewport", typeof(RectTransform), typeof(RectMask2D));
        viewportObject.transform.SetParent(scrollViewObject.transform, false);
        RectTransform viewportRect = viewportObject.GetComponent<RectTransform>();
        viewportRect.anchorMin = Vector2.zero;
        viewportRect.anchorMax = Vector2.one;
        viewportRect.offsetMin = Vector2.zero;
        viewportRect.offsetMax = Vector2.zero;

        GameObject contentObject = new GameObject("Content", typeof(RectTransform));
        contentObject.transform.SetParent(viewportObject.transform, false);
        generatedMotionRowsRoot = contentObject.GetComponent<RectTransform>();
        generatedMotionRowsRoot.anchorMin = new Vector2(0.0f, 1.0f);
        generatedMotionRowsRoot.anchorMax = new Vector2(1.0f, 1.0f);
        generatedMotionRowsRoot.pivot = new Vector2(0.5f, 1.0f);
        generatedMotionRowsRoot.anchoredPosition = Vector2.zero;

        generatedMotionScrollRect = scrollViewObject.GetComponent<ScrollRect>();
        generatedMotionScrollRect.viewport = viewportRect;
        generatedMotionScrollRect.content = generatedMotionRowsRoot;
        generatedMotionScrollRect.horizontal = false;
        generatedMotionScrollRect.vertical = true;
        generatedMotionScrollRect.movementType = ScrollRect.MovementType.Clamped;
        generatedMotionScrollRect.scrollSensitivity = 24.0f;

        RebuildGeneratedMotionRows();
    }

    /// <summary>
    /// Runs every frame from Update, so changes to the position, size, colour and title settings
    /// take effect without a rebuild.
    /// </summary>
    private void ApplyGeneratedMotionPanelLayout()
    {
        if (generatedMotionPanelRect == null) return;
        SetTopLeftPanelRect(generatedMotionPanelRect, clipPanelPosition, clipPanelSize);
        Image panelImage = generatedMotionPanelRect.GetComponent<Image>();
        if (panelImage != null) panelImage.color = clipPanelColor;

        if (generatedMotionTitleText != null)
        {
            generatedMotionTitleText.text = clipListTitle;
            generatedMotionTitleText.fontSize = Mathf.Max(1, clipTitleFontSize);
            generatedMotionTitleText.color = clipTitleColor;
            generatedMotionTitleText.resizeTextForBestFit = false;
            generatedMotionTitleText.rectTransform.sizeDelta = new Vector2(-clipPanelPadding * 2.0f, clipTitleHeight);
        }

        ApplyGeneratedMotionTypography();
    }

    /// <summary>
    /// Motion rows keep their Text on a child called "Label". The empty-state message is a Text
    /// directly under Content named "Empty", and that name selects the empty font size and colour.
    /// </summary>
    private void ApplyGeneratedMotionTypography()
    {
        if (generatedMotionRowsRoot == null) return;

        int rowFontSize = Mathf.Max(1, clipButtonFontSize);
        int emptyFontSize = Mathf.Max(1, clipEmptyFontSize);

        for (int i = 0; i < generatedMotionRowsRoot.childCount; i++)
        {
            Transform row = generatedMotionRowsRoot.GetChild(i);
            Text label = row.GetComponent<Text>();
            if (label == null)
            {
                label = row.GetComponentInChildren<Text>(true);
            }

            if (label == null) continue;
            bool isEmpty = row.name == "Empty";
            label.fontSize = isEmpty ? emptyFontSize : rowFontSize;
            label.resizeTextForBestFit = false;
            label.color = isEmpty ? clipEmptyTextColor : clipButtonTextColor;
        }
    }

    /// <summary>
    /// Skips the hash work while the list is hidden, while the IMGUI path is in use, or before the
    /// panel exists.
    /// </summary>
    private void RefreshGeneratedMotionPanelIfNeeded()
    {
        if (!showClipList || !useShopStyleGeneratedPanels || generatedMotionRowsRoot == null)
        {
            return;
        }

        int currentHash = CalculateMotionPanelStateHash();
        if (currentHash != generatedMotionStateHash)
        {
            RebuildGeneratedMotionRows();
        }
    }

    /// <summary>
    /// Combines the row-affecting settings and each motion's display name, clip instance ID and
    /// DisableSelection flag with the usual 17/31 scheme. The sum wraps on overflow. Equal hashes
    /// are treated as no change, and null entries add nothing apart from the array length.
    /// </summary>
    private int CalculateMotionPanelStateHash()
    {
        int hash = 17;
        hash = hash * 31 + clipButtonFontSize;
        hash = hash * 31 + clipEmptyFontSize;
        hash = hash * 31 + clipButtonHeight.GetHashCode();
        hash = hash * 31 + clipButtonSpacing.GetHashCode();
        hash = hash * 31 + clipPanelSize.GetHashCode();
        hash = hash * 31 + clipButtonColor.GetHashCode();
        hash = hash * 31 + clipButtonHoverColor.GetHashCode();
        hash = hash * 31 + clipButtonTextColor.GetHashCode();

        if (previewManager == null || previewManager.previewMotions == null)
        {
            return hash;
        }

        AnimationPreviewManager.PreviewMotion[] motions = previewManager.previewMotions;
        hash = hash * 31 + motions.Length;
        for (int i = 0; i < motions.Length; i++)
        {
            AnimationPreviewManager.PreviewMotion motion = motions[i];
            if (motion == null)
            {
                continue;
            }

            string displayName = motion.GetDisplayName();
            hash = hash * 31 + (displayName != null ? displayName.GetHashCode() : 0);
            hash = hash * 31 + (motion.Motion != null ? motion.Motion.GetInstanceID() : 0);
            hash = hash * 31 + (motion.DisableSelection ? 1 : 0);
        }

        return hash;
    }

    /// <summary>
    /// Destroys the old rows, creates one row for each entry with a Motion, and records the
    /// resulting hash so the next Update does not rebuild again. The scroll position is reset to
    /// the top afterwards.
    /// </summary>
    private void RebuildGeneratedMotionRows()
    {
        if (generatedMotionRowsRoot == null) return;

        ClearGeneratedChildren(generatedMotionRowsRoot);

        AnimationPreviewManager.PreviewMotion[] motions = previewManager != null ? previewManager.previewMotions : null;
        float rowStep = clipButtonHeight + clipButtonSpacing;
        int displayIndex = 0;

        if (motions != null)
        {
            for (int i = 0; i < motions.Length; i++)
            {
                AnimationPreviewManager.PreviewMotion motion = motions[i];
                if (motion == null || motion.Motion == null) continue;
                CreateGeneratedMotionRow(motion, i, displayIndex, rowStep);
                displayIndex++;
            }
        }

        if (displayIndex == 0)
        {
            Text emptyText = CreateText("Empty", generatedMotionRowsRoot, clipEmptyFontSize, TextAnchor.UpperCenter, clipEmptyTextColor);
            emptyText.text = emptyClipMessage;
            emptyText.resizeTextForBestFit = false;
            SetTopStretchRow(emptyText.rectTransform, 0.0f, 100.0f);
        }

        // The content is never shorter than this viewport estimate. With the defaults: 680 - 28 -
        // 36 = 616. Three motions need 3 * 46 - 8 = 130, so the content height is 616 and nothing
        // scrolls.
        float viewportHeight = Mathf.Max(1.0f, clipPanelSize.y - clipTitleHeight - clipPanelPadding * 3.0f);
        float contentHeight = displayIndex > 0 ? displayIndex * rowStep - clipButtonSpacing : 100.0f;
        generatedMotionRowsRoot.sizeDelta = new Vector2(0.0f, Mathf.Max(viewportHeight, contentHeight));
        generatedMotionStateHash = CalculateMotionPanelStateHash();

        if (generatedMotionScrollRect != null)
        {
            generatedMotionScrollRect.verticalNormalizedPosition = 1.0f;
        }
    }

    /// <summary>
    /// Each row is a white Image tinted by the Button's ColorBlock, so the configured colours show
    /// unchanged. The click listener captures motionIndex, the motion's array index, because
    /// PlayClip takes that index and not the row position.
    /// </summary>
    private void CreateGeneratedMotionRow(AnimationPreviewManager.PreviewMotion motion, int motionIndex, int rowIndex, float rowStep)
    {
        RectTransform row = CreatePanel("Motion " + (rowIndex + 1), generatedMotionRowsRoot, Color.white);
        SetTopStretchRow(row, -rowIndex * rowStep, clipButtonHeight);

        Image background = row.GetComponent<Image>();
        Button button = row.gameObject.AddComponent<Button>();
        button.targetGraphic = background;
        button.interactable = !motion.DisableSelection;
        ColorBlock colors = button.colors;
        colors.normalColor = clipButtonColor;
        colors.highlightedColor = clipButtonHoverColor;
        colors.pressedColor = clipButtonHoverColor;
        colors.selectedColor = clipButtonHoverColor;
        // The disabled tint keeps the button colour at 45% of its alpha. With the default alpha of
        // 0.94, that gives about 0.42.
        colors.disabledColor = new Color(clipButtonColor.r, clipButtonColor.g, clipButtonColor.b, clipButtonColor.a * 0.45f);
        colors.colorMultiplier = 1.0f;
        button.colors = colors;
        button.onClick.AddListener(() =>
        {
            if (previewManager != null)
            {
                previewManager.PlayClip(motionIndex);
            }
        });

        Text label = CreateText("Label", row, clipButtonFontSize, TextAnchor.MiddleCenter, clipButtonTextColor);
        label.text = motion.GetDisplayName();
        label.fontStyle = FontStyle.Bold;
        label.resizeTextForBestFit = false;
        label.raycastTarget = false;
        StretchToParent(label.rectTransform, new Vector2(8.0f, 2.0f), new Vector2(-8.0f, -2.0f));
    }

    /// <summary>
    /// Same hierarchy as the motion panel, but with a fixed 32-unit title, and the scroll area
    /// starts 52 units below the panel top.
    /// </summary>
    private void CreateGeneratedCostumePanel(Transform parent)
    {
        generatedCostumePanelRect = CreatePanel("Costume List", parent, costumePanelColor);
        ApplyGeneratedCostumePanelLayout();

        generatedCostumeTitleText = CreateText("Title", generatedCostumePanelRect, costumeTitleFontSize, TextAnchor.MiddleCenter, costumeAccentColor);
        generatedCostumeTitleText.text = costumeListTitle;
        generatedCostumeTitleText.fontStyle = FontStyle.Bold;
        generatedCostumeTitleText.resizeTextForBestFit = false;
        RectTransform titleRect = generatedCostumeTitleText.rectTransform;
        titleRect.anchorMin = new Vector2(0.0f, 1.0f);
        titleRect.anchorMax = new Vector2(1.0f, 1.0f);
        titleRect.pivot = new Vector2(0.5f, 1.0f);
        titleRect.anchoredPosition = new Vector2(0.0f, -8.0f);
        titleRect.sizeDelta = new Vector2(-costumePanelPadding * 2.0f, 32.0f);

        GameObject scrollViewObject = new GameObject("Scroll View", typeof(RectTransform), typeof(ScrollRect));
        scrollViewObject.transform.SetParent(generatedCostumePanelRect, false);
        RectTransform scrollRect = scrollViewObject.GetComponent<RectTransform>();
        scrollRect.anchorMin = Vector2.zero;
        scrollRect.anchorMax = Vector2.one;
        scrollRect.offsetMin = new Vector2(costumePanelPadding, costumePanelPadding);
        scrollRect.offsetMax = new Vector2(-costumePanelPadding, -52.0f);

        GameObject viewportObject = new GameObject("Viewport", typeof(RectTransform), typeof(RectMask2D));
        viewportObject.transform.SetParent(scrollViewObject.transform, false);
        RectTransform viewportRect = viewportObject.GetComponent<RectTransform>();
        viewportRect.anchorMin = Vector2.zero;
        viewportRect.anchorMax = Vector2.one;
        viewportRect.offsetMin = Vector2.zero;
        viewportRect.offsetMax = Vector2.zero;

        GameObject contentObject = new GameObject("Content", typeof(RectTransform));
        contentObject.transform.SetParent(viewportObject.transform, false);
        generatedCostumeRowsRoot = contentObject.GetComponent<RectTransform>();
        generatedCostumeRowsRoot.anchorMin = new Vector2(0.0f, 1.0f);
        generatedCostumeRowsRoot.anchorMax = new Vector2(1.0f, 1.0f);
        generatedCostumeRowsRoot.pivot = new Vector2(0.5f, 1.0f);
        generatedCostumeRowsRoot.anchoredPosition = Vector2.zero;

        generatedCostumeScrollRect = scrollViewObject.GetComponent<ScrollRect>();
        generatedCostumeScrollRect.viewport = viewportRect;
        generatedCostumeScrollRect.content = generatedCostumeRowsRoot;
        generatedCostumeScrollRect.horizontal = false;
        generatedCostumeScrollRect.vertical = true;
        generatedCostumeScrollRect.movementType = ScrollRect.MovementType.Clamped;
        generatedCostumeScrollRect.scrollSensitivity = 24.0f;

        RebuildGeneratedCostumeRows();
    }

    /// <summary>
    /// Runs every frame. The title is re-centred and resized from the current padding, so inspector
    /// edits to it show at once.
    /// </summary>
    private void ApplyGeneratedCostumePanelLayout()
    {
        if (generatedCostumePanelRect == null) return;
        SetTopLeftPanelRect(generatedCostumePanelRect, costumePanelPosition, costumePanelSize);
        Image panelImage = generatedCostumePanelRect.GetComponent<Image>();
        if (panelImage != null) panelImage.color = costumePanelColor;

        if (generatedCostumeTitleText != null)
        {
            generatedCostumeTitleText.text = costumeListTitle;
            generatedCostumeTitleText.fontSize = Mathf.Max(1, costumeTitleFontSize);
            generatedCostumeTitleText.color = costumeAccentColor;
            generatedCostumeTitleText.alignment = TextAnchor.MiddleCenter;
            generatedCostumeTitleText.resizeTextForBestFit = false;
            generatedCostumeTitleText.rectTransform.sizeDelta = new Vector2(-costumePanelPadding * 2.0f, 32.0f);
        }
    }

    /// <summary>
    /// ResolveCostumeManager is called without forcing. It keeps the current manager while that
    /// manager sits under the character root, and searches again if it does not.
    /// </summary>
    private void RefreshGeneratedCostumePanelIfNeeded()
    {
        if (!showCostumeTab || !useShopStyleGeneratedPanels || generatedCostumeRowsRoot == null)
        {
            return;
        }

        ResolveCostumeManager();
        int currentHash = CalculateCostumePanelStateHash();
        if (currentHash != generatedCostumeStateHash)
        {
            RebuildGeneratedCostumeRows();
        }
    }

    /// <summary>
    /// Returns the seed 17 when there is no manager. Otherwise the hash covers the manager's
    /// instance ID, so switching managers rebuilds, along with the row colours, the equipped ID and
    /// each entry's ID and unlocked flag.
    /// </summary>
    private int CalculateCostumePanelStateHash()
    {
        int hash = 17;
        if (costumeManager == null)
        {
            return hash;
        }

        hash = hash * 31 + costumeManager.GetInstanceID();
        hash = hash * 31 + (costumeRowColor).GetHashCode();
        hash = hash * 31 + (costumeSelectedRowColor).GetHashCode();
        hash = hash * 31 + (costumeRowHoverColor).GetHashCode();
        hash = hash * 31 + (costumeLockedRowColor).GetHashCode();
        hash = hash * 31 + (costumeTextColor).GetHashCode();
        hash = hash * 31 + (costumeManager.EquippedCostumeId != null ? costumeManager.EquippedCostumeId.GetHashCode() : 0);

        if (costumeManager.Costumes == null)
        {
            return hash;
        }

        hash = hash * 31 + costumeManager.Costumes.Count;
        for (int i = 0; i < costumeManager.Costumes.Count; i++)
        {
            JUCostumeManager.CostumeEntry entry = costumeManager.Costumes[i];
            if (entry == null)
            {
                continue;
            }

            hash = hash * 31 + (entry.CostumeId != null ? entry.CostumeId.GetHashCode() : 0);
            hash = hash * 31 + (entry.IsUnlocked ? 1 : 0);
        }

        return hash;
    }

    /// <summary>
    /// Old rows are deactivated before Destroy because Unity destroys objects only at the end of
    /// the frame. Hidden rows cannot be seen or clicked in the meantime.
    /// </summary>
    private void RebuildGeneratedCostumeRows()
    {
        if (generatedCostumeRowsRoot == null) return;

        for (int i = generatedCostumeRowsRoot.childCount - 1; i >= 0; i--)
        {
            GameObject child = generatedCostumeRowsRoot.GetChild(i).gameObject;
            child.SetActive(false);
            Destroy(child);
        }

        ResolveCostumeManager();
        float rowStep = costumeRowHeight + costumeRowSpacing;
        int displayIndex = 0;

        if (costumeManager != null && costumeManager.Costumes != null)
        {
            for (int i = 0; i < costumeManager.Costumes.Count; i++)
            {
                JUCostumeManager.CostumeEntry costume = costumeManager.Costumes[i];
                if (costume == null) continue;
                CreateGeneratedCostumeRow(costume, displayIndex, rowStep);
                displayIndex++;
            }
        }

        if (displayIndex == 0)
        {
            // The empty message reuses clipEmptyFontSize, so the motion and costume empty texts
            // share one size.
            Text emptyText = CreateText("Empty", generatedCostumeRowsRoot, clipEmptyFontSize, TextAnchor.UpperCenter, costumeTextColor);
            emptyText.text = costumeEmptyMessage;
            emptyText.resizeTextForBestFit = false;
            RectTransform emptyRect = emptyText.rectTransform;
            emptyRect.anchorMin = new Vector2(0.0f, 1.0f);
            emptyRect.anchorMax = new Vector2(1.0f, 1.0f);
            emptyRect.pivot = new Vector2(0.5f, 1.0f);
            emptyRect.anchoredPosition = Vector2.zero;
            emptyRect.sizeDelta = new Vector2(0.0f, 100.0f);
        }

        // 64 units are subtracted for the title band and paddings. The default height of 360 gives
        // a minimum content height of 296.
        float viewportHeight = Mathf.Max(1.0f, costumePanelSize.y - 64.0f);
        float contentHeight = displayIndex > 0 ? displayIndex * rowStep - costumeRowSpacing : 100.0f;
        generatedCostumeRowsRoot.sizeDelta = new Vector2(0.0f, Mathf.Max(viewportHeight, contentHeight));
        generatedCostumeStateHash = CalculateCostumePanelStateHash();

        if (generatedCostumeScrollRect != null)
        {
            generatedCostumeScrollRect.verticalNormalizedPosition = 1.0f;
        }
    }

    /// <summary>
    /// Needs a non-null costumeManager, which the caller guarantees. The name fills the left 70% of
    /// the row and the state label the right 30%, each 16 units in from its outer edge.
    /// </summary>
    private void CreateGeneratedCostumeRow(JUCostumeManager.CostumeEntry costume, int rowIndex, float rowStep)
    {
        bool unlocked = costume.IsUnlocked;
        bool equipped = unlocked && costumeManager.EquippedCostumeId == costume.CostumeId;
        Color rowColor = !unlocked ? costumeLockedRowColor : equipped ? costumeSelectedRowColor : costumeRowColor;

        RectTransform row = CreatePanel("Costume " + (rowIndex + 1), generatedCostumeRowsRoot, Color.white);
        row.anchorMin = new Vector2(0.0f, 1.0f);
        row.anchorMax = new Vector2(1.0f, 1.0f);
        row.pivot = new Vector2(0.5f, 1.0f);
        row.anchoredPosition = new Vector2(0.0f, -rowIndex * rowStep);
        row.sizeDelta = new Vector2(0.0f, costumeRowHeight);

        Image background = row.GetComponent<Image>();
        Button button = row.gameObject.AddComponent<Button>();
        button.targetGraphic = background;
        ColorBlock colors = button.colors;
        colors.normalColor = rowColor;
        colors.highlightedColor = costumeRowHoverColor;
        colors.pressedColor = costumeSelectedRowColor;
        colors.selectedColor = costumeRowHoverColor;
        colors.disabledColor = costumeLockedRowColor;
        colors.colorMultiplier = 1.0f;
        button.colors = colors;

        // The ID is copied into a local so the listener looks up the costume again at click time
        // instead of relying on the state the row was built with.
        string costumeId = costume.CostumeId;
        button.onClick.AddListener(() => HandleGeneratedCostumeRowClick(costumeId));

        Text nameText = CreateText("Name", row, costumeNameFontSize, TextAnchor.MiddleLeft, equipped ? costumeSelectedTextColor : costumeTextColor);
        nameText.text = costume.DisplayName;
        nameText.fontStyle = FontStyle.Bold;
        nameText.resizeTextForBestFit = false;
        nameText.raycastTarget = false;
        RectTransform nameRect = nameText.rectTransform;
        nameRect.anchorMin = Vector2.zero;
        nameRect.anchorMax = new Vector2(0.70f, 1.0f);
        nameRect.offsetMin = new Vector2(16.0f, 0.0f);
        nameRect.offsetMax = Vector2.zero;

        string state = !unlocked ? (allowDebugUnlockInPreview ? costumeUnlockButtonLabel : costumeLockedLabel) : equipped ? costumeEquippedLabel : costumeEquipButtonLabel;
        Text stateText = CreateText("State", row, costumeStateFontSize, TextAnchor.MiddleRight, costumeAccentColor);
        stateText.text = state;
        stateText.fontStyle = FontStyle.Bold;
        stateText.resizeTextForBestFit = false;
        stateText.raycastTarget = false;
        RectTransform stateRect = stateText.rectTransform;
        stateRect.anchorMin = new Vector2(0.70f, 0.0f);
        stateRect.anchorMax = Vector2.one;
        stateRect.offsetMin = Vector2.zero;
        stateRect.offsetMax = new Vector2(-16.0f, 0.0f);
    }

    /// <summary>
    /// Handles a generated row click. It resolves the manager with force, finds the costume by ID
    /// so the current state decides, then unlocks it (debug only) and rebuilds at once, or opens
    /// the equip confirmation. Clicking the equipped costume does nothing.
    /// </summary>
    private void HandleGeneratedCostumeRowClick(string costumeId)
    {
        ResolveCostumeManager(true);
        if (costumeManager == null || string.IsNullOrEmpty(costumeId))
        {
            return;
        }

        JUCostumeManager.CostumeEntry costume = costumeManager.FindCostume(costumeId);
        if (costume == null)
        {
            return;
        }

        if (!costume.IsUnlocked)
        {
            if (allowDebugUnlockInPreview)
            {
                costumeManager.UnlockCostume(costumeId, false);
                RebuildGeneratedCostumeRows();
            }
        }
        else if (costumeManager.EquippedCostumeId != costumeId)
        {
            RequestCostumeEquip(costumeId);
        }
    }

    /// <summary>
    /// Like the other list panels, but the title is left-aligned, a separator line sits 40 units
    /// below the top, and the scroll area starts 42 units down.
    /// </summary>
    private void CreateGeneratedExpressionPanel(Transform parent)
    {
        generatedExpressionPanelRect = CreatePanel("Expression List", parent, expressionPanelColor);
        ApplyGeneratedExpressionPanelLayout();

        generatedExpressionTitleText = CreateText("Title", generatedExpressionPanelRect, expressionTitleFontSize, TextAnchor.MiddleLeft, expressionTitleColor);
        generatedExpressionTitleText.text = expressionPanelTitle;
        generatedExpressionTitleText.fontStyle = FontStyle.Bold;
        generatedExpressionTitleText.resizeTextForBestFit = false;
        RectTransform titleRect = generatedExpressionTitleText.rectTransform;
        titleRect.anchorMin = new Vector2(0.0f, 1.0f);
        titleRect.anchorMax = new Vector2(1.0f, 1.0f);
        titleRect.pivot = new Vector2(0.5f, 1.0f);
        titleRect.anchoredPosition = new Vector2(0.0f, -6.0f);
        titleRect.sizeDelta = new Vector2(-expressionPanelPadding * 2.0f, 30.0f);

        CreateTitleSeparator(generatedExpressionPanelRect, expressionPanelPadding, 40.0f);

        GameObject scrollViewObject = new GameObject("Scroll View", typeof(RectTransform), typeof(ScrollRect));
        scrollViewObject.transform.SetParent(generatedExpressionPanelRect, false);
        RectTransform scrollRect = scrollViewObject.GetComponent<RectTransform>();
        scrollRect.anchorMin = Vector2.zero;
        scrollRect.anchorMax = Vector2.one;
        scrollRect.offsetMin = new Vector2(expressionPanelPadding, expressionPanelPadding);
        scrollRect.offsetMax = new Vector2(-expressionPanelPadding, -42.0f);

        GameObject viewportObject = new GameObject("Viewport", typeof(RectTransform), typeof(RectMask2D));
        viewportObject.transform.SetParent(scrollViewObject.transform, false);
        RectTransform viewportRect = viewportObject.GetComponent<RectTransform>();
        StretchToParent(viewportRect, Vector2.zero, Vector2.zero);

        GameObject contentObject = new GameObject("Content", typeof(RectTransform));
        contentObject.transform.SetParent(viewportObject.transform, false);
        generatedExpressionRowsRoot = contentObject.GetComponent<RectTransform>();
        generatedExpressionRowsRoot.anchorMin = new Vector2(0.0f, 1.0f);
        generatedExpressionRowsRoot.anchorMax = new Vector2(1.0f, 1.0f);
        generatedExpressionRowsRoot.pivot = new Vector2(0.5f, 1.0f);
        generatedExpressionRowsRoot.anchoredPosition = Vector2.zero;

        generatedExpressionScrollRect = scrollViewObject.GetComponent<ScrollRect>();
        generatedExpressionScrollRect.viewport = viewportRect;
        generatedExpressionScrollRect.content = generatedExpressionRowsRoot;
        generatedExpressionScrollRect.horizontal = false;
        generatedExpressionScrollRect.vertical = true;
        generatedExpressionScrollRect.movementType = ScrollRect.MovementType.Clamped;
        generatedExpressionScrollRect.scrollSensitivity = 24.0f;

        RebuildGeneratedExpressionRows();
    }

    private void ApplyGeneratedExpressionPanelLayout()
    {
        if (generatedExpressionPanelRect == null) return;
        // Unlike the motion and costume panels, this position is first clamped by
        // GetGeneratedBottomAdjustedPosition when keepBottomPanelsInsideGameView is on.
        Vector2 adjustedPosition = GetGeneratedBottomAdjustedPosition(expressionPanelPosition, expressionPanelSize);
        SetTopLeftPanelRect(generatedExpressionPanelRect, adjustedPosition, expressionPanelSize);
        Image panelImage = generatedExpressionPanelRect.GetComponent<Image>();
        if (panelImage != null) panelImage.color = expressionPanelColor;

        if (generatedExpressionTitleText != null)
        {
            generatedExpressionTitleText.text = expressionPanelTitle;
            generatedExpressionTitleText.fontSize = Mathf.Max(1, expressionTitleFontSize);
            generatedExpressionTitleText.color = expressionTitleColor;
            generatedExpressionTitleText.resizeTextForBestFit = false;
            generatedExpressionTitleText.rectTransform.sizeDelta = new Vector2(-expressionPanelPadding * 2.0f, 30.0f);
        }

        ApplyGeneratedExpressionTypography();
    }

    /// <summary>
    /// Each expression button keeps its Text on a "Label" child. The empty message is a Text
    /// directly under Content. Both get the button font size and colour.
    /// </summary>
    private void ApplyGeneratedExpressionTypography()
    {
        if (generatedExpressionRowsRoot == null) return;

        int buttonFontSize = Mathf.Max(1, expressionButtonFontSize);
        for (int i = 0; i < generatedExpressionRowsRoot.childCount; i++)
        {
            Transform row = generatedExpressionRowsRoot.GetChild(i);
            Text label = row.GetComponent<Text>();
            if (label == null)
            {
                label = row.GetComponentInChildren<Text>(true);
            }

            if (label == null) continue;
            label.fontSize = buttonFontSize;
            label.resizeTextForBestFit = false;
            label.color = expressionButtonTextColor;
        }
    }

    private void RefreshGeneratedExpressionPanelIfNeeded()
    {
        if (!showExpressionPanel || !useShopStyleGeneratedPanels || generatedExpressionRowsRoot == null)
        {
            return;
        }

        int currentHash = CalculateExpressionPanelStateHash();
        if (currentHash != generatedExpressionStateHash)
        {
            RebuildGeneratedExpressionRows();
        }
    }

    /// <summary>
    /// Includes activeExpressionIndex, so selecting a different expression changes the hash and
    /// recolours the buttons. Each entry adds its name, clip, renderer, blend-shape name and
    /// weight.
    /// </summary>
    private int CalculateExpressionPanelStateHash()
    {
        int hash = 17;
        hash = hash * 31 + activeExpressionIndex;
        hash = hash * 31 + expressionButtonColumns;
        hash = hash * 31 + expressionButtonHeight.GetHashCode();
        hash = hash * 31 + expressionButtonSpacing.GetHashCode();
        hash = hash * 31 + expressionButtonFontSize;
        hash = hash * 31 + expressionPanelSize.GetHashCode();
        hash = hash * 31 + expressionButtonColor.GetHashCode();
        hash = hash * 31 + expressionButtonSelectedColor.GetHashCode();
        hash = hash * 31 + expressionButtonTextColor.GetHashCode();

        if (facialExpressions == null)
        {
            return hash;
        }

        hash = hash * 31 + facialExpressions.Count;
        for (int i = 0; i < facialExpressions.Count; i++)
        {
            FacialExpressionEntry entry = facialExpressions[i];
            if (entry == null)
            {
                continue;
            }

            hash = hash * 31 + (entry.DisplayName != null ? entry.DisplayName.GetHashCode() : 0);
            hash = hash * 31 + (entry.ExpressionClip != null ? entry.ExpressionClip.GetInstanceID() : 0);
            hash = hash * 31 + (entry.FaceRenderer != null ? entry.FaceRenderer.GetInstanceID() : 0);
            hash = hash * 31 + (entry.BlendShapeName != null ? entry.BlendShapeName.GetHashCode() : 0);
            hash = hash * 31 + entry.Weight.GetHashCode();
        }

        return hash;
    }

    /// <summary>
    /// Lays the buttons out in a grid, filling each row left to right. With width 340, padding 12,
    /// two columns and spacing 8, each column is (316 - 8) / 2 = 154 wide. Five entries make 3
    /// rows, and entry 3 sits in row 1, column 1 at (162, -50).
    /// </summary>
    private void RebuildGeneratedExpressionRows()
    {
        if (generatedExpressionRowsRoot == null) return;

        ClearGeneratedChildren(generatedExpressionRowsRoot);

        int expressionCount = facialExpressions != null ? facialExpressions.Count : 0;
        int columns = Mathf.Max(1, expressionButtonColumns);
        float availableWidth = Mathf.Max(1.0f, expressionPanelSize.x - expressionPanelPadding * 2.0f);
        float columnWidth = Mathf.Max(1.0f, (availableWidth - expressionButtonSpacing * (columns - 1)) / columns);
        int rowCount = Mathf.CeilToInt(expressionCount / (float)columns);

        for (int i = 0; i < expressionCount; i++)
        {
            // Null entries still get a button, labelled with the fallback name. Clicking it
            // reaches ApplyFacialExpression, which logs a warning for it.
            FacialExpressionEntry entry = facialExpressions[i];
            int row = i / columns;
            int column = i % columns;

            RectTransform button = CreatePanel("Expression " + (i + 1), generatedExpressionRowsRoot, Color.white);
            button.anchorMin = new Vector2(0.0f, 1.0f);
            button.anchorMax = new Vector2(0.0f, 1.0f);
            button.pivot = new Vector2(0.0f, 1.0f);
            button.anchoredPosition = new Vector2(column * (columnWidth + expressionButtonSpacing), -row * (expressionButtonHeight + expressionButtonSpacing));
            button.sizeDelta = new Vector2(columnWidth, expressionButtonHeight);

            Image image = button.GetComponent<Image>();
            Button actualButton = button.gameObject.AddComponent<Button>();
            actualButton.targetGraphic = image;
            ColorBlock colors = actualButton.colors;
            colors.normalColor = i == activeExpressionIndex ? expressionButtonSelectedColor : expressionButtonColor;
            colors.highlightedColor = expressionButtonSelectedColor;
            colors.pressedColor = expressionButtonSelectedColor;
            colors.selectedColor = expressionButtonSelectedColor;
            colors.colorMultiplier = 1.0f;
            actualButton.colors = colors;
            // The loop variable is copied because every iteration of a C# for loop shares the same
            // variable. Without the copy, every listener would see the final count.
            int selectedIndex = i;
            actualButton.onClick.AddListener(() => ApplyFacialExpression(selectedIndex));

            Text label = CreateText("Label", button, expressionButtonFontSize, TextAnchor.MiddleCenter, expressionButtonTextColor);
            label.text = entry != null && !string.IsNullOrWhiteSpace(entry.DisplayName) ? entry.DisplayName : "表情" + (i + 1);
            label.fontStyle = FontStyle.Bold;
            label.resizeTextForBestFit = false;
            label.raycastTarget = false;
            StretchToParent(label.rectTransform, new Vector2(6.0f, 2.0f), new Vector2(-6.0f, -2.0f));
        }

        if (expressionCount == 0)
        {
            Text emptyText = CreateText("Empty", generatedExpressionRowsRoot, expressionButtonFontSize, TextAnchor.UpperCenter, expressionButtonTextColor);
            emptyText.text = "表情が設定されていません";
            emptyText.resizeTextForBestFit = false;
            SetTopStretchRow(emptyText.rectTransform, 0.0f, 60.0f);
        }

        float viewportHeight = Mathf.Max(1.0f, expressionPanelSize.y - 54.0f);
        // With 3 rows of 42 and spacing 8, the content is 3 * 42 + 2 * 8 = 142 units tall. The
        // default viewport estimate is 150 - 54 = 96, so the list scrolls.
        float contentHeight = rowCount > 0 ? rowCount * expressionButtonHeight + Mathf.Max(0, rowCount - 1) * expressionButtonSpacing : 60.0f;
        generatedExpressionRowsRoot.sizeDelta = new Vector2(0.0f, Mathf.Max(viewportHeight, contentHeight));
        generatedExpressionStateHash = CalculateExpressionPanelStateHash();

        if (generatedExpressionScrollRect != null)
        {
            generatedExpressionScrollRect.verticalNormalizedPosition = 1.0f;
        }
    }

    /// <summary>
    /// The separator is created with no inset or offset, so it runs the full width of the panel's
    /// top edge. The layout call comes last because it positions the two texts, which must exist by
    /// then.
    /// </summary>
    private void CreateGeneratedOperationPanel(Transform parent)
    {
        generatedOperationPanelRect = CreatePanel("Operation Guide", parent, operationGuidePanelColor);
        CreateTitleSeparator(generatedOperationPanelRect, 0.0f, 0.0f);

        generatedOperationTitleText = CreateText("Title", generatedOperationPanelRect, operationGuideTitleFontSize, TextAnchor.MiddleLeft, operationGuideTitleColor);
        generatedOperationTitleText.fontStyle = FontStyle.Bold;
        generatedOperationTitleText.resizeTextForBestFit = false;
        generatedOperationBodyText = CreateText("Guide", generatedOperationPanelRect, operationGuideFontSize, operationGuideAlignment, operationGuideTextColor);
        generatedOperationBodyText.resizeTextForBestFit = false;

        ApplyGeneratedOperationPanelLayout();
    }

    private void ApplyGeneratedOperationPanelLayout()
    {
        if (generatedOperationPanelRect == null) return;
        Vector2 adjustedPosition = GetGeneratedBottomAdjustedPosition(operationGuidePosition, operationGuideSize);
        SetTopLeftPanelRect(generatedOperationPanelRect, adjustedPosition, operationGuideSize);
        Image panelImage = generatedOperationPanelRect.GetComponent<Image>();
        if (panelImage != null) panelImage.color = operationGuidePanelColor;

        // The title takes a quarter of the width, capped at 140. For the default 890 that gives
        // 222.5, so 140 is used, and the body starts at 12 + 140 + 8 = 160 from the left.
        float titleWidth = Mathf.Min(140.0f, Mathf.Max(0.0f, operationGuideSize.x * 0.25f));
        if (generatedOperationTitleText != null)
        {
            generatedOperationTitleText.text = operationGuideTitle;
            generatedOperationTitleText.fontSize = Mathf.Max(1, operationGuideTitleFontSize);
            generatedOperationTitleText.color = operationGuideTitleColor;
            generatedOperationTitleText.alignment = TextAnchor.MiddleLeft;
            generatedOperationTitleText.resizeTextForBestFit = false;
            RectTransform titleRect = generatedOperationTitleText.rectTransform;
            titleRect.anchorMin = new Vector2(0.0f, 0.0f);
            titleRect.anchorMax = new Vector2(0.0f, 1.0f);
            titleRect.pivot = new Vector2(0.0f, 0.5f);
            titleRect.anchoredPosition = new Vector2(operationGuidePadding, 0.0f);
            titleRect.sizeDelta = new Vector2(titleWidth, -operationGuidePadding * 2.0f);
        }

        if (generatedOperationBodyText != null)
        {
            generatedOperationBodyText.text = operationGuideText;
            generatedOperationBodyText.fontSize = Mathf.Max(1, operationGuideFontSize);
            generatedOperationBodyText.color = operationGuideTextColor;
            generatedOperationBodyText.alignment = operationGuideAlignment;
            generatedOperationBodyText.resizeTextForBestFit = false;
            RectTransform bodyRect = generatedOperationBodyText.rectTransform;
            bodyRect.anchorMin = new Vector2(0.0f, 0.0f);
            bodyRect.anchorMax = Vector2.one;
            bodyRect.offsetMin = new Vector2(operationGuidePadding + titleWidth + 8.0f, operationGuidePadding);
            bodyRect.offsetMax = new Vector2(-operationGuidePadding, -operationGuidePadding);
        }
    }

    /// <summary>
    /// IMGUI version of the expression grid. Its column width also leaves 18 scaled units for the
    /// scrollbar that BeginScrollView always shows.
    /// </summary>
    private void DrawExpressionPanel()
    {
        float scale = GetUIScaleFactor();
        float padding = expressionPanelPadding * scale;
        float panelHeight = expressionPanelSize.y * scale;
        float desiredY = expressionPanelPosition.y * scale;
        float panelY = keepBottomPanelsInsideGameView ? GetBottomPanelY(desiredY, panelHeight, scale) : desiredY;
        Rect panelRect = new Rect(expressionPanelPosition.x * scale, panelY, expressionPanelSize.x * scale, panelHeight);
        GUI.Box(panelRect, GUIContent.none, expressionPanelStyle);

        float titleHeight = 30.0f * scale;
        GUI.Label(new Rect(panelRect.x + padding, panelRect.y + 6.0f * scale, panelRect.width - padding * 2.0f, titleHeight), expressionPanelTitle, expressionTitleStyle);

        float listTop = panelRect.y + titleHeight + 12.0f * scale;
        Rect viewRect = new Rect(panelRect.x + padding, listTop, panelRect.width - padding * 2.0f, Mathf.Max(1.0f, panelRect.yMax - listTop - padding));
        int expressionCount = facialExpressions != null ? facialExpressions.Count : 0;
        int columns = Mathf.Max(1, expressionButtonColumns);
        float spacing = expressionButtonSpacing * scale;
        float rowHeight = expressionButtonHeight * scale;
        float columnWidth = Mathf.Max(1.0f, (viewRect.width - 18.0f * scale - spacing * (columns - 1)) / columns);
        int rowCount = Mathf.CeilToInt(expressionCount / (float)columns);
        float contentHeight = Mathf.Max(viewRect.height, rowCount * rowHeight + Mathf.Max(0, rowCount - 1) * spacing);
        Rect contentRect = new Rect(0.0f, 0.0f, viewRect.width - 18.0f * scale, contentHeight);
        expressionScrollPosition = GUI.BeginScrollView(viewRect, expressionScrollPosition, contentRect, false, true);

        for (int i = 0; i < expressionCount; i++)
        {
            FacialExpressionEntry entry = facialExpressions[i];
            int row = i / columns;
            int column = i % columns;
            Rect buttonRect = new Rect(column * (columnWidth + spacing), row * (rowHeight + spacing), columnWidth, rowHeight);
            string label = entry != null && !string.IsNullOrWhiteSpace(entry.DisplayName) ? entry.DisplayName : "表情" + (i + 1);
            GUIStyle style = i == activeExpressionIndex ? expressionSelectedButtonStyle : expressionButtonStyle;
            if (GUI.Button(buttonRect, label, style))
            {
                ApplyFacialExpression(i);
            }
        }

        GUI.EndScrollView();
    }

    /// <summary>
    /// Handles both kinds of entry. The clip path resets the single shapes, restores the cached
    /// baseline, caches renderers not seen before and samples the clip at time 0. The single-shape
    /// path first restores the clip baseline so earlier clip effects are undone, then zeroes the
    /// others and sets its own weight.
    /// </summary>
    private void ApplyFacialExpression(int selectedIndex)
    {
        if (facialExpressions == null || selectedIndex < 0 || selectedIndex >= facialExpressions.Count) return;
        FacialExpressionEntry entry = facialExpressions[selectedIndex];

        if (entry != null && entry.ExpressionClip != null)
        {
            // The clip is sampled on the animator's object, or on the character root when there is
            // no animator, so the clip's curve paths are resolved against that object.
            GameObject clipTarget = ResolveExpressionClipTarget();
            if (clipTarget == null)
            {
                Debug.LogWarning("AnimationPreviewUI: " + entry.DisplayName + " の表情クリップ適用先が見つかりません。", this);
                return;
            }

            ResetConfiguredSingleBlendShapes();
            RestoreExpressionClipBlendShapes();
            // Caching happens before sampling, so a renderer seen here for the first time records
            // its weights from before this clip changes them.
            CacheExpressionClipBlendShapes(clipTarget);
            entry.ExpressionClip.SampleAnimation(clipTarget, 0.0f);
            SetActiveExpression(selectedIndex);
            return;
        }

        int blendShapeIndex;
        if (!TryGetBlendShapeIndex(entry, out blendShapeIndex))
        {
            string displayName = entry != null && !string.IsNullOrWhiteSpace(entry.DisplayName) ? entry.DisplayName : "表情" + (selectedIndex + 1);
            Debug.LogWarning("AnimationPreviewUI: " + displayName + " の顔RendererまたはBlendShape名が正しく設定されていません。", this);
            return;
        }

        RestoreExpressionClipBlendShapes();

        if (resetOtherConfiguredExpressions)
        {
            ResetConfiguredSingleBlendShapes();
        }

        // The weight is clamped to the 0-100 range, so a configured 150 is written as 100 and -5
        // as 0.
        entry.FaceRenderer.SetBlendShapeWeight(blendShapeIndex, Mathf.Clamp(entry.Weight, 0.0f, 100.0f));
        SetActiveExpression(selectedIndex);
    }

    /// <summary>
    /// Prefers the animated object, then the character root. It returns null when the preview
    /// manager or both of its references are missing.
    /// </summary>
    private GameObject ResolveExpressionClipTarget()
    {
        if (previewManager != null && previewManager.targetAnimator != null)
        {
            return previewManager.targetAnimator.gameObject;
        }

        if (previewManager != null && previewManager.characterRoot != null)
        {
            return previewManager.characterRoot.gameObject;
        }

        return null;
    }

    /// <summary>
    /// Includes inactive children. Renderers that are already stored are skipped, so the first
    /// captured weights stay the baseline for later restores.
    /// </summary>
    private void CacheExpressionClipBlendShapes(GameObject clipTarget)
    {
        if (clipTarget == null) return;

        SkinnedMeshRenderer[] renderers = clipTarget.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        for (int i = 0; i < renderers.Length; i++)
        {
            SkinnedMeshRenderer renderer = renderers[i];
            if (renderer == null || renderer.sharedMesh == null || expressionInitialWeights.ContainsKey(renderer))
            {
                continue;
            }

            int blendShapeCount = renderer.sharedMesh.blendShapeCount;
            float[] weights = new float[blendShapeCount];
            for (int blendShapeIndex = 0; blendShapeIndex < blendShapeCount; blendShapeIndex++)
            {
                weights[blendShapeIndex] = renderer.GetBlendShapeWeight(blendShapeIndex);
            }

            expressionInitialWeights.Add(renderer, weights);
        }
    }

    /// <summary>
    /// Restores only as many weights as both the current mesh and the stored array have. Destroyed
    /// renderers and renderers whose mesh was removed are skipped.
    /// </summary>
    private void RestoreExpressionClipBlendShapes()
    {
        foreach (KeyValuePair<SkinnedMeshRenderer, float[]> pair in expressionInitialWeights)
        {
            SkinnedMeshRenderer renderer = pair.Key;
            float[] weights = pair.Value;
            if (renderer == null || renderer.sharedMesh == null || weights == null)
            {
                continue;
            }

            int restoreCount = Mathf.Min(renderer.sharedMesh.blendShapeCount, weights.Length);
            for (int blendShapeIndex = 0; blendShapeIndex < restoreCount; blendShapeIndex++)
            {
                renderer.SetBlendShapeWeight(blendShapeIndex, weights[blendShapeIndex]);
            }
        }
    }

    /// <summary>
    /// Zeroes the shape of every valid single-blend-shape entry, including the one about to be
    /// applied, which the caller then sets again.
    /// </summary>
    private void ResetConfiguredSingleBlendShapes()
    {
        if (!resetOtherConfiguredExpressions || facialExpressions == null)
        {
            return;
        }

        for (int i = 0; i < facialExpressions.Count; i++)
        {
            FacialExpressionEntry entry = facialExpressions[i];
            int blendShapeIndex;
            if (TryGetBlendShapeIndex(entry, out blendShapeIndex))
            {
                entry.FaceRenderer.SetBlendShapeWeight(blendShapeIndex, 0.0f);
            }
        }
    }

    /// <summary>
    /// Resetting the hash and rebuilding at once recolours the selected button in the same frame
    /// instead of waiting for the next Update.
    /// </summary>
    private void SetActiveExpression(int selectedIndex)
    {
        activeExpressionIndex = selectedIndex;
        generatedExpressionStateHash = int.MinValue;
        RebuildGeneratedExpressionRows();
    }

    /// <summary>
    /// Fails for a missing entry, renderer, mesh or blank name. Mesh.GetBlendShapeIndex returns -1
    /// for an unknown name, which also counts as failure.
    /// </summary>
    private static bool TryGetBlendShapeIndex(FacialExpressionEntry entry, out int blendShapeIndex)
    {
        blendShapeIndex = -1;
        if (entry == null || entry.FaceRenderer == null || entry.FaceRenderer.sharedMesh == null || string.IsNullOrWhiteSpace(entry.BlendShapeName))
        {
            return false;
        }

        blendShapeIndex = entry.FaceRenderer.sharedMesh.GetBlendShapeIndex(entry.BlendShapeName);
        return blendShapeIndex >= 0;
    }

    /// <summary>
    /// IMGUI version of the guide panel. It uses the same quarter-width title capped at 140, here
    /// in scaled pixels, and an 8-unit gap before the text.
    /// </summary>
    private void DrawOperationGuide()
    {
        float scale = GetUIScaleFactor();
        float padding = operationGuidePadding * scale;
        float panelHeight = operationGuideSize.y * scale;
        float desiredY = operationGuidePosition.y * scale;
        float panelY = keepBottomPanelsInsideGameView ? GetBottomPanelY(desiredY, panelHeight, scale) : desiredY;
        Rect panelRect = new Rect(operationGuidePosition.x * scale, panelY, operationGuideSize.x * scale, panelHeight);
        GUI.Box(panelRect, GUIContent.none, operationGuidePanelStyle);

        float titleWidth = Mathf.Min(140.0f * scale, Mathf.Max(0.0f, panelRect.width * 0.25f));
        Rect titleRect = new Rect(panelRect.x + padding, panelRect.y + padding, titleWidth, Mathf.Max(1.0f, panelRect.height - padding * 2.0f));
        Rect textRect = new Rect(titleRect.xMax + 8.0f * scale, panelRect.y + padding, Mathf.Max(1.0f, panelRect.xMax - padding - titleRect.xMax - 8.0f * scale), Mathf.Max(1.0f, panelRect.height - padding * 2.0f));
        GUI.Label(titleRect, operationGuideTitle, operationGuideTitleStyle);
        GUI.Label(textRect, operationGuideText, operationGuideTextStyle);
    }

    private Rect GetCostumePanelRect(float scale)
    {
        float width = costumePanelSize.x * scale;
        float height = costumePanelSize.y * scale;
        return new Rect(costumePanelPosition.x * scale, costumePanelPosition.y * scale, width, height);
    }

    /// <summary>
    /// Prefers the canvas's own scale factor, which the CanvasScaler computes. Without a canvas it
    /// blends the width and height ratios. For example, 2560x1080 against 1920x1080 gives 1.333 and
    /// 1.0, and at 0.5 the result is about 1.167. The result is never below 0.01.
    /// </summary>
    private float GetUIScaleFactor()
    {
        if (canvas != null && canvas.scaleFactor > 0.0f)
        {
            return canvas.scaleFactor;
        }

        if (referenceResolution.x <= 0.0f || referenceResolution.y <= 0.0f)
        {
            return 1.0f;
        }

        float widthScale = Screen.width / referenceResolution.x;
        float heightScale = Screen.height / referenceResolution.y;
        return Mathf.Max(0.01f, Mathf.Lerp(widthScale, heightScale, matchWidthOrHeight));
    }

    /// <summary>
    /// Keeps the panel above the return button. With the defaults at scale 1, the reserve is 24 +
    /// 46 + 20 = 90. If the screen were 900 high, a 70-high guide could reach Y 740, so a desired
    /// 900 becomes 740.
    /// </summary>
    private float GetBottomPanelY(float desiredY, float panelHeight, float scale)
    {
        float returnButtonTopBottomReserve = (returnButtonPosition.y + returnButtonSize.y + 20.0f) * scale;
        float maximumPanelY = Mathf.Max(0.0f, Screen.height - panelHeight - returnButtonTopBottomReserve);
        return Mathf.Clamp(desiredY, 0.0f, maximumPanelY);
    }

    public void ToggleUIVisibility()
    {
        SetUIVisible(!uiVisible);
    }

    /// <summary>
    /// The settings screen and confirmation dialog are children of the same canvas, so hiding it
    /// hides them as well. OpenSettings shows the UI again for this reason.
    /// </summary>
    public void SetUIVisible(bool visible)
    {
        uiVisible = visible;
        if (canvasObject != null)
        {
            canvasObject.SetActive(uiVisible);
        }
    }

    /// <summary>
    /// Asks the manager to refresh its motion setup first, then forces a rebuild, because the
    /// stored hash may already match.
    /// </summary>
    public void RebuildClipButtons()
    {
        if (previewManager != null)
        {
            previewManager.RefreshSetup();
        }

        generatedMotionStateHash = int.MinValue;
        RebuildGeneratedMotionRows();
    }

    /// <summary>
    /// Applies the first state source that has data: the shared player state stored under
    /// "default", then the preview PlayerPrefs keys. Failing both, it equips the first unlocked
    /// costume that has a CostumeRoot. Every path ends by refreshing the manager's character
    /// references.
    /// </summary>
    private void InitializeCostumeState()
    {
        ResolveCostumeManager();
        if (costumeManager == null)
        {
            RefreshAnimatorAfterInitialCostumeApply();
            return;
        }

        JUPlayerStatePersistence.PlayerState savedState;
        if (PlayerStateStore.TryGet("default", out savedState))
        {
            // Saved player state counts only if it names an equipped costume or holds at least one
            // unlocked ID. An empty record falls through to the PlayerPrefs keys.
            if (!string.IsNullOrEmpty(savedState.EquippedCostumeId) ||
                (savedState.UnlockedCostumeIds != null && savedState.UnlockedCostumeIds.Count > 0))
            {
                costumeManager.ApplySavedState(savedState.UnlockedCostumeIds, savedState.EquippedCostumeId);
                RefreshAnimatorAfterInitialCostumeApply();
                return;
            }
        }

        string equippedKey = PreviewCostumeKeyPrefix + "default";
        string unlockedKey = PreviewUnlockedCostumesKeyPrefix + "default";

        if (PlayerPrefs.HasKey(equippedKey) || PlayerPrefs.HasKey(unlockedKey))
        {
            // The saved IDs are merged into the manager's current unlocked list, not put in its
            // place, so costumes already unlocked stay unlocked.
            List<string> unlockedIds = costumeManager.GetUnlockedCostumeIds();
            string savedUnlocked = PlayerPrefs.GetString(unlockedKey, "");
            if (!string.IsNullOrEmpty(savedUnlocked))
            {
                // Splitting "a||b" gives "a", "" and "b". The empty part and any ID already in the
                // list are skipped.
                string[] ids = savedUnlocked.Split('|');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!string.IsNullOrEmpty(ids[i]) && !unlockedIds.Contains(ids[i]))
                    {
                        unlockedIds.Add(ids[i]);
                    }
                }
            }

            string savedEquipped = PlayerPrefs.GetString(equippedKey, "");
            // A missing or unknown saved equip ID falls back to whatever the manager currently has
            // equipped.
            if (string.IsNullOrEmpty(savedEquipped) || costumeManager.FindCostume(savedEquipped) == null)
            {
                savedEquipped = costumeManager.EquippedCostumeId;
            }

            costumeManager.ApplySavedState(unlockedIds, savedEquipped);
            RefreshAnimatorAfterInitialCostumeApply();
            return;
        }

        if (string.IsNullOrEmpty(costumeManager.EquippedCostumeId))
        {
            for (int i = 0; i < costumeManager.Costumes.Count; i++)
            {
                JUCostumeManager.CostumeEntry costume = costumeManager.Costumes[i];
                if (costume != null && costume.IsUnlocked && costume.CostumeRoot != null)
                {
                    costumeManager.EquipCostume(costume.CostumeId);
                    break;
                }
            }
        }

        RefreshAnimatorAfterInitialCostumeApply();
    }

    /// <summary>
    /// Costume objects may have been switched, so the preview manager re-reads its character
    /// references with its true option after the initial apply.
    /// </summary>
    private void RefreshAnimatorAfterInitialCostumeApply()
    {
        if (previewManager != null)
        {
            previewManager.RefreshCharacterReferences(true);
        }
    }

    /// <summary>
    /// Writes only the preview PlayerPrefs keys, never the shared player state store. Unlocked IDs
    /// are joined with '|', for example "a|b". Save flushes them to disk at once.
    /// </summary>
    private void SaveCostumeState()
    {
        if (costumeManager == null)
        {
            return;
        }

        PlayerPrefs.SetString(PreviewCostumeKeyPrefix + "default", costumeManager.EquippedCostumeId);
        PlayerPrefs.SetString(PreviewUnlockedCostumesKeyPrefix + "default", string.Join("|", costumeManager.GetUnlockedCostumeIds().ToArray()));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Each scene search runs only while its reference is null, so references set in the inspector
    /// are kept.
    /// </summary>
    private void ResolveReferences()
    {
        if (previewManager == null)
        {
            previewManager = FindObjectOfType<AnimationPreviewManager>();
        }

        if (orbitCamera == null)
        {
            orbitCamera = FindObjectOfType<OrbitCameraController>();
        }

        if (defaultFont == null)
        {
            defaultFont = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        }

        ResolveCostumeManager();
    }

    /// <summary>
    /// Without force, the current manager is kept when there is no character root or it sits on or
    /// under that root. With force, one outside the root is dropped. The search then takes the
    /// first active manager under the root, otherwise the first one found, then an added one, then
    /// any active manager in the scene.
    /// </summary>
    private void ResolveCostumeManager(bool forceRefresh = false)
    {
        Transform characterRoot = previewManager != null ? previewManager.characterRoot : null;

        if (!forceRefresh && costumeManager != null)
        {
            if (characterRoot == null || costumeManager.transform == characterRoot || costumeManager.transform.IsChildOf(characterRoot))
            {
                return;
            }
        }

        // A forced call with a manager inside the root still continues to the search below, so it
        // may switch to another active manager under the same root.
        if (forceRefresh && characterRoot != null && costumeManager != null)
        {
            if (costumeManager.transform != characterRoot && !costumeManager.transform.IsChildOf(characterRoot))
            {
                costumeManager = null;
            }
        }

        if (characterRoot != null)
        {
            JUCostumeManager[] managersInCharacter = characterRoot.GetComponentsInChildren<JUCostumeManager>(true);
            if (managersInCharacter != null && managersInCharacter.Length > 0)
            {
                costumeManager = managersInCharacter[0];
                foreach (JUCostumeManager m in managersInCharacter)
                {
                    if (m == null) continue;
                    if (m.gameObject.activeInHierarchy)
                    {
                        costumeManager = m;
                        break;
                    }
                }
            }

            if (costumeManager == null && autoAddCostumeManagerToCharacterRoot)
            {
                costumeManager = characterRoot.gameObject.AddComponent<JUCostumeManager>();
                costumeManager.AutoCollectDirectChildren = autoCollectCostumesFromDirectChildren;
                // Transform.Find returns null when the root has no child named "CostumeRoot". The
                // manager is then left with a null CostumeRoot before RefreshCostumes runs.
                costumeManager.CostumeRoot = characterRoot.Find("CostumeRoot");
                costumeManager.RefreshCostumes();
            }
        }

        if (costumeManager == null)
        {
            costumeManager = FindObjectOfType<JUCostumeManager>();
        }
    }

    /// <summary>
    /// uGUI buttons need an EventSystem with an input module. One is created only when the scene
    /// has none, so an existing one is never duplicated.
    /// </summary>
    private void EnsureEventSystem()
    {
        if (EventSystem.current != null)
        {
            return;
        }

        GameObject eventSystemObject = new GameObject("EventSystem");
        eventSystemObject.AddComponent<EventSystem>();
        eventSystemObject.AddComponent<StandaloneInputModule>();
    }

    /// <summary>
    /// The canvas guard makes this run once. Children are created in draw order: later siblings
    /// render on top, so the return button, the settings screen and finally the confirmation dialog
    /// cover the panels beneath them.
    /// </summary>
    private void BuildUI()
    {
        if (canvas != null) return;
        canvasObject = new GameObject("Animation Preview Canvas");
        canvasObject.transform.SetParent(transform, false);

        canvas = canvasObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;

        CanvasScaler scaler = canvasObject.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = referenceResolution;
        scaler.screenMatchMode = screenMatchMode;
        scaler.matchWidthOrHeight = matchWidthOrHeight;
        canvasObject.AddComponent<GraphicRaycaster>();

        if (useShopStyleGeneratedPanels)
        {
            if (showClipList) CreateGeneratedMotionPanel(canvas.transform);
            if (showCostumeTab) CreateGeneratedCostumePanel(canvas.transform);
            if (showExpressionPanel) CreateGeneratedExpressionPanel(canvas.transform);
            if (showOperationGuide) CreateGeneratedOperationPanel(canvas.transform);
        }

        if (showCurrentClipText || showSpeedText || showStatusText)
        {
            CreateTopStatus(canvas.transform);
        }

        if (showRightControls)
        {
            CreateRightPanel(canvas.transform);
        }

        CreateReturnButton(canvas.transform);
        CreateSharedSettings(canvas.transform);
        CreateConfirmationDialog(canvas.transform);
        ApplyGeneratedDesignStyle();
    }

    /// <summary>
    /// The prefab is instantiated under an inactive host, so its components do not get Awake or
    /// OnEnable before the settings object is deactivated and moved onto the canvas. Destroying the
    /// host afterwards also removes any part of the instance outside the JU_UISettings object.
    /// </summary>
    private void CreateSharedSettings(Transform parent)
    {
        if (sharedSettingsPrefab == null)
        {
            Debug.LogError("AnimationPreviewUI: Shared Settings Prefab is not assigned.", this);
            return;
        }

        GameObject setupHost = new GameObject("[Settings Setup Host]");
        setupHost.SetActive(false);
        GameObject instance = Instantiate(sharedSettingsPrefab, setupHost.transform, false);
        sharedSettingsScreen = instance.GetComponent<JU_UISettings>();
        if (sharedSettingsScreen == null)
        {
            sharedSettingsScreen = instance.GetComponentInChildren<JU_UISettings>(true);
        }

        if (sharedSettingsScreen == null)
        {
            Debug.LogError("AnimationPreviewUI: The assigned prefab has no JU_UISettings component.", this);
            Destroy(setupHost);
            return;
        }

        settingsPanel = sharedSettingsScreen.gameObject;
        settingsPanel.SetActive(false);
        settingsPanel.name = "Shared Settings Screen";
        settingsPanel.transform.SetParent(parent, false);
        RectTransform settingsRoot = settingsPanel.transform as RectTransform;
        if (settingsRoot != null)
        {
            settingsRoot.anchorMin = Vector2.zero;
            settingsRoot.anchorMax = Vector2.one;
            settingsRoot.offsetMin = Vector2.zero;
            settingsRoot.offsetMax = Vector2.zero;
        }

        // The overlay colour is written to the "BG" child here and again on every open, so the
        // prefab's own background colour is replaced.
        Transform background = settingsPanel.transform.Find("BG");
        if (background != null)
        {
            settingsBackgroundImage = background.GetComponent<Image>();
            if (settingsBackgroundImage != null)
            {
                settingsBackgroundImage.color = settingsOverlayColor;
            }
        }

        // Only direct children other than "BG" are collected. They are the content that
        // CaptureSettingsContentLayout measures and ApplyFixedSettingsContentLayout moves.
        List<RectTransform> contentRectList = new List<RectTransform>();
        foreach (Transform child in settingsPanel.transform)
        {
            if (child.name == "BG")
            {
                continue;
            }

            RectTransform childRect = child as RectTransform;
            if (childRect != null)
            {
                contentRectList.Add(childRect);
            }
        }
        settingsContentRects = contentRectList.ToArray();
        settingsContentBasePositions = new Vector2[settingsContentRects.Length];
        settingsContentLayoutCaptured = false;

        sharedSettingsScreen.OnClose.AddListener(CloseSettings);
        Destroy(setupHost);
    }

    /// <summary>
    /// ForceUpdateCanvases gives the just-activated panel valid rect sizes before the first
    /// measurement. Clearing the selected object stops a previously focused button from staying
    /// highlighted.
    /// </summary>
    private void OpenSettings()
    {
        if (sharedSettingsScreen == null || settingsPanel == null)
        {
            UpdateStatus("設定画面Prefabが設定されていません");
            return;
        }

        if (!uiVisible)
        {
            SetUIVisible(true);
        }

        settingsPanel.SetActive(true);
        if (settingsBackgroundImage != null)
        {
            settingsBackgroundImage.color = settingsOverlayColor;
        }

        Canvas.ForceUpdateCanvases();
        CaptureSettingsContentLayout();
        ApplyFixedSettingsContentLayout();
        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    /// <summary>
    /// Hides the panel and clears the selected object. It runs when the shared screen raises
    /// OnClose.
    /// </summary>
    private void CloseSettings()
    {
        if (settingsPanel != null)
        {
            settingsPanel.SetActive(false);
        }

        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    /// <summary>
    /// Measures once, and only while the panel is active and has a non-zero size. The correction
    /// moves the bounds centre onto the root centre. A root centre of (0, 0) and a bounds centre of
    /// (120, -40) give (-120, 40). Inactive children are left out of the bounds.
    /// </summary>
    private void CaptureSettingsContentLayout()
    {
        if (settingsContentLayoutCaptured || settingsPanel == null || !settingsPanel.activeInHierarchy || settingsContentRects == null || settingsContentRects.Length == 0 || settingsContentBasePositions == null || settingsContentBasePositions.Length != settingsContentRects.Length)
        {
            return;
        }

        RectTransform settingsRoot = settingsPanel.transform as RectTransform;
        if (settingsRoot == null || settingsRoot.rect.width <= 0.0f || settingsRoot.rect.height <= 0.0f)
        {
            return;
        }

        for (int i = 0; i < settingsContentRects.Length; i++)
        {
            if (settingsContentRects[i] != null)
            {
                settingsContentBasePositions[i] = settingsContentRects[i].anchoredPosition;
            }
        }

        bool hasBounds = false;
        Bounds setupBounds = default(Bounds);
        foreach (RectTransform setupRect in settingsContentRects)
        {
            if (setupRect == null || !setupRect.gameObject.activeSelf)
            {
                continue;
            }

            Bounds measuredBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(settingsRoot, setupRect);
            if (!hasBounds)
            {
                setupBounds = measuredBounds;
                hasBounds = true;
            }
            else
            {
                setupBounds.Encapsulate(measuredBounds.min);
                setupBounds.Encapsulate(measuredBounds.max);
            }
        }

        if (!hasBounds)
        {
            return;
        }

        settingsContentCenterCorrection = settingsRoot.rect.center - (Vector2)setupBounds.center;
        settingsContentLayoutCaptured = true;
    }

    /// <summary>
    /// Each position is computed from the stored base rather than the current value, so opening the
    /// screen again does not add the correction twice.
    /// </summary>
    private void ApplyFixedSettingsContentLayout()
    {
        if (settingsPanel == null || !settingsPanel.activeInHierarchy)
        {
            return;
        }

        if (!settingsContentLayoutCaptured)
        {
            CaptureSettingsContentLayout();
            if (!settingsContentLayoutCaptured)
            {
                return;
            }
        }

        for (int i = 0; i < settingsContentRects.Length; i++)
        {
            RectTransform setupRect = settingsContentRects[i];
            if (setupRect != null)
            {
                setupRect.anchoredPosition = settingsContentBasePositions[i] + settingsContentCenterCorrection + settingsContentOffset;
            }
        }
    }

    /// <summary>
    /// Anchored and pivoted at the bottom-left corner, so returnButtonPosition is measured up and
    /// right from that corner. The bottom-panel clamps use the same values for their reserve.
    /// </summary>
    private void CreateReturnButton(Transform parent)
    {
        returnButton = CreateButton("Return Button", parent, returnButtonLabel, controlButtonFontSize, returnButtonSize.y);
        RectTransform returnRect = returnButton.GetComponent<RectTransform>();
        returnRect.anchorMin = Vector2.zero;
        returnRect.anchorMax = Vector2.zero;
        returnRect.pivot = Vector2.zero;
        returnRect.sizeDelta = returnButtonSize;
        returnRect.anchoredPosition = returnButtonPosition;
        returnButton.onClick.AddListener(RequestReturn);
    }

    /// <summary>
    /// The full-screen overlay Image is a raycast target, so while the dialog is open it stops
    /// clicks from reaching the UI underneath. The message fills 8-92% of the panel's width and
    /// 45-86% of its height.
    /// </summary>
    private void CreateConfirmationDialog(Transform parent)
    {
        confirmationRoot = new GameObject("Preview Confirmation Dialog");
        confirmationRoot.transform.SetParent(parent, false);
        RectTransform overlayRect = confirmationRoot.AddComponent<RectTransform>();
        overlayRect.anchorMin = Vector2.zero;
        overlayRect.anchorMax = Vector2.one;
        overlayRect.offsetMin = Vector2.zero;
        overlayRect.offsetMax = Vector2.zero;
        confirmationRoot.AddComponent<Image>().color = confirmationOverlayColor;

        RectTransform panel = CreatePanel("Panel", confirmationRoot.transform, confirmationPanelColor);
        panel.anchorMin = new Vector2(0.5f, 0.5f);
        panel.anchorMax = new Vector2(0.5f, 0.5f);
        panel.pivot = new Vector2(0.5f, 0.5f);
        panel.sizeDelta = confirmationPanelSize;

        confirmationMessageText = CreateText("Message", panel, confirmationFontSize, TextAnchor.MiddleCenter, confirmationTextColor);
        RectTransform messageRect = confirmationMessageText.rectTransform;
        messageRect.anchorMin = new Vector2(0.08f, 0.45f);
        messageRect.anchorMax = new Vector2(0.92f, 0.86f);
        messageRect.offsetMin = Vector2.zero;
        messageRect.offsetMax = Vector2.zero;
        confirmationMessageText.horizontalOverflow = HorizontalWrapMode.Wrap;

        Button yesButton = CreateButton("Yes", panel, confirmYesLabel, controlButtonFontSize, confirmationButtonSize.y);
        RectTransform yesRect = yesButton.GetComponent<RectTransform>();
        yesRect.anchorMin = new Vector2(0.5f, 0.22f);
        yesRect.anchorMax = new Vector2(0.5f, 0.22f);
        // Yes is pivoted on its right edge and No on its left edge, each 12 units from the centre,
        // so the two buttons sit 24 units apart at 22% of the panel height.
        yesRect.pivot = new Vector2(1.0f, 0.5f);
        yesRect.sizeDelta = confirmationButtonSize;
        yesRect.anchoredPosition = new Vector2(-12.0f, 0.0f);
        yesButton.onClick.AddListener(ConfirmPendingAction);

        Button noButton = CreateButton("No", panel, confirmNoLabel, controlButtonFontSize, confirmationButtonSize.y);
        RectTransform noRect = noButton.GetComponent<RectTransform>();
        noRect.anchorMin = new Vector2(0.5f, 0.22f);
        noRect.anchorMax = new Vector2(0.5f, 0.22f);
        noRect.pivot = new Vector2(0.0f, 0.5f);
        noRect.sizeDelta = confirmationButtonSize;
        noRect.anchoredPosition = new Vector2(12.0f, 0.0f);
        noButton.onClick.AddListener(CancelPendingAction);

        confirmationRoot.SetActive(false);
    }

    private void RequestReturn()
    {
        if (string.IsNullOrEmpty(returnSceneName))
        {
            return;
        }

        OpenConfirmation(ConfirmationAction.ReturnToScene, returnConfirmationMessage, null);
    }

    private void RequestCostumeEquip(string costumeId)
    {
        ResolveCostumeManager(true);
        if (costumeManager == null || string.IsNullOrEmpty(costumeId))
        {
            return;
        }

        OpenConfirmation(ConfirmationAction.EquipCostume, costumeConfirmationMessage, costumeId);
    }

    /// <summary>
    /// Only one request can be pending. A new request replaces the stored action and costume ID.
    /// </summary>
    private void OpenConfirmation(ConfirmationAction action, string message, string costumeId)
    {
        if (confirmationRoot == null || confirmationMessageText == null)
        {
            return;
        }

        pendingConfirmationAction = action;
        pendingCostumeId = costumeId;
        confirmationMessageText.text = message;
        confirmationRoot.SetActive(true);
    }

    /// <summary>
    /// The pending values are copied before CloseConfirmation clears them. If the loader reports
    /// failure, the fallback reopens the dialog. The fallback is also passed to the loader, and its
    /// Unity null check skips a destroyed component. A costume is saved and the display refreshed
    /// only when EquipCostume returns true.
    /// </summary>
    private void ConfirmPendingAction()
    {
        ConfirmationAction action = pendingConfirmationAction;
        string costumeId = pendingCostumeId;
        CloseConfirmation();

        if (action == ConfirmationAction.ReturnToScene)
        {
            System.Action fallback = () =>
            {
                if (this) OpenConfirmation(ConfirmationAction.ReturnToScene, returnConfirmationMessage, null);
            };
            if (!JULoadingScreen.LoadScene(returnSceneName, LoadSceneMode.Single, fallback, null))
                fallback();
            return;
        }

        if (action == ConfirmationAction.EquipCostume && costumeManager != null && costumeManager.EquipCostume(costumeId))
        {
            SaveCostumeState();
            RefreshPreviewAfterCostumeChange();
            RebuildGeneratedCostumeRows();
        }
    }

    /// <summary>
    /// The preview manager re-reads the character first. An active first-person view is then
    /// re-targeted, and the optional camera framing runs last.
    /// </summary>
    private void RefreshPreviewAfterCostumeChange()
    {
        if (previewManager != null)
        {
            previewManager.RefreshCharacterReferences(true);
        }

        if (orbitCamera != null && orbitCamera.IsFirstPersonPreview)
        {
            orbitCamera.RefreshFirstPersonTarget();
        }

        if (frameCameraAfterCostumeChange && orbitCamera != null)
        {
            orbitCamera.RefreshTargetAndFrame();
        }
    }

    private void CancelPendingAction()
    {
        CloseConfirmation();
    }

    private void CloseConfirmation()
    {
        if (confirmationRoot != null)
        {
            confirmationRoot.SetActive(false);
        }

        pendingConfirmationAction = ConfirmationAction.None;
        pendingCostumeId = null;
    }

    /// <summary>
    /// Each text exists only when its flag is on. Otherwise the field stays null and the matching
    /// Update handler does nothing.
    /// </summary>
    private void CreateTopStatus(Transform parent)
    {
        if (showCurrentClipText)
        {
            currentClipText = CreateText("Current Clip", parent, currentClipFontSize, TextAnchor.MiddleCenter, currentClipColor);
            RectTransform clipRect = currentClipText.rectTransform;
            clipRect.anchorMin = new Vector2(0.5f, 1.0f);
            clipRect.anchorMax = new Vector2(0.5f, 1.0f);
            clipRect.pivot = new Vector2(0.5f, 1.0f);
            clipRect.sizeDelta = currentClipSize;
            clipRect.anchoredPosition = currentClipAnchoredPosition;
        }

        if (showSpeedText)
        {
            speedText = CreateText("Playback Speed", parent, speedFontSize, TextAnchor.MiddleCenter, speedTextColor);
            RectTransform speedRect = speedText.rectTransform;
            speedRect.anchorMin = new Vector2(1.0f, 1.0f);
            speedRect.anchorMax = new Vector2(1.0f, 1.0f);
            speedRect.pivot = new Vector2(1.0f, 1.0f);
            speedRect.sizeDelta = speedTextSize;
            speedRect.anchoredPosition = speedTextAnchoredPosition;
        }

        if (showStatusText)
        {
            statusText = CreateText("Status", parent, statusFontSize, TextAnchor.MiddleCenter, statusTextColor);
            RectTransform statusRect = statusText.rectTransform;
            statusRect.anchorMin = new Vector2(0.5f, 1.0f);
            statusRect.anchorMax = new Vector2(0.5f, 1.0f);
            statusRect.pivot = new Vector2(0.5f, 1.0f);
            statusRect.sizeDelta = statusTextSize;
            statusRect.anchoredPosition = statusTextAnchoredPosition;
        }
    }

    /// <summary>
    /// The layout group sizes the children from the LayoutElement heights that CreateButton and
    /// AddLayoutElement give them, and creation order is top-to-bottom order. The second layout
    /// call applies spacing and padding, which need the group to exist.
    /// </summary>
    private void CreateRightPanel(Transform parent)
    {
        rightPanelRect = CreatePanel("Controls", parent, rightPanelColor);
        speedButtons.Clear();
        ApplyRightPanelLayout();

        rightPanelLayout = rightPanelRect.gameObject.AddComponent<VerticalLayoutGroup>();
        rightPanelLayout.childControlHeight = true;
        rightPanelLayout.childControlWidth = true;
        rightPanelLayout.childForceExpandHeight = false;
        rightPanelLayout.childForceExpandWidth = true;
        ApplyRightPanelLayout();

        CreateButton("Hide UI", rightPanelRect, hideUIButtonLabel, controlButtonFontSize, controlButtonHeight).onClick.AddListener(ToggleUIVisibility);
        CreateButton("Play", rightPanelRect, playLabel, controlButtonFontSize, controlButtonHeight).onClick.AddListener(() =>
        {
            if (previewManager != null) previewManager.PlayCurrentOrFirst();
        });
        CreateButton("Pause", rightPanelRect, pauseLabel, controlButtonFontSize, controlButtonHeight).onClick.AddListener(() =>
        {
            if (previewManager != null) previewManager.TogglePause();
        });
        CreateButton("Stop", rightPanelRect, stopLabel, controlButtonFontSize, controlButtonHeight).onClick.AddListener(() =>
        {
            if (previewManager != null) previewManager.Stop();
        });
        loopButton = CreateButton("Loop Toggle", rightPanelRect, loopOnLabel, controlButtonFontSize, controlButtonHeight);
        loopButton.onClick.AddListener(() =>
        {
            if (previewManager != null) previewManager.ToggleLoopPlayback();
        });

        Text speedLabel = CreateText("Playback Speed Label", rightPanelRect, speedLabelFontSize, TextAnchor.MiddleCenter, speedLabelColor);
        speedLabel.text = playbackSpeedLabel;
        AddLayoutElement(speedLabel.gameObject, speedLabelHeight);

        foreach (float speed in speedOptions)
        {
            // The value is copied so each listener keeps its own speed.
            float selectedSpeed = speed;
            Button button = CreateButton("Speed " + speed, rightPanelRect, string.Format("x{0:0.0}", speed), controlButtonFontSize, speedButtonHeight);
            speedButtons[selectedSpeed] = button;
            button.onClick.AddListener(() =>
            {
                if (previewManager != null) previewManager.SetPlaybackSpeed(selectedSpeed);
            });
        }

        if (showFirstPersonButton)
        {
            firstPersonButton = CreateButton("First Person Toggle", rightPanelRect, firstPersonOffLabel, controlButtonFontSize, controlButtonHeight);
            firstPersonButton.onClick.AddListener(() =>
            {
                if (orbitCamera != null)
                {
                    orbitCamera.ToggleFirstPersonPreview();
                }

                // The caption is refreshed right after the toggle. The button's highlight follows
                // on the next design pass in Update.
                UpdateFirstPersonLabel();
            });
        }

        CreateButton("Reset Camera", rightPanelRect, resetCameraLabel, controlButtonFontSize, controlButtonHeight).onClick.AddListener(() =>
        {
            if (orbitCamera != null) orbitCamera.ResetCamera();
        });
    }

    /// <summary>
    /// Runs every frame. It reapplies the position, size, colour, spacing and padding, and then the
    /// fonts.
    /// </summary>
    private void ApplyRightPanelLayout()
    {
        if (rightPanelRect == null) return;
        SetTopLeftPanelRect(rightPanelRect, rightPanelPosition, rightPanelSize);
        Image panelImage = rightPanelRect.GetComponent<Image>();
        if (panelImage != null) panelImage.color = rightPanelColor;

        if (rightPanelLayout != null)
        {
            rightPanelLayout.spacing = rightPanelSpacing;
            rightPanelLayout.padding = new RectOffset(rightPanelPaddingLeft, rightPanelPaddingRight, rightPanelPaddingTop, rightPanelPaddingBottom);
        }

        ApplyRightPanelTypography();
    }

    /// <summary>
    /// Button captions get the control font size and colour. The only plain Text styled here is the
    /// one named "Playback Speed Label", so the name set in CreateRightPanel must match.
    /// </summary>
    private void ApplyRightPanelTypography()
    {
        if (rightPanelRect == null) return;
        int buttonFontSize = Mathf.Max(1, controlButtonFontSize);
        int labelFontSize = Mathf.Max(1, speedLabelFontSize);

        for (int i = 0; i < rightPanelRect.childCount; i++)
        {
            Transform child = rightPanelRect.GetChild(i);
            Button button = child.GetComponent<Button>();
            if (button != null)
            {
                Text label = child.GetComponentInChildren<Text>(true);
                if (label != null)
                {
                    label.fontSize = buttonFontSize;
                    label.resizeTextForBestFit = false;
                    label.color = controlButtonTextColor;
                }
                continue;
            }

            Text speedLabel = child.GetComponent<Text>();
            if (speedLabel != null && child.name == "Playback Speed Label")
            {
                speedLabel.fontSize = labelFontSize;
                speedLabel.resizeTextForBestFit = false;
                speedLabel.color = speedLabelColor;
            }
        }
    }

    /// <summary>
    /// Runs every frame. Every right-panel button is first reset to the inactive look, then the
    /// speed, loop and first-person buttons are restyled from the live state. Reordering these
    /// steps would undo the highlights.
    /// </summary>
    private void ApplyGeneratedDesignStyle()
    {
        ApplyPanelStyle(generatedMotionPanelRect, clipPanelColor);
        ApplyPanelStyle(generatedCostumePanelRect, costumePanelColor);
        ApplyPanelStyle(generatedExpressionPanelRect, expressionPanelColor);
        ApplyPanelStyle(generatedOperationPanelRect, operationGuidePanelColor);
        ApplyPanelStyle(rightPanelRect, rightPanelColor);

        ApplyTitleSeparator(generatedExpressionPanelRect, expressionPanelPadding, 40.0f);
        ApplyTitleSeparator(generatedOperationPanelRect, 0.0f, 0.0f);
        ApplyMotionRowStyle();
        ApplyButtonBorders(generatedCostumeRowsRoot);
        ApplyButtonBorders(generatedExpressionRowsRoot);
        ApplyControlButtonStyles(rightPanelRect);
        ApplyControlButtonStyle(returnButton, false);

        if (confirmationRoot != null)
        {
            Transform confirmationPanel = confirmationRoot.transform.Find("Panel");
            if (confirmationPanel != null)
            {
                RectTransform panelRect = confirmationPanel as RectTransform;
                Image panelImage = confirmationPanel.GetComponent<Image>();
                if (panelImage != null)
                {
                    panelImage.color = confirmationPanelColor;
                    // The confirmation panel is passed false, so no outline is added to it and an
                    // existing one is disabled.
                    ApplyOutline(panelImage, panelBorderColor, panelBorderThickness, false);
                }
                ApplyControlButtonStyles(panelRect);
            }
        }

        float currentSpeed = previewManager != null ? previewManager.playbackSpeed : 1.0f;
        foreach (KeyValuePair<float, Button> pair in speedButtons)
        {
            // Mathf.Approximately avoids exact float comparison, so a manager speed that is very
            // close to 1.5 still highlights the x1.5 button.
            ApplyControlButtonStyle(pair.Value, Mathf.Approximately(pair.Key, currentSpeed));
        }

        if (loopButton != null)
        {
            bool loopEnabled = previewManager != null && previewManager.LoopPlayback;
            ApplyControlButtonStyle(loopButton, loopEnabled);
        }

        if (firstPersonButton != null)
        {
            bool firstPersonEnabled = orbitCamera != null && orbitCamera.IsFirstPersonPreview;
            ApplyControlButtonStyle(firstPersonButton, firstPersonEnabled);
            UpdateFirstPersonLabel();
        }
    }

    private void ApplyPanelStyle(RectTransform panelRect, Color backgroundColor)
    {
        if (panelRect == null) return;
        Image panelImage = panelRect.GetComponent<Image>();
        if (panelImage == null) return;
        panelImage.color = backgroundColor;
        ApplyOutline(panelImage, panelBorderColor, panelBorderThickness, showPanelBorders);
    }

    /// <summary>
    /// A row counts as active when its label text equals the manager's current clip name, so
    /// motions with the same display name are highlighted together. Labels of non-interactable rows
    /// are dimmed to 45% alpha.
    /// </summary>
    private void ApplyMotionRowStyle()
    {
        if (generatedMotionRowsRoot == null) return;
        for (int i = 0; i < generatedMotionRowsRoot.childCount; i++)
        {
            Transform row = generatedMotionRowsRoot.GetChild(i);
            Button button = row.GetComponent<Button>();
            if (button == null) continue;

            Text label = row.GetComponentInChildren<Text>(true);
            bool active = previewManager != null && label != null && label.text == previewManager.CurrentClipName;
            ColorBlock colors = button.colors;
            colors.normalColor = active ? clipButtonHoverColor : clipButtonColor;
            colors.highlightedColor = clipButtonHoverColor;
            colors.pressedColor = clipButtonHoverColor;
            colors.selectedColor = clipButtonHoverColor;
            colors.disabledColor = new Color(clipButtonColor.r, clipButtonColor.g, clipButtonColor.b, clipButtonColor.a * 0.45f);
            colors.colorMultiplier = 1.0f;
            button.colors = colors;

            if (label != null)
            {
                label.color = button.interactable ? clipButtonTextColor : new Color(clipButtonTextColor.r, clipButtonTextColor.g, clipButtonTextColor.b, clipButtonTextColor.a * 0.45f);
            }

            ApplyButtonBorder(button);
        }
    }

    private void ApplyControlButtonStyles(RectTransform root)
    {
        if (root == null) return;
        for (int i = 0; i < root.childCount; i++)
        {
            Button button = root.GetChild(i).GetComponent<Button>();
            if (button != null)
            {
                ApplyControlButtonStyle(button, false);
            }
        }
    }

    /// <summary>
    /// Resets all the tint states to the control palette and the caption colour. active only
    /// changes the normal colour to the highlighted one.
    /// </summary>
    private void ApplyControlButtonStyle(Button button, bool active)
    {
        if (button == null) return;
        ColorBlock colors = button.colors;
        colors.normalColor = active ? controlButtonHighlightedColor : controlButtonColor;
        colors.highlightedColor = controlButtonHighlightedColor;
        colors.pressedColor = controlButtonPressedColor;
        colors.selectedColor = controlButtonHighlightedColor;
        colors.disabledColor = new Color(controlButtonColor.r, controlButtonColor.g, controlButtonColor.b, controlButtonColor.a * 0.45f);
        colors.colorMultiplier = 1.0f;
        button.colors = colors;

        Text label = button.GetComponentInChildren<Text>(true);
        if (label != null)
        {
            label.color = controlButtonTextColor;
        }
        ApplyButtonBorder(button);
    }

    private void ApplyButtonBorders(RectTransform root)
    {
        if (root == null) return;
        for (int i = 0; i < root.childCount; i++)
        {
            Button button = root.GetChild(i).GetComponent<Button>();
            if (button != null)
            {
                ApplyButtonBorder(button);
            }
        }
    }

    private void ApplyButtonBorder(Button button)
    {
        if (button == null || button.targetGraphic == null) return;
        ApplyOutline(button.targetGraphic, buttonBorderColor, buttonBorderThickness, showButtonBorders);
    }

    /// <summary>
    /// An Outline is added only when it is visible and has a thickness. Otherwise an existing one
    /// is just disabled. A thickness of 1 gives effectDistance (1, -1), drawn one unit right and
    /// one unit down.
    /// </summary>
    private static void ApplyOutline(Graphic graphic, Color color, float thickness, bool visible)
    {
        if (graphic == null) return;
        Outline outline = graphic.GetComponent<Outline>();
        if (outline == null && visible && thickness > 0.0f)
        {
            outline = graphic.gameObject.AddComponent<Outline>();
        }

        if (outline == null) return;
        float clampedThickness = Mathf.Max(0.0f, thickness);
        outline.enabled = visible && clampedThickness > 0.0f;
        outline.effectColor = color;
        outline.effectDistance = new Vector2(clampedThickness, -clampedThickness);
        outline.useGraphicAlpha = true;
    }

    /// <summary>
    /// The object name must stay "Title Separator", because ApplyTitleSeparator finds the separator
    /// by that name.
    /// </summary>
    private Image CreateTitleSeparator(RectTransform parent, float sidePadding, float topOffset)
    {
        if (parent == null) return null;
        GameObject separatorObject = new GameObject("Title Separator", typeof(RectTransform), typeof(Image));
        separatorObject.transform.SetParent(parent, false);
        Image separatorImage = separatorObject.GetComponent<Image>();
        separatorImage.raycastTarget = false;
        ApplyTitleSeparator(parent, sidePadding, topOffset);
        return separatorImage;
    }

    /// <summary>
    /// A thickness of 0 disables the image. The height is at least 1 unit, and the line is inset by
    /// sidePadding on both sides.
    /// </summary>
    private void ApplyTitleSeparator(RectTransform parent, float sidePadding, float topOffset)
    {
        if (parent == null) return;
        Transform separatorTransform = parent.Find("Title Separator");
        if (separatorTransform == null) return;
        Image separatorImage = separatorTransform.GetComponent<Image>();
        RectTransform separatorRect = separatorTransform as RectTransform;
        if (separatorImage == null || separatorRect == null) return;

        float clampedThickness = Mathf.Max(0.0f, titleSeparatorThickness);
        separatorImage.enabled = clampedThickness > 0.0f;
        separatorImage.color = titleSeparatorColor;
        separatorRect.anchorMin = new Vector2(0.0f, 1.0f);
        separatorRect.anchorMax = new Vector2(1.0f, 1.0f);
        separatorRect.pivot = new Vector2(0.5f, 1.0f);
        separatorRect.anchoredPosition = new Vector2(0.0f, -topOffset);
        separatorRect.sizeDelta = new Vector2(-Mathf.Max(0.0f, sidePadding) * 2.0f, Mathf.Max(1.0f, clampedThickness));
    }

    private RectTransform CreatePanel(string objectName, Transform parent, Color color)
    {
        GameObject panelObject = new GameObject(objectName);
        panelObject.transform.SetParent(parent, false);
        RectTransform rect = panelObject.AddComponent<RectTransform>();
        Image image = panelObject.AddComponent<Image>();
        image.color = color;
        return rect;
    }

    /// <summary>
    /// Anchors and pivots at the top-left and negates Y, so the position (24, 120) becomes
    /// anchoredPosition (24, -120). Both size values are at least 1.
    /// </summary>
    private static void SetTopLeftPanelRect(RectTransform rect, Vector2 position, Vector2 size)
    {
        if (rect == null) return;
        rect.anchorMin = new Vector2(0.0f, 1.0f);
        rect.anchorMax = new Vector2(0.0f, 1.0f);
        rect.pivot = new Vector2(0.0f, 1.0f);
        rect.anchoredPosition = new Vector2(position.x, -position.y);
        rect.sizeDelta = new Vector2(Mathf.Max(1.0f, size.x), Mathf.Max(1.0f, size.y));
    }

    private static void StretchToParent(RectTransform rect, Vector2 offsetMin, Vector2 offsetMax)
    {
        if (rect == null) return;
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = offsetMin;
        rect.offsetMax = offsetMax;
    }

    /// <summary>
    /// Full-width row hanging from the top edge. A negative anchoredY moves it down, and the height
    /// is at least 1.
    /// </summary>
    private static void SetTopStretchRow(RectTransform rect, float anchoredY, float height)
    {
        if (rect == null) return;
        rect.anchorMin = new Vector2(0.0f, 1.0f);
        rect.anchorMax = new Vector2(1.0f, 1.0f);
        rect.pivot = new Vector2(0.5f, 1.0f);
        rect.anchoredPosition = new Vector2(0.0f, anchoredY);
        rect.sizeDelta = new Vector2(0.0f, Mathf.Max(1.0f, height));
    }

    /// <summary>
    /// Goes from the last child to the first. Each child is deactivated first because Destroy only
    /// takes effect at the end of the frame.
    /// </summary>
    private static void ClearGeneratedChildren(RectTransform root)
    {
        if (root == null) return;
        for (int i = root.childCount - 1; i >= 0; i--)
        {
            GameObject child = root.GetChild(i).gameObject;
            child.SetActive(false);
            Destroy(child);
        }
    }

    /// <summary>
    /// Works in canvas units. The canvas rect height is used when it is positive, otherwise the
    /// reference height. With height 1080, a guide height of 70 and a reserve of 90, the maximum Y
    /// is 920, so the default 900 is kept.
    /// </summary>
    private Vector2 GetGeneratedBottomAdjustedPosition(Vector2 desiredPosition, Vector2 panelSize)
    {
        if (!keepBottomPanelsInsideGameView)
        {
            return desiredPosition;
        }

        float referenceHeight = referenceResolution.y;
        RectTransform canvasRect = canvas != null ? canvas.transform as RectTransform : null;
        if (canvasRect != null)
        {
            referenceHeight = canvasRect.rect.height > 0.0f ? canvasRect.rect.height : referenceHeight;
        }

        float returnButtonTopBottomReserve = returnButtonPosition.y + returnButtonSize.y + 20.0f;
        float maximumPanelY = Mathf.Max(0.0f, referenceHeight - panelSize.y - returnButtonTopBottomReserve);
        desiredPosition.y = Mathf.Clamp(desiredPosition.y, 0.0f, maximumPanelY);
        return desiredPosition;
    }

    /// <summary>
    /// The text starts as the object name, so a caller that never sets it shows that name. Text
    /// wraps horizontally and is cut off vertically, with a default height of 34.
    /// </summary>
    private Text CreateText(string objectName, Transform parent, int fontSize, TextAnchor alignment, Color color)
    {
        GameObject textObject = new GameObject(objectName);
        textObject.transform.SetParent(parent, false);
        RectTransform rect = textObject.AddComponent<RectTransform>();
        rect.sizeDelta = new Vector2(0.0f, 34.0f);
        Text text = textObject.AddComponent<Text>();
        text.text = objectName;
        text.font = defaultFont;
        text.fontSize = Mathf.Max(1, fontSize);
        text.resizeTextForBestFit = false;
        text.alignment = alignment;
        text.color = color;
        text.horizontalOverflow = HorizontalWrapMode.Wrap;
        text.verticalOverflow = VerticalWrapMode.Truncate;
        return text;
    }

    /// <summary>
    /// The LayoutElement lets the right panel's layout group size the button. The Image stays white
    /// so the ColorBlock tints give the exact configured colours, and the label is inset 8 by 2
    /// units.
    /// </summary>
    private Button CreateButton(string objectName, Transform parent, string label, int fontSize, float preferredHeight)
    {
        GameObject buttonObject = new GameObject(objectName);
        buttonObject.transform.SetParent(parent, false);
        buttonObject.AddComponent<RectTransform>().sizeDelta = new Vector2(0.0f, preferredHeight);
        AddLayoutElement(buttonObject, preferredHeight);
        Image image = buttonObject.AddComponent<Image>();
        image.color = Color.white;
        Button button = buttonObject.AddComponent<Button>();
        button.targetGraphic = image;
        ColorBlock colors = button.colors;
        colors.normalColor = controlButtonColor;
        colors.highlightedColor = controlButtonHighlightedColor;
        colors.pressedColor = controlButtonPressedColor;
        colors.selectedColor = controlButtonHighlightedColor;
        colors.disabledColor = new Color(controlButtonColor.r, controlButtonColor.g, controlButtonColor.b, controlButtonColor.a * 0.45f);
        button.colors = colors;

        Text text = CreateText("Label", buttonObject.transform, fontSize, TextAnchor.MiddleCenter, controlButtonTextColor);
        text.text = label;
        RectTransform textRect = text.rectTransform;
        textRect.anchorMin = Vector2.zero;
        textRect.anchorMax = Vector2.one;
        textRect.offsetMin = new Vector2(8.0f, 2.0f);
        textRect.offsetMax = new Vector2(-8.0f, -2.0f);
        return button;
    }

    /// <summary>
    /// Reuses an existing LayoutElement. Setting the minimum equal to the preferred height and
    /// flexibleHeight to 0 keeps the layout group from stretching the element.
    /// </summary>
    private void AddLayoutElement(GameObject targetObject, float preferredHeight)
    {
        LayoutElement layout = targetObject.GetComponent<LayoutElement>();
        if (layout == null)
        {
            layout = targetObject.AddComponent<LayoutElement>();
        }

        layout.minHeight = preferredHeight;
        layout.preferredHeight = preferredHeight;
        layout.flexibleHeight = 0.0f;
    }

    /// <summary>
    /// clipButtonStyle serves as the built flag for the whole set, and OnValidate clears all of
    /// them together. GUI.skin is only available during OnGUI, which is the only caller. Each
    /// colour becomes a 1x1 texture stretched as a background.
    /// </summary>
    private void EnsureGuiStyles()
    {
        if (clipButtonStyle != null)
        {
            return;
        }

        Texture2D panelTexture = MakeTexture(clipPanelColor);
        Texture2D buttonTexture = MakeTexture(clipButtonColor);
        Texture2D hoverTexture = MakeTexture(clipButtonHoverColor);
        Texture2D tabBarTexture = MakeTexture(tabBarColor);
        Texture2D activeTabTexture = MakeTexture(activeTabColor);
        Texture2D inactiveTabTexture = MakeTexture(inactiveTabColor);
        Texture2D tabHoverTexture = MakeTexture(tabHoverColor);
        Texture2D costumePanelTexture = MakeTexture(costumePanelColor);
        Texture2D costumeRowTexture = MakeTexture(costumeRowColor);
        Texture2D costumeSelectedRowTexture = MakeTexture(costumeSelectedRowColor);
        Texture2D costumeHoverRowTexture = MakeTexture(costumeRowHoverColor);
        Texture2D costumeLockedRowTexture = MakeTexture(costumeLockedRowColor);

        clipPanelStyle = new GUIStyle(GUI.skin.box);
        clipPanelStyle.normal.background = panelTexture;

        clipTitleStyle = new GUIStyle(GUI.skin.label);
        clipTitleStyle.alignment = TextAnchor.MiddleCenter;
        clipTitleStyle.fontSize = clipTitleFontSize;
        clipTitleStyle.fontStyle = FontStyle.Bold;
        clipTitleStyle.normal.textColor = clipTitleColor;

        clipButtonStyle = new GUIStyle(GUI.skin.button);
        clipButtonStyle.fontSize = clipButtonFontSize;
        clipButtonStyle.fontStyle = FontStyle.Bold;
        clipButtonStyle.alignment = TextAnchor.MiddleCenter;
        clipButtonStyle.normal.textColor = clipButtonTextColor;
        clipButtonStyle.hover.textColor = clipButtonHoverTextColor;
        clipButtonStyle.normal.background = buttonTexture;
        clipButtonStyle.hover.background = hoverTexture;
        clipButtonStyle.active.background = hoverTexture;

        clipEmptyStyle = new GUIStyle(GUI.skin.label);
        clipEmptyStyle.fontSize = clipEmptyFontSize;
        clipEmptyStyle.alignment = TextAnchor.MiddleCenter;
        clipEmptyStyle.wordWrap = true;
        clipEmptyStyle.normal.textColor = clipEmptyTextColor;

        tabBarStyle = new GUIStyle(GUI.skin.box);
        tabBarStyle.normal.background = tabBarTexture;

        activeTabStyle = new GUIStyle(GUI.skin.button);
        activeTabStyle.fontSize = tabFontSize;
        activeTabStyle.fontStyle = FontStyle.Bold;
        activeTabStyle.alignment = TextAnchor.MiddleCenter;
        activeTabStyle.normal.textColor = activeTabTextColor;
        activeTabStyle.hover.textColor = activeTabTextColor;
        activeTabStyle.active.textColor = activeTabTextColor;
        activeTabStyle.normal.background = activeTabTexture;
        activeTabStyle.hover.background = tabHoverTexture;
        activeTabStyle.active.background = tabHoverTexture;

        // Copies the active tab style, so the inactive tab changes only its normal text colour and
        // background and keeps the hover and press look.
        inactiveTabStyle = new GUIStyle(activeTabStyle);
        inactiveTabStyle.normal.textColor = inactiveTabTextColor;
        inactiveTabStyle.normal.background = inactiveTabTexture;

        costumePanelStyle = new GUIStyle(GUI.skin.box);
        costumePanelStyle.normal.background = costumePanelTexture;

        costumeTitleStyle = new GUIStyle(GUI.skin.label);
        costumeTitleStyle.fontSize = costumeTitleFontSize;
        costumeTitleStyle.fontStyle = FontStyle.Bold;
        costumeTitleStyle.alignment = TextAnchor.MiddleCenter;
        costumeTitleStyle.normal.textColor = costumeAccentColor;

        costumeRowStyle = new GUIStyle(GUI.skin.button);
        costumeRowStyle.normal.background = costumeRowTexture;
        costumeRowStyle.hover.background = costumeHoverRowTexture;
        costumeRowStyle.active.background = costumeSelectedRowTexture;

        costumeEquippedRowStyle = new GUIStyle(costumeRowStyle);
        costumeEquippedRowStyle.normal.background = costumeSelectedRowTexture;
        costumeEquippedRowStyle.hover.background = tabHoverTexture;

        costumeLockedRowStyle = new GUIStyle(costumeRowStyle);
        costumeLockedRowStyle.normal.background = costumeLockedRowTexture;

        costumeNameStyle = new GUIStyle(GUI.skin.label);
        costumeNameStyle.fontSize = costumeNameFontSize;
        costumeNameStyle.fontStyle = FontStyle.Bold;
        costumeNameStyle.alignment = TextAnchor.MiddleLeft;
        costumeNameStyle.clipping = TextClipping.Clip;
        costumeNameStyle.normal.textColor = costumeTextColor;

        costumeEquippedNameStyle = new GUIStyle(costumeNameStyle);
        costumeEquippedNameStyle.normal.textColor = costumeSelectedTextColor;

        costumeStateStyle = new GUIStyle(GUI.skin.label);
        costumeStateStyle.fontSize = costumeStateFontSize;
        costumeStateStyle.fontStyle = FontStyle.Bold;
        costumeStateStyle.alignment = TextAnchor.MiddleRight;
        costumeStateStyle.normal.textColor = costumeAccentColor;

        costumeEmptyStyle = new GUIStyle(GUI.skin.label);
        costumeEmptyStyle.fontSize = clipEmptyFontSize;
        costumeEmptyStyle.alignment = TextAnchor.MiddleCenter;
        costumeEmptyStyle.wordWrap = true;
        costumeEmptyStyle.normal.textColor = costumeTextColor;

        Texture2D expressionPanelTexture = MakeTexture(expressionPanelColor);
        Texture2D expressionButtonTexture = MakeTexture(expressionButtonColor);
        Texture2D expressionSelectedTexture = MakeTexture(expressionButtonSelectedColor);
        Texture2D operationPanelTexture = MakeTexture(operationGuidePanelColor);

        expressionPanelStyle = new GUIStyle(GUI.skin.box);
        expressionPanelStyle.normal.background = expressionPanelTexture;

        expressionTitleStyle = new GUIStyle(GUI.skin.label);
        expressionTitleStyle.fontSize = expressionTitleFontSize;
        expressionTitleStyle.fontStyle = FontStyle.Bold;
        expressionTitleStyle.alignment = TextAnchor.MiddleLeft;
        expressionTitleStyle.normal.textColor = expressionTitleColor;

        expressionButtonStyle = new GUIStyle(GUI.skin.button);
        expressionButtonStyle.fontSize = expressionButtonFontSize;
        expressionButtonStyle.fontStyle = FontStyle.Bold;
        expressionButtonStyle.alignment = TextAnchor.MiddleCenter;
        expressionButtonStyle.normal.background = expressionButtonTexture;
        expressionButtonStyle.hover.background = expressionSelectedTexture;
        expressionButtonStyle.active.background = expressionSelectedTexture;
        expressionButtonStyle.normal.textColor = expressionButtonTextColor;
        expressionButtonStyle.hover.textColor = expressionButtonTextColor;
        expressionButtonStyle.active.textColor = expressionButtonTextColor;

        expressionSelectedButtonStyle = new GUIStyle(expressionButtonStyle);
        expressionSelectedButtonStyle.normal.background = expressionSelectedTexture;

        operationGuidePanelStyle = new GUIStyle(GUI.skin.box);
        operationGuidePanelStyle.normal.background = operationPanelTexture;

        operationGuideTitleStyle = new GUIStyle(GUI.skin.label);
        operationGuideTitleStyle.fontSize = operationGuideTitleFontSize;
        operationGuideTitleStyle.fontStyle = FontStyle.Bold;
        operationGuideTitleStyle.alignment = TextAnchor.MiddleLeft;
        operationGuideTitleStyle.normal.textColor = operationGuideTitleColor;

        operationGuideTextStyle = new GUIStyle(GUI.skin.label);
        operationGuideTextStyle.fontSize = operationGuideFontSize;
        operationGuideTextStyle.alignment = operationGuideAlignment;
        operationGuideTextStyle.wordWrap = true;
        operationGuideTextStyle.normal.textColor = operationGuideTextColor;
    }

    /// <summary>
    /// Builds a one-pixel texture. Apply uploads the pixel so the texture can be used as a GUIStyle
    /// background.
    /// </summary>
    private Texture2D MakeTexture(Color color)
    {
        Texture2D texture = new Texture2D(1, 1);
        texture.SetPixel(0, 0, color);
        texture.Apply();
        return texture;
    }

    /// <summary>
    /// Subscribed to CurrentClipChanged in OnEnable. It prefixes the name and does nothing when the
    /// clip text was not created.
    /// </summary>
    private void UpdateCurrentClip(string clipName)
    {
        if (currentClipText != null)
        {
            currentClipText.text = currentClipPrefix + clipName;
        }
    }

    private void UpdateSpeed(float speed)
    {
        if (speedText != null)
        {
            speedText.text = string.Format(speedTextFormat, speed);
        }
    }

    /// <summary>
    /// Called from LoopPlaybackChanged and once from Start. It only swaps the caption, while
    /// ApplyGeneratedDesignStyle handles the highlight.
    /// </summary>
    private void UpdateLoopLabel(bool enabled)
    {
        if (loopButton == null) return;
        Text text = loopButton.GetComponentInChildren<Text>();
        if (text != null)
        {
            text.text = enabled ? loopOnLabel : loopOffLabel;
        }
    }

    /// <summary>
    /// Reads the camera's live state instead of a parameter, so it is right however the view was
    /// changed.
    /// </summary>
    private void UpdateFirstPersonLabel()
    {
        if (firstPersonButton == null) return;
        Text text = firstPersonButton.GetComponentInChildren<Text>();
        if (text != null)
        {
            bool enabled = orbitCamera != null && orbitCamera.IsFirstPersonPreview;
            text.text = enabled ? firstPersonOnLabel : firstPersonOffLabel;
        }
    }

    /// <summary>
    /// Rewrites the grid caption from the visibility flag. It returns at once while gridButton is
    /// null.
    /// </summary>
    private void UpdateGridLabel(bool visible)
    {
        if (gridButton == null) return;
        Text text = gridButton.GetComponentInChildren<Text>();
        if (text != null)
        {
            text.text = visible ? gridOnLabel : gridOffLabel;
        }
    }

    /// <summary>
    /// Turns the Text component off for a null or empty message, so no leftover status stays on
    /// screen.
    /// </summary>
    private void UpdateStatus(string message)
    {
        if (statusText == null) return;
        statusText.text = message;
        statusText.enabled = !string.IsNullOrEmpty(message);
    }
}
