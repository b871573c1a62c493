/*
 * Makes an object with JUHealth act as a resettable shooting target in one named scene. It sets
 * max health, keeps a world-space HP bar facing the camera, and refills health in one step after a
 * quiet period. On death it plays a sound and then either fractures or destroys the object, or
 * breaks it and later respawns it in place. Awake configures health, subscribes HandleDamaged and
 * HandleDeath, caches the starting pose and component states, and builds the bar. LateUpdate keeps
 * regeneration off, runs the instant recovery and redraws the bar. The flags deathHandled and
 * recoveryPending are shared between the event handlers, LateUpdate and the death coroutine.
 */
using LANSATIA;
using SELSAREL.DestructibleSystem;
using SELSAREL.FX;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SELSAREL
{
    [AddComponentMenu("JU TPS/Additionals/JU Shooting Target Health")]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(JUHealth))]
    public sealed class JUShootingTargetHealth : MonoBehaviour
    {
        [Header("Scene")]
        [SerializeField] private string enabledSceneName = "SampleScene";

        [Header("Health")]
        [SerializeField, Min(1f)] private float maxHealth = 100f;
        [Header("Damage Number")]
        [Tooltip("射撃標的に与えたダメージ数値を画面に表示します。")]
        [SerializeField] private bool showDamageNumber;
        /// <summary>
        /// Seconds from death to the break or destroy step; zero still waits one frame.
        /// </summary>
        [SerializeField, Min(0f)] private float destructionDelay = 0.05f;

        [Header("Instant Recovery")]
        [Tooltip("最後にダメージを受けてからHPを一気に満タンへ戻すまでの秒数です。")]
        [SerializeField, Min(0f)] private float recoveryDelay = 3.0f;

        [Header("Respawn")]
        [Tooltip("破壊された射撃標的を、開始時と同じ位置・回転で復活させます。")]
        [SerializeField] private bool respawnAfterDestruction = true;
        [Tooltip("標的が壊れてから復活するまでの秒数です。")]
        [SerializeField, Min(0f)] private float respawnDelay = 3f;
        [Header("Destruction Audio")]
        [Tooltip("射撃標的のHPが0になって壊れるときに再生する音です。")]
        [SerializeField] private AudioClip destructionSound;
        [Tooltip("射撃標的の破壊音の音量です。")]
        [SerializeField, Range(0f, 1f)] private float destructionSoundVolume = 1f;

        [Header("World Health Bar")]
        [SerializeField] private bool showHealthBar = true;
        [SerializeField, Min(0f)] private float heightOffset = 0.2f;
        /// <summary>
        /// The bar is laid out at pixelSize canvas units and scaled so its width spans worldWidth
        /// world units, e.g. 0.9 / 160 = 0.005625 per unit.
        /// </summary>
        [SerializeField, Min(0.01f)] private float worldWidth = 0.9f;
        [SerializeField] private Vector2 pixelSize = new(160f, 14f);
        [SerializeField] private Color backgroundColor = new(0.03f, 0.03f, 0.03f, 0.9f);
        [SerializeField] private Color fullHealthColor = new(0.15f, 0.9f, 0.2f, 1f);
        [SerializeField] private Color emptyHealthColor = new(0.9f, 0.12f, 0.08f, 1f);
        [SerializeField] private int sortingOrder = 100;

        private JUHealth health;
        private DestructibleObject destructible;
        private Renderer targetRenderer;
        private RectTransform healthBarRoot;
        private Image healthFill;
        private RectTransform healthFillRect;
        private Camera targetCamera;
        /// <summary>
        /// Set on the first death and cleared only in RespawnTarget; repeated deaths are ignored
        /// and no instant recovery runs while it is set.
        /// </summary>
        private bool deathHandled;
        private bool recoveryPending;
        /// <summary>
        /// Time of the latest hit with positive RealDamage, the start of the recovery wait.
        /// </summary>
        private float lastDamageTime;
        private Vector3 initialPosition;
        private Quaternion initialRotation;
        /// <summary>
        /// Each enabled-state array is index-aligned with its component array and filled once in
        /// CacheRespawnState, so respawn restores the Awake-time state rather than the state at
        /// death.
        /// </summary>
        private Renderer[] targetRenderers;
        private bool[] targetRendererEnabledStates;
        private Collider[] targetColliders;
        private bool[] targetColliderEnabledStates;
        private Rigidbody targetRigidbody;
        private bool initialRigidbodyIsKinematic;
        private bool initialRigidbodyUseGravity;
        private RigidbodyConstraints initialRigidbodyConstraints;
        private bool destructibleInitiallyEnabled;
        /// <summary>
        /// The fractured copy spawned in respawn mode; RespawnTarget destroys it.
        /// </summary>
        private GameObject activeFracturedObject;

        private void Awake()
        {
            // Returning here leaves health unconfigured, no events subscribed and no bar created.
            if (!string.IsNullOrWhiteSpace(enabledSceneName)
                && !string.Equals(
                    UnityEngine.SceneManagement.SceneManager.GetActiveScene().name,
                    enabledSceneName,
                    System.StringComparison.OrdinalIgnoreCase))
            {
                enabled = false;
                return;
            }

            destructible = GetComponent<DestructibleObject>();
            if (destructible != null)
            {
                destructible.RequireHealthDepletedForBulletImpact = true;
            }

            health = GetComponent<JUHealth>();
            if (health == null)
            {
                Debug.LogError($"JUShootingTargetHealth: JUHealth is missing on {name}.", this);
                enabled = false;
                return;
            }

            // A dead health is revived with ResetHealth, otherwise it is filled to the new max.
            float configuredMaxHealth = Mathf.Max(1f, maxHealth);
            health.SetMaxHealth(configuredMaxHealth);
            if (health.IsDead)
            {
                health.ResetHealth();
            }
            else
            {
                health.SetHealth(configuredMaxHealth);
            }
            // Regeneration is switched off so that only UpdateInstantRecovery refills health;
            // LateUpdate repeats this, overwriting settings changed elsewhere.
            DisableGradualHealthRecovery();
            health.OnDamaged += HandleDamaged;
            health.OnDeath += HandleDeath;
            // The pose and component states captured here, before any damage, are what
            // RespawnTarget restores.
            CacheRespawnState();

            targetRenderer = GetComponentInChildren<Renderer>(true);
            if (showHealthBar)
            {
                CreateHealthBar();
                RefreshHealthBar();
                UpdateHealthBarTransform();
            }
        }

        /// <summary>
        /// Runs after every Update, so the bar uses this frame's transforms.
        /// </summary>
        private void LateUpdate()
        {
            DisableGradualHealthRecovery();
            UpdateInstantRecovery();

            if (healthBarRoot != null)
            {
                RefreshHealthBar();
                UpdateHealthBarTransform();
            }
        }

        private void DisableGradualHealthRecovery()
        {
            if (health == null)
            {
                return;
            }

            JUHealth.HealthRegenerationSettings regeneration = health.HealthRegeneration;
            // A delay of float.MaxValue with zero speed counts as already off, so the settings are
            // not reassigned each frame.
            if (regeneration.Delay == float.MaxValue && Mathf.Approximately(regeneration.Speed, 0f))
            {
                return;
            }

            health.HealthRegeneration = new JUHealth.HealthRegenerationSettings
            {
                Delay = float.MaxValue,
                Speed = 0f
            };
        }

        private void UpdateInstantRecovery()
        {
            if (!recoveryPending || health == null)
            {
                return;
            }
            // Pending recovery is dropped on death, or when health is already full again by other
            // means.
            if (deathHandled || health.IsDead)
            {
                recoveryPending = false;
                return;
            }
            if (health.Health >= health.MaxHealth)
            {
                recoveryPending = false;
                return;
            }
            // A hit at t=10 with a 3 s delay waits through t=12.9 and refills at t>=13; each new
            // hit moves lastDamageTime and restarts the wait.
            if (Time.time - lastDamageTime < Mathf.Max(0f, recoveryDelay))
            {
                return;
            }

            health.SetHealth(health.MaxHealth);
            recoveryPending = false;
            RefreshHealthBar();
        }

        private void OnDestroy()
        {
            if (health != null)
            {
                health.OnDamaged -= HandleDamaged;
                health.OnDeath -= HandleDeath;
            }
        }

        private void HandleDamaged(IHealth.DamageResultInfo result)
        {
            RefreshHealthBar();

            // Only positive damage restarts the recovery wait and shows a number; zero-damage hits
            // only redraw the bar.
            if (result.RealDamage > 0f)
            {
                lastDamageTime = Time.time;
                // No recovery is scheduled when the hit left the target dead or at full health.
                recoveryPending = health != null && !health.IsDead && health.Health < health.MaxHealth;
                if (showDamageNumber)
                {
                    HitMarkerEffect.ShowDamageNumber(result.HitPosition, result.RealDamage, false);
                }
            }
        }

        private void HandleDeath()
        {
            if (deathHandled)
            {
                return;
            }
            deathHandled = true;
            recoveryPending = false;

            // Only in respawn mode are the destructible's fracture suppressed and the component
            // disabled; RespawnTarget restores both.
            if (respawnAfterDestruction && destructible != null)
            {
                destructible.FractureSuppressed = true;
                destructible.enabled = false;
            }

            PlayDestructionSound();
            RefreshHealthBar();
            StartCoroutine(DestroyAfterDeath());
        }

        private void PlayDestructionSound()
        {
            if (destructionSound == null)
            {
                return;
            }

            AudioSource.PlayClipAtPoint(
                destructionSound,
                transform.position,
                destructionSoundVolume);
        }

        private IEnumerator DestroyAfterDeath()
        {
            // Zero or negative delay still yields one frame before the break step.
            if (destructionDelay > 0f)
            {
                yield return new WaitForSeconds(destructionDelay);
            }
            else
            {
                yield return null;
            }

            // Without respawn, the destructible fractures itself when it has a fractured prefab;
            // otherwise the whole object is destroyed.
            if (!respawnAfterDestruction)
            {
                if (destructible != null && destructible.FracturedObject != null)
                {
                    destructible.FractureSuppressed = false;
                    destructible.FractureThisObject();
                }
                else
                {
                    Destroy(gameObject);
                }
                yield break;
            }

            // With respawn, the original stays alive but hidden while a fractured copy is shown.
            BreakTargetWithoutDestroyingOriginal();

            float waitSeconds = Mathf.Max(0f, respawnDelay);
            if (waitSeconds > 0f)
            {
                yield return new WaitForSeconds(waitSeconds);
            }
            else
            {
                yield return null;
            }

            RespawnTarget();
        }

        private void CacheRespawnState()
        {
            initialPosition = transform.position;
            initialRotation = transform.rotation;

            targetRenderers = GetComponentsInChildren<Renderer>(true);
            targetRendererEnabledStates = new bool[targetRenderers.Length];
            for (int index = 0; index < targetRenderers.Length; index++)
            {
                targetRendererEnabledStates[index] = targetRenderers[index] != null && targetRenderers[index].enabled;
            }

            targetColliders = GetComponentsInChildren<Collider>(true);
            targetColliderEnabledStates = new bool[targetColliders.Length];
            for (int index = 0; index < targetColliders.Length; index++)
            {
                targetColliderEnabledStates[index] = targetColliders[index] != null && targetColliders[index].enabled;
            }

            targetRigidbody = GetComponent<Rigidbody>();
            if (targetRigidbody != null)
            {
                initialRigidbodyIsKinematic = targetRigidbody.isKinematic;
                initialRigidbodyUseGravity = targetRigidbody.useGravity;
                initialRigidbodyConstraints = targetRigidbody.constraints;
            }

            destructibleInitiallyEnabled = destructible != null && destructible.enabled;
        }

        private void BreakTargetWithoutDestroyingOriginal()
        {
            // Repeats the destructible's fracture by hand: its sound, its FracturedObject at
            // PositionOffset with the same rotation, but without destroying the original.
            if (destructible != null && destructible.FracturedObject != null)
            {
                if (destructible.FractureSound != null)
                {
                    AudioSource.PlayClipAtPoint(
                        destructible.FractureSound,
                        transform.position,
                        destructible.FractureSoundVolume);
                }

                activeFracturedObject = Instantiate(
                    destructible.FracturedObject,
                    transform.position + destructible.PositionOffset,
                    transform.rotation);

                // The copy is moved by the difference of combined renderer bound centers; an
                // original centered at y=1 and a copy at y=0.5 moves the copy up 0.5.
                if (destructible.AlignFracturedObjectToOriginalBounds
                    && TryGetRenderBounds(gameObject, out Bounds originalBounds)
                    && TryGetRenderBounds(activeFracturedObject, out Bounds fracturedBounds))
                {
                    activeFracturedObject.transform.position += originalBounds.center - fracturedBounds.center;
                }
            }

            // Hiding comes after the bounds were measured, since TryGetRenderBounds skips disabled
            // renderers.
            SetTargetActiveState(false);
        }

        private void RespawnTarget()
        {
            if (activeFracturedObject != null)
            {
                Destroy(activeFracturedObject);
                activeFracturedObject = null;
            }

            // The rigidbody pose is set as well, so the physics pose matches the transform at
            // once.
            transform.SetPositionAndRotation(initialPosition, initialRotation);
            if (targetRigidbody != null)
            {
                targetRigidbody.position = initialPosition;
                targetRigidbody.rotation = initialRotation;
                // These restore the Awake-time settings that SetTargetActiveState(false)
                // overwrote; velocities are cleared only when the restored body is non-kinematic.
                targetRigidbody.constraints = initialRigidbodyConstraints;
                targetRigidbody.useGravity = initialRigidbodyUseGravity;
                targetRigidbody.isKinematic = initialRigidbodyIsKinematic;
                if (!targetRigidbody.isKinematic)
                {
                    targetRigidbody.velocity = Vector3.zero;
                    targetRigidbody.angularVelocity = Vector3.zero;
                }
            }

            // Renderers, colliders and the bar come back before health is reset and the death
            // flags are cleared.
            SetTargetActiveState(true);
            if (health != null)
            {
                health.ResetHealth();
            }
            deathHandled = false;
            recoveryPending = false;

            if (destructible != null)
            {
                destructible.FractureSuppressed = false;
                destructible.enabled = destructibleInitiallyEnabled;
            }

            RefreshHealthBar();
            UpdateHealthBarTransform();
        }

        private void SetTargetActiveState(bool active)
        {
            if (targetRenderers != null)
            {
                for (int index = 0; index < targetRenderers.Length; index++)
                {
                    if (targetRenderers[index] != null)
                    {
                        // On show, a component is enabled only if it was enabled at cache time; on
                        // hide, every cached one is turned off.
                        targetRenderers[index].enabled = active && targetRendererEnabledStates[index];
                    }
                }
            }

            if (targetColliders != null)
            {
                for (int index = 0; index < targetColliders.Length; index++)
                {
                    if (targetColliders[index] != null)
                    {
                        targetColliders[index].enabled = active && targetColliderEnabledStates[index];
                    }
                }
            }

            // Hiding freezes the body as kinematic without gravity; showing does nothing here,
            // because RespawnTarget restores the settings before calling.
            if (targetRigidbody != null && !active)
            {
                if (!targetRigidbody.isKinematic)
                {
                    targetRigidbody.velocity = Vector3.zero;
                    targetRigidbody.angularVelocity = Vector3.zero;
                }
                targetRigidbody.useGravity = false;
                targetRigidbody.isKinematic = true;
            }

            if (healthBarRoot != null)
            {
                // The bar exists only if showHealthBar was true in Awake.
                healthBarRoot.gameObject.SetActive(active && showHealthBar);
            }
        }

        private static bool TryGetRenderBounds(
            GameObject target,
            out Bounds bounds)
        {
            bounds = default;
            if (target == null)
            {
                return false;
            }

            // Inactive children are searched, but disabled renderers are skipped; if none are
            // enabled it returns false and alignment is skipped.
            Renderer[] renderers = target.GetComponentsInChildren<Renderer>(true);
            bool hasBounds = false;
            foreach (Renderer renderer in renderers)
            {
                if (renderer == null || !renderer.enabled)
                {
                    continue;
                }

                if (!hasBounds)
                {
                    bounds = renderer.bounds;
                    hasBounds = true;
                }
                else
                {
                    bounds.Encapsulate(renderer.bounds);
                }
            }

            return hasBounds;
        }

        private void CreateHealthBar()
        {
            var rootObject = new GameObject(
                "Shooting Target HP Bar",
                typeof(RectTransform),
                typeof(Canvas));
            healthBarRoot = rootObject.GetComponent<RectTransform>();
            // Parented to the target without keeping world position, so the bar moves with it and
            // inherits its scale, which UpdateHealthBarTransform divides out.
            healthBarRoot.SetParent(transform, false);
            healthBarRoot.sizeDelta = new Vector2(Mathf.Max(1f, pixelSize.x), Mathf.Max(1f, pixelSize.y));

            Canvas canvas = rootObject.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.WorldSpace;
            // Override sorting lets this canvas use its own sortingOrder.
            canvas.overrideSorting = true;
            canvas.sortingOrder = sortingOrder;

            RectTransform background = CreateImage("Background", healthBarRoot, backgroundColor).rectTransform;
            Stretch(background, Vector2.zero, Vector2.zero);

            healthFill = CreateImage("Fill", healthBarRoot, fullHealthColor);
            healthFill.type = Image.Type.Simple;
            healthFillRect = healthFill.rectTransform;
            healthFillRect.anchorMin = Vector2.zero;
            healthFillRect.anchorMax = Vector2.one;
            // A 2-unit inset keeps a background border around the fill.
            healthFillRect.offsetMin = new Vector2(2f, 2f);
            healthFillRect.offsetMax = new Vector2(-2f, -2f);
        }

        private static Image CreateImage(string objectName, Transform parent, Color color)
        {
            var imageObject = new GameObject(
                objectName,
                typeof(RectTransform),
                typeof(CanvasRenderer),
                typeof(Image));
            imageObject.transform.SetParent(parent, false);
            Image image = imageObject.GetComponent<Image>();
            image.color = color;
            // The bar's images take no part in UI raycasts.
            image.raycastTarget = false;
            return image;
        }

        private static void Stretch(RectTransform rect, Vector2 offsetMin, Vector2 offsetMax)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = offsetMin;
            rect.offsetMax = offsetMax;
        }

        private void RefreshHealthBar()
        {
            if (healthFill == null || healthFillRect == null || health == null)
            {
                return;
            }

            // The fill width follows anchorMax.x; at 0.25 health the fill covers the left quarter
            // minus the inset, colored a quarter of the way from the empty to the full color.
            float normalizedHealth = Mathf.Clamp01(health.NormalizedHealth);
            healthFill.fillAmount = normalizedHealth;
            // Below 0.0001 the fill is hidden, since its inset rect would have no usable width.
            healthFill.enabled = normalizedHealth > 0.0001f;
            healthFillRect.anchorMax = new Vector2(normalizedHealth, 1f);
            healthFillRect.offsetMin = new Vector2(2f, 2f);
            healthFillRect.offsetMax = new Vector2(-2f, -2f);
            healthFill.color = Color.Lerp(emptyHealthColor, fullHealthColor, normalizedHealth);
        }

        private void UpdateHealthBarTransform()
        {
            if (healthBarRoot == null)
            {
                return;
            }

            if (targetRenderer == null)
            {
                targetRenderer = GetComponentInChildren<Renderer>(true);
            }

            // Without a renderer the bar sits heightOffset above the pivot; with one, bounds
            // center y=1, extents y=0.5 and offset 0.2 give y=1.7.
            Vector3 worldPosition = transform.position + Vector3.up * heightOffset;
            if (targetRenderer != null)
            {
                Bounds bounds = targetRenderer.bounds;
                worldPosition = bounds.center + Vector3.up * (bounds.extents.y + heightOffset);
            }
            healthBarRoot.position = worldPosition;

            // Camera.main is queried only when the cached camera is missing or inactive.
            if (targetCamera == null || !targetCamera.isActiveAndEnabled)
            {
                targetCamera = Camera.main;
            }
            if (targetCamera != null)
            {
                // Copying the camera rotation keeps the bar parallel to the screen.
                healthBarRoot.rotation = targetCamera.transform.rotation;
            }

            // Dividing by the parent's lossy scale keeps the world size fixed: width 0.9, 160
            // pixels and parent scale 2 give local 0.0028125. Abs and the 0.0001 floor avoid
            // negative scale and division by zero.
            float pixelsToWorldScale = worldWidth / Mathf.Max(1f, pixelSize.x);
            Vector3 parentLossyScale = transform.lossyScale;
            healthBarRoot.localScale = new Vector3(
                pixelsToWorldScale / Mathf.Max(0.0001f, Mathf.Abs(parentLossyScale.x)),
                pixelsToWorldScale / Mathf.Max(0.0001f, Mathf.Abs(parentLossyScale.y)),
                pixelsToWorldScale / Mathf.Max(0.0001f, Mathf.Abs(parentLossyScale.z)));
        }
    }
}
