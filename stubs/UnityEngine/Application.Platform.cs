// Part of the Unity engine stand-in: the platform members of UnityEngine.Application. The stand-in
// is a desktop player on the machine's own operating system.
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static partial class Application
    {
        public static bool isMobilePlatform { get { return false; } }

        public static RuntimePlatform platform
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return RuntimePlatform.WindowsPlayer;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        /// <summary>Nothing is opened: the address goes to the log.</summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
    }
}
