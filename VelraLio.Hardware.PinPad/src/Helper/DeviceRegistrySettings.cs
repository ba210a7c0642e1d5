using System;
using System.Collections.Generic;
using static VelraLio.Hardware.PinPad.Helper.Utility;
using VelraLio.Hardware.PinPad.Devices;

namespace VelraLio.Hardware.PinPad.Helper
{
    /// <summary>
    /// Provides read/write access to a single Pin Pad device's settings in the
    /// registry. Does not perform mandatory field, range, or other validation
    /// checks on the device-specific settings. Client must perform any
    /// required validation checks.
    /// </summary>
    internal class DeviceRegistrySettings
    {
        /// <summary>The registry key name for the location where the configured device's
        /// settings are stored.</summary>
        private readonly string _deviceName;
        /// <summary>The values last loaded from the registry for this device.</summary>
        private Dictionary<string, object> _registeredValues;
        /// <summary>
        /// Each field stays null until set or loaded; a null field (for CommPort, only before a
        /// successful load) is what makes its getter load from the registry, so clearing one
        /// forces a reload of every field on next read.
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
        #region Properties
        /// <summary>Connection Type.</summary>
        internal string CommType
        {
            get
            {
                // A failed load leaves this null, so every read retries the registry; after a
                // successful load the defaults below are never null.
                if (_commType == null)
                {
                    LoadFromRegistry();
                }
                return (_commType);
            }
            set
            {
                _commType = value;
            }
        }
        /// <summary>This property is only used if the CommType property has the value
        /// "COM".</summary>
        internal string CommPort
        {
            get
            {
                if (_commPort == null && _registeredValues == null)
                {
                    LoadFromRegistry();
                }
                // CommPort gets no default after loading, so an absent value reads as an empty
                // string without being stored.
                return (_commPort ?? "");
            }
            set
            {
                _commPort = value;
            }
        }
        /// <summary>This property is only used if the CommType property has the value
        /// "IP" or "TCP/IP".</summary>
        internal string IpAddress
        {
            get
            {
                if (_ipAddress == null)
                {
                    LoadFromRegistry();
                }
                return (_ipAddress);
            }
            set
            {
                _ipAddress = value;
            }
        }
        /// <summary>Only used if the CommType property has the value "IP" or
        /// "TCP/IP".</summary>
        internal int IpPort
        {
            get
            {
                if (_ipPort == null)
                {
                    LoadFromRegistry();
                }
                // -1 means no port is configured; SaveChangesToRegistry skips writing it.
                return (_ipPort ?? -1);
            }
            set
            {
                _ipPort = value;
            }
        }
        /// <summary>The Merchant Identifier that is to be used with the current settings
        /// for this PinPad device when processing PIN Debit transactions.</summary>
        internal string Mid
        {
            get
            {
                if (_mid == null)
                {
                    LoadFromRegistry();
                }
                return (_mid);
            }
            set
            {
                _mid = value;
            }
        }

        /// <summary>The Merchant Identifier that is to be used with the current settings
        /// for this PinPad device when processing Credit transactions.</summary>
        internal string CreditMid
        {
            get
            {
                if (_creditmid == null)
                {
                    LoadFromRegistry();
                }
                return (_creditmid);
            }
            set
            {
                _creditmid = value;
            }
        }
        internal string DefaultMessage
        {
            get
            {
                if (_defaultMessage == null)
                {
                    LoadFromRegistry();
                }
                return (_defaultMessage);
            }
            set
            {
                _defaultMessage = value;
            }
        }
        /// <summary>1 or 0, True or False</summary>
        internal int SlideShowEnabled
        {
            get
            {
                if (_slideShowEnabled == null)
                {
                    LoadFromRegistry();
                }
                return (_slideShowEnabled ?? 0);
            }
            set
            {
                _slideShowEnabled = value;
            }
        }
        /// <summary>An integer between 5 and 30 inclusive.</summary>
        internal int SlideShowPause
        {
            get
            {
                if (_slideShowPause == null)
                {
                    LoadFromRegistry();
                }
                // 5 matches the default applied in LoadFromRegistry, so an unloaded or failed read
                // agrees with a loaded empty key.
                return (_slideShowPause ?? 5);
            }
            set
            {
                _slideShowPause = value;
            }
        }
        /// <summary>An integer between 5 and 30 inclusive.</summary>
        internal int SlideShowStart
        {
            get
            {
                if (_slideShowStart == null)
                {
                    LoadFromRegistry();
                }
                return (_slideShowStart ?? 5);
            }
            set
            {
                _slideShowStart = value;
            }
        }
        #endregion Properties
        #region Public Methods
        /// <summary>
        /// This constructor can be used with any PinPadDevice type.
        /// </summary>
        internal DeviceRegistrySettings(string deviceName)
        {
            _deviceName = deviceName;
        }
        /// <summary>
        /// Saves the values shown in the properties above in the registry for this PinPadDevice.
        /// Only registry entries that don't already exist or that have changed will be updated by this method.
        /// </summary>
        /// <returns>False if an error occurs, true otherwise</returns>
        internal bool SaveChangesToRegistry()
        {
            // Without a device name there is no subkey to write to, so saving reports failure
            // instead of writing at the top-level key.
            if (String.IsNullOrEmpty(_deviceName))
            {
                return (false);
            }
            Dictionary<string, object> valuesToStore = new Dictionary<string, object>();

            // The fields are read directly, not through the getters, so values never loaded or set
            // are null and are skipped rather than saved.
            if (IsNewOrChangedValue(_commType, RegistryValueNames.CommType))
            {
                valuesToStore.Add(RegistryValueNames.CommType, _commType);
            }
            if (_commPort != null && IsNewOrChangedValue(_commPort,
                RegistryValueNames.CommPort))
            {
                valuesToStore.Add(RegistryValueNames.CommPort, _commPort);
            }
            if (IsNewOrChangedValue(_ipAddress, RegistryValueNames.IpAddress))
            {
                valuesToStore.Add(RegistryValueNames.IpAddress, _ipAddress);
            }
            // The -1 "no port" marker is never written; a null port is rejected inside
            // IsNewOrChangedValue.
            if (_ipPort != -1 && IsNewOrChangedValue(_ipPort,
                RegistryValueNames.IpPort))
            {
                valuesToStore.Add(RegistryValueNames.IpPort, _ipPort);
            }
            if (IsNewOrChangedValue(_mid, RegistryValueNames.Mid))
            {
                valuesToStore.Add(RegistryValueNames.Mid, _mid);
            }
            if (IsNewOrChangedValue(_creditmid, RegistryValueNames.CreditMid))
            {
                valuesToStore.Add(RegistryValueNames.CreditMid, _creditmid);
            }
            if (IsNewOrChangedValue(_defaultMessage,
                RegistryValueNames.DefaultMessage))
            {
                valuesToStore.Add(RegistryValueNames.DefaultMessage,
                    _defaultMessage);
            }
            if (IsNewOrChangedValue(_slideShowEnabled,
                RegistryValueNames.SlideShowEnabled))
            {
                valuesToStore.Add(RegistryValueNames.SlideShowEnabled,
                    _slideShowEnabled);
            }
            if (IsNewOrChangedValue(_slideShowPause,
                RegistryValueNames.SlideShowPause))
            {
                valuesToStore.Add(RegistryValueNames.SlideShowPause,
                    _slideShowPause);
            }
            if (IsNewOrChangedValue(_slideShowStart,
                RegistryValueNames.SlideShowStart))
            {
                valuesToStore.Add(RegistryValueNames.SlideShowStart,
                    _slideShowStart);
            }
            // Nothing to write counts as success. Values written here are not copied into the
            // loaded set, so a second save repeats the same writes.
            return ((valuesToStore.Count == 0) ||
                (DeviceRegistry.SaveDeviceValues(_deviceName, valuesToStore) ==
                RegistryResponse.Success));
        }

        /// <summary>
        /// Puts the supplied values, keyed by their registry value names, in
        /// the appropriate Value properties.
        /// </summary>
        /// <returns>False if an error occurs, true otherwise</returns>
        internal bool SetValues(Dictionary<string, object> valuesToSet)
        {
            // Setting is not atomic: fields set before a failing entry keep their new values.
            try
            {
                foreach (string valueName in valuesToSet.Keys)
                {
                    object value;
                    // Cannot fail for a key taken from the same dictionary; kept as a guard.
                    if (!valuesToSet.TryGetValue(valueName, out value))
                    {
                        return (false);
                    }
                    // NOTE: Property names differ from Registry value names
                    // here.
                    switch (valueName)
                    {
                        case RegistryValueNames.CommType:
                            // A null value throws here and is caught below, returning false.
                            this._commType = value.ToString();
                            break;
                        case RegistryValueNames.CommPort:
                            this._commPort = value.ToString();
                            break;
                        case RegistryValueNames.IpAddress:
                            this._ipAddress = value.ToString();
                            break;
                        case RegistryValueNames.IpPort:
                            int tempInt;
                            // Integer fields accept any value whose text parses, e.g. the string
                            // "15" or the int 15; "abc" makes the whole call return false.
                            if (!Int32.TryParse(value.ToString(), out tempInt))
                            {
                                return (false);
                            }
                            this._ipPort = tempInt;
                            break;
                        case RegistryValueNames.Mid:
                            this._mid = value.ToString();
                            break;
                        case RegistryValueNames.CreditMid:
                            this._creditmid = value.ToString();
                            break;
                        case RegistryValueNames.DefaultMessage:
                            this._defaultMessage = value.ToString();
                            break;
                        case RegistryValueNames.SlideShowEnabled:
                            if (!Int32.TryParse(value.ToString(),
                                out tempInt))
                            {
                                return (false);
                            }
                            this._slideShowEnabled = tempInt;
                            break;
                        case RegistryValueNames.SlideShowPause:
                            if (!Int32.TryParse(value.ToString(),
                                out tempInt))
                            {
                                return (false);
                            }
                            this._slideShowPause = tempInt;
                            break;
                        case RegistryValueNames.SlideShowStart:
                            if (!Int32.TryParse(value.ToString(),
                                out tempInt))
                            {
                                return (false);
                            }
                            this._slideShowStart = tempInt;
                            // Unknown names fall through silently and are not treated as errors.
                            break;
                    }
                }
                return (true);
            }
            catch (Exception ex)
            {
                Log.LogException(ex, true);
                return (false);
            }
        }
        #endregion Public Methods
        #region Internal Methods
        /// <summary>
        /// Loads the values for the device encapsulated by this class from the
        /// registry.
        /// </summary>
        private void LoadFromRegistry()
        {
            try
            {
                if (String.IsNullOrEmpty(_deviceName))
                {
                    return;
                }
                // On failure _registeredValues stays null, so IsNewOrChangedValue treats every
                // non-empty field as new.
                if (DeviceRegistry.LoadDeviceValues(_deviceName,
                    out _registeredValues) != RegistryResponse.Success)
                {
                    return;
                }
                object thisRegistryValue;
                foreach (string registryName in _registeredValues.Keys)
                {
                    if (!_registeredValues.TryGetValue(registryName,
                        out thisRegistryValue) || (thisRegistryValue == null))
                    {
                        continue;
                    }
                    switch (registryName)
                    {
                        case RegistryValueNames.CommType:
                            this._commType = thisRegistryValue.ToString();
                            break;
                        case RegistryValueNames.CommPort:
                            this._commPort = thisRegistryValue.ToString();
                            break;
                        case RegistryValueNames.IpAddress:
                            this._ipAddress = thisRegistryValue.ToString();
                            break;
                        case RegistryValueNames.IpPort:
                            int tempInt;
                            // A value that does not parse becomes 0 here, unlike SetValues, which
                            // rejects it.
                            Int32.TryParse(thisRegistryValue.ToString(), out tempInt);
                            this._ipPort = tempInt;
                            break;
                        case RegistryValueNames.Mid:
                            this._mid = thisRegistryValue.ToString();
                            break;
                        case RegistryValueNames.CreditMid:
                            this._creditmid = thisRegistryValue.ToString();
                            break;
                        case RegistryValueNames.DefaultMessage:
                            this._defaultMessage = thisRegistryValue.ToString();
                            break;
                        case RegistryValueNames.SlideShowEnabled:
                            Int32.TryParse(thisRegistryValue.ToString(),
                                out tempInt);
                            this._slideShowEnabled = tempInt;
                            break;
                        case RegistryValueNames.SlideShowPause:
                            Int32.TryParse(thisRegistryValue.ToString(),
                                out tempInt);
                            this._slideShowPause = tempInt;
                            break;
                        case RegistryValueNames.SlideShowStart:
                            Int32.TryParse(thisRegistryValue.ToString(),
                                out tempInt);
                            this._slideShowStart = tempInt;
                            break;
                    }
                }
                // Any settings other than the COM port which are still null
                // should have default values.
                _commType = (_commType ?? String.Empty);
                _ipAddress = (_ipAddress ?? String.Empty);
                // -1 is the same "no port" marker the IpPort getter and the save use.
                _ipPort = (_ipPort ?? (-1));
                _mid = (_mid ?? String.Empty);
                _creditmid = (_creditmid ?? String.Empty);
                _defaultMessage = (_defaultMessage ?? String.Empty);
                _slideShowEnabled = (_slideShowEnabled ?? 0);
                _slideShowPause = (_slideShowPause ?? 5);
                _slideShowStart = (_slideShowStart ?? 5);
            }
            catch (Exception ex)
            {
                Log.LogException(ex, true);
            }
        }
        /// <summary>
        /// Checks to see if the supplied property has a new value, or a changed
        /// value, for the registry. If the supplied property has a value that
        /// differs from the current registry value or that value does not
        /// already exist in the registry, the method returns True to indicate
        /// that a registry update is needed. If the supplied property matches
        /// the corresponding registry value, the method returns False.
        /// </summary>
        private bool IsNewOrChangedValue(object prop, string regName)
        {
            Object valueFromRegistry;
            // Comparison is by text, so the int 9100 matches a stored "9100". Null and empty
            // values are never reported, so a field can never be cleared from the registry through
            // this class.
            return ((prop != null) && (!String.IsNullOrEmpty(prop.ToString())) &&
                ((_registeredValues == null) ||
                (!_registeredValues.TryGetValue(regName,
                    out valueFromRegistry)) ||
                (valueFromRegistry.ToString() != prop.ToString())));
        }
        #endregion Internal Methods
        #region Internal Constants
        /// <summary>
        /// These constants are the names of the values returned by
        /// LoadDeviceValues.
        /// </summary>
        internal static class RegistryValueNames
        {
            /// <summary>
            /// These strings are the actual registry value names; changing one orphans values saved
            /// under the old name.
            /// </summary>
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
        }
        #endregion Internal Constants
    }
}
