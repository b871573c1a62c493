/*
 * Shows a modal Yes/No dialog when the player interacts with this trigger, and on Yes loads
 * another scene and can move the player to a chosen spot there. Interact opens the dialog. While
 * it is open, the component takes over the cursor, the UI event system, the camera look, player
 * movement, pause input and optionally enemy AI. It saves the prior state of each and restores it
 * in CloseDialog. Update and LateUpdate keep reasserting the dialog's input state each frame.
 * Placement in the new scene is done by a separate PendingSpawnApplier object that outlives the
 * load, waits for the matching sceneLoaded event and then searches for the player by tag.
 */
using System.Collections;
using System.Collections.Generic;
using SELSAREL.CameraSystems;
using SELSAREL.SceneManagement;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using JUTitleStartSpawnPoint = SELSAREL.TitleMenu.JUTitleStartSpawnPoint;

namespace SELSAREL.InteractionSystem
{
    [AddComponentMenu("JU TPS/Interaction System/Interactables/JU Scene Transition Interactable")]
    [RequireComponent(typeof(Collider))]
    public class JUSceneTransitionInteractable : SELSAREL.InteractionSystem.Interactables.JUInteractable
    {
        /// <summary>
        /// Name used both to find an existing shared dialog canvas and to create one. EnsureCanvas
        /// also uses it to tell whether the canvas is one whose render settings it may override.
        /// </summary>
        private const string DialogCanvasName = "JU Scene Transition Confirm Canvas";

        [Header("Scene")]
        [SerializeField] private string destinationSceneName = "SampleScene";
        /// <summary>
        /// Passed through to JULoadingScreen.LoadScene. The spawn applier still matches on the
        /// scene name whatever the mode.
        /// </summary>
        [SerializeField] private LoadSceneMode loadSceneMode = LoadSceneMode.Single;
        /// <summary>
        /// Used to find the player's JUCharacterController when blocking controls, and again by the
        /// spawn applier in the new scene.
        /// </summary>
        [SerializeField] private string playerTag = "Player";

        [Header("Destination Spawn")]
        [SerializeField] private DestinationSpawnMode destinationSpawnMode = DestinationSpawnMode.None;
        /// <summary>
        /// When set, its position and euler angles at confirm time replace destinationPosition and
        /// destinationEulerAngles.
        /// </summary>
        [SerializeField] private Transform spawnPointReference = null;
        [SerializeField] private Vector3 destinationPosition = Vector3.zero;
        [SerializeField] private Vector3 destinationEulerAngles = Vector3.zero;
        [SerializeField] private string destinationSpawnPointName = "PlayerSpawnPoint";
        /// <summary>
        /// Seconds the applier waits after the scene loads before it starts looking for the player.
        /// </summary>
        [SerializeField, Min(0f)] private float applySpawnDelay = 0f;
        /// <summary>
        /// Number of frames the applier searches for the player before giving up. Values below 1
        /// are treated as 1.
        /// </summary>
        [SerializeField, Min(1)] private int spawnSearchFrames = 30;

        [Header("Dialog")]
        [SerializeField] private Canvas targetCanvas = null;
        [SerializeField] private bool createCanvasIfMissing = true;
        [SerializeField] private bool unlockCursorWhileDialog = true;
        [SerializeField] private bool pauseEnemyMovementWhileDialog = true;
        [SerializeField] private DialogTextSettings text = new DialogTextSettings();
        [SerializeField] private DialogStyleSettings style = new DialogStyleSettings();

        [Header("Events")]
        public UnityEvent OnDialogOpened;
        public UnityEvent OnDialogClosed;
        public UnityEvent OnCanceled;
        public UnityEvent OnTransitionStarted;
        public UnityEvent OnTransitionFailed;

        private GameObject dialogRoot;
        private Image dialogOverlayImage;
        private RectTransform dialogPanelRect;
        private Image dialogPanelImage;
        private Text dialogMessageText;
        private Button dialogYesButton;
        private Text dialogYesButtonText;
        private Button dialogNoButton;
        private Text dialogNoButtonText;
        private EventSystem dialogEventSystem;
        private GraphicRaycaster dialogRaycaster;
        private InputSystemUIInputModule dialogInputModule;
        /// <summary>
        /// Enabled state the reused input module had before the dialog forced it on, restored when
        /// the dialog closes.
        /// </summary>
        private bool dialogInputModuleWasEnabled;
        /// <summary>
        /// True when EnsureEventSystem added the input module itself, so RestoreEventSystem
        /// destroys it instead of only re-enabling it.
        /// </summary>
        private bool createdDialogInputModule;
        /// <summary>
        /// Holds only the camera controllers this component turned off, so RestoreCameraLook
        /// re-enables those and none that were already disabled.
        /// </summary>
        private readonly List<Behaviour> disabledCameraControllers = new List<Behaviour>();
        /// <summary>
        /// Other input modules on the dialog's EventSystem that were enabled and got switched off,
        /// re-enabled on restore.
        /// </summary>
        private readonly List<BaseInputModule> disabledInputModules = new List<BaseInputModule>();
        /// <summary>
        /// Cached after the first tag lookup in BlockPlayerControls and reused on later openings.
        /// </summary>
        private JUCharacterController playerCharacter;
        private CursorLockMode previousCursorLock;
        private bool previousCursorVisible;
        private bool previousDisableAllMove;
        private bool previousCanMove;
        /// <summary>
        /// Guards the save/restore pair so a second block cannot overwrite the saved movement flags
        /// with already-blocked values.
        /// </summary>
        private bool playerControlsBlocked;
        private bool previousAllowSetPaused;
        private bool pauseInputBlocked;
        private bool dialogOpen;
        /// <summary>
        /// Hash of the text and style values last pushed into the dialog widgets. It starts at
        /// int.MinValue as a marker for nothing applied yet.
        /// </summary>
        private int appliedDialogSettingsHash = int.MinValue;

        public enum DestinationSpawnMode
        {
            None,
            WorldPosition,
            NamedSpawnPoint
        }

        [System.Serializable]
        public class DialogTextSettings
        {
            [TextArea]
            public string Message = "拠点に戻りますか？";
            public string YesText = "はい";
            public string NoText = "いいえ";
        }

        [System.Serializable]
        public class DialogStyleSettings
        {
            [Header("Canvas")]
            public int SortingOrder = 500;
            public Vector2 PanelSize = new Vector2(560f, 230f);
            public Vector2 ButtonSize = new Vector2(170f, 54f);
            public float ButtonSpacing = 30f;
            public int MessageFontSize = 25;
            public int ButtonFontSize = 20;

            [Header("Font")]
            public Font Font;

            [Header("Colors")]
            public Color OverlayColor = new Color(0f, 0f, 0f, 0.58f);
            public Color PanelColor = new Color(0.08f, 0.1f, 0.13f, 0.96f);
            public Color MessageColor = Color.white;
            public Color YesButtonColor = new Color(0.16f, 0.48f, 0.7f, 1f);
            public Color NoButtonColor = new Color(0.38f, 0.16f, 0.18f, 1f);
            public Color ButtonTextColor = Color.white;

            [Header("Sprites")]
            public Sprite PanelSprite;
            public Sprite YesButtonSprite;
            public Sprite NoButtonSprite;
        }

        /// <summary>
        /// Unity calls this when the component is added or reset in the editor. It enables
        /// interaction and makes the required collider a trigger.
        /// </summary>
        private void Reset()
        {
            InteractionEnabled = true;
            Collider col = GetComponent<Collider>();
            if (col) col.isTrigger = true;
        }

        protected override void Start()
        {
            // The collider is forced to trigger again at runtime, in case it was changed after
            // Reset.
            base.Start();
            Collider col = GetComponent<Collider>();
            if (col) col.isTrigger = true;
        }

        private void OnDisable()
        {
            // Closing here runs all restore steps, so disabling the object mid-dialog does not
            // leave the cursor, controls, pause input or AI stuck.
            if (dialogOpen)
            {
                CloseDialog();
            }
        }

        private void Update()
        {
            // Runs every frame, but KeepDialogInteractive returns at once when no dialog is open.
            KeepDialogInteractive();

            if (dialogOpen)
            {
                // Reapplies inspector text and style edits live. The hash check in
                // ApplyDialogSettings makes this a no-op when nothing changed.
                ApplyDialogSettings();
            }
        }

        private void LateUpdate()
        {
            // Runs after every Update of the frame, so cursor, selection or event system changes
            // made by other scripts in Update are overridden again.
            KeepDialogInteractive();
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            if (hasFocus && dialogOpen)
            {
                // Regaining focus can reset cursor and selection, so interaction is reasserted
                // after the frame settles instead of immediately.
                StartCoroutine(RestoreDialogInteractionAfterFocus());
            }
        }

        public override bool CanInteract(SELSAREL.InteractionSystem.JUInteractionSystem interactionSystem)
        {
            // Returns false while the dialog is open, so the interaction system cannot trigger a
            // second opening.
            return InteractionEnabled && !dialogOpen && !string.IsNullOrEmpty(destinationSceneName);
        }

        public override void Interact()
        {
            // Checked again here because Interact may be called directly, without going through
            // CanInteract.
            if (dialogOpen || string.IsNullOrEmpty(destinationSceneName)) return;

            OpenDialog();
        }

        private void OpenDialog()
        {
            // If no canvas is assigned, found by name or allowed to be created, the dialog is not
            // shown and nothing else is changed.
            EnsureCanvas();
            if (targetCanvas == null) return;
            EnsureEventSystem();

            // BuildDialog creates the widgets once and leaves them inactive. Later openings only
            // refresh their settings.
            BuildDialog();
            dialogOpen = true;
            SELSAREL.UI.JUBlockingUIState.SetOpen(this, true);
            dialogRoot.SetActive(true);
            // Moving the root to the end of the sibling list draws it above other children of the
            // same canvas.
            dialogRoot.transform.SetAsLastSibling();
            BlockPlayerControls();
            BlockPauseInput();

            if (unlockCursorWhileDialog)
            {
                // The cursor state is captured before LockMouse changes it, so CloseDialog can put
                // back exactly what was there.
                previousCursorLock = Cursor.lockState;
                previousCursorVisible = Cursor.visible;
                DisableCameraLook();
                JUCameraController.LockMouse(false, false);
            }
            if (pauseEnemyMovementWhileDialog)
            {
                // Paired with EndPause in CloseDialog under the same flag.
                JUAIPauseScope.BeginPause();
            }

            // Runs immediately so the Yes button is selected and the input module is live on the
            // opening frame.
            KeepDialogInteractive();
            OnDialogOpened?.Invoke();
        }

        private void CloseDialog()
        {
            // Guard makes closing idempotent, so OnDisable, Cancel and Confirm can each call it
            // without running the restore steps twice.
            if (!dialogOpen) return;

            if (dialogRoot != null) dialogRoot.SetActive(false);
            dialogOpen = false;
            SELSAREL.UI.JUBlockingUIState.SetOpen(this, false);
            // Restores the event system first, then pause input, cursor and camera, player
            // movement, and finally AI.
            RestoreEventSystem();
            RestorePauseInput();
            if (unlockCursorWhileDialog)
            {
                Cursor.lockState = previousCursorLock;
                Cursor.visible = previousCursorVisible;
                RestoreCameraLook();
            }
            RestorePlayerControls();
            if (pauseEnemyMovementWhileDialog)
            {
                JUAIPauseScope.EndPause();
            }

            OnDialogClosed?.Invoke();
        }

        private void ConfirmTransition()
        {
            // Closes first so cursor, controls and pause input are back to normal before the load
            // starts, whether or not it succeeds.
            CloseDialog();

            // Fails without loading when the name is empty, the scene cannot be loaded by name
            // (for example, it is not in the build), or a load is already running.
            if (string.IsNullOrEmpty(destinationSceneName) || !Application.CanStreamedLevelBeLoaded(destinationSceneName) || JULoadingScreen.IsLoading)
            {
                OnTransitionFailed?.Invoke();
                return;
            }

            // Declared before the call so both lambdas capture the variable itself. The failure
            // callback then sees the applier once it is assigned below; if it runs before that,
            // the variable is still null and Cancel is skipped.
            PendingSpawnApplier pendingSpawn = null;
            if (!JULoadingScreen.LoadScene(destinationSceneName, loadSceneMode, () =>
            {
                if (pendingSpawn != null) pendingSpawn.Cancel();
                OnTransitionFailed?.Invoke();
            }, () => pendingSpawn == null))
            {
                OnTransitionFailed?.Invoke();
                return;
            }

            // The applier is registered only after LoadScene accepted the request, so a rejected
            // load leaves no stray object listening for sceneLoaded.
            pendingSpawn = RegisterPendingSpawn();
            OnTransitionStarted?.Invoke();
        }

        private void CancelTransition()
        {
            OnCanceled?.Invoke();
            CloseDialog();
        }

        private PendingSpawnApplier RegisterPendingSpawn()
        {
            // With no spawn mode, no applier is created and the player keeps whatever placement
            // the new scene gives it.
            if (destinationSpawnMode == DestinationSpawnMode.None) return null;

            Vector3 position = destinationPosition;
            Vector3 eulerAngles = destinationEulerAngles;

            if (spawnPointReference != null)
            {
                position = spawnPointReference.position;
                eulerAngles = spawnPointReference.eulerAngles;
            }

            // The values are copied into a struct, so the applier does not depend on this
            // component, which a Single-mode load destroys.
            PendingSpawnData spawnData = new PendingSpawnData
            {
                SceneName = destinationSceneName,
                PlayerTag = playerTag,
                SpawnMode = destinationSpawnMode,
                Position = position,
                EulerAngles = eulerAngles,
                SpawnPointName = destinationSpawnPointName,
                Delay = applySpawnDelay,
                SearchFrames = spawnSearchFrames
            };

            return PendingSpawnApplier.Create(spawnData);
        }

        private void EnsureCanvas()
        {
            if (targetCanvas == null)
            {
                // Reuses a canvas with the shared name, which may have been created earlier by
                // another instance of this component.
                GameObject canvasObj = GameObject.Find(DialogCanvasName);
                if (canvasObj != null) targetCanvas = canvasObj.GetComponent<Canvas>();

                if (targetCanvas == null && createCanvasIfMissing)
                {
                    canvasObj = new GameObject(DialogCanvasName);
                    targetCanvas = canvasObj.AddComponent<Canvas>();
                    // The created canvas renders as a screen-space overlay above the scene, with
                    // the configured sorting order.
                    targetCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
                    targetCanvas.sortingOrder = style.SortingOrder;

                    CanvasScaler scaler = canvasObj.AddComponent<CanvasScaler>();
                    scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                    // Scales UI against 1920x1080 and blends width and height equally, so the
                    // pixel sizes in the style settings keep their proportions across resolutions.
                    scaler.referenceResolution = new Vector2(1920, 1080);
                    scaler.matchWidthOrHeight = 0.5f;
                }
            }

            if (targetCanvas == null) return;

            dialogRaycaster = targetCanvas.GetComponent<GraphicRaycaster>();
            // The dialog buttons need a GraphicRaycaster on the canvas to receive clicks, so one
            // is added if the canvas lacks it.
            if (dialogRaycaster == null) dialogRaycaster = targetCanvas.gameObject.AddComponent<GraphicRaycaster>();
            dialogRaycaster.enabled = true;

            // Only the canvas with the shared name gets its render mode, sorting order and enabled
            // flag forced. A canvas assigned under another name keeps its own settings.
            if (targetCanvas.name == DialogCanvasName)
            {
                targetCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
                targetCanvas.sortingOrder = style.SortingOrder;
                targetCanvas.enabled = true;
            }
        }

        private void EnsureEventSystem()
        {
            // Undoes any previous takeover first, so repeated calls from KeepDialogInteractive do
            // not stack disabled modules or leak created modules.
            RestoreEventSystem();

            dialogEventSystem = EventSystem.current;
            // Prefers EventSystem.current, then any EventSystem in the loaded scenes, and only
            // creates a new one if neither exists.
            if (dialogEventSystem == null) dialogEventSystem = FindObjectOfType<EventSystem>();
            if (dialogEventSystem == null)
            {
                GameObject eventObj = new GameObject("EventSystem");
                dialogEventSystem = eventObj.AddComponent<EventSystem>();
            }

            dialogEventSystem.enabled = true;
            EventSystem.current = dialogEventSystem;
            dialogInputModule = dialogEventSystem.GetComponent<InputSystemUIInputModule>();
            foreach (BaseInputModule module in dialogEventSystem.GetComponents<BaseInputModule>())
            {
                // The InputSystemUIInputModule is skipped here because it is the one module the
                // dialog keeps enabled.
                if (module == null || module == dialogInputModule) continue;
                // Modules already off are not recorded, so restore turns on only what this method
                // turned off.
                if (!module.enabled) continue;

                module.enabled = false;
                disabledInputModules.Add(module);
            }

            if (dialogInputModule == null)
            {
                dialogInputModule = dialogEventSystem.gameObject.AddComponent<InputSystemUIInputModule>();
                // A freshly added module has no actions, so it gets the Input System's default UI
                // actions to drive navigation and clicks.
                dialogInputModule.AssignDefaultActions();
                createdDialogInputModule = true;
                dialogInputModuleWasEnabled = false;
            }
            else
            {
                dialogInputModuleWasEnabled = dialogInputModule.enabled;
                dialogInputModule.enabled = true;
                if (dialogInputModule.actionsAsset == null) dialogInputModule.AssignDefaultActions();
            }
        }

        private void RestoreEventSystem()
        {
            if (dialogInputModule != null)
            {
                if (createdDialogInputModule)
                {
                    // Removes a module this component added, so the EventSystem returns to its
                    // earlier set of modules.
                    Destroy(dialogInputModule);
                }
                else
                {
                    dialogInputModule.enabled = dialogInputModuleWasEnabled;
                }
            }

            for (int i = 0; i < disabledInputModules.Count; i++)
            {
                // Entries are checked for null because a module may have been destroyed while the
                // dialog was open.
                if (disabledInputModules[i] != null) disabledInputModules[i].enabled = true;
            }
            disabledInputModules.Clear();

            dialogEventSystem = null;
            dialogInputModule = null;
            dialogInputModuleWasEnabled = false;
            createdDialogInputModule = false;
        }

        private void BlockPauseInput()
        {
            // A second call keeps the first saved value instead of saving the false this method
            // wrote.
            if (pauseInputBlocked) return;

            previousAllowSetPaused = JUPauseGame.AllowSetPaused;
            JUPauseGame.AllowSetPaused = false;
            pauseInputBlocked = true;
        }

        private void RestorePauseInput()
        {
            if (!pauseInputBlocked) return;

            JUPauseGame.AllowSetPaused = previousAllowSetPaused;
            pauseInputBlocked = false;
        }

        private void KeepDialogInteractive()
        {
            if (!dialogOpen) return;

            if (unlockCursorWhileDialog)
            {
                // Reasserted each frame because other systems may relock the mouse while the
                // dialog is up.
                JUCameraController.LockMouse(false, false);
            }

            // Recreates the canvas or raycaster if either was destroyed, for example by a scene
            // change, while the dialog was open.
            if (targetCanvas == null || dialogRaycaster == null)
            {
                EnsureCanvas();
            }

            if (dialogRaycaster != null && !dialogRaycaster.enabled)
            {
                dialogRaycaster.enabled = true;
            }

            if (dialogRoot != null)
            {
                if (!dialogRoot.activeSelf) dialogRoot.SetActive(true);
                dialogRoot.transform.SetAsLastSibling();
            }

            // Unity's null check is also true for destroyed objects, so a lost EventSystem or
            // module triggers a full rebuild of the takeover.
            if (dialogEventSystem == null || dialogInputModule == null)
            {
                EnsureEventSystem();
            }

            if (dialogEventSystem != null)
            {
                if (!dialogEventSystem.enabled) dialogEventSystem.enabled = true;
                EventSystem.current = dialogEventSystem;
            }

            if (dialogInputModule != null)
            {
                if (!dialogInputModule.enabled) dialogInputModule.enabled = true;
                if (dialogInputModule.actionsAsset == null) dialogInputModule.AssignDefaultActions();
            }

            if (dialogEventSystem != null && dialogYesButton != null)
            {
                GameObject selected = dialogEventSystem.currentSelectedGameObject;
                // Keeps any selection inside the dialog, such as the No button, and falls back to
                // Yes when focus is on nothing or on UI outside it.
                bool selectedInDialog = selected != null && dialogRoot != null && selected.transform.IsChildOf(dialogRoot.transform);

                if (!selectedInDialog)
                {
                    dialogEventSystem.SetSelectedGameObject(dialogYesButton.gameObject);
                }
            }
        }

        private IEnumerator RestoreDialogInteractionAfterFocus()
        {
            // Waits one frame and then until end of frame before reasserting, so the focus change
            // has settled first.
            yield return null;
            yield return new WaitForEndOfFrame();
            KeepDialogInteractive();
        }

        private void DisableCameraLook()
        {
            // Cleared before collecting, so only controllers found on this opening are re-enabled
            // later.
            disabledCameraControllers.Clear();
            DisableCameraControllers(FindObjectsOfType<TPSCameraController>());
            DisableCameraControllers(FindObjectsOfType<FPSCameraController>());
        }

        private void DisableCameraControllers<T>(T[] controllers) where T : Behaviour
        {
            if (controllers == null) return;

            // Only controllers that are currently enabled are turned off and recorded.
            foreach (T controller in controllers)
            {
                if (controller == null) continue;
                if (!controller.enabled) continue;

                controller.enabled = false;
                disabledCameraControllers.Add(controller);
            }
        }

        private void RestoreCameraLook()
        {
            for (int i = 0; i < disabledCameraControllers.Count; i++)
            {
                // Uses Unity's bool conversion to skip controllers destroyed while the dialog was
                // open.
                if (disabledCameraControllers[i]) disabledCameraControllers[i].enabled = true;
            }

            disabledCameraControllers.Clear();
        }

        private void BlockPlayerControls()
        {
            if (playerControlsBlocked) return;

            // The player is looked up by tag only on the first block and then cached. If no tagged
            // object has a JUCharacterController, nothing is blocked and the later restore is
            // skipped.
            if (playerCharacter == null)
            {
                GameObject playerObject = GameObject.FindGameObjectWithTag(playerTag);
                if (playerObject) playerCharacter = playerObject.GetComponent<JUCharacterController>();
            }

            if (playerCharacter == null) return;

            // Only these two flags are saved and written back in RestorePlayerControls. The aiming
            // and firing flags cleared below are not restored.
            previousDisableAllMove = playerCharacter.DisableAllMove;
            previousCanMove = playerCharacter.CanMove;
            playerCharacter.DisableLocomotion(0f, true);
            playerCharacter.IsAiming = false;
            playerCharacter.FiringMode = false;
            playerCharacter.FiringModeIK = false;

            playerControlsBlocked = true;
        }

        private void RestorePlayerControls()
        {
            if (!playerControlsBlocked) return;

            // Restore still clears the blocked flag if the character was destroyed meanwhile, so a
            // later opening can block again.
            if (playerCharacter)
            {
                playerCharacter.DisableAllMove = previousDisableAllMove;
                playerCharacter.CanMove = previousCanMove;
            }

            playerControlsBlocked = false;
        }

        private void BuildDialog()
        {
            // After the first build the widgets are reused, and only text and style are refreshed.
            if (dialogRoot != null)
            {
                ApplyDialogSettings();
                return;
            }

            Font font = ResolveFont();

            dialogRoot = new GameObject("JU Scene Transition Confirm Dialog");
            dialogRoot.transform.SetParent(targetCanvas.transform, false);
            RectTransform rootRect = dialogRoot.AddComponent<RectTransform>();
            rootRect.anchorMin = Vector2.zero;
            rootRect.anchorMax = Vector2.one;
            rootRect.offsetMin = Vector2.zero;
            rootRect.offsetMax = Vector2.zero;
            // The full-screen overlay image tints the scene and sits under the panel, covering the
            // rest of the canvas behind the dialog.
            dialogOverlayImage = dialogRoot.AddComponent<Image>();
            dialogOverlayImage.color = style.OverlayColor;

            GameObject panelObj = CreateUIObject("Panel", dialogRoot.transform);
            dialogPanelRect = (RectTransform)panelObj.transform;
            dialogPanelRect.anchorMin = new Vector2(0.5f, 0.5f);
            dialogPanelRect.anchorMax = new Vector2(0.5f, 0.5f);
            dialogPanelRect.pivot = new Vector2(0.5f, 0.5f);
            dialogPanelRect.anchoredPosition = Vector2.zero;
            dialogPanelRect.sizeDelta = style.PanelSize;
            dialogPanelImage = panelObj.AddComponent<Image>();
            dialogPanelImage.color = style.PanelColor;
            dialogPanelImage.sprite = style.PanelSprite;
            // Sliced mode is used only when a sprite is set, and plain Simple mode otherwise.
            // ApplyImageStyle applies the same rule later.
            dialogPanelImage.type = style.PanelSprite != null ? Image.Type.Sliced : Image.Type.Simple;

            dialogMessageText = CreateText("Message", panelObj.transform, text.Message, style.MessageFontSize, style.MessageColor, TextAnchor.MiddleCenter, font);
            RectTransform messageRect = (RectTransform)dialogMessageText.transform;
            // Message fills 8%–92% of the panel width and 45%–88% of its height, leaving the lower
            // part for the buttons.
            messageRect.anchorMin = new Vector2(0.08f, 0.45f);
            messageRect.anchorMax = new Vector2(0.92f, 0.88f);
            messageRect.offsetMin = Vector2.zero;
            messageRect.offsetMax = Vector2.zero;

            dialogYesButton = CreateButton("Yes Button", panelObj.transform, text.YesText, style.YesButtonColor, style.YesButtonSprite, font);
            dialogYesButtonText = dialogYesButton.GetComponentInChildren<Text>(true);
            RectTransform yesRect = (RectTransform)dialogYesButton.transform;
            yesRect.anchorMin = new Vector2(0.5f, 0.18f);
            yesRect.anchorMax = new Vector2(0.5f, 0.18f);
            // Yes is pivoted on its right edge and No on its left, both anchored at the panel
            // centre at 18% height. With ButtonSpacing 30, Yes ends at x = -15 and No starts at x
            // = 15, a 30-unit gap centred on the panel.
            yesRect.pivot = new Vector2(1f, 0.5f);
            yesRect.anchoredPosition = new Vector2(-style.ButtonSpacing * 0.5f, 0f);
            yesRect.sizeDelta = style.ButtonSize;
            dialogYesButton.onClick.AddListener(ConfirmTransition);

            dialogNoButton = CreateButton("No Button", panelObj.transform, text.NoText, style.NoButtonColor, style.NoButtonSprite, font);
            dialogNoButtonText = dialogNoButton.GetComponentInChildren<Text>(true);
            RectTransform noRect = (RectTransform)dialogNoButton.transform;
            noRect.anchorMin = new Vector2(0.5f, 0.18f);
            noRect.anchorMax = new Vector2(0.5f, 0.18f);
            noRect.pivot = new Vector2(0f, 0.5f);
            noRect.anchoredPosition = new Vector2(style.ButtonSpacing * 0.5f, 0f);
            noRect.sizeDelta = style.ButtonSize;
            dialogNoButton.onClick.AddListener(CancelTransition);

            // Records the settings hash now, so the first Update after opening does not rewrite
            // identical values.
            ApplyDialogSettings();
            // Built inactive; OpenDialog activates it after setting up the rest of the state.
            dialogRoot.SetActive(false);
        }

        private void ApplyDialogSettings()
        {
            // The text and style objects are serialized, but they are checked here in case they
            // are null.
            if (dialogRoot == null || style == null || text == null) return;

            int hash = CalculateDialogSettingsHash();
            // Skips all widget writes on frames where no hashed setting changed. SortingOrder is
            // not part of the hash and is applied by EnsureCanvas instead.
            if (hash == appliedDialogSettingsHash) return;

            Font font = ResolveFont();

            if (dialogOverlayImage != null) dialogOverlayImage.color = style.OverlayColor;
            if (dialogPanelRect != null) dialogPanelRect.sizeDelta = style.PanelSize;
            ApplyImageStyle(dialogPanelImage, style.PanelColor, style.PanelSprite);
            ApplyTextStyle(dialogMessageText, text.Message, style.MessageFontSize, style.MessageColor, font);
            ApplyButtonStyle(dialogYesButton, dialogYesButtonText, text.YesText, style.YesButtonColor, style.YesButtonSprite, font, true);
            ApplyButtonStyle(dialogNoButton, dialogNoButtonText, text.NoText, style.NoButtonColor, style.NoButtonSprite, font, false);

            appliedDialogSettingsHash = hash;
        }

        private int CalculateDialogSettingsHash()
        {
            // Standard multiply-by-31 combine. Starting at 17, a null Message contributes 0 and
            // gives 17*31+0 = 527 after the first step. Unchecked lets the products wrap on
            // overflow instead of throwing.
            unchecked
            {
                int hash = 17;
                hash = (hash * 31) + (text.Message != null ? text.Message.GetHashCode() : 0);
                hash = (hash * 31) + (text.YesText != null ? text.YesText.GetHashCode() : 0);
                hash = (hash * 31) + (text.NoText != null ? text.NoText.GetHashCode() : 0);
                hash = (hash * 31) + style.PanelSize.GetHashCode();
                hash = (hash * 31) + style.ButtonSize.GetHashCode();
                hash = (hash * 31) + style.ButtonSpacing.GetHashCode();
                hash = (hash * 31) + style.MessageFontSize;
                hash = (hash * 31) + style.ButtonFontSize;
                // Fonts and sprites are hashed by instance ID, so swapping in a different asset
                // changes the hash.
                hash = (hash * 31) + (style.Font != null ? style.Font.GetInstanceID() : 0);
                hash = (hash * 31) + style.OverlayColor.GetHashCode();
                hash = (hash * 31) + style.PanelColor.GetHashCode();
                hash = (hash * 31) + style.MessageColor.GetHashCode();
                hash = (hash * 31) + style.YesButtonColor.GetHashCode();
                hash = (hash * 31) + style.NoButtonColor.GetHashCode();
                hash = (hash * 31) + style.ButtonTextColor.GetHashCode();
                hash = (hash * 31) + (style.PanelSprite != null ? style.PanelSprite.GetInstanceID() : 0);
                hash = (hash * 31) + (style.YesButtonSprite != null ? style.YesButtonSprite.GetInstanceID() : 0);
                hash = (hash * 31) + (style.NoButtonSprite != null ? style.NoButtonSprite.GetInstanceID() : 0);
                return hash;
            }
        }

        private void ApplyButtonStyle(Button button, Text buttonText, string label, Color color, Sprite sprite, Font font, bool isYesButton)
        {
            if (button == null) return;

            RectTransform rect = button.transform as RectTransform;
            if (rect != null)
            {
                rect.sizeDelta = style.ButtonSize;
                // Recomputes the same mirrored offsets as BuildDialog: negative half-spacing for
                // Yes, positive for No.
                rect.anchoredPosition = new Vector2((isYesButton ? -1f : 1f) * style.ButtonSpacing * 0.5f, 0f);
            }

            // The button's target graphic is the Image created in CreateButton. The cast yields
            // null for other graphics, which ApplyImageStyle ignores.
            ApplyImageStyle(button.targetGraphic as Image, color, sprite);
            ApplyTextStyle(buttonText, label, style.ButtonFontSize, style.ButtonTextColor, font);
        }

        private static void ApplyImageStyle(Image image, Color color, Sprite sprite)
        {
            if (image == null) return;

            image.color = color;
            image.sprite = sprite;
            image.type = sprite != null ? Image.Type.Sliced : Image.Type.Simple;
        }

        private static void ApplyTextStyle(Text uiText, string value, int fontSize, Color color, Font font)
        {
            if (uiText == null) return;

            uiText.text = value;
            uiText.font = font;
            // Font size is clamped to at least 1, so 0 or a negative value from the inspector
            // becomes 1.
            uiText.fontSize = Mathf.Max(1, fontSize);
            uiText.resizeTextForBestFit = false;
            uiText.color = color;
        }

        private GameObject CreateUIObject(string objectName, Transform parent)
        {
            GameObject obj = new GameObject(objectName);
            // Passing false keeps local values, so the new object lays out relative to its UI
            // parent instead of keeping world coordinates.
            obj.transform.SetParent(parent, false);
            obj.AddComponent<RectTransform>();
            return obj;
        }

        private Text CreateText(string objectName, Transform parent, string value, int fontSize, Color color, TextAnchor alignment, Font font)
        {
            GameObject obj = CreateUIObject(objectName, parent);
            Text uiText = obj.AddComponent<Text>();
            uiText.text = value;
            uiText.font = font;
            uiText.fontSize = Mathf.Max(1, fontSize);
            uiText.resizeTextForBestFit = false;
            uiText.color = color;
            uiText.alignment = alignment;
            uiText.horizontalOverflow = HorizontalWrapMode.Wrap;
            uiText.verticalOverflow = VerticalWrapMode.Truncate;
            return uiText;
        }

        private Button CreateButton(string objectName, Transform parent, string label, Color color, Sprite sprite, Font font)
        {
            GameObject obj = CreateUIObject(objectName, parent);
            Image image = obj.AddComponent<Image>();
            image.color = color;
            image.sprite = sprite;
            image.type = sprite != null ? Image.Type.Sliced : Image.Type.Simple;

            Button button = obj.AddComponent<Button>();
            // Button tints multiply with the Image color, so white keeps the configured color,
            // highlight makes it slightly transparent and press darkens it.
            ColorBlock colors = button.colors;
            colors.normalColor = Color.white;
            colors.highlightedColor = new Color(1f, 1f, 1f, 0.86f);
            colors.pressedColor = new Color(0.75f, 0.75f, 0.75f, 1f);
            colors.selectedColor = Color.white;
            button.colors = colors;

            Text uiText = CreateText("Text", obj.transform, label, style.ButtonFontSize, style.ButtonTextColor, TextAnchor.MiddleCenter, font);
            RectTransform textRect = (RectTransform)uiText.transform;
            // The label stretches over the whole button rect and is centred in it.
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            textRect.offsetMin = Vector2.zero;
            textRect.offsetMax = Vector2.zero;

            return button;
        }

        private Font ResolveFont()
        {
            if (style.Font != null) return style.Font;

            Font builtinFont = null;
            // Falls back to Unity's built-in legacy runtime font, then to an OS Arial at size 16
            // if that resource is missing.
            builtinFont = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            if (builtinFont == null)
            {
                builtinFont = Font.CreateDynamicFontFromOSFont("Arial", 16);
            }
            return builtinFont;
        }

        private struct PendingSpawnData
        {
            public string SceneName;
            public string PlayerTag;
            public DestinationSpawnMode SpawnMode;
            public Vector3 Position;
            public Vector3 EulerAngles;
            public string SpawnPointName;
            public float Delay;
            public int SearchFrames;
        }

        /// <summary>
        /// Lives on its own DontDestroyOnLoad object, so it survives the load that replaces the
        /// scene holding the interactable. It destroys itself once it has placed the player or
        /// given up.
        /// </summary>
        private class PendingSpawnApplier : MonoBehaviour
        {
            private PendingSpawnData data;

            public static PendingSpawnApplier Create(PendingSpawnData spawnData)
            {
                GameObject obj = new GameObject("JU Pending Scene Spawn");
                // Must persist across the load, because the sceneLoaded callback fires after the
                // old scene is unloaded in Single mode.
                DontDestroyOnLoad(obj);

                PendingSpawnApplier applier = obj.AddComponent<PendingSpawnApplier>();
                applier.data = spawnData;
                SceneManager.sceneLoaded += applier.OnSceneLoaded;
                return applier;
            }

            public void Cancel()
            {
                // Returns if the applier object has already been destroyed, for example after it
                // finished placing the player.
                if (!this) return;

                SceneManager.sceneLoaded -= OnSceneLoaded;
                Destroy(gameObject);
            }

            private void OnDestroy()
            {
                // Unsubscribing again after an earlier removal is harmless for C# events, and it
                // ensures a destroyed applier is never called back.
                SceneManager.sceneLoaded -= OnSceneLoaded;
            }

            private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
            {
                // An empty stored name accepts the first scene loaded. Otherwise, loads of other
                // scenes are ignored and the handler stays subscribed.
                if (!string.IsNullOrEmpty(data.SceneName) && scene.name != data.SceneName) return;

                // Unsubscribed before the coroutine starts, so later additive loads of the same
                // scene do not start a second placement.
                SceneManager.sceneLoaded -= OnSceneLoaded;
                StartCoroutine(ApplySpawnRoutine());
            }

            private IEnumerator ApplySpawnRoutine()
            {
                if (data.Delay > 0f)
                {
                    yield return new WaitForSeconds(data.Delay);
                }

                // Tries once per frame. With SearchFrames 30 the player tag is searched on up to
                // 30 consecutive frames, after which the applier is destroyed and nothing is
                // moved.
                int attempts = Mathf.Max(1, data.SearchFrames);
                for (int i = 0; i < attempts; i++)
                {
                    GameObject player = FindPlayer();
                    if (player != null)
                    {
                        JUTitleStartSpawnPoint spawnPoint = FindObjectOfType<JUTitleStartSpawnPoint>(true);
                        // A title-start spawn point in the new scene, active or inactive, can take
                        // over placement. When its placement succeeds, the stored position is not
                        // applied.
                        if (spawnPoint != null && spawnPoint.TryApplyBattleReturnPlacement(player))
                        {
                            Destroy(gameObject);
                            yield break;
                        }

                        ApplySpawn(player);
                        Destroy(gameObject);
                        yield break;
                    }

                    yield return null;
                }

                Destroy(gameObject);
            }

            private GameObject FindPlayer()
            {
                if (!string.IsNullOrEmpty(data.PlayerTag))
                {
                    GameObject player = GameObject.FindGameObjectWithTag(data.PlayerTag);
                    if (player != null) return player;
                }

                return null;
            }

            private void ApplySpawn(GameObject player)
            {
                Vector3 position = data.Position;
                Quaternion rotation = Quaternion.Euler(data.EulerAngles);

                // NamedSpawnPoint overrides the stored values only if an active object with that
                // name exists. WorldPosition always uses the stored values.
                if (data.SpawnMode == DestinationSpawnMode.NamedSpawnPoint && !string.IsNullOrEmpty(data.SpawnPointName))
                {
                    GameObject spawnPoint = GameObject.Find(data.SpawnPointName);
                    if (spawnPoint != null)
                    {
                        position = spawnPoint.transform.position;
                        rotation = spawnPoint.transform.rotation;
                    }
                }

                CharacterController controller = player.GetComponent<CharacterController>();
                // An enabled CharacterController can overwrite a directly set position, so it is
                // switched off around the move.
                if (controller != null) controller.enabled = false;

                Rigidbody rb = player.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    // Velocities are zeroed so the body does not carry momentum from before the
                    // teleport.
                    rb.velocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                    rb.position = position;
                    rb.rotation = rotation;
                }

                player.transform.SetPositionAndRotation(position, rotation);
                // Pushes the new transform into the physics scene before the controller is
                // re-enabled and before any physics query.
                Physics.SyncTransforms();

                if (controller != null) controller.enabled = true;

                JUCameraController[] cameraControllers = FindObjectsOfType<JUCameraController>(true);
                for (int i = 0; i < cameraControllers.Length; i++)
                {
                    JUCameraController cameraController = cameraControllers[i];
                    if (cameraController == null) continue;

                    Transform target = cameraController.TargetToFollow;
                    // Snaps cameras that follow the player's hierarchy or have no target, so they
                    // do not visibly glide from their old spot to the new position.
                    if (target == null || target.root == player.transform.root)
                    {
                        cameraController.SnapCameraToFollowTarget();
                    }
                }
            }
        }
    }
}
