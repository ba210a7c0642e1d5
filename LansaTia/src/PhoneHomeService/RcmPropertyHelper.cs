/*
 * Supplies the addresses, binding and secure FTP credentials used by the phone-home code. Each
 * getter reads a machine-scope value from the settings store only when the
 * "RedirectRcmInstallerPhoneHome" feature is enabled. It falls back to a built-in value when the
 * feature is off or the stored value is null or empty.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using Common.Utilities.Ioc;
using Common.Utilities.Settings;

namespace LansaTia.PhoneHomeService
{
    /// <summary>
    /// Common Property Helper that Provides phone home service addresses etc.
    /// </summary>
    internal class RcmPropertyHelper : IRcmPropertyHelper
    {
        #region Variables
        private readonly ISettings _settings;

        #endregion
        #region Constructor
        /// <summary>
        /// Property Helper Constructor
        /// </summary>
        public RcmPropertyHelper()
        {
            // The settings store is resolved by the name "RegistrySettings64"; all reads below use
            // it with SettingScope.Machine.
            _settings = Container.Get<ISettings>("RegistrySettings64");
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// PhoneHome URL
        /// </summary>
        /// <returns></returns>
        public string PhoneHomeServiceAddress()
        {
            string address = null;
            // With the feature off the setting is never read, so a stored value has no effect.
            if (Mode.IsFeatureEnabled("RedirectRcmInstallerPhoneHome"))
            {
                address = _settings.Read("SOFTWARE\\TelriLin\\RcmInstallerPhoneHome\\PhoneHomeServiceUrl", SettingScope.Machine);
            }
            // An empty stored value counts as absent, so clearing the setting restores the
            // built-in address.
            if (!string.IsNullOrEmpty(address))
            {
                return address;
            }

            return "https://updater.example/PhoneHomeService/ServicePhoneHome.svc";
        }

        /// <summary>
        /// TokenSetAdress
        /// </summary>
        /// <returns></returns>
        public string TokenSetAddress()
        {
            string address = null;
            if (Mode.IsFeatureEnabled("RedirectRcmInstallerPhoneHome"))
            {
                address = _settings.Read("SOFTWARE\\TelriLin\\RcmInstallerPhoneHome\\TokenSetUrl", SettingScope.Machine);
            }

            // Same override-then-default rule as the service address; RcmPhoneHome appends a file
            // name straight onto this value.
            if (!string.IsNullOrEmpty(address))
            {
                return address;
            }

            return "https://tokens.example/update/TokenPackages/";
        }

        /// <summary>
        /// Secure Ftp URL
        /// </summary>
        /// <returns></returns>
        public string SecureFtpAddress()
        {
            string address = null;
            if (Mode.IsFeatureEnabled("RedirectRcmInstallerPhoneHome"))
            {
                address = _settings.Read("SOFTWARE\\TelriLin\\RcmInstallerPhoneHome\\SecureFTPUrl", SettingScope.Machine);
            }

            // Same feature-gated override with fallback.
            if (!string.IsNullOrEmpty(address))
            {
                return address;
            }

            return "updater.example";
        }

        /// <summary>
        /// Secure Ftp Username
        /// </summary>
        /// <returns></returns>
        public string SecureFtpUsername()
        {
            string address = null;
            if (Mode.IsFeatureEnabled("RedirectRcmInstallerPhoneHome"))
            {
                address = _settings.Read("SOFTWARE\\TelriLin\\RcmInstallerPhoneHome\\SecureFTPUserName", SettingScope.Machine);
            }

            // The local name "address" is reused here for a user name; the rule is the same.
            if (!string.IsNullOrEmpty(address))
            {
                return address;
            }

            return "<SFTP_USERNAME>";
        }

        /// <summary>
        /// Secure Ftp Password
        /// </summary>
        /// <returns></returns>
        public string SecureFtpPassword()
        {
            string address = null;
            if (Mode.IsFeatureEnabled("RedirectRcmInstallerPhoneHome"))
            {
                address = _settings.Read("SOFTWARE\\TelriLin\\RcmInstallerPhoneHome\\SecureFtpPassword", SettingScope.Machine);
            }

            // Same rule for the password setting.
            if (!string.IsNullOrEmpty(address))
            {
                return address;
            }

            return "<SFTP_PASSWORD>";
        }

        /// <summary>
        /// Method to obtain PhoneHome Service Binding
        /// </summary>
        /// <returns></returns>
        public Binding PhoneHomeServiceBinding()
        {
            var phoneHomeUrl = PhoneHomeServiceAddress();
            // Matches the substring "https" anywhere in the address, not only the scheme; an
            // address starting "http:" gives BasicHttpBinding, one starting "https:" gives
            // BasicHttpsBinding.
            if (phoneHomeUrl.Contains("https"))
            {
                return new BasicHttpsBinding();
            }

            return new BasicHttpBinding();
        }
        #endregion
    }
}
