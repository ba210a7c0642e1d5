/*
 * Reads an update zip's UpdateManifest.xml, exposes its version and progress settings, extracts
 * the updater program and its libraries from the zip, and runs the manifest's install steps in
 * order. LoadUpdateFile must run first, since the other methods use the zip name and manifest it
 * stores. Failures are sent to the optional log delegate and returned as false rather than thrown.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.IO.Compression;
using System.Threading;
using VelraLio.Updater.UpdateActions;
using VelraLio.Updater.Utility;
using Common.Utilities.Utilities;

#endregion

namespace VelraLio.Updater
{


    public class UpdateHelper
    {
        public delegate void GenericLog(string message);

        /// <summary>
        /// Copied from the manifest; when true, each progress message is followed by a one-second
        /// pause.
        /// </summary>
        public bool ShowProgress;
        /// <summary>
        /// Set by LoadUpdateFile to the progress updater or the simple updater, according to
        /// ShowProgress.
        /// </summary>
        public string UpdaterExecutableName = "UpdaterProcessSimple.exe";
        public string VersionInfoUpgrade = string.Empty;
        public string VersionInfoCurrent = string.Empty;
        public bool UpdateVersionConfig;

        public const string SimpleUpdaterExecutableName = "UpdaterProcessSimple.exe";

        public const string ProgressUpdaterExecutableName = "UpdaterProcess.exe";

        private const string UpdaterLibraryName = "UpdaterLib.dll";
        private const string UpdaterSupportLibraryName = "Common.Utilities.dll";

        private string _updateMainfestString;

        private UpdateManifest _updateManifest;

        private string _updateFileName;
        private GenericLog _log;

        /// <summary>
        /// Reads the manifest into memory and copies its settings into the public fields. A missing
        /// manifest entry, or XML that does not deserialize, ends in an exception and returns
        /// false. The log is only set by PerformUpdate, so before that call the message is not
        /// logged.
        /// </summary>
        public bool LoadUpdateFile(string zipFilename)
        {
            try
            {
                _updateFileName = zipFilename;
                var memoryStream = new MemoryStream();
                //Get Manifest
                using (var archive = ZipFile.OpenRead(_updateFileName))
                {
                    var file = archive.GetEntry("UpdateManifest.xml").Open();

                    // Copy the decompression stream 
                    // into the output file.
                    file.CopyTo(memoryStream);

                    // Rewound so the reader starts at the copied bytes instead of at the end.
                    memoryStream.Seek(0, SeekOrigin.Begin);

                    using (StreamReader reader = new StreamReader(memoryStream))
                    {
                        _updateMainfestString = reader.ReadToEnd();
                    }
                }

                _updateManifest =
                    (UpdateManifest) UpdateXmlHelper.ReadFromXmlString(_updateMainfestString, typeof (UpdateManifest));

                ShowProgress = _updateManifest.ShowProgress;
                VersionInfoCurrent = _updateManifest.VersionInfoCurrent;
                VersionInfoUpgrade = _updateManifest.VersionInfoUpgrade;
                UpdateVersionConfig = _updateManifest.UpdateVersionConfig;

                UpdaterExecutableName = _updateManifest.ShowProgress
                    ? ProgressUpdaterExecutableName
                    : SimpleUpdaterExecutableName;
            }
            catch (Exception e)
            {
                ReportProgress(e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Keeps the log for later messages and returns false if any step throws; steps that
        /// already ran are not undone.
        /// </summary>
        public bool PerformUpdate(GenericLog log)
        {
            _log = log;
            try
            {
                ReportProgress("Starting Update");
                PerformUpdateActions();
            }
            catch (Exception e)
            {
                ReportProgress(e.Message);
                return false;
            }
            return true;
        }

        private void PerformUpdateActions()
        {
            try
            {
                // Steps run by ascending Order, and OrderBy is stable, so orders 2, 1, 2 run the 1
                // first and then both 2s in manifest order.
                List<UpdateManifest.InstallStep> updateSteps =
                    _updateManifest.UpgradeInstructions.OrderBy(step => step.Order).ToList();
                ReportProgress("Loading Update Actions");
                var steps = updateSteps.Count;
                var currentStep = 1;
                foreach (var installStep in updateSteps)
                {
                    ReportProgress("Performing Action " + currentStep + " out of " + steps + "\n" + installStep.Action);
                    installStep.Action.DoAction();
                    currentStep++;
                }
                ReportProgress("Completed Update Actions");
            }
            catch (Exception e)
            {
                ReportProgress(e.Message);
                // Rethrown, so PerformUpdate reports the message a second time and returns false.
                throw;
            }
        }

        private void ReportProgress(string message)
        {
            if (_log != null)
                _log(message);
            if (ShowProgress)
                Thread.Sleep(1000);
        }

        /// <summary>
        /// Extracts the simple and progress updaters when they are present, then the updater
        /// library and Common.Utilities.dll, which must exist; a missing library throws and returns
        /// false. Existing files are overwritten, and the folder is created if needed.
        /// </summary>
        public bool ExtractUpdaterFromZip(string destinationFolder)
        {
            try
            {
                if (!Directory.Exists(destinationFolder))
                {
                    Directory.CreateDirectory(destinationFolder);
                }

                using (var archive = ZipFile.OpenRead(_updateFileName))
                {
                    var simpleExecutableZipEntry = archive.GetEntry(SimpleUpdaterExecutableName);
                    if (simpleExecutableZipEntry != null)
                        simpleExecutableZipEntry.ExtractToFile(Path.Combine(destinationFolder, simpleExecutableZipEntry.Name), true);

                    var progressExecutableZipEntry = archive.GetEntry(ProgressUpdaterExecutableName);
                    if (progressExecutableZipEntry != null)
                        progressExecutableZipEntry.ExtractToFile(Path.Combine(destinationFolder, progressExecutableZipEntry.Name), true);

                    archive.GetEntry(UpdaterLibraryName).ExtractToFile(Path.Combine(destinationFolder, UpdaterLibraryName), true);
                    archive.GetEntry(UpdaterSupportLibraryName).ExtractToFile(Path.Combine(destinationFolder, UpdaterSupportLibraryName), true);
                }
            }
            catch (Exception e)
            {
                ReportProgress(e.Message);
                return false;
            }
            return true;
        }

    }
}
