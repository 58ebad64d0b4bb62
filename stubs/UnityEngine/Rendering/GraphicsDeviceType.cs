// Part of the Unity engine stand-in: UnityEngine.Rendering.GraphicsDeviceType, with Unity's numbers.
namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Null = 4
    }
}
