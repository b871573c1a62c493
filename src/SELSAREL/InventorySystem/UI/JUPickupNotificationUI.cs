/*
 * Shows on-screen feedback when the player picks something up: a stack of item cards that slide
 * into place and fade out, and one currency panel that shows the running total and the latest
 * gain. Callers use the static Notify methods, which find or create a single scene instance, and
 * that instance builds its canvas, panels and audio source on demand when auto-creation is on.
 * Update drives everything each frame: it reapplies the currency layout, ages, fades and
 * repositions the item cards, and counts down the currency panel. All timing uses unscaled time,
 * so notifications keep animating while Time.timeScale is zero.
 */
using System;
using System.Collections.Generic;
using SELSAREL.ItemSystem;
using UnityEngine;
using UnityEngine.UI;

namespace SELSAREL.InventorySystem.UI
{
    [AddComponentMenu("JU TPS/Inventory System/Pickup Notification UI")]
    public class JUPickupNotificationUI : MonoBehaviour
    {
        /// <summary>
        /// The single live instance, set in Awake or by GetOrCreateInstance and cleared in
        /// OnDestroy so that a later call can find or create a new one.
        /// </summary>
        private static JUPickupNotificationUI instance;

        [Header("Behaviour")]
        [SerializeField] private bool autoCreateUI = true;
        /// <summary>
        /// Caps the stack; once a new card pushes the count past this, the oldest cards are
        /// destroyed at once rather than faded.
        /// </summary>
        [Min(1)] [SerializeField] private int maxVisibleNotifications = 5;
        /// <summary>
        /// Seconds an item card stays fully opaque before fading; the value is copied into each
        /// card when it is created, so changing it later does not affect cards already shown.
        /// </summary>
        [Min(0.1f)] [SerializeField] private float notificationDuration = 3.0f;
        /// <summary>
        /// Shared by item cards (copied per card) and by the currency panel, which reads it live
        /// for its fade-out.
        /// </summary>
        [Min(0.05f)] [SerializeField] private float fadeDuration = 0.35f;
        [SerializeField] private bool dontDestroyOnLoad = false;
        /// <summary>
        /// Rate of the exponential slide toward each card's stack slot; higher values settle
        /// faster.
        /// </summary>
        [Min(1.0f)] [SerializeField] private float stackMoveSpeed = 18.0f;

        [Header("References")]
        [SerializeField] private Canvas canvas;
        [SerializeField] private RectTransform notificationRoot;
        [SerializeField] private AudioSource audioSource;

        [Header("Layout")]
        [SerializeField] private Vector2 referenceResolution = new Vector2(1920f, 1080f);
        [SerializeField] private Vector2 notificationAnchor = new Vector2(1f, 1f);
        [SerializeField] private Vector2 notificationPivot = new Vector2(1f, 1f);
        /// <summary>
        /// Anchored position of the top slot (index 0); lower slots are offset downward by card
        /// height plus spacing.
        /// </summary>
        [SerializeField] private Vector2 notificationStartPosition = new Vector2(-48f, -170f);
        [SerializeField] private Vector2 notificationSize = new Vector2(440f, 72f);
        [Min(0f)] [SerializeField] private float notificationSpacing = 10f;
        [SerializeField] private Vector2 currencyAnchor = new Vector2(1f, 1f);
        [SerializeField] private Vector2 currencyPivot = new Vector2(1f, 1f);
        [SerializeField] private Vector2 currencyPosition = new Vector2(-48f, -92f);
        [SerializeField] private Vector2 currencySize = new Vector2(360f, 56f);
        [Tooltip("拾った通貨の増加数値（+600など）だけを現在位置から移動します。Xは右方向、Yは上方向がプラスです。")]
        [SerializeField] private Vector2 currencyDeltaPosition = Vector2.zero;
        [Min(0.1f)] [SerializeField] private float currencyDuration = 2.8f;

        [Header("Text")]
        [SerializeField] private Font font;
        [SerializeField] private string[] fallbackFontNames = { "Yu Gothic UI", "Meiryo", "MS Gothic" };
        [SerializeField] private int itemNameFontSize = 19;
        [SerializeField] private int itemAmountFontSize = 19;
        [SerializeField] private int currencyFontSize = 18;
        [SerializeField] private int currencyDeltaFontSize = 20;
        [SerializeField] private string currencyLabel = "所持通貨";
        [SerializeField] private string currencyMark = "◆";

        [Header("Sprites")]
        [SerializeField] private Sprite itemBackgroundSprite;
        [SerializeField] private Sprite iconFallbackSprite;
        [SerializeField] private Sprite currencyBackgroundSprite;

        [Header("Colors")]
        [SerializeField] private Color itemBackgroundColor = new Color(0.012f, 0.02f, 0.028f, 0.94f);
        [SerializeField] private Color itemBorderColor = new Color(0.24f, 0.34f, 0.40f, 0.82f);
        [SerializeField] private Color itemNameColor = Color.white;
        [SerializeField] private Color itemAmountColor = new Color(0.92f, 0.97f, 1.0f, 1.0f);
        [SerializeField] private Color iconBackgroundColor = new Color(0.08f, 0.10f, 0.12f, 0.96f);
        [SerializeField] private Color itemAccentColor = new Color(0.12f, 0.75f, 1.0f, 1.0f);
        [Min(0f)] [SerializeField] private float itemBorderThickness = 1f;
        [Min(0f)] [SerializeField] private float itemAccentWidth = 6f;
        [SerializeField] private Color currencyBackgroundColor = new Color(0.04f, 0.04f, 0.035f, 0.82f);
        [SerializeField] private Color currencyTextColor = Color.white;
        [SerializeField] private Color currencyDeltaColor = new Color(1.0f, 0.78f, 0.18f, 1.0f);

        [Header("Audio")]
        [Tooltip("通常アイテムを拾ったときの標準音です。")]
        [SerializeField] private AudioClip defaultItemPickupSound;
        [Tooltip("弾薬を拾ったときの標準音です。個別のPickup Soundが指定されている場合は個別設定を優先します。")]
        [SerializeField] private AudioClip ammoPickupSound;
        [Tooltip("お金を拾ったときの標準音です。個別のPickup Soundが指定されている場合は個別設定を優先します。")]
        [SerializeField] private AudioClip currencyPickupSound;
        /// <summary>
        /// Checked in list order after an explicit clip; the first entry that matches wins.
        /// </summary>
        [SerializeField] private List<PickupSoundOverride> soundOverrides = new List<PickupSoundOverride>();

        /// <summary>
        /// Ordered newest first, because new cards are inserted at index 0; a card's index is its
        /// stack slot.
        /// </summary>
        private readonly List<NotificationView> notifications = new List<NotificationView>();
        private RectTransform currencyPanel;
        private CanvasGroup currencyGroup;
        private Text currencyText;
        private Text currencyDeltaText;
        /// <summary>
        /// Unscaled time at which the currency panel hides; each currency pickup pushes it forward.
        /// </summary>
        private float currencyHideTime;
        /// <summary>
        /// Font resolved from the OS font list or the built-in font, cached so later text reuses it
        /// whatever size it asks for.
        /// </summary>
        private Font runtimeFont;

        [Serializable]
        public class PickupSoundOverride
        {
            public JUItem Item;
            public string ItemName;
            public AudioClip Clip;
        }

        private class NotificationView
        {
            public RectTransform Rect;
            public CanvasGroup Group;
            public float CreatedTime;
            public float Duration;
            public float FadeDuration;
        }

        /// <summary>
        /// Keeps only the first instance; any later component destroys its whole GameObject, so an
        /// object that holds other components should not carry a duplicate.
        /// </summary>
        private void Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;
            if (dontDestroyOnLoad)
            {
                DontDestroyOnLoad(gameObject);
            }

            EnsureUI();
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        private void Update()
        {
            ApplyCurrencyLayoutSettings();
            UpdateNotifications();
            UpdateCurrencyPanel();
        }

        /// <summary>
        /// Finds or creates the shared instance, then forwards to ShowItemPickup; the inventory
        /// argument is not passed on.
        /// </summary>
        public static void NotifyItemPickup(JUInventory inventory, JUItem item, string displayName, Sprite icon, int amount, AudioClip pickupSound, bool isAmmo = false)
        {
            JUPickupNotificationUI panel = GetOrCreateInstance();
            if (panel == null)
            {
                return;
            }

            panel.ShowItemPickup(item, displayName, icon, amount, pickupSound, isAmmo);
        }

        public static void NotifyCurrencyPickup(JUInventory inventory, int amount, int totalCurrency, AudioClip pickupSound)
        {
            JUPickupNotificationUI panel = GetOrCreateInstance();
            if (panel == null)
            {
                return;
            }

            panel.ShowCurrencyPickup(amount, totalCurrency, pickupSound);
        }

        /// <summary>
        /// Builds one card and puts it at the top of the stack. Without a notification root, which
        /// is the case when autoCreateUI is off and none is assigned, it returns without showing a
        /// card or playing a sound. Empty names become "Item", amounts below 1 become 1, and a null
        /// icon falls back to the item's own icon.
        /// </summary>
        public void ShowItemPickup(JUItem item, string displayName, Sprite icon, int amount, AudioClip pickupSound = null, bool isAmmo = false)
        {
            EnsureUI();
            if (notificationRoot == null)
            {
                return;
            }

            displayName = string.IsNullOrEmpty(displayName) ? "Item" : displayName;
            amount = Mathf.Max(1, amount);
            Sprite displayIcon = icon != null ? icon : item != null ? item.ItemIcon : null;
            NotificationView view = CreateNotification(displayName, displayIcon, amount);
            notifications.Insert(0, view);

            // Trims from the end of the list, which holds the oldest cards.
            while (notifications.Count > maxVisibleNotifications)
            {
                RemoveNotification(notifications[notifications.Count - 1]);
            }

            // The ammo clip is used only when isAmmo is set and that clip exists; otherwise the
            // default item clip is the last resort after explicit clips and overrides.
            AudioClip fallback = isAmmo && ammoPickupSound != null ? ammoPickupSound : defaultItemPickupSound;
            PlaySound(ResolvePickupSound(item, displayName, pickupSound, fallback));
        }

        /// <summary>
        /// Shows or refreshes the single currency panel. A second pickup during display overwrites
        /// both texts and restarts the timer, so the delta shows only the latest amount, not a sum.
        /// N0 formats with group separators of the current culture, e.g. 12345 becomes "12,345"
        /// under an English culture.
        /// </summary>
        public void ShowCurrencyPickup(int amount, int totalCurrency, AudioClip pickupSound = null)
        {
            EnsureUI();
            if (currencyPanel == null || currencyGroup == null)
            {
                return;
            }

            amount = Mathf.Max(1, amount);
            currencyText.text = string.Format("{0} {1} {2:N0}", currencyLabel, currencyMark, totalCurrency);
            currencyDeltaText.text = string.Format("+{0:N0}", amount);
            // Opacity goes back to full at once, which cancels any fade still running from an
            // earlier pickup.
            currencyGroup.alpha = 1f;
            currencyPanel.gameObject.SetActive(true);
            currencyHideTime = Time.unscaledTime + currencyDuration;
            PlaySound(pickupSound != null ? pickupSound : currencyPickupSound);
        }

        /// <summary>
        /// Looks in three places in order: the cached static, any instance in the loaded scenes,
        /// and finally a new GameObject whose added component runs Awake and so builds its UI right
        /// away.
        /// </summary>
        private static JUPickupNotificationUI GetOrCreateInstance()
        {
            if (instance != null)
            {
                return instance;
            }

            instance = FindObjectOfType<JUPickupNotificationUI>();
            if (instance != null)
            {
                return instance;
            }

            GameObject go = new GameObject("JU Pickup Notification UI");
            instance = go.AddComponent<JUPickupNotificationUI>();
            return instance;
        }

        /// <summary>
        /// Creates only the pieces that are missing, so assigned references are kept and repeated
        /// calls are cheap. Nothing is created when autoCreateUI is off, and callers then check for
        /// null parts themselves.
        /// </summary>
        private void EnsureUI()
        {
            if (!autoCreateUI)
            {
                return;
            }

            if (canvas == null)
            {
                GameObject canvasGo = new GameObject("Pickup Notification Canvas");
                canvasGo.transform.SetParent(transform, false);
                canvas = canvasGo.AddComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                // A high sorting order draws this overlay above overlay canvases with lower
                // orders.
                canvas.sortingOrder = 600;

                CanvasScaler scaler = canvasGo.AddComponent<CanvasScaler>();
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                scaler.referenceResolution = referenceResolution;
                // 0.5 blends width and height matching, so scaling follows both screen axes
                // equally.
                scaler.matchWidthOrHeight = 0.5f;
            }

            if (notificationRoot == null)
            {
                GameObject rootGo = new GameObject("Pickup Notifications");
                rootGo.transform.SetParent(canvas.transform, false);
                notificationRoot = rootGo.AddComponent<RectTransform>();
                // A zero-size root pinned to the anchor corner; each card sets its own anchor and
                // position relative to it.
                notificationRoot.anchorMin = notificationAnchor;
                notificationRoot.anchorMax = notificationAnchor;
                notificationRoot.pivot = notificationPivot;
                notificationRoot.anchoredPosition = Vector2.zero;
                notificationRoot.sizeDelta = Vector2.zero;
            }

            if (currencyPanel == null)
            {
                CreateCurrencyPanel();
            }

            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();
                if (audioSource == null)
                {
                    audioSource = gameObject.AddComponent<AudioSource>();
                }
                // Set only when the source is found or added here, so an assigned source keeps its
                // own setting.
                audioSource.playOnAwake = false;
            }
        }

        /// <summary>
        /// Builds the card hierarchy: background, optional border and accent, icon frame with icon,
        /// name label and amount label. Each card starts 12 units below the top slot, so on its
        /// first frames it slides up into place.
        /// </summary>
        private NotificationView CreateNotification(string displayName, Sprite icon, int amount)
        {
            GameObject go = new GameObject("Pickup Notice - " + displayName);
            go.transform.SetParent(notificationRoot, false);
            RectTransform rect = go.AddComponent<RectTransform>();
            rect.anchorMin = notificationAnchor;
            rect.anchorMax = notificationAnchor;
            rect.pivot = notificationPivot;
            rect.sizeDelta = notificationSize;
            rect.anchoredPosition = notificationStartPosition + new Vector2(0f, -12f);

            CanvasGroup group = go.AddComponent<CanvasGroup>();
            // Cards ignore input so they never block clicks on UI beneath them.
            group.interactable = false;
            group.blocksRaycasts = false;

            Image bg = go.AddComponent<Image>();
            bg.color = itemBackgroundColor;
            bg.sprite = itemBackgroundSprite;
            // Sliced mode needs a sprite with borders to stretch correctly; without a sprite,
            // Simple fills a plain colored rect.
            bg.type = itemBackgroundSprite != null ? Image.Type.Sliced : Image.Type.Simple;
            CreateItemFrame(go.transform);

            Image iconBg = CreateImage("Icon Frame", go.transform, iconBackgroundColor, null);
            // A 46 by 46 square whose left edge sits 14 units in from the card's left edge,
            // centered vertically.
            SetRect(iconBg.rectTransform,
                new Vector2(0f, 0.5f),
                new Vector2(0f, 0.5f),
                new Vector2(0f, 0.5f),
                new Vector2(46f, 46f),
                new Vector2(14f, 0f));

            Image iconImage = CreateImage("Icon", iconBg.transform, Color.white, icon != null ? icon : iconFallbackSprite);
            iconImage.preserveAspect = true;
            // Insets the icon 6 units on every side, so a 46 unit frame leaves a 34 unit icon.
            SetStretch(iconImage.rectTransform, new Vector2(6f, 6f), new Vector2(-6f, -6f));

            Text itemName = CreateText("Item Name", go.transform, displayName, itemNameFontSize, itemNameColor, TextAnchor.MiddleLeft);
            SetRect(itemName.rectTransform,
                Vector2.zero,
                Vector2.one,
                new Vector2(0f, 0.5f),
                Vector2.zero,
                Vector2.zero);
            // These offsets replace the zero rect set above: the left 74 clears the icon frame,
            // which ends at 14 + 46 = 60, and the right 86 leaves room for the amount label.
            itemName.rectTransform.offsetMin = new Vector2(74f, 8f);
            itemName.rectTransform.offsetMax = new Vector2(-86f, -8f);

            // A single pickup reads "GET" and larger ones read as a count, e.g. 3 gives "x3".
            string amountText = amount > 1 ? "x" + amount : "GET";
            Text amountLabel = CreateText("Amount", go.transform, amountText, itemAmountFontSize, itemAmountColor, TextAnchor.MiddleRight);
            SetRect(amountLabel.rectTransform,
                new Vector2(1f, 0f),
                new Vector2(1f, 1f),
                new Vector2(1f, 0.5f),
                new Vector2(70f, 0f),
                new Vector2(-14f, 0f));
            // The offsets override the size set above, giving a label from 84 to 14 units left of
            // the right edge, which is the same 70 unit width.
            amountLabel.rectTransform.offsetMin = new Vector2(-84f, 8f);
            amountLabel.rectTransform.offsetMax = new Vector2(-14f, -8f);

            return new NotificationView
            {
                Rect = rect,
                Group = group,
                CreatedTime = Time.unscaledTime,
                Duration = notificationDuration,
                FadeDuration = fadeDuration
            };
        }

        /// <summary>
        /// Must run after the canvas exists. The panel starts inactive and transparent, and
        /// ShowCurrencyPickup fills in the real text before it is first seen.
        /// </summary>
        private void CreateCurrencyPanel()
        {
            GameObject go = new GameObject("Currency Pickup Panel");
            go.transform.SetParent(canvas.transform, false);
            currencyPanel = go.AddComponent<RectTransform>();
            SetRect(currencyPanel, currencyAnchor, currencyAnchor, currencyPivot, currencySize, currencyPosition);

            Image bg = go.AddComponent<Image>();
            bg.color = currencyBackgroundColor;
            bg.sprite = currencyBackgroundSprite;
            bg.type = currencyBackgroundSprite != null ? Image.Type.Sliced : Image.Type.Simple;

            currencyGroup = go.AddComponent<CanvasGroup>();
            currencyGroup.interactable = false;
            currencyGroup.blocksRaycasts = false;
            currencyGroup.alpha = 0f;

            currencyText = CreateText("Currency Total", go.transform, currencyLabel + " " + currencyMark + " 0", currencyFontSize, currencyTextColor, TextAnchor.MiddleLeft);
            currencyText.rectTransform.anchorMin = Vector2.zero;
            currencyText.rectTransform.anchorMax = Vector2.one;
            currencyText.rectTransform.offsetMin = new Vector2(18f, 6f);
            currencyText.rectTransform.offsetMax = new Vector2(-104f, -6f);

            currencyDeltaText = CreateText("Currency Delta", go.transform, "+0", currencyDeltaFontSize, currencyDeltaColor, TextAnchor.MiddleRight);
            currencyDeltaText.rectTransform.anchorMin = Vector2.zero;
            currencyDeltaText.rectTransform.anchorMax = Vector2.one;
            // These base offsets are repeated in ApplyCurrencyLayoutSettings, which adds
            // currencyDeltaPosition to them every frame.
            currencyDeltaText.rectTransform.offsetMin = new Vector2(220f, 4f);
            currencyDeltaText.rectTransform.offsetMax = new Vector2(-18f, -4f);

            go.SetActive(false);
        }

        /// <summary>
        /// The first pass walks backward because it removes entries while looping. The second pass
        /// then lays out the survivors by index, so when a card is removed every card below it
        /// moves up one slot.
        /// </summary>
        private void UpdateNotifications()
        {
            float now = Time.unscaledTime;
            float dt = Time.unscaledDeltaTime;

            for (int i = notifications.Count - 1; i >= 0; i--)
            {
                NotificationView view = notifications[i];
                // Drops entries whose objects were destroyed elsewhere; Unity's overloaded null
                // check treats destroyed objects as null.
                if (view == null || view.Rect == null || view.Group == null)
                {
                    notifications.RemoveAt(i);
                    continue;
                }

                float age = now - view.CreatedTime;
                if (age >= view.Duration + view.FadeDuration)
                {
                    RemoveNotification(view);
                    continue;
                }

                float alphaDuration = Mathf.Max(0f, view.Duration);
                // Fully opaque until Duration, then linear to zero over FadeDuration. With 3 and
                // 0.35, an age of 3.175 gives 1 - 0.175 / 0.35 = 0.5, and at 3.35 the card is
                // removed.
                view.Group.alpha = age <= alphaDuration
                    ? 1f
                    : Mathf.Clamp01(1f - ((age - alphaDuration) / Mathf.Max(0.01f, view.FadeDuration)));
            }

            for (int i = 0; i < notifications.Count; i++)
            {
                NotificationView view = notifications[i];
                // Slot i sits i times (height + spacing) below the top slot; with the defaults,
                // slot 2 targets y = -170 - 2 * (72 + 10) = -334.
                Vector2 target = notificationStartPosition + new Vector2(0f, -i * (notificationSize.y + notificationSpacing));
                // Using 1 - exp(-speed * dt) makes the easing independent of frame rate; at 60 fps
                // with speed 18 each frame covers about 26 percent of the remaining distance.
                view.Rect.anchoredPosition = Vector2.Lerp(view.Rect.anchoredPosition, target, 1f - Mathf.Exp(-stackMoveSpeed * dt));
            }
        }

        /// <summary>
        /// Opaque until the last fadeDuration seconds, then linear to zero. For example, with 0.35,
        /// a remaining time of 0.175 gives alpha 0.5, and at zero or below the panel is
        /// deactivated.
        /// </summary>
        private void UpdateCurrencyPanel()
        {
            if (currencyGroup == null || currencyPanel == null || !currencyPanel.gameObject.activeSelf)
            {
                return;
            }

            float remaining = currencyHideTime - Time.unscaledTime;
            if (remaining <= 0f)
            {
                currencyGroup.alpha = 0f;
                currencyPanel.gameObject.SetActive(false);
                return;
            }

            currencyGroup.alpha = remaining < fadeDuration
                ? Mathf.Clamp01(remaining / Mathf.Max(0.01f, fadeDuration))
                : 1f;
        }

        /// <summary>
        /// Reapplied every frame so that changes to the currency layout fields, including the delta
        /// offset, take effect while the game runs.
        /// </summary>
        private void ApplyCurrencyLayoutSettings()
        {
            if (currencyPanel == null)
            {
                return;
            }

            SetRect(currencyPanel, currencyAnchor, currencyAnchor, currencyPivot, currencySize, currencyPosition);

            if (currencyDeltaText != null)
            {
                RectTransform deltaRect = currencyDeltaText.rectTransform;
                deltaRect.offsetMin = new Vector2(220f, 4f) + currencyDeltaPosition;
                deltaRect.offsetMax = new Vector2(-18f, -4f) + currencyDeltaPosition;
            }
        }

        /// <summary>
        /// Takes the card out of the list right away, while Destroy removes its GameObject at the
        /// end of the frame.
        /// </summary>
        private void RemoveNotification(NotificationView view)
        {
            if (view == null)
            {
                return;
            }

            notifications.Remove(view);
            if (view.Rect != null)
            {
                Destroy(view.Rect.gameObject);
            }
        }

        /// <summary>
        /// Priority runs as follows: an explicit clip, then the first override that matches, then
        /// the fallback. Within one override, a linked item asset matches when its ItemName equals
        /// the picked item's ItemName using case-sensitive equality, and a typed ItemName matches
        /// the display name or the item's ItemName ignoring case. Overrides without a clip are
        /// skipped.
        /// </summary>
        private AudioClip ResolvePickupSound(JUItem item, string displayName, AudioClip explicitClip, AudioClip fallback)
        {
            if (explicitClip != null)
            {
                return explicitClip;
            }

            for (int i = 0; i < soundOverrides.Count; i++)
            {
                PickupSoundOverride overrideItem = soundOverrides[i];
                if (overrideItem == null || overrideItem.Clip == null)
                {
                    continue;
                }

                if (overrideItem.Item != null && item != null && overrideItem.Item.ItemName == item.ItemName)
                {
                    return overrideItem.Clip;
                }

                if (!string.IsNullOrEmpty(overrideItem.ItemName) && string.Equals(overrideItem.ItemName, displayName, StringComparison.OrdinalIgnoreCase))
                {
                    return overrideItem.Clip;
                }

                if (!string.IsNullOrEmpty(overrideItem.ItemName) && item != null && string.Equals(overrideItem.ItemName, item.ItemName, StringComparison.OrdinalIgnoreCase))
                {
                    return overrideItem.Clip;
                }
            }

            return fallback;
        }

        /// <summary>
        /// PlayOneShot lets several pickup sounds overlap on one source instead of cutting each
        /// other off.
        /// </summary>
        private void PlaySound(AudioClip clip)
        {
            if (clip == null || audioSource == null)
            {
                return;
            }

            audioSource.PlayOneShot(clip);
        }

        private Image CreateImage(string objectName, Transform parent, Color color, Sprite sprite)
        {
            GameObject go = new GameObject(objectName);
            go.transform.SetParent(parent, false);
            Image image = go.AddComponent<Image>();
            image.color = color;
            image.sprite = sprite;
            // Decorative images are not raycast targets, so they do not take pointer events.
            image.raycastTarget = false;
            return image;
        }

        /// <summary>
        /// Draws four edges of itemBorderThickness along the card's sides, then a left accent bar.
        /// Each part is skipped when its size is zero or its color is fully transparent.
        /// </summary>
        private void CreateItemFrame(Transform parent)
        {
            float thickness = Mathf.Max(0f, itemBorderThickness);
            if (thickness > 0f && itemBorderColor.a > 0f)
            {
                CreateFrameEdge("Border Top", parent,
                    new Vector2(0f, 1f),
                    new Vector2(1f, 1f),
                    new Vector2(0.5f, 1f),
                    new Vector2(0f, thickness),
                    Vector2.zero);
                CreateFrameEdge("Border Bottom", parent,
                    new Vector2(0f, 0f),
                    new Vector2(1f, 0f),
                    new Vector2(0.5f, 0f),
                    new Vector2(0f, thickness),
                    Vector2.zero);
                CreateFrameEdge("Border Left", parent,
                    new Vector2(0f, 0f),
                    new Vector2(0f, 1f),
                    new Vector2(0f, 0.5f),
                    new Vector2(thickness, 0f),
                    Vector2.zero);
                CreateFrameEdge("Border Right", parent,
                    new Vector2(1f, 0f),
                    new Vector2(1f, 1f),
                    new Vector2(1f, 0.5f),
                    new Vector2(thickness, 0f),
                    Vector2.zero);
            }

            float accentWidth = Mathf.Max(0f, itemAccentWidth);
            if (accentWidth <= 0f || itemAccentColor.a <= 0f)
            {
                return;
            }

            Image accent = CreateImage("Left Accent", parent, itemAccentColor, null);
            RectTransform accentRect = accent.rectTransform;
            accentRect.anchorMin = new Vector2(0f, 0f);
            accentRect.anchorMax = new Vector2(0f, 1f);
            accentRect.pivot = new Vector2(0f, 0.5f);
            // Shrinks the accent by one border thickness at top and bottom and shifts it right by
            // one, so it sits inside the frame; with thickness 1 and width 6, it spans x 1 to 7.
            accentRect.sizeDelta = new Vector2(accentWidth, -thickness * 2f);
            accentRect.anchoredPosition = new Vector2(thickness, 0f);
        }

        private void CreateFrameEdge(string objectName, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 size, Vector2 position)
        {
            Image edge = CreateImage(objectName, parent, itemBorderColor, null);
            SetRect(edge.rectTransform, anchorMin, anchorMax, pivot, size, position);
        }

        /// <summary>
        /// Overflowing horizontally keeps long names on one line; vertical truncation clips
        /// anything taller than the rect.
        /// </summary>
        private Text CreateText(string objectName, Transform parent, string text, int fontSize, Color color, TextAnchor alignment)
        {
            GameObject go = new GameObject(objectName);
            go.transform.SetParent(parent, false);
            Text label = go.AddComponent<Text>();
            // The font size is raised to at least 12, but it matters only the first time an OS
            // font is created, since that font is then cached.
            label.font = ResolveFont(Mathf.Max(12, fontSize));
            label.text = text;
            label.fontSize = fontSize;
            label.color = color;
            label.alignment = alignment;
            label.horizontalOverflow = HorizontalWrapMode.Overflow;
            label.verticalOverflow = VerticalWrapMode.Truncate;
            label.raycastTarget = false;
            return label;
        }

        /// <summary>
        /// Order of lookup: the assigned font, the cached runtime font, a dynamic font built from
        /// the OS font name list, then Unity's built-in LegacyRuntime.ttf.
        /// </summary>
        private Font ResolveFont(int size)
        {
            if (font != null)
            {
                return font;
            }

            if (runtimeFont != null)
            {
                return runtimeFont;
            }

            if (fallbackFontNames != null && fallbackFontNames.Length > 0)
            {
                runtimeFont = Font.CreateDynamicFontFromOSFont(fallbackFontNames, size);
                if (runtimeFont != null)
                {
                    return runtimeFont;
                }
            }

            runtimeFont = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            return runtimeFont;
        }

        private static void SetRect(RectTransform rect, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 size, Vector2 position)
        {
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.pivot = pivot;
            rect.sizeDelta = size;
            rect.anchoredPosition = position;
        }

        /// <summary>
        /// Stretches the rect over its parent with the given edge offsets, so the child resizes
        /// together with the parent.
        /// </summary>
        private static void SetStretch(RectTransform rect, Vector2 offsetMin, Vector2 offsetMax)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = offsetMin;
            rect.offsetMax = offsetMax;
        }
    }
}
