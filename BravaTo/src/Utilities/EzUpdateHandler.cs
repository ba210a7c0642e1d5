/*
 * Pulls update messages from a queue, picks one package to install, and schedules that install for
 * the time the update calculator gives; when the time comes it downloads, checks and runs the
 * package. CheckForAndHandleMessages reads a batch and passes it to HandleEzUpdateMessages, which
 * stores the chosen message in _messageToInstall and arms a one-shot timer. The timer's Elapsed
 * handler hands that stored message to InstallPackage. InstallPackage runs a chain of signature,
 * size and hash checks and stops at the first failure by throwing, which its own catch logs.
 * StopTimer cancels any pending run and re-arms the one-time tray notice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using Common.Utilities;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.IocClasses;
using Common.Utilities.Logging;
using Common.Utilities.PhoneHome;
using Common.Utilities.PhoneHome.Models;
using Common.Data.Security;
using BravaTo.Models;
using IPackageServices = BravaTo.Utilities.IPackageServices;
using Timer = System.Timers.Timer;

namespace BravaTo.Utilities
{
    internal class EzUpdateHandler : IEzUpdateHandler
    {
        private readonly IPackageApi _packageApi;
        private readonly ISignatureVerify _signatureVerify;
        private readonly IMessagingUtilities _messageQueue;
        private readonly ILogger _logger;
        private readonly IFile _file;
        private readonly IPath _path;
        private readonly IDirectory _dir;
        private readonly ICabFileHelper _cabFileHelper;
        private readonly IHashHelper _hashHelper;
        private readonly IPackageServices _packageInstaller;
        private readonly IAuthenticodeHelper _authenticodeHelper;
        private readonly ITokenVault _tokenVault;
        private readonly IAutoUpdateCalculateHelper _updaterCalculateHelper;
        private readonly ITrayAppMessage _trayAppMessage;
        /// <summary>
        /// Written by HandleEzUpdateMessages and read by the timer callback, so a later batch
        /// replaces the message that a pending run will install.
        /// </summary>
        private ModelEzUpdateMessage _messageToInstall;
        /// <summary>
        /// One-shot timer: it has no interval until a message is scheduled, and each new schedule
        /// restarts it.
        /// </summary>
        private Timer _runUpdateTimer;
        private string _messageToDisplay;
        /// <summary>
        /// Limits the tray notice to one per schedule; only StopTimer clears it, so rescheduling
        /// from later batches updates the log but not the tray.
        /// </summary>
        private bool _messageDisplayed;


        /// <summary>
        /// Resolves every collaborator from the container, looking up the queue and the logger by
        /// name and the rest by type. The timer's handler is attached here, but the timer is not
        /// started.
        /// </summary>
        public EzUpdateHandler()
        {
            _messageQueue = Container.Get<IMessagingUtilities>("OeuInstallQueue");
            _logger = Container.Get<ILogger>("LoggerForOEUInstallService");
            _file = Container.Get<IFile>(null);
            _path = Container.Get<IPath>(null);
            _dir = Container.Get<IDirectory>(null);
            _packageApi = Container.Get<IPackageApi>(null);
            _signatureVerify = Container.Get<ISignatureVerify>(null);
            _cabFileHelper = Container.Get<ICabFileHelper>(null);
            _hashHelper = Container.Get<IHashHelper>(null);
            _packageInstaller = Container.Get<IPackageServices>(null);
            _authenticodeHelper = Container.Get<IAuthenticodeHelper>(null);
            _tokenVault = Container.Get<ITokenVault>(null);
            _updaterCalculateHelper = Container.Get<IAutoUpdateCalculateHelper>(null);
            _runUpdateTimer = new Timer();
            _trayAppMessage = Container.Get<ITrayAppMessage>(null);
            _runUpdateTimer.Elapsed += RunUpdateTimerElapsed;
        }
        public void CheckForAndHandleMessages()
        {
            // Any exception from reading or handling the batch is logged and swallowed, so the
            // polling caller keeps running.
            try
            {
                System.Collections.Generic.List<ModelMessageBase> messages = _messageQueue.GetMessages(100);

                // A null or empty batch does nothing and leaves any schedule already set in place.
                if (messages != null && messages.Count > 0)
                {
                    _logger.Log($"Installer Service Using Token Set Version: {_tokenVault.GetTokenSetVersion()}");
                    _logger.Log($"Messages Obtained - Count: {messages.Count}");
                    HandleEzUpdateMessages(messages);
                    _logger.Log($"Messages Completed - Count: {messages.Count}");
                }
            }
            catch (Exception ex)
            {
                _logger.Log("Error checking for messages in the EzUpdate queue");
                _logger.LogException(ex);
            }
        }

        /// <summary>
        /// Reduces a batch to one message to install. Only the first message per package is kept,
        /// then the one with the highest MessageId is picked. Example: (package A, id 5), (package
        /// B, id 7), (package A, id 9) keeps A/5 and B/7, then picks B/7.
        /// </summary>
        private void HandleEzUpdateMessages(IEnumerable<ModelMessageBase> messages)
        {
            _logger.Log($"Messages Received - Count: {messages.Count()}");

            var pushes = new List<ModelEzUpdateMessage>();

            foreach (var message in messages)
            {
                var currentMessage = message as ModelEzUpdateMessage;

                // Items that are not update messages are logged as errors and skipped rather than
                // failing the batch.
                if (currentMessage == null)
                {
                    _logger.Log("Error in message queue", LoggingLevel.Error);
                    continue;
                }

                _logger.Log($"EzUpdate Install Type : {currentMessage.InstallType}");
                _logger.Log($"EzUpdate Package Id : {currentMessage.PackageId}");
                _logger.Log($"EzUpdate Message Id : {currentMessage.MessageId}");

                // The first message seen for each PackageId wins; later ones for the same package
                // are dropped even when their MessageId is higher.
                if (pushes.All(e => e.PackageId != currentMessage.PackageId))
                {
                    pushes.Add(currentMessage);
                }

            }

            _logger.Log($"Pushes Received - Count: {pushes.Count()}");

            var messageToInstall = pushes
                .Select(m => m)
                .OrderByDescending(e => e.MessageId)
                .FirstOrDefault();

            // With no valid message, the existing schedule and stored message stay as they were.
            if (messageToInstall != null)
            {
                _messageToInstall = messageToInstall;
                
                // Stopping first and setting AutoReset to false makes the timer fire once at the
                // new time, replacing any earlier schedule.
                _runUpdateTimer.Stop();
                _runUpdateTimer.AutoReset = false;
                // Milliseconds from now until the calculated start time; for example, now 01:00
                // and start 02:00 gives 3,600,000.
                _runUpdateTimer.Interval = (_updaterCalculateHelper.StartTimeForUpdate - DateTime.Now).TotalMilliseconds;
                _runUpdateTimer.Enabled = true;
                _runUpdateTimer.Start();

                _logger.Log($"Schedule:");
                _logger.Log($"Selected Package Install Type : {messageToInstall.InstallType}");
                _logger.Log($"Selected Package Id : {messageToInstall.PackageId}");
                _logger.Log($"Selected Package Message Id : {messageToInstall.MessageId}");

                // With "h:mm tt" a 2 AM start reads like "2:00 AM"; the AM/PM text follows the
                // current culture.
                _messageToDisplay = $"An update is available and scheduled to be run on {_updaterCalculateHelper.StartTimeForUpdate.DayOfWeek} at {_updaterCalculateHelper.StartTimeForUpdate.ToString("h:mm tt")}.";

                _logger.Log($"{_messageToDisplay}");
              
                if (_messageDisplayed == false)
                {
                    _trayAppMessage.SendMessageToTrayApp(_messageToDisplay);
                    _messageDisplayed = true;
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the one-shot timer fires and installs whatever message
        /// was stored last.
        /// </summary>
        private void RunUpdateTimerElapsed(object sender, ElapsedEventArgs e)
        {
            InstallPackage(_messageToInstall);
        }

        /// <summary>
        /// Each check throws on failure, so a step runs only after every earlier one has passed.
        /// The catch below logs the error instead of rethrowing, and nothing is installed in that
        /// case. A null message does nothing beyond stopping the timer.
        /// </summary>
        private void InstallPackage(ModelEzUpdateMessage messageToInstall)
        {
            try
            {
                // Clears the schedule and the tray flag before the work, so the next batch that
                // chooses a package shows a fresh notice.
                StopTimer();

                if (messageToInstall != null)
                {
                    var packageDetails = _packageApi.GetPackageMetaData(messageToInstall.PackageId);

                    // Verification

                    _logger.Log("Verifying Data");

                    // The metadata is checked before its href, size and filename are used by the
                    // steps below.
                    var metadataSignatureValid = _signatureVerify.VerifyMetaDataSignature(packageDetails);

                    if (metadataSignatureValid == false)
                    {
                        _logger.Log("Meta Data signature verification failed.", LoggingLevel.Error);
                        throw new Exception("Meta Data signature verification failed.");
                    }

                    // Download Package

                    _logger.Log("Downloading File Data");

                    var uri = new Uri(packageDetails.package.href);
                    var fileName = _packageApi.DownloadPackage(uri);

                    if (string.IsNullOrEmpty(fileName))
                    {
                        _logger.Log("Error downloading package.", LoggingLevel.Error);
                        throw new Exception("Error downloading package.");
                    }

                    // Verify File Matches Expected Size

                    _logger.Log("Verifying File Size");

                    // The file-info object is built through the container, passing the downloaded
                    // path as the "fileName" constructor parameter.
                    var containerConstructorParametersForFile = Container.Get<IConstructorParameters>(null);
                    containerConstructorParametersForFile.Parameters.Add("fileName", fileName);
                    var file = Container.Get<IFileInfo>(containerConstructorParametersForFile);

                    // The downloaded length must exactly equal the size in the verified metadata.
                    if (packageDetails.package.size != file.Length)
                    {
                        _logger.Log("Downloaded Cab File Size Mismatch.", LoggingLevel.Error);
                        throw new Exception("Downloaded Cab File Size Mismatch");
                    }

                    // Verify Download File Signature

                    _logger.Log("Verifying File Authenticode Signature");

                    var downloadedFileIsSigned = _authenticodeHelper.CheckFileForAuthenticode(fileName);

                    if (downloadedFileIsSigned == false)
                    {
                        _logger.Log("Downloaded cab file failed authenticode verification.", LoggingLevel.Error);
                        throw new Exception("Downloaded cab file failed authenticode verification");
                    }

                    // Get Temp Directory

                    var packageDir = _path.Combine(_path.GetTempPath(), _path.GetRandomFileName());
                    _logger.Log($"Checking Directory: {packageDir}");

                    // A random name that already exists gets one retry; a second clash aborts the
                    // install.
                    if (_dir.Exists(packageDir))
                    {
                        packageDir = _path.Combine(_path.GetTempPath(), _path.GetRandomFileName());

                        if (_dir.Exists(packageDir))
                            throw new Exception("Cannot Create Temporary Directory");
                    }
                    else
                    {
                        _logger.Log("Checking Directory - Not Found - Skip");
                    }

                    _dir.CreateDirectory(packageDir);

                    _logger.Log($"Using Directory: {packageDir}");

                    // Unpack Package

                    _logger.Log("Extracting Cab File");

                    if (_cabFileHelper.UnPack(fileName, packageDir) == false)
                    {
                        _logger.Log("Error extracting cab file", LoggingLevel.Error);
                        throw new Exception("Error extracting cab file");
                    }

                    // Verify Package Files

                    _logger.Log("Verifying Content Authenticode Signature");
                    // check executable file
                    var filesAreSigned = _authenticodeHelper.CheckFileForAuthenticode(_path.Combine(packageDir, packageDetails.package.filename));

                    // A package whose filename is exactly "msiexec" passes this step even when the
                    // check returns false.
                    if (filesAreSigned == false && packageDetails.package.filename != "msiexec")
                    {
                        _logger.Log("Downloaded executable file failed authenticode verification.", LoggingLevel.Error);
                        throw new Exception("Downloaded executable file failed authenticode verification");
                    }

                    _logger.Log("Verifying Signature Match");

                    // Signature.dat must be present in the unpacked folder; HashHelper leaves it
                    // out of the folder hash.
                    var signatureFileLocation = _path.Combine(packageDir, "Signature.dat");
                    var sig = _file.ReadAllBytes(signatureFileLocation);
                    var contentSignatureMatches =
                        _signatureVerify.VerifyContentSignatureMatchesDatFile(packageDetails, sig);

                    if (contentSignatureMatches == false)
                    {
                        _logger.Log("Signature match verification failed.", LoggingLevel.Error);
                        throw new Exception("Signature match verification failed.");
                    }

                    // Hash Package Files

                    _logger.Log("Compute Integrity Signature..");

                    // Produces a JSON list of per-file MD5, SHA-512 and SHA3-512 hashes, which the
                    // next step checks against the metadata.
                    var hashOfFolder = _hashHelper.CalculateFolderHashes(packageDir);

                    _logger.Log("Computed Integrity Signature");

                    // Verification

                    _logger.Log("Verify Integrity Signature");

                    var contentSignatureMatchesHash =
                        _signatureVerify.VerifyPackageContentSignature(packageDetails, hashOfFolder);

                    if (contentSignatureMatchesHash == false)
                    {
                        _logger.Log("Content Signature verification failed", LoggingLevel.Error);
                        throw new Exception("Content Signature verification failed");
                    }

                    _logger.Log("Get Installation Commands");

                    // The arguments come from the metadata for the stored message's InstallType.
                    var argumentsToInstall = packageDetails.GetInstallCommand(_messageToInstall.InstallType);

                    // Install Package

                    _logger.Log($"Run Package");
                    _logger.Log($"Run Package - FileName {packageDetails.package.filename}");
                    _logger.Log($"Run Package - Arguments {argumentsToInstall}");
                    _logger.Log($"Run Package - WorkingDir {packageDir}");

                    // The returned value is logged as the process id.
                    var resultPackageRun =
                        _packageInstaller.RunPackage(packageDetails.package.filename, argumentsToInstall, packageDir);

                    _logger.Log($"Run Package - Process Started - PID : {resultPackageRun}");
                    
                }
            }
            catch (Exception ex)
            {
                _logger.Log("Error checking for messages in the EzUpdate queue");
                _logger.LogException(ex);
            }
        }

        /// <summary>
        /// Called at the start of each install; it cancels a pending run and lets the next schedule
        /// show the tray notice again.
        /// </summary>
        public void StopTimer()
        {
            _runUpdateTimer.Stop();
            _runUpdateTimer.Enabled = false;
            _messageDisplayed = false;
        }
    }
}
