// Part of the Unity engine stand-in: the graphics API of UnityEngine.SystemInfo. Nothing is drawn,
// so it is Null, as in a player run without graphics.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static partial class SystemInfo
    {
        public static GraphicsDeviceType graphicsDeviceType { get { return GraphicsDeviceType.Null; } }
    }
}
