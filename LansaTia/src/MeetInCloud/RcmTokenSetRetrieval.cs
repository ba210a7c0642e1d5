/*
 * Fetches a fresh token set through the phone-home component and, when that reports failure, logs
 * it and shows the user an error box asking for a retry. The constructor resolves the phone-home
 * component and the logger from the container, then hands the logger to the phone-home component,
 * which passes it on to its own helpers. A static lock lets only one retrieval run at a time.
 */
using System.Windows.Forms;
using Common.Data.Security;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.Logging;
using Common.Utilities.Security;
using Common.Utilities.Security.Data;
using Common.Utilities.Utilities;
using LansaTia.PhoneHomeService;

namespace LansaTia.MeetInCloud
{
    internal class RcmTokenSetRetrieval : IRcmTokenSetRetrieval
    {
        private readonly ILogger _logger;
        private readonly IRcmPhoneHome _rcmPhoneHome;
        private readonly ICrossPlatformUtilities _crossPlatformUtilities;

        /// <summary>
        /// Constructor - creates resources.
        /// </summary>
        public RcmTokenSetRetrieval()
        {
            //Instantiate resources
            _rcmPhoneHome = Container.Get<IRcmPhoneHome>();
            _logger = Container.Get<ILogger>("LoggerForRcm");
            _crossPlatformUtilities = Common.Utilities.Utilities.CrossPlatformUtilities.Utility;
            _rcmPhoneHome.Logger = _logger;
        }

        /// <summary>
        /// Static, so it is shared by every instance in the process; a second caller waits until
        /// the first download and update have finished.
        /// </summary>
        private static readonly object _phoneHomeLock = new object();

        /// <summary>
        /// Phones home to get a new token set and prompts the user if that fails.
        /// </summary>
        public void ObtainNewTokenSetFromPhs()
        {
            lock (_phoneHomeLock)
            {
                if (!_rcmPhoneHome.PhoneHomeForKeySet())
                {
                    _logger.LogMessage(new SensitiveString("Prompting user, Failed to retrieve new Token Set"));
                    _crossPlatformUtilities.GenerateMessageBox($"RCM was unable to obtain a new token set. Please retry", "Error",
                        CrossPlatformMessageBoxIcon.Error, CrossPlatformMessageBoxButtons.Ok);
                }
            }
        }
    }
}
