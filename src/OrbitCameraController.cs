// Project class written from its callers: the animation preview camera, framing the character and switching to a first-person view.
using UnityEngine;

/// <summary>
/// Frames the preview character from the front, or looks out from its eyes in the first-person
/// preview. The framing follows the bounds the AnimationPreviewManager reports. Outside the
/// first-person view a right-drag turns the camera around the framing's centre and W/A/S/D move it.
/// </summary>
[DisallowMultipleComponent]
public class OrbitCameraController : MonoBehaviour
{
    public AnimationPreviewManager previewManager;
    [Tooltip("Extra room around the character when framing, as a factor of its size.")]
    public float framingPadding = 1.2f;
    [Tooltip("Degrees the camera turns per pixel of right-drag.")]
    public float orbitSpeed = 0.3f;
    [Tooltip("Metres per second the W/A/S/D keys move the camera.")]
    public float moveSpeed = 2f;

    private Vector3 framingCentre;
    private Vector3 lastMousePosition;

    public bool IsFirstPersonPreview { get; private set; }

    private void Start()
    {
        RefreshTargetAndFrame();
    }

    private void Update()
    {
        Vector3 mouseDelta = Input.mousePosition - lastMousePosition;
        lastMousePosition = Input.mousePosition;
        if (IsFirstPersonPreview)
        {
            return;
        }

        if (Input.GetMouseButton(1))
        {
            Quaternion turn = Quaternion.AngleAxis(mouseDelta.x * orbitSpeed, Vector3.up);
            transform.position = framingCentre + turn * (transform.position - framingCentre);
            transform.rotation = turn * transform.rotation;
        }

        float right = (Input.GetKey(KeyCode.D) ? 1f : 0f) - (Input.GetKey(KeyCode.A) ? 1f : 0f);
        float forward = (Input.GetKey(KeyCode.W) ? 1f : 0f) - (Input.GetKey(KeyCode.S) ? 1f : 0f);
        transform.Translate(new Vector3(right, 0f, forward) * moveSpeed * Time.deltaTime, Space.Self);
    }

    /// <summary>Looks the character up again and places the camera in front of it.</summary>
    public void RefreshTargetAndFrame()
    {
        if (IsFirstPersonPreview)
        {
            RefreshFirstPersonTarget();
            return;
        }

        Bounds bounds = GetTargetBounds();
        Camera targetCamera = GetComponent<Camera>();
        float halfFov = (targetCamera != null ? targetCamera.fieldOfView : 60f) * 0.5f * Mathf.Deg2Rad;
        // The distance at which a sphere around the bounds fills the view.
        float radius = Mathf.Max(0.25f, bounds.extents.magnitude) * Mathf.Max(1f, framingPadding);
        float distance = radius / Mathf.Max(0.05f, Mathf.Sin(halfFov));

        Vector3 forward = GetCharacterForward();
        framingCentre = bounds.center;
        transform.position = bounds.center + forward * distance;
        transform.rotation = FacingRotation(-forward);
    }

    /// <summary>Moves the first-person view to the character's eyes (just below the top of its bounds).</summary>
    public void RefreshFirstPersonTarget()
    {
        if (!IsFirstPersonPreview)
        {
            return;
        }

        Bounds bounds = GetTargetBounds();
        Vector3 forward = GetCharacterForward();
        transform.position = new Vector3(bounds.center.x, bounds.max.y - 0.1f, bounds.center.z) + forward * 0.1f;
        transform.rotation = FacingRotation(forward);
    }

    public void ToggleFirstPersonPreview()
    {
        IsFirstPersonPreview = !IsFirstPersonPreview;
        RefreshTargetAndFrame();
    }

    /// <summary>Leaves the first-person view and frames the character again.</summary>
    public void ResetCamera()
    {
        IsFirstPersonPreview = false;
        RefreshTargetAndFrame();
    }

    /// <summary>A level rotation that looks along the given horizontal direction.</summary>
    private static Quaternion FacingRotation(Vector3 direction)
    {
        return Quaternion.Euler(0f, System.MathF.Atan2(direction.x, direction.z) * Mathf.Rad2Deg, 0f);
    }

    private Bounds GetTargetBounds()
    {
        if (previewManager == null)
        {
            previewManager = FindObjectOfType<AnimationPreviewManager>();
        }

        return previewManager != null ? previewManager.GetPreviewBounds() : new Bounds(Vector3.up, Vector3.one * 2f);
    }

    private Vector3 GetCharacterForward()
    {
        Transform character = null;
        if (previewManager != null)
        {
            character = previewManager.characterRoot != null
                ? previewManager.characterRoot
                : (previewManager.targetAnimator != null ? previewManager.targetAnimator.transform : null);
        }

        Vector3 forward = character != null ? character.forward : Vector3.forward;
        forward.y = 0f;
        return forward.sqrMagnitude > 0.0001f ? forward.normalized : Vector3.forward;
    }
}
