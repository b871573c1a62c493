using UnityEngine;

namespace SELSAREL.CameraSystems
{
    /// <summary>First-person camera: follows as the base controller does; callers only switch it off and on.</summary>
    [AddComponentMenu("JU TPS/Camera/FPS Camera Controller")]
    public class FPSCameraController : JUCameraController
    {
    }
}
