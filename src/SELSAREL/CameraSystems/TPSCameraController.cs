using UnityEngine;

namespace SELSAREL.CameraSystems
{
    /// <summary>Third-person camera: follows the target smoothly at the offset behind it.</summary>
    [AddComponentMenu("JU TPS/Camera/TPS Camera Controller")]
    public class TPSCameraController : JUCameraController
    {
    }
}
