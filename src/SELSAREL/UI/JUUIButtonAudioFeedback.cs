/*
 * Adds click and hover sounds, plus an optional TrueShadow hover and press animation, to UI
 * Buttons found under this object or across all loaded scenes. OnEnable makes sure an AudioSource
 * exists and registers buttons. Update re-scans on an unscaled-time interval so buttons created at
 * runtime are picked up, and OnDisable unhooks everything. Registering a button adds
 * PlayClickSound to its onClick and attaches a relay component that sends pointer-enter events
 * back to PlayHoverSound. The set of registered buttons stops any button from being hooked twice
 * across repeated scans.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SELSAREL.UI
{
    [AddComponentMenu("JU TPS/UI/JU UI Button Audio Feedback")]
    [DisallowMultipleComponent]
    public sealed class JUUIButtonAudioFeedback : MonoBehaviour
    {
        [Header("Button Audio")]
        [Tooltip("ボタン効果音を再生するAudio Sourceです。未指定の場合は自動で作成します。")]
        [SerializeField] private AudioSource audioSource;

        [Tooltip("ボタンをクリックしたときに再生する音です。")]
        [SerializeField] private AudioClip clickSound;

        [Tooltip("マウスカーソルがボタンの上に入ったときに再生する音です。")]
        [SerializeField] private AudioClip hoverSound;

        [Tooltip("クリック音の音量です。")]
        [Range(0f, 1f)]
        [SerializeField] private float clickSoundVolume = 1f;

        [Tooltip("カーソル通過音の音量です。")]
        [Range(0f, 1f)]
        [SerializeField] private float hoverSoundVolume = 1f;

        [Header("Button Search")]
        [Tooltip("有効にすると、このオブジェクトの子だけでなく、ロード済みシーン内の全Buttonを登録します。単独の管理オブジェクトとして置く場合は有効にしてください。")]
        [SerializeField] private bool searchLoadedScenes = true;

        [Tooltip("非表示中の子Buttonも登録します。")]
        [SerializeField] private bool includeInactive = true;

        [Tooltip("Play中に自動生成されたButtonを探す間隔です。")]
        [Min(0.1f)]
        [SerializeField] private float refreshInterval = 0.5f;

        [Header("TrueShadow Hover Animation")]
        [Tooltip("登録したButtonへTrueShadowを付け、ホバー時に沈み込んで見える影アニメーションを自動設定します。")]
        [SerializeField] private bool applyTrueShadowHoverAnimation = true;

        [Tooltip("通常時の影のぼかしサイズです。")]
        [Min(0f)]
        [SerializeField] private float normalShadowSize = 8f;

        [Tooltip("通常時の影の距離です。")]
        [Min(0f)]
        [SerializeField] private float normalShadowDistance = 5f;

        [Tooltip("通常時の影の角度です。")]
        [Range(0f, 360f)]
        [SerializeField] private float normalShadowAngle = 90f;

        [Tooltip("通常時の影の色です。")]
        [SerializeField] private Color normalShadowColor = new Color(0f, 0f, 0f, 0.35f);

        [Tooltip("ホバー時の影のぼかしサイズです。小さくするとボタンが面へ近づいて見えます。")]
        [Min(0f)]
        [SerializeField] private float hoverShadowSize = 3f;

        [Tooltip("ホバー時の影の距離です。小さくするとボタンが沈んで見えます。")]
        [Min(0f)]
        [SerializeField] private float hoverShadowDistance = 1f;

        [Tooltip("ホバー時の影の色です。")]
        [SerializeField] private Color hoverShadowColor = new Color(0f, 0f, 0f, 0.22f);

        [Tooltip("押下時の影のぼかしサイズです。")]
        [Min(0f)]
        [SerializeField] private float pressedShadowSize = 1f;

        [Tooltip("押下時の影の距離です。")]
        [Min(0f)]
        [SerializeField] private float pressedShadowDistance = 0f;

        [Tooltip("押下時の影の色です。")]
        [SerializeField] private Color pressedShadowColor = new Color(0f, 0f, 0f, 0.15f);

        [Tooltip("影が状態間を移動する滑らかさです。")]
        [Min(0.01f)]
        [SerializeField] private float shadowAnimationSmoothTime = 0.08f;

        /// <summary>
        /// Add returns false for a button already present, which is what keeps repeated scans from
        /// stacking onClick listeners. Destroyed buttons compare equal to null under Unity's == and
        /// are pruned on each refresh.
        /// </summary>
        private readonly HashSet<Button> registeredButtons = new HashSet<Button>();
        /// <summary>
        /// Uses unscaled time, so scanning continues while Time.timeScale is 0, for example in a
        /// paused menu.
        /// </summary>
        private float nextRefreshTime;

        private void OnEnable()
        {
            EnsureAudioSource();
            RefreshButtons();
            // The interval is floored at 0.1 seconds in code as well as by the Min attribute. For
            // example, refreshInterval 0.5 at unscaled time 10 schedules the next scan for 10.5.
            nextRefreshTime = Time.unscaledTime + Mathf.Max(0.1f, refreshInterval);
        }

        private void Update()
        {
            if (Time.unscaledTime < nextRefreshTime)
            {
                return;
            }

            nextRefreshTime = Time.unscaledTime + Mathf.Max(0.1f, refreshInterval);
            RefreshButtons();
        }

        private void OnDisable()
        {
            // The registered set is cleared here, so the next OnEnable adds the listeners back
            // rather than skipping the buttons as duplicates.
            UnregisterButtons();
        }

        [ContextMenu("Refresh Buttons")]
        public void RefreshButtons()
        {
            // Drops entries whose buttons were destroyed, so the set does not keep growing as
            // buttons come and go.
            registeredButtons.RemoveWhere(button => button == null);

            // Scene-wide search covers every loaded scene, not only this hierarchy. Otherwise only
            // children of this object are found, and includeInactive decides whether buttons on
            // inactive objects are included in either case.
            Button[] buttons = searchLoadedScenes ? FindObjectsOfType<Button>(includeInactive) : GetComponentsInChildren<Button>(includeInactive);
            for (int i = 0; i < buttons.Length; i++)
            {
                RegisterButton(buttons[i]);
            }
        }

        private void RegisterButton(Button button)
        {
            if (button == null || !registeredButtons.Add(button))
            {
                return;
            }

            button.onClick.AddListener(PlayClickSound);

            // An existing relay is reused rather than duplicated. Configure overwrites its owner,
            // so if several managers register the same button, the last one to do so receives its
            // hover events.
            JUUIButtonHoverSoundRelay relay = button.GetComponent<JUUIButtonHoverSoundRelay>();
            if (relay == null)
            {
                relay = button.gameObject.AddComponent<JUUIButtonHoverSoundRelay>();
            }

            relay.Configure(this, button);
            ApplyTrueShadowHoverAnimation(button);
        }

        private void ApplyTrueShadowHoverAnimation(Button button)
        {
            if (!applyTrueShadowHoverAnimation || button == null)
            {
                return;
            }

            // The shadow goes on the button's target graphic, falling back to a Graphic on the
            // button itself. A button with neither gets sounds but no shadow.
            Graphic targetGraphic = button.targetGraphic;
            if (targetGraphic == null)
            {
                targetGraphic = button.GetComponent<Graphic>();
            }
            if (targetGraphic == null)
            {
                return;
            }

            GameObject targetObject = targetGraphic.gameObject;
            // A button that already has an interaction animation is left untouched. Its existing
            // settings are kept, and inspector changes made here are not re-applied to it on later
            // scans.
            if (targetObject.GetComponent<LeTai.TrueShadow.TrueShadowInteractionAnimation>() != null)
            {
                return;
            }

            LeTai.TrueShadow.TrueShadow shadow = targetObject.GetComponent<LeTai.TrueShadow.TrueShadow>();
            if (shadow == null)
            {
                shadow = targetObject.AddComponent<LeTai.TrueShadow.TrueShadow>();
            }

            // The base shadow is set to the normal state, which the animation moves away from and
            // back to.
            shadow.Size = normalShadowSize;
            shadow.OffsetAngle = normalShadowAngle;
            shadow.OffsetDistance = normalShadowDistance;
            shadow.Color = normalShadowColor;

            LeTai.TrueShadow.TrueShadowInteractionAnimation animation = targetObject.GetComponent<LeTai.TrueShadow.TrueShadowInteractionAnimation>();
            if (animation == null)
            {
                animation = targetObject.AddComponent<LeTai.TrueShadow.TrueShadowInteractionAnimation>();
            }

            // The smooth time is floored at 0.01 seconds, matching the Min attribute.
            animation.smoothTime = Mathf.Max(0.01f, shadowAnimationSmoothTime);
            animation.autoDeselect = true;
            // The selected state reuses the normal values, so a selected button looks the same as
            // an idle one.
            animation.selectedSize = normalShadowSize;
            animation.selectedDistance = normalShadowDistance;
            animation.selectedColor = normalShadowColor;
            animation.hoverSize = hoverShadowSize;
            animation.hoverDistance = hoverShadowDistance;
            animation.hoverColor = hoverShadowColor;
            animation.clickedSize = pressedShadowSize;
            animation.clickedDistance = pressedShadowDistance;
            animation.clickedColor = pressedShadowColor;
        }

        private void UnregisterButtons()
        {
            foreach (Button button in registeredButtons)
            {
                if (button == null)
                {
                    continue;
                }

                button.onClick.RemoveListener(PlayClickSound);
                JUUIButtonHoverSoundRelay relay = button.GetComponent<JUUIButtonHoverSoundRelay>();
                if (relay != null)
                {
                    // Only clears the relay if this component still owns it, so a registration
                    // made by another manager survives.
                    relay.ClearOwner(this);
                }
            }

            registeredButtons.Clear();
        }

        private void EnsureAudioSource()
        {
            // The source is resolved in order: the serialized reference, then an AudioSource on
            // this object, then a newly added one.
            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();
            }

            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
            }

            audioSource.playOnAwake = false;
            // A spatialBlend of 0 makes the sound fully 2D, so UI sounds play at the same loudness
            // wherever the listener is.
            audioSource.spatialBlend = 0f;
        }

        private void PlayClickSound()
        {
            PlaySound(clickSound, clickSoundVolume);
        }

        internal void PlayHoverSound(Button button)
        {
            // Hover sounds are silent for inactive or non-interactable buttons, and a relay whose
            // button was cleared passes null, which is also ignored.
            if (button == null || !button.IsActive() || !button.IsInteractable())
            {
                return;
            }

            PlaySound(hoverSound, hoverSoundVolume);
        }

        private void PlaySound(AudioClip clip, float volume)
        {
            if (clip == null)
            {
                return;
            }

            // Called again here in case the audio source was destroyed after OnEnable.
            EnsureAudioSource();
            // PlayOneShot lets rapid hovers and clicks overlap instead of cutting each other off.
            // The volume is clamped to 0–1 whatever the serialized value is.
            audioSource.PlayOneShot(clip, Mathf.Clamp01(volume));
        }
    }

    /// <summary>
    /// The empty menu path hides this component from the Add Component menu. It is added to each
    /// button at registration.
    /// </summary>
    [AddComponentMenu("")]
    internal sealed class JUUIButtonHoverSoundRelay : MonoBehaviour, IPointerEnterHandler
    {
        private JUUIButtonAudioFeedback owner;
        private Button button;

        internal void Configure(JUUIButtonAudioFeedback newOwner, Button targetButton)
        {
            owner = newOwner;
            button = targetButton;
        }

        internal void ClearOwner(JUUIButtonAudioFeedback currentOwner)
        {
            if (owner != currentOwner)
            {
                return;
            }

            owner = null;
            button = null;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // After ClearOwner the owner is null, so pointer-enter events on the button are
            // ignored until it is registered again.
            if (owner != null)
            {
                owner.PlayHoverSound(button);
            }
        }
    }
}
