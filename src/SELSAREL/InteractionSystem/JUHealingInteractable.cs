/*
 * Runs a trigger-collider interactable that asks a yes/no question before healing the player.
 * Interact finds the player's health by override or tag, then opens a dialog that is built in code
 * on a found or newly created canvas. While the dialog is open, the component saves and then
 * suspends player movement input, camera controllers, other UI input modules, enemy AI (through a
 * pause scope) and damage to the target, and it keeps the cursor unlocked. Yes and No both end in
 * CloseDialog, the single exit that restores each saved state. Yes also adds health, plays a
 * sound, raises events and may destroy the object.
 */
using System.Collections.Generic;
using LANSATIA;
using SELSAREL;
using SELSAREL.CameraSystems;
using SELSAREL.InteractionSystem.Interactables;
using SELSAREL.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using UnityEngine.Events;

namespace SELSAREL.InteractionSystem
{
    /// <summary>
    /// Interactable healing gate that opens a yes/no dialog before restoring health.
    /// </summary>
    [AddComponentMenu("JU TPS/Interaction System/Interactables/JU Healing Interactable")]
    [RequireComponent(typeof(Collider))]
    public class JUHealingInteractable : JUInteractable
    {
        /// <summary>
        /// RestoreToFull adds exactly the missing health. AddAmount adds healthToAdd, capped at the
        /// missing health (see GetHealAmount).
        /// </summary>
        public enum HealMode
        {
            AddAmount,
            RestoreToFull
        }

        /// <summary>
        /// Applied when the dialog is first built and written again through SetDialogText each time
        /// it reopens.
        /// </summary>
        [System.Serializable]
        public class DialogTextSettings
        {
            [TextArea] public string Message = "体力を回復しますか？";
            public string YesText = "はい";
            public string NoText = "いいえ";
        }

        [System.Serializable]
        public class DialogStyleSettings
        {
            [Header("Font")]
            public Font Font;

            [Header("Sprites")]
            public Sprite PanelSprite;
            public Sprite YesButtonSprite;
            public Sprite NoButtonSprite;

            [Header("Canvas")]
            public int SortingOrder = 500;
            /// <summary>
            /// Used as sizeDelta under centre anchors; on the created canvas these units scale
            /// against a 1920x1080 reference.
            /// </summary>
            public Vector2 PanelSize = new Vector2(520f, 220f);
            public Vector2 ButtonSize = new Vector2(160f, 52f);
            /// <summary>
            /// Gap between the two buttons. Each button sits half the gap from the centre, pivoted
            /// on its inner edge, so 28 puts Yes's right edge at -14 and No's left edge at +14.
            /// </summary>
            public float ButtonSpacing = 28f;
            public int MessageFontSize = 24;
            public int ButtonFontSize = 20;

            [Header("Colors")]
            public Color OverlayColor = new Color(0f, 0f, 0f, 0.55f);
            public Color PanelColor = new Color(0.08f, 0.10f, 0.13f, 0.96f);
            public Color MessageColor = Color.white;
            /// <summary>
            /// The button's ColorBlock uses white for its normal state, so this colour shows
            /// unchanged until the button is hovered or pressed.
            /// </summary>
            public Color YesButtonColor = new Color(0.16f, 0.55f, 0.36f, 1f);
            public Color NoButtonColor = new Color(0.45f, 0.18f, 0.2f, 1f);
            public Color ButtonTextColor = Color.white;
        }

        /// <summary>
        /// Checked in both CanInteract and Interact; while false, a player at full health gets no
        /// prompt and cannot open the dialog.
        /// </summary>
        [SerializeField]
        private bool allowUseWhenHealthIsFull = false;

        [Header("Heal")]
        [SerializeField]
        private HealMode healMode = HealMode.RestoreToFull;

        /// <summary>
        /// Read only in AddAmount mode.
        /// </summary>
        [SerializeField, Min(0)]
        private float healthToAdd = 100f;

        /// <summary>
        /// Applies only when ConfirmHeal counts the use as consumed.
        /// </summary>
        [SerializeField]
        private bool destroyAfterHeal = true;

        [Header("Target")]
        [SerializeField]
        private GameObject playerOverride;
        [SerializeField]
        private string playerTag = "Player";
        /// <summary>
        /// When the heal amount is 0, this still counts the use as consumed, so the sound plays,
        /// OnHealed fires and destroyAfterHeal applies.
        /// </summary>
        [SerializeField]
        private bool consumeWhenHealthIsFull = false;

        [Header("Audio")]
        [SerializeField]
        private AudioClip healSound;
        /// <summary>
        /// When set, the clip plays as a one-shot here and playSoundAtObjectPosition is ignored.
        /// </summary>
        [SerializeField]
        private AudioSource audioSource;
        [SerializeField, Range(0f, 1f)]
        private float healSoundVolume = 1f;
        /// <summary>
        /// When false, the clip plays at the main camera, or at this object if no main camera
        /// exists.
        /// </summary>
        [SerializeField]
        private bool playSoundAtObjectPosition = true;

        [Header("Dialog")]
        [SerializeField]
        private Canvas targetCanvas;
        [SerializeField]
        private bool createCanvasIfMissing = true;
        /// <summary>
        /// Also disables active camera controllers and unlocks the mouse again every frame while
        /// the dialog is open.
        /// </summary>
        [SerializeField]
        private bool unlockCursorWhileDialog = true;
        [SerializeField]
        private bool disablePlayerControlWhileDialog = true;
        /// <summary>
        /// Each BeginPause in OpenDialog is paired with one EndPause in CloseDialog.
        /// </summary>
        [SerializeField]
        private bool pauseEnemyMovementWhileDialog = true;
        [SerializeField, Tooltip("Temporarily prevents damage from attacks already in progress while the healing dialog is open.")]
        private bool preventPlayerDamageWhileDialog = true;
        [SerializeField]
        private DialogTextSettings text = new DialogTextSettings();
        [SerializeField]
        private DialogStyleSettings style = new DialogStyleSettings();

        [Header("Events")]
        public UnityEvent OnDialogOpened;
        public UnityEvent OnDialogClosed;
        public UnityEvent OnHealed;
        public UnityEvent OnCanceled;

        /// <summary>
        /// Built once and then reused; CloseDialog hides it rather than destroying it.
        /// </summary>
        private GameObject dialogRoot;
        /// <summary>
        /// Set by Interact and read by ProtectTargetFromDamage and RestoreTargetDamageState, so the
        /// same object is made invincible and later restored.
        /// </summary>
        private IHealth targetHealth;
        private JUCharacterController targetController;
        /// <summary>
        /// These lists hold only what this component turned off, so restoring never enables a
        /// controller or module that was already disabled.
        /// </summary>
        private readonly List<Behaviour> disabledCameraControllers = new List<Behaviour>();
        private readonly List<BaseInputModule> disabledInputModules = new List<BaseInputModule>();
        private InputSystemUIInputModule dialogInputModule;
        private bool dialogInputModuleWasEnabled;
        /// <summary>
        /// When true, the Input System module was added here and is destroyed on restore; otherwise
        /// its earlier enabled state is put back.
        /// </summary>
        private bool createdDialogInputModule;
        private CursorLockMode previousCursorLock;
        private bool previousCursorVisible;
        private bool previousUseDefaultControllerInput;
        /// <summary>
        /// Marks that previousUseDefaultControllerInput holds a real value, so RestorePlayerControl
        /// does nothing when control was never locked.
        /// </summary>
        private bool hasPreviousControllerInputState;
        private bool previousTargetInvincibility;
        /// <summary>
        /// Set only when this opening changed invincibility, so a restore cannot overwrite a value
        /// it never touched.
        /// </summary>
        private bool changedTargetInvincibility;
        /// <summary>
        /// Guards against reopening, hides the prompt in CanInteract and makes CloseDialog safe to
        /// call twice.
        /// </summary>
        private bool dialogOpen;

        private void Reset()
        {
            // Runs when the component is added or reset in the editor, so the collider starts as a
            // trigger.
            InteractionEnabled = true;
            Collider col = GetComponent<Collider>();
            if (col)
                col.isTrigger = true;
        }

        protected override void Start()
        {
            base.Start();

            // Forced again at runtime in case the collider was set back to solid after Reset.
            Collider col = GetComponent<Collider>();
            if (col)
                col.isTrigger = true;
        }

        private void OnDisable()
        {
            // Without this, a disabled or destroyed component would leave player input, cursor,
            // cameras, invincibility and the AI pause in their dialog state.
            if (dialogOpen)
                CloseDialog();
        }

        /// <summary>
        /// The dialog lives under the shared canvas, so it goes with this component.
        /// </summary>
        private void OnDestroy()
        {
            if (dialogRoot != null)
                Destroy(dialogRoot);
        }

        private void Update()
        {
            // Repeating this each frame, not only once in OpenDialog, means any cursor lock made
            // meanwhile lasts at most one frame.
            if (dialogOpen && unlockCursorWhileDialog)
                JUCameraController.LockMouse(false, false);
        }

        public override bool CanInteract(JUInteractionSystem interactionSystem)
        {
            if (!InteractionEnabled || dialogOpen)
                return false;

            IHealth health = ResolveTargetHealth();
            if (health == null || health.IsDead)
                return false;

            // For example, Health 100 and MaxHealth 100 returns false unless full-health use is
            // allowed.
            if (!allowUseWhenHealthIsFull && health.Health >= health.MaxHealth)
                return false;

            return true;
        }

        public override void Interact()
        {
            if (dialogOpen)
                return;

            // The checks from CanInteract are repeated because the target may have changed since;
            // the resolved health is kept for ProtectTargetFromDamage.
            targetHealth = ResolveTargetHealth();
            if (targetHealth == null || targetHealth.IsDead)
                return;

            if (!allowUseWhenHealthIsFull && targetHealth.Health >= targetHealth.MaxHealth)
                return;

            OpenDialog();
        }

        private IHealth ResolveTargetHealth()
        {
            GameObject player = playerOverride;
            if (player == null && !string.IsNullOrEmpty(playerTag))
                player = GameObject.FindGameObjectWithTag(playerTag);

            if (player == null)
                return null;

            // Only the callers write the targetHealth field, so ConfirmHeal leaves the health that
            // RestoreTargetDamageState later uses untouched. The component itself is searched
            // first, then children, then parents.
            IHealth health = player.GetComponent<IHealth>();

            if (health == null)
                health = player.GetComponentInChildren<IHealth>();

            if (health == null)
                health = player.GetComponentInParent<IHealth>();

            return health;
        }

        private void OpenDialog()
        {
            // With no canvas found and createCanvasIfMissing false, this returns before any state
            // is changed, so nothing needs restoring.
            EnsureCanvas();
            if (targetCanvas == null)
                return;

            // The event system is prepared before the dialog exists so that its buttons can
            // receive input once it is shown.
            EnsureEventSystem();
            BuildDialog();

            dialogOpen = true;
            JUBlockingUIState.SetOpen(this, true);
            dialogRoot.SetActive(true);
            // Moving it to the last sibling draws it above every other child of a shared canvas.
            dialogRoot.transform.SetAsLastSibling();

            LockPlayerControl();
            ProtectTargetFromDamage();

            if (unlockCursorWhileDialog)
            {
                // The cursor state is captured before any unlocking so that CloseDialog can put it
                // back exactly.
                previousCursorLock = Cursor.lockState;
                previousCursorVisible = Cursor.visible;
                DisableCameraLook();
                JUCameraController.LockMouse(false, false);
            }

            if (pauseEnemyMovementWhileDialog)
                JUAIPauseScope.BeginPause();

            OnDialogOpened?.Invoke();
        }

        private void CloseDialog()
        {
            // Makes a second call a no-op, for example OnDisable running after ConfirmHeal has
            // already closed the dialog.
            if (!dialogOpen)
                return;

            if (dialogRoot != null)
                dialogRoot.SetActive(false);

            dialogOpen = false;
            JUBlockingUIState.SetOpen(this, false);
            // Undoes every change from OpenDialog; each restore checks its own saved flag or list,
            // so an option that was skipped at open is also skipped here.
            RestoreEventSystem();

            if (unlockCursorWhileDialog)
            {
                Cursor.lockState = previousCursorLock;
                Cursor.visible = previousCursorVisible;
                RestoreCameraLook();
            }

            RestorePlayerControl();
            RestoreTargetDamageState();

            if (pauseEnemyMovementWhileDialog)
                JUAIPauseScope.EndPause();

            OnDialogClosed?.Invoke();
        }

        private void ProtectTargetFromDamage()
        {
            // Cleared first so that a skipped or failed protection leaves nothing for
            // RestoreTargetDamageState to undo.
            changedTargetInvincibility = false;

            if (!preventPlayerDamageWhileDialog)
                return;

            if (targetHealth == null)
                targetHealth = ResolveTargetHealth();

            if (targetHealth == null)
                return;

            // The earlier value is kept so that a target that was already invincible stays
            // invincible after the dialog closes.
            previousTargetInvincibility = targetHealth.IsInvencible;
            targetHealth.IsInvencible = true;
            changedTargetInvincibility = true;
        }

        private void RestoreTargetDamageState()
        {
            if (!changedTargetInvincibility)
                return;

            if (targetHealth != null)
                targetHealth.IsInvencible = previousTargetInvincibility;

            changedTargetInvincibility = false;
        }

        private void LockPlayerControl()
        {
            if (!disablePlayerControlWhileDialog)
                return;

            // Resolved again on each opening, so a replaced player object is picked up.
            targetController = ResolveTargetController();
            if (targetController == null)
                return;

            previousUseDefaultControllerInput = targetController.UseDefaultControllerInput;
            hasPreviousControllerInputState = true;
            targetController.UseDefaultControllerInput = false;
            // Zeroing the move input stops the character from continuing with its last input while
            // default input is off.
            targetController.SetMoveInput(0f, 0f, 0f);
        }

        private void RestorePlayerControl()
        {
            if (!hasPreviousControllerInputState || targetController == null)
                return;

            targetController.UseDefaultControllerInput = previousUseDefaultControllerInput;
            targetController = null;
            hasPreviousControllerInputState = false;
        }

        private void DisableCameraLook()
        {
            disabledCameraControllers.Clear();
            // FindObjectsOfType returns only active objects, so inactive controllers are never
            // touched or re-enabled.
            DisableCameraControllers(FindObjectsOfType<TPSCameraController>());
            DisableCameraControllers(FindObjectsOfType<FPSCameraController>());
        }

        private void DisableCameraControllers<T>(T[] controllers) where T : Behaviour
        {
            if (controllers == null)
                return;

            foreach (T controller in controllers)
            {
                // Controllers that are already disabled are skipped so that closing the dialog
                // will not turn them on.
                if (controller == null || !controller.enabled)
                    continue;

                controller.enabled = false;
                disabledCameraControllers.Add(controller);
            }
        }

        private void RestoreCameraLook()
        {
            for (int i = 0; i < disabledCameraControllers.Count; i++)
            {
                // Unity's bool conversion skips controllers destroyed while the dialog was open.
                if (disabledCameraControllers[i])
                    disabledCameraControllers[i].enabled = true;
            }

            disabledCameraControllers.Clear();
        }

        private JUCharacterController ResolveTargetController()
        {
            GameObject player = playerOverride;
            if (player == null && !string.IsNullOrEmpty(playerTag))
                player = GameObject.FindGameObjectWithTag(playerTag);

            if (player == null)
                return null;

            // The same search order as ResolveTargetHealth: the object itself, then its children,
            // then its parents.
            JUCharacterController controller = player.GetComponent<JUCharacterController>();
            if (controller == null)
                controller = player.GetComponentInChildren<JUCharacterController>();
            if (controller == null)
                controller = player.GetComponentInParent<JUCharacterController>();

            return controller;
        }

        private void ConfirmHeal()
        {
            // If the target died while the dialog was open, the dialog closes without healing and
            // the object stays.
            IHealth health = ResolveTargetHealth();
            if (health == null || health.IsDead)
            {
                CloseDialog();
                return;
            }

            // For example, MaxHealth 100 and Health 70 adds 30. At full health the amount is 0:
            // nothing is added, and the use is consumed only when consumeWhenHealthIsFull is true.
            float amount = GetHealAmount(health);
            if (amount > 0f)
                health.AddHealth(new IHealth.AddedHealthInfo { HealthAdded = amount, Source = this });

            bool consumedInteraction = amount > 0f || consumeWhenHealthIsFull;
            if (consumedInteraction)
            {
                PlayHealSound();
                OnHealed?.Invoke();
            }

            // Closing before Destroy restores every saved state while the component is still live;
            // the OnDisable that follows finds dialogOpen false and does nothing.
            CloseDialog();

            if (consumedInteraction && destroyAfterHeal)
                Destroy(gameObject);
        }

        private void CancelHeal()
        {
            OnCanceled?.Invoke();
            CloseDialog();
        }

        private float GetHealAmount(IHealth health)
        {
            if (health == null)
                return 0f;

            // For example, MaxHealth 100 and Health 70 gives 30; if Health is above MaxHealth, the
            // negative difference clamps to 0.
            if (healMode == HealMode.RestoreToFull)
                return Mathf.Max(0f, health.MaxHealth - health.Health);

            // With 30 health missing, healthToAdd 100 gives 30 and healthToAdd 20 gives 20.
            return Mathf.Max(0f, Mathf.Min(healthToAdd, health.MaxHealth - health.Health));
        }

        private void PlayHealSound()
        {
            if (healSound == null)
                return;

            if (audioSource != null)
            {
                audioSource.PlayOneShot(healSound, healSoundVolume);
                return;
            }

            Vector3 soundPosition = playSoundAtObjectPosition ? transform.position : (Camera.main ? Camera.main.transform.position : transform.position);
            // PlayClipAtPoint plays through a temporary source at that position, so it still works
            // if this object is destroyed right after.
            AudioSource.PlayClipAtPoint(healSound, soundPosition, healSoundVolume);
        }

        private void EnsureCanvas()
        {
            if (targetCanvas == null)
            {
                // The name lookup lets several healing interactables share one canvas;
                // GameObject.Find sees only active objects.
                GameObject canvasObject = GameObject.Find("JU Healing Confirm Canvas");
                if (canvasObject != null)
                    targetCanvas = canvasObject.GetComponent<Canvas>();
            }

            if (targetCanvas == null)
            {
                if (!createCanvasIfMissing)
                    return;

                GameObject canvas = new GameObject("JU Healing Confirm Canvas");
                targetCanvas = canvas.AddComponent<Canvas>();
                targetCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
                targetCanvas.sortingOrder = style.SortingOrder;

                CanvasScaler scaler = canvas.AddComponent<CanvasScaler>();
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                // A match of 0.5 weighs screen width and height equally when scaling against the
                // 1920x1080 reference.
                scaler.referenceResolution = new Vector2(1920f, 1080f);
                scaler.matchWidthOrHeight = 0.5f;
            }

            // A GraphicRaycaster is needed so that the dialog's buttons receive pointer clicks.
            GraphicRaycaster raycaster = targetCanvas.GetComponent<GraphicRaycaster>();
            if (raycaster == null)
                raycaster = targetCanvas.gameObject.AddComponent<GraphicRaycaster>();
            raycaster.enabled = true;

            // This reapplies overlay mode and sort order to the found or created shared canvas on
            // each opening, leaving canvases with other names alone.
            if (targetCanvas.name == "JU Healing Confirm Canvas")
            {
                targetCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
                targetCanvas.sortingOrder = style.SortingOrder;
            }
        }

        private void EnsureEventSystem()
        {
            // Clearing leftovers from any earlier opening first keeps the saved module state from
            // mixing between openings.
            RestoreEventSystem();

            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null)
                eventSystem = FindObjectOfType<EventSystem>();

            if (eventSystem == null)
            {
                GameObject eventSystemObject = new GameObject("EventSystem");
                eventSystem = eventSystemObject.AddComponent<EventSystem>();
            }

            // Every other enabled input module is disabled, so the Input System module alone
            // drives the dialog's UI.
            dialogInputModule = eventSystem.GetComponent<InputSystemUIInputModule>();
            BaseInputModule[] existingModules = eventSystem.GetComponents<BaseInputModule>();
            foreach (BaseInputModule module in existingModules)
            {
                if (module == null || module == dialogInputModule || !module.enabled)
                    continue;

                module.enabled = false;
                disabledInputModules.Add(module);
            }

            if (dialogInputModule == null)
            {
                dialogInputModule = eventSystem.gameObject.AddComponent<InputSystemUIInputModule>();
                // A newly added module gets default UI actions so it can navigate and click
                // without setup.
                dialogInputModule.AssignDefaultActions();
                createdDialogInputModule = true;
                dialogInputModuleWasEnabled = false;
            }
            else
            {
                dialogInputModuleWasEnabled = dialogInputModule.enabled;
                dialogInputModule.enabled = true;
            }
        }

        private void RestoreEventSystem()
        {
            if (dialogInputModule != null)
            {
                // A module added by this component is removed; an existing one gets back its
                // earlier enabled state.
                if (createdDialogInputModule)
                    Destroy(dialogInputModule);
                else
                    dialogInputModule.enabled = dialogInputModuleWasEnabled;
            }

            for (int i = 0; i < disabledInputModules.Count; i++)
            {
                if (disabledInputModules[i] != null)
                    disabledInputModules[i].enabled = true;
            }

            disabledInputModules.Clear();
            dialogInputModule = null;
            dialogInputModuleWasEnabled = false;
            createdDialogInputModule = false;
        }

        private void BuildDialog()
        {
            // On reuse only the texts are refreshed; style changes made after the first build are
            // not applied.
            if (dialogRoot != null)
            {
                SetDialogText();
                return;
            }

            Font font = ResolveFont();

            dialogRoot = new GameObject("JU Healing Confirm Dialog");
            dialogRoot.transform.SetParent(targetCanvas.transform, false);
            dialogRoot.layer = targetCanvas.gameObject.layer;

            RectTransform dialogRect = dialogRoot.AddComponent<RectTransform>();
            // Zero offsets with 0..1 anchors stretch the root over the whole canvas.
            dialogRect.anchorMin = Vector2.zero;
            dialogRect.anchorMax = Vector2.one;
            dialogRect.offsetMin = Vector2.zero;
            dialogRect.offsetMax = Vector2.zero;

            Image overlay = dialogRoot.AddComponent<Image>();
            overlay.color = style.OverlayColor;

            GameObject panel = CreateUIObject("Panel", dialogRoot.transform);
            RectTransform panelRect = (RectTransform)panel.transform;
            panelRect.anchorMin = new Vector2(0.5f, 0.5f);
            panelRect.anchorMax = new Vector2(0.5f, 0.5f);
            panelRect.pivot = new Vector2(0.5f, 0.5f);
            panelRect.anchoredPosition = Vector2.zero;
            panelRect.sizeDelta = style.PanelSize;

            Image panelImage = panel.AddComponent<Image>();
            panelImage.color = style.PanelColor;
            panelImage.sprite = style.PanelSprite;
            // A sprite is drawn sliced so that its borders keep their size; without a sprite the
            // image is a plain coloured rectangle.
            panelImage.type = style.PanelSprite != null ? Image.Type.Sliced : Image.Type.Simple;

            Text message = CreateText("Message", panel.transform, text.Message, style.MessageFontSize, style.MessageColor, TextAnchor.MiddleCenter, font);
            RectTransform messageRect = (RectTransform)message.transform;
            // These are fractions of the panel; on a 520x220 panel the message spans x 41.6 to
            // 478.4 and y 99 to 193.6.
            messageRect.anchorMin = new Vector2(0.08f, 0.45f);
            messageRect.anchorMax = new Vector2(0.92f, 0.88f);
            messageRect.offsetMin = Vector2.zero;
            messageRect.offsetMax = Vector2.zero;

            Button yesButton = CreateButton("Yes Button", panel.transform, text.YesText, style.YesButtonColor, style.YesButtonSprite, font);
            RectTransform yesRect = (RectTransform)yesButton.transform;
            // Both buttons anchor at 18 percent of the panel's height, which is 39.6 units up on a
            // 220-high panel.
            yesRect.anchorMin = new Vector2(0.5f, 0.18f);
            yesRect.anchorMax = new Vector2(0.5f, 0.18f);
            yesRect.pivot = new Vector2(1f, 0.5f);
            yesRect.anchoredPosition = new Vector2(-style.ButtonSpacing * 0.5f, 0f);
            yesRect.sizeDelta = style.ButtonSize;
            // Listeners are added only here, and the dialog is built once, so each click runs its
            // handler a single time.
            yesButton.onClick.AddListener(ConfirmHeal);

            Button noButton = CreateButton("No Button", panel.transform, text.NoText, style.NoButtonColor, style.NoButtonSprite, font);
            RectTransform noRect = (RectTransform)noButton.transform;
            noRect.anchorMin = new Vector2(0.5f, 0.18f);
            noRect.anchorMax = new Vector2(0.5f, 0.18f);
            noRect.pivot = new Vector2(0f, 0.5f);
            noRect.anchoredPosition = new Vector2(style.ButtonSpacing * 0.5f, 0f);
            noRect.sizeDelta = style.ButtonSize;
            noButton.onClick.AddListener(CancelHeal);

            // The dialog stays hidden until OpenDialog activates it.
            dialogRoot.SetActive(false);
        }

        private void SetDialogText()
        {
            // The search includes inactive children and matches on the names given in BuildDialog
            // and CreateButton, so renaming those objects breaks the text refresh.
            Text[] texts = dialogRoot.GetComponentsInChildren<Text>(true);
            for (int i = 0; i < texts.Length; i++)
            {
                if (texts[i].name == "Message")
                    texts[i].text = text.Message;
                if (texts[i].name == "Text" && texts[i].transform.parent.name == "Yes Button")
                    texts[i].text = text.YesText;
                if (texts[i].name == "Text" && texts[i].transform.parent.name == "No Button")
                    texts[i].text = text.NoText;
            }
        }

        private GameObject CreateUIObject(string objectName, Transform parent)
        {
            GameObject obj = new GameObject(objectName);
            // Each object inherits its parent's layer so that the whole dialog renders and
            // raycasts with the canvas.
            obj.layer = parent.gameObject.layer;
            obj.transform.SetParent(parent, false);
            obj.AddComponent<RectTransform>();
            return obj;
        }

        private Text CreateText(string objectName, Transform parent, string value, int fontSize, Color color, TextAnchor alignment, Font font)
        {
            GameObject obj = CreateUIObject(objectName, parent);
            Text label = obj.AddComponent<Text>();
            label.text = value;
            label.font = font;
            label.fontSize = fontSize;
            label.color = color;
            label.alignment = alignment;
            // Text wraps horizontally and is cut off vertically, so long text cannot spill outside
            // its area.
            label.horizontalOverflow = HorizontalWrapMode.Wrap;
            label.verticalOverflow = VerticalWrapMode.Truncate;
            return label;
        }

        private Button CreateButton(string objectName, Transform parent, string label, Color color, Sprite sprite, Font font)
        {
            GameObject obj = CreateUIObject(objectName, parent);
            Image image = obj.AddComponent<Image>();
            image.color = color;
            image.sprite = sprite;
            image.type = sprite != null ? Image.Type.Sliced : Image.Type.Simple;

            Button button = obj.AddComponent<Button>();
            // ColorBlock tints multiply the Image colour; highlighted lowers alpha to 0.86 and
            // pressed darkens to 0.75.
            ColorBlock colors = button.colors;
            colors.normalColor = Color.white;
            colors.highlightedColor = new Color(1f, 1f, 1f, 0.86f);
            colors.pressedColor = new Color(0.75f, 0.75f, 0.75f, 1f);
            colors.selectedColor = Color.white;
            button.colors = colors;

            // The label is named "Text", the name SetDialogText uses together with the parent
            // button's name.
            Text text = CreateText("Text", obj.transform, label, style.ButtonFontSize, style.ButtonTextColor, TextAnchor.MiddleCenter, font);
            RectTransform textRect = (RectTransform)text.transform;
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            textRect.offsetMin = Vector2.zero;
            textRect.offsetMax = Vector2.zero;

            return button;
        }

        private Font ResolveFont()
        {
            if (style.Font != null)
                return style.Font;

            // The built-in legacy font comes first, then an OS Arial at size 16 if that resource
            // is missing.
            Font font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            if (font == null)
                font = Font.CreateDynamicFontFromOSFont("Arial", 16);
            return font;
        }
    }
}
