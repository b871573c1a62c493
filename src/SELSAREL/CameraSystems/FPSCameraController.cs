using UnityEngine;

namespace SELSAREL.CameraSystems
{
    /// <summary>First-person camera: stays on the target's eyes every frame, with no smoothing.</summary>
    [AddComponentMenu("JU TPS/Camera/FPS Camera Controller")]
    public class FPSCameraController : JUCameraController
    {
        protected override void LateUpdate()
        {
            SnapCameraToFollowTarget();
        }
    }
}
