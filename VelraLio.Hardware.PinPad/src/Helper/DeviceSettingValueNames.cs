/*
 * Defines the value names that form the last path segment of each device setting, and the list of
 * them that LoadDeviceValues walks to read a device. The same constants serve as dictionary keys
 * in DeviceSettingsConverter, so renaming one changes both the stored path and the key callers
 * look up. SettingNames builds its list on first access and returns that same list afterwards.
 */
using System;
using System.Collections.Generic;

namespace VelraLio.Hardware.PinPad.Helper
{
    internal static class DeviceSettingValueNames
    {
        internal const string CommType = "COM Type";
        internal const string CommPort = "COM Port";
        internal const string IpAddress = "IP Address";
        internal const string IpPort = "IP Port";
        internal const string Mid = "MID";
        internal const string CreditMid = "CreditMid";
        internal const string DefaultMessage = "Default Message";
        internal const string SlideShowEnabled = "SlideShow Enabled";
        internal const string SlideShowPause = "SlideShow Pause";
        internal const string SlideShowStart = "SlideShow Start";
        internal const string MinimumSendDelay = "MinimumSendDelay";
        internal const string ReceiveDataWaitTime = "ReceiveDataWaitTime";
        internal const string OverrideSerialTiming = "OverrideSerialTiming";
        internal const string BluetoothDeviceSerialNumber = "Bluetooth Device SerialNumber";
        internal const string BatteryNotificationsEnabled = "Battery Notifications Enabled";
        internal const string ScheduledDeviceUpdateTime = "Scheduled Device Update Time";
        internal const string DefaultCanadianLanguage = "Default Canadian Language";

        /// <summary>
        /// Holds the list once built, so later calls to SettingNames do not build it again.
        /// </summary>
        private static List<string> _settingNames;

        public static IEnumerable<string> SettingNames
        {
            get
            {
                // The list holds 17 names, and its order is the order in which LoadDeviceValues
                // reads them. A constant declared above but left out of this list is never loaded
                // by LoadDeviceValues.
                if (_settingNames == null)
                {
                    _settingNames = new List<string>
                    {
                        CommType,
                        CommPort,
                        IpAddress,
                        IpPort,
                        Mid,
                        CreditMid,
                        DefaultMessage,  
                        SlideShowEnabled,
                        SlideShowPause,
                        SlideShowStart,
                        MinimumSendDelay,
                        ReceiveDataWaitTime,
                        OverrideSerialTiming,
                        BluetoothDeviceSerialNumber,
                        BatteryNotificationsEnabled,
                        ScheduledDeviceUpdateTime,
                        DefaultCanadianLanguage
                    };
                }
                // Every call after the first returns the same list instance.
                return _settingNames;
            }
        }
    }
}
