/*
 * Plain string record of device details, filled once at Init and sent with every posted crash log.
 */
using UnityEngine.CrashLog;

namespace UnityEngine.CrashLog
{
    internal class DeviceInfo
    {
        public string DeviceType { get; set; }
        public string OperatingSystem { get; set; }
        public string DeviceModel { get; set; }
        public string GfxDeviceId { get; set; }
    }
}
