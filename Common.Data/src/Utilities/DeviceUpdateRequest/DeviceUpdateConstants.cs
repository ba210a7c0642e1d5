/*
 * Holds the registry path prefix for delayed device updates and the default postpone count of 5.
 */
namespace Common.Data.Utilities.DeviceUpdateRequest
{
    internal class DeviceUpdateConstants
    {
        // Shared Constants
        public const string SettingsPathDelayedUpdate = @"SOFTWARE\PIN Pad Device\DelayedUpdate";

        public const int UpdateCountDefault = 5;
    }
}
