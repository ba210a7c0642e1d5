/*
 * Identifies which supported card reader is attached. It first scans USB hub device IDs for known
 * vendor/product pairs and, if none match, asks the Bluetooth helper for devices whose names start
 * with the ICM prefix. For a USB match the COM port is read from the machine registry under the
 * CDC ACM enumeration key. The return value is the number of candidate devices seen, and the out
 * values describe one of them.
 */
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.Settings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelraLio.Hardware.PinPad.Classes
{
    /// <summary>
    /// This class contains the information for detecting the currently connected device
    /// </summary>
    internal class DeviceDetector
    {
        private IManagementObjectSearcher _deviceSearcher;
        private IBluetoothUtilities _bluetoothUtilities;
        private IRegistrySettingsWithSubKeys _registrySettings;

        /// <summary>
        /// Keys are the second backslash-separated segment of a USB hub DeviceID; the ICM entry is
        /// read only by the Bluetooth path for its display name.
        /// </summary>
        private Dictionary<string, string> Devices = new Dictionary<string, string>
            {
                { "VID_0B00&PID_0060", "Ingenico iPP320 (US EMV)" },
                { "VID_0B00&PID_0062", "Ingenico iSC250 (US EMV)" },
                { "VID_0B00&PID_0061", "Ingenico iSC480 (US EMV)" },
                { "VID_0B00&PID_0057", "Ingenico iUC285 (US EMV)" },
                { "ICM", "Ingenico iCMP Bluetooth (US EMV)" }
            };

        private const string BLUETOOTH_ICM_DEVICE_PREFIX = "ICM";

        public DeviceDetector()
        {
            _deviceSearcher = Container.Get <IManagementObjectSearcher>();
            _bluetoothUtilities = Container.Get<IBluetoothUtilities>();
            _registrySettings = Container.Get<IRegistrySettingsWithSubKeys>();
        }

        public DeviceDetector(IManagementObjectSearcher deviceSearcher, IBluetoothUtilities bluetoothUtilities, IRegistrySettingsWithSubKeys registrySettings)
        {
            _deviceSearcher = deviceSearcher;
            _bluetoothUtilities = bluetoothUtilities;
            _registrySettings = registrySettings;
        }

        /// <summary>
        /// Detects the connected device and returns information about it
        /// </summary>
        public int FindConnectedDevice(out string DeviceName, out string ComPort, out string SerialNumber)
        {
            var vidPid = "";
            var instanceId = "";
            var foundDevice = 0;
            DeviceName = "";
            ComPort = "";
            SerialNumber = "";
            // Every Win32_USBHub entry is queried, and only its DeviceID is read.
            _deviceSearcher.SetQuery("SELECT * FROM Win32_USBHub");

            // Loop thru each connected devices
            foreach (var device in _deviceSearcher.GetPropertyValues("DeviceID"))
            {
                try
                {
                    // ie. USB\VID_0B00&PID_0060\60000F9C7790 (we need the VID_0B00&PID_0060 part)
                    var sID = device.Split('\\');
                    // A DeviceID with fewer than three segments throws on indexing here; the empty
                    // catch skips that entry and the loop continues.
                    var vp = sID[1];
                    var id = sID[2];

                    if (Devices.ContainsKey(vp))
                    {
                        foundDevice++;
                        // Later matches are only counted, so with two readers attached the first
                        // one enumerated supplies the name and IDs.
                        if (foundDevice == 1)
                        {
                            vidPid = vp;
                            instanceId = id;
                            DeviceName = Devices[vp];
                        }
                    }
                }
                catch
                {
                }
            }

            // If a USB device was found, save the COM port number
            if (foundDevice > 0)
            {
                // The registry lookup uses the first match's IDs and yields an empty string when
                // no port entry is found.
                ComPort = GetComPort(vidPid, instanceId);
            }

            if (foundDevice == 0)
            {
                // With no USB match, the Bluetooth lookup's outputs and count become the whole
                // result.
                return FindConnectedBluetoothDevice(out DeviceName, out ComPort, out SerialNumber);
            }
            else if (foundDevice == 1)
            {
                // Add to the found device count if we find a bluetooth device as well
                foundDevice += FindConnectedBluetoothDevice(out var btDeviceName, out var btComPort, out var btSerialNumber);
            }

            // Example: one USB reader plus one Bluetooth reader gives 1 + 1 = 2, while the outputs
            // still describe the USB reader because the Bluetooth outputs are discarded; with two
            // or more USB matches Bluetooth is never queried.
            return foundDevice;
        }

        /// <summary>
        /// Detects the connected iCMP going over bluetooth and returns information about it
        /// </summary>
        private int FindConnectedBluetoothDevice(out string DeviceName, out string ComPort, out string SerialNumber)
        {
            DeviceName = "";
            ComPort = "";
            SerialNumber = "";
            var devices = _bluetoothUtilities.GetBluetoothDevicesUsingWmi(BLUETOOTH_ICM_DEVICE_PREFIX);

            var foundDevice = devices.Count;

            // Every returned device is counted, but only the first supplies the COM port and, as
            // SerialNumber, its device name.
            if (foundDevice > 0)
            {
                DeviceName = Devices[BLUETOOTH_ICM_DEVICE_PREFIX];
                ComPort = devices[0].ComPort;
                SerialNumber = devices[0].DeviceName;
            }

            return foundDevice;
        }

        /// <summary>
        /// Gets the Com Port from the Registry
        /// </summary>
        private string GetComPort(String vidPid, String instanceId)
        {
            try
            {
                var keyName = @"SYSTEM\CurrentControlSet\Enum\usbcdcacm\" + vidPid;
                var subKeys = _registrySettings.GetSubKeyNames(keyName, SettingScope.Machine);

                foreach (String subKey in subKeys)
                {
                    if (subKey.Contains(instanceId))
                    {
                        // The first subkey whose name contains the instance ID wins, and its
                        // Device Parameters PortName value is returned.
                        return _registrySettings.Read(keyName + "\\" + subKey + @"\Device Parameters\PortName", SettingScope.Machine);
                    }
                }
            }
            catch
            {
            }

            // Any registry exception, or no matching subkey, ends here with an empty string.
            return "";
        }
    }
}
