/*
 * Shows a full-screen ending image over a solid backdrop on a generated overlay canvas, then loads
 * the title scene on a click or tap. Awake builds the canvas and audio source, Start waits for the
 * loading screen to finish and then starts a shared unscaled timer, and LateUpdate advances that
 * timer each frame and reapplies every setting from it. The image alpha, its zoom back to normal
 * scale and the music volume are each eased from this one timer. Clicks count only once the timer
 * passes the minimum delay.
 */
using System.Collections;
using SELSAREL.GameSettings;
using SELSAREL.SceneManagement;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SELSAREL.TitleMenu
{
    // Plays the demo ending image, fades it in while it slowly settles from a
    // slight zoom, and waits for a mouse click or screen tap before returning to the title scene.
    [DisallowMultipleComponent]
    [AddComponentMenu("JU TPS/Title Menu/JU Demo Ending Screen")]
    public sealed class JUDemoEndingScreen : MonoBehaviour
    {
        /// <summary>
        /// Name of the generated canvas child; BuildVisuals looks it up to destroy an earlier copy
        /// before building a new one.
        /// </summary>
        private const string GeneratedRootName = "[Generated Demo Ending UI]";

        [Header("Destination")]
        [SerializeField] private string titleSceneName = "TitleScene";
        [Tooltip("画像の表示開始から、画面クリックを受け付けない実時間です。")]
        [SerializeField, Min(0f)] private float minimumClickDelay = 5f;

        [Header("Background")]
        [SerializeField] private Sprite backgroundSprite;
        [SerializeField] private int sortingOrder = 100;
        [SerializeField] private bool preserveBackgroundAspect = false;
        [SerializeField] private Color backdropColor = Color.black;
        [SerializeField] private Color backgroundTint = Color.white;

        [Header("Canvas")]
        [SerializeField] private Vector2 referenceResolution = new Vector2(1920f, 1080f);
        [SerializeField, Range(0f, 1f)] private float screenMatch = 0.5f;

        [Header("Image Intro Animation")]
        [SerializeField] private bool useIntroAnimation = true;
        [SerializeField, Min(0.01f)] private float fadeDuration = 1.5f;
        /// <summary>
        /// Scale the image starts from; it eases down to 1 over zoomDuration, and values below 1
        /// are treated as 1.
        /// </summary>
        [SerializeField, Min(1f)] private float startScale = 1.035f;
        [SerializeField, Min(0.01f)] private float zoomDuration = 2.4f;

        [Header("BGM")]
        [SerializeField] private AudioClip bgm;
        [SerializeField, Range(0f, 1f)] private float bgmVolume = 1f;
        [SerializeField] private bool loopBgm = true;
        [SerializeField, Min(0.01f)] private float bgmFadeDuration = 1f;

        private Canvas generatedCanvas;
        private CanvasScaler generatedCanvasScaler;
        private Image backdropImage;
        private Image backgroundImage;
        private AudioSource bgmAudioSource;
        /// <summary>
        /// Set once the loading screen is gone; until then fade, zoom and music volume stay at zero
        /// and no music plays.
        /// </summary>
        private bool presentationStarted;
        /// <summary>
        /// Guards against starting the scene load twice from repeated clicks.
        /// </summary>
        private bool transitioning;
        /// <summary>
        /// Unscaled seconds since the presentation started; drives every fade, the zoom and the
        /// click delay.
        /// </summary>
        private float presentationElapsed;

        private void Awake()
        {
            // Restores normal time and a free, visible cursor so the click that leaves this screen
            // can be made.
            Time.timeScale = 1f;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            // The generated objects and audio source must exist before ApplyRuntimeSettings, which
            // only writes to those already present.
            BuildVisuals();
            EnsureBgmSource();
            ApplyRuntimeSettings();
        }

        private IEnumerator Start()
        {
            // Holds the presentation back while the loading screen is up, so the timer starts at 0
            // only once the image can actually be seen.
            while (JULoadingScreen.IsLoading)
            {
                yield return null;
            }

            presentationElapsed = 0f;
            presentationStarted = true;
            ApplyRuntimeSettings();
            UpdateBgm();
        }

        private void LateUpdate()
        {
            if (!presentationStarted)
            {
                // Before the start the settings still apply each frame, which keeps the image at
                // alpha 0 and full start scale and the music silent.
                ApplyRuntimeSettings();
                UpdateBgm();
                return;
            }

            // Each frame adds at most 0.1 s, so a 2 s hitch advances the animations and the click
            // delay by only 0.1 s instead of skipping them.
            presentationElapsed += Mathf.Min(Time.unscaledDeltaTime, 0.1f);
            ApplyRuntimeSettings();
            UpdateBgm();

            // With the default 5 s delay, clicks before presentationElapsed reaches 5 are ignored;
            // a negative delay counts as 0.
            if (transitioning ||
                presentationElapsed < Mathf.Max(0f, minimumClickDelay) ||
                !WasScreenClicked())
            {
                return;
            }

            transitioning = true;
            // If the load request is refused, the flag is cleared so a later click can try again.
            if (!JULoadingScreen.LoadScene(titleSceneName, LoadSceneMode.Single, null, null))
            {
                transitioning = false;
            }
        }

        private void BuildVisuals()
        {
            Transform existingRoot = transform.Find(GeneratedRootName);
            if (existingRoot)
            {
                Destroy(existingRoot.gameObject);
            }

            GameObject canvasObject = new GameObject(
                GeneratedRootName,
                typeof(RectTransform),
                typeof(Canvas),
                typeof(CanvasScaler),
                typeof(GraphicRaycaster));
            canvasObject.transform.SetParent(transform, false);

            generatedCanvas = canvasObject.GetComponent<Canvas>();
            generatedCanvas.renderMode = RenderMode.ScreenSpaceOverlay;

            generatedCanvasScaler = canvasObject.GetComponent<CanvasScaler>();
            generatedCanvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;

            // The backdrop is created first so the background image, a later sibling, draws on top
            // of it.
            backdropImage = CreateImage("Backdrop", canvasObject.transform);
            Stretch(backdropImage.rectTransform);

            backgroundImage = CreateImage("Background", canvasObject.transform);
            Stretch(backgroundImage.rectTransform);
        }

        private void EnsureBgmSource()
        {
            bgmAudioSource = GetComponent<AudioSource>();
            if (!bgmAudioSource)
            {
                bgmAudioSource = gameObject.AddComponent<AudioSource>();
            }

            // A reused or added source must not start by itself or play positionally; UpdateBgm
            // decides when it plays.
            bgmAudioSource.playOnAwake = false;
            bgmAudioSource.spatialBlend = 0f;
        }

        private void ApplyRuntimeSettings()
        {
            if (generatedCanvas)
            {
                generatedCanvas.sortingOrder = sortingOrder;
            }

            if (generatedCanvasScaler)
            {
                generatedCanvasScaler.referenceResolution = referenceResolution;
                generatedCanvasScaler.matchWidthOrHeight = screenMatch;
            }

            if (backdropImage)
            {
                backdropImage.color = backdropColor;
            }

            if (!backgroundImage)
            {
                return;
            }

            float fade = GetFadeAmount();
            backgroundImage.sprite = backgroundSprite;
            // An unset sprite disables the image, so it draws nothing rather than a plain
            // rectangle in the tint colour.
            backgroundImage.enabled = backgroundSprite;
            backgroundImage.preserveAspect = preserveBackgroundAspect;
            // Only the tint's alpha is faded; a tint alpha of 1 at fade 0.5 gives alpha 0.5.
            backgroundImage.color = new Color(
                backgroundTint.r,
                backgroundTint.g,
                backgroundTint.b,
                backgroundTint.a * fade);

            float zoom = GetZoomAmount();
            // With startScale 1.035 the scale is 1.035 at zoom 0, 1.0175 at zoom 0.5 and 1 at zoom
            // 1.
            float currentScale = Mathf.Lerp(Mathf.Max(1f, startScale), 1f, zoom);
            backgroundImage.rectTransform.localScale = new Vector3(
                currentScale,
                currentScale,
                1f);
        }

        private void UpdateBgm()
        {
            if (!bgmAudioSource)
            {
                return;
            }

            bgmAudioSource.loop = loopBgm;
            // The player's BGM setting applied to this component's volume, then faded in over
            // bgmFadeDuration from the start.
            bgmAudioSource.volume = JUGameSettings.GetBgmPlaybackVolume(bgmVolume) * GetBgmFadeAmount();

            // A changed clip is stopped and reassigned; the check below then starts it again if
            // playback is due.
            if (bgmAudioSource.clip != bgm)
            {
                bgmAudioSource.Stop();
                bgmAudioSource.clip = bgm;
            }

            bool shouldPlayBgm = presentationStarted && bgm;
            if (shouldPlayBgm && !bgmAudioSource.isPlaying)
            {
                bgmAudioSource.Play();
            }
            else if (!shouldPlayBgm && bgmAudioSource.isPlaying)
            {
                bgmAudioSource.Stop();
            }
        }

        private float GetFadeAmount()
        {
            if (!presentationStarted)
            {
                return 0f;
            }

            // Without the intro animation the image shows at full alpha as soon as the
            // presentation starts.
            return useIntroAnimation
                ? SmoothProgress(presentationElapsed, fadeDuration)
                : 1f;
        }

        private float GetZoomAmount()
        {
            if (!presentationStarted)
            {
                return 0f;
            }

            return useIntroAnimation
                ? SmoothProgress(presentationElapsed, zoomDuration)
                : 1f;
        }

        private float GetBgmFadeAmount()
        {
            return presentationStarted ? SmoothProgress(presentationElapsed, bgmFadeDuration) : 0f;
        }

        private static float SmoothProgress(float elapsed, float duration)
        {
            // Smoothstep on the clamped ratio: with duration 1.5 at elapsed 0.375, progress is
            // 0.25 and the result 0.0625 × 2.5 = 0.156; the 0.01 floor avoids dividing by zero.
            float progress = Mathf.Clamp01(elapsed / Mathf.Max(0.01f, duration));
            return progress * progress * (3f - 2f * progress);
        }

        private static bool WasScreenClicked()
        {
            // Either device counts; the null checks skip a device that is not present, and only
            // the frame of the press counts, not a held button.
            return (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame) ||
                   (Touchscreen.current != null && Touchscreen.current.primaryTouch.press.wasPressedThisFrame);
        }

        private static Image CreateImage(string objectName, Transform parent)
        {
            GameObject imageObject = new GameObject(objectName, typeof(RectTransform), typeof(Image));
            imageObject.transform.SetParent(parent, false);

            Image image = imageObject.GetComponent<Image>();
            image.raycastTarget = false;
            return image;
        }

        private static void Stretch(RectTransform rect)
        {
            // Anchors at both corners with zero offsets make the rect fill its parent, here the
            // whole screen canvas.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
        }
    }
}
