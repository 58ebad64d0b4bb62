/*
 * Static entry point that builds a single CrashHandler and hooks it to Unity's log stream. Init
 * creates one UnityCoroutineManager shared by the config service, the REST helper and the handler,
 * then subscribes Log to Application.logMessageReceived so every logged message reaches HandleLog.
 */
namespace UnityEngine.CrashLog
{
    public static class CrashReporting
    {
        static CrashHandler s_CrashHandler;

        public static void Init(string projectId, string version = "", string userId = "")
        {
            // A second Init only logs an error and keeps the first handler with its project id,
            // version and user id.
            if (s_CrashHandler != null)
                Debug.LogError("Already initialized remote logging.");
            else
            {
                var coroutineManager = new UnityCoroutineManager();
                s_CrashHandler = new CrashHandler(coroutineManager, new ConfigService(coroutineManager), CreateDeviceInfo(), new Util.Rest(coroutineManager, new Util.WWWFactory()), projectId, version, userId);
                Application.logMessageReceived += Log;
            }
        }

        static void Log(string message, string stackTrace, LogType logType)
        {
            s_CrashHandler.HandleLog(message, stackTrace, logType.ToString());
        }

        static DeviceInfo CreateDeviceInfo()
        {
            // Values are read once here, so every post reports the device as it was at Init.
            return new DeviceInfo()
            {
                DeviceType = SystemInfo.deviceType.ToString(),
                OperatingSystem = SystemInfo.operatingSystem,
                DeviceModel = SystemInfo.deviceModel,
                GfxDeviceId = SystemInfo.graphicsDeviceID.ToString()
            };
        }
    }
}
