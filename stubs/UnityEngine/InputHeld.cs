// Stand-in for the Unity engine: Input.GetKey, a key held down this frame.
namespace UnityEngine
{
    public static partial class Input
    {
        public static bool GetKey(KeyCode key) => InputState.Key(key);
    }
}
