/*
 * Shows a text hint on a screen-space canvas while a qualifying collider is inside this trigger
 * and hides it when the last one leaves. Enter, stay and exit events add and remove colliders in a
 * shared set, and Update drops colliders that vanished without an exit. Show goes through
 * ResolveOrBuildUI, which either adopts the custom references or finds or creates a shared canvas
 * and builds the hint on it, and ApplyStyles pushes the inspector settings onto the result.
 * Visibility runs through a CanvasGroup whose alpha FadeTo eases in unscaled time, deactivating
 * the root after a fade-out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SELSAREL.Tutorial
{
    [AddComponentMenu("JU TPS/Tutorial/Tutorial Text Trigger")]
    [RequireComponent(typeof(Collider))]
    public class TutorialTextTrigger : MonoBehaviour
    {
        /// <summary>
        /// Canvas name shared by every trigger: an active canvas with this name is reused, and a
        /// created one gets it so later triggers find it.
        /// </summary>
        private const string TutorialCanvasName = "Tutorial Text Canvas";

        [System.Serializable]
        public class TargetSettings
        {
            /// <summary>
            /// An empty tag accepts any collider on the target layers.
            /// </summary>
            public string PlayerTag = "Player";
            /// <summary>
            /// All layers by default; IsValidTarget tests the collider's layer bit against this
            /// mask.
            /// </summary>
            public LayerMask TargetLayers = ~0;
            /// <summary>
            /// Lets a collider count when its root or any ancestor has the tag, not only when it
            /// carries the tag itself.
            /// </summary>
            public bool IncludeChildColliders = true;
        }

        [System.Serializable]
        public class MessageSettings
        {
            /// <summary>
            /// After the first showing, entries and stays no longer show the hint, and re-enabling
            /// the component does not show it either.
            /// </summary>
            public bool ShowOnlyOnce = false;
            [TextArea(2, 6)]
            public string Message = "「人類は負けやしない。俺たちがいる。EDFがいる。」";
            public bool HideWhenDisabled = true;
        }

        [System.Serializable]
        public class CanvasSettings
        {
            public Canvas TargetCanvas;
            /// <summary>
            /// When false and no named canvas is found, no hint is built and Show does nothing.
            /// </summary>
            public bool CreateCanvasIfMissing = true;
            /// <summary>
            /// Applied only to a canvas this component creates.
            /// </summary>
            public int SortingOrder = 450;
            public Vector2 ReferenceResolution = new Vector2(1920f, 1080f);
        }

        [System.Serializable]
        public class LayoutSettings
        {
            public Vector2 AnchoredPosition = Vector2.zero;
            public Vector2 AnchorMin = new Vector2(0.25f, 0.30f);
            public Vector2 AnchorMax = new Vector2(0.75f, 0.40f);
            public Vector2 Pivot = new Vector2(0.5f, 0.5f);
            public Vector2 SizeDelta = Vector2.zero;
            /// <summary>
            /// Inset of the text inside the box, read as left, top, right, bottom: the default
            /// keeps text 28 units from the sides and 16 from top and bottom.
            /// </summary>
            public Vector4 Padding = new Vector4(28f, 16f, 28f, 16f);
        }

        [System.Serializable]
        public class BackgroundSettings
        {
            public bool ShowBackground = true;
            public Sprite BackgroundSprite;
            public Image.Type BackgroundImageType = Image.Type.Sliced;
            public Color BackgroundColor = new Color(0f, 0f, 0f, 0.58f);
            public bool RaycastTarget = false;
        }

        [System.Serializable]
        public class TextStyleSettings
        {
            public Font Font;
            public int FontSize = 24;
            public FontStyle FontStyle = FontStyle.Bold;
            public TextAnchor Alignment = TextAnchor.MiddleCenter;
            public Color TextColor = Color.white;
            public bool BestFit = true;
            public int BestFitMinSize = 14;
            public int BestFitMaxSize = 28;
            public HorizontalWrapMode HorizontalOverflow = HorizontalWrapMode.Wrap;
            public VerticalWrapMode VerticalOverflow = VerticalWrapMode.Truncate;

            [Header("Outline")]
            public bool UseOutline = true;
            public Color OutlineColor = new Color(0f, 0f, 0f, 0.85f);
            public Vector2 OutlineDistance = new Vector2(2f, -2f);
        }

        [System.Serializable]
        public class TransitionSettings
        {
            public bool UseFade = true;
            /// <summary>
            /// Ignored when UseFade is off; the hint then snaps to its target alpha.
            /// </summary>
            [Min(0.01f)] public float FadeInDuration = 0.12f;
            [Min(0.01f)] public float FadeOutDuration = 0.16f;
        }

        [Header("Target")]
        [SerializeField] private TargetSettings target = new TargetSettings();

        [Header("Message")]
        [SerializeField] private MessageSettings message = new MessageSettings();

        [Header("Canvas")]
        [SerializeField] private CanvasSettings canvas = new CanvasSettings();

        [Header("Layout")]
        [SerializeField] private LayoutSettings layout = new LayoutSettings();

        [Header("Background")]
        [SerializeField] private BackgroundSettings background = new BackgroundSettings();

        [Header("Text Style")]
        [SerializeField] private TextStyleSettings textStyle = new TextStyleSettings();

        [Header("Transition")]
        [SerializeField] private TransitionSettings transition = new TransitionSettings();

        [Header("Audio")]
        [SerializeField] private AudioClip showSound;
        [SerializeField, Range(0f, 1f)] private float showSoundVolume = 1f;
        /// <summary>
        /// Optional; without it the show sound plays at this trigger's position through
        /// PlayClipAtPoint.
        /// </summary>
        [SerializeField] private AudioSource audioSource;

        [Header("Advanced References")]
        [SerializeField] private GameObject customRoot;
        [SerializeField] private Image customBackgroundImage;
        [SerializeField] private Text customMessageText;
        [SerializeField] private CanvasGroup customCanvasGroup;

        [Header("Events")]
        public UnityEngine.Events.UnityEvent OnMessageShown;
        public UnityEngine.Events.UnityEvent OnMessageHidden;

        /// <summary>
        /// Valid colliders currently inside; a target with several colliders keeps the hint up
        /// until all of them have left.
        /// </summary>
        private readonly HashSet<Collider> touchingTargets = new HashSet<Collider>();

        private GameObject generatedRoot;
        private Image backgroundImage;
        private Text messageText;
        private CanvasGroup canvasGroup;
        /// <summary>
        /// The running fade, kept so a new fade or an immediate hide can stop it first.
        /// </summary>
        private Coroutine fadeRoutine;
        private bool isShowing;
        /// <summary>
        /// Set on each successful Show and read only for ShowOnlyOnce.
        /// </summary>
        private bool hasShownOnce;

        private void Reset()
        {
            // Marks the required collider as a trigger when the component is added, so enter and
            // exit events fire.
            Collider triggerCollider = GetComponent<Collider>();
            if (triggerCollider != null)
            {
                triggerCollider.isTrigger = true;
            }
        }

        private void Awake()
        {
            // Repeated at runtime so the collider acts as a trigger even if it was left solid.
            Collider triggerCollider = GetComponent<Collider>();
            if (triggerCollider != null)
            {
                triggerCollider.isTrigger = true;
            }

            ResolveOrBuildUI();
            // The hint starts hidden and inactive however the custom root was left in the scene.
            HideImmediate();
        }

        private void OnEnable()
        {
            // Shows again for colliders still recorded, but never when the hint is meant to appear
            // only once.
            if (touchingTargets.Count > 0 && !message.ShowOnlyOnce)
            {
                Show();
            }
        }

        private void OnDisable()
        {
            // Exit events are not received while disabled, so the record is dropped rather than
            // left stale.
            touchingTargets.Clear();

            if (message.HideWhenDisabled)
            {
                HideImmediate();
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!IsValidTarget(other))
            {
                return;
            }

            touchingTargets.Add(other);

            // Another collider of a target already inside does not show the hint again.
            if (isShowing || (message.ShowOnlyOnce && hasShownOnce))
            {
                return;
            }

            Show();
        }

        private void OnTriggerStay(Collider other)
        {
            if (!IsValidTarget(other))
            {
                return;
            }

            // Records colliders that were already inside before their enter was seen, such as
            // after this component was re-enabled.
            if (!touchingTargets.Contains(other))
            {
                touchingTargets.Add(other);
            }

            // Re-shows the hint after a hide while a target is still inside, unless it is limited
            // to one showing that has already happened.
            if (!isShowing && (!message.ShowOnlyOnce || !hasShownOnce))
            {
                Show();
            }
        }

        /// <summary>
        /// A collider destroyed, disabled or deactivated inside the zone sends no exit, so it is
        /// dropped here; the hint hides when it was the last one.
        /// </summary>
        private void Update()
        {
            if (touchingTargets.RemoveWhere(c => c == null || !c.enabled || !c.gameObject.activeInHierarchy) > 0 && touchingTargets.Count == 0)
            {
                Hide();
            }
        }

        private void OnTriggerExit(Collider other)
        {
            // Only colliders that passed IsValidTarget were added, so exits of any others are
            // ignored here.
            if (!touchingTargets.Remove(other))
            {
                return;
            }

            if (touchingTargets.Count == 0)
            {
                Hide();
            }
        }

        public void SetMessage(string newMessage)
        {
            message.Message = newMessage;

            // The text updates at once if the UI exists; otherwise ApplyStyles writes the new
            // message when it is built.
            if (messageText != null)
            {
                messageText.text = message.Message;
            }
        }

        public void Show()
        {
            // Resolving on each Show re-finds or rebuilds the canvas if the previous one was
            // destroyed or disabled.
            ResolveOrBuildUI();

            if (generatedRoot == null && customRoot == null)
            {
                // With no custom root and no canvas to build on, nothing is shown and neither flag
                // is set.
                return;
            }

            hasShownOnce = true;
            isShowing = true;

            GameObject root = customRoot != null ? customRoot : generatedRoot;
            root.SetActive(true);

            ApplyStyles();

            PlayShowSound();
            // The fade starts from the current alpha, so showing during a fade-out reverses it
            // smoothly.
            FadeTo(1f, transition.FadeInDuration);
            OnMessageShown?.Invoke();
        }

        public void Hide()
        {
            isShowing = false;

            // Without fading or a CanvasGroup the hint disappears at once.
            if (transition.UseFade && canvasGroup != null)
            {
                FadeTo(0f, transition.FadeOutDuration, true);
            }
            else
            {
                HideImmediate();
            }

            OnMessageHidden?.Invoke();
        }

        public void HideImmediate()
        {
            if (fadeRoutine != null)
            {
                // Stopping the fade first keeps a running fade from changing the alpha or the root
                // after this hide.
                StopCoroutine(fadeRoutine);
                fadeRoutine = null;
            }

            if (canvasGroup != null)
            {
                canvasGroup.alpha = 0f;
                canvasGroup.blocksRaycasts = false;
                canvasGroup.interactable = false;
            }

            GameObject root = customRoot != null ? customRoot : generatedRoot;
            if (root != null)
            {
                root.SetActive(false);
            }

            isShowing = false;
        }

        private bool IsValidTarget(Collider other)
        {
            if (other == null)
            {
                return false;
            }

            // The bit for the collider's layer, e.g. 256 for layer 8, must be set in TargetLayers.
            int otherLayerMask = 1 << other.gameObject.layer;
            if ((target.TargetLayers.value & otherLayerMask) == 0)
            {
                return false;
            }

            if (string.IsNullOrEmpty(target.PlayerTag))
            {
                return true;
            }

            if (other.CompareTag(target.PlayerTag))
            {
                return true;
            }

            if (target.IncludeChildColliders)
            {
                // The root is checked first, then each ancestor from the direct parent upward; the
                // collider's own tag was already tested above.
                Transform otherRoot = other.transform.root;
                if (otherRoot != null && otherRoot.CompareTag(target.PlayerTag))
                {
                    return true;
                }

                Transform parent = other.transform.parent;
                while (parent != null)
                {
                    if (parent.CompareTag(target.PlayerTag))
                    {
                        return true;
                    }

                    parent = parent.parent;
                }
            }

            return false;
        }

        private void ResolveOrBuildUI()
        {
            if (customRoot != null)
            {
                generatedRoot = null;
                // Missing custom parts fall back to the first Image and Text under the root,
                // including inactive ones.
                backgroundImage = customBackgroundImage != null
                    ? customBackgroundImage
                    : customRoot.GetComponentInChildren<Image>(true);
                messageText = customMessageText != null
                    ? customMessageText
                    : customRoot.GetComponentInChildren<Text>(true);
                canvasGroup = customCanvasGroup != null
                    ? customCanvasGroup
                    : customRoot.GetComponent<CanvasGroup>();

                // A CanvasGroup is added when none exists, since showing, hiding and fading all
                // work through its alpha.
                if (canvasGroup == null)
                {
                    canvasGroup = customRoot.AddComponent<CanvasGroup>();
                }

                ApplyStyles();
                return;
            }

            EnsureCanvas();

            // With no canvas available, nothing is built and generatedRoot stays null.
            if (canvas.TargetCanvas == null)
            {
                return;
            }

            // The generated UI is built once per component. Later calls move it to the canvas in use
            // and restyle it.
            if (generatedRoot != null)
            {
                generatedRoot.transform.SetParent(canvas.TargetCanvas.transform, false);
                ApplyStyles();
                return;
            }

            // The root carries the CanvasGroup that fades it and the Image used as the background
            // box.
            generatedRoot = new GameObject(
                "Tutorial Text Message",
                typeof(RectTransform),
                typeof(CanvasGroup),
                typeof(Image));

            generatedRoot.transform.SetParent(canvas.TargetCanvas.transform, false);

            canvasGroup = generatedRoot.GetComponent<CanvasGroup>();
            backgroundImage = generatedRoot.GetComponent<Image>();

            GameObject textObject = new GameObject(
                "Message Text",
                typeof(RectTransform),
                typeof(Text));

            // The text is a child so Padding can inset it within the box.
            textObject.transform.SetParent(generatedRoot.transform, false);
            messageText = textObject.GetComponent<Text>();

            ApplyStyles();
        }

        private void EnsureCanvas()
        {
            // A canvas that exists but is inactive or disabled is replaced by a search or a new
            // canvas.
            if (canvas.TargetCanvas != null && canvas.TargetCanvas.isActiveAndEnabled)
            {
                return;
            }

            // Inspectorで何も指定していない場合、既存のTutorial Text Canvasを探す
            canvas.TargetCanvas = FindExistingTutorialCanvas();
            if (canvas.TargetCanvas != null)
            {
                return;
            }

            if (!canvas.CreateCanvasIfMissing)
            {
                return;
            }

            // 既存Canvasが無い場合のみ新規作成する。
            // 既にどこかに配置済みのTutorial Text Canvasがあれば、そのCanvasを使い回す。
            GameObject canvasObject = new GameObject(
                TutorialCanvasName,
                typeof(Canvas),
                typeof(CanvasScaler),
                typeof(GraphicRaycaster));

            canvas.TargetCanvas = canvasObject.GetComponent<Canvas>();
            canvas.TargetCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.TargetCanvas.overrideSorting = true;
            // Sorting order and reference resolution come from CanvasSettings; width and height
            // weigh equally when scaling.
            canvas.TargetCanvas.sortingOrder = canvas.SortingOrder;

            CanvasScaler scaler = canvasObject.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = canvas.ReferenceResolution;
            scaler.matchWidthOrHeight = 0.5f;
        }

        private static Canvas FindExistingTutorialCanvas()
        {
            Canvas[] canvases = FindObjectsOfType<Canvas>();
            for (int i = 0; i < canvases.Length; i++)
            {
                Canvas targetCanvas = canvases[i];
                // Inactive or disabled canvases are skipped; the first active one with the shared
                // name is returned.
                if (targetCanvas == null || !targetCanvas.isActiveAndEnabled)
                {
                    continue;
                }

                if (targetCanvas.gameObject.name == TutorialCanvasName)
                {
                    return targetCanvas;
                }
            }

            return null;
        }

        private void ApplyStyles()
        {
            GameObject root = customRoot != null ? customRoot : generatedRoot;

            // The root's rect takes anchors, pivot, position and size from LayoutSettings; the
            // defaults span the middle half of the screen width and 30% to 40% of its height.
            RectTransform rootRect = root != null ? root.transform as RectTransform : null;
            if (rootRect != null)
            {
                rootRect.anchorMin = layout.AnchorMin;
                rootRect.anchorMax = layout.AnchorMax;
                rootRect.pivot = layout.Pivot;
                rootRect.anchoredPosition = layout.AnchoredPosition;
                rootRect.sizeDelta = layout.SizeDelta;
            }

            if (backgroundImage != null)
            {
                backgroundImage.enabled = background.ShowBackground;
                backgroundImage.sprite = background.BackgroundSprite;
                backgroundImage.type = background.BackgroundImageType;
                backgroundImage.color = background.BackgroundColor;
                backgroundImage.raycastTarget = background.RaycastTarget;
            }

            if (messageText != null)
            {
                messageText.text = message.Message;
                // Without an assigned font the built-in legacy runtime font is used, so the text
                // still renders.
                messageText.font = textStyle.Font != null
                    ? textStyle.Font
                    : Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
                messageText.fontSize = textStyle.FontSize;
                messageText.fontStyle = textStyle.FontStyle;
                messageText.alignment = textStyle.Alignment;
                messageText.color = textStyle.TextColor;
                messageText.resizeTextForBestFit = textStyle.BestFit;
                messageText.resizeTextMinSize = textStyle.BestFitMinSize;
                messageText.resizeTextMaxSize = textStyle.BestFitMaxSize;
                messageText.horizontalOverflow = textStyle.HorizontalOverflow;
                messageText.verticalOverflow = textStyle.VerticalOverflow;
                messageText.raycastTarget = false;

                RectTransform textRect = messageText.rectTransform;
                // The text fills the box minus Padding: offsetMin takes left and bottom, offsetMax
                // the negated right and top.
                textRect.anchorMin = Vector2.zero;
                textRect.anchorMax = Vector2.one;
                textRect.offsetMin = new Vector2(layout.Padding.x, layout.Padding.w);
                textRect.offsetMax = new Vector2(-layout.Padding.z, -layout.Padding.y);

                // The Outline is added or reconfigured when enabled and removed when disabled, so
                // toggling the setting takes effect on the next restyle.
                Outline outline = messageText.GetComponent<Outline>();
                if (textStyle.UseOutline)
                {
                    if (outline == null)
                    {
                        outline = messageText.gameObject.AddComponent<Outline>();
                    }
                    outline.effectColor = textStyle.OutlineColor;
                    outline.effectDistance = textStyle.OutlineDistance;
                }
                else if (outline != null)
                {
                    Destroy(outline);
                }
            }
        }

        private void FadeTo(float targetAlpha, float duration, bool disableAfterFade = false)
        {
            if (canvasGroup == null)
            {
                return;
            }

            // A fade already running is stopped so two coroutines never drive the alpha at once.
            if (fadeRoutine != null)
            {
                StopCoroutine(fadeRoutine);
            }

            // With fading off the alpha is set at once, and a hide deactivates the root
            // immediately.
            if (!transition.UseFade)
            {
                canvasGroup.alpha = targetAlpha;

                if (disableAfterFade)
                {
                    GameObject root = customRoot != null ? customRoot : generatedRoot;
                    if (root != null)
                    {
                        root.SetActive(false);
                    }
                }

                return;
            }

            fadeRoutine = StartCoroutine(FadeRoutine(targetAlpha, duration, disableAfterFade));
        }

        private IEnumerator FadeRoutine(float targetAlpha, float duration, bool disableAfterFade)
        {
            // Starting from the current alpha lets an interrupted fade continue from there: from
            // 0.4 toward 1 over 0.12 s, the alpha is 0.7 after 0.06 s.
            float startAlpha = canvasGroup.alpha;
            float elapsed = 0f;

            while (elapsed < duration)
            {
                // Unscaled time keeps fades running while the game's time scale is 0.
                elapsed += Time.unscaledDeltaTime;
                float progress = Mathf.Clamp01(elapsed / duration);
                canvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, progress);
                yield return null;
            }

            // The exact target alpha is set after the loop, and the group then neither blocks
            // raycasts nor takes input.
            canvasGroup.alpha = targetAlpha;
            canvasGroup.blocksRaycasts = false;
            canvasGroup.interactable = false;

            if (disableAfterFade)
            {
                GameObject root = customRoot != null ? customRoot : generatedRoot;
                if (root != null)
                {
                    root.SetActive(false);
                }
            }

            // Cleared so later calls see that no fade is running.
            fadeRoutine = null;
        }

        private void PlayShowSound()
        {
            if (showSound == null)
            {
                return;
            }

            // The assigned source plays the clip as a one-shot, so sounds from repeated shows can
            // overlap.
            if (audioSource != null)
            {
                audioSource.PlayOneShot(showSound, showSoundVolume);
                return;
            }

            AudioSource.PlayClipAtPoint(showSound, transform.position, showSoundVolume);
        }
    }
}
