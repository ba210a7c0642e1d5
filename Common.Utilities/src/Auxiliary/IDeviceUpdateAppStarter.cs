/*
 * Declares one operation that starts the device update monitor.
 */
using Common.Utilities.CommonInterfaces;

namespace Common.Utilities.Auxiliary
{
    internal interface IDeviceUpdateAppStarter
    {
        void StartUpdateMonitor();
    }
}
