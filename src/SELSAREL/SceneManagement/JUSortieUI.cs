/*
 * Shows a stage-selection screen for a sortie board. OpenSortie first checks that no inventory or
 * shop screen is open. It then frees the cursor, stops camera look and movement, and fills a row
 * of clickable stage cards and a detail panel from the board's stages. Clicking a card selects its
 * stage and rebuilds every card so the highlight moves; the sortie button hands the selected stage
 * and player inventory to the board and shows the board's failure reason when it refuses. While
 * open, Update reapplies text, styles and the free cursor each frame and watches for Escape, and
 * CloseSortie gives back what opening took.
 */
using System.Collections.Generic;
using SELSAREL.CameraSystems;
using SELSAREL.InventorySystem;
using SELSAREL.InventorySystem.UI;
using SELSAREL.UI;
using UnityEngine;
using UnityEngine.UI;

namespace SELSAREL.SceneManagement
{
    [AddComponentMenu("JU TPS/Scene Management/Sortie UI")]
    public class JUSortieUI : MonoBehaviour
    {
        [Header("Behavior")]
        [SerializeField] private bool buildUIOnAwake = true;
        /// <summary>
        /// Read both when opening and when closing, so turning it off while the screen is open
        /// skips enableMove at close and leaves locomotion disabled.
        /// </summary>
        [SerializeField] private bool disableMoveWhileOpen = true;
        /// <summary>
        /// Only read at open; RestoreCameraLook re-enables whatever was collected no matter what
        /// this holds at close.
        /// </summary>
        [SerializeField] private bool disableCameraLookWhileOpen = true;
        /// <summary>
        /// Checked against the Input System keyboard in Update; with no current keyboard, Escape is
        /// never read.
        /// </summary>
        [SerializeField] private bool closeWithEscape = true;

        [Header("References")]
        [SerializeField] private JUSortieBoard defaultBoard;
        [SerializeField] private JUInventory playerInventory;
        [SerializeField] private InventoryUIManager inventoryUIManager;
        /// <summary>
        /// Its activation is the open state. When left empty and buildUIOnAwake is set,
        /// BuildGeneratedUI creates it and assigns every reference below it.
        /// </summary>
        [SerializeField] private GameObject sortieScreen;
        [SerializeField] private Transform stagesRoot;
        [SerializeField] private Text counterText;
        [SerializeField] private Text guideText;
        [SerializeField] private Text modeTitleText;
        [SerializeField] private Text titleText;
        [SerializeField] private Text descriptionText;
        [SerializeField] private Text feedbackText;
        [SerializeField] private Button sortieButton;
        [SerializeField] private Button closeButton;

        /// <summary>
        /// Cards currently shown, in stage order; each BuildStageCards destroys and replaces all of
        /// them.
        /// </summary>
        private readonly List<GameObject> stageCards = new List<GameObject>();
        /// <summary>
        /// Anchored position each styled Text had before its first style offset, so offsets are
        /// added to that base instead of piling up every frame.
        /// </summary>
        private readonly Dictionary<RectTransform, Vector2> textBasePositions = new Dictionary<RectTransform, Vector2>();
        /// <summary>
        /// Only the controllers this component turned off, so closing re-enables exactly those and
        /// leaves ones that were already disabled alone.
        /// </summary>
        private readonly List<Behaviour> disabledCameraControllers = new List<Behaviour>();
        private JUSortieBoard activeBoard;
        private JUSortieBoard.SortieStage selectedStage;
        private JUCharacterController character;
        /// <summary>
        /// Cursor state saved at the first open and handed back by CloseSortie.
        /// </summary>
        private CursorLockMode defaultMouseLock;
        private bool defaultMouseVisible;
        /// <summary>
        /// defaultFont follows the active board's font; fallbackFont is used when the board has
        /// none.
        /// </summary>
        private Font defaultFont;
        private Font fallbackFont;

        /// <summary>
        /// Static, so every instance shares it; any instance's Awake, close, disable or destroy
        /// sets it false even if another instance is still open.
        /// </summary>
        public static bool IsAnySortieOpen { get; private set; }
        /// <summary>
        /// Uses activeInHierarchy, so a screen that is active under an inactive parent counts as
        /// closed and Update does nothing.
        /// </summary>
        public bool IsOpen => sortieScreen && sortieScreen.activeInHierarchy;

        private void Awake()
        {
            IsAnySortieOpen = false;
            // The built-in font is tried first, with an OS font as the backup when that load
            // returns null.
            fallbackFont = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            if (fallbackFont == null)
            {
                fallbackFont = Font.CreateDynamicFontFromOSFont("Arial", 14);
            }

            // defaultFont must be set before BuildGeneratedUI, because CreateText gives each
            // generated Text this font.
            defaultFont = defaultBoard && defaultBoard.UIFont ? defaultBoard.UIFont : fallbackFont;

            // A screen wired in the Inspector is used as is; one is generated only when none is
            // assigned.
            if (buildUIOnAwake && sortieScreen == null)
            {
                BuildGeneratedUI();
            }

            if (sortieScreen)
            {
                // Starts hidden, so IsOpen stays false until OpenSortie activates it.
                sortieScreen.SetActive(false);
            }

            // Listeners are added after generation, so buttons made by BuildGeneratedUI are wired
            // just like assigned ones.
            if (closeButton)
            {
                closeButton.onClick.AddListener(CloseSortie);
            }

            if (sortieButton)
            {
                sortieButton.onClick.AddListener(StartSelectedStage);
            }

            ResolveDefaults();
        }

        /// <summary>
        /// A screen still open when this is disabled or destroyed is closed, so the camera, cursor
        /// and movement are given back; otherwise only the open flags are cleared.
        /// </summary>
        private void OnDisable()
        {
            if (sortieScreen && sortieScreen.activeSelf)
            {
                CloseSortie();
            }

            ResetOpenState();
        }

        private void OnDestroy()
        {
            ResetOpenState();
        }

        private void Update()
        {
            if (!IsOpen)
            {
                return;
            }

            RefreshSelectedStageText();
            ApplyRuntimeTextStyles();
            ShowSortieCursor();
            if (closeWithEscape && UnityEngine.InputSystem.Keyboard.current != null && UnityEngine.InputSystem.Keyboard.current.escapeKey.wasPressedThisFrame)
            {
                CloseSortie();
            }
        }

        /// <summary>
        /// Returns false without touching the screen when the inventory screen or a shop is open,
        /// or when no board or screen can be found; the inventoryUI argument replaces the stored
        /// manager even then. A null board falls back to defaultBoard, and a null inventory keeps
        /// the current playerInventory.
        /// </summary>
        public bool OpenSortie(JUSortieBoard board = null, JUInventory inventory = null, InventoryUIManager inventoryUI = null)
        {
            if (inventoryUI != null)
            {
                inventoryUIManager = inventoryUI;
            }

            if (inventoryUIManager && inventoryUIManager.IsOpened)
            {
                return false;
            }

            if (JUShopUI.IsAnyShopOpen)
            {
                return false;
            }

            activeBoard = board ? board : defaultBoard;
            if (inventory != null)
            {
                playerInventory = inventory;
            }

            ResolveDefaults();
            if (activeBoard == null || sortieScreen == null)
            {
                return false;
            }

            // Fonts and header texts are set before activation, so the screen appears with the
            // board's presentation.
            ApplyBoardPresentation();

            // The cursor state is saved before ShowSortieCursor changes it, so CloseSortie can put
            // it back. A call while already open keeps the values and the camera controllers
            // taken by the first open.
            if (!IsOpen)
            {
                defaultMouseVisible = Cursor.visible;
                defaultMouseLock = Cursor.lockState;
                DisableCameraLook();
            }

            ShowSortieCursor();
            // The character is looked up from the current inventory on each open, so a new
            // inventory argument also changes which character is stopped.
            if (disableMoveWhileOpen && playerInventory)
            {
                character = playerInventory.GetComponent<JUCharacterController>();
            }

            if (disableMoveWhileOpen && character)
            {
                character.DisableLocomotion(0f, true);
            }

            // Activation is what makes IsOpen true; the static flag and JUBlockingUIState are told
            // right after.
            sortieScreen.SetActive(true);
            IsAnySortieOpen = true;
            JUBlockingUIState.SetOpen(this, true);
            ShowSortieCursor();
            // The stage is selected before the cards are built, so its card is highlighted at
            // once; SelectStage rebuilds every card for a later click.
            SelectFirstAvailableStage();
            BuildStageCards();
            SetFeedback(string.Empty);
            ApplyRuntimeTextStyles();
            return true;
        }

        /// <summary>
        /// Can run when the screen is not open: it hides the screen, restores an empty controller
        /// list and still applies the saved cursor state. Before any open that state is the default
        /// None lock with visible false, so LockMouse gets false and true.
        /// </summary>
        public void CloseSortie()
        {
            if (sortieScreen)
            {
                sortieScreen.SetActive(false);
            }

            ResetOpenState();
            RestoreCameraLook();
            // The saved state is reduced to two flags: a saved Confined lock passes false, the
            // same as None.
            JUCameraController.LockMouse(defaultMouseLock == CursorLockMode.Locked, !defaultMouseVisible);

            if (disableMoveWhileOpen && character)
            {
                character.enableMove();
            }
        }

        /// <summary>
        /// Clears only the open flags; the screen, camera controllers and cursor are left as they
        /// are.
        /// </summary>
        private void ResetOpenState()
        {
            IsAnySortieOpen = false;
            JUBlockingUIState.SetOpen(this, false);
        }

        /// <summary>
        /// Success needs nothing more here, as what a sortie does is up to TrySortie. On failure
        /// the board's reason for this stage and inventory goes to the feedback line.
        /// </summary>
        private void StartSelectedStage()
        {
            if (activeBoard == null || selectedStage == null)
            {
                return;
            }

            if (!activeBoard.TrySortie(selectedStage, playerInventory))
            {
                SetFeedback(activeBoard.GetFailureReason(selectedStage, playerInventory));
            }
        }

        /// <summary>
        /// Picks the first non-null stage, locked or not. With no stages, or only null ones,
        /// nothing is selected and the placeholder title and description are shown.
        /// </summary>
        private void SelectFirstAvailableStage()
        {
            selectedStage = null;
            if (activeBoard == null || activeBoard.Stages == null)
            {
                return;
            }

            foreach (JUSortieBoard.SortieStage stage in activeBoard.Stages)
            {
                if (stage == null)
                {
                    continue;
                }

                selectedStage = stage;
                break;
            }

            RefreshSelectedStageInfo();
        }

        /// <summary>
        /// Cards are rebuilt rather than recoloured, since the highlight colour is only set in
        /// CreateStageCard. This runs from a card's own click; Destroy is deferred to the end of
        /// the frame, so removing that card inside its handler is allowed.
        /// </summary>
        private void SelectStage(JUSortieBoard.SortieStage stage)
        {
            selectedStage = stage;
            RefreshSelectedStageInfo();
            BuildStageCards();
        }

        /// <summary>
        /// The sortie button is enabled only when the stage's CanSortie accepts the player
        /// inventory, and its label becomes LOCKED for a locked stage.
        /// </summary>
        private void RefreshSelectedStageInfo()
        {
            RefreshSelectedStageText();

            if (sortieButton)
            {
                bool canSortie = selectedStage != null && activeBoard != null && selectedStage.CanSortie(playerInventory);
                sortieButton.interactable = canSortie;
                // The first child Text is taken as the label, which matches the Text child
                // CreateButton makes.
                Text buttonText = sortieButton.GetComponentInChildren<Text>();
                if (buttonText)
                {
                    buttonText.text = selectedStage != null && selectedStage.Locked ? "LOCKED" : "出撃";
                }
            }
        }

        /// <summary>
        /// Also runs every frame from Update, so changes to the selected stage show while the
        /// screen is open.
        /// </summary>
        private void RefreshSelectedStageText()
        {
            if (titleText)
            {
                if (selectedStage == null || activeBoard == null)
                {
                    titleText.gameObject.SetActive(true);
                    titleText.text = "出撃先未選択";
                }
                else
                {
                    // A blank or whitespace detail title hides the title object instead of leaving
                    // an empty line.
                    bool hasDetailTitle = !string.IsNullOrWhiteSpace(selectedStage.DetailTitle);
                    titleText.text = hasDetailTitle ? selectedStage.DetailTitle : string.Empty;
                    titleText.gameObject.SetActive(hasDetailTitle);
                }
            }

            if (descriptionText)
            {
                descriptionText.text = selectedStage != null ? selectedStage.Description : "出撃するステージを選んでください。";
            }
        }

        /// <summary>
        /// Without a stagesRoot or a board with a stage list, nothing is rebuilt and any old cards
        /// stay in place.
        /// </summary>
        private void BuildStageCards()
        {
            if (stagesRoot == null || activeBoard == null || activeBoard.Stages == null)
            {
                return;
            }

            for (int i = 0; i < stageCards.Count; i++)
            {
                if (stageCards[i])
                {
                    // Base positions of the old texts are dropped first, so the dictionary keeps
                    // no entries for destroyed objects.
                    foreach (Text text in stageCards[i].GetComponentsInChildren<Text>(true))
                    {
                        textBasePositions.Remove(text.rectTransform);
                    }

                    Destroy(stageCards[i]);
                }
            }

            stageCards.Clear();

            // Cards follow the order of the board's stages, skipping null entries.
            foreach (JUSortieBoard.SortieStage stage in activeBoard.Stages)
            {
                if (stage == null)
                {
                    continue;
                }

                GameObject card = CreateStageCard(stage);
                if (card)
                {
                    stageCards.Add(card);
                }
            }
        }

        /// <summary>
        /// Draws the selected-stage highlight, an inner panel with a thumbnail or badge text, a
        /// dark shade, then cost, name and subtitle texts. Children draw in creation order, so the
        /// shade sits over the picture and the texts over the shade. The names Badge, Cost, Name
        /// and Subtitle are what ApplyRuntimeTextStyles matches to pick styles, so renaming them
        /// drops their board style.
        /// </summary>
        private GameObject CreateStageCard(JUSortieBoard.SortieStage stage)
        {
            string cardName = string.IsNullOrEmpty(stage.Id) ? "Sortie Stage" : stage.Id;
            GameObject card = CreateUIObject(cardName, stagesRoot);
            Image background = card.AddComponent<Image>();
            background.color = selectedStage == stage ? ColorFromHex("#1CEEF0", 0.95f) : ColorFromHex("#101B20", 0.82f);

            Button cardButton = card.AddComponent<Button>();
            // The lambda captures this stage, so each card selects its own stage.
            cardButton.onClick.AddListener(() => SelectStage(stage));

            RectTransform cardRect = card.GetComponent<RectTransform>();
            // Matches the generated grid's cell size; inside a GridLayoutGroup the grid sets the
            // size anyway.
            cardRect.sizeDelta = new Vector2(170f, 110f);

            Image inner = CreateImage("Inner", card.transform, ColorFromHex("#28333B", 0.95f));
            SetRect(inner.rectTransform, new Vector2(0.03f, 0.04f), new Vector2(0.97f, 0.96f), Vector2.zero, Vector2.zero);

            if (stage.Thumbnail)
            {
                Image thumbnail = CreateImage("Thumbnail", inner.transform, Color.white);
                thumbnail.sprite = stage.Thumbnail;
                thumbnail.preserveAspect = false;
                SetRect(thumbnail.rectTransform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            }
            else
            {
                Text badge = CreateText("Badge", inner.transform, stage.BadgeText, 18, TextAnchor.MiddleCenter, ColorFromHex("#D8F5FF", 1f));
                badge.fontStyle = FontStyle.Bold;
                SetRect(badge.rectTransform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            }

            Image shade = CreateImage("Shade", inner.transform, ColorFromHex("#000000", 0.32f));
            SetRect(shade.rectTransform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);

            // Shown unless the board turns it off. For RequiredCurrency 300 the line reads COST
            // 300, a slash, then PlayerLimitText; zero or less uses the fixed label in place of
            // the number.
            if (activeBoard == null || activeBoard.ShowStageCost)
            {
                string cost = stage.RequiredCurrency > 0 ? $"COST {stage.RequiredCurrency}" : "COST 無料";
                Text costText = CreateText("Cost", inner.transform, cost + " / " + stage.PlayerLimitText, 10, TextAnchor.MiddleCenter, ColorFromHex("#F0E36B", 1f));
                SetRect(costText.rectTransform, new Vector2(0.06f, 0.52f), new Vector2(0.94f, 0.68f), Vector2.zero, Vector2.zero);
            }

            Text name = CreateText("Name", inner.transform, stage.DisplayName, 17, TextAnchor.MiddleCenter, Color.white);
            name.fontStyle = FontStyle.Bold;
            SetRect(name.rectTransform, new Vector2(0.04f, 0.31f), new Vector2(0.96f, 0.54f), Vector2.zero, Vector2.zero);

            // A locked stage shows LOCKED in place of its subtitle.
            Text subtitle = CreateText("Subtitle", inner.transform, stage.Locked ? "LOCKED" : stage.Subtitle, 11, TextAnchor.MiddleCenter, ColorFromHex("#D9E5EA", 1f));
            SetRect(subtitle.rectTransform, new Vector2(0.04f, 0.13f), new Vector2(0.96f, 0.31f), Vector2.zero, Vector2.zero);

            return card;
        }

        /// <summary>
        /// Only fills references that are still null, so Inspector values and OpenSortie arguments
        /// win. The board and inventory UI are found by type, the inventory on the object tagged
        /// Player, and the character on the inventory's object.
        /// </summary>
        private void ResolveDefaults()
        {
            if (defaultBoard == null)
            {
                defaultBoard = FindObjectOfType<JUSortieBoard>();
            }

            if (playerInventory == null)
            {
                GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
                if (playerObject)
                {
                    playerInventory = playerObject.GetComponent<JUInventory>();
                }
            }

            if (inventoryUIManager == null)
            {
                inventoryUIManager = FindObjectOfType<InventoryUIManager>();
            }

            if (playerInventory && character == null)
            {
                character = playerInventory.GetComponent<JUCharacterController>();
            }
        }

        /// <summary>
        /// Called at open and every frame while open, so the cursor stays unlocked and visible for
        /// as long as the screen shows.
        /// </summary>
        private void ShowSortieCursor()
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        /// <summary>
        /// When the option is off, nothing is recorded and RestoreCameraLook has nothing to
        /// re-enable. The list is cleared first so it holds only what this open turned off.
        /// </summary>
        private void DisableCameraLook()
        {
            if (!disableCameraLookWhileOpen)
            {
                return;
            }

            disabledCameraControllers.Clear();
            DisableCameraControllers(FindObjectsOfType<TPSCameraController>());
            DisableCameraControllers(FindObjectsOfType<FPSCameraController>());
        }

        private void DisableCameraControllers<T>(T[] controllers) where T : Behaviour
        {
            if (controllers == null)
            {
                return;
            }

            foreach (T controller in controllers)
            {
                // Controllers already disabled are not recorded, so closing will not switch them
                // on.
                if (controller == null || !controller.enabled)
                {
                    continue;
                }

                controller.enabled = false;
                disabledCameraControllers.Add(controller);
            }
        }

        private void RestoreCameraLook()
        {
            for (int i = 0; i < disabledCameraControllers.Count; i++)
            {
                // Controllers destroyed while the screen was open are skipped.
                if (disabledCameraControllers[i])
                {
                    disabledCameraControllers[i].enabled = true;
                }
            }

            disabledCameraControllers.Clear();
        }

        private void SetFeedback(string message)
        {
            if (feedbackText)
            {
                feedbackText.text = message;
            }
        }

        /// <summary>
        /// The header texts come from the board. The counter and mode title are also shown or
        /// hidden by the board's flags, while the guide text's active state is left unchanged.
        /// </summary>
        private void ApplyBoardPresentation()
        {
            if (activeBoard == null)
            {
                return;
            }

            ApplyBoardFont(activeBoard.UIFont);

            if (counterText)
            {
                counterText.text = activeBoard.HeaderCounterText;
                counterText.gameObject.SetActive(activeBoard.ShowHeaderCounter);
            }

            if (guideText)
            {
                guideText.text = activeBoard.HeaderGuideText;
            }

            if (modeTitleText)
            {
                modeTitleText.text = activeBoard.ModeTitleText;
                modeTitleText.gameObject.SetActive(activeBoard.ShowModeTitle);
            }
        }

        /// <summary>
        /// Sets the board font, or the fallback, on every Text under the screen, inactive ones
        /// included. It also becomes the font for texts created later, such as stage cards.
        /// </summary>
        private void ApplyBoardFont(Font boardFont)
        {
            defaultFont = boardFont ? boardFont : fallbackFont;

            if (!sortieScreen || !defaultFont)
            {
                return;
            }

            Text[] texts = sortieScreen.GetComponentsInChildren<Text>(true);
            for (int i = 0; i < texts.Length; i++)
            {
                if (texts[i])
                {
                    texts[i].font = defaultFont;
                }
            }
        }

        /// <summary>
        /// Runs at open and every frame from Update; since offsets start from stored base
        /// positions, repeating it gives the same layout each time. A null board leaves every text
        /// as it is.
        /// </summary>
        private void ApplyRuntimeTextStyles()
        {
            if (activeBoard == null)
            {
                return;
            }

            // Recomputed here too, so a board font changed at runtime becomes the default for
            // styles without their own font.
            defaultFont = activeBoard.UIFont ? activeBoard.UIFont : fallbackFont;

            ApplyTextStyle(counterText, activeBoard.HeaderCounterStyle);
            ApplyTextStyle(guideText, activeBoard.HeaderGuideStyle);
            ApplyTextStyle(modeTitleText, activeBoard.ModeTitleStyle);
            ApplyTextStyle(titleText, activeBoard.DetailTitleStyle);
            ApplyTextStyle(descriptionText, activeBoard.DescriptionStyle);
            ApplyDescriptionLayout();
            ApplyTextStyle(feedbackText, activeBoard.FeedbackStyle);

            if (closeButton)
            {
                ApplyTextStyle(closeButton.GetComponentInChildren<Text>(true), activeBoard.CloseButtonTextStyle);
            }

            if (sortieButton)
            {
                ApplyTextStyle(sortieButton.GetComponentInChildren<Text>(true), activeBoard.SortieButtonTextStyle);
            }

            for (int i = 0; i < stageCards.Count; i++)
            {
                GameObject card = stageCards[i];
                if (!card)
                {
                    continue;
                }

                Text[] texts = card.GetComponentsInChildren<Text>(true);
                for (int j = 0; j < texts.Length; j++)
                {
                    Text text = texts[j];
                    if (!text)
                    {
                        continue;
                    }

                    // Card texts are told apart only by object name; a name not listed here gets
                    // no style.
                    switch (text.gameObject.name)
                    {
                        case "Badge":
                            ApplyTextStyle(text, activeBoard.StageBadgeStyle);
                            break;
                        case "Cost":
                            ApplyTextStyle(text, activeBoard.StageCostStyle);
                            break;
                        case "Name":
                            ApplyTextStyle(text, activeBoard.StageNameStyle);
                            break;
                        case "Subtitle":
                            ApplyTextStyle(text, activeBoard.StageSubtitleStyle);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Collapses the horizontal anchors to the centre, so sizeDelta.x is the full width instead
        /// of an inset. With DescriptionWrapWidth 420 the text is 420 units wide; lines wrap to
        /// that width and what overflows vertically is cut off.
        /// </summary>
        private void ApplyDescriptionLayout()
        {
            if (!descriptionText || activeBoard == null)
            {
                return;
            }

            RectTransform rect = descriptionText.rectTransform;
            Vector2 anchorMin = rect.anchorMin;
            Vector2 anchorMax = rect.anchorMax;
            anchorMin.x = 0.5f;
            anchorMax.x = 0.5f;
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;

            Vector2 size = rect.sizeDelta;
            size.x = activeBoard.DescriptionWrapWidth;
            rect.sizeDelta = size;
            descriptionText.horizontalOverflow = HorizontalWrapMode.Wrap;
            descriptionText.verticalOverflow = VerticalWrapMode.Truncate;
            descriptionText.resizeTextForBestFit = false;
        }

        /// <summary>
        /// The font falls back to defaultFont when the style has none, and FontSize is clamped so 0
        /// or a negative size becomes 1. The offset is added to the stored base: with base (0, 10)
        /// and offset (5, 0) the text sits at (5, 10) every frame rather than moving 5 further on
        /// each call.
        /// </summary>
        private void ApplyTextStyle(Text targetText, JUSortieBoard.SortieTextStyle style)
        {
            if (!targetText || style == null)
            {
                return;
            }

            Font font = style.Font ? style.Font : defaultFont;
            if (font && targetText.font != font)
            {
                targetText.font = font;
            }

            targetText.fontSize = Mathf.Max(1, style.FontSize);

            RectTransform rect = targetText.rectTransform;
            // Base positions are keyed by RectTransform; BuildStageCards removes the entries of
            // the cards it destroys, and the rebuilt cards start from their freshly created
            // position.
            if (!textBasePositions.TryGetValue(rect, out Vector2 basePosition))
            {
                basePosition = rect.anchoredPosition;
                textBasePositions.Add(rect, basePosition);
            }

            rect.anchoredPosition = basePosition + style.PositionOffset;
        }

        /// <summary>
        /// Generates the whole screen and assigns it to the serialized references, so the rest of
        /// the component treats it like an assigned one. Counter and mode title start hidden, and
        /// ApplyBoardPresentation decides whether they show.
        /// </summary>
        private void BuildGeneratedUI()
        {
            GameObject canvasObject = CreateUIObject("Generated Sortie Canvas", transform);
            Canvas canvas = canvasObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 55;

            CanvasScaler scaler = canvasObject.AddComponent<CanvasScaler>();
            // Scales by screen width only: with matchWidthOrHeight 0, a 1600-wide screen gives a
            // scale of 2 against the 800 reference, whatever the height.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(800f, 600f);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            scaler.matchWidthOrHeight = 0f;
            canvasObject.AddComponent<GraphicRaycaster>();

            sortieScreen = CreateUIObject("Sortie Screen", canvasObject.transform);
            SetRect(sortieScreen.GetComponent<RectTransform>(), Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            Image background = sortieScreen.AddComponent<Image>();
            background.color = ColorFromHex("#09110D", 0.88f);

            GameObject header = CreateUIObject("Header", sortieScreen.transform);
            Image headerBackground = header.AddComponent<Image>();
            headerBackground.color = ColorFromHex("#0E1B14", 0.92f);
            SetRect(header.GetComponent<RectTransform>(), new Vector2(0f, 0.94f), Vector2.one, Vector2.zero, Vector2.zero);

            counterText = CreateText("Counter", header.transform, "Sortie Counter", 17, TextAnchor.MiddleLeft, ColorFromHex("#B9C6B9", 1f));
            counterText.gameObject.SetActive(false);
            SetRect(counterText.rectTransform, new Vector2(0.02f, 0f), new Vector2(0.28f, 1f), Vector2.zero, Vector2.zero);

            guideText = CreateText("Guide", header.transform, "出撃するステージを選んでください", 13, TextAnchor.MiddleCenter, Color.white);
            SetRect(guideText.rectTransform, new Vector2(0.28f, 0f), new Vector2(0.72f, 1f), Vector2.zero, Vector2.zero);

            closeButton = CreateButton("Close", header.transform, "×", 18);
            SetRect(closeButton.transform as RectTransform, new Vector2(0.94f, 0.15f), new Vector2(0.985f, 0.85f), Vector2.zero, Vector2.zero);

            modeTitleText = CreateText("ModeTitle", sortieScreen.transform, "RatingMatch", 30, TextAnchor.MiddleCenter, ColorFromHex("#F2D374", 1f));
            modeTitleText.fontStyle = FontStyle.Bold;
            modeTitleText.gameObject.SetActive(false);
            SetRect(modeTitleText.rectTransform, new Vector2(0.2f, 0.78f), new Vector2(0.8f, 0.9f), Vector2.zero, Vector2.zero);

            GameObject stages = CreateUIObject("Stages", sortieScreen.transform);
            stagesRoot = stages.transform;
            SetRect(stages.GetComponent<RectTransform>(), new Vector2(0.18f, 0.53f), new Vector2(0.82f, 0.78f), Vector2.zero, Vector2.zero);
            // One fixed row of 170 by 110 cells with 18 spacing, growing sideways with each stage:
            // three cards take 3 × 170 + 2 × 18 = 546 units.
            GridLayoutGroup grid = stages.AddComponent<GridLayoutGroup>();
            grid.cellSize = new Vector2(170f, 110f);
            grid.spacing = new Vector2(18f, 0f);
            grid.constraint = GridLayoutGroup.Constraint.FixedRowCount;
            grid.constraintCount = 1;
            grid.childAlignment = TextAnchor.MiddleCenter;

            GameObject infoPanel = CreateUIObject("InfoPanel", sortieScreen.transform);
            Image infoBackground = infoPanel.AddComponent<Image>();
            infoBackground.color = ColorFromHex("#071217", 0.78f);
            SetRect(infoPanel.GetComponent<RectTransform>(), new Vector2(0.13f, 0.26f), new Vector2(0.87f, 0.48f), Vector2.zero, Vector2.zero);

            titleText = CreateText("SelectedTitle", infoPanel.transform, "出撃先未選択", 17, TextAnchor.MiddleCenter, Color.white);
            titleText.fontStyle = FontStyle.Bold;
            SetRect(titleText.rectTransform, new Vector2(0.05f, 0.58f), new Vector2(0.95f, 0.92f), Vector2.zero, Vector2.zero);

            descriptionText = CreateText("Description", infoPanel.transform, "出撃するステージを選んでください。", 13, TextAnchor.MiddleCenter, Color.white);
            SetRect(descriptionText.rectTransform, new Vector2(0.07f, 0.18f), new Vector2(0.93f, 0.62f), Vector2.zero, Vector2.zero);

            feedbackText = CreateText("Feedback", sortieScreen.transform, "", 13, TextAnchor.MiddleCenter, ColorFromHex("#F4D35E", 1f));
            SetRect(feedbackText.rectTransform, new Vector2(0.24f, 0.17f), new Vector2(0.76f, 0.22f), Vector2.zero, Vector2.zero);

            sortieButton = CreateButton("Sortie", sortieScreen.transform, "出撃", 18);
            SetRect(sortieButton.transform as RectTransform, new Vector2(0.42f, 0.08f), new Vector2(0.58f, 0.15f), Vector2.zero, Vector2.zero);
        }

        /// <summary>
        /// SetParent with worldPositionStays false keeps the new RectTransform's local values
        /// instead of adjusting them to hold a world position.
        /// </summary>
        private GameObject CreateUIObject(string objectName, Transform parent)
        {
            GameObject obj = new GameObject(objectName, typeof(RectTransform));
            obj.transform.SetParent(parent, false);
            return obj;
        }

        /// <summary>
        /// Uses defaultFont as it stands at the time of the call, so the font must be resolved
        /// before any text is made.
        /// </summary>
        private Text CreateText(string objectName, Transform parent, string text, int fontSize, TextAnchor alignment, Color color)
        {
            GameObject obj = CreateUIObject(objectName, parent);
            Text text_component = obj.AddComponent<Text>();
            text_component.font = defaultFont;
            text_component.text = text;
            text_component.fontSize = fontSize;
            text_component.alignment = alignment;
            text_component.color = color;
            text_component.horizontalOverflow = HorizontalWrapMode.Wrap;
            text_component.verticalOverflow = VerticalWrapMode.Truncate;
            return text_component;
        }

        private Image CreateImage(string objectName, Transform parent, Color color)
        {
            GameObject obj = CreateUIObject(objectName, parent);
            Image image = obj.AddComponent<Image>();
            image.color = color;
            return image;
        }

        /// <summary>
        /// The Image is the button's background, and the label is a child named Text that the label
        /// lookups find with GetComponentInChildren.
        /// </summary>
        private Button CreateButton(string objectName, Transform parent, string label, int fontSize)
        {
            Image background = CreateImage(objectName, parent, ColorFromHex("#DDE3E0", 1f));
            Button button = background.gameObject.AddComponent<Button>();
            Text text = CreateText("Text", background.transform, label, fontSize, TextAnchor.MiddleCenter, ColorFromHex("#13211A", 1f));
            text.fontStyle = FontStyle.Bold;
            SetRect(text.rectTransform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            return button;
        }

        /// <summary>
        /// With zero sizeDelta and spread anchors, as used throughout, the rect fills exactly that
        /// fraction of its parent: anchors (0.42, 0.08) to (0.58, 0.15) give 16% of the width and
        /// 7% of the height.
        /// </summary>
        private static void SetRect(RectTransform rect, Vector2 anchorMin, Vector2 anchorMax, Vector2 anchoredPosition, Vector2 sizeDelta)
        {
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.anchoredPosition = anchoredPosition;
            rect.sizeDelta = sizeDelta;
        }

        /// <summary>
        /// Alpha is set after parsing, so it replaces any alpha given in the string.
        /// </summary>
        private static Color ColorFromHex(string html, float alpha)
        {
            ColorUtility.TryParseHtmlString(html, out Color color);
            color.a = alpha;
            return color;
        }
    }
}
