// Part of the Unity engine stand-in: UnityEngine.TouchScreenKeyboardType, the kind of on-screen keyboard.
namespace UnityEngine
{
    public enum TouchScreenKeyboardType
    {
        Default = 0
    }
}
