/*
 * Reads and writes PIN pad device settings in an ISettings store at machine scope, all under one
 * fixed key path. One value directly under that path holds the name of the configured device. Each
 * device's own settings sit under a subpath named after that device, one value per setting name.
 * LoadDeviceValues and SaveDeviceValues take a device name, such as the one
 * LoadConfiguredDeviceName returns, and build each path as key\device\setting. Outcomes are
 * reported as DeviceStorageResponse codes.
 */
using System.Collections.Generic;
using Common.Utilities.Settings;
using VelraLio.Hardware.PinPad.Devices;

namespace VelraLio.Hardware.PinPad.Helper
{
    internal class DeviceSettingStorage
    {
        private readonly ISettings _storageToUse;
        private const string RegistryKey = @"SOFTWARE\PIN Pad Device";
        private const string ConfiguredDeviceRegistryValueName = @"Pin Pad";

        public DeviceSettingStorage(ISettings storageToUse)
        {
            _storageToUse = storageToUse;
        }

        internal DeviceStorageResponse LoadConfiguredDeviceName(out string configuredDeviceName)
        {
            // The path read here is "SOFTWARE\PIN Pad Device\Pin Pad". The out value is set to
            // whatever Read returns even when the result is InvalidValue.
            configuredDeviceName = _storageToUse.Read(RegistryKey + @"\" + ConfiguredDeviceRegistryValueName, SettingScope.Machine);
            return !string.IsNullOrEmpty(configuredDeviceName) ? DeviceStorageResponse.Success : DeviceStorageResponse.InvalidValue;
        }

        internal DeviceStorageResponse LoadDeviceValues(string deviceName, out Dictionary<string, object> values)
        {
            values = null;
            if (string.IsNullOrEmpty(deviceName))
            {
                return DeviceStorageResponse.InvalidPath;
            }
            values = new Dictionary<string, object>();
            foreach (string name in DeviceSettingValueNames.SettingNames)
            {
                // For device "X" and setting "COM Port" the path is "SOFTWARE\PIN Pad Device\X\COM
                // Port". Every name is added whatever Read returns, so the result has one key per
                // setting name even where nothing is stored.
                values.Add(name, _storageToUse.Read(RegistryKey + @"\" + deviceName + @"\" + name, SettingScope.Machine));
            }
            return DeviceStorageResponse.Success;
        }

        internal DeviceStorageResponse SaveConfiguredDeviceName(string configuredDeviceName)
        {
            // Only null is rejected. An empty string is written, and a later
            // LoadConfiguredDeviceName would report it as InvalidValue.
            if (configuredDeviceName == null)
            {
                return DeviceStorageResponse.Failure;
            }
            _storageToUse.Write(RegistryKey + @"\" + ConfiguredDeviceRegistryValueName, configuredDeviceName, SettingScope.Machine, "string");
            return DeviceStorageResponse.Success;
        }

        internal virtual DeviceStorageResponse SaveDeviceValues(string deviceName, Dictionary<string, object> newValues)
        {
            if (deviceName == null || newValues == null)
            {
                return DeviceStorageResponse.Failure;
            }
            foreach (string name in newValues.Keys)
            {
                object val;
                // Null values are skipped, so the stored value for that name is left as it was.
                // Other values are written as ToString text, for example 8080 becomes "8080" and
                // true becomes "True". Keys are written as given and are not checked against
                // SettingNames.
                if (newValues.TryGetValue(name,out val) && val != null)
                {
                    _storageToUse.Write(RegistryKey + @"\" + deviceName + @"\" + name, val.ToString(), SettingScope.Machine, "string");
                }
            }
            return DeviceStorageResponse.Success;
        }
    }
}
