/*
 * Supplies RCM configuration from an ISettings store under a single key path and falls back to
 * RCMSettings defaults. Most getters cache their value in a field on the first read. When the
 * stored value is missing, they take the default and write it back, so the store is populated
 * after the first call. Update methods set the cache and the store together. Port configuration,
 * time spans and the mutex timeout are read fresh on every call and are never written back. The
 * current user port is kept in user scope, and every other value uses the store's default scope.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using NORNEZA.Services.Host.Interfaces;
using Common.Utilities.Settings;

namespace NORNEZA.Services.Host.Dependancies
{
    internal class WindowsRcmSettings : IRcmSettings
    {
        #region Member Variables
        /// <summary>
        /// Each key below appends a backslash and a value name to this path.
        /// </summary>
        private const string RegPath = "Software\\TelriLin\\RCM";
        private readonly ISettings _settings;
        /// <summary>
        /// Null or empty means the value is not yet loaded.
        /// </summary>
        private string _url;
        private string _ipAddress;
        private string _certificateIssuer;
        private string _certificateSerialNumber;
        /// <summary>
        /// -1 marks an int that is not yet loaded, so a stored -1 would be read again on every
        /// call.
        /// </summary>
        private int _currentUserPort = -1;
        private int _portRangeBegin = -1;
        private int _portRangeEnd = -1;
        #endregion

        #region Constructors
        public WindowsRcmSettings(ISettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Uses the shared SettingsAccess instance; the other constructor accepts any ISettings.
        /// </summary>
        public WindowsRcmSettings()
        {
            _settings = SettingsAccess.Settings;
        }
        #endregion

        #region Implementation
        public String GetUrl()
        {
            if (!String.IsNullOrEmpty(_url))
            {
                return _url;
            }
            String urlString = _settings.Read(RegPath + @"\Url");
            // A missing or empty stored URL falls back to the default, which is then persisted so
            // later reads find it.
            if (String.IsNullOrEmpty(urlString))
            {
                _url = RCMSettings.Default.Url;
                _settings.Write(RegPath + @"\Url", _url);
            }
            else
            {
                _url = urlString;
            }
            return _url;
        }

        public int GetCurrentUserPort()
        {
            if (_currentUserPort != -1)
            {
                return _currentUserPort;
            }
            // Read in user scope, unlike the port range values, so each user can keep a different
            // port.
            String currUserPortString = _settings.Read(RegPath + @"\CurrentUserPort", SettingScope.User);
            if (String.IsNullOrEmpty(currUserPortString))
            {
                _currentUserPort = Int32.Parse(RCMSettings.Default.Port);
                _settings.Write(RegPath + @"\CurrentUserPort", _currentUserPort.ToString(CultureInfo.InvariantCulture), SettingScope.User);
            }
            else if (!Int32.TryParse(currUserPortString, out _currentUserPort))
            {
                _currentUserPort = Int32.Parse(RCMSettings.Default.Port);
                _settings.Write(RegPath + @"\CurrentUserPort", _currentUserPort.ToString(CultureInfo.InvariantCulture), SettingScope.User);
                MessageBox.Show(@"The current user port was configured incorrectly and has been reset to the default port.", @"RCM Start", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return _currentUserPort;
        }

        public string GetCertificatePath()
        {
            // Neither stored nor cached; the result is always a fixed file name under the common
            // application data folder.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                @"XpressLink2\localsystem.renvitix.com.pfx");
        }

        public int GetPortRangeBegin()
        {
            if (_portRangeBegin != -1)
            {
                return _portRangeBegin;
            }
            String portRangeBeginString = _settings.Read(RegPath + @"\PortRangeBegin");
            if (String.IsNullOrEmpty(portRangeBeginString))
            {
                _portRangeBegin = Int32.Parse(RCMSettings.Default.Port);
                _settings.Write(RegPath + @"\PortRangeBegin", _portRangeBegin.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                // Stored text is parsed with Int32.Parse, which throws FormatException when the
                // text is not an integer.
                _portRangeBegin = Int32.Parse(portRangeBeginString);
            }
            return _portRangeBegin;
        }

        public int GetPortRangeEnd()
        {
            if (_portRangeEnd != -1)
            {
                return _portRangeEnd;
            }
            String portRangeEndString = _settings.Read(RegPath + @"\PortRangeEnd");
            if (String.IsNullOrEmpty(portRangeEndString))
            {
                // Uses the same default as the range start, so with nothing stored the range is
                // the single default port.
                _portRangeEnd = Int32.Parse(RCMSettings.Default.Port);
                _settings.Write(RegPath + @"\PortRangeEnd", _portRangeEnd.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                _portRangeEnd = Int32.Parse(portRangeEndString);
            }
            return _portRangeEnd;
        }

        public string GetIpAddress()
        {
            if (!String.IsNullOrEmpty(_ipAddress))
            {
                return _ipAddress;
            }
            String ipAddr = _settings.Read(RegPath + @"\IpAddress");
            if (String.IsNullOrEmpty(ipAddr))
            {
                _ipAddress = RCMSettings.Default.IpAddress;
                _settings.Write(RegPath + @"\IpAddress", _ipAddress.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                _ipAddress = ipAddr;
            }
            return _ipAddress;
        }

        /// <summary>
        /// The setup code uses the issuer only to find and remove the older certificate.
        /// </summary>
        public string GetCertificateIssuer()
        {
            if (!String.IsNullOrEmpty(_certificateIssuer))
            {
                return _certificateIssuer;
            }
            String certIssuer = _settings.Read(RegPath + @"\CertificateIssuer");
            if (String.IsNullOrEmpty(certIssuer))
            {
                _certificateIssuer = RCMSettings.Default.CertificateIssuer;
                _settings.Write(RegPath + @"\CertificateIssuer", _certificateIssuer.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                _certificateIssuer = certIssuer;
            }
            return _certificateIssuer;
        }

        /// <summary>
        /// The serial number selects the certificate for the port binding;
        /// UpdateCertificateSerialNumber replaces both the cache and the stored value.
        /// </summary>
        public string GetCertificateSerialNumber()
        {
            if (!String.IsNullOrEmpty(_certificateSerialNumber))
            {
                return _certificateSerialNumber;
            }
            String serialNumber = _settings.Read(RegPath + @"\CertificateSerialNumber");
            if (String.IsNullOrEmpty(serialNumber))
            {
                _certificateSerialNumber = RCMSettings.Default.CertificateSerialNumber;
                _settings.Write(RegPath + @"\CertificateSerialNumber", _certificateSerialNumber.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                _certificateSerialNumber = serialNumber;
            }
            return _certificateSerialNumber;
        }

        public void UpdatePortRange(int begining, int end)
        {
            // The cache is set first so the getters return the new range at once without rereading
            // the store.
            _portRangeBegin = begining;
            _portRangeEnd = end;
            UpdatePortRangeRegistry(begining, end);
        }

        public void UpdateCurrentUserPort(int port)
        {
            _currentUserPort = port;
            UpdateCurrentUserPortRegistry(port);
        }

        public RcmPortConfiguration GetCurrentPortConfiguration()
        {
            // Not cached, and a missing or unrecognised value yields Static. Enum.TryParse also
            // accepts numeric text, so "1" reads as Dynamic.
            if (!Enum.TryParse(_settings.Read(RegPath + @"\RcmPortConfiguration"), out RcmPortConfiguration configuration))
            {
                return RcmPortConfiguration.Static;
            }
            return configuration;
        }

        public void SetCurrentPortConfiguration(RcmPortConfiguration value)
        {
            // Writes the member name, for example "Dynamic", which GetCurrentPortConfiguration
            // parses back.
            _settings.Write(RegPath + @"\RcmPortConfiguration", value.ToString());
        }

        public void UpdateCertificateSerialNumber(string certificateSerialNumber)
        {
            _certificateSerialNumber = certificateSerialNumber;
            _settings.Write(RegPath + @"\CertificateSerialNumber", certificateSerialNumber);
        }

        /// <summary>
        /// How long a generated certificate is valid; a stored TimeSpan ("365.00:00:00") replaces
        /// the default of a year.
        /// </summary>
        public TimeSpan GetCertificateExpirySpan()
        {
            return ReadTimeSpan("CertificateExpirySpan", TimeSpan.FromDays(365));
        }

        /// <summary>
        /// How long before expiry a new certificate is due; 30 days unless stored.
        /// </summary>
        public TimeSpan GetCertificateExpiryLeadTime()
        {
            return ReadTimeSpan("CertificateExpiryLeadTime", TimeSpan.FromDays(30));
        }

        /// <summary>
        /// How often the certificate's expiry is checked; daily unless stored.
        /// </summary>
        public TimeSpan GetCertificateCheckInterval()
        {
            return ReadTimeSpan("CertificateCheckInterval", TimeSpan.FromDays(1));
        }

        /// <summary>
        /// How long to wait for the RCM single-instance mutex; 0 (Program does not wait) unless stored.
        /// </summary>
        public long GetRcmMutexTimeOutMillisecs()
        {
            long milliseconds;
            // Read on every call. Text that is not a whole number, such as "2.5", also yields 0,
            // and nothing is written back.
            return Int64.TryParse(_settings.Read(RegPath + @"\RcmMutexTimeOutMillisecs"), out milliseconds) ? milliseconds : 0;
        }

        private TimeSpan ReadTimeSpan(string name, TimeSpan defaultValue)
        {
            TimeSpan value;
            // Parsed with invariant culture on every call, so "1.12:00:00" gives one day and
            // twelve hours. Unparsable or missing text returns the default without storing it.
            return TimeSpan.TryParse(_settings.Read(RegPath + @"\" + name), CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        /// <summary>
        /// Writes to the store only. UpdatePortRange keeps the cache in step, whereas a direct call
        /// leaves any cached range values in place for this instance.
        /// </summary>
        public void UpdatePortRangeRegistry(int portRangeBegin, int portRangeEnd)
        {
            _settings.Write(RegPath + @"\PortRangeBegin", portRangeBegin.ToString(CultureInfo.InvariantCulture));
            _settings.Write(RegPath + @"\PortRangeEnd", portRangeEnd.ToString(CultureInfo.InvariantCulture));
        }

        public void UpdateCurrentUserPortRegistry(int currentUserPort)
        {
            // User scope matches the read in GetCurrentUserPort.
            _settings.Write(RegPath + @"\CurrentUserPort", currentUserPort.ToString(CultureInfo.InvariantCulture), SettingScope.User);
        }
        #endregion
    }
}
