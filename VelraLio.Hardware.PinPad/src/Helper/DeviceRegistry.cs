using System;
using System.Collections.Generic;
using Microsoft.Win32;
using static VelraLio.Hardware.PinPad.Helper.Utility;
using VelraLio.Hardware.PinPad.Devices;

namespace VelraLio.Hardware.PinPad.Helper
{
    /// <summary>
    /// All keys live under HKEY_CURRENT_USER, so settings are per Windows user.
    /// </summary>
    internal static class DeviceRegistry
    {
        /// <summary>
        /// The top-level registry key name.
        /// </summary> 
        private const string RegistryKey = "SOFTWARE\\PIN Pad Device";

        /// <summary>The name of the registry value that stores the name of the last connected PIN Pad device.</summary>
        private const string ConfiguredDeviceRegistryValueName = "Pin Pad";

        /// <summary>
        /// Obtain the name of the previously configured device from the
        /// registry.
        /// </summary>
        internal static RegistryResponse LoadConfiguredDeviceName(
            out string configuredDeviceName)
        {
            configuredDeviceName = string.Empty;

            // CreateSubKey opens or creates the key, so even reading leaves the key in place.
            using (RegistryKey subKeyPinPad =
                Registry.CurrentUser.CreateSubKey(RegistryKey))
            {
                if (subKeyPinPad == null)
                {
                    return (RegistryResponse.InvalidKey);
                }
                try
                {
                    configuredDeviceName =
                        (string)subKeyPinPad.GetValue(
                            ConfiguredDeviceRegistryValueName);
                    // A missing value gives null; a value stored with a non-string type throws on
                    // the cast and yields Failure.
                    if (configuredDeviceName == null)
                    {
                        return (RegistryResponse.InvalidValue);
                    }
                    return (RegistryResponse.Success);
                }
                catch (Exception ex)
                {
                    Log.LogException(ex, true);
                    return (RegistryResponse.Failure);
                }
                finally
                {
                    // Close is redundant with the using block's Dispose but harmless.
                    subKeyPinPad.Close(); // Done with this sub key
                }
            }
        }

        /// <summary>
        /// Obtain the setting values for a particular device from the registry.
        /// </summary>
        internal static RegistryResponse LoadDeviceValues(string deviceName,
            out Dictionary<string, object> values)
        {
            values = null;
            if (String.IsNullOrEmpty(deviceName))
            {
                return (RegistryResponse.InvalidKey);
            }
            // The device name becomes a subkey path, so a name containing a backslash addresses a
            // deeper key.
            string deviceRegistryKey = (RegistryKey + "\\" + deviceName);
            using (RegistryKey subKeyPinPad =
                Registry.CurrentUser.CreateSubKey(deviceRegistryKey))
            {
                if (subKeyPinPad == null)
                {
                    return (RegistryResponse.InvalidKey);
                }
                try
                {
                    // On an error partway through, callers receive a partially filled dictionary
                    // along with a non-success result.
                    values = new Dictionary<string, object>();
                    string[] registryNames = subKeyPinPad.GetValueNames();
                    foreach (string registryName in registryNames)
                    {
                        if (values.ContainsKey(registryName))
                        {
                            // Registry value names are unique within a key, so this branch is not
                            // expected to be reached.
                            return (RegistryResponse.DuplicateValue);
                        }
                        values.Add(registryName, 
                            subKeyPinPad.GetValue(registryName));
                    }
                }
                catch (Exception ex)
                {
                    Log.LogException(ex, true);
                    return (RegistryResponse.Failure);
                }
                finally
                {
                    subKeyPinPad.Close(); // Done with this sub key
                }
            }
            return (RegistryResponse.Success);
        }

        /// <summary>
        /// Indicates whether Application is in test mode or not. If Device
        /// supports test mode and test mode has been enabled, then all financial
        /// transactions will be test transactions rather than business
        /// transactions.
        /// </summary>
        internal static bool IsTestMode()
        {
            using (RegistryKey subKeyPinPad =
                Registry.CurrentUser.CreateSubKey(RegistryKey))
            {
                if (subKeyPinPad == null)
                {
                    return (false);
                }
                string sRegVal;
                try
                {
                    // Test mode is on only when the value is exactly the string "Test"; case
                    // matters and a non-string value is logged and treated as off.
                    sRegVal = (string)subKeyPinPad.GetValue("TestMode");
                    return (sRegVal == "Test");
                }
                catch (Exception ex)
                {
                    Log.LogException(ex, true);
                    return (false);
                }
                finally
                {
                    subKeyPinPad.Close(); // Done with this sub key
                }
            }
        }

        /// <summary>
        /// Store the name of the previously configured device in the registry.
        /// </summary>
        internal static RegistryResponse SaveConfiguredDeviceName(
            string configuredDeviceName)
        {
            using (RegistryKey subKeyPinPad =
                Registry.CurrentUser.CreateSubKey(RegistryKey))
            {
                if (subKeyPinPad == null)
                {
                    return (RegistryResponse.InvalidKey);
                }
                try
                {
                    subKeyPinPad.SetValue(ConfiguredDeviceRegistryValueName,
                        configuredDeviceName); // Store value in key
                    return (RegistryResponse.Success);
                }
                catch (Exception ex)
                {
                    Log.LogException(ex, true);
                    return (RegistryResponse.Failure);
                }
                finally
                {
                    subKeyPinPad.Close(); // Done with this sub key
                }
            }
        }

        /// <summary>
        /// Store values for a particular device in the registry.
        /// </summary>
        internal static RegistryResponse SaveDeviceValues(string deviceName,
            Dictionary<string,object> newValues)
        {
            // No device-name check here; an empty name writes into a subkey with a trailing
            // separator.
            string deviceRegistryKey = (RegistryKey + "\\" + deviceName);
            using (RegistryKey subKeyPinPad =
                Registry.CurrentUser.CreateSubKey(deviceRegistryKey))
            {
                if (subKeyPinPad == null)
                {
                    return (RegistryResponse.InvalidKey);
                }
                try
                {
                    foreach (string keyName in newValues.Keys)
                    {
                        object valueToStore;
                        if (newValues.TryGetValue(keyName, out valueToStore) &&
                            (valueToStore != null))
                        {
                            // The registry type is inferred from the object: int values become
                            // DWORD, strings become REG_SZ.
                            subKeyPinPad.SetValue(keyName, valueToStore); 
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.LogException(ex, true);
                    return (RegistryResponse.Failure);
                }
                finally
                {
                    subKeyPinPad.Close(); // Done with this sub key
                }
            }
            return (RegistryResponse.Success);
        }
    }
}
