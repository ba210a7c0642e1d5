/*
 * Checks that the configured host name resolves to the configured IP address, and logs the details
 * when it does not. HandleDNSCheck returns true on a match and false on a mismatch. It also
 * returns true when the check throws, so an error in the check itself is logged but never treated
 * as a mismatch.
 */
using NORNEZA.Services.Host.Interfaces;
using Common.Utilities.CommonInterfaces;

namespace NORNEZA.Services.Host.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using NORNEZA.Services.Helper;
    using Common.Utilities.IocClasses;
    using Common.Utilities.Settings;

    class RcmDnsAwareness : IRcmDnsAwareness
    {
        private readonly IRcmSettings _rcmSettings;
        private readonly IHttpUtilities _httpUtilities;

        public RcmDnsAwareness()
        {
            // The settings object goes to the container as a constructor argument named "settings"
            // when IRcmSettings is resolved.
            IConstructorParameters parameters = new ConstructorArguments();
            parameters.Parameters.Add("settings", SettingsAccess.Settings); 

             _rcmSettings = Common.Utilities.Ioc.Container.Get<IRcmSettings>(parameters);
             _httpUtilities = Common.Utilities.Ioc.Container.Get<IHttpUtilities>();
        }

        public bool HandleDNSCheck()
        {
            try
            {
                var hostName = _rcmSettings.GetUrl();
                var ip = _rcmSettings.GetIpAddress();
                IEnumerable<string> unexpectedAdresses = new List<string>();
                var failureMessage = string.Empty;

                // Both out values are replaced by the call, so the initial list and empty string
                // are only defaults.
                if (_httpUtilities.VerifyDnsHostIpMapping(hostName, ip, out unexpectedAdresses, out failureMessage))
                {
                    return true;
                }

                if (!string.IsNullOrEmpty(failureMessage))
                {
                    EventLogger.Log.LogError(failureMessage);
                }

                // Guards against a null list coming back from the call before joining the
                // addresses with semicolons.
                if (unexpectedAdresses != null && unexpectedAdresses.Count() >= 1)
                {
                    var print = string.Join(";", unexpectedAdresses.Select(address => address.ToString()));

                    EventLogger.Log.LogMessage("Unexpected ip-host mappings: " + print + " for the host: " + hostName);
                }

                return false;
            }
            catch (Exception e)
            {
                EventLogger.Log.LogError("Error occurred while resolve dns host-ip mapping" + e.Message);
                return true; //if an erro occurs we should just let things be and not produce too much churn. 
            }
        }
    }
}
