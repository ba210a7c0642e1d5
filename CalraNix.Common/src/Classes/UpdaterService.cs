/*
 * Runs a background updater that reports installed products to a remote phone home service,
 * downloads and unpacks any update packages it returns, and passes update notifications to a local
 * updater app over a messaging layer. Two timers drive the work: one tick sends queued messages
 * and phones home when the next due time has passed, and the other reads incoming requests and
 * routes each by its reporting type. All service calls are serialized through one lock, and every
 * response is handled by type: some go to background threads, some become queued download requests
 * and some become failure notices. Start must run first because it loads the database, settings
 * and installed application cache that every later step reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Timers;
using Common.Data.Security;
using Common.PhoneHomeService.Helpers;
using Common.PhoneHomeService.Implementations.Models.Response;
using Common.PhoneHomeService.Interfaces.Models.Response;
using Common.Utilities;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Logging;
using Common.Utilities.PhoneHome;
using Common.Utilities.PhoneHome.Models;
using Common.Utilities.Security.Data;
using Common.Utilities.Telemetry;
using Common.Utilities.Utilities;
using Newtonsoft.Json;
using CalraNix.Common.EzUpdate;
using CalraNix.Common.Helper;
using CalraNix.Common.Implementations.PhoneHomeSystems;
using CalraNix.Common.Interfaces;
using CalraNix.Common.Interfaces.Utilities;
using CalraNix.Common.Models.ManifestFiles;
using CalraNix.Common.Models.Utility;
using CalraNix.Common.Properties;
using PhoneHomeResponseStatus = Common.PhoneHomeService.Helpers.PhoneHomeResponseStatus;
using Constants = CalraNix.Common.Models.ManifestFiles.Constants;

namespace CalraNix.Common.Classes
{
    /// <summary>
    /// Holds per-instance timers and locks, but the settings dictionary and the next phone home
    /// time are static, so every instance shares and overwrites them.
    /// </summary>
    internal class UpdaterService
    {
        #region fields
        /// <summary>
        /// Raised by Stop before the timers halt; the constructor subscribes the private handler,
        /// which marks in-flight downloads for retry.
        /// </summary>
        internal event EventHandler ServiceClosing;

        /// <summary>
        /// Serializes every conversation with the phone home service; Monitor is re-entrant, so a
        /// method holding it can call CommunicateToPhoneHomeSystem on the same thread without
        /// blocking.
        /// </summary>
        private readonly object m_PhoneHomeLock = new object();
        /// <summary>
        /// Taken around CheckIncomingMessages so overlapping ticks of the second timer skip rather
        /// than process the same batch twice.
        /// </summary>
        private readonly object m_IncomingMessagesLock = new object();
        /// <summary>
        /// Taken around RunPhoneHomeProcess so only one phone home cycle runs at a time.
        /// </summary>
        private readonly object m_MessageLock = new object();
        /// <summary>
        /// Replaced in the constructor and again in Start with the persisted settings;
        /// CommunicateToPhoneHomeSystem writes "LastSuccessfulPhonedHome" into it and saves the
        /// whole dictionary.
        /// </summary>
        private static Dictionary<string, object> m_Settings;
        private readonly IUtilities m_UtilitiesService;
        private readonly global::Common.Utilities.Logging.ILogger m_Logger;
        private readonly global::Common.Utilities.CommonInterfaces.IDirectory m_Directory;
        private readonly global::Common.Utilities.CommonInterfaces.IFile m_File;
        private readonly global::Common.Utilities.CommonInterfaces.IPath m_Path;
        private readonly IChecksumGenerator m_ChecksumGenerator;
        private readonly IEzUpdateHelper m_EzUpdateHelper;
        private readonly ITokenVault m_TokenVault;
        /// <summary>
        /// Point in time after which RunPhoneHomeProcess phones home again; MinValue marks that no
        /// due time has been set yet.
        /// </summary>
        private static DateTime m_LastMessageRetry = DateTime.MinValue;
        private readonly IMessagingUtilities m_MessagingUtilities;
        private readonly IMessagingUtilities m_OpsMessagingUtilities;

        /// <summary>
        /// Despite its name, its Elapsed handler reads incoming messages rather than phoning home.
        /// </summary>
        private System.Timers.Timer m_PhoneHomeTimer { get; set; }
        /// <summary>
        /// Despite its name, its Elapsed handler runs the phone home cycle rather than reading
        /// messages.
        /// </summary>
        private System.Timers.Timer m_MessageCheckTimer { get; set; }
        /// <summary>
        /// Used as a System.Timers.Timer interval, which is in milliseconds, so each timer fires
        /// every five seconds.
        /// </summary>
        private readonly int m_Seconds = 5000;
        /// <summary>
        /// Message ids of downloads currently in progress; OnServiceClosing marks each one for
        /// retry so an interrupted download is attempted again later.
        /// </summary>
        private readonly List<string> m_CurrentReportings;
        /// <summary>
        /// How long a timer tick waits for its lock before giving up and letting the next tick try
        /// again.
        /// </summary>
        private TimeSpan m_TimeSpanNone = TimeSpan.FromMilliseconds(500);
        #endregion

        #region constructor
        /// <summary>
        /// Resolves every collaborator from the IoC container, wires the closing handler and both
        /// timer handlers, and leaves the timers stopped until Start enables them.
        /// </summary>
        public UpdaterService()
        {
            m_Directory = global::Common.Utilities.Ioc.Container.Get<global::Common.Utilities.CommonInterfaces.IDirectory>();
            m_File = global::Common.Utilities.Ioc.Container.Get<global::Common.Utilities.CommonInterfaces.IFile>();
            m_Path = global::Common.Utilities.Ioc.Container.Get<global::Common.Utilities.CommonInterfaces.IPath>();
            var parameters = new global::Common.Utilities.IocClasses.ConstructorArguments();
            // The utilities service is built with the named "Logger" instance passed explicitly as
            // a constructor argument.
            parameters.Parameters.Add("Logger", global::Common.Utilities.Ioc.Container.Get<global::Common.Utilities.Logging.ILogger>("Logger"));
            m_UtilitiesService = global::Common.Utilities.Ioc.Container.Get<IUtilities>(parameters);
            m_Logger = global::Common.Utilities.Ioc.Container.Get<global::Common.Utilities.Logging.ILogger>("Logger");
            m_MessagingUtilities = global::Common.Utilities.Ioc.Container.Get<global::Common.Utilities.PhoneHome.IMessagingUtilities>("MessagingUtilities");
            m_OpsMessagingUtilities = global::Common.Utilities.Ioc.Container.Get<global::Common.Utilities.PhoneHome.IMessagingUtilities>("MessagingUtilities");
            m_ChecksumGenerator = global::Common.Utilities.Ioc.Container.Get<IChecksumGenerator>();
            m_EzUpdateHelper = global::Common.Utilities.Ioc.Container.Get<IEzUpdateHelper>();
            m_TokenVault = global::Common.Utilities.Ioc.Container.Get<ITokenVault>();
            m_CurrentReportings = new List<string>();
            ServiceClosing += OnServiceClosing;
            m_Settings = new Dictionary<string, object>();
            // Both timers share the same 5000 ms interval.
            m_PhoneHomeTimer = new System.Timers.Timer { Interval = m_Seconds };
            m_MessageCheckTimer = new System.Timers.Timer { Interval = m_Seconds };
            m_PhoneHomeTimer.Elapsed += OnPhoneHomeTimerElapsed;
            m_MessageCheckTimer.Elapsed += OnMessageCheckTimerElapsed;
        }
        #endregion

        #region timer
        /// <summary>
        /// Timer callbacks run on thread pool threads and can overlap when a cycle takes longer
        /// than the interval, hence the bounded lock attempt.
        /// </summary>
        private void OnMessageCheckTimerElapsed(object sender, ElapsedEventArgs e)
        {
            var lockTaken = false;
            try
            {
                // If the previous phone home cycle still holds the lock after 500 ms, this tick
                // does nothing; lockTaken stays false and the finally block skips Exit.
                Monitor.TryEnter(m_MessageLock, m_TimeSpanNone, ref lockTaken);
                if (lockTaken)
                {
                    RunPhoneHomeProcess();
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(m_MessageLock);
                }
            }

        }

        /// <summary>
        /// Reads and routes incoming requests; like the other handler it skips the tick when the
        /// previous one is still running.
        /// </summary>
        private void OnPhoneHomeTimerElapsed(object sender, ElapsedEventArgs e)
        {
            var lockTaken = false;
            try
            {
                // The lock is released only when it was acquired, since calling Monitor.Exit
                // without ownership throws.
                Monitor.TryEnter(m_IncomingMessagesLock, m_TimeSpanNone, ref lockTaken);
                if (lockTaken)
                {
                    CheckIncomingMessages();
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(m_IncomingMessagesLock);
                }
            }
        }
        #endregion

        #region methods

        /// <summary>
        /// The order matters: settings and the installed application cache must be loaded before
        /// the timers start, because the first ticks read both.
        /// </summary>
        public void Start(bool recreateDb = false)
        {
            //Make sure the machine data is the latest and greatest. Ignore the return, as only ask for the generation of data here, no reading.
            var machineInfoClassic = global::Common.Utilities.Ioc.Container.Get<IMachineInfo>("MachineInfoClassic");
            var machineInfoOe = global::Common.Utilities.Ioc.Container.Get<IMachineInfo>("MachineInfoOe");
            // Both machine info stores are refreshed on every start so later reports use current
            // machine data.
            machineInfoClassic.StoreData();
            machineInfoOe.StoreData();

            //And here the the actual "starting"
            Accessor.UpdaterDatabase.LoadDatabase(recreateDb);
            // Overwrites the empty dictionary created in the constructor with the persisted
            // settings.
            m_Settings = Accessor.UpdaterDatabase.LoadSettings();
            // On the first start the due time is set to now, so the first phone home tick finds it
            // already passed and reports immediately.
            SetCurrentPhoneHomeTimeLimit();
            Accessor.InstalledApplications.LoadInstalledApplications();
            // Setting Enabled and calling Start have the same effect on a System.Timers.Timer; the
            // second call leaves the timer running.
            m_PhoneHomeTimer.Enabled = true;
            m_PhoneHomeTimer.Start();
            m_Logger.Log("m_PhoneHomeTimer started", LoggingLevel.Message);
            m_MessageCheckTimer.Enabled = true;
            m_MessageCheckTimer.Start();
            m_Logger.Log("m_MessageCheckTimer started", LoggingLevel.Message);
        }

        /// <summary>
        /// The closing event is raised before the timers stop, so in-progress downloads are marked
        /// for retry while the service is still running.
        /// </summary>
        public void Stop()
        {
            OnServiceClosing(EventArgs.Empty);
            m_PhoneHomeTimer.Stop();
            m_MessageCheckTimer.Stop();
        }

        protected virtual void OnServiceClosing(EventArgs e)
        {
            m_Logger.Log("UpdaterService -> OnServiceClosing START", LoggingLevel.Message);
            ServiceClosing?.Invoke(this, e);
        }

        /// <summary>
        /// Subscribed to ServiceClosing in the constructor; runs synchronously inside
        /// OnServiceClosing(EventArgs).
        /// </summary>
        private void OnServiceClosing(object sender, EventArgs e)
        {
            // Each id here belongs to a download that has not finished, because
            // HandleIncomingDownloadRequest removes its id in a finally block.
            foreach (var message in m_CurrentReportings)
            {
                Accessor.UpdaterDatabase.SetMessageRetry(message);
                m_Logger.Log("OnServiceClosing -> -> SetMessageRetry -> " + message, LoggingLevel.Message);
            }
        }

        /// <summary>
        /// Called before a new successful download is queued, so earlier pending downloads and runs
        /// are retired and only the newest stays active.
        /// </summary>
        internal virtual void CleanUpDownloadsInQueue()
        {
            var messages = Accessor.UpdaterDatabase.GetAllMessages();
            m_Logger.Log("CleanUpDownloadsInQueue", LoggingLevel.Message);
            foreach (ModelMessageNotification message in messages)
            {
                // Only download requests and update runs are retired; failure and execution
                // notices stay untouched.
                if (message.MessageType == MessageType.DownloadReq || message.MessageType == MessageType.UpdateRun)
                {
                    Accessor.UpdaterDatabase.AcknowledgeMessage(message.MessageId);
                    m_Logger.Log("CleanUpDownloadsInQueue Done- " + message.MessageId, LoggingLevel.Message);
                    Accessor.UpdaterDatabase.ClearMessageRetry(message.MessageId);
                    m_Logger.Log("CleanUpDownloadsInQueue ClearMessageRetry- " + message.MessageId, LoggingLevel.Message);
                }
            }
        }

        /// <summary>
        ///     Sets the point in time after which the next phone home is due.
        /// </summary>
        private static void SetCurrentPhoneHomeTimeLimit()
        {
            // The MinValue branch runs only once per process, because the static field is set
            // here; every later call takes the interval from PropertyHelper.
            if (m_LastMessageRetry == DateTime.MinValue)
            {
                m_LastMessageRetry = DateTime.Now;
            }
            else
            {
                m_LastMessageRetry = PropertyHelper.GetNextInterval();
            }
        }

        /// <summary>
        /// Each cycle first flushes queued outbound messages, then phones home if the due time has
        /// passed or the last success is over three hours old.
        /// </summary>
        private void RunPhoneHomeProcess()
        {
            SendAllOutstandingMessages();
            // When the due time has passed, the report is sent and a new due time is set, and the
            // three-hour check below is skipped for this tick.
            if (DateTime.Now > m_LastMessageRetry)
            {
                m_Logger.Log("Phonehome process - retrieving new data as phonehome is needed. ", LoggingLevel.Message);
                SendCurrentEnvironmentInformation();
                SetCurrentPhoneHomeTimeLimit();
                return;
            }

            // A missing or blank "LastSuccessfulPhonedHome" means no successful contact has been
            // recorded, so the three-hour fallback cannot apply.
            m_Settings.TryGetValue("LastSuccessfulPhonedHome", out object lastPhonedHomeTime);
            if (lastPhonedHomeTime == null || string.IsNullOrWhiteSpace(lastPhonedHomeTime.ToString()))
            {
                return;
            }
            // For example, a last success at 08:00 checked at 11:30 gives 3.5 hours, which exceeds
            // the limit and triggers a fresh report.
            var timeSpan = DateTime.Now - Convert.ToDateTime(m_Settings["LastSuccessfulPhonedHome"]);
            if (timeSpan.TotalHours > 3)
            {
                m_Logger.Log("Phonehome process - retrieving new data as retrymessages record is not processed yet", LoggingLevel.Message);
                SendCurrentEnvironmentInformation();
                SetCurrentPhoneHomeTimeLimit();
            }
        }

        private void CheckIncomingMessages()
        {
            try
            {
                // Any failure while fetching or routing is logged and swallowed so the timer keeps
                // ticking; HandleIncomingMessages also catches per message.
                HandleIncomingMessages(m_MessagingUtilities.GetMessages(25));
            }
            catch (Exception e)
            {
                m_Logger.LogException(e, true);
            }
        }

        /// <summary>
        /// Each pending message is sent again through SendMessage and its retry marker cleared
        /// right after, so it is not re-sent on the next tick unless marked again.
        /// </summary>
        private void SendAllOutstandingMessages()
        {
            foreach (var message in Accessor.UpdaterDatabase.GetMessagesToSend())
            {
                SendMessage(message);
                Accessor.UpdaterDatabase.ClearMessageRetry(message.MessageId);
            }
        }

        /// <summary>
        /// Returns true when the product is new, its stored version changed, or its stored data is
        /// missing, and false for null input or an unchanged version; new products are inserted
        /// into both the database and the in-memory cache.
        /// </summary>
        internal bool StoreDataPhoneHomeNeeded(ModelPhoneHomeData phoneHomeData)
        {
            if (phoneHomeData == null)
            {
                return false;
            }

            // The model is built up front so the same object serves both the update and the insert
            // branches.
            var modelInstalledApplication = new ModelInstalledApplication
            {
                WhatsPhoningHome = phoneHomeData.WhatsPhoningHome,
                Id1 = phoneHomeData.Id1,
                Id2 = phoneHomeData.Id2,
                Id3 = phoneHomeData.Id3,
                Id4 = phoneHomeData.Id4,
                Version = phoneHomeData.ProductVersion,
                OsVersion = phoneHomeData.OsVersion,
                SecureTranCount = phoneHomeData.SecureTranCount,
                LastSecureTranDts = phoneHomeData.LastSecureTranDts,
                OiTranCount = phoneHomeData.OiTranCount,
                LastOiTranDts = phoneHomeData.LastOiTranDts,
                InstallType = phoneHomeData.InstallType,
                XWebConvConstraints = phoneHomeData.XWebConvConstraints,
                Guid = phoneHomeData.Guid,
                DotNetFrameworks = phoneHomeData.DotNetFrameworks,
                ManualPhoneHome = phoneHomeData.ManualPhoneHome
            };

            //First, there has to be a row of Guids for the whatsphoninghome item
            if (Accessor.InstalledApplications.IsKnownProduct(phoneHomeData.WhatsPhoningHome, phoneHomeData.Id1,
                phoneHomeData.Id2, phoneHomeData.Id3, phoneHomeData.Id4))
            {
                // The product is looked up by WhatsPhoningHome together with all four ids.
                var app = Accessor.InstalledApplications.GetInstalledApplicationData(phoneHomeData.WhatsPhoningHome,
                    phoneHomeData.Id1, phoneHomeData.Id2, phoneHomeData.Id3, phoneHomeData.Id4);
                // Known but without stored data: a phone home is requested without writing
                // anything.
                if (app == null)
                {
                    return true;
                }
                //1. If we have the same version, then don't do anything (return false)
                if (app.Version == phoneHomeData.ProductVersion)
                {
                    return false;
                }
                //2. Here it is known but the version changed, so update it
                modelInstalledApplication.RowId = app.RowId;
                Accessor.UpdaterDatabase.UpdateInstalledApplication(modelInstalledApplication);
                // Keeps the cached entry in step with the database so the next call with the same
                // version returns false.
                app.Version = phoneHomeData.ProductVersion;
                return true;
            }

            //This one is not known by us, so save it to the machine
            Accessor.UpdaterDatabase.InsertInstalledApplication(modelInstalledApplication);
            Accessor.InstalledApplications.AddApplication(modelInstalledApplication);
            return true;
        }
        #endregion

        #region message processing
        /// <summary>
        /// Reports the updater itself first; only when that yields nothing actionable are the
        /// installed products and then the entries with a blank Id1 reported.
        /// </summary>
        private void SendCurrentEnvironmentInformation()
        {
            // An empty cache is logged but not fatal, because HandleUpdaterPhoneHome still reports
            // the updater on its own.
            if (Accessor.InstalledApplications.Count() == 0)
            {
                m_Logger.Log("SendCurrentEnvironmentInformation -- no installed applications known", LoggingLevel.Warning);
            }
            m_Logger.Log("SendCurrentEnvironmentInformation -- ", LoggingLevel.Debug);
            var lockTaken = false;
            try
            {
                // Held for the whole report so that SendSingleEnvironment cannot interleave its
                // own exchange with the service.
                Monitor.Enter(m_PhoneHomeLock, ref lockTaken);
                m_Logger.Log("Monitor.Enter(m_PhoneHomeLock) -- in SendCurrentEnvironmentInformation", LoggingLevel.Debug);
                // A true result means the updater report already produced responses that were
                // handled, so this cycle stops there.
                if (HandleUpdaterPhoneHome())
                {
                    return;
                }

                m_Logger.Log("SendCurrentEnvironmentInformation -- sending installed applications", LoggingLevel.Debug);
                var messages = Accessor.InstalledApplications.GetPhoneHomeData();

                // Save all installed apps per phonehome
                var messageChunks = messages.Where(id => !string.IsNullOrWhiteSpace(id.Id1)).ToList();
                var patchMessages = messages.Where(id => string.IsNullOrWhiteSpace(id.Id1)).ToList();

                HandleMessageChunks(messageChunks);
                m_Logger.Log("SendCurrentEnvironmentInformation -- sending patches", LoggingLevel.Debug);
                HandleMessageChunks(patchMessages);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(m_PhoneHomeLock);
                }
            }
        }

        /// <summary>
        /// Sends the list in batches of at most ten, for example 23 entries go as 10, 10 and 3;
        /// each batch that gets responses is handled before the next is sent.
        /// </summary>
        private void HandleMessageChunks(List<ModelPhoneHomeData> chunk)
        {
            for (var i = 0; i < chunk.Count; i += 10)
            {
                // Math.Min keeps the last range inside the list, so GetRange never goes out of
                // bounds.
                var responseData = CommunicateToPhoneHomeSystem(chunk.GetRange(i, Math.Min(chunk.Count - i, 10)));
                if (responseData != null && responseData.Responses.Count > 0)
                {
                    HandlePhoneHomeResponses(responseData);
                }
            }
        }

        /// <summary>
        /// Handles a response addressed to the updater itself: downloads and extracts the package,
        /// encrypts its checksums and queues an update execution notice if one with this id is not
        /// already stored.
        /// </summary>
        internal void HandleSilentPush(IResponseData response)
        {
            try
            {
                m_Logger.Log("HandleSilentPush -- ", LoggingLevel.Debug);
                if (response == null)
                {
                    m_Logger.Log("Response is null", LoggingLevel.Error);
                    return;
                }

                m_Logger.Log("HandleSilentPush -- downloading package", LoggingLevel.Debug);
                // A null or empty stream counts as a failed download.
                var stream = WriteFileToDisk(response.FileUrl);
                if (stream == null || stream.Length == 0)
                {
                    m_Logger.Log("HandleSilentPush -- failed to download package", LoggingLevel.Warning);
                    // Smaller retry if it is unsuccessful sending
                    m_LastMessageRetry = DateTime.Now.AddMinutes(Constants.MessageRetryMinutes);
                    return;
                }

                m_Logger.Log("HandleSilentPush -- creating file from bytes", LoggingLevel.Debug);
                // The extraction folder is named from the update id, under the same decompressed
                // packages root used by download requests.
                var filepath = Path.Combine(Constants.DownloadsMainPath, Constants.DecompressedPackages, Path.GetFileNameWithoutExtension(response.UpdateId.ToString()));
                // Item1 is the checksum over all extracted files and Item2 the checksum of the
                // first executable, or null when there is none.
                Tuple<string, string> tuple = WriteFileToPath(stream, filepath);
                var packageChecksum = tuple.Item1;
                var executorChecksum = tuple.Item2;
                if (string.IsNullOrEmpty(packageChecksum))
                {
                    m_Logger.Log(string.Format("Response From PhoneHome returned FAILED Response Status with Message - {0}", response.UpdateId), LoggingLevel.Warning);
                    m_LastMessageRetry = DateTime.Now.AddMinutes(Constants.MessageRetryMinutes);
                    return;
                }

                m_Logger.Log("HandleSilentPush -- checksum", LoggingLevel.Message);
                IEncryptionUtilities encryptionUtilities = new EncryptionUtilities();
                m_Logger.Log("HandleSilentPush -- encrypting checksums", LoggingLevel.Message);
                string encryptionError = null;

                var message = new ModelMessageNotification
                {
                    MessageProduct = response.InstanceType,
                    MessageContent = response.Message,
                    MessageType = MessageType.UpdateExecution,
                    MessageId = response.UpdateId.ToString(),
                    Path = Path.GetFullPath(filepath)
                };
                // Checksums are stored AES-256 encrypted with the updater GUID resource as the
                // pass phrase.
                message.PackageChecksum = encryptionUtilities.EncryptStringWithPassPhraseAes256(packageChecksum, Resources.UpdaterGuid, out encryptionError);
                // An absent executable yields an empty string rather than an encrypted value.
                message.ExecutorChecksum = string.IsNullOrEmpty(executorChecksum)
                    ? string.Empty
                    : encryptionUtilities.EncryptStringWithPassPhraseAes256(executorChecksum, Resources.UpdaterGuid, out encryptionError);

                // The duplicate check keeps a repeated push from being queued and sent to the app
                // twice.
                if (MessageAlreadyInSystem(message) == false)
                {
                    m_Logger.Log("Sending Response to UpdaterApp (if running)", LoggingLevel.Message);
                    SendMessage(message); // Save message (and send if UpdaterApp is running)
                    m_Logger.Log("Message sent to Updater -" + response.UpdateId, LoggingLevel.Message);
                }
            }
            catch (Exception e)
            {
                m_Logger.Log("Error on OnSilentPushReceived", LoggingLevel.Error);
                m_Logger.LogException(e, true);
            }
            finally
            {
                m_Logger.Log("OnSilentPushReceived -- Done", LoggingLevel.Message);
            }
        }

        /// <summary>
        /// Phones home as the updater for every distinct id set of the installed products, and
        /// returns true as soon as one batch returns a response that is not all NothingFound.
        /// </summary>
        internal bool HandleUpdaterPhoneHome()
        {
            m_Logger.Log("HandleUpdaterPhoneHome", LoggingLevel.Debug);
            var installedApplicationIds = Accessor.InstalledApplications.GetPhoneHomeData();
            // With no installed products, a single entry with blank ids is used so the updater
            // still reports itself.
            if (installedApplicationIds == null || installedApplicationIds.Count == 0)
            {
                m_Logger.Log("HandleUpdaterPhoneHome - no installed applications, reporting the updater only", LoggingLevel.Debug);
                installedApplicationIds = new List<ModelPhoneHomeData>
                {
                    new ModelPhoneHomeData { WhatsPhoningHome = PhoneHomeSystemService.Definition, Id1 = "", Id2 = "", Id3 = "", Id4 = "" }
                };
            }

            m_Logger.Log("HandleUpdaterPhoneHome", LoggingLevel.Debug);
            // Tuple equality compares values, so Contains drops repeated id sets; products with
            // the same four ids are reported once.
            var reportedProducts = new List<Tuple<string, string, string, string>>();
            foreach (var id in installedApplicationIds)
            {
                var reportItem = new Tuple<string, string, string, string>(id.Id1, id.Id2, id.Id3, id.Id4);
                if (reportedProducts.Contains(reportItem) == false)
                {
                    reportedProducts.Add(reportItem);
                }
            }

            m_Logger.Log("HandleUpdaterPhoneHome", LoggingLevel.Debug);
            // Batches of up to ten id sets; each set produces two entries, so a full batch sends
            // twenty.
            for (var i = 0; i < reportedProducts.Count; i += 10)
            {
                var messages = new List<ModelPhoneHomeData>();
                foreach (var reportItem in reportedProducts.GetRange(i, Math.Min(reportedProducts.Count - i, 10)))
                {
                    // One entry carries the updater assembly version.
                    var updaterData = PhoneHomeHandler.GeneratePhoneHomeData(PhoneHomeSystemService.Definition, reportItem.Item1, reportItem.Item2, reportItem.Item3, reportItem.Item4, Assembly.GetExecutingAssembly().GetName().Version.ToString(), 0, null, 0, null, null, null, null, false);
                    updaterData.InstallType = "Updater";
                    // The second entry carries the token set version from the token vault, with
                    // the same ids and install type.
                    var tokenSetData = PhoneHomeHandler.GeneratePhoneHomeData(PhoneHomeSystemService.Definition, reportItem.Item1, reportItem.Item2, reportItem.Item3, reportItem.Item4, m_TokenVault.GetTokenSetVersion().ToString(), 0, null, 0, null, null, null, null, false);
                    tokenSetData.InstallType = "Updater";
                    messages.Add(updaterData);
                    messages.Add(tokenSetData);
                }

                var result = CommunicateToPhoneHomeSystem(messages);
                // An empty or missing response moves on to the next batch instead of aborting the
                // whole report.
                if (result == null || result.Responses.Count == 0)
                {
                    m_Logger.Log("HandleUpdaterPhoneHome-Warning - data not saved but response is empty", LoggingLevel.Message);
                    continue;
                }
                // A batch where every answer is NothingFound has nothing to act on, so the loop
                // continues.
                if (result.Responses.All(r => r.ResponseStatus == PhoneHomeResponseStatus.NothingFound))
                {
                    continue;
                }
                m_Logger.Log("HandleUpdaterPhoneHome-Response is not null, so phone home", LoggingLevel.Message);
                // Later batches are not sent once one batch produces actionable responses.
                HandlePhoneHomeResponses(result);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Phones home for one product on request, but only when StoreDataPhoneHomeNeeded reports
        /// it as new or changed.
        /// </summary>
        private void SendSingleEnvironment(ModelPhoneHomeData phoneHomeData)
        {
            var lockTaken = false;
            try
            {
                Monitor.Enter(m_PhoneHomeLock, ref lockTaken);
                // Save all installed apps per phonehome
                if (!StoreDataPhoneHomeNeeded(phoneHomeData))
                {
                    return;
                }

                // The Responses null check here guards a case the batch paths do not check.
                var result = CommunicateToPhoneHomeSystem(new List<ModelPhoneHomeData> { phoneHomeData });
                if (result == null || result.Responses == null || result.Responses.Count == 0)
                {
                    m_Logger.Log("SendSingleEnvironment -- response is empty", LoggingLevel.Message);
                    return;
                }
                m_Logger.Log(string.Format("SendSingleEnvironment -- {0} responses received", result.Responses.Count), LoggingLevel.Message);
                HandlePhoneHomeResponses(result);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(m_PhoneHomeLock);
                }
            }
        }

        /// <summary>
        ///     Method that communicates to the phonehome system _OUTSIDE_ the Updater service
        /// </summary>
        internal virtual ModelResponse CommunicateToPhoneHomeSystem(List<ModelPhoneHomeData> applications)
        {
            // Returns null when the service is unreachable or the call throws; otherwise records
            // the time of the success, saves settings and returns the response.
            var lockTaken = false;
            try
            {
                // Re-entered safely by callers that already hold this lock on the same thread.
                Monitor.Enter(m_PhoneHomeLock, ref lockTaken);
                var hasInternet = m_UtilitiesService.IsPhoneHomeServiceUp();
                m_Logger.Log("CommunicateToPhoneHomeSystem - m_MessagingUtilities.IsRmqConnected(): " + hasInternet, LoggingLevel.Message);

                // No service call is attempted and the last success time is left unchanged.
                if (hasInternet == false)
                {
                    return null;
                }

                try
                {
                    using (var phoneHomeSystemService = new PhoneHomeSystemService())
                    {
                        // The service object is disposed when the using block ends, including on
                        // the early return.
                        var response = phoneHomeSystemService.SendPhoneHomeToEndPoint(applications);
                        // This timestamp feeds the three-hour fallback in RunPhoneHomeProcess.
                        m_Settings["LastSuccessfulPhonedHome"] = DateTime.Now;
                        Accessor.UpdaterDatabase.SaveSettings(m_Settings);
                        m_Logger.Log("CommunicateToPhoneHomeSystem - Done", LoggingLevel.Message);
                        return response;
                    }
                }
                catch (Exception exception)
                {
                    m_Logger.Log(exception.Message, LoggingLevel.Error);
                    m_Logger.LogException(exception, true);
                    return null;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(m_PhoneHomeLock);
                }
            }
        }

        /// <summary>
        /// Routes each response: EzUpdate pushes and silent pushes go to their own threads, Success
        /// becomes a queued download request and Failed becomes a failure notice; other statuses
        /// are ignored.
        /// </summary>
        internal virtual void HandlePhoneHomeResponses(ModelResponse responseData)
        {
            if (responseData == null)
            {
                m_Logger.Log("Response from PhoneHome is null", LoggingLevel.Warning);
                return;
            }
            foreach (var response in responseData.Responses)
            {
                try
                {
                    // Check if response is about EzUpdateing system, so that it will be handled accordingly
                    if (m_EzUpdateHelper.IsEzUpdatePush(response))
                    {
                        m_Logger.Log("HandlePhoneHomeResponses -- EzUpdate push", LoggingLevel.Debug);
                        // The lambda captures the loop variable; in C# 5 and later each foreach
                        // iteration has its own variable, so each thread sees its own response.
                        var thread = new Thread(() =>
                        {
                            m_Logger.Log("OnEzUpdatePushReceived -- ", LoggingLevel.Debug);
                            m_EzUpdateHelper.HandleEzUpdatePush(response);
                            m_Logger.Log("OnEzUpdatePushReceived -- Done", LoggingLevel.Debug);
                        });
                        thread.Start();
                        continue;
                    }

                    //Check if this is something just needed to updated eg updating the new exe and leave it
                    if (IsSilentPush(response))
                    {
                        m_Logger.Log("HandlePhoneHomeResponses -- silent push", LoggingLevel.Debug);
                        // Runs outside the phone home lock, so downloading and extracting do not
                        // block other service calls.
                        var thread = new Thread(() =>
                        {
                            m_Logger.Log("OnSilentPushReceived -- ", LoggingLevel.Debug);
                            HandleSilentPush(response);
                            m_Logger.Log("OnSilentPushReceived -- Done", LoggingLevel.Debug);
                        });
                        thread.Start();
                        continue;
                    }

                    var phoneHomeResponseStatus = response.ResponseStatus;
                    switch (phoneHomeResponseStatus)
                    {
                        case PhoneHomeResponseStatus.Success:
                            {
                                m_Logger.Log(string.Concat("Response From PhoneHome returned Success Response Status with Message - ", response.UpdateId), LoggingLevel.Message);
                                // MaximumPostponeCount falls back to 25 when the response gives no
                                // limit.
                                var message = new ModelMessageNotification
                                {
                                    MessageId = response.UpdateId.ToString(),
                                    MessageType = MessageType.DownloadReq,
                                    MessageProduct = response.InstanceType,
                                    MessageContent = response.Message,
                                    Path = response.FileUrl,
                                    MaximumPostponeCount = response.PostponesAllowed ?? 25
                                };

                                // Check if the message already not present
                                if (MessageAlreadyInSystem(message))
                                {
                                    m_Logger.Log("Message already in system - " + message.MessageId, LoggingLevel.Warning);
                                    break;
                                }

                                // Pending downloads are retired only after the duplicate check
                                // passes, so a repeated response does not cancel current work.
                                CleanUpDownloadsInQueue();
                                m_Logger.Log(string.Concat("PhoneHome Success - ", message.MessageId, " - PostponesAllowed: ", message.MaximumPostponeCount), LoggingLevel.Message);
                                // The new notice is stored before the download starts, so the
                                // download path can mark its id for retry on failure.
                                Accessor.UpdaterDatabase.LogMessage(message);

                                ModelMessageReportingIn reportingMessage = new ModelMessageReportingIn();
                                reportingMessage.MessageId = message.MessageId;
                                reportingMessage.MessageProduct = message.MessageProduct;
                                reportingMessage.MessageType = message.MessageType;
                                reportingMessage.MessageContent = message.MessageContent;
                                reportingMessage.Path = message.Path;
                                reportingMessage.MaximumPostponeCount = message.MaximumPostponeCount;
                                // The download runs on this thread, so a slow download delays
                                // handling of the remaining responses.
                                HandleIncomingDownloadRequest(reportingMessage);
                                m_Logger.Log("Download requested for - " + message.MessageId, LoggingLevel.Message);
                                break;
                            }
                        case PhoneHomeResponseStatus.Failed:
                            {
                                var message = new ModelMessageNotification
                                {
                                    MessageId = response.UpdateId.ToString(),
                                    MessageType = MessageType.UpdateFailure,
                                    MessageProduct = response.InstanceType,
                                    MessageContent = response.Message
                                };

                                // Check if the message already not present
                                if (MessageAlreadyInSystem(message) == false)
                                {
                                    // Failure notices go straight to the app and the database;
                                    // duplicates by id are only logged.
                                    SendMessage(message);
                                    m_Logger.Log("Message Saved in DB And Delivered to: " + response.Message, LoggingLevel.Message);
                                }
                                else
                                {
                                    m_Logger.Log("Message already in system - " + message.MessageId, LoggingLevel.Warning);
                                }
                                break;
                            }
                    }

                }
                catch (Exception e)
                {
                    // Per-response failures are logged and the loop continues with the next
                    // response.
                    m_Logger.Log(e.Message, LoggingLevel.Error);
                }
            }
        }
        #region helpers
        /// <summary>
        ///     Checks if this response is designated to be handled as a silent push
        /// </summary>
        internal static bool IsSilentPush(IResponseData response)
        {
            // Null, NothingFound, Failed and NewExecutor responses are never silent pushes.
            if (response == null) return false;

            switch (response.ResponseStatus)
            {
                case PhoneHomeResponseStatus.NothingFound:
                case PhoneHomeResponseStatus.Failed:
                case PhoneHomeResponseStatus.NewExecutor:
                    return false;
                default:
                    // Any other status counts only when the response targets the updater GUID
                    // itself.
                    return response.InstanceType == Resources.UpdaterGuid;
            }
        }

        /// <summary>
        /// Matches by message id; an UpdateRun with a new id also counts as present when any
        /// unacknowledged message for the same product exists.
        /// </summary>
        internal virtual bool MessageAlreadyInSystem(ModelMessageNotification message)
        {
            var allMessages = Accessor.UpdaterDatabase.GetAllMessages();

            // For example, an UpdateRun for product P is treated as present when an older
            // unacknowledged message for P exists, even with a different id.
            var knownById = allMessages.Count(m => m.MessageId == message.MessageId) > 0;
            // Non-run messages, or any message whose id is already stored, are decided by the id
            // match alone.
            if (message.MessageType != MessageType.UpdateRun || knownById)
            {
                return knownById;
            }
            return allMessages.Count(
                       m => m.MessageProduct == message.MessageProduct && m.Acknowledged == false) > 0;
        }

        /// <summary>
        /// Resolves a downloader from the container and disposes it on return; the returned stream
        /// is then read by the caller.
        /// </summary>
        private Stream WriteFileToDisk(string downloadPath)
        {
            // Download the file from the URL
            using (var fileDownloaderClient = global::Common.Utilities.Ioc.Container.Get<IFileDownloader>())
            {
                m_Logger.Log("OnContentFileReceived -- DownloadFile -" + downloadPath, LoggingLevel.Message);
                return fileDownloaderClient.DownloadFile(downloadPath);
            }
        }

        /// <summary>
        /// Replaces the target folder with the archive contents and returns the combined SHA-256 of
        /// all extracted files and the SHA-256 of the first executable.
        /// </summary>
        private Tuple<string, string> WriteFileToPath(Stream stream, string fileName)
        {
            // Removing the old folder first stops stale files from an earlier extraction ending up
            // in the checksum.
            if (m_Directory.Exists(fileName))
            {
                m_Directory.Delete(fileName, true);
            }
            var fileStreamList = new List<FileStream>();
            // The trailing separator makes the prefix check exact, so a sibling folder such as
            // "pkg2" cannot pass as inside "pkg".
            var targetRoot = m_Path.GetFullPath(fileName).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using (var archive = new ZipArchive(stream))
            {
                foreach (var entry in archive.Entries)
                {
                    var path = m_Path.GetFullPath(m_Path.Combine(fileName, entry.FullName));
                    // An entry whose resolved path leaves the target folder, for example one
                    // containing "..\", stops the whole extraction with an exception.
                    if (!path.StartsWith(targetRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new InvalidDataException($"Archive entry '{entry.FullName}' resolves outside of {fileName}.");
                    }
                    var folderEntry = m_Path.GetDirectoryName(path);
                    m_Directory.CreateDirectory(folderEntry);
                    // A folder entry ends in a separator, so its trimmed path equals its own
                    // parent folder and nothing is written for it.
                    if (string.Equals(path.TrimEnd(new[] { '\\', '/' }), folderEntry))
                    {
                        continue;
                    }
                    using (var entryStream = entry.Open())
                    {
                        // File streams stay open after copying because the checksums below are
                        // computed from them.
                        var fileStream = new FileStream(path, FileMode.Create);
                        entryStream.CopyTo(fileStream);
                        fileStreamList.Add(fileStream);
                        entryStream.Dispose();
                    }
                }

                // An empty list of streams leads to an empty checksum, which callers treat as a
                // failed extraction.
                var checksum = m_ChecksumGenerator.GenerateSha256ForFileStreams(fileStreamList);
                m_Logger.Log($"Created File From Bytes in {fileName}.", LoggingLevel.Message);
                // The match is case-insensitive through ToLower and only the first file ending in
                // "exe" is used.
                var futureUpdate = fileStreamList.FirstOrDefault(x => x.Name.ToLower().EndsWith("exe"));
                string decompressedChecksum = null;
                if (futureUpdate != null)
                {
                    decompressedChecksum = m_ChecksumGenerator.GenerateSha256ForFileStream(futureUpdate);
                    m_Logger.Log($"Created File From Bytes in {fileName}.", LoggingLevel.Message);
                }
                futureUpdate?.Dispose();
                fileStreamList.ForEach(x => x.Dispose());
                // Item1 is the package checksum; Item2 stays null when no executable was
                // extracted.
                return new Tuple<string, string>(checksum, decompressedChecksum);
            }
        }
        #endregion
        #endregion

        #region messaging
        /// <summary>
        /// Notifies the app, when one is listening, and then stores the message, so it is kept even
        /// if delivery reaches no one.
        /// </summary>
        internal virtual void SendMessage(ModelMessageNotification message)
        {
            // Only messages with content are logged; all are sent and stored.
            if (!string.IsNullOrWhiteSpace(message.MessageContent))
            {
                m_Logger.Log("SendMessage -- " + message.MessageId, LoggingLevel.Message);
            }
            //Send a message to the UpdaterApp advising the client only (if it is running)
            m_OpsMessagingUtilities.SendModelMessageNotificationMessage(message);
            Accessor.UpdaterDatabase.LogMessage(message);
        }

        /// <summary>
        /// Ignores entries that are not reporting-in messages; one failing message is logged
        /// without stopping the rest.
        /// </summary>
        internal void HandleIncomingMessages(IEnumerable<ModelMessageBase> messages)
        {
            if (messages == null) return;
            foreach (var currentMessage in messages)
            {
                var m = currentMessage as ModelMessageReportingIn;
                if (m == null)
                {
                    continue;
                }
                try
                {
                    switch (m.ReportingInType)
                    {
                        case ReportingInType.UpdaterDetailsRequest:
                            m_Logger.Log("HandleIncomingMessages -- ", LoggingLevel.Message);
                            SendCurrentEnvironmentInformation();
                            break;

                        // Acknowledgment, postpone and retry share one handler, which tells them
                        // apart by ReportingInType.
                        case ReportingInType.AcknowledgmentRequest:
                        case ReportingInType.PostponeRequest:
                        case ReportingInType.RetryRequest:
                            // A package has been sent by us, and the UpdaterApp is now acknowledging that the full process has concluded
                            m_Logger.Log("HandleIncomingMessages -- AcknowledgmentRequest -" + m.MessageId, LoggingLevel.Message);
                            HandleIncomingAcknowledgment(m);
                            break;

                        case ReportingInType.DownloadRequest:
                            m_Logger.Log("HandleIncomingMessages -- DownloadRequest -" + currentMessage.MessageId, LoggingLevel.Message);
                            HandleIncomingDownloadRequest(m);
                            break;

                        case ReportingInType.PhoneHomeRequest:
                            m_Logger.Log("HandleIncomingMessages -- ", LoggingLevel.Message);
                            HandleIncomingPhoneHomeRequest(m);
                            break;

                        case ReportingInType.CleanUpDownloadRequest:
                            m_Logger.Log("HandleIncomingMessages -- ", LoggingLevel.Message);
                            HandleCleanUpDownloadRequest(m);
                            break;

                        case ReportingInType.TelemetryAuthRequest:
                            m_Logger.Log("HandleIncomingMessages -- ", LoggingLevel.Message);
                            HandleIncomingTelemetryRequest(m);
                            break;
                    }
                }
                catch (Exception e)
                {
                    m_Logger.Log("Error on HandleIncomingMessages", LoggingLevel.Error);
                    m_Logger.LogException(e, true);
                }
            }
        }

        /// <summary>
        /// Clears the whole message queue and retry tables when asked; any other request type is
        /// refused with a warning.
        /// </summary>
        private void HandleCleanUpDownloadRequest(
            ModelMessageReportingIn message)
        {
            if (message == null)
            {
                return;
            }
            if (message.ReportingInType != ReportingInType.CleanUpDownloadRequest)
            {
                m_Logger.Log("HandleCleanUpDownloadRequest - not a clean up request", LoggingLevel.Warning);
                return;
            }
            try
            {
                m_Logger.Log("HandleCleanUpDownloadRequest Begin ", LoggingLevel.Message);
                // Both tables are emptied with a DELETE that has no condition, removing every row.
                var tableList = new List<string> { "MessagesQueue", "MessageRetry" };
                foreach (var table in tableList)
                {
                    Accessor.UpdaterDatabase.ExecuteSql(SqlCommandType.Delete,
                        "DELETE FROM " + table);
                    m_Logger.Log($"{table} purged", LoggingLevel.Message);
                }
            }
            catch (Exception e)
            {
                m_Logger.Log(e.Message, LoggingLevel.Error);
            }
        }

        /// <summary>
        /// Acknowledges the request, downloads and extracts the package, and when a manifest is
        /// present sends an UpdateRun notice with encrypted checksums; every failure marks the
        /// message for retry.
        /// </summary>
        internal virtual void HandleIncomingDownloadRequest(ModelMessageReportingIn message)
        {
            // This method can be receive from 2 places.
            // -- Updater App (when user request manual updation) via AsynchronousDuplex service class
            // -- Local Queue (When request originated from phone home results)

            if (message == null)
            { m_Logger.Log("HandleIncomingDownloadRequest - m == null", LoggingLevel.Error); return; }
            if (string.IsNullOrWhiteSpace(message.Path))
            {
                m_Logger.Log("HandleIncomingDownloadRequest - no download path for " + message.MessageId, LoggingLevel.Error);
                return;
            }
            try
            {
                // Acknowledging before downloading keeps the request from being processed twice
                // while the download runs.
                HandleIncomingAcknowledgment(message);
                // Tracked until the finally block so a shutdown during the download marks it for
                // retry.
                m_CurrentReportings.Add(message.MessageId);
                var stream = WriteFileToDisk(message.Path);

                if (stream == null)
                {
                    m_Logger.Log(string.Format("Failed to get update - {0}", message.MessageId), LoggingLevel.Warning);
                    Accessor.UpdaterDatabase.SetMessageRetry(message.MessageId);
                    return;
                }
                if (stream.Length == 0)
                {
                    m_Logger.Log(string.Format("Failed to get update - {0}", message.MessageId), LoggingLevel.Warning);
                    Accessor.UpdaterDatabase.SetMessageRetry(message.MessageId);
                    return;
                }

                //Write to disk once
                var decompressedFilepath = Path.Combine(Constants.DownloadsMainPath, Constants.DecompressedPackages, Path.GetFileNameWithoutExtension(message.Path));
                // The extraction folder is named from the download path without its extension.
                var tuple = WriteFileToPath(stream, decompressedFilepath);
                var decompressedSha256 = tuple.Item1;
                var checkSum = tuple.Item2;
                if (string.IsNullOrEmpty(decompressedSha256))
                {
                    m_Logger.Log(string.Format("Failed to get update - {0}", message.MessageId), LoggingLevel.Warning);
                    Accessor.UpdaterDatabase.SetMessageRetry(message.MessageId);
                    return;
                }

                m_Logger.Log($"HandleIncomingDownloadRequest -m.MessageId == \"{message.MessageId}\"", LoggingLevel.Message);
                ModelMessageNotification messageToSend = null;
                var manifestPath = m_Path.Combine(decompressedFilepath, Models.ManifestFiles.Constants.Manifest);
                IEncryptionUtilities encryptionUtilities = new EncryptionUtilities();
                string encryptionError = null;
                // Without a manifest in the package no notice is built and the method returns
                // without sending anything.
                if (m_File.Exists(manifestPath))
                {
                    var manifestModel = new ModelManifestDefinition();
                    m_Logger.Log("OpenManifest -> " + decompressedFilepath, LoggingLevel.Message);
                    manifestModel.OpenManifest(m_Path.Combine(decompressedFilepath, Models.ManifestFiles.Constants.Manifest));

                    // Create this notification
                    messageToSend = new ModelMessageNotification
                    {
                        MessageId = manifestModel.ManifestId,
                        MessageType = MessageType.UpdateRun,
                        MessageContent = string.IsNullOrEmpty(message.MessageContent)
                        ? Models.ManifestFiles.Constants.NothingFoundNotificationMessage
                        : message.MessageContent,
                        Path = m_Path.GetFullPath(decompressedFilepath),
                        MessageProduct = message.MessageProduct,
                        MaximumPostponeCount = message.MaximumPostponeCount
                    };
                    messageToSend.PackageChecksum = encryptionUtilities.EncryptStringWithPassPhraseAes256(decompressedSha256, Resources.UpdaterGuid, out encryptionError);
                    messageToSend.ExecutorChecksum = string.IsNullOrEmpty(checkSum) ? string.Empty : encryptionUtilities.EncryptStringWithPassPhraseAes256(checkSum, Resources.UpdaterGuid, out encryptionError);
                }

                // Reached as null only when the manifest was missing.
                if (messageToSend == null)
                {
                    return;
                }
                SendMessage(messageToSend);
            }
            catch (Exception e)
            {
                m_Logger.Log(e.Message, LoggingLevel.Error);
                m_Logger.Log("ISSUE" + message.MessageId, LoggingLevel.Error);
                Accessor.UpdaterDatabase.SetMessageRetry(message.MessageId);
            }
            finally
            {
                // Runs on every exit path, including early returns, so the id never stays listed
                // as in progress.
                m_CurrentReportings.RemoveAll(s => s == message.MessageId);
            }
        }

        /// <summary>
        /// Postpone and retry requests re-log a notice with just the message id instead of
        /// acknowledging it; every other type acknowledges.
        /// </summary>
        internal virtual void HandleIncomingAcknowledgment(ModelMessageReportingIn message)
        {
            if (message == null)
            {
                return;
            }

            if (message.ReportingInType == ReportingInType.RetryRequest || message.ReportingInType == ReportingInType.PostponeRequest)
            {
                Accessor.UpdaterDatabase.LogMessage(new ModelMessageNotification() { MessageId = message.MessageId });
                return;
            }
            Accessor.UpdaterDatabase.AcknowledgeMessage(message.MessageId);
        }

        // Commands
        internal virtual void HandleIncomingTelemetryRequest(ModelMessageReportingIn message)
        {
            if (message == null)
            {
                return;
            }
            string decryptionError = null;
            var encryptionUtilities = global::Common.Utilities.Ioc.Container.Get<global::Common.Utilities.IEncryptionUtilities>();
            // The payload is AES-256 encrypted with the updater GUID resource as the pass phrase;
            // a blank result ends the request with an error.
            var plaintext = encryptionUtilities.DecryptStringAes256(message.Payload, Resources.UpdaterGuid, out decryptionError);
            if (string.IsNullOrWhiteSpace(plaintext))
            {
                m_Logger.Log("HandleIncomingTelemetryRequest -- payload could not be read", LoggingLevel.Error);
                return;
            }
            // The JSON is expected to already contain the additional_attributes.what list that the
            // machine entry is appended to.
            var telemetrydata = JsonConvert.DeserializeObject<ModelElkData>(plaintext);
            var machineInfo = global::Common.Utilities.Ioc.Container.Get<IMachineInfo>("FirstEngagementMachineInfo");
            // Adds one labelled entry carrying the data from the first engagement machine info
            // before sending.
            telemetrydata.additional_attributes.what.Add(new ModelElkData.LogValue { label = Resources.MacAddress, value = machineInfo.GetData() });
            HandleSendTelemetry(telemetrydata);
        }

        internal virtual void HandleSendTelemetry(ModelElkData elkData)
        {
            // Outcome is only logged; a failed send is not retried.
            if (global::Common.Utilities.Ioc.Container.Get<ITelemetry>().SendSystemTelemetry(elkData))
            {
                m_Logger.Log("HandleSendTelemetry -- ", LoggingLevel.Message);
            }
            else
            {
                m_Logger.Log("Failed to send telemetry To GTMCloud", LoggingLevel.Warning);
            }
        }

        /// <summary>
        /// Decrypts an XML product description and phones home for that single product when it is
        /// new or its version changed.
        /// </summary>
        private void HandleIncomingPhoneHomeRequest(
            ModelMessageReportingIn message)
        {
            if (message == null)
            {
                return;
            }

            string plaintext;
            string decryptionError = null;
            // The encryption helper is disposed once the payload is decrypted.
            using (var encryptionUtilities = new EncryptionUtilities())
            {
                plaintext = encryptionUtilities.DecryptStringAes256(message.Payload, Resources.UpdaterGuid, out decryptionError);
            }
            if (string.IsNullOrWhiteSpace(plaintext))
            {
                m_Logger.Log("HandleIncomingPhoneHomeRequest -- payload could not be read", LoggingLevel.Error);
                return;
            }
            // The decrypted XML becomes the phone home model; SendSingleEnvironment returns early
            // when the result is null.
            var phonehomedata = Accessor.XmlUtilities.DeseralizeXmlToModel<ModelPhoneHomeData>(plaintext);
            SendSingleEnvironment(phonehomedata);
        }

        #endregion
    }

}
