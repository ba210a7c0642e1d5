using System;
using System.Reflection;
using CalraNix.Common.Classes;
using Common.Data.Security;
using Common.Data.Security.JWT;
using Common.Utilities.Ioc;
using Common.Utilities.PhoneHome;
using Common.Utilities.Security.Data;
using Common.Utilities.Utilities;
using LansaTia.MeetInCloud;

namespace LansaTia.PhoneHome
{
    /// <summary>
    /// Reports the library version, the token set version and, when both are available, the MIT-C
    /// serial number and device id to the phone home service, using the EGW credentials found in a
    /// redirect request.
    /// </summary>
    internal class RcmPhoneHomeToOeu : IRcmPhoneHomeToOeu
    {
        #region Variables
        private IMeetInCloudHelper _meetInCloudHelper;
        private ITokenVault _tokenVault;
        #endregion
        #region Constructor
        public RcmPhoneHomeToOeu()
        {
            _tokenVault = Container.Get<ITokenVault>();
            _meetInCloudHelper = Container.Get<IMeetInCloudHelper>();
        }
        #endregion
        #region Public

        /// <summary>
        /// Parses out credentials from the request and phones home if there are credentials found.
        /// </summary>
        /// <param name="requestData">The request data from the Redirect call.</param>
        public void HandlePhoneHome(string requestData)
        {
            // Credentials given directly in the request take precedence. The platform token is
            // read only when either the user or the password is blank.
            EdgeExpressUtilities.ParseRequestForEgwCredentials(requestData, out string egwUser, out string egwPassword);
            string orgId = null;
            if (string.IsNullOrWhiteSpace(egwUser) || string.IsNullOrWhiteSpace(egwPassword))
            {
                var authTokenValue = EdgeExpressUtilities.ParseEdgeExpressParameter(requestData, "AUTHTOKENVALUE");
                Container.Get<IPlatformToken>().GetCredentialsFromPlatformToken(authTokenValue, ref egwUser, ref egwPassword, ref orgId);
                if (string.IsNullOrWhiteSpace(egwUser) || string.IsNullOrWhiteSpace(egwPassword))
                {
                    // Nothing is reported unless both a user and a password were found.
                    return;
                }
            }

            var phoneHomeHandler = new PhoneHomeHandler();
            phoneHomeHandler.SendPhoneHomeRequest("RCM", egwUser, egwPassword, "", "", GetRcmVersion());
            phoneHomeHandler.SendPhoneHomeRequest("XpressLink2APIGEE", egwUser, egwPassword, "", "", GetKeySetVersion());

            var deviceId = GetMitCDeviceID();
            var serialNumber = GetMitCSerialNumber();
            // The serial number and device id are sent as a pair. If either one is blank, neither
            // is sent.
            if (!string.IsNullOrWhiteSpace(serialNumber) && !string.IsNullOrWhiteSpace(deviceId))
            {
                phoneHomeHandler.SendPhoneHomeRequest("RcmMitCSerialNumber", egwUser, egwPassword, "", "", serialNumber);
                phoneHomeHandler.SendPhoneHomeRequest("RcmMitCDeviceID", egwUser, egwPassword, "", "", deviceId);
            }
        }

        /// <summary>
        /// Gets the MIT-C device id.
        /// </summary>
        private string GetMitCDeviceID()
        {
            return _meetInCloudHelper.ReadDeviceId();
        }

        /// <summary>
        /// Gets the MIT-C serial number.
        /// </summary>
        private string GetMitCSerialNumber()
        {
            return _meetInCloudHelper.GetRcmSerialNumber();
        }

        /// <summary>
        /// Gets the RCM version number.
        /// </summary>
        /// <returns>The RCM version number, as configured in the AssemblyInfo.cs of this tool.</returns>
        private string GetRcmVersion()
        {
            // Taken from the assembly that holds this instance's type, not from the entry
            // application.
            return Assembly.GetAssembly(GetType()).GetName().Version.ToString();
        }

        /// <summary>
        /// Gets the token set version.
        /// </summary>
        internal string GetKeySetVersion()
        {
            return _meetInCloudHelper.GetTokenSetVersionString();
        }
        #endregion
    }
}
