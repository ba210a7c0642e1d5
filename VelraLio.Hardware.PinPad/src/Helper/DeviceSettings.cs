/*
 * Keeps one device's configuration in nullable fields that are filled from the PinPadDevice2
 * setting repository when first needed, and writes back only the entries that differ. Each getter
 * calls ReadFromStorage while its field is null. ReadFromStorage parses every stored entry, keeps
 * the raw dictionary as a snapshot and fills defaults for fields that are still unset. Setters and
 * SetValues change the fields only, so a caller must call WriteChangesToStorage afterwards. That
 * method compares each non-null field to the snapshot by its text, sends the differences and
 * merges them into the snapshot. Both loading and saving are skipped when the device name is null
 * or empty.
 */
using System;
using System.Collections.Generic;
using static VelraLio.Hardware.PinPad.Helper.Utility;

namespace VelraLio.Hardware.PinPad.Helper
{
    /// <summary>
    /// Lazily loaded settings for one named device. A getter whose field is still null triggers a
    /// full read from storage, and setters only change memory until WriteChangesToStorage runs.
    /// </summary>
    internal class DeviceSettings
    {
        /// <summary>
        /// Key for both LoadDeviceValues and SaveDeviceValues. When it is null or empty,
        /// ReadFromStorage returns at once and WriteChangesToStorage returns false, so the object
        /// only ever holds in-memory values.
        /// </summary>
        private readonly string _deviceName;

        /// <summary>
        /// This is the snapshot of stored values from the last read. WriteChangesToStorage compares
        /// against it to decide what changed.
        /// </summary>
        private Dictionary<string, object> _savedValues;

        /// <summary>
        /// Every backing field below starts null, and null means not yet loaded or set. The value
        /// types are nullable for that reason, so a real stored 0 or false is not mistaken for an
        /// unloaded field.
        /// </summary>
        private string _commType;

        private string _commPort;

        private string _ipAddress;

        private int? _ipPort;

        private string _mid;

        private string _creditmid;

        private string _defaultMessage;

        private int? _slideShowEnabled;

        private int? _slideShowPause;

        private int? _slideShowStart;

        private int? _minimumSendDelay;

        private int? _receiveDataWaitTime;

        private bool? _overrideSerialTiming;

        private string _bluetoothDeviceSerialNumber;

        private string _defaultCanadianLanguage;

        private bool? _batteryNotificationsEnabled;

        private DateTime? _scheduledDeviceUpdateTime;

        /// <summary>
        /// No storage access happens here; the first getter call on a null field does the load.
        /// </summary>
        internal DeviceSettings(string deviceName)
        {
            _deviceName = deviceName;
        }

        internal string CommType
        {
            get
            {
                // A successful read replaces every null field except _commPort with a default, so
                // after one load this test stays false unless null is assigned through the setter.
                if (_commType == null)
                {
                    ReadFromStorage();
                }
                // Returns null when no load has succeeded, because only a successful
                // ReadFromStorage fills the "" default; the same holds for the other string
                // getters except CommPort.
                return _commType;
            }
            // Assigning null makes the next read reload all fields, which overwrites other unsaved
            // in-memory values that have a stored counterpart.
            set { _commType = value; }
        }

        internal string CommPort
        {
            get
            {
                // The extra _savedValues check is needed because ReadFromStorage gives _commPort
                // no default; without it, a device with no stored port would reload on every read.
                if (_commPort == null && _savedValues == null)
                {
                    ReadFromStorage();
                }
                // A missing port reads back as "". The field itself stays null, but storage is only
                // tried again while nothing has been loaded.
                return _commPort ?? "";
            }
            set { _commPort = value; }
        }

        internal string IpAddress
        {
            get
            {
                if (_ipAddress == null)
                {
                    ReadFromStorage();
                }
                return _ipAddress;
            }
            set { _ipAddress = value; }
        }

        internal int IpPort
        {
            get
            {
                if (_ipPort == null)
                {
                    ReadFromStorage();
                }
                // -1 means no port configured; WriteChangesToStorage never persists this value.
                return _ipPort ?? -1;
            }
            set { _ipPort = value; }
        }

        internal string Mid
        {
            get
            {
                if (_mid == null)
                {
                    ReadFromStorage();
                }
                return _mid;
            }
            set { _mid = value; }
        }

        internal string CreditMid
        {
            get
            {
                if (_creditmid == null)
                {
                    ReadFromStorage();
                }
                return _creditmid;
            }
            set { _creditmid = value; }
        }

        internal string DefaultMessage
        {
            get
            {
                if (_defaultMessage == null)
                {
                    ReadFromStorage();
                }
                return _defaultMessage;
            }
            set { _defaultMessage = value; }
        }

        internal int SlideShowEnabled
        {
            get
            {
                if (_slideShowEnabled == null)
                {
                    ReadFromStorage();
                }
                // 0 is both this fallback and ReadFromStorage's default, so an absent stored value
                // and a stored 0 read the same.
                return _slideShowEnabled ?? 0;
            }
            set { _slideShowEnabled = value; }
        }

        internal int SlideShowPause
        {
            get
            {
                if (_slideShowPause == null)
                {
                    ReadFromStorage();
                }
                // Values below 5 are raised to 5 on read, but the field keeps the original value.
                // For example, a stored 2 reads as 5 while 2 is still what gets saved.
                return _slideShowPause >= 5 ? (_slideShowPause ?? 5) : 5;
            }
            set { _slideShowPause = value; }
        }

        internal int SlideShowStart
        {
            get
            {
                if (_slideShowStart == null)
                {
                    ReadFromStorage();
                }
                // Same floor as SlideShowPause: a stored 3 reads as 5, and a null field, which
                // compares false against 5, also reads as 5.
                return _slideShowStart >= 5 ? (_slideShowStart ?? 5) : 5;
            }
            set { _slideShowStart = value; }
        }

        internal int MinimumSendDelay
        {
            get
            {
                if (_minimumSendDelay == null)
                {
                    ReadFromStorage();
                }
                return _minimumSendDelay ?? 0;
            }
            set { _minimumSendDelay = value; }
        }

        internal int ReceiveDataWaitTime
        {
            get
            {
                if (_receiveDataWaitTime == null)
                {
                    ReadFromStorage();
                }
                // 100 is the same default that ReadFromStorage assigns, so a missing stored value
                // and a failed load both read as 100.
                return _receiveDataWaitTime ?? 100;
            }
            set { _receiveDataWaitTime = value; }
        }

        internal bool OverrideSerialTiming
        {
            get
            {
                if (_overrideSerialTiming == null)
                {
                    ReadFromStorage();
                }
                // Null, which remains only when no load succeeded, reads as false, like
                // ReadFromStorage's default.
                return _overrideSerialTiming != null && (bool)_overrideSerialTiming;
            }
            set { _overrideSerialTiming = value; }
        }

        internal string BluetoothDeviceSerialNumber
        {
            get
            {
                if (_bluetoothDeviceSerialNumber == null)
                {
                    ReadFromStorage();
                }
                return _bluetoothDeviceSerialNumber;
            }
            set { _bluetoothDeviceSerialNumber = value; }
        }

        internal string DefaultCanadianLanguage
        {
            get
            {
                // Unlike the other getters, an empty string also forces a reload while nothing has
                // been loaded yet. ReadFromStorage turns a missing value into "".
                if (_defaultCanadianLanguage == null || (_defaultCanadianLanguage == string.Empty && _savedValues == null))
                {
                    ReadFromStorage();
                }
                return _defaultCanadianLanguage;
            }
            set
            {
                _defaultCanadianLanguage = value;
            }
        }

        internal bool BatteryNotificationsEnabled
        {
            get
            {
                if (_batteryNotificationsEnabled == null)
                {
                    ReadFromStorage();
                }

                return _batteryNotificationsEnabled != null && (bool)_batteryNotificationsEnabled;
            }
            set { _batteryNotificationsEnabled = value; }
        }

        internal DateTime ScheduledDeviceUpdateTime
        {
            get
            {
                if (_scheduledDeviceUpdateTime == null)
                {
                    ReadFromStorage();
                }
                // Both null and DateTime.MinValue, which a failed parse produces, fall back to
                // 03:00 local on 1 Jan 1753.
                return _scheduledDeviceUpdateTime != null && _scheduledDeviceUpdateTime != DateTime.MinValue ? _scheduledDeviceUpdateTime.Value : new DateTime(1753, 1, 1, 3, 0, 0, DateTimeKind.Local);

            }
            set
            {
                // Any DateTime is accepted, including MinValue, which the getter still reads back
                // as the 1753 fallback while WriteChangesToStorage compares and may save it as is.
                _scheduledDeviceUpdateTime = value;
            }
        }

        /// <summary>
        /// Reloads every setting from storage, overwriting any unsaved in-memory changes for keys
        /// that have a stored value. Then it fills defaults for whatever is still null. The
        /// defaults must match the getters' fallbacks so that a later comparison in
        /// WriteChangesToStorage sees the same values. Exceptions are logged, not thrown.
        /// </summary>
        internal virtual void ReadFromStorage()
        {
            try
            {
                // With no device name nothing is loaded, so _savedValues stays null and every
                // getter keeps calling back in here.
                if (string.IsNullOrEmpty(_deviceName))
                {
                    return;
                }
                // The out argument replaces _savedValues with whatever the repository hands back,
                // so the previous snapshot is dropped on each reload.
                if (PinPadDevice2.DeviceSettingRepository.LoadDeviceValues(_deviceName, out _savedValues) !=
                    VelraLio.Hardware.PinPad.Devices.DeviceStorageResponse.Success)
                {
                    // On a non-success response the default step below is skipped, so still-null
                    // fields stay null and their getters try storage again on the next read.
                    return;
                }
                // Only keys present in storage are visited; fields with no stored key keep their
                // current in-memory value until the default step.
                foreach (var key in _savedValues.Keys)
                {
                    object val;
                    // A stored null is skipped like a missing key, so it never clears a field that
                    // was set in memory.
                    if (!_savedValues.TryGetValue(key, out val) || val == null)
                    {
                        continue;
                    }

                    // Unrecognised keys match no case and are left alone, but they remain in
                    // _savedValues.
                    switch (key)
                    {
                        // String fields take ToString, so a non-string stored value such as a
                        // number is kept as its text.
                        case DeviceSettingValueNames.CommType:
                            _commType = val.ToString();
                            break;
                        case DeviceSettingValueNames.CommPort:
                            _commPort = val.ToString();
                            break;
                        case DeviceSettingValueNames.IpAddress:
                            _ipAddress = val.ToString();
                            break;
                        case DeviceSettingValueNames.IpPort:
                            int tempNumber;
                            // A failed parse leaves 0, not the -1 default, so an unreadable stored
                            // port comes back as 0.
                            int.TryParse(val.ToString(), out tempNumber);
                            _ipPort = tempNumber;
                            break;
                        case DeviceSettingValueNames.Mid:
                            _mid = val.ToString();
                            break;
                        case DeviceSettingValueNames.CreditMid:
                            _creditmid = val.ToString();
                            break;
                        case DeviceSettingValueNames.DefaultMessage:
                            _defaultMessage = val.ToString();
                            break;

                        case DeviceSettingValueNames.SlideShowEnabled:
                            // As with the port, unparsable text becomes 0 rather than the default;
                            // for SlideShowPause and SlideShowStart the getter then raises that 0
                            // to 5.
                            int tempNum;
                            int.TryParse(val.ToString(), out tempNum);
                            _slideShowEnabled = tempNum;
                            break;
                        case DeviceSettingValueNames.SlideShowPause:
                            int tempNum2;
                            int.TryParse(val.ToString(), out tempNum2);
                            _slideShowPause = tempNum2;
                            break;
                        case DeviceSettingValueNames.SlideShowStart:
                            int tempNum3;
                            int.TryParse(val.ToString(), out tempNum3);
                            _slideShowStart = tempNum3;
                            break;
                        case DeviceSettingValueNames.MinimumSendDelay:
                            int tempNum4;
                            int.TryParse(val.ToString(), out tempNum4);
                            _minimumSendDelay = tempNum4;
                            break;
                        case DeviceSettingValueNames.ReceiveDataWaitTime:
                            int tempNum5;
                            int.TryParse(val.ToString(), out tempNum5);
                            _receiveDataWaitTime = tempNum5;
                            break;
                        case DeviceSettingValueNames.OverrideSerialTiming:
                            bool outBool;
                            // An unparsable stored value becomes false here instead of staying
                            // null.
                            bool.TryParse(val.ToString(), out outBool);
                            _overrideSerialTiming = outBool;
                            break;
                        case DeviceSettingValueNames.BluetoothDeviceSerialNumber:
                            _bluetoothDeviceSerialNumber = val.ToString();
                            break;
                        case DeviceSettingValueNames.BatteryNotificationsEnabled:
                            bool tempBool;
                            bool.TryParse(val.ToString(), out tempBool);
                            _batteryNotificationsEnabled = tempBool;
                            break;
                        case DeviceSettingValueNames.ScheduledDeviceUpdateTime:
                            DateTime tempDateTime;
                            // An unparsable time gives DateTime.MinValue, which the default step
                            // below replaces with the 1753 value.
                            DateTime.TryParse(val.ToString(), out tempDateTime);
                            _scheduledDeviceUpdateTime = tempDateTime;
                            break;
                        case DeviceSettingValueNames.DefaultCanadianLanguage:
                            _defaultCanadianLanguage = Convert.ToString(val);
                            break;
                    }

                }

                // _commPort gets no default here, so a missing port stays null and is also skipped
                // when saving.
                _commType = _commType ?? string.Empty;
                // Defaults filled for keys absent from storage have no snapshot entry, so the next
                // WriteChangesToStorage treats them as new and writes them; for example, a device
                // with no stored pause gets 5 saved.
                _ipAddress = _ipAddress ?? string.Empty;
                _ipPort = _ipPort ?? -1;

                _mid = _mid ?? string.Empty;
                _creditmid = _creditmid ?? string.Empty;
                _defaultMessage = _defaultMessage ?? string.Empty;

                _slideShowEnabled = _slideShowEnabled ?? 0;
                _slideShowPause = _slideShowPause ?? 5;
                _slideShowStart = _slideShowStart ?? 5;

                _minimumSendDelay = _minimumSendDelay ?? 0;
                _receiveDataWaitTime = _receiveDataWaitTime ?? 100;
                _overrideSerialTiming = _overrideSerialTiming ?? false;
                _bluetoothDeviceSerialNumber = _bluetoothDeviceSerialNumber ?? string.Empty;
                _batteryNotificationsEnabled = _batteryNotificationsEnabled ?? false;
                // Uses the same test as the ScheduledDeviceUpdateTime getter, so the field and the
                // getter agree on the fallback.
                _scheduledDeviceUpdateTime = _scheduledDeviceUpdateTime != null && _scheduledDeviceUpdateTime != DateTime.MinValue ? _scheduledDeviceUpdateTime : new DateTime(1753, 1, 1, 3, 0, 0, DateTimeKind.Local);
                _defaultCanadianLanguage = _defaultCanadianLanguage ?? String.Empty;
            }
            catch (Exception ex)
            {
                // Fields assigned before the exception keep their values and the default step may
                // not have run, so some fields can stay null and trigger another load on their
                // next read.
                Log.LogException(ex, true);
            }
        }

        /// <summary>
        /// Saves only values that differ from the last loaded snapshot. Returns true when there is
        /// nothing to save, false when there is no device name, and otherwise the result of the
        /// repository save.
        /// </summary>
        internal virtual bool WriteChangesToStorage()
        {
            // Returns false without touching storage, so by the result alone a caller cannot tell
            // this from a failed save.
            if (string.IsNullOrEmpty(_deviceName))
            {
                return false;
            }
            // Collects only keys whose value differs from the snapshot; the repository receives
            // this partial set, not the whole configuration.
            var valuesToSave = new Dictionary<string, object>();

            // IsNewOrChangedValue returns false for null, so a field that was never loaded or set
            // is left out.
            if (IsNewOrChangedValue(_commType, DeviceSettingValueNames.CommType))
            {
                valuesToSave.Add(DeviceSettingValueNames.CommType, _commType);
            }
            if (_commPort != null && IsNewOrChangedValue(_commPort, DeviceSettingValueNames.CommPort))
            {
                valuesToSave.Add(DeviceSettingValueNames.CommPort, _commPort);
            }
            if (IsNewOrChangedValue(_ipAddress, DeviceSettingValueNames.IpAddress))
            {
                valuesToSave.Add(DeviceSettingValueNames.IpAddress, _ipAddress);
            }
            // The -1 "no port" marker is never written, so an unset port is not stored as -1.
            if (_ipPort != null && _ipPort != -1 && IsNewOrChangedValue(_ipPort, DeviceSettingValueNames.IpPort))
            {
                valuesToSave.Add(DeviceSettingValueNames.IpPort, _ipPort);
            }

            if (IsNewOrChangedValue(_mid, DeviceSettingValueNames.Mid))
            {
                valuesToSave.Add(DeviceSettingValueNames.Mid, _mid);
            }
            if (IsNewOrChangedValue(_creditmid, DeviceSettingValueNames.CreditMid))
            {
                valuesToSave.Add(DeviceSettingValueNames.CreditMid, _creditmid);
            }
            if (IsNewOrChangedValue(_defaultMessage, DeviceSettingValueNames.DefaultMessage))
            {
                valuesToSave.Add(DeviceSettingValueNames.DefaultMessage, _defaultMessage);
            }

            if (IsNewOrChangedValue(_slideShowEnabled, DeviceSettingValueNames.SlideShowEnabled))
            {
                valuesToSave.Add(DeviceSettingValueNames.SlideShowEnabled, _slideShowEnabled);
            }
            if (IsNewOrChangedValue(_slideShowPause, DeviceSettingValueNames.SlideShowPause))
            {
                valuesToSave.Add(DeviceSettingValueNames.SlideShowPause, _slideShowPause);
            }
            if (IsNewOrChangedValue(_slideShowStart, DeviceSettingValueNames.SlideShowStart))
            {
                valuesToSave.Add(DeviceSettingValueNames.SlideShowStart, _slideShowStart);
            }

            if (IsNewOrChangedValue(_minimumSendDelay, DeviceSettingValueNames.MinimumSendDelay))
            {
                valuesToSave.Add(DeviceSettingValueNames.MinimumSendDelay, _minimumSendDelay);
            }
            if (IsNewOrChangedValue(_receiveDataWaitTime, DeviceSettingValueNames.ReceiveDataWaitTime))
            {
                valuesToSave.Add(DeviceSettingValueNames.ReceiveDataWaitTime, _receiveDataWaitTime);
            }
            // The text of a bool is "True" or "False", so a stored value with other letter case
            // counts as changed and is written again.
            if (IsNewOrChangedValue(_overrideSerialTiming, DeviceSettingValueNames.OverrideSerialTiming))
            {
                valuesToSave.Add(DeviceSettingValueNames.OverrideSerialTiming, _overrideSerialTiming);
            }
            if (IsNewOrChangedValue(_bluetoothDeviceSerialNumber, DeviceSettingValueNames.BluetoothDeviceSerialNumber))
            {
                valuesToSave.Add(DeviceSettingValueNames.BluetoothDeviceSerialNumber, _bluetoothDeviceSerialNumber);
            }
            if (IsNewOrChangedValue(_batteryNotificationsEnabled, DeviceSettingValueNames.BatteryNotificationsEnabled))
            {
                valuesToSave.Add(DeviceSettingValueNames.BatteryNotificationsEnabled, _batteryNotificationsEnabled);
            }
            if (IsNewOrChangedValue(_scheduledDeviceUpdateTime, DeviceSettingValueNames.ScheduledDeviceUpdateTime))
            {
                valuesToSave.Add(DeviceSettingValueNames.ScheduledDeviceUpdateTime, _scheduledDeviceUpdateTime);
            }
            if (IsNewOrChangedValue(_defaultCanadianLanguage, DeviceSettingValueNames.DefaultCanadianLanguage))
            {
                valuesToSave.Add(DeviceSettingValueNames.DefaultCanadianLanguage, _defaultCanadianLanguage);
            }
            // Nothing differs, so the repository is not called and the method reports success.
            if (valuesToSave.Count == 0)
            {
                return true;
            }
            // On failure the snapshot is left as it was, so the same values are found changed and
            // sent again on the next call.
            if (PinPadDevice2.DeviceSettingRepository.SaveDeviceValues(_deviceName, valuesToSave) != VelraLio.Hardware.PinPad.Devices.DeviceStorageResponse.Success)
            {
                return false;
            }
            // With no snapshot, after a failed or skipped load, none is created here, so each
            // later call sends every non-null field again.
            if (_savedValues != null)
            {
                foreach (var pair in valuesToSave)
                {
                    // The snapshot now holds the typed values just saved, and later calls compare
                    // their text; for example, a saved pause of 7 is not sent again until it
                    // changes.
                    _savedValues[pair.Key] = pair.Value;
                }
            }
            return true;
        }

        /// <summary>
        /// A null property is never saved. Everything counts as new when nothing was loaded or the
        /// key is missing. Otherwise the text forms are compared, so a stored "5" equals an int 5,
        /// while a DateTime depends on how ToString formats it.
        /// </summary>
        private bool IsNewOrChangedValue(object prop, string regName)
        {
            // This is what keeps never-loaded fields out of the save.
            if (prop == null)
            {
                return false;
            }

            // No snapshot means nothing is known to be stored, so any value is written.
            if (_savedValues == null)
            {
                return true;
            }

            object prevValue;
            if (!_savedValues.TryGetValue(regName, out prevValue))
            {
                return true;
            }
            // The comparison is ordinal and case-sensitive; a stored null counts as changed, and a
            // stored "7" matches an int 7 but not " 7".
            return prevValue == null || prevValue.ToString() != prop.ToString();
        }

        /// <summary>
        /// Applies values by key name, parsing typed fields strictly. It stops at the first
        /// unparsable value and returns false. Values already applied before that point stay set.
        /// Unknown keys are ignored.
        /// </summary>
        internal bool SetValues(Dictionary<string, object> valuesToSet)
        {
            // Only fields change here and nothing is saved until WriteChangesToStorage. A later
            // getter on a still-null field would reload storage and overwrite these values
            // wherever stored ones exist.
            try
            {
                // Dictionary enumeration order decides which keys are already applied when a
                // failure stops the loop.
                foreach (var key in valuesToSet.Keys)
                {
                    object val;
                    if (!valuesToSet.TryGetValue(key, out val))
                    {
                        return false;
                    }

                    switch (key)
                    {
                        case DeviceSettingValueNames.DefaultCanadianLanguage:
                            // A null value throws here and is caught below, which makes the method
                            // return false.
                            _defaultCanadianLanguage = val.ToString();
                            break;
                        case DeviceSettingValueNames.CommType:
                            _commType = val.ToString();
                            break;
                        case DeviceSettingValueNames.CommPort:
                            _commPort = val.ToString();
                            break;
                        case DeviceSettingValueNames.IpAddress:
                            _ipAddress = val.ToString();
                            break;
                        // Unlike ReadFromStorage, which stores 0 for unreadable text, this rejects
                        // it and returns false; "-1" is accepted but WriteChangesToStorage will
                        // not save it.
                        case DeviceSettingValueNames.IpPort:
                            int ipPort;
                            if (!int.TryParse(val.ToString(), out ipPort))
                            {
                                return false;
                            }
                            _ipPort = ipPort;
                            break;
                        case DeviceSettingValueNames.Mid:
                            _mid = val.ToString();
                            break;
                        case DeviceSettingValueNames.CreditMid:
                            _creditmid = val.ToString();
                            break;
                        case DeviceSettingValueNames.DefaultMessage:
                            _defaultMessage = val.ToString();
                            break;
                        case DeviceSettingValueNames.SlideShowEnabled:
                            int enabled;
                            if (!int.TryParse(val.ToString(), out enabled))
                            {
                                return false;
                            }
                            _slideShowEnabled = enabled;
                            break;
                        case DeviceSettingValueNames.SlideShowPause:
                            int pause;
                            if (!int.TryParse(val.ToString(), out pause))
                            {
                                return false;
                            }
                            _slideShowPause = pause;
                            break;
                        case DeviceSettingValueNames.SlideShowStart:
                            int start;
                            if (!int.TryParse(val.ToString(), out start))
                            {
                                return false;
                            }
                            _slideShowStart = start;
                            break;
                        case DeviceSettingValueNames.MinimumSendDelay:
                            int sendDelay;
                            if (!int.TryParse(val.ToString(), out sendDelay))
                            {
                                return false;
                            }
                            _minimumSendDelay = sendDelay;
                            break;
                        case DeviceSettingValueNames.ReceiveDataWaitTime:
                            int receiveTime;
                            if (!int.TryParse(val.ToString(), out receiveTime))
                            {
                                return false;
                            }
                            _receiveDataWaitTime = receiveTime;
                            break;
                        // bool.TryParse accepts only "True" or "False" in any letter case, so "1"
                        // fails and returns false.
                        case DeviceSettingValueNames.OverrideSerialTiming:
                            bool overrideTiming;
                            if (!bool.TryParse(val.ToString(), out overrideTiming))
                            {
                                return false;
                            }
                            _overrideSerialTiming = overrideTiming;
                            break;
                        case DeviceSettingValueNames.BluetoothDeviceSerialNumber:
                            _bluetoothDeviceSerialNumber = val.ToString();
                            break;
                        case DeviceSettingValueNames.BatteryNotificationsEnabled:
                            bool tempBool;
                            if (!bool.TryParse(val.ToString(), out tempBool))
                            {
                                return false;
                            }
                            _batteryNotificationsEnabled = tempBool;
                            break;
                        case DeviceSettingValueNames.ScheduledDeviceUpdateTime:
                            DateTime tempDateTime;
                            // DateTime.TryParse uses the current culture, so the same text can
                            // parse differently, or fail, under other regional settings.
                            if (!DateTime.TryParse(val.ToString(), out tempDateTime))
                            {
                                return false;
                            }
                            _scheduledDeviceUpdateTime = tempDateTime;
                            break;
                    }

                }
                // Also reached for an empty dictionary or one with only unknown keys.
                return true;
            }
            catch (Exception e)
            {
                // Any exception, such as ToString on a null value, lands here and is reported as
                // false, and keys applied before it stay set.
                Log.LogException(e,true);
                return false;
            }
        }
    }
}
