// Stand-in for the Unity engine (Debug, Application, SystemInfo): logs go to the console and to
// Application.logMessageReceived, where the crash reporter listens.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3
    }

    public static partial class Debug
    {
        public static void Log(object message) { Write(message, LogType.Log); }
        public static void Log(object message, Object context) { Write(message, LogType.Log); }
        public static void LogFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Log); }
        public static void LogWarning(object message) { Write(message, LogType.Warning); }
        public static void LogWarning(object message, Object context) { Write(message, LogType.Warning); }
        public static void LogWarningFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Warning); }
        public static void LogError(object message) { Write(message, LogType.Error); }
        public static void LogError(object message, Object context) { Write(message, LogType.Error); }
        public static void LogErrorFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Error); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }

        public static void LogException(Exception exception)
        {
            Emit(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }

        static void Write(object message, LogType type)
        {
            Emit(message == null ? "Null" : message.ToString(), new StackTrace(2, false).ToString(), type);
        }

        static void Emit(string condition, string stackTrace, LogType type)
        {
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine(type == LogType.Log ? condition : type + ": " + condition);
            // An exception shows where it was thrown, as the engine's console does.
            if (type == LogType.Exception) Console.Error.WriteLine(string.Join(Environment.NewLine, stackTrace.Split('\n').Take(3)));
            Application.RaiseLog(condition, stackTrace, type);
        }
    }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>
        /// Raised on whichever thread logged. Unity raises logMessageReceived only for main-thread
        /// logs and sends the others to logMessageReceivedThreaded.
        /// </summary>
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            var handler = logMessageReceived;
            if (handler != null) handler(condition, stackTrace, type);
        }

        /// <summary>The folder for saved files: the setting UNITY_DATA_PATH, else ./data.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Path.GetFullPath(Environment.GetEnvironmentVariable("UNITY_DATA_PATH") ?? "data");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    public static partial class SystemInfo
    {
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        public static string deviceModel { get { return RuntimeInformation.OSArchitecture + " PC"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        /// <summary>
        /// Always 0 here. Unity gives the graphics card's device id.
        /// </summary>
        public static int graphicsDeviceID { get { return 0; } }
    }
}
