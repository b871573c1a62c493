/*
 * Draws a generated gradient quad as a backdrop for the camera this component sits on, in edit
 * mode as well as play mode. OnEnable and every LateUpdate call RefreshBackground, which builds a
 * hidden child object with its own mesh and material on first need and hides that child when the
 * switch is off. RefreshBackground pushes the gradient values to the material on enable, after the
 * switch is turned back on, or when they differ from the cached last-pushed values. LateUpdate
 * then refits the quad to the camera each frame, and OnDisable destroys the child, material and
 * mesh so the next enable rebuilds them.
 */
using UnityEngine;

[ExecuteAlways]
[DisallowMultipleComponent]
[RequireComponent(typeof(Camera))]
public sealed class AnimationPreviewBackgroundController : MonoBehaviour
{
    /// <summary>
    /// Also used as the material's name.
    /// </summary>
    private const string BackgroundObjectName = "Animation Preview Studio Background (Runtime)";
    /// <summary>
    /// Looked up in a Resources folder first; Shader.Find by full shader path is the fallback.
    /// </summary>
    private const string ShaderResourceName = "AnimationPreviewStudioBackground";

    [Header("Background Switch")]
    [Tooltip("ON: 動画風のスタジオ背景 / OFF: シーンに元からある背景")]
    public bool useStudioBackground = true;

    [Header("Studio Gradient Colors")]
    public Color topColor = new Color(0.39f, 0.47f, 0.53f, 1f);
    public Color horizonColor = new Color(0.78f, 0.83f, 0.85f, 1f);
    public Color bottomColor = new Color(0.86f, 0.88f, 0.89f, 1f);

    [Header("Gradient Shape")]
    [Range(0.05f, 0.95f)]
    public float horizonPosition = 0.32f;

    [Range(0.2f, 4f)]
    public float gradientPower = 1.25f;

    private Camera targetCamera;
    private GameObject backgroundObject;
    private Mesh backgroundMesh;
    private Material backgroundMaterial;

    /// <summary>
    /// Set to false while the switch is off, so the first refresh after it comes back on reapplies
    /// every material value even if none changed.
    /// </summary>
    private bool lastEnabledState;
    /// <summary>
    /// Values last written to the material, compared by ColorsOrShapeChanged to skip redundant
    /// SetColor and SetFloat calls.
    /// </summary>
    private Color lastTopColor;
    private Color lastHorizonColor;
    private Color lastBottomColor;
    private float lastHorizonPosition;
    private float lastGradientPower;

    private static readonly int TopColorId = Shader.PropertyToID("_TopColor");
    private static readonly int HorizonColorId = Shader.PropertyToID("_HorizonColor");
    private static readonly int BottomColorId = Shader.PropertyToID("_BottomColor");
    private static readonly int HorizonPositionId = Shader.PropertyToID("_HorizonPosition");
    private static readonly int GradientPowerId = Shader.PropertyToID("_GradientPower");

    private void OnEnable()
    {
        targetCamera = GetComponent<Camera>();
        // Forced because a rebuilt material starts without these values while the cache may still
        // match the current fields.
        RefreshBackground(force: true);
    }

    private void LateUpdate()
    {
        RefreshBackground(force: false);

        if (useStudioBackground)
        {
            // Refit every frame because field of view, aspect, clip planes or orthographic size
            // can change at any time.
            FitBackgroundToCamera();
        }
    }

    private void OnValidate()
    {
        // Keeps values set outside the inspector slider inside the same ranges the Range
        // attributes show.
        horizonPosition = Mathf.Clamp(horizonPosition, 0.05f, 0.95f);
        gradientPower = Mathf.Clamp(gradientPower, 0.2f, 4f);
    }

    private void OnDisable()
    {
        DestroyGeneratedResources();
    }

    private void RefreshBackground(bool force)
    {
        if (targetCamera == null)
        {
            targetCamera = GetComponent<Camera>();
        }

        // Switching off only deactivates the child, so switching back on reuses the existing
        // object, mesh and material.
        if (!useStudioBackground)
        {
            if (backgroundObject != null)
            {
                backgroundObject.SetActive(false);
            }

            lastEnabledState = false;
            return;
        }

        EnsureBackgroundExists();

        // If no shader was found both stay null, so the lookup and its warning repeat on every
        // refresh until the shader exists.
        if (backgroundObject == null || backgroundMaterial == null)
        {
            return;
        }

        backgroundObject.SetActive(true);

        if (force || !lastEnabledState || ColorsOrShapeChanged())
        {
            backgroundMaterial.SetColor(TopColorId, topColor);
            backgroundMaterial.SetColor(HorizonColorId, horizonColor);
            backgroundMaterial.SetColor(BottomColorId, bottomColor);
            backgroundMaterial.SetFloat(HorizonPositionId, horizonPosition);
            backgroundMaterial.SetFloat(GradientPowerId, gradientPower);

            CacheInspectorValues();
        }

        lastEnabledState = true;
    }

    private void EnsureBackgroundExists()
    {
        if (backgroundObject != null && backgroundMaterial != null)
        {
            return;
        }

        Shader shader = Resources.Load<Shader>(ShaderResourceName);

        if (shader == null)
        {
            shader = Shader.Find("Animation Preview/Studio Gradient Background");
        }

        if (shader == null)
        {
            Debug.LogWarning(
                "Animation preview studio background shader was not found.",
                this
            );
            return;
        }

        backgroundObject = new GameObject(BackgroundObjectName);
        // These flags keep the object out of the hierarchy and out of saved scenes and builds,
        // which is why OnDisable must destroy it explicitly.
        backgroundObject.hideFlags =
            HideFlags.HideAndDontSave
            | HideFlags.NotEditable
            | HideFlags.DontSaveInBuild;

        // Parenting without keeping world position makes the local transform camera-relative,
        // which FitBackgroundToCamera relies on.
        backgroundObject.transform.SetParent(transform, worldPositionStays: false);

        MeshFilter meshFilter = backgroundObject.AddComponent<MeshFilter>();
        MeshRenderer meshRenderer = backgroundObject.AddComponent<MeshRenderer>();

        backgroundMesh = CreateQuadMesh();
        backgroundMaterial = new Material(shader)
        {
            name = BackgroundObjectName,
            hideFlags =
                HideFlags.HideAndDontSave
                | HideFlags.NotEditable
                | HideFlags.DontSaveInBuild
        };

        meshFilter.sharedMesh = backgroundMesh;
        meshRenderer.sharedMaterial = backgroundMaterial;
        // Shadows and probes are turned off so the backdrop takes no part in the scene's lighting
        // setup.
        meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        meshRenderer.receiveShadows = false;
        meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;

        FitBackgroundToCamera();
    }

    private static Mesh CreateQuadMesh()
    {
        Mesh mesh = new Mesh
        {
            name = "Animation Preview Background Quad",
            hideFlags =
                HideFlags.HideAndDontSave
                | HideFlags.NotEditable
                | HideFlags.DontSaveInBuild
        };

        // Unit quad centred on the origin, so the localScale set later equals its width and height
        // in world units.
        mesh.vertices = new[]
        {
            new Vector3(-0.5f, -0.5f, 0f),
            new Vector3(0.5f, -0.5f, 0f),
            new Vector3(-0.5f, 0.5f, 0f),
            new Vector3(0.5f, 0.5f, 0f)
        };

        mesh.uv = new[]
        {
            new Vector2(0f, 0f),
            new Vector2(1f, 0f),
            new Vector2(0f, 1f),
            new Vector2(1f, 1f)
        };

        // Seen from the camera looking along +Z, both triangles wind clockwise, so their front
        // faces point back toward the camera.
        mesh.triangles = new[]
        {
            0, 2, 1,
            2, 3, 1
        };

        mesh.RecalculateBounds();

        return mesh;
    }

    private void FitBackgroundToCamera()
    {
        if (targetCamera == null || backgroundObject == null)
        {
            return;
        }

        // Places the quad at 90% of the far plane, but never closer than just past the near plane;
        // with near 0.3 and far 1000 the distance is 900.
        float distance = Mathf.Max(
            targetCamera.nearClipPlane + 0.1f,
            targetCamera.farClipPlane * 0.9f
        );

        float height;

        if (targetCamera.orthographic)
        {
            height = targetCamera.orthographicSize * 2f;
        }
        else
        {
            // Frustum height at that distance: with a 60 degree field of view and distance 900, 2
            // × 900 × tan(30°) ≈ 1039.2.
            height = 2f * distance * Mathf.Tan(
                targetCamera.fieldOfView * 0.5f * Mathf.Deg2Rad
            );
        }

        // A 2% overscan so no edge of the quad shows at the screen border.
        height *= 1.02f;

        // Aspect is floored at 0.01 so a degenerate aspect still yields a non-zero width.
        float width = height * Mathf.Max(0.01f, targetCamera.aspect);

        backgroundObject.transform.localPosition = new Vector3(0f, 0f, distance);
        backgroundObject.transform.localRotation = Quaternion.identity;
        backgroundObject.transform.localScale = new Vector3(width, height, 1f);
    }

    private bool ColorsOrShapeChanged()
    {
        // Colors use exact comparison, while the two floats use Mathf.Approximately.
        return topColor != lastTopColor ||
               horizonColor != lastHorizonColor ||
               bottomColor != lastBottomColor ||
               !Mathf.Approximately(horizonPosition, lastHorizonPosition) ||
               !Mathf.Approximately(gradientPower, lastGradientPower);
    }

    private void CacheInspectorValues()
    {
        lastTopColor = topColor;
        lastHorizonColor = horizonColor;
        lastBottomColor = bottomColor;
        lastHorizonPosition = horizonPosition;
        lastGradientPower = gradientPower;
    }

    private void DestroyGeneratedResources()
    {
        // Destroying the object removes its components, but the mesh and material are separate
        // objects and are released on their own.
        ReleaseGeneratedObject(backgroundObject);
        ReleaseGeneratedObject(backgroundMaterial);
        ReleaseGeneratedObject(backgroundMesh);

        backgroundObject = null;
        backgroundMaterial = null;
        backgroundMesh = null;
    }

    private static void ReleaseGeneratedObject(Object target)
    {
        if (target == null)
        {
            return;
        }

        // Destroy is deferred and meant for play mode, so edit mode uses DestroyImmediate.
        if (Application.isPlaying)
        {
            Destroy(target);
        }
        else
        {
            DestroyImmediate(target);
        }
    }
}
