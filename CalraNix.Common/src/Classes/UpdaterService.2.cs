/*
 * Runs a background updater that keeps a database of installed products, phones home for updates,
 * and passes update notices to a UI message channel. Start loads machine info, the database, the
 * settings and the installed applications, then starts two threads. One polls an incoming queue
 * every five seconds and dispatches reporting-in messages: download requests, acknowledgements,
 * initialize-finalize payloads, database resets and telemetry. The other resends outstanding
 * messages and phones home when the scheduled interval has passed or the last phone home is over a
 * day old. An update response is downloaded and extracted, its checksums are encrypted into an
 * Update message, and that message is sent and logged. Both threads share the static settings and
 * flags, and Stop ends the loops, marks interrupted downloads for retry and aborts the threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Common.PhoneHomeService.Helpers;
using Common.PhoneHomeService.Implementations.Models.Response;
using Common.Utilities;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.IocClasses;
using Common.Utilities.Logging;
using Common.Utilities.PhoneHome;
using Common.Utilities.PhoneHome.Models;
using Common.Utilities.Security.Data;
using Common.Utilities.Utilities;
using Newtonsoft.Json;
using CalraNix.Common.Helper;
using CalraNix.Common.Implementations.PhoneHomeSystems;
using CalraNix.Common.Interfaces;
using CalraNix.Common.Interfaces.Utilities;
using CalraNix.Common.Models.ManifestFiles;
using CalraNix.Common.Models.Utility;

namespace CalraNix.Common.Classes
{
    /// <summary>
    /// Every dependency is resolved from Container in the constructor. Start must run before Stop,
    /// because Stop raises the closing event and then aborts the two threads that Start creates.
    /// </summary>
    internal class UpdaterService
    {
        #region Properties

        /// <summary>
        /// Static, so it is shared by all instances. Start replaces it with the settings loaded
        /// from the database. SendPhoneHomeToPhoneHomeService writes the LastPhoneHome entry after
        /// each send, and SystemPhoneHomeListener reads that entry for its overdue check.
        /// </summary>
        private static Dictionary<string, object> _settings;

        private readonly IUtilities _configurationUtilities;
        private readonly ILogger _logger;
        private readonly IDirectory _directory;
        private readonly IFile _file;
        private readonly IPath _path;
        private readonly IChecksumGenerator _checksumGenerator;
        /// <summary>
        /// Set by CalculateNextInterval. SystemPhoneHomeListener compares DateTime.Now against it
        /// on each pass and recomputes it only after a scheduled phone home.
        /// </summary>
        private static DateTime _nextInterval;
        /// <summary>
        /// Guards a phone home already in progress. PhoneHome and UpdateOrInstallApplication return
        /// at once while it is true. SendPhoneHomeToPhoneHomeService sets it to true, and PhoneHome
        /// and UpdateOrInstallApplication set it back to false when they finish.
        /// </summary>
        private static bool _isLocalPhoneHomeAvailable;
        /// <summary>
        /// Cached result of IsPhoneHomeServiceUp. It is queried again only while false, and it is
        /// reset to false whenever a send throws, so the next send probes the service again.
        /// </summary>
        private static bool _isServicePhoneHomeAvailable;
        /// <summary>
        /// Incoming channel: LocalPhoneHomeListener reads reporting-in messages from it.
        /// </summary>
        private readonly IMessagingUtilities _messagingUtilitiesForMessages;
        /// <summary>
        /// Outgoing channel: SendMessage publishes notifications for the UI on it.
        /// </summary>
        private readonly IMessagingUtilities _messagingUtilitiesForUiMessages;
        /// <summary>
        /// Backing delegate for ServiceClosing, changed only through the lock-free accessors below.
        /// </summary>
        private EventHandler _serviceClosing;

        internal event EventHandler ServiceClosing
        {
            // Lock-free subscribe. It reads the current delegate, builds the combined delegate,
            // and CompareExchange stores it only if the field still equals the value read. If
            // another thread changed the field in between, CompareExchange returns that newer
            // value, the loop retries with it, and no subscription is lost.
            add
            {
                EventHandler handler = _serviceClosing;
                EventHandler assumed;

                do
                {
                    assumed = handler;
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _serviceClosing, assumed + value, assumed);
                }
                while (handler != assumed);
            }
            // Same compare-and-swap loop as add, using delegate removal. Removing a handler that
            // is not subscribed leaves the delegate unchanged.
            remove
            {
                EventHandler handler = _serviceClosing;
                EventHandler assumed;

                do
                {
                    assumed = handler;
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _serviceClosing, assumed - value, assumed);
                }
                while (handler != assumed);
            }
        }

        /// <summary>
        /// Both threads are created in Start and aborted in Stop.
        /// </summary>
        private Thread _localPhoneHomeThread;
        private Thread _systemPhoneHomeThread;

        /// <summary>
        /// Message ids of downloads currently running in HandleIncomingDownloadRequest. Ids are
        /// added before the download and removed in its finally block. ChangeApplicationState marks
        /// every id still listed for retry when the service closes.
        /// </summary>
        private readonly List<string> _xmlDownloadsInProgress;

        /// <summary>
        /// Loop condition for both listener threads. Stop sets it to false, so each loop exits
        /// after its current pass.
        /// </summary>
        private bool _firstStart = true;

        #endregion

        /// <summary>
        /// The IUtilities instance receives the logger through a named constructor argument. The
        /// two IMessagingUtilities are resolved under different names, one for incoming messages
        /// and one for UI messages.
        /// </summary>
        public UpdaterService()
        {
            var constructorArguments = new ConstructorArguments();

            constructorArguments.Parameters.Add(Constants.ILogger, Container.Get<ILogger>(Constants.ILogger));

            _configurationUtilities = Container.Get<IUtilities>(constructorArguments);

            _directory = Container.Get<IDirectory>();
            _file = Container.Get<IFile>();
            _path = Container.Get<IPath>();

            _logger = Container.Get<ILogger>(Constants.ILogger);

            _messagingUtilitiesForMessages = Container.Get<IMessagingUtilities>(Constants.UpdaterMessagingUtilitiesForMessages);
            _messagingUtilitiesForUiMessages = Container.Get<IMessagingUtilities>(Constants.UpdaterMessagingUtilitiesForUiMessages);

            _checksumGenerator = Container.Get<IChecksumGenerator>();

            _xmlDownloadsInProgress = new List<string>();

            // Subscribes here so that any Stop, which raises ServiceClosing, flags the downloads
            // still in progress for retry.
            ServiceClosing += ChangeApplicationState;

            // lets create our dictionary
            _settings = new Dictionary<string, object>();
        }

        #region public methods

        /// <summary>
        /// The order matters. Settings and installed applications must be loaded before the threads
        /// start, because SystemPhoneHomeListener indexes _settings and PhoneHome counts the
        /// installed applications. Passing recreateDb through to LoadDatabase recreates the
        /// database.
        /// </summary>
        public void Start(bool recreateDb=false)
        {
            var ipAddress = Container.Get<IMachineInfo>(Constants.IpAddress);
            var machineName = Container.Get<IMachineInfo>(Constants.MachineName);

            ipAddress.StoreData();
            machineName.StoreData();

            Accessor.UpdaterDatabase.LoadDatabase(recreateDb);

            // Replaces the empty dictionary created by the constructor, so settings read before
            // Start finds nothing.
            _settings = Accessor.UpdaterDatabase.LoadSettings();
            CalculateNextInterval();

            Accessor.InstalledApplications.LoadInstalledApplications();

            _localPhoneHomeThread = new Thread(LocalPhoneHomeListener);
            _localPhoneHomeThread.Start();
            _logger.Log("Started New Local Phone Home Service", LoggingLevel.Message);

            _systemPhoneHomeThread = new Thread(SystemPhoneHomeListener);
            _systemPhoneHomeThread.Start();
            _logger.Log("Started New System Phone Home Service", LoggingLevel.Message);
        }

        /// <summary>
        /// Clears the loop flag, raises the closing event, then aborts both threads.
        /// </summary>
        public void Stop()
        {
            _firstStart = false;

            // Must run before Abort. Aborting a thread inside HandleIncomingDownloadRequest runs
            // its finally block, which removes the message id from _xmlDownloadsInProgress.
            // Raising the event first lets ChangeApplicationState flag those ids while they are
            // still listed.
            OnServiceClosing(EventArgs.Empty);

            _localPhoneHomeThread.Abort();
            _systemPhoneHomeThread.Abort();
        }

        #endregion

        #region Events

        /// <summary>
        /// Invokes the subscribers of ServiceClosing, if there are any, after logging.
        /// </summary>
        protected virtual void OnServiceClosing(EventArgs e)
        {
            _logger.Log("Change Application State", LoggingLevel.Message);

            _serviceClosing?.Invoke(this, e);
        }

        /// <summary>
        /// Calls SetMessageRetry for each download still running, so those messages are flagged in
        /// the database for another attempt.
        /// </summary>
        private void ChangeApplicationState(object sender, EventArgs e)
        {
            foreach (var messageId in _xmlDownloadsInProgress)
            {
                Accessor.UpdaterDatabase.SetMessageRetry(messageId);
                _logger.Log("Handling Download Interrupt - Resending - " + messageId, LoggingLevel.Message);
            }
        }

        #endregion

        #region Message Queue Handlers

        /// <summary>
        /// Acknowledges every UpdateNotification and Update message in the database and clears its
        /// retry flag. All other message types are left alone. Acknowledging them also means the
        /// unacknowledged-product rule in MessageAlreadyInSystem no longer blocks a newer update
        /// for the same product.
        /// </summary>
        internal virtual void CleanUpDownloadsInQueue()
        {
            var allMessagesInDb = Accessor.UpdaterDatabase.GetAllMessages();

            _logger.Log("Cleaning up Downloads in Queue", LoggingLevel.Message);

            foreach (var message in allMessagesInDb)
            {
                switch (message.MessageType)
                {
                    case MessageType.UpdateNotification:
                    case MessageType.Update:

                        // earlier update messages are superseded - acknowledge them and clear their retries
                        Accessor.UpdaterDatabase.AcknowledgeMessage(message.MessageId);
                        _logger.Log("Acknowledging message id " + message.MessageId, LoggingLevel.Message);

                        Accessor.UpdaterDatabase.ClearMessageRetry(message.MessageId);
                        _logger.Log("Clearing retry for message id " + message.MessageId, LoggingLevel.Message);

                        break;
                }
            }
        }

        /// <summary>
        /// PropertyHelper.GetNextInterval decides the schedule. This method only stores the result
        /// in the shared field.
        /// </summary>
        private static void CalculateNextInterval()
        {
            _nextInterval = PropertyHelper.GetNextInterval();
        }

        #endregion

        #region Phone Home Listener

        /// <summary>
        /// Fetches a batch from the incoming channel, dispatches it, then sleeps five seconds. Any
        /// exception is swallowed and the loop continues until Stop clears _firstStart.
        /// </summary>
        private void LocalPhoneHomeListener()
        {
            while (_firstStart)
            {
                try
                {
                    HandleIncomingMessages(_messagingUtilitiesForMessages.GetMessages(5));

                    Thread.Sleep(5000);
                }
                catch (Exception)
                {
                    // silently fail - no message was returned
                }
            }
        }

        #endregion

        #region Send PhoneHome

        /// <summary>
        /// Decides whether a product's data warrants a phone home. An unknown product is inserted
        /// into both the database and the in-memory list. A known product whose version changed is
        /// updated in place. The method returns true for a new product, a version change, or a
        /// product that has not phoned home today. When phoneHome is true and data is null it
        /// returns true without touching anything.
        /// </summary>
        private static bool UpdateApplicationDetails(ModelPhoneHomeData data, bool phoneHome = false)
        {
            if (phoneHome && data == null)
            {
                return true;
            }

            var shouldPhoneHome = false;

            var newApplication = new ModelInstalledApplication
            {
                WhatsPhoningHome = data.WhatsPhoningHome,
                Id1 = data.Id1,
                Id2 = data.Id2,
                Id3 = data.Id3,
                Id4 = data.Id4,
                Version = data.ProductVersion,
                OsVersion = data.OsVersion,
                SecureTranCount = data.SecureTranCount,
                LastSecureTranDts = data.LastSecureTranDts,
                OiTranCount = data.OiTranCount,
                LastOiTranDts = data.LastOiTranDts,
                InstallType = data.InstallType,
                XWebConvConstraints = data.XWebConvConstraints,
                Guid = data.Guid,
                DotNetFrameworks = data.DotNetFrameworks,
                ManualPhoneHome = data.ManualPhoneHome
            };

            // A blank Id1 returns false before anything is stored, so such a record is never
            // registered.
            if (string.IsNullOrWhiteSpace(data.Id1))
            {
                return false;
            }

            ModelInstalledApplication existingData;

            // A product is identified by WhatsPhoningHome together with Id1 to Id4.
            if (Accessor.InstalledApplications.IsKnownProduct(data.WhatsPhoningHome, data.Id1, data.Id2, data.Id3, data.Id4))
            {
                existingData = Accessor.InstalledApplications.GetInstalledApplicationData(data.WhatsPhoningHome, data.Id1, data.Id2, data.Id3, data.Id4);
            }
            else
            {
                // Writes to the database and then to the in-memory list, so both hold the same new
                // record.
                Accessor.UpdaterDatabase.InsertInstalledApplication(newApplication);
                Accessor.InstalledApplications.AddApplication(newApplication);

                existingData = newApplication;

                shouldPhoneHome = true;
            }

            if (existingData == null)
            {
                return false;
            }

            // Example: the stored version is 1.0 and the incoming one is 1.1. The new record takes
            // the existing RowId so the database row is overwritten, the in-memory entry becomes
            // 1.1, and the method returns true.
            if (existingData.Version != data.ProductVersion)
            {
                // Installation with different version - update rowid
                newApplication.RowId = existingData.RowId;

                Accessor.UpdaterDatabase.UpdateInstalledApplication(newApplication);

                existingData.Version = data.ProductVersion;

                shouldPhoneHome = true;
            }

            var lastPhoneHome = existingData.LastPhoneHome;

            // Compares calendar dates only. A last phone home at 23:59 yesterday triggers one
            // today, but one made at 00:01 today does not.
            if (!lastPhoneHome.HasValue || lastPhoneHome.Value.Date < DateTime.Now.Date)
            {
                // Never phoned home or last phone home was before today
                shouldPhoneHome = true;
            }

            return shouldPhoneHome;
        }

        #region Automated PhoneHome

        /// <summary>
        /// Skips the pass when nothing is installed or a phone home is already running. Otherwise
        /// it first asks whether the updater itself needs updating. Only when PhoneHomeUpdater
        /// returns false does it send the phone home data of all installed applications and handle
        /// the responses.
        /// </summary>
        private void PhoneHome()
        {
            if (Accessor.InstalledApplications.Count() == 0)
            {
                _logger.Log("No Installed Applications to Phone Home", LoggingLevel.Warning);
                return;
            }

            if (_isLocalPhoneHomeAvailable)
            {
                _logger.Log("PhoneHome Already in Progress", LoggingLevel.Message);
                return;
            }

            // Set before any network work, so an Initialize message arriving meanwhile returns
            // early from UpdateOrInstallApplication.
            _isLocalPhoneHomeAvailable = true;

            if (!UpdateApplicationDetails(null, true))
            {
                _logger.Log("No Update During this Interval", LoggingLevel.Warning);
                return;
            }

            // A true result means the updater path handled this pass, including a failed download
            // or checksum, so the application phone home is left to a later pass.
            if (!PhoneHomeUpdater())
            {
                var installedApplications = Accessor.InstalledApplications.GetPhoneHomeData();
                var data = SendPhoneHomeToPhoneHomeService(installedApplications);

                if (data != null && data.Responses.Count > 0)
                {
                    HandlePhoneHomeResponses(data);
                }
            }

            _isLocalPhoneHomeAvailable = false;
        }

        /// <summary>
        /// Phones home as the updater on behalf of the application that GetApplicationForUpdater
        /// returns. It acts only on a StartupUpdate status in the first response. The package is
        /// downloaded, extracted, checked for a checksum and for the updater executable, and then
        /// announced as an UpdaterUpdate message. It returns false when there is no application, no
        /// response, a different status, or no executable. It returns true otherwise, including
        /// when the download or checksum fails.
        /// </summary>
        private bool PhoneHomeUpdater()
        {
            var applicationInformation = Accessor.InstalledApplications.GetApplicationForUpdater();

            if (applicationInformation == null)
            {
                return false;
            }

            var updaterData = PhoneHomeHandler.GeneratePhoneHomeData(
                Constants.Updater,
                applicationInformation.Id1,
                "",
                "",
                "",
                "",
                0,
                null,
                0,
                null,
                null,
                null,
                null,
                false
            );

            // Only Id1 goes through the generator. The other ids and the install type are copied
            // afterwards, and InstallType takes the application's WhatsPhoningHome value.
            updaterData.Id2 = applicationInformation.Id2;
            updaterData.Id3 = applicationInformation.Id3;
            updaterData.Id4 = applicationInformation.Id4;
            updaterData.InstallType = applicationInformation.WhatsPhoningHome;

            // try to connect to updater with applicationInformation
            var installedApplications = new List<ModelPhoneHomeData> { updaterData };

            var responseData = SendPhoneHomeToPhoneHomeService(installedApplications);

            if (responseData == null || responseData.Responses.Count == 0)
            {
                _logger.Log("No Updates During this Interval", LoggingLevel.Message);
                return false;
            }

            var responseToUpdater = responseData.Responses[0];

            if (responseToUpdater.ResponseStatus != PhoneHomeResponseStatus.StartupUpdate)
            {
                return false;
            }

            _logger.Log("Downloading File", LoggingLevel.Message);
            var updaterDownload = DownloadFileFromPath(responseToUpdater.FileUrl);

            if (updaterDownload == null || updaterDownload.Length == 0)
            {
                _logger.Log("Unable to Download Updater Package", LoggingLevel.Error);
                return true;
            }

            _logger.Log("Attempting to Decompress File", LoggingLevel.Message);
            // The folder name comes from the URL's last segment without its extension. A FileUrl
            // ending in /tool.zip extracts to DownloadsMainPath/DecompressedPackages/tool.
            var downloadPath = Path.Combine(Constants.DownloadsMainPath, Constants.DecompressedPackages, Path.GetFileNameWithoutExtension(responseToUpdater.FileUrl));

            // Only the package checksum is checked here. The executor checksum in Item2 is
            // ignored.
            var updaterChecksum = DecompressPackage(updaterDownload, downloadPath).Item1;

            if (string.IsNullOrEmpty(updaterChecksum))
            {
                _logger.Log("Unable to Generate Checksum for Updater Package", LoggingLevel.Error);
                return true;
            }

            if (!File.Exists(Path.Combine(downloadPath, Constants.UpdaterExecutable)))
            {
                _logger.Log("Updater Executable Missing from Package", LoggingLevel.Error);
                return false;
            }

            _logger.Log("Retrieved Updater Package Results", LoggingLevel.Message);

            // The id is the server's UpdateId. The path is made absolute so the receiver of the
            // message can locate the extracted package.
            var updaterNotification = new ModelMessageNotification
            {
                MessageType = MessageType.UpdaterUpdate,
                MessageId = responseData.Responses[0].UpdateId.ToString(),
                Path = Path.GetFullPath(downloadPath)
            };

            // Skips sending when a message with this id is already stored, so the same updater
            // update is not announced twice.
            if (!MessageAlreadyInSystem(updaterNotification))
            {
                SendMessage(updaterNotification);
            }

            return true;
        }

        /// <summary>
        /// Resolves ITelemetry on every call. The send result is only logged and is not returned to
        /// the caller.
        /// </summary>
        internal virtual void HandleSendTelemetry(ModelElkData elkData)
        {
            var telemetryMachine = Container.Get<ITelemetry>();

            if (telemetryMachine.SendSystemTelemetry(elkData))
            {
                _logger.Log("Telemetry Information Sent to Server!", LoggingLevel.Message);
            }
            else
            {
                _logger.Log("Unable to Send Telemetry Information to Server", LoggingLevel.Warning);
            }
        }

        #endregion

        #region System Phone Home

        /// <summary>
        /// Uses PhoneHomeSystemService when the service is reachable and PhoneHomeSystemLegacy
        /// otherwise. On success it stores the current time as LastPhoneHome, saves the settings
        /// and returns the response. Any exception resets the service flag, so the next call probes
        /// again, and the method returns null.
        /// </summary>
        private ModelResponse SendPhoneHomeToPhoneHomeService(List<ModelPhoneHomeData> data)
        {
            if (!_isServicePhoneHomeAvailable)
            {
                _isServicePhoneHomeAvailable = _configurationUtilities.IsPhoneHomeServiceUp();

                _logger.Log("Service Up? " + _isServicePhoneHomeAvailable.ToString(), LoggingLevel.Message);
            }

            try
            {
                IPhoneHomeSystem phoneHomeSystem;

                if (_isServicePhoneHomeAvailable)
                {
                    phoneHomeSystem = new PhoneHomeSystemService();
                }
                else
                {
                    phoneHomeSystem = new PhoneHomeSystemLegacy();
                }

                // Disposes the chosen phone home system after the return value has been produced.
                using (phoneHomeSystem)
                {
                    _isLocalPhoneHomeAvailable = true;

                    var results = phoneHomeSystem.SendPhoneHomeToEndPoint(data);

                    // The overdue check in SystemPhoneHomeListener measures from this timestamp.
                    // It is recorded whenever the send did not throw, even if the response is
                    // null.
                    _settings[Constants.LastPhoneHome] = DateTime.Now;
                    Accessor.UpdaterDatabase.SaveSettings(_settings);

                    _logger.Log("Phone Home Information Sent to Server!", LoggingLevel.Message);

                    return results;
                }
            }
            catch (Exception e)
            {
                _isServicePhoneHomeAvailable = false;

                _logger.Log(e.Message, LoggingLevel.Error);
            }

            return null;
        }

        /// <summary>
        /// Each response is handled inside its own try/catch, so one failing response does not stop
        /// the others. UpdateAvailable is logged and downloaded at once. CheckForUpdate sends an
        /// UpdateCheck notice to the UI. Any other status is ignored. A null response only produces
        /// a warning.
        /// </summary>
        internal void HandlePhoneHomeResponses(ModelResponse responseData)
        {
            if (responseData != null)
            {
                foreach (var responserData in responseData.Responses)
                {
                    try
                    {
                        ModelMessageNotification notification;

                        var status = responserData.ResponseStatus;

                        switch (status)
                        {
                            case PhoneHomeResponseStatus.UpdateAvailable:

                                _logger.Log("Update Notification - " + responserData.UpdateId, LoggingLevel.Message);

                                // PostponesAllowed falls back to 25 when the server sends none.
                                notification = new ModelMessageNotification
                                {
                                    MessageId = responserData.UpdateId.ToString(),
                                    MessageType = MessageType.UpdateNotification,
                                    MessageProduct = responserData.InstanceType,
                                    MessageContent = responserData.Message,
                                    Path = responserData.FileUrl,
                                    MaximumPostponeCount = responserData.PostponesAllowed ?? 25
                                };

                                if (MessageAlreadyInSystem(notification))
                                {
                                    _logger.Log("MessageAlreadyInSystem " + notification.MessageId, LoggingLevel.Warning);
                                    break;
                                }

                                // Must run before LogMessage. CleanUpDownloadsInQueue acknowledges
                                // every stored UpdateNotification, so logging this one first would
                                // acknowledge the new notice as well.
                                CleanUpDownloadsInQueue();

                                _logger.Log("Update File Version " + notification.MessageId + " - Maximum Postponed Allowed " + notification.MaximumPostponeCount, LoggingLevel.Message);

                                Accessor.UpdaterDatabase.LogMessage(notification);

                                // Copies the notification into a reporting-in message so it goes
                                // through the same download path as a request from a client.
                                var updateMessage = new ModelMessageReportingIn
                                {
                                    MessageId = notification.MessageId,
                                    MessageProduct = notification.MessageProduct,
                                    MessageType = notification.MessageType,
                                    MessageContent = notification.MessageContent,
                                    Path = notification.Path,
                                    MaximumPostponeCount = notification.MaximumPostponeCount
                                };

                                HandleIncomingDownloadRequest(updateMessage);

                                _logger.Log("Invoking the Update Handler for " + notification.MessageId, LoggingLevel.Message);
                                break;

                            case PhoneHomeResponseStatus.CheckForUpdate:

                                // send updatecheck notification

                                notification = new ModelMessageNotification
                                {
                                    MessageId = responserData.UpdateId.ToString(),
                                    MessageType = MessageType.UpdateCheck,
                                    MessageProduct = responserData.InstanceType,
                                    MessageContent = responserData.Message
                                };

                                // An UpdateCheck with an id already stored is not sent again.
                                if (MessageAlreadyInSystem(notification))
                                {
                                    _logger.Log(Constants.UpdateCheckAlreadyIssued + notification.MessageId, LoggingLevel.Warning);
                                    break;
                                }

                                SendMessage(notification);

                                _logger.Log("Update Notification Sent- " + responserData.Message, LoggingLevel.Message);
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Log(e.Message, LoggingLevel.Error);
                    }
                }
            }
            else
            {
                _logger.Log("No Response Data from System.", LoggingLevel.Warning);
            }
        }

        /// <summary>
        /// Returns true when any stored message has the same id. For an Update message it also
        /// returns true when the same product has any unacknowledged message. Example: product X
        /// holds unacknowledged message A, so a new Update B for X is reported as present until A
        /// is acknowledged or cleaned up.
        /// </summary>
        internal virtual bool MessageAlreadyInSystem(ModelMessageNotification message)
        {
            var messagesInDb = Accessor.UpdaterDatabase.GetAllMessages();

            var itemFound = false;

            if (messagesInDb.Count(m => m.MessageId == message.MessageId) > 0)
            {
                itemFound = true;
            }
            else if (message.MessageType == MessageType.Update)
            {
                // Don't want to show the user the same update twice - let the queue be purged first.
                if (messagesInDb.Count(m => m.MessageProduct == message.MessageProduct && !m.Acknowledged) > 0)
                {
                    itemFound = true;
                }
            }

            return itemFound;
        }

        #endregion

        #region File Retrieval
        /// <summary>
        /// Returns whatever the downloader returns for the path. Callers treat a null or
        /// zero-length stream as a failed download.
        /// </summary>
        private Stream DownloadFileFromPath(string downloadPath)
        {
            using (var downloader = _configurationUtilities.GetFileDownloader(downloadPath))
            {
                // download package
                _logger.Log("Trying to Download File from " + downloadPath, LoggingLevel.Message);
                return downloader.DownloadFile(downloadPath);
            }
        }
        #endregion

        #region File Verification
        /// <summary>
        /// Copies the zip at tempPath into DownloadedPackages under the last '/' segment of
        /// downloadPath, then extracts it into a fresh DecompressedPackages folder named after that
        /// file without its extension. Example: downloadPath "a/b/pkg.zip" copies to
        /// DownloadedPackages/pkg.zip and extracts to DecompressedPackages/pkg. It returns false,
        /// with finalPath empty, only when tempPath does not exist.
        /// </summary>
        internal virtual bool DecompressPackage(string downloadPath, string tempPath, out string finalPath)
        {
            finalPath = "";

            var downloadFileName = downloadPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Last();

            string finalDownloadPath;
            if (string.IsNullOrWhiteSpace(downloadFileName))
            {
                finalDownloadPath = Path.GetTempPath();
            }
            else
            {
                finalDownloadPath = downloadFileName;
            }

            if (!File.Exists(tempPath))
            {
                return false;
            }

            if (!Directory.Exists(Path.Combine(Constants.DownloadsMainPath, Constants.DownloadedPackages)))
            {
                Directory.CreateDirectory(Path.Combine(Constants.DownloadsMainPath, Constants.DownloadedPackages));
            }

            // Overwrites any earlier copy with the same name.
            File.Copy(tempPath, Path.Combine(Constants.DownloadsMainPath, Constants.DownloadedPackages, finalDownloadPath), true);

            finalPath = Path.Combine(Constants.DownloadsMainPath, Constants.DecompressedPackages, Path.GetFileNameWithoutExtension(finalDownloadPath));

            // ExtractToDirectory without an overwrite flag throws when a target file already
            // exists, so any earlier extraction is removed first.
            if (Directory.Exists(finalPath))
            {
                Directory.Delete(finalPath, true);
            }

            Directory.CreateDirectory(finalPath);

            System.IO.Compression.ZipFile.ExtractToDirectory(tempPath, finalPath);

            return true;
        }

        /// <summary>
        /// Extracts the zip stream into downloadLocation after deleting any earlier folder there.
        /// Each extracted file's stream is kept open until the checksums are computed. It returns a
        /// tuple of the SHA-256 over all extracted files and the SHA-256 of the first file ending
        /// in ExecutableSuffix, which is null when no such file exists.
        /// </summary>
        private Tuple<string, string> DecompressPackage(Stream downloadPath, string downloadLocation)
        {
            // if file exists, lets delete it
            if (_directory.Exists(downloadLocation))
            {
                _directory.Delete(downloadLocation, true);
            }

            var files = new List<FileStream>();

            // Ends with a separator so the prefix test also rejects sibling folders. With a root
            // of C:\d\pkg\, a path such as C:\d\pkg2\x does not match.
            var extractionRoot = _path.GetFullPath(downloadLocation).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

            using (var zipArchive = new System.IO.Compression.ZipArchive(downloadPath))
            {
                foreach (var entry in zipArchive.Entries)
                {
                    var entryLocation = _path.GetFullPath(_path.Combine(downloadLocation, entry.FullName));

                    // entries must resolve to a location inside the extraction folder
                    if (!entryLocation.StartsWith(extractionRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        _logger.Log("Skipping Package Entry Outside Extraction Folder - " + entry.FullName, LoggingLevel.Warning);
                        continue;
                    }

                    var stageLocation = _path.GetDirectoryName(entryLocation);

                    _directory.CreateDirectory(stageLocation);

                    // directory entries have nothing to extract
                    if (string.Equals(entryLocation.TrimEnd('\\', '/'), stageLocation))
                    {
                        continue;
                    }

                    using (var bufferStream = entry.Open())
                    {
                        // FileMode.Create overwrites an existing file. The stream stays open in
                        // files until after both checksums are computed.
                        var fileStream = new FileStream(entryLocation, FileMode.Create);

                        bufferStream.CopyTo(fileStream);

                        files.Add(fileStream);
                    }
                }

                // Computed over the open streams in entry order.
                var packageChecksum = _checksumGenerator.GenerateSha256ForFileStreams(files);

                _logger.Log(string.Format(Constants.ChecksumGenerated, downloadLocation), LoggingLevel.Message);

                // FileStream.Name holds the full path, and lower-casing it makes the suffix match
                // case-insensitive. Only the first match is used.
                var executor = files.FirstOrDefault(x => x.Name.ToLower().EndsWith(Constants.ExecutableSuffix));

                string executorChecksum = null;

                if (executor != null)
                {
                    executorChecksum = _checksumGenerator.GenerateSha256ForFileStream(executor);

                    _logger.Log(string.Format(Constants.ChecksumGenerated, downloadLocation), LoggingLevel.Message);
                }

                // Closes every extracted file before the tuple is returned.
                files.ForEach(x => x.Close());

                return new Tuple<string, string>(packageChecksum, executorChecksum);
            }
        }
        #endregion

        #region Message Handlers

        /// <summary>
        /// Each pass resends outstanding messages first. Then it phones home on schedule, or as
        /// overdue when the next interval is not yet due. Example: LastPhoneHome was 25 hours ago
        /// and the interval is still ahead, so an overdue phone home runs. The send then refreshes
        /// LastPhoneHome, which pushes the next overdue check another 24 hours out.
        /// </summary>
        private void SystemPhoneHomeListener()
        {
            // Client Phone Home for Updates Every 5 Seconds
            while (_firstStart)
            {
                // A failed pass is logged and the next one runs, so the thread keeps checking.
                try
                {
                    SendOutstandingMessages();

                    if (DateTime.Now > _nextInterval)
                    {
                        PhoneHome();
                        _logger.Log("Performed Automated PhoneHome", LoggingLevel.Message);
                        // Recomputed only after a scheduled phone home. An overdue phone home
                        // leaves the schedule unchanged.
                        CalculateNextInterval();
                    }
                    else if (_settings[Constants.LastPhoneHome] != null && !string.IsNullOrWhiteSpace(_settings[Constants.LastPhoneHome].ToString()))
                    {
                        var timeSinceLastPhoneHome = DateTime.Now - Convert.ToDateTime(_settings[Constants.LastPhoneHome]);

                        if (timeSinceLastPhoneHome.TotalHours > 24d)
                        {
                            PhoneHome();
                            _logger.Log("Performed Overdue PhoneHome", LoggingLevel.Message);
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.Log(e.Message, LoggingLevel.Error);
                }

                Thread.Sleep(5000);
            }
        }

        /// <summary>
        /// Each message that GetMessagesToSend returns is sent and its retry flag cleared, so a
        /// message flagged once is sent once.
        /// </summary>
        private void SendOutstandingMessages()
        {
            var outstandingMessages = Accessor.UpdaterDatabase.GetMessagesToSend();

            foreach (var message in outstandingMessages)
            {
                SendMessage(message);
                Accessor.UpdaterDatabase.ClearMessageRetry(message.MessageId);
            }
        }

        /// <summary>
        /// Publishes the notification on the UI channel and then records it in the database through
        /// LogMessage. The log line is written only when MessageContent is not blank.
        /// </summary>
        internal virtual void SendMessage(ModelMessageNotification message)
        {
            if (!string.IsNullOrWhiteSpace(message.MessageContent))
            {
                _logger.Log("Message Type did not meet any message type - Resetting Message - " + message.MessageId, LoggingLevel.Message);
            }

            _messagingUtilitiesForUiMessages.SendModelMessageNotificationMessage(message);
            Accessor.UpdaterDatabase.LogMessage(message);
        }

        /// <summary>
        /// Dispatches by ReportingInType. UpdateRequest downloads a package. Acknowledgement,
        /// Postponed and RetryLater update the stored message. InitializeFinalize registers a
        /// product. ResetDatabase empties the tables. ElkLoggingRequest forwards telemetry. Any
        /// other type is ignored, and a null batch returns at once.
        /// </summary>
        internal void HandleIncomingMessages(IEnumerable<ModelMessageBase> messages)
        {
            if (messages == null)
            {
                return;
            }

            foreach (var untypedMessage in messages)
            {
                if (!(untypedMessage is ModelMessageReportingIn message))
                {
                    return;
                }

                switch (message.ReportingInType)
                {
                    case ReportingInType.UpdateRequest:

                        _logger.Log("Update Request Received - Process Download Request - " + untypedMessage.MessageId, LoggingLevel.Message);
                        HandleIncomingDownloadRequest(message);

                        break;

                    case ReportingInType.Acknowledgement:
                    case ReportingInType.Postponed:
                    case ReportingInType.RetryLater:

                        _logger.Log("Acknowledge Received - Removing Message - " + message.MessageId, LoggingLevel.Message);
                        HandleIncomingAcknowledgment(message);
                        break;

                    case ReportingInType.InitializeFinalize:

                        _logger.Log("Initialize Finalize Recieved", LoggingLevel.Message);

                        // phonehomedata contains checksum
                        Initialize(message);
                        break;

                    case ReportingInType.ResetDatabase:

                        _logger.Log("Reset Database Request Recieved", LoggingLevel.Message);
                        HandleResetDatabaseRequest(message);

                        break;

                    case ReportingInType.ElkLoggingRequest:

                        _logger.Log("Telemetry Request Recieved.", LoggingLevel.Message);
                        HandleIncomingTelemetryRequest(message);

                        break;
                }
            }
        }

        /// <summary>
        /// Deletes all rows from the messages table and then from the installed applications table.
        /// If the first delete throws, the exception is logged and the second table is left as it
        /// is.
        /// </summary>
        private void HandleResetDatabaseRequest(ModelMessageReportingIn message)
        {
            if (message == null)
            {
                return;
            }

            if (message.ReportingInType != ReportingInType.ResetDatabase)
            {
                _logger.Log("Message Type did not match any controllable. Ignoring Message", LoggingLevel.Warning);
                return;
            }

            try
            {
                _logger.Log("Clearing Database Tables", LoggingLevel.Message);

                foreach (var table in new List<string> { Constants.MessagesTable, Constants.InstalledApplicationsTable })
                {
                    Accessor.UpdaterDatabase.ExecuteSql(SqlCommandType.Delete, Constants.DeleteFromTable + table);
                    _logger.Log(table + " Cleared", LoggingLevel.Message);
                }
            }
            catch (Exception e)
            {
                _logger.Log(e.Message, LoggingLevel.Error);
            }
        }

        /// <summary>
        /// Decrypts the payload with the checksum passphrase and deserializes the XML into phone
        /// home data. The result is passed to UpdateOrInstallApplication. A blank decryption result
        /// is logged and nothing is registered.
        /// </summary>
        private void Initialize(ModelMessageReportingIn message)
        {
            // message contains phone home data
            if (message == null)
            {
                return;
            }

            string publicKey = null;

            string decryptedMessage;

            // The EncryptionUtilities instance is disposed as soon as the payload is decrypted.
            // The publicKey filled by reference is not used afterwards.
            using (var encryptionUtilities = new EncryptionUtilities())
            {
                decryptedMessage = encryptionUtilities.DecryptStringAes256(message.Payload, Constants.ChecksumPassPhrase, ref publicKey);
            }

            if (string.IsNullOrWhiteSpace(decryptedMessage))
            {
                _logger.Log("Unable to Read Phone Home Data", LoggingLevel.Error);
                return;
            }

            var data = Accessor.XmlUtilities.DeseralizeXmlToModel<ModelPhoneHomeData>(decryptedMessage);

            UpdateOrInstallApplication(data);
        }
        #endregion

        #region Handlers
        /// <summary>
        /// Postponed and RetryLater re-log a notification that carries only the message id. Every
        /// other type, including Acknowledgement, marks the stored message as acknowledged.
        /// </summary>
        internal virtual void HandleIncomingAcknowledgment(ModelMessageReportingIn message)
        {
            if (message == null)
            {
                return;
            }

            switch (message.ReportingInType)
            {
                case ReportingInType.Postponed:
                case ReportingInType.RetryLater:

                    Accessor.UpdaterDatabase.LogMessage(new ModelMessageNotification {MessageId = message.MessageId});
                    break;

                default:

                    Accessor.UpdaterDatabase.AcknowledgeMessage(message.MessageId);
                    break;
            }
        }

        /// <summary>
        /// Requires a message with a non-blank Path. It acknowledges the request, downloads and
        /// extracts the package, and builds an Update message when the package holds a manifest or
        /// either FIT update file. When it holds neither, nothing is sent. An empty download, an
        /// empty checksum or any exception flags the message for retry instead.
        /// </summary>
        internal virtual void HandleIncomingDownloadRequest(ModelMessageReportingIn message)
        {
            if (message == null)
            {
                _logger.Log(Constants.MessageWasNotAvailable, LoggingLevel.Error);
                return;
            }

            if (string.IsNullOrWhiteSpace(message.Path))
            {
                _logger.Log(string.Concat(Constants.UnableToDownloadFile, message.MessageId), LoggingLevel.Error);
                return;
            }

            try
            {
                // Runs before the download, so the request is acknowledged or re-logged even if
                // the download later fails.
                HandleIncomingAcknowledgment(message);

                // Listed for the length of the download, so Stop can flag it for retry if the
                // service closes midway.
                _xmlDownloadsInProgress.Add(message.MessageId);

                var stream = DownloadFileFromPath(message.Path);

                if (stream == null || stream.Length == 0)
                {
                    _logger.Log(string.Format(Constants.UnableToDownloadFile, message.MessageId), LoggingLevel.Warning);

                    Accessor.UpdaterDatabase.SetMessageRetry(message.MessageId);
                    return;
                }

                // The folder name comes from the file name in Path without its extension, as in
                // PhoneHomeUpdater.
                var downloadPath = Path.Combine(Constants.DownloadsMainPath, Constants.DecompressedPackages, Path.GetFileNameWithoutExtension(message.Path));

                var decompressFile = DecompressPackage(stream, downloadPath);

                var sha256Checksum = decompressFile.Item1;
                var executorChecksum = decompressFile.Item2;

                if (string.IsNullOrEmpty(sha256Checksum))
                {
                    _logger.Log(string.Format(Constants.UnableToDownloadFile, message.MessageId), LoggingLevel.Warning);

                    Accessor.UpdaterDatabase.SetMessageRetry(message.MessageId);
                    return;
                }

                _logger.Log("Trying to Parse Manifest File", LoggingLevel.Message);

                ModelMessageNotification sendMessage = null;

                var manifestFile = _path.Combine(downloadPath, Constants.ManifestFileName);

                // One EncryptionUtilities instance encrypts both checksums, and the same publicKey
                // variable is passed by reference to each call.
                var encryptionUtilities = new EncryptionUtilities();

                string publicKey = null;

                if (_file.Exists(manifestFile))
                {
                    var manifest = new ModelManifestDefinition();

                    _logger.Log("Parsing Manifest File", LoggingLevel.Message);

                    manifest.OpenManifest(_path.Combine(downloadPath, Constants.ManifestFileName));

                    // With a manifest, the message id is the manifest's own id rather than the
                    // request's id.
                    sendMessage = new ModelMessageNotification
                    {
                        MessageId = manifest.ManifestId,
                        MessageType = MessageType.Update,
                        MessageContent = string.IsNullOrEmpty(message.MessageContent) ? Constants.UpdateReady : message.MessageContent,
                        Path = _path.GetFullPath(downloadPath),
                        MessageProduct = message.MessageProduct,
                        MaximumPostponeCount = message.MaximumPostponeCount
                    };

                    sendMessage.PackageChecksum = encryptionUtilities.EncryptStringWithPassPhraseAes256(sha256Checksum, Constants.ChecksumPassPhrase, ref publicKey);
                    // An empty string means the package has no executable. Otherwise the executor
                    // checksum is encrypted with the same passphrase as the package checksum.
                    sendMessage.ExecutorChecksum = string.IsNullOrEmpty(executorChecksum) ? string.Empty : encryptionUtilities.EncryptStringWithPassPhraseAes256(executorChecksum, Constants.ChecksumPassPhrase, ref publicKey);
                }
                else if (_file.Exists(_path.Combine(downloadPath, Constants.FitUpdateFileWin))
                    || _file.Exists(_path.Combine(downloadPath, Constants.FitUpdateFileNix)))
                {
                    _logger.Log("Downloading and Decompressing Went Well - Signaling UI", LoggingLevel.Message);

                    // Without a manifest, a new Guid serves as the message id.
                    sendMessage = new ModelMessageNotification
                    {
                        MessageId = Guid.NewGuid().ToString(),
                        MessageType = MessageType.Update,
                        MessageContent = string.IsNullOrEmpty(message.MessageContent) ? Constants.UpdateReady : message.MessageContent,
                        Path = _path.GetFullPath(downloadPath),
                        MessageProduct = message.MessageProduct,
                        MaximumPostponeCount = message.MaximumPostponeCount
                    };

                    sendMessage.PackageChecksum = encryptionUtilities.EncryptStringWithPassPhraseAes256(sha256Checksum, Constants.ChecksumPassPhrase, ref publicKey);
                    sendMessage.ExecutorChecksum = string.IsNullOrEmpty(executorChecksum) ? string.Empty : encryptionUtilities.EncryptStringWithPassPhraseAes256(executorChecksum, Constants.ChecksumPassPhrase, ref publicKey);
                }

                if (sendMessage != null)
                {
                    SendMessage(sendMessage);
                }
            }
            catch (Exception e)
            {
                _logger.Log(e.Message, LoggingLevel.Error);

                _logger.Log(string.Concat(Constants.UnableToDownloadFile, message.MessageId), LoggingLevel.Error);
                Accessor.UpdaterDatabase.SetMessageRetry(message.MessageId);
            }
            finally
            {
                // Removes every occurrence of the id, whether the download succeeded, failed or
                // threw.
                _xmlDownloadsInProgress.RemoveAll(s => s == message.MessageId);
            }
        }

        /// <summary>
        /// Uses the same in-progress guard as PhoneHome. UpdateApplicationDetails decides whether
        /// to phone home. When it does, the single record is sent and any responses are handled.
        /// The finally block clears the guard on every exit path, including the early return when
        /// there are no responses.
        /// </summary>
        private void UpdateOrInstallApplication(ModelPhoneHomeData data)
        {
            if (_isLocalPhoneHomeAvailable)
            {
                _logger.Log("PhoneHome Already in Progress", LoggingLevel.Message);
                return;
            }

            _isLocalPhoneHomeAvailable = true;

            try
            {
                if (UpdateApplicationDetails(data))
                {
                    var responseData = SendPhoneHomeToPhoneHomeService(new List<ModelPhoneHomeData> { data });

                    if (responseData?.Responses == null || responseData.Responses.Count == 0)
                    {
                        _logger.Log("No Response Data from System.", LoggingLevel.Message);
                        return;
                    }

                    _logger.Log("Handling Phone Home Responses", LoggingLevel.Message);
                    HandlePhoneHomeResponses(responseData);
                }
            }
            finally
            {
                _isLocalPhoneHomeAvailable = false;
            }
        }

        /// <summary>
        /// Decrypts the payload with the telemetry passphrase through an IEncryptionUtilities
        /// resolved from Container, then deserializes it as JSON. The machine name is appended
        /// under the PcIdentifier label before the data is sent. A blank decryption result is
        /// logged and nothing is sent.
        /// </summary>
        internal virtual void HandleIncomingTelemetryRequest(ModelMessageReportingIn message)
        {
            if (message == null)
            {
                return;
            }

            string publicKey = null;

            var data = Container.Get<IEncryptionUtilities>().DecryptStringAes256(message.Payload, Constants.TelemetryPassphrase, ref publicKey);

            if (string.IsNullOrWhiteSpace(data))
            {
                _logger.Log(Constants.MessageWasNotAvailable, LoggingLevel.Error);
                return;
            }

            var elkData = JsonConvert.DeserializeObject<ModelElkData>(data);

            var computerName = Container.Get<IMachineInfo>(Constants.MachineName);

            elkData.additional_attributes.what.Add(new ModelElkData.LogValue
            {
                label = Constants.PcIdentifier,
                value = computerName.GetData()
            });

            HandleSendTelemetry(elkData);
        }
        #endregion
        #endregion
    }
}
