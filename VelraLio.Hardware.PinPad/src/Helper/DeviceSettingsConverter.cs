/*
 * Merges edited settings from a DeviceSettingsData into a copy of earlier loaded values, giving a
 * dictionary keyed by DeviceSettingValueNames constants. Non-null entries of originalData are
 * copied first. Each non-null field of newData then replaces or adds its key, while a null field
 * leaves the original value in place. Text fields are stored as strings, the numeric fields as int
 * and OverrideSerialTiming as bool, and a single flag records whether any of those failed to
 * parse. The merged dictionary is returned even when parseErrors is true, with failed fields
 * holding 0 or false.
 */
using System;
using System.Collections.Generic;
using VelraLio.Hardware.PinPad.Models;

namespace VelraLio.Hardware.PinPad.Helper
{
    internal class DeviceSettingsConverter
    {
        internal static Dictionary<string, object> ConvertFromDeviceSettingsData(DeviceSettingsData newData, Dictionary<string, object> originalData, out bool parseErrors)
        {
            // Starts true and is combined with each parsed field in turn, so one failure stays
            // recorded through the rest of the method.
            bool allNumeric = true;
            var values = new Dictionary<string, object>();
            // A null originalData gives an empty starting dictionary. Null entries are dropped, so
            // a missing value is not carried into the result.
            if (originalData != null)
            {
                foreach (KeyValuePair<string, object> keyValuePair in originalData)
                {
                    if (keyValuePair.Value != null)
                    {
                        values.Add(keyValuePair.Key, keyValuePair.Value);
                    }
                }
            }
            // With no new data, parseErrors is true and the result holds only the copied
            // originals.
            if (newData == null)
            {
                parseErrors = true;
                return values;
            }
            // A null field means the value was not edited. An empty string is not null and does
            // replace the original.
            if (newData.COM_Type != null)
            {
                if (values.ContainsKey(DeviceSettingValueNames.CommType))
                {
                    values[DeviceSettingValueNames.CommType] = newData.COM_Type;
                }
                else
                {
                    values.Add(DeviceSettingValueNames.CommType, newData.COM_Type);
                }
            }
            if (newData.COM_Port != null)
            {
                if (values.ContainsKey(DeviceSettingValueNames.CommPort))
                {
                    values[DeviceSettingValueNames.CommPort] = newData.COM_Port;
                }
                else
                {
                    values.Add(DeviceSettingValueNames.CommPort, newData.COM_Port);
                }
            }
            if (newData.IP_Address != null)
            {
                if (values.ContainsKey(DeviceSettingValueNames.IpAddress))
                {
                    values[DeviceSettingValueNames.IpAddress] = newData.IP_Address;
                }
                else
                {
                    values.Add(DeviceSettingValueNames.IpAddress, newData.IP_Address);
                }
            }
            if (newData.IP_Port != null)
            {
                int num;
                // A blank port counts as parsed even though TryParse fails, because of the
                // trailing IsNullOrWhiteSpace. Later fields keep a failure recorded here, so a
                // blank value in a later field does not clear it.
                allNumeric = int.TryParse(newData.IP_Port, out num) && allNumeric || String.IsNullOrWhiteSpace(newData.IP_Port);
                if (values.ContainsKey(DeviceSettingValueNames.IpPort))
                {
                    // When parsing fails num is 0, so "abc" stores 0 and sets the error flag,
                    // while "" also stores 0 but leaves the flag unchanged.
                    values[DeviceSettingValueNames.IpPort] = num;
                }
                else
                {
                    values.Add(DeviceSettingValueNames.IpPort, num);
                }
            }
            if (newData.MID != null)
            {
                if (values.ContainsKey(DeviceSettingValueNames.Mid))
                {
                    values[DeviceSettingValueNames.Mid] = newData.MID;
                }
                else
                {
                    values.Add(DeviceSettingValueNames.Mid, newData.MID);
                }
            }
            if (newData.CreditMid != null)
            {
                if (values.ContainsKey(DeviceSettingValueNames.CreditMid))
                {
                    values[DeviceSettingValueNames.CreditMid] = newData.CreditMid;
                }
                else
                {
                    values.Add(DeviceSettingValueNames.CreditMid, newData.CreditMid);
                }
            }
            if (newData.Default_Message != null)
            {
                if (values.ContainsKey(DeviceSettingValueNames.DefaultMessage))
                {
                    values[DeviceSettingValueNames.DefaultMessage] = newData.Default_Message;
                }
                else
                {
                    values.Add(DeviceSettingValueNames.DefaultMessage, newData.Default_Message);
                }
            }
            if (newData.SlideShow_Enabled != null)
            {
                int num2;
                // Unlike the port check, a blank value here cannot clear a failure from an earlier
                // field. For example "yes" stores 0 and makes allNumeric false, and a later " "
                // keeps it false.
                allNumeric = (int.TryParse(newData.SlideShow_Enabled, out num2) || String.IsNullOrWhiteSpace(newData.SlideShow_Enabled)) && allNumeric;
                if (values.ContainsKey(DeviceSettingValueNames.SlideShowEnabled))
                {
                    values[DeviceSettingValueNames.SlideShowEnabled] = num2;
                }
                else
                {
                    values.Add(DeviceSettingValueNames.SlideShowEnabled, num2);
                }
            }
            if (newData.SlideShow_Pause != null)
            {
                int num3;
                // Same rule as the fields above: an unparsable or blank value stores 0.
                allNumeric = (int.TryParse(newData.SlideShow_Pause, out num3) || String.IsNullOrWhiteSpace(newData.SlideShow_Pause)) && allNumeric;
                if (values.ContainsKey(DeviceSettingValueNames.SlideShowPause))
                {
                    values[DeviceSettingValueNames.SlideShowPause] = num3;
                }
                else
                {
                    values.Add(DeviceSettingValueNames.SlideShowPause, num3);
                }
            }
            if (newData.SlideShow_Start != null)
            {
                int num4;
                allNumeric = (int.TryParse(newData.SlideShow_Start, out num4) || String.IsNullOrWhiteSpace(newData.SlideShow_Start)) && allNumeric;
                if (values.ContainsKey(DeviceSettingValueNames.SlideShowStart))
                {
                    values[DeviceSettingValueNames.SlideShowStart] = num4;
                }
                else
                {
                    values.Add(DeviceSettingValueNames.SlideShowStart, num4);
                }
            }
            if (newData.MinimumSendDelay != null)
            {
                int num5;
                // int.TryParse with default styles accepts surrounding spaces and a sign, so " 250
                // " stores 250 and "-1" stores -1, with no range check.
                allNumeric = (int.TryParse(newData.MinimumSendDelay, out num5) || String.IsNullOrWhiteSpace(newData.MinimumSendDelay)) && allNumeric;
                if (values.ContainsKey(DeviceSettingValueNames.MinimumSendDelay))
                {
                    values[DeviceSettingValueNames.MinimumSendDelay] = num5;
                }
                else
                {
                    values.Add(DeviceSettingValueNames.MinimumSendDelay, num5);
                }
            }
            if (newData.ReceiveDataWaitTime != null)
            {
                int num6;
                // A value outside the int range, such as "99999999999", fails to parse, stores 0
                // and sets the error flag.
                allNumeric = (int.TryParse(newData.ReceiveDataWaitTime, out num6) || string.IsNullOrWhiteSpace(newData.ReceiveDataWaitTime)) && allNumeric;
                if (values.ContainsKey(DeviceSettingValueNames.ReceiveDataWaitTime))
                {
                    values[DeviceSettingValueNames.ReceiveDataWaitTime] = num6;
                }
                else
                {
                    values.Add(DeviceSettingValueNames.ReceiveDataWaitTime, num6);
                }
            }
            if (newData.OverrideSerialTiming != null)
            {
                bool flag;
                // bool.TryParse accepts only "true" or "false" in any letter case, so "1" stores
                // false and sets the error flag, and a blank value stores false without an error.
                allNumeric = (bool.TryParse(newData.OverrideSerialTiming, out flag) || String.IsNullOrWhiteSpace(newData.OverrideSerialTiming)) && allNumeric;
                if (values.ContainsKey(DeviceSettingValueNames.OverrideSerialTiming))
                {
                    values[DeviceSettingValueNames.OverrideSerialTiming] = flag;
                }
                else
                {
                    values.Add(DeviceSettingValueNames.OverrideSerialTiming, flag);
                }
            }
            // Kept as text with no parsing. Bluetooth Device SerialNumber, Battery Notifications
            // Enabled and Scheduled Device Update Time are never set by this method, so those keys
            // only appear if originalData held them.
            if (newData.Default_Canadian_Language != null)
            {
                if (values.ContainsKey(DeviceSettingValueNames.DefaultCanadianLanguage))
                {
                    values[DeviceSettingValueNames.DefaultCanadianLanguage] = newData.Default_Canadian_Language;
                }
                else
                {
                    values.Add(DeviceSettingValueNames.DefaultCanadianLanguage, newData.Default_Canadian_Language);
                }
            }
            // True when at least one parsed field failed.
            parseErrors = !allNumeric;
            return values;
        }
    }
}
