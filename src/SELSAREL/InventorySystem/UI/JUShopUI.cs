/*
 * Runs a shop screen: opening it stops the buyer's movement and camera look, frees the cursor,
 * lists a shop's products as clickable rows and shows the selected one's details, and the purchase
 * button buys through the shop. The screen is assigned in the inspector or built in code at Awake.
 * Either way, fonts, sizes and colors are matched to its objects by reference or by name and
 * reapplied every frame while open. OpenShop saves cursor and camera state that CloseShop
 * restores. A purchase plays a sound, counts the shown currency down and shows a fading message,
 * both animated from Update in unscaled time.
 */
using System.Collections.Generic;
using SELSAREL.CameraSystems;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace SELSAREL.InventorySystem.UI
{
    /// <summary>
    /// Shop screen component. Its public entry points are OpenShop and CloseShop; the rest builds
    /// the screen, keeps its styling in step with the inspector, or animates feedback while the
    /// screen is open.
    /// </summary>
    [AddComponentMenu("LANSATIA TPS/Inventory System/Shop UI")]
    public class JUShopUI : MonoBehaviour
    {
        /// <summary>
        /// Scene references. Code fills any of these left empty: ResolveDefaults supplies the shop,
        /// buyer inventory and inventory UI, and BuildGeneratedUI supplies the screen, texts and
        /// buttons when buildUIOnAwake is on and no screen is assigned.
        /// </summary>
        [Header("References")]
        [SerializeField] private JUShop defaultShop;
        /// <summary>
        /// Inventory that pays for and receives products. When empty it is taken from the object
        /// tagged Player, and OpenShop replaces it whenever a buyer is passed in.
        /// </summary>
        [SerializeField] private JUInventory buyerInventory;
        /// <summary>
        /// While this manager reports IsOpened, OpenShop refuses to open.
        /// </summary>
        [SerializeField] private InventoryUIManager inventoryUIManager;
        /// <summary>
        /// Root of the shop screen. Its active state is what IsOpen reports, and Awake hides it.
        /// </summary>
        [SerializeField] private GameObject shopScreen;
        /// <summary>
        /// Parent of the product rows, which are positioned by index down from its top edge.
        /// </summary>
        [SerializeField] private Transform productsRoot;
        [SerializeField] private Text currencyText;
        [SerializeField] private Text feedbackText;
        [SerializeField] private Button closeButton;
        [SerializeField] private Text selectedNameText;
        [SerializeField] private Text selectedTypeText;
        [SerializeField] private Text selectedDescriptionText;
        [SerializeField] private Text selectedPriceText;
        [SerializeField] private Text selectedLimitText;
        [SerializeField] private Button purchaseButton;
        [SerializeField] private Text purchaseButtonText;

        /// <summary>
        /// If no source is assigned, EnsureAudioSource takes one from this object or adds one, then
        /// turns play-on-awake off and makes it fully 2D.
        /// </summary>
        [Header("Audio")]
        [Tooltip("ショップ効果音を再生するAudio Sourceです。未指定の場合は自動で作成します。")]
        [SerializeField] private AudioSource audioSource;
        [Tooltip("商品の購入に成功したときに再生する音です。")]
        [SerializeField] private AudioClip purchaseSound;

        [Header("Generated UI Typography")]
        [Tooltip("ショップ画面全体で使用するフォントです。未指定の場合は従来の標準フォントを使用します。")]
        [SerializeField] private Font uiFont;

        [Header("Behavior")]
        [SerializeField] private bool buildUIOnAwake = true;
        [SerializeField] private bool disableMoveWhileOpen = true;
        [SerializeField] private bool disableCameraLookWhileOpen = true;
        [SerializeField] private bool closeWithEscape = true;
        [Tooltip("購入成功音の音量です。")]
        [SerializeField, Range(0f, 1f)] private float purchaseSoundVolume = 1f;

        [Header("Purchase Feedback Animation")]
        [Tooltip("購入結果の文章を完全表示しておく時間です。")]
        [SerializeField, Min(0f)] private float feedbackDisplayDuration = 3f;
        [Tooltip("表示時間後に文章が消えるまでの時間です。")]
        [SerializeField, Min(0.05f)] private float feedbackFadeDuration = 0.4f;
        [Tooltip("文章が表示される瞬間の拡大率です。")]
        [SerializeField, Min(1f)] private float feedbackAppearScale = 1.12f;
        [Tooltip("文章が等倍へ戻るまでの時間です。")]
        [SerializeField, Min(0.05f)] private float feedbackAppearDuration = 0.18f;

        [Header("Currency Decrease Animation")]
        [Tooltip("購入前の所持通貨から購入後の値まで数字を減らす時間です。")]
        [SerializeField, Min(0.05f)] private float currencyDecreaseDuration = 0.65f;
        [Tooltip("所持通貨の数字が減る速度変化です。")]
        [SerializeField] private AnimationCurve currencyDecreaseCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        [Header("Generated UI Text")]
        [SerializeField] private string shopTitleLabel = "交換所";
        [SerializeField] private string currencyLabel = "所持通貨";
        /// <summary>
        /// Purchase button text for products marked PurchaseLocked. An empty value falls back to
        /// the built-in text.
        /// </summary>
        [SerializeField] private string lockedPurchaseButtonLabel = "【製品版で解放されます】";
        /// <summary>
        /// ApplyConfiguredFontSize pushes these sizes onto texts matched by field reference or by
        /// object name. They therefore also reach a hand-built screen that uses the same object
        /// names.
        /// </summary>
        [SerializeField, Min(8)] private int shopTitleFontSize = 30;
        [SerializeField, Min(8)] private int currencyFontSize = 20;
        [SerializeField, Min(8)] private int listHeaderFontSize = 17;
        [SerializeField, Min(8)] private int productNameFontSize = 16;
        [SerializeField, Min(8)] private int productPriceFontSize = 15;
        [SerializeField, Min(8)] private int detailTypeFontSize = 16;
        [SerializeField, Min(8)] private int detailNameFontSize = 29;
        [SerializeField, Min(8)] private int detailDescriptionFontSize = 17;
        [SerializeField, Min(8)] private int purchaseStateFontSize = 15;
        [SerializeField, Min(8)] private int detailPriceFontSize = 27;
        [SerializeField, Min(8)] private int buttonFontSize = 17;
        [SerializeField, Min(8)] private int feedbackFontSize = 15;

        [Header("Generated UI Style")]
        [SerializeField] private Color dimColor = new Color(0.008f, 0.043f, 0.051f, 0.72f);
        [SerializeField] private Color panelColor = new Color(0.027f, 0.114f, 0.118f, 0.98f);
        [SerializeField] private Color headerColor = new Color(0.031f, 0.145f, 0.149f, 1f);
        [SerializeField] private Color listPanelColor = new Color(0.024f, 0.090f, 0.098f, 1f);
        [SerializeField] private Color listHeaderColor = new Color(0.039f, 0.141f, 0.141f, 1f);
        [SerializeField] private Color detailPanelColor = new Color(0.027f, 0.118f, 0.125f, 1f);
        [SerializeField] private Color listColor = new Color(0.043f, 0.165f, 0.169f, 1f);
        [SerializeField] private Color selectedColor = new Color(0.098f, 0.459f, 0.435f, 1f);
        [SerializeField] private Color accentColor = new Color(0.459f, 0.898f, 0.765f, 1f);
        [SerializeField] private Color costumeAccentColor = new Color(0.906f, 0.725f, 0.584f, 1f);
        [SerializeField] private Color borderColor = new Color(0.384f, 0.835f, 0.706f, 0.9f);
        /// <summary>
        /// Outline offset for the panel borders. Zero disables existing outlines and stops new ones
        /// from being added.
        /// </summary>
        [SerializeField, Min(0f)] private float borderThickness = 1f;
        [SerializeField] private Color primaryTextColor = new Color(0.902f, 1f, 0.969f, 1f);
        [SerializeField] private Color secondaryTextColor = new Color(0.659f, 0.847f, 0.796f, 1f);
        [SerializeField] private Color mutedTextColor = new Color(0.463f, 0.663f, 0.612f, 1f);
        [SerializeField] private Color closeButtonColor = new Color(0.043f, 0.145f, 0.145f, 1f);
        [SerializeField] private Color purchaseButtonTextColor = new Color(0.020f, 0.125f, 0.106f, 1f);
        [SerializeField] private Color feedbackColor = new Color(0.902f, 0.820f, 0.451f, 1f);

        [Header("Product Hover TrueShadow")]
        [Tooltip("商品一覧の各項目へTrueShadowのホバー沈み込みアニメーションを追加します。")]
        [SerializeField] private bool animateProductRowsOnHover = true;
        [SerializeField, Min(0f)]
        [Tooltip("通常時の商品項目の影サイズです。")]
        private float productNormalShadowSize = 7f;
        [SerializeField, Min(0f)]
        [Tooltip("通常時の商品項目の影の距離です。")]
        private float productNormalShadowDistance = 4f;
        [SerializeField, Range(0f, 360f)]
        [Tooltip("商品項目の影の角度です。")]
        private float productShadowAngle = 90f;
        [SerializeField]
        [Tooltip("通常時の商品項目の影色です。")]
        private Color productNormalShadowColor = new Color(0f, 0f, 0f, 0.42f);
        [SerializeField, Min(0f)]
        [Tooltip("ホバー時の影サイズです。小さくすると項目が沈んで見えます。")]
        private float productHoverShadowSize = 2f;
        [SerializeField, Min(0f)]
        [Tooltip("ホバー時の影の距離です。")]
        private float productHoverShadowDistance = 0.5f;
        [SerializeField]
        [Tooltip("ホバー時の影色です。")]
        private Color productHoverShadowColor = new Color(0f, 0f, 0f, 0.2f);
        [SerializeField, Min(0f)]
        [Tooltip("押下時の影サイズです。")]
        private float productPressedShadowSize = 1f;
        [SerializeField, Min(0f)]
        [Tooltip("押下時の影の距離です。")]
        private float productPressedShadowDistance = 0f;
        [SerializeField]
        [Tooltip("押下時の影色です。")]
        private Color productPressedShadowColor = new Color(0f, 0f, 0f, 0.12f);
        [SerializeField, Min(0.01f)]
        [Tooltip("商品項目が沈み込み、元へ戻る滑らかさです。")]
        private float productShadowSmoothTime = 0.08f;

        [Header("Generated UI Layout")]
        [Tooltip("有効にすると、現在の枠幅と高さを維持したままショップ全体を画面中央に配置します。")]
        [SerializeField] private bool centerShopPanel = true;
        [Tooltip("ショップ全体の左下位置です。Xを増やすと横幅が狭まり、Yを増やすと縦幅が狭まります。")]
        [SerializeField] private Vector2 shopPanelAnchorMin = new Vector2(0.07f, 0.10f);
        [Tooltip("ショップ全体の右上位置です。Xを減らすと横幅が狭まり、Yを減らすと縦幅が狭まります。")]
        [SerializeField] private Vector2 shopPanelAnchorMax = new Vector2(0.93f, 0.90f);
        [Tooltip("ショップ全体に対する左側の商品一覧の横幅です。右側の商品詳細欄は残りの幅になります。")]
        [SerializeField, Range(0.25f, 0.75f)] private float productListWidthRatio = 0.57f;
        [Tooltip("商品一覧に表示する商品1枠の高さです。")]
        [SerializeField, Min(24f)] private float productRowHeight = 58f;

        /// <summary>
        /// Shop for the current session: the shop passed to OpenShop, or defaultShop when none is.
        /// </summary>
        private JUShop activeShop;
        /// <summary>
        /// Kept across list rebuilds. BuildProductCards keeps it while the shop still lists it;
        /// otherwise it falls back to the first non-null product.
        /// </summary>
        private JUShop.ShopProduct selectedProduct;
        /// <summary>
        /// Character whose locomotion is disabled while the screen is open and re-enabled on close.
        /// </summary>
        private JUCharacterController character;
        /// <summary>
        /// Cursor state captured only when the screen opens from closed, so CloseShop restores the
        /// cursor as it was before the shop.
        /// </summary>
        private CursorLockMode defaultMouseLock;
        private bool defaultMouseVisible;
        /// <summary>
        /// Font actually in use: uiFont or one of the fallbacks picked by ResolveUIFont.
        /// </summary>
        private Font defaultFont;
        private Text shopTitleText;
        /// <summary>
        /// Feedback animation state. feedbackBaseScale is the text's resting scale and is
        /// recaptured only when no animation is running, so the enlarged appear scale is never
        /// taken as the base.
        /// </summary>
        private CanvasGroup feedbackCanvasGroup;
        private bool feedbackAnimationActive;
        private float feedbackAnimationStartTime;
        private Vector3 feedbackBaseScale = Vector3.one;
        /// <summary>
        /// Currency display state. displayedCurrency is what the text shows, and it lags the
        /// inventory's real balance during a count-down.
        /// </summary>
        private bool currencyDisplayInitialized;
        private bool currencyAnimationActive;
        private int displayedCurrency;
        private int currencyAnimationFrom;
        private int currencyAnimationTo;
        private float currencyAnimationStartTime;

        /// <summary>
        /// Row objects, destroyed and rebuilt by each BuildProductCards.
        /// </summary>
        private readonly List<GameObject> productCards = new List<GameObject>();
        /// <summary>
        /// Maps each listed product to its row background, so selection and styling can recolor
        /// rows without searching the hierarchy.
        /// </summary>
        private readonly Dictionary<JUShop.ShopProduct, Image> productRowBackgrounds = new Dictionary<JUShop.ShopProduct, Image>();
        /// <summary>
        /// Holds only the camera controllers this component turned off, so restoring never enables
        /// one that was already disabled.
        /// </summary>
        private readonly List<Behaviour> disabledCameraControllers = new List<Behaviour>();
        /// <summary>
        /// Style targets, either assigned by BuildGeneratedUI or found by object name in
        /// CacheGeneratedStyleReferences.
        /// </summary>
        private Image dimImage;
        private Image panelImage;
        private Image headerImage;
        private Image listPanelImage;
        private Image listHeaderImage;
        private Image detailPanelImage;
        private Image separatorImage;
        private Text listNameHeaderText;
        private Text listPriceHeaderText;
        private Text closeButtonText;

        /// <summary>
        /// Uses activeInHierarchy, so this is false while any parent of the screen is inactive,
        /// even if the screen itself is active.
        /// </summary>
        public bool IsOpen => shopScreen && shopScreen.activeInHierarchy;
        /// <summary>
        /// Shared by every instance. Any instance's Awake, ResetOpenState or CloseShop sets it
        /// false, and any successful OpenShop sets it true.
        /// </summary>
        public static bool IsAnyShopOpen { get; private set; }

        /// <summary>
        /// Runs in the editor when inspector values change. Centering rewrites the serialized
        /// anchor fields themselves. The font, label and style passes run only in play mode, where
        /// the screen objects exist, so inspector edits show live.
        /// </summary>
        private void OnValidate()
        {
            if (centerShopPanel)
            {
                CenterShopPanelAnchors();
            }

            if (Application.isPlaying)
            {
                ResolveUIFont();
                ApplyUIFontToExistingTexts();
                ApplyConfiguredLabels();
                ApplyRuntimeStyle();
            }
        }

        /// <summary>
        /// Order matters here. The font is resolved before building because CreateText uses
        /// defaultFont, and the screen must exist before fonts, labels and styles are applied to
        /// it. Button listeners are added only here.
        /// </summary>
        private void Awake()
        {
            // The static flag outlives a single component, so it is cleared at startup; this also
            // clears it if another instance currently has its shop open.
            IsAnyShopOpen = false;
            EnsureAudioSource();
            ResolveUIFont();
            if (buildUIOnAwake && shopScreen == null)
            {
                BuildGeneratedUI();
            }

            ApplyUIFontToExistingTexts();
            ApplyConfiguredLabels();
            ApplyRuntimeStyle();
            EnsureEventSystem();
            // The screen stays hidden until OpenShop.
            if (shopScreen) shopScreen.SetActive(false);
            if (closeButton) closeButton.onClick.AddListener(CloseShop);
            // The lambda reads selectedProduct when clicked, so the button always buys the product
            // selected at that moment; a hand-built button is wired here as a generated one is.
            if (purchaseButton) purchaseButton.onClick.AddListener(() => PurchaseProduct(selectedProduct));
            // Fills missing scene references once at startup; OpenShop calls this again on every
            // open.
            ResolveDefaults();
        }


        /// <summary>
        /// Fallback chain: the inspector font, then the built-in legacy runtime font, then a
        /// dynamic Arial font at size 14 from the operating system.
        /// </summary>
        private void ResolveUIFont()
        {
            defaultFont = uiFont;
            if (defaultFont == null)
            {
                defaultFont = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            }

            if (defaultFont == null)
            {
                defaultFont = Font.CreateDynamicFontFromOSFont("Arial", 14);
            }
        }

        /// <summary>
        /// Includes inactive children, so texts on hidden parts of the screen get the font and size
        /// before they are shown.
        /// </summary>
        private void ApplyUIFontToExistingTexts()
        {
            if (!shopScreen || !defaultFont) return;

            Text[] allTexts = shopScreen.GetComponentsInChildren<Text>(true);
            for (int i = 0; i < allTexts.Length; i++)
            {
                if (!allTexts[i]) continue;
                allTexts[i].font = defaultFont;
                ApplyConfiguredFontSize(allTexts[i]);
            }
        }

        /// <summary>
        /// Field references are checked first. The detail price text therefore gets
        /// detailPriceFontSize even though it shares the object name Price with the row price
        /// labels. Other texts are matched by object name, where Text is the label name
        /// CreateButton gives each button. Unmatched names keep their size.
        /// </summary>
        private void ApplyConfiguredFontSize(Text text)
        {
            if (!text) return;

            if (text == currencyText)
            {
                text.fontSize = currencyFontSize;
                return;
            }

            if (text == feedbackText)
            {
                text.fontSize = feedbackFontSize;
                return;
            }

            if (text == selectedTypeText)
            {
                text.fontSize = detailTypeFontSize;
                return;
            }

            if (text == selectedNameText)
            {
                text.fontSize = detailNameFontSize;
                return;
            }

            if (text == selectedDescriptionText)
            {
                text.fontSize = detailDescriptionFontSize;
                return;
            }

            if (text == selectedLimitText)
            {
                text.fontSize = purchaseStateFontSize;
                return;
            }

            if (text == selectedPriceText)
            {
                text.fontSize = detailPriceFontSize;
                return;
            }

            if (text == purchaseButtonText)
            {
                text.fontSize = buttonFontSize;
                return;
            }

            switch (text.gameObject.name)
            {
                case "Title":
                    text.fontSize = shopTitleFontSize;
                    break;
                case "NameHeader":
                case "PriceHeader":
                    text.fontSize = listHeaderFontSize;
                    break;
                case "Name":
                    text.fontSize = productNameFontSize;
                    break;
                case "Price":
                    text.fontSize = productPriceFontSize;
                    break;
                case "ProductType":
                    text.fontSize = detailTypeFontSize;
                    break;
                case "ProductName":
                    text.fontSize = detailNameFontSize;
                    break;
                case "Description":
                    text.fontSize = detailDescriptionFontSize;
                    break;
                case "PurchaseState":
                    text.fontSize = purchaseStateFontSize;
                    break;
                case "Feedback":
                    text.fontSize = feedbackFontSize;
                    break;
                case "Text":
                    text.fontSize = buttonFontSize;
                    break;
            }
        }

        /// <summary>
        /// Disabling or destroying the component clears only the open flags; CloseShop is what
        /// restores the cursor, cameras and movement.
        /// </summary>
        private void OnDisable()
        {
            ResetOpenState();
        }

        private void OnDestroy()
        {
            ResetOpenState();
        }

        /// <summary>
        /// While open, each frame reapplies styling, advances both animations, refreshes currency
        /// and selection, and forces the cursor visible and unlocked. The currency animation runs
        /// before RefreshCurrency, so on its last frame the shown value already equals the target
        /// and the refresh finds nothing to change.
        /// </summary>
        private void Update()
        {
            if (!IsOpen) return;

            ApplyRuntimeStyle();
            UpdateFeedbackAnimation();
            UpdateCurrencyAnimation();
            RefreshCurrency();
            ShowShopCursor();
            // Keyboard.current is null when no keyboard is present, so it is checked before
            // reading the Escape key.
            if (closeWithEscape && Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
            {
                CloseShop();
            }
        }
        /// <summary>
        /// Returns false without showing the screen when the inventory UI is open, or when no shop,
        /// buyer or screen can be resolved. A passed inventory UI or buyer is stored even when
        /// opening then fails. Calling it while already open switches to the given shop and
        /// rebuilds the list without saving the cursor again.
        /// </summary>
        public bool OpenShop(JUShop shop = null, JUInventory buyer = null, InventoryUIManager inventoryUI = null)
        {
            if (inventoryUI != null) inventoryUIManager = inventoryUI;

            if (inventoryUIManager && inventoryUIManager.IsOpened)
            {
                return false;
            }

            // Unity's object truth test is used, so a destroyed shop argument also falls back to
            // defaultShop.
            activeShop = shop ? shop : defaultShop;
            if (buyer != null) buyerInventory = buyer;
            ResolveDefaults();
            if (activeShop == null || buyerInventory == null || shopScreen == null) return false;
            EnsureEventSystem();
            activeShop.BuyerInventory = buyerInventory;

            // The cursor state and the camera controllers are taken only when the screen is not
            // already open, so CloseShop restores the gameplay cursor and cameras, not the shop's
            // own unlocked cursor and already disabled controllers.
            if (!IsOpen)
            {
                defaultMouseVisible = Cursor.visible;
                defaultMouseLock = Cursor.lockState;
                DisableCameraLook();
            }

            ShowShopCursor();
            // The character is taken from the current buyer, which may differ from an earlier open.
            if (disableMoveWhileOpen && buyerInventory)
            {
                character = buyerInventory.GetComponent<JUCharacterController>();
            }
            if (disableMoveWhileOpen && character)
            {
                character.DisableLocomotion(0f, true);
            }

            // Activating the screen before the list is built makes IsOpen true, so
            // RefreshCurrency(true) also refreshes the selection. The forced refresh cancels any
            // count-down left from the last session and shows the real balance.
            shopScreen.SetActive(true);
            IsAnyShopOpen = true;
            SELSAREL.UI.JUBlockingUIState.SetOpen(this, true);
            ShowShopCursor();
            BuildProductCards();
            RefreshCurrency(true);
            // An empty message stops any feedback animation and hides the text at once.
            SetFeedback(string.Empty);
            ApplyRuntimeStyle();
            return true;
        }
        /// <summary>
        /// Restores the cursor from the values saved at the last open, passing LockMouse whether it
        /// was locked and the inverse of whether it was visible. Only the camera controllers the
        /// shop disabled are re-enabled. Movement is re-enabled on the stored character when
        /// disableMoveWhileOpen is on.
        /// </summary>
        public void CloseShop()
        {
            if (shopScreen) shopScreen.SetActive(false);
            ResetOpenState();

            RestoreCameraLook();
            JUCameraController.LockMouse(defaultMouseLock == CursorLockMode.Locked, !defaultMouseVisible);

            if (disableMoveWhileOpen && character)
            {
                character.enableMove();
            }
        }

        /// <summary>
        /// Clears both the static open flag and this component's entry in the shared blocking-UI
        /// state.
        /// </summary>
        private void ResetOpenState()
        {
            IsAnyShopOpen = false;
            SELSAREL.UI.JUBlockingUIState.SetOpen(this, false);
        }

        /// <summary>
        /// Called on open and every frame while open, so the cursor stays free for clicking rows.
        /// </summary>
        private void ShowShopCursor()
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        /// <summary>
        /// Creates an EventSystem if the scene has none. An Input System UI module with default
        /// actions is added only when that EventSystem has no input module of any kind, so an
        /// existing module is left as it is.
        /// </summary>
        private void EnsureEventSystem()
        {
            var eventSystem = FindObjectOfType<EventSystem>();
            if (eventSystem == null)
            {
                var objectForEventSystem = new GameObject("EventSystem");
                eventSystem = objectForEventSystem.AddComponent<EventSystem>();
            }

            if (eventSystem.GetComponent<BaseInputModule>() != null) return;

            InputSystemUIInputModule module = eventSystem.gameObject.AddComponent<InputSystemUIInputModule>();
            module.AssignDefaultActions();
        }

        /// <summary>
        /// The list is cleared before collecting, so it holds only controllers from this opening.
        /// OpenShop calls this only when opening from closed.
        /// </summary>
        private void DisableCameraLook()
        {
            if (!disableCameraLookWhileOpen) return;

            disabledCameraControllers.Clear();
            DisableCameraControllers(FindObjectsOfType<TPSCameraController>());
            DisableCameraControllers(FindObjectsOfType<FPSCameraController>());
        }

        /// <summary>
        /// Controllers that are already disabled are skipped, so RestoreCameraLook leaves them off.
        /// </summary>
        private void DisableCameraControllers<T>(T[] controllers) where T : Behaviour
        {
            if (controllers == null) return;
            for (int i = 0; i < controllers.Length; i++)
            {
                T controller = controllers[i];
                if (controller == null || !controller.enabled) continue;
                controller.enabled = false;
                disabledCameraControllers.Add(controller);
            }
        }

        /// <summary>
        /// Unity's null check skips destroyed controllers. The list is emptied afterwards, so a
        /// second close re-enables nothing.
        /// </summary>
        private void RestoreCameraLook()
        {
            for (int i = 0; i < disabledCameraControllers.Count; i++)
            {
                if (disabledCameraControllers[i]) disabledCameraControllers[i].enabled = true;
            }
            disabledCameraControllers.Clear();
        }
        /// <summary>
        /// Fills only what is missing: the shop and inventory UI by scene search, the buyer from
        /// the JUInventory on the Player-tagged object, and the character from the buyer. A
        /// character that is already set is kept here even if the buyer changed; OpenShop refreshes
        /// it separately.
        /// </summary>
        private void ResolveDefaults()
        {
            if (defaultShop == null) defaultShop = FindObjectOfType<JUShop>();
            if (buyerInventory == null)
            {
                var player = GameObject.FindGameObjectWithTag("Player");
                if (player) buyerInventory = player.GetComponent<JUInventory>();
            }
            if (inventoryUIManager == null) inventoryUIManager = FindObjectOfType<InventoryUIManager>();
            if (buyerInventory && character == null) character = buyerInventory.GetComponent<JUCharacterController>();
        }

        /// <summary>
        /// Needs a product root and a shop with a product list; otherwise the old rows stay as they
        /// are.
        /// </summary>
        private void BuildProductCards()
        {
            if (productsRoot == null || activeShop == null || activeShop.Products == null) return;

            // Old rows are hidden at once because Destroy only takes effect at the end of the
            // frame. Without SetActive(false), old and new rows would overlap for that frame.
            for (int i = 0; i < productCards.Count; i++)
            {
                if (!productCards[i]) continue;
                productCards[i].SetActive(false);
                Destroy(productCards[i]);
            }
            productCards.Clear();
            // Clearing both collections first restarts row indices at zero, since
            // CreateProductCard uses productCards.Count as the index.
            productRowBackgrounds.Clear();

            // Null entries get no row and leave no gap, because the index grows only when a card
            // is added.
            foreach (var product in activeShop.Products)
            {
                if (product == null) continue;
                GameObject card = CreateProductCard(product);
                if (card)
                {
                    productCards.Add(card);
                }
            }

            // Example: after the selected product is bought, the list is rebuilt and that product
            // stays selected. If the shop no longer lists it, selection moves to the first
            // non-null product. If there is none, selection becomes null and the empty state is
            // shown.
            if (selectedProduct == null || !activeShop.Products.Contains(selectedProduct))
            {
                selectedProduct = activeShop.Products.Find(product => product != null);
            }
            RefreshSelection();
        }

        /// <summary>
        /// The object name comes from ProductId, with a fallback when empty, while the visible name
        /// is ResolvedListDisplayName. ApplyRuntimeStyle later rewrites the Name text from the same
        /// property every frame.
        /// </summary>
        private GameObject CreateProductCard(JUShop.ShopProduct product)
        {
            if (product == null) return null;
            string productName = string.IsNullOrEmpty(product.ProductId) ? "Shop Product" : product.ProductId;
            string cardNameText = product.ResolvedListDisplayName;

            Image cardImage = CreateImage(productName, productsRoot, listColor);
            GameObject card = cardImage.gameObject;
            int index = productCards.Count;
            RectTransform rect = card.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(1f, 1f);
            rect.pivot = new Vector2(0.5f, 1f);
            // Rows are placed by index with a stride of productRowHeight plus a 4-unit gap. Example:
            // with the default height 58, the third row (index 2) sits 124 units below the top.
            rect.anchoredPosition = new Vector2(0f, -index * (productRowHeight + 4f));
            rect.sizeDelta = new Vector2(0f, productRowHeight);

            // Clicking a row only selects it; buying needs the purchase button.
            Button button = card.AddComponent<Button>();
            button.targetGraphic = cardImage;
            button.onClick.AddListener(() => SelectProduct(product));
            productRowBackgrounds[product] = cardImage;

            // Background behind NAME only, leaving the two-column divider clear.
            Image nameBackground = CreateImage("NameBackground", card.transform, Color.clear);
            nameBackground.raycastTarget = false;
            // The name area covers the left 72 percent of the row and the price the rest, matching
            // the list header columns.
            SetRect(nameBackground.rectTransform, new Vector2(0f, 0f), new Vector2(0.72f, 1f), Vector2.zero, Vector2.zero);
            Text nameText = CreateText("Name", nameBackground.transform, cardNameText, productNameFontSize, TextAnchor.MiddleLeft, Color.white);
            nameText.fontStyle = FontStyle.Bold;
            // With the default center pivot, position +14 and size -28 move the left edge in by 28
            // units and leave the right edge on the column boundary.
            SetRect(nameText.rectTransform, Vector2.zero, Vector2.one, new Vector2(14f, 0f), new Vector2(-28f, 0f));

            // N0 uses the current culture's group separator and no decimals; for example, 12000
            // becomes 12,000 under an English culture.
            string priceText = product.Price.ToString("N0");
            Text priceLabel = CreateText(
                "Price",
                card.transform,
                priceText,
                productPriceFontSize,
                TextAnchor.MiddleRight,
                Color.white);
            // Here position -14 and size -28 keep the left edge on the column boundary and pull
            // the right edge in by 28 units.
            SetRect(priceLabel.rectTransform, new Vector2(0.72f, 0f), Vector2.one, new Vector2(-14f, 0f), new Vector2(-28f, 0f));
            ApplyProductHoverAnimation(cardImage);
            return card;
        }

        /// <summary>
        /// Shadow components already on the row are reused and reconfigured rather than duplicated.
        /// The selected values equal the normal ones, so a selected row rests at normal depth.
        /// </summary>
        private void ApplyProductHoverAnimation(Image cardImage)
        {
            if (!animateProductRowsOnHover || cardImage == null) return;

            LeTai.TrueShadow.TrueShadow shadow = cardImage.GetComponent<LeTai.TrueShadow.TrueShadow>();
            if (shadow == null)
            {
                shadow = cardImage.gameObject.AddComponent<LeTai.TrueShadow.TrueShadow>();
            }
            shadow.Size = productNormalShadowSize;
            shadow.OffsetAngle = productShadowAngle;
            shadow.OffsetDistance = productNormalShadowDistance;
            shadow.Color = productNormalShadowColor;

            LeTai.TrueShadow.TrueShadowInteractionAnimation interaction =
                cardImage.GetComponent<LeTai.TrueShadow.TrueShadowInteractionAnimation>();
            if (interaction == null)
            {
                interaction = cardImage.gameObject.AddComponent<LeTai.TrueShadow.TrueShadowInteractionAnimation>();
            }

            interaction.smoothTime = Mathf.Max(0.01f, productShadowSmoothTime);
            interaction.autoDeselect = true;
            interaction.selectedSize = productNormalShadowSize;
            interaction.selectedDistance = productNormalShadowDistance;
            interaction.selectedColor = productNormalShadowColor;
            interaction.hoverSize = productHoverShadowSize;
            interaction.hoverDistance = productHoverShadowDistance;
            interaction.hoverColor = productHoverShadowColor;
            interaction.clickedSize = productPressedShadowSize;
            interaction.clickedDistance = productPressedShadowDistance;
            interaction.clickedColor = productPressedShadowColor;
        }

        private void SelectProduct(JUShop.ShopProduct product)
        {
            selectedProduct = product;
            RefreshSelection();
        }

        /// <summary>
        /// Rows are recolored first, so the highlight follows the selection. When nothing is
        /// selected, every row shows the list color, the detail side shows the empty message and
        /// the purchase button is disabled.
        /// </summary>
        private void RefreshSelection()
        {
            foreach (KeyValuePair<JUShop.ShopProduct, Image> row in productRowBackgrounds)
            {
                if (row.Value) row.Value.color = row.Key == selectedProduct ? selectedColor : listColor;
            }

            if (selectedProduct == null)
            {
                if (selectedNameText) selectedNameText.text = "商品がありません";
                if (selectedTypeText) selectedTypeText.text = string.Empty;
                if (selectedDescriptionText) selectedDescriptionText.text = string.Empty;
                if (selectedPriceText) selectedPriceText.text = "-";
                if (selectedLimitText) selectedLimitText.text = string.Empty;
                if (purchaseButton) purchaseButton.interactable = false;
                return;
            }

            // The shop decides unlocked status and purchasability for this buyer. Interactable
            // follows CanPurchase on its own, independent of which label is chosen below.
            bool isAlreadyUnlocked = activeShop != null && activeShop.IsCostumeAlreadyUnlocked(selectedProduct, buyerInventory);
            bool canPurchase = activeShop != null && activeShop.CanPurchase(selectedProduct, buyerInventory);
            if (selectedNameText) selectedNameText.text = selectedProduct.ResolvedDetailDisplayName;
            if (selectedTypeText)
            {
                // Every type other than Costume gets the second label and accentColor.
                selectedTypeText.text = selectedProduct.Type == JUShop.ShopProduct.ProductType.Costume ? "コスチューム" : "弾薬";
                selectedTypeText.color = selectedProduct.Type == JUShop.ShopProduct.ProductType.Costume ? costumeAccentColor : accentColor;
            }
            if (selectedDescriptionText) selectedDescriptionText.text = selectedProduct.Description;
            if (selectedPriceText) selectedPriceText.text = string.Format("価格  {0:N0}", selectedProduct.Price);
            // An unlocked costume shows the unlocked label in place of the product's purchase
            // count text.
            if (selectedLimitText) selectedLimitText.text = isAlreadyUnlocked ? "アンロック済み" : selectedProduct.PurchaseCountText;
            if (purchaseButton) purchaseButton.interactable = canPurchase;
            // Label priority is: locked product, then already unlocked, then sold out, else the
            // normal purchase label. For example, a locked product that is also sold out shows the
            // locked label.
            if (purchaseButtonText)
            {
                if (selectedProduct.PurchaseLocked)
                {
                    purchaseButtonText.text = string.IsNullOrEmpty(lockedPurchaseButtonLabel)
                        ? "【製品版で解放されます】"
                        : lockedPurchaseButtonLabel;
                    return;
                }

                if (isAlreadyUnlocked)
                {
                    purchaseButtonText.text = "購入済み";
                    return;
                }

                purchaseButtonText.text = selectedProduct.IsSoldOut ? "売り切れ" : "購入";
            }
        }

        /// <summary>
        /// Currency is read before TryPurchase so the count-down starts from the balance before the
        /// purchase. On failure the shop supplies the reason text. The list is rebuilt in both
        /// cases so sold-out and limit states update.
        /// </summary>
        private void PurchaseProduct(JUShop.ShopProduct product)
        {
            if (activeShop == null || buyerInventory == null || product == null) return;

            int previousCurrency = buyerInventory.Currency;
            bool purchased = activeShop.TryPurchase(product, buyerInventory);
            if (purchased)
            {
                PlayPurchaseSound();
                StartCurrencyDecreaseAnimation(previousCurrency, buyerInventory.Currency);
            }
            SetFeedback(purchased ? "購入しました" : activeShop.GetFailureReason(product, buyerInventory));
            BuildProductCards();
        }

        /// <summary>
        /// Called from Awake and again before each sound, so a source destroyed at runtime is
        /// looked up or added again.
        /// </summary>
        private void EnsureAudioSource()
        {
            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();
            }
            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
            }

            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 0f;
        }

        /// <summary>
        /// Without a clip, no sound plays and no audio source is touched.
        /// </summary>
        private void PlayPurchaseSound()
        {
            if (purchaseSound == null) return;

            EnsureAudioSource();
            audioSource.PlayOneShot(purchaseSound, purchaseSoundVolume);
        }

        /// <summary>
        /// Forcing cancels a running count-down and writes the real balance. Without force, the
        /// text is left alone while an animation runs; otherwise it is rewritten only when the
        /// balance differs from what is shown. Selection is refreshed on every call while open, so
        /// the purchase button reacts to balance changes made elsewhere.
        /// </summary>
        private void RefreshCurrency(bool force = false)
        {
            if (force && currencyAnimationActive)
            {
                currencyAnimationActive = false;
            }

            if (currencyText && buyerInventory && (!currencyAnimationActive || force))
            {
                int actualCurrency = buyerInventory.Currency;
                if (force || !currencyDisplayInitialized || displayedCurrency != actualCurrency)
                {
                    displayedCurrency = actualCurrency;
                    currencyDisplayInitialized = true;
                    currencyText.text = string.Format("{0}  {1:N0}", currencyLabel, displayedCurrency);
                }
            }
            if (IsOpen) RefreshSelection();
        }

        /// <summary>
        /// If a count-down is already running, the new one starts from the value on screen, so
        /// quick repeated purchases never jump upward. Example: 1000 to 700 is at 850 when a second
        /// purchase leaves 400, so the new count runs 850 to 400. Both ends are floored at 0, and
        /// equal ends start no animation.
        /// </summary>
        private void StartCurrencyDecreaseAnimation(int from, int to)
        {
            if (currencyText == null) return;

            int visibleFrom = currencyAnimationActive ? displayedCurrency : from;
            currencyAnimationFrom = Mathf.Max(0, visibleFrom);
            currencyAnimationTo = Mathf.Max(0, to);
            displayedCurrency = currencyAnimationFrom;
            currencyDisplayInitialized = true;
            currencyAnimationStartTime = Time.unscaledTime;
            currencyAnimationActive = currencyAnimationFrom != currencyAnimationTo;
            currencyText.text = string.Format("{0}  {1:N0}", currencyLabel, displayedCurrency);
        }

        /// <summary>
        /// Example with the defaults: 1000 to 700 over 0.65 seconds. At 0.325 seconds the time
        /// fraction is 0.5, the ease-in-out curve gives 0.5 and the text shows 850. Unscaled time
        /// keeps the count running when the time scale is zero. The last step snaps to the target,
        /// so rounding or a curve that does not end at 1 cannot leave a stray value.
        /// </summary>
        private void UpdateCurrencyAnimation()
        {
            if (!currencyAnimationActive || currencyText == null) return;

            float duration = Mathf.Max(0.05f, currencyDecreaseDuration);
            float normalizedTime = Mathf.Clamp01((Time.unscaledTime - currencyAnimationStartTime) / duration);
            float normalizedValue = currencyDecreaseCurve != null
                ? Mathf.Clamp01(currencyDecreaseCurve.Evaluate(normalizedTime))
                : normalizedTime;
            displayedCurrency = Mathf.RoundToInt(Mathf.Lerp(currencyAnimationFrom, currencyAnimationTo, normalizedValue));
            currencyText.text = string.Format("{0}  {1:N0}", currencyLabel, displayedCurrency);

            if (normalizedTime < 1f) return;

            displayedCurrency = currencyAnimationTo;
            currencyText.text = string.Format("{0}  {1:N0}", currencyLabel, displayedCurrency);
            currencyAnimationActive = false;
        }

        /// <summary>
        /// Reuses the cached title text, or else finds the first text named Title, including
        /// inactive ones. The currency text shows the buyer's balance, or the label with 0 when
        /// there is no buyer.
        /// </summary>
        private void ApplyConfiguredLabels()
        {
            if (shopTitleText)
            {
                shopTitleText.text = shopTitleLabel;
            }
            else if (shopScreen)
            {
                Text[] texts = shopScreen.GetComponentsInChildren<Text>(true);
                for (int i = 0; i < texts.Length; i++)
                {
                    if (!texts[i] || texts[i].gameObject.name != "Title") continue;
                    shopTitleText = texts[i];
                    shopTitleText.text = shopTitleLabel;
                    break;
                }
            }

            if (currencyText)
            {
                currencyText.text = buyerInventory
                    ? string.Format("{0}  {1:N0}", currencyLabel, buyerInventory.Currency)
                    : currencyLabel + "  0";
            }
        }

        /// <summary>
        /// A non-empty message restarts the animation at the enlarged scale and full opacity; an
        /// empty one hides the text at base scale. The canvas group is prepared first so the base
        /// scale is captured before enlarging.
        /// </summary>
        private void SetFeedback(string message)
        {
            if (feedbackText == null) return;

            EnsureFeedbackCanvasGroup();
            feedbackAnimationActive = !string.IsNullOrEmpty(message);
            feedbackText.text = message;
            feedbackCanvasGroup.alpha = feedbackAnimationActive ? 1f : 0f;
            feedbackText.rectTransform.localScale = feedbackAnimationActive
                ? feedbackBaseScale * Mathf.Max(1f, feedbackAppearScale)
                : feedbackBaseScale;
            if (feedbackAnimationActive)
            {
                feedbackAnimationStartTime = Time.unscaledTime;
            }
        }

        /// <summary>
        /// The base scale is recaptured only while no animation runs, so the enlarged scale set by
        /// SetFeedback is never stored as the base.
        /// </summary>
        private void EnsureFeedbackCanvasGroup()
        {
            if (feedbackText == null) return;

            if (feedbackCanvasGroup == null)
            {
                feedbackCanvasGroup = feedbackText.GetComponent<CanvasGroup>();
                if (feedbackCanvasGroup == null)
                {
                    feedbackCanvasGroup = feedbackText.gameObject.AddComponent<CanvasGroup>();
                }
            }

            if (!feedbackAnimationActive)
            {
                feedbackBaseScale = feedbackText.rectTransform.localScale;
            }
        }

        /// <summary>
        /// Two phases are measured from the same start: the scale eases from feedbackAppearScale
        /// down to 1 over the appear time, and after the display time the alpha fades out. Example
        /// with the defaults: at 0.09 seconds the scale is 1.06 times the base, at 3.2 seconds the
        /// alpha is 0.5, and at 3.4 seconds the text is cleared and the animation stops.
        /// </summary>
        private void UpdateFeedbackAnimation()
        {
            if (!feedbackAnimationActive || feedbackText == null) return;

            EnsureFeedbackCanvasGroup();

            float elapsed = Time.unscaledTime - feedbackAnimationStartTime;
            float appearDuration = Mathf.Max(0.05f, feedbackAppearDuration);
            float appearTime = Mathf.Clamp01(elapsed / appearDuration);
            float eased = Mathf.SmoothStep(0f, 1f, appearTime);
            float scale = Mathf.Lerp(Mathf.Max(1f, feedbackAppearScale), 1f, eased);
            feedbackText.rectTransform.localScale = feedbackBaseScale * scale;

            float displayedDuration = Mathf.Max(0f, feedbackDisplayDuration);
            if (elapsed < displayedDuration)
            {
                feedbackCanvasGroup.alpha = 1f;
                return;
            }

            float fadeDuration = Mathf.Max(0.05f, feedbackFadeDuration);
            float fadeTime = Mathf.Clamp01((elapsed - displayedDuration) / fadeDuration);
            feedbackCanvasGroup.alpha = 1f - Mathf.SmoothStep(0f, 1f, fadeTime);
            if (fadeTime < 1f) return;

            feedbackAnimationActive = false;
            feedbackCanvasGroup.alpha = 0f;
            feedbackText.text = string.Empty;
            feedbackText.rectTransform.localScale = feedbackBaseScale;
        }

        /// <summary>
        /// Called every frame while open, from OnValidate in play mode, from Awake and at the end
        /// of BuildGeneratedUI. Each row gets its highlight color, a transparent name background
        /// and the primary text color. Its Name text is rewritten from ResolvedListDisplayName, so
        /// a changed display name shows without a rebuild.
        /// </summary>
        private void ApplyRuntimeStyle()
        {
            if (!shopScreen) return;

            CacheGeneratedStyleReferences();

            if (dimImage) dimImage.color = dimColor;
            if (panelImage) panelImage.color = panelColor;
            if (headerImage) headerImage.color = headerColor;
            if (listPanelImage) listPanelImage.color = listPanelColor;
            if (listHeaderImage) listHeaderImage.color = listHeaderColor;
            if (detailPanelImage) detailPanelImage.color = detailPanelColor;
            if (separatorImage) separatorImage.color = borderColor;
            ApplyBorder(panelImage);
            ApplyBorder(listPanelImage);
            ApplyBorder(detailPanelImage);

            if (shopTitleText) shopTitleText.color = primaryTextColor;
            if (currencyText) currencyText.color = primaryTextColor;
            if (listNameHeaderText) listNameHeaderText.color = accentColor;
            if (listPriceHeaderText) listPriceHeaderText.color = accentColor;
            if (selectedNameText) selectedNameText.color = primaryTextColor;
            if (selectedDescriptionText) selectedDescriptionText.color = secondaryTextColor;
            if (selectedLimitText) selectedLimitText.color = mutedTextColor;
            if (selectedPriceText) selectedPriceText.color = primaryTextColor;
            if (feedbackText) feedbackText.color = feedbackColor;

            if (closeButton && closeButton.targetGraphic) closeButton.targetGraphic.color = closeButtonColor;
            if (closeButtonText) closeButtonText.color = accentColor;
            if (purchaseButton && purchaseButton.targetGraphic) purchaseButton.targetGraphic.color = accentColor;
            if (purchaseButtonText) purchaseButtonText.color = purchaseButtonTextColor;
            // Keeps the type color matched to the selected product's type, using the same rule as
            // RefreshSelection.
            if (selectedTypeText)
            {
                selectedTypeText.color = selectedProduct != null &&
                    selectedProduct.Type == JUShop.ShopProduct.ProductType.Costume ? costumeAccentColor : accentColor;
            }

            foreach (KeyValuePair<JUShop.ShopProduct, Image> row in productRowBackgrounds)
            {
                if (!row.Value || row.Key == null) continue;
                row.Value.color = row.Key == selectedProduct ? selectedColor : listColor;
                Transform nameBackground = row.Value.transform.Find("NameBackground");
                if (nameBackground)
                {
                    Image nameBackgroundImage = nameBackground.GetComponent<Image>();
                    if (nameBackgroundImage) nameBackgroundImage.color = Color.clear;
                }
                Text[] rowTexts = row.Value.GetComponentsInChildren<Text>(true);
                for (int i = 0; i < rowTexts.Length; i++)
                {
                    if (!rowTexts[i]) continue;
                    rowTexts[i].color = primaryTextColor;
                    if (rowTexts[i].gameObject.name == "Name")
                    {
                        rowTexts[i].text = row.Key.ResolvedListDisplayName;
                    }
                }
            }
        }

        /// <summary>
        /// Lookups go by object name, include inactive objects, take the first match and fill only
        /// empty fields. References set by BuildGeneratedUI are therefore kept, and a hand-built
        /// screen gets styled when it uses the same names. Each button's label is the first Text
        /// under that button.
        /// </summary>
        private void CacheGeneratedStyleReferences()
        {
            Image[] images = shopScreen.GetComponentsInChildren<Image>(true);
            for (int i = 0; i < images.Length; i++)
            {
                if (!images[i]) continue;

                switch (images[i].gameObject.name)
                {
                    case "Shop Screen":
                        if (!dimImage) dimImage = images[i]; break;
                    case "Shop Panel":
                        if (!panelImage) panelImage = images[i]; break;
                    case "Header":
                        if (!headerImage) headerImage = images[i]; break;
                    case "ProductListPanel":
                        if (!listPanelImage) listPanelImage = images[i]; break;
                    case "ListHeader":
                        if (!listHeaderImage) listHeaderImage = images[i]; break;
                    case "ProductDetailPanel":
                        if (!detailPanelImage) detailPanelImage = images[i]; break;
                    case "Separator":
                        if (!separatorImage) separatorImage = images[i]; break;
                }
            }

            Text[] texts = shopScreen.GetComponentsInChildren<Text>(true);
            for (int i = 0; i < texts.Length; i++)
            {
                if (!texts[i]) continue;

                switch (texts[i].gameObject.name)
                {
                    case "Title":
                        if (!shopTitleText) shopTitleText = texts[i]; break;
                    case "NameHeader":
                        if (!listNameHeaderText) listNameHeaderText = texts[i]; break;
                    case "PriceHeader":
                        if (!listPriceHeaderText) listPriceHeaderText = texts[i]; break;
                }
            }

            if (!closeButtonText && closeButton) closeButtonText = closeButton.GetComponentInChildren<Text>(true);
            if (!purchaseButtonText && purchaseButton) purchaseButtonText = purchaseButton.GetComponentInChildren<Text>(true);
        }

        /// <summary>
        /// Example: a thickness of 1 gives an outline offset of (1, -1). A thickness of 0 adds no
        /// outline and disables an existing one, whose color is still updated.
        /// </summary>
        private void ApplyBorder(Image target)
        {
            if (!target) return;
            Outline outline = target.GetComponent<Outline>();
            if (!outline && borderThickness > 0f) outline = target.gameObject.AddComponent<Outline>();
            if (!outline) return;

            float thickness = Mathf.Max(0f, borderThickness);
            outline.enabled = thickness > 0f;
            outline.effectColor = borderColor;
            outline.effectDistance = new Vector2(thickness, -thickness);
            outline.useGraphicAlpha = true;
        }
        /// <summary>
        /// Builds the whole screen under a new overlay canvas that is a child of this object,
        /// scaled from a 1920 by 1080 reference with width and height weighted equally. Everything
        /// is placed with anchors: a header across the top 13 percent of the panel, and below it
        /// the list and detail panels split by productListWidthRatio. Each element is stored in its
        /// matching field, so the rest of the class treats it like an assigned one.
        /// </summary>
        private void BuildGeneratedUI()
        {
            GameObject canvasObject = CreateUIObject("Generated Shop Canvas", transform);
            Canvas canvas = canvasObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 50;

            CanvasScaler scaler = canvasObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            scaler.matchWidthOrHeight = 0.5f;
            canvasObject.AddComponent<GraphicRaycaster>();

            shopScreen = CreateUIObject("Shop Screen", canvasObject.transform);
            RectTransform screenRect = shopScreen.GetComponent<RectTransform>();
            SetRect(screenRect, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            dimImage = shopScreen.AddComponent<Image>();
            dimImage.color = dimColor;

            GameObject panel = CreateUIObject("Shop Panel", shopScreen.transform);
            panelImage = panel.AddComponent<Image>();
            panelImage.color = panelColor;

            // Centering runs before the anchors are read, so the panel uses the centered values.
            if (centerShopPanel)
            {
                CenterShopPanelAnchors();
            }

            // Taking the per-axis minimum and maximum, then clamping, turns swapped or
            // out-of-range anchors into a valid box. For example, a min x of 0.9 and a max x of
            // 0.2 give 0.2 to 0.9.
            Vector2 panelMin = new Vector2(
                Mathf.Clamp01(Mathf.Min(shopPanelAnchorMin.x, shopPanelAnchorMax.x)),
                Mathf.Clamp01(Mathf.Min(shopPanelAnchorMin.y, shopPanelAnchorMax.y)));
            Vector2 panelMax = new Vector2(
                Mathf.Clamp01(Mathf.Max(shopPanelAnchorMin.x, shopPanelAnchorMax.x)),
                Mathf.Clamp01(Mathf.Max(shopPanelAnchorMin.y, shopPanelAnchorMax.y)));
            SetRect(panel.GetComponent<RectTransform>(), panelMin, panelMax, Vector2.zero, Vector2.zero);

            headerImage = CreateImage("Header", panel.transform, headerColor);
            SetRect(headerImage.rectTransform, new Vector2(0f, 0.87f), Vector2.one, Vector2.zero, Vector2.zero);
            shopTitleText = CreateText("Title", headerImage.transform, shopTitleLabel, shopTitleFontSize, TextAnchor.MiddleLeft, primaryTextColor);
            shopTitleText.fontStyle = FontStyle.Bold;
            SetRect(shopTitleText.rectTransform, new Vector2(0.035f, 0f), new Vector2(0.45f, 1f), Vector2.zero, Vector2.zero);
            currencyText = CreateText("Currency", headerImage.transform, currencyLabel + "  0", currencyFontSize, TextAnchor.MiddleRight, primaryTextColor);
            SetRect(currencyText.rectTransform, new Vector2(0.580f, 0f), new Vector2(0.965f, 1f), Vector2.zero, Vector2.zero);

            listPanelImage = CreateImage("ProductListPanel", panel.transform, listPanelColor);
            float splitRatio = Mathf.Clamp(productListWidthRatio, 0.25f, 0.75f);
            SetRect(listPanelImage.rectTransform, new Vector2(0f, 0f), new Vector2(splitRatio, 0.87f), Vector2.zero, Vector2.zero);
            listHeaderImage = CreateImage("ListHeader", listPanelImage.transform, listHeaderColor);
            SetRect(listHeaderImage.rectTransform, new Vector2(0.02f, 0.820f), new Vector2(0.98f, 0.940f), Vector2.zero, Vector2.zero);
            listNameHeaderText = CreateText("NameHeader", listHeaderImage.transform, "商品名", listHeaderFontSize, TextAnchor.MiddleLeft, accentColor);
            listNameHeaderText.fontStyle = FontStyle.Bold;
            SetRect(listNameHeaderText.rectTransform, new Vector2(0f, 0f), new Vector2(0.72f, 1f), new Vector2(18f, 0f), new Vector2(-36f, 0f));
            listPriceHeaderText = CreateText(
                "PriceHeader",
                listHeaderImage.transform,
                "価格",
                listHeaderFontSize,
                TextAnchor.MiddleRight,
                accentColor);
            listPriceHeaderText.fontStyle = FontStyle.Bold;
            SetRect(listPriceHeaderText.rectTransform, new Vector2(0.72f, 0f), Vector2.one, new Vector2(-18f, 0f), new Vector2(-36f, 0f));
            // Rows fill the list panel between its header and the bottom strip that holds the
            // close button and feedback text.
            GameObject products = CreateUIObject("Products", listPanelImage.transform);
            SetRect(products.GetComponent<RectTransform>(), new Vector2(0.02f, 0.18f), new Vector2(0.98f, 0.810f), Vector2.zero, Vector2.zero);
            productsRoot = products.transform;

            closeButton = CreateButton("Close", listPanelImage.transform, "戻る", buttonFontSize);
            closeButton.targetGraphic.color = closeButtonColor;
            closeButtonText = closeButton.GetComponentInChildren<Text>();
            if (closeButtonText) closeButtonText.color = accentColor;
            SetRect(closeButton.transform as RectTransform, new Vector2(0.030f, 0.035f), new Vector2(0.25f, 0.130f), Vector2.zero, Vector2.zero);

            feedbackText = CreateText("Feedback", listPanelImage.transform, "", feedbackFontSize, TextAnchor.MiddleLeft, feedbackColor);
            SetRect(feedbackText.rectTransform, new Vector2(0.29f, 0.035f), new Vector2(0.96f, 0.13f), Vector2.zero, Vector2.zero);

            detailPanelImage = CreateImage("ProductDetailPanel", panel.transform, detailPanelColor);
            SetRect(detailPanelImage.rectTransform, new Vector2(splitRatio, 0f), new Vector2(1f, 0.87f), Vector2.zero, Vector2.zero);
            selectedTypeText = CreateText("ProductType", detailPanelImage.transform, "", detailTypeFontSize, TextAnchor.MiddleLeft, accentColor);
            selectedTypeText.fontStyle = FontStyle.Bold;
            SetRect(selectedTypeText.rectTransform, new Vector2(0.08f, 0.820f), new Vector2(0.92f, 0.92f), Vector2.zero, Vector2.zero);
            selectedNameText = CreateText("ProductName", detailPanelImage.transform, "", detailNameFontSize, TextAnchor.MiddleLeft, primaryTextColor);
            selectedNameText.fontStyle = FontStyle.Bold;
            SetRect(selectedNameText.rectTransform, new Vector2(0.08f, 0.67f), new Vector2(0.92f, 0.82f), Vector2.zero, Vector2.zero);
            separatorImage = CreateImage("Separator", detailPanelImage.transform, borderColor);
            separatorImage.raycastTarget = false;
            SetRect(separatorImage.rectTransform, new Vector2(0.08f, 0.650f), new Vector2(0.92f, 0.653f), Vector2.zero, Vector2.zero);
            selectedDescriptionText = CreateText("Description", detailPanelImage.transform, "", detailDescriptionFontSize, TextAnchor.UpperLeft, secondaryTextColor);
            SetRect(selectedDescriptionText.rectTransform, new Vector2(0.08f, 0.39f), new Vector2(0.92f, 0.61f), Vector2.zero, Vector2.zero);
            selectedLimitText = CreateText("PurchaseState", detailPanelImage.transform, "", purchaseStateFontSize, TextAnchor.MiddleLeft, mutedTextColor);
            SetRect(selectedLimitText.rectTransform, new Vector2(0.08f, 0.25f), new Vector2(0.55f, 0.34f), Vector2.zero, Vector2.zero);
            selectedPriceText = CreateText("Price", detailPanelImage.transform, "価格  0", detailPriceFontSize, TextAnchor.MiddleRight, primaryTextColor);
            selectedPriceText.fontStyle = FontStyle.Bold;
            SetRect(selectedPriceText.rectTransform, new Vector2(0.45f, 0.23f), new Vector2(0.92f, 0.36f), Vector2.zero, Vector2.zero);

            purchaseButton = CreateButton("PurchaseButton", detailPanelImage.transform, "購入", buttonFontSize);
            purchaseButton.targetGraphic.color = accentColor;
            purchaseButtonText = purchaseButton.GetComponentInChildren<Text>();
            purchaseButtonText.color = purchaseButtonTextColor;
            SetRect(purchaseButton.transform as RectTransform, new Vector2(0.14f, 0.070f), new Vector2(0.86f, 0.200f), Vector2.zero, Vector2.zero);
            // This styling pass applies border outlines and colors to the newly built objects.
            ApplyRuntimeStyle();
        }

        /// <summary>
        /// Keeps the width and height of the configured anchor box and centers it. Example: min
        /// (0.1, 0.1) and max (0.7, 0.9) give a size of (0.6, 0.8), so min becomes (0.2, 0.1) and
        /// max (0.8, 0.9). The default anchors are already centered and stay unchanged.
        /// </summary>
        private void CenterShopPanelAnchors()
        {
            Vector2 size = new Vector2(
                Mathf.Clamp01(Mathf.Abs(shopPanelAnchorMax.x - shopPanelAnchorMin.x)),
                Mathf.Clamp01(Mathf.Abs(shopPanelAnchorMax.y - shopPanelAnchorMin.y)));
            shopPanelAnchorMin = (Vector2.one - size) * 0.5f;
            shopPanelAnchorMax = shopPanelAnchorMin + size;
        }
        /// <summary>
        /// SetParent with false keeps the local layout values rather than preserving world
        /// position, which is what UI children need.
        /// </summary>
        private GameObject CreateUIObject(string objectName, Transform parent)
        {
            var obj = new GameObject(objectName, typeof(RectTransform));
            obj.transform.SetParent(parent, false);
            return obj;
        }

        /// <summary>
        /// Texts wrap horizontally and are cut off vertically rather than overflowing their rect.
        /// They use defaultFont, so ResolveUIFont must run first.
        /// </summary>
        private Text CreateText(string objectName, Transform parent, string text, int fontSize, TextAnchor alignment, Color color)
        {
            Text label = CreateUIObject(objectName, parent).AddComponent<Text>();
            label.font = defaultFont;
            label.text = text;
            label.fontSize = fontSize;
            label.alignment = alignment;
            label.color = color;
            label.horizontalOverflow = HorizontalWrapMode.Wrap;
            label.verticalOverflow = VerticalWrapMode.Truncate;
            return label;
        }

        private Image CreateImage(string objectName, Transform parent, Color color)
        {
            Image image = CreateUIObject(objectName, parent).AddComponent<Image>();
            image.color = color;
            return image;
        }

        /// <summary>
        /// The label child is named Text and stretched over the button, which is how
        /// ApplyConfiguredFontSize and CacheGeneratedStyleReferences find it. For the close and
        /// purchase buttons, ApplyRuntimeStyle replaces the colors set here.
        /// </summary>
        private Button CreateButton(string objectName, Transform parent, string label, int fontSize)
        {
            Image image = CreateImage(objectName, parent, ColorFromHex("#F5F7FF", 1f));
            Button button = image.gameObject.AddComponent<Button>();
            Text text = CreateText("Text", image.transform, label, fontSize, TextAnchor.MiddleCenter, ColorFromHex("#17314A", 1f));
            text.fontStyle = FontStyle.Bold;
            SetRect(text.rectTransform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            return button;
        }

        /// <summary>
        /// anchoredPosition and sizeDelta are relative to the anchor box, so zero for both makes
        /// the rect fill its anchors exactly.
        /// </summary>
        private static void SetRect(RectTransform rect, Vector2 anchorMin, Vector2 anchorMax, Vector2 anchoredPosition, Vector2 sizeDelta)
        {
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.anchoredPosition = anchoredPosition;
            rect.sizeDelta = sizeDelta;
        }

        /// <summary>
        /// The given alpha replaces any alpha parsed from the string.
        /// </summary>
        private static Color ColorFromHex(string html, float alpha)
        {
            ColorUtility.TryParseHtmlString(html, out Color color);
            color.a = alpha;
            return color;
        }
    }
}
