/*
 * Decides whether a phone-home response is an EzUpdate push and, if so, forwards it as a message.
 * IsEzUpdatePush accepts only three response statuses. HandleEzUpdatePush builds a
 * ModelEzUpdateMessage from the response, logs its identifiers and sends it through the messaging
 * utilities taken from the IoC container. HandleEzUpdatePush does not check for null, so callers
 * must pass a non-null response.
 */
using Common.PhoneHomeService.Helpers;
using Common.PhoneHomeService.Interfaces.Models.Response;
using Common.Utilities.Ioc;
using Common.Utilities.Logging;
using Common.Utilities.PhoneHome;
using Common.Utilities.PhoneHome.Models;
using Common.Utilities.Security;
using Common.Utilities.Security.Data;

namespace CalraNix.Common.EzUpdate
{
    /// <summary>
    /// Provides functions pertaining to the handling of EzUpdate pushes
    /// </summary>
    internal class EzUpdateHelper : IEzUpdateHelper
    {
        /// <summary>
        /// Stores an instance of a class implementing the IMessagingUtilities interface
        /// </summary>
        private readonly IMessagingUtilities messagingUtilities;

        /// <summary>
        /// Instance of logger
        /// </summary>
        private readonly ILogger logger;

        /// <summary>
        /// Initialises a new instance of the EzUpdateHelper class
        /// </summary>
        public EzUpdateHelper()
        {
            // Both dependencies are resolved from the container when the object is built, so they
            // must be registered before an instance is created.
            logger = Container.Get<ILogger>();
            messagingUtilities = Container.Get<IMessagingUtilities>();
        }

        /// <inheritdoc />
        public bool IsEzUpdatePush(IResponseData response)
        {
            // A null response returns false instead of throwing.
            if (response != null)
            {
                var responseStatus = response.ResponseStatus;
                switch (responseStatus)
                {
                    // Only these three statuses count as a push; any other status returns false.
                    case PhoneHomeResponseStatus.DownloadAndInstallNow:
                    case PhoneHomeResponseStatus.RollbackProduct:
                    case PhoneHomeResponseStatus.UpdateOnly:
                        return true;
                    default:
                        return false;
                }
            }

            return false;
        }

        /// <inheritdoc />
        public void HandleEzUpdatePush(IResponseData response)
        {
            // The message uses the response's FileUrl as its package id and passes the raw status
            // as the install type, so the receiver can tell which of the three push kinds arrived.
            var ezUpdateMessage = new ModelEzUpdateMessage
            {
                MessageType = MessageType.EzUpdate,
                PackageId = response.FileUrl,
                InstallType = response.ResponseStatus,
            };

            logger.Log("EzUpdateHelper: handling EzUpdate push with a UID of " + response.UpdateId, LoggingLevel.Error);
            logger.Log("EzUpdateHelper: handling EzUpdate push with a Url of " + response.FileUrl, LoggingLevel.Error);
            logger.Log("EzUpdateHelper: handling EzUpdate push with a packageid of " + response.UpdateId, LoggingLevel.Error);
            // A send failure is logged and not rethrown, so the caller gets no signal that the
            // push was not delivered.
            try
            {
                messagingUtilities.SendMessage(ezUpdateMessage);
            }
            catch (System.Exception ex)
            {
                logger.Log(SensitiveString.Empty, LoggingLevel.Error);
                logger.LogException(ex, true);
            }
        }
    }
}
