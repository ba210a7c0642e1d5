/*
 * Looks up firmware update details for a named PIN pad device in the UpdatePath.xml document,
 * checks and unpacks the downloaded update archive, runs its manifest steps, and shows the update
 * prompts. The constructor loads the update path once. Each per-device getter goes through
 * SelectDevice, and the firmware getters also go through SelectLatestFirmware, which picks the
 * highest version as ranked by CompareVersions. The static prompt methods share one prompt count
 * and next-prompt time in user settings, so the optional and required prompts follow the same
 * schedule. ExtractUpdateFile has to run before PerformPreUpdateSteps, because the manifest is
 * read from the extracted folder.
 */
using System;
using System.Linq;
using System.IO;
using System.IO.Compression;
using VelraLio.Hardware.PinPad.Devices;
using VelraLio.Hardware.PinPad.Resources;
using VelraLio.Updater;

namespace VelraLio.Hardware.PinPad.Helper
{
    internal class DeviceUpdateHelper
    {
        /// <summary>
        /// Loaded once in the constructor; a change to the XML on disk is not seen until a new
        /// helper is created.
        /// </summary>
        private readonly DeviceUpdatePath _updatePath;

        #region Prompting Constants

        /// <summary>
        /// Six postponements are allowed before the long delay starts; also the starting count when
        /// nothing is stored.
        /// </summary>
        private const int NumberOfPrompts = 6;
        private const int NumberOfDaysToDelay = 28;
        private const int NumberOfHoursToDelay = 24;

        #endregion

        #region Constructors

        public DeviceUpdateHelper()
        {
            // The path from DeviceUpdatePath.GetFileName resolves to the same file as
            // GetFullPathToUpdatePathDocument, because that method turns the backslashes in its
            // subfolder into the platform separator.
            _updatePath = (DeviceUpdatePath) new Common.Utilities.Utilities.XmlUtilities().ReadFromXml(DeviceUpdatePath.GetFileName(), typeof (DeviceUpdatePath));
        }

        #endregion

        #region Public Methods

		public string GetDeviceUpdateMainFolder()
        {
            return Path.Combine(Common.Utilities.Utilities.CrossPlatformUtilities.GetCommonApplicationFolder(), "XpressLink2", "PinPadDevice");
        }

        private DeviceUpdatePath.DeviceUpdateModel SelectDevice(string deviceName)
        {
            // Matches the device name exactly and case-sensitively. An unknown name gives null,
            // and every public getter below reads a member of that result.
            return _updatePath.UpdatePathList.FirstOrDefault(d => d.DeviceName == deviceName);
        }

        public string GetMinimumFirmwareVersion(string deviceName)
        {
            return SelectDevice(deviceName).MinimumFirmwareVersion;
        }

        public string GetLatestFirmwareVersion(string deviceName)
        {
            // The aggregate is seeded with null and skips null versions, so an empty list gives
            // null. A version replaces the current best only when it compares strictly greater, so
            // equal versions keep the first one. For example, "1.9", "1.10", "1.10.0" gives
            // "1.10".
            return SelectDevice(deviceName).SupportedFirmwareList.Select(d => d.Version)
                .Aggregate((string)null, (best, v) => v != null && (best == null || CompareVersions(v, best) > 0) ? v : best);
        }

        /// <summary>
        /// Compares dot-separated version strings part by part and returns the sign of the first
        /// difference.
        /// </summary>
        private static int CompareVersions(string x, string y)
        {
            var xs = x.Split('.');
            var ys = y.Split('.');
            for (var i = 0; i < Math.Max(xs.Length, ys.Length); i++)
            {
                // A missing part counts as "0", so "1.2" and "1.2.0" compare equal.
                var xp = i < xs.Length ? xs[i] : "0";
                var yp = i < ys.Length ? ys[i] : "0";
                long xn, yn;
                // Numeric parts compare as numbers, so "10" is greater than "9". If either part is
                // not a number, the pair falls back to ordinal string order, so "2a" is less than
                // "2b".
                var c = long.TryParse(xp, out xn) && long.TryParse(yp, out yn) ? xn.CompareTo(yn) : string.CompareOrdinal(xp, yp);
                if (c != 0)
                    return c;
            }
            return 0;
        }

        private DeviceUpdatePath.DeviceFirmwareModel SelectLatestFirmware(string deviceName)
        {
            // Picks the first entry whose Version string equals the latest version exactly. If a
            // tie was decided by CompareVersions, as with "1.10" and "1.10.0", only the string
            // that won the aggregate is matched.
            return SelectDevice(deviceName).SupportedFirmwareList.FirstOrDefault(f => f.Version == GetLatestFirmwareVersion(deviceName));
        }

        public string GetSourceUrl(string deviceName)
        {
            return SelectLatestFirmware(deviceName).SourceUrl;
        }

        public string GetSourceCrc32Hash(string deviceName)
        {
            return SelectLatestFirmware(deviceName).Crc32Hash;
        }

        public string GetDeviceCrc32Hash(string deviceName)
        {
            // Returns the firmware hash, not the archive hash that GetSourceCrc32Hash returns.
            return SelectLatestFirmware(deviceName).FirmwareCrc32Hash;
        }

        public string GetDestinationFolder(string deviceName)
        {
            return SelectLatestFirmware(deviceName).DestinationFolder;
        }

        public string GetFirmwareFileName(string deviceName)
        {
            return SelectLatestFirmware(deviceName).FileName;
        }
		
        public string GetZipFileFullPath(string deviceName)
        {
            // The downloaded archive sits inside the same folder that ExtractUpdateFile extracts
            // into.
            return Path.Combine(GetDeviceUpdateMainFolder(), GetDestinationFolder(deviceName), GetFirmwareFileName(deviceName));
        }

        public string GetPathToDeviceFirmware(string deviceName)
        {
            return SelectLatestFirmware(deviceName).PathToDeviceFirmware;
        }

        public string GetFullPathToDeviceFirmware(string deviceName)
        {
            // Points to the firmware inside the extracted archive, relative to its destination
            // folder.
            return Path.Combine(GetDeviceUpdateMainFolder(), GetDestinationFolder(deviceName), GetPathToDeviceFirmware(deviceName));
        }

        public string GetFullPathToUpdatePathDocument()
        {
            return Path.Combine(GetDeviceUpdateMainFolder(), "UpdatePath.xml");
        }

        public static CrossPlatformDialogResults GenericOptionalPrompt()
        {
            return Common.Utilities.Utilities.CrossPlatformUtilities.Utility.GenerateMessageBox("An update is available for your device." + "\n" + "The update process will take between 5 to 15 minutes to complete." + "\n" + "Select Yes to apply the device update." + "\n" + "Select No to postpone the update and continue." + "\n", "Update Device", CrossPlatformMessageBoxIcon.Question, CrossPlatformMessageBoxButtons.YesNo);
        }

        public static CrossPlatformDialogResults DelayedRequiredPrompt(bool emvSupported)
        {
            // Both delayed prompts read the same stored time, so a prompt shown by either one
            // postpones the other.
            var nextPromptTime = GetCurrentNextPromptTime();
            if (nextPromptTime >= DateTime.Now)
            {
                // Returns Ignore while the scheduled time is still in the future. Nothing is shown
                // and the schedule is left unchanged.
                return CrossPlatformDialogResults.Ignore;
            }

            var result = PromptForRequiredUpdate(emvSupported);
            // The schedule moves forward whether the user answers Yes or No.
            UpdateNextPromptSettings();
            return result;
        }

        /// <summary>
        /// Shows the prompt right away. It neither checks nor changes the stored schedule.
        /// </summary>
        public static CrossPlatformDialogResults PromptForRequiredUpdate(bool emvSupported)
        {
            var emvString = "";
            if (emvSupported)
                emvString = "EMV ";
            return Common.Utilities.Utilities.CrossPlatformUtilities.Utility.GenerateMessageBox("A device update is necessary to enable this device for " + emvString + "processing." + "\n" + "The update process will take between 5 to 15 minutes to complete." + "\n" + "Select Yes to apply the device update." + "\n" + "Click No to cancel." + "\n", "Update Device", CrossPlatformMessageBoxIcon.Warning, CrossPlatformMessageBoxButtons.YesNo);
        }

        public static CrossPlatformDialogResults DelayedOptionalPrompt()
        {
            var promptCount = GetCurrentPromptCount();
            var nextPromptTime = GetCurrentNextPromptTime();
            if (nextPromptTime >= DateTime.Now)
            {
                return CrossPlatformDialogResults.Ignore;
            }

            // The remaining count shown is the stored value before UpdateNextPromptSettings
            // decrements it.
            var result = Common.Utilities.Utilities.CrossPlatformUtilities.Utility.GenerateMessageBox("An update is available for your device." + "\n" + "The update process will take between 5 to 15 minutes to complete." + "\n" + "The update may be applied from the device setup from client configuration." + "\n"
                + "Select Yes to apply the device update." + "\n" + "Select No to postpone for " + NumberOfHoursToDelay + " hours. The update process may be postponed " + promptCount + " more times." + "\n", "Update Device", CrossPlatformMessageBoxIcon.Question, CrossPlatformMessageBoxButtons.YesNo);
            UpdateNextPromptSettings();
            return result;
        }

        /// <summary>
        /// Decrements the stored count and sets the next prompt time. From a fresh state the count
        /// goes 6 to 5 and the next prompt is 24 hours away. The sixth call brings the count to 0,
        /// which stores 6 again and waits 28 days.
        /// </summary>
        public static void UpdateNextPromptSettings()
        {
            var promptCount = GetCurrentPromptCount();
            promptCount--;
            DateTime nextPromptTime;
            if (promptCount == 0)
            {
                promptCount = NumberOfPrompts;
                nextPromptTime = DateTime.Now.AddDays(NumberOfDaysToDelay);
            }
            else
            {
                nextPromptTime = DateTime.Now.AddHours(NumberOfHoursToDelay);
            }
            SavePromptSettings(promptCount, nextPromptTime);
        }

        private static int GetCurrentPromptCount()
        {
            int promptCount;
            if (!int.TryParse(Common.Utilities.Settings.SettingsAccess.Settings.Read("Software\\PIN Pad Device\\DeviceUpdate\\PromptCount", Common.Utilities.Settings.SettingScope.User), out promptCount))
            {
                // A missing or non-numeric setting starts the count at the full six prompts.
                promptCount = NumberOfPrompts;
            }
            return promptCount;
        }

        private static DateTime GetCurrentNextPromptTime()
        {
            DateTime nextPromptTime;
            if (!DateTime.TryParse(Common.Utilities.Settings.SettingsAccess.Settings.Read("Software\\PIN Pad Device\\DeviceUpdate\\NextPrompt", Common.Utilities.Settings.SettingScope.User), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out nextPromptTime))
            {
                // A missing or unparseable time becomes yesterday, so the first check finds a
                // prompt already due.
                nextPromptTime = DateTime.Now.AddDays(-1);
            }
            return nextPromptTime;
        }

        private static void SavePromptSettings(int count, DateTime nextPromptTime)
        {
            // Both values are written with the invariant culture, which matches the invariant
            // parsing in GetCurrentNextPromptTime.
            Common.Utilities.Settings.SettingsAccess.Settings.Write("Software\\PIN Pad Device\\DeviceUpdate\\PromptCount", count.ToString(System.Globalization.CultureInfo.InvariantCulture), Common.Utilities.Settings.SettingScope.User, "string");
            Common.Utilities.Settings.SettingsAccess.Settings.Write("Software\\PIN Pad Device\\DeviceUpdate\\NextPrompt", nextPromptTime.ToString(System.Globalization.CultureInfo.InvariantCulture), Common.Utilities.Settings.SettingScope.User, "string");
        }

        public static void DisplayResults(bool success, string errorMessage = "")
        {
            if (success)
            {
                Common.Utilities.Utilities.CrossPlatformUtilities.Utility.GenerateMessageBox("Successfully loaded update to device.", "Device Update", CrossPlatformMessageBoxIcon.Question, CrossPlatformMessageBoxButtons.Ok);
            }
            else
            {
                // The caller's error text is appended after the fixed failure message.
                Common.Utilities.Utilities.CrossPlatformUtilities.Utility.GenerateMessageBox("Failed to load update to device:  " + errorMessage, "Device Update", CrossPlatformMessageBoxIcon.Question, CrossPlatformMessageBoxButtons.Ok);
            }
        }

        public ResponseCodes ExtractUpdateFile(string deviceName)
        {
            Utility.Log.LogMessage("Extracting Files");

            try
            {
                var zipFullPath = GetZipFileFullPath(deviceName);
                var extractPath = Path.Combine(GetDeviceUpdateMainFolder(), GetDestinationFolder(deviceName));
                // The stored archive hash is parsed as a decimal unsigned integer. A malformed
                // value throws, and the catch below turns that into Failure.
                var crc32 = uint.Parse(GetSourceCrc32Hash(deviceName));

                // The archive is read into memory before the folder is deleted. The archive lives
                // inside extractPath, so deleting the folder removes the archive file too.
                var file = File.ReadAllBytes(zipFullPath);

                if (Utility.ComputeCrc32(file) != crc32)
                {
                    Utility.Log.LogError("Update file checksum is incorrect.");
                    // A checksum mismatch returns before anything on disk is deleted.
                    return ResponseCodes.Failure;
                }

                if (Directory.Exists(extractPath))
                {
                    // Clears the previous extraction, since ExtractToDirectory throws when a
                    // target file already exists.
                    Directory.Delete(extractPath, true);
                }

                using (Stream stream = new MemoryStream(file))
                {
                    using (var archive = new System.IO.Compression.ZipArchive(stream))
                    {
                        archive.ExtractToDirectory(extractPath);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure here, including a missing file or an unknown device, is logged and
                // reported as Failure rather than thrown.
                Utility.Log.LogException(ex, true);
                return ResponseCodes.Failure;
            }
            return ResponseCodes.Success;
        }

        public void PerformPreUpdateSteps(string deviceName)
        {
            try
            {
                // Reads the manifest from the extracted folder, so ExtractUpdateFile must have
                // succeeded first.
                var manifestPath = Path.Combine(GetDeviceUpdateMainFolder(), GetDestinationFolder(deviceName), "UpdateManifest.xml");

                var manifest = (DeviceUpdateManifest)new Common.Utilities.Utilities.XmlUtilities().ReadFromXml(manifestPath, typeof(DeviceUpdateManifest));

                // OrderBy is stable, so steps with equal Order values run in the order they appear
                // in the manifest.
                var steps = manifest.UpgradeInstructions.OrderBy(step => step.Order).ToList();

                foreach (var step in steps)
                {
                    step.Action.DoAction();
                }
            }
            catch (Exception ex)
            {
                Utility.Log.LogException(ex, false);
                // Unlike ExtractUpdateFile, this logs the error and rethrows it, so a failing step
                // stops the remaining steps and the caller sees the exception.
                throw;
            }
        }

        #endregion
    }
}
