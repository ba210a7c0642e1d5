/*
 * Supplies the endpoints, credentials, binding and timing that the phone home and telemetry code
 * use. Outside Mode.isDebugSecure the address, credential and logger URL methods return fixed
 * values. In that mode they read an override from CalraNixSettings and fall back to a debug server
 * default when the setting is blank. LoggerApiKey picks the service account token by the
 * environment named in an endpoint's host.
 */
using Common.Data.Security;
using Common.Utilities.Ioc;
using Common.Utilities.Logging;
using Common.Utilities.Settings;
using CalraNix.Common.Implementations.PhoneHomeSystems;
using CalraNix.Common.Implementations.Settings;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text.RegularExpressions;
using Common.Utilities.Security.Data;

namespace CalraNix.Common.Helper
{
    internal static class PropertyHelper
    {
        #region Properties

        /// <summary>
        /// Resolved from the container on each access, not cached.
        /// </summary>
        private static ILogger _logger => Container.Get<ILogger>();

        #endregion

        #region Logger

        internal static string LoggerApiUrl()
        {
            string url;
            if (!Mode.isDebugSecure)
            {
                url = @"https://loggerapi.internal.example";
            }
            else
            {
                // A blank or whitespace setting counts as absent, and the debug server default
                // below is used instead.
                url = CalraNixSettings.Settings.Read("LoggerApiUrl", default(SettingScope));
                if (!string.IsNullOrWhiteSpace(url))
                {
                    _logger.Log("PROPHLP : LoggerApiUrl : " + url, LoggingLevel.Debug);
                    return url;
                }

                _logger.Log("PROPHLP : LoggerApiUrl : no setting found, using default", LoggingLevel.Debug);
                url = @"https://debugserver.internal.example:8080";
            }

            _logger.Log("PROPHLP : LoggerApiUrl : " + url, LoggingLevel.Debug);
            return url;
        }

        internal static string LoggerApiKey(string endpoint)
        {
            var ts = Container.Get<ITokenVault>(null);
            var environment = Regex.Match(endpoint, @"www\.(.*?)\.").Groups[1].Value;

            switch (environment)
            {
                case @"telrilinqa":
                    // The ?.ToString() call gives null when the vault returns no token.
                    return ts.GetToken(TokenType.ServiceAccountKey, TokenEnvironment.WebQA)?.ToString();
                case @"telrilindev":
                    return ts.GetToken(TokenType.ServiceAccountKey, TokenEnvironment.WebDev)?.ToString();
                case @"telrilinpilot":
                    return ts.GetToken(TokenType.ServiceAccountKey, TokenEnvironment.WebPilot)?.ToString();
            }

            return ts.GetToken(TokenType.ServiceAccountKey, TokenEnvironment.WebProd)?.ToString();
        }

        #endregion

        #region PhoneHome

        internal static string PhoneHomeServiceAddress()
        {
            if (!Mode.isDebugSecure)
                return @"https://phonehome.internal.example";

            var address = CalraNixSettings.Settings.Read("PhoneHomeServiceAddress", default(SettingScope));
            if (!string.IsNullOrWhiteSpace(address))
                return address;

            return @"https://debugserver.internal.example:8084";
        }

        internal static string PhoneHomeServiceFileLocation()
        {
            if (!Mode.isDebugSecure)
                return @"https://phonehomefiles.internal.example";

            var fileLocation = CalraNixSettings.Settings.Read("PhoneHomeServiceFileLocation", default(SettingScope));
            if (!string.IsNullOrWhiteSpace(fileLocation))
                return fileLocation;

            return @"https://debugserver.internal.example:8082";
        }

        internal static string PhoneHomeServiceFileUsername()
        {
            if (!Mode.isDebugSecure)
                return "USERNAME_PLACEHOLDER";

            var username = CalraNixSettings.Settings.Read("PhoneHomeServiceFileUsername", default(SettingScope));
            if (!string.IsNullOrWhiteSpace(username))
                return username;

            return "";
        }

        internal static string PhoneHomeServiceFilePassword()
        {
            if (!Mode.isDebugSecure)
                return "PASSWORD_PLACEHOLDER";

            var password = CalraNixSettings.Settings.Read("PhoneHomeServiceFilePassword", default(SettingScope));
            if (!string.IsNullOrWhiteSpace(password))
                return password;

            return "";
        }

        internal static Binding PhoneHomeServiceBinding()
        {
            // The binding follows the address scheme: an address containing https gets
            // BasicHttpsBinding and any other gets BasicHttpBinding. This keeps it matched to the
            // address PhoneHomeSystemService pairs it with.
            if (PhoneHomeServiceAddress().Contains("https"))
                return new BasicHttpsBinding();

            return new BasicHttpBinding();
        }

        internal static DateTime GetNextInterval()
        {
            var now = DateTime.Now;
            // The default interval is 180 minutes, so a call at 10:00 returns 13:00.
            var nextAdd = 180;

            if (Mode.isDebugSecure)
            {
                // In debug mode the setting sets the interval. A missing or non-numeric value
                // gives 3 minutes: a failed TryParse leaves 0, which the next line replaces.
                if (!int.TryParse(CalraNixSettings.Settings.Read("PhoneHomeIntervalInMinutes", default(SettingScope)), out nextAdd))
                {
                    nextAdd = 3;
                }
            }

            var nextTime = now.AddMinutes(nextAdd);
            _logger.Log("PROPHLP : GetNextInterval : " + nextTime, LoggingLevel.Debug);

            return nextTime;
        }

        #endregion
    }
}
