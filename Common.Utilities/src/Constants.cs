/*
 * Holds shared string names: the MSMQ service name and two mutex names.
 */
namespace Common.Utilities
{
    internal static class Constants
    {
        public const string MsmqServiceName = "MSMQ";
        public const string DeviceUpdateMonitorMutex = "DeviceUpdateMonitorMutex";
        public const string NeedDeviceAccessMutex = "NeedDeviceAccessMutex";
    }
}
