// Project class written from its callers: the body lean effect, which the animation preview switches off while a clip plays.
using UnityEngine;

namespace SELSAREL.FX
{
    [AddComponentMenu("JU TPS/FX/Body Lean Inert")]
    public class BodyLeanInert : MonoBehaviour
    {
    }
}
