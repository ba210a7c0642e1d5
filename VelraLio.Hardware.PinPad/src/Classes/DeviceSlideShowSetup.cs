/*
 * Drives the pin pad slide show setup dialog: it picks a slide folder and file naming rules for
 * each device, keeps a local folder of numbered JPEG slides, and pushes slide files and slide show
 * settings to the device. All state lives in the shared setup model's SlideShowSetup and Ppd,
 * which the dialog reads and these handlers change. ShowSlideShowSetup must run first, since
 * GetDeviceSettings sets the folder, prefix, extension and limit that adding, deleting, listing
 * and renumbering slides depend on. Test and AcceptOk lock the device's slide show while they copy
 * files or change settings, and unlock it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Common.Utilities.Settings;
using static Common.Utilities.Utilities.CrossPlatformUtilities;
using VelraLio.Hardware.PinPad.Devices;
using static VelraLio.Hardware.PinPad.Helper.Utility;
using VelraLio.Hardware.PinPad.UI.Interfaces;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using MessageBox = System.Windows.Forms.MessageBox;

namespace VelraLio.Hardware.PinPad.Classes
{
    internal class DeviceSlideShowSetup
    {
        private IUiFactory _ui;
        internal DeviceSlideShowSetup(IUiFactory ui)
        { 
            _ui = ui;
        }
        /// <summary>
        /// The dialog opens only when a device object exists. Slide files are listed only when the
        /// device name matched a known model; otherwise the dialog opens with whatever ImageList
        /// already held.
        /// </summary>
        internal void ShowSlideShowSetup()
        {
            if (DeviceAccessor.DeviceSetup.SetupModel.Ppd == null)
            {
                return; // There is no device to configure.
            }
            if (!DeviceAccessor.DeviceSetup.SetupModel.Ppd.DeviceInitialized)
                DeviceAccessor.DeviceSetup.SetupModel.Ppd.Init();
            GetDeviceSettings();
            if (DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.DeviceSettingsLoaded)
            {
                LocateCurrentImages();
            }
            _ui.ReturnPinPadSlideShowSetup().ShowDialog();
        }
        /// <summary>
        /// Called once the dialog has loaded: it holds the slide show, shows the logo on the
        /// device, then closes the connection.
        /// </summary>
        internal void UiLoaded()
        {
            DeviceAccessor.DeviceSetup.SetupModel.Ppd.LockSlideShow();
            DeviceAccessor.DeviceSetup.SetupModel.Ppd.ShowLogo();
            DeviceAccessor.DeviceSetup.SetupModel.Ppd.Close();
        }
        /// <summary>
        /// Reset and close are attempted only while the device reports itself initialized. A failed
        /// reset does not stop the close attempt, and each failure gets its own message.
        /// </summary>
        internal void UiClosing()
        {
            if (DeviceAccessor.DeviceSetup.SetupModel.Ppd.DeviceInitialized)
            {
                if (DeviceAccessor.DeviceSetup.SetupModel.Ppd.Reset() != ResponseCodes.Success)
                    ShowErrorToUserAndLog("Failed to reset device - FormSlideShowSetup->FormClosing");

                if (DeviceAccessor.DeviceSetup.SetupModel.Ppd.Close() != ResponseCodes.Success)
                    ShowErrorToUserAndLog("Failed to close device - FormSlideShowSetup->FormClosing");
            }
        }
        /// <summary>
        /// Toggles the test preview. buttonText returns the new button caption: "Test Slide Show"
        /// after stopping, "Stop Slide Show" after starting, and empty when the start path leaves
        /// early because a settings update failed.
        /// </summary>
        internal void Test(out string buttonText)
        {
            buttonText = ""; 
            DeviceAccessor.DeviceSetup.SetupModel.Ppd.LockSlideShow();
            // TestSlideShowRunning is the only record of whether a preview is running, so it is
            // set false here and set true at the end of the start path.
            if (DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.TestSlideShowRunning)
            {
                if (DeviceAccessor.DeviceSetup.SetupModel.Ppd.StopSlideShow(true) != ResponseCodes.Success)
                    ShowErrorToUserAndLog("Error Stopping Slide Show");
                buttonText = "Test Slide Show";
                DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.TestSlideShowRunning = false;
                
                // When the user has not touched the settings, the enabled flag saved before the
                // test is restored and pushed, so a preview that was forced on does not stay
                // enabled. Example: enabled was false before the test, forced true for the
                // preview, and is set back to false here.
                if (!DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.IsUserInteracted)
                {
                    DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.SlideShowEnabled = DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.SlideShowEnableStatusBeforeTest;
                    if (UpdateDeviceSettings() != ResponseCodes.Success)
                    {
                        ShowErrorToUserAndLog("Error Updating Device SlideShow Settings");
                        return;
                    }
                }
            }
            else
            {
                // 3 - Run a slide show test (always show slides during test).
                // SlideShowInitalState       Current SlideShowSetting     Necessary Action (Before Test)
                //       false                 true                        No action needed because slideshow currently enabled    
                //       false                 false                       To run test slideshow must enable slideshow and turn off after save
                //       true                  true                        No action needed because slideshow currently enabled
                //       true                  false                       To run test slideshow must enable slideshow and turn off after save  
                bool turnOffSlideShowAfterTest = (DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.SlideShowInitalState == true && DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.SlideShowEnabled == false);
                
                // The single | evaluates both booleans, and with plain values the result matches
                // ||. Example: an initial state of true with a current setting of false makes
                // turnOffSlideShowAfterTest true, so slides are copied even when FilesChanged is
                // false.
                if (DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FilesChanged | turnOffSlideShowAfterTest)
                {
                    Utility.GenerateMessageBox("Main Slide Show Settings have changed, files will be copied to the device now.", "Load forms to device:",
                        CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);
                    if (DeviceAccessor.DeviceSetup.SetupModel.Ppd.LoadSlides() != ResponseCodes.Success)
                        ShowErrorToUserAndLog("Error Updating Device With Slides");

                    // After LoadSlides the connection is closed and reopened. The loop retries
                    // Init every 5 seconds with no limit, so the call blocks its caller until the
                    // device initializes again.
                    DeviceAccessor.DeviceSetup.SetupModel.Ppd.Close();
                    while (DeviceAccessor.DeviceSetup.SetupModel.Ppd.Init() != ResponseCodes.Success)
                    {
                        DeviceAccessor.DeviceSetup.SetupModel.Ppd.Close();
                        Thread.Sleep(5000);
                    }
                    // FilesChanged is cleared only once the device is back, so a later Test or
                    // AcceptOk does not copy files again because of these changes.
                    DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FilesChanged = false;
                }

                // The current enabled flag is saved before it is forced on; the stop path and
                // AcceptOk restore it from this value.
                DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.SlideShowEnableStatusBeforeTest = DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.SlideShowEnabled;
                DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.SlideShowEnabled = true;
                if (UpdateDeviceSettings() != ResponseCodes.Success)
                {
                    ShowErrorToUserAndLog("Error Updating Device SlideShow Settings");
                    DeviceAccessor.DeviceSetup.SetupModel.Ppd.UnlockSlideShow();
                    return;
                }

                // Init runs again if the device reports itself uninitialized at this point. A
                // failure is reported, but the preview is still started.
                if (!DeviceAccessor.DeviceSetup.SetupModel.Ppd.DeviceInitialized)
                {
                    if (DeviceAccessor.DeviceSetup.SetupModel.Ppd.Init() != ResponseCodes.Success)
                        ShowErrorToUserAndLog("Error Initializing Device");
                }
                Utility.GenerateMessageBox("Slide Show Settings Updated\nClick Ok to Start Preview", "Slide Show",
                    CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);

                // The slide show lock taken at the start is released before StartSlideShow is
                // sent; the unlock after the if/else runs on both branches.
                DeviceAccessor.DeviceSetup.SetupModel.Ppd.UnlockSlideShow();
                if (DeviceAccessor.DeviceSetup.SetupModel.Ppd.StartSlideShow() != ResponseCodes.Success)
                    ShowErrorToUserAndLog("Error Starting SlideShow");
                
                buttonText = "Stop Slide Show";
                DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.TestSlideShowRunning = true;
            }
            DeviceAccessor.DeviceSetup.SetupModel.Ppd.UnlockSlideShow();
        }
        /// <summary>
        /// Saves the dialog's settings. A preview left running without user changes first has its
        /// enabled flag restored and pushed, and if that push fails nothing further is saved. After
        /// that, files are copied when needed, the device is reconnected, and the settings are
        /// pushed under the slide show lock.
        /// </summary>
        internal void AcceptOk()
        {
            if (DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.TestSlideShowRunning && !DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.IsUserInteracted)
            {
                DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.SlideShowEnabled = DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.SlideShowEnableStatusBeforeTest;
                if (UpdateDeviceSettings() != ResponseCodes.Success)
                {
                    ShowErrorToUserAndLog("Error Updating Device SlideShow Settings");
                    return;
                }
            }
            DeviceAccessor.DeviceSetup.SetupModel.Ppd.LockSlideShow();
            //SlideShowInitalState       Current SlideShowSetting     Necessary Action
            //       false                 true                        No action
            //       false                 false                       Must Load files - Turn off Slideshow
            //       true                  true                        No action needed - leave slideshow active
            //       true                  false                       Must Load files - Turn off slideshow
            bool turnOffSlideShowAfterFileUpdate = DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.SlideShowInitalState == true && DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.SlideShowEnabled == false;
            // Same rule as in Test: files go to the device when they changed, or when the slide
            // show was on at the start and is now off. FilesChanged is not cleared here.
            if (DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FilesChanged | turnOffSlideShowAfterFileUpdate)
            {
                Utility.GenerateMessageBox("Main Slide Show Settings have changed, files will be copied to the device now.", "Load forms to device:",
                    CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);
                // A failed copy unlocks and stops before the reconnect and before
                // UpdateDeviceSettings, so neither storage nor the device gets the new settings.
                if (DeviceAccessor.DeviceSetup.SetupModel.Ppd.LoadSlides() != ResponseCodes.Success)
                {
                    ShowErrorToUserAndLog("Error Updating Device With Slides");
                    DeviceAccessor.DeviceSetup.SetupModel.Ppd.UnlockSlideShow();
                    return;
                }

                // Same unbounded reconnect loop as in Test, with 5 seconds between attempts.
                DeviceAccessor.DeviceSetup.SetupModel.Ppd.Close();
                while (DeviceAccessor.DeviceSetup.SetupModel.Ppd.Init() != ResponseCodes.Success)
                {
                    DeviceAccessor.DeviceSetup.SetupModel.Ppd.Close();
                    Thread.Sleep(5000);
                }
            }
            // Runs on both the copy and no-copy paths. A failure is only reported, and the lock is
            // still released.
            if (UpdateDeviceSettings() != ResponseCodes.Success)
            {
                ShowErrorToUserAndLog("Error Updating Device SlideShow Settings");
            }
            DeviceAccessor.DeviceSetup.SetupModel.Ppd.UnlockSlideShow();
        }
        /// <summary>
        /// Returns false when nothing is selected or the user answers anything but Yes, including
        /// Cancel. After confirmation it returns true even if the delete failed, and the remaining
        /// slides are renumbered either way.
        /// </summary>
        internal bool DeleteSlide(object selectedItem)
        {
            if (selectedItem == null)
            {
                Utility.GenerateMessageBox("No File Selected", "Notice:", CrossPlatformMessageBoxIcon.Asterisk, CrossPlatformMessageBoxButtons.Ok);
                return false;
            }

            if (Utility.GenerateMessageBox("Are you sure that you want to remove the Slide: " + selectedItem + "?", "Please Confirm:",
                    CrossPlatformMessageBoxIcon.Warning, CrossPlatformMessageBoxButtons.YesNoCancel) != CrossPlatformDialogResults.Yes)
            {
                return false;
            }
            
            // The flag is set before the delete, so a later Test or AcceptOk copies files to the
            // device even when the delete itself failed.
            DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FilesChanged = true;
            try
            {
                // selectedItem's text is used as a file name relative to SlideFolder, such as
                // "AD3.JPG".
                File.Delete(Path.Combine(DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.SlideFolder, selectedItem.ToString()));
            }
            catch (Exception ex)
            {
                Log.LogException(ex, false);
                ShowErrorToUserAndLog("Error Deleting Slide - Changes not completed.");
            }
            // Renumbering closes the gap: deleting AD2 from AD1..AD3 leaves AD1 and AD2.
            ReorderSlideFiles();
            return true;
        }
        /// <summary>
        /// Copies a chosen image into SlideFolder as the next numbered slide. Returns false when
        /// the list is full or the copy fails, and true otherwise, including when the dialog is
        /// cancelled or returns no file.
        /// </summary>
        internal bool AddSlide()
        {
            string selectedFile;

            CrossPlatformDialogResults result = Utility.ShowOpenFileDialog(out selectedFile,
                DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FileFormatFilter);
            // The new number is one past the current count: 4 slides give AD5.JPG. This depends on
            // slides being numbered 1..n with no gaps, which ReorderSlideFiles restores after
            // deletes. With 30 slides and a limit of 30, slideNum is 31, which exceeds the limit,
            // and the method returns false after the file dialog has already been shown.
            int slideNum = DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.ImageList.Count + 1;
            if (slideNum > DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.MaxNumberOfSlides)
                return false;

            if (result == CrossPlatformDialogResults.Ok)
            {
                if (selectedFile != null)
                {
                    try
                    {
                        // Overwrite is false, so an existing file with that name makes Copy throw;
                        // the exception is caught and reported as a failed copy.
                        File.Copy(selectedFile,
                            Path.Combine(DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.SlideFolder,
                                DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FilePrefix + slideNum +
                                DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FileFormatExtension), false);
                    }
                    catch (Exception ex)
                    {
                        Log.LogException(ex, false);
                        ShowErrorToUserAndLog("Error Saving File - File not copied to Slides folder");
                        return false;
                    }
                    // The folder is rescanned so ImageList includes the new slide before the
                    // change is flagged.
                    LocateCurrentImages();
                    DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FilesChanged = true;
                }
            }
            return true;
        }
        /// <summary>
        /// Sets the slide folder and naming rules from the device name. The four named models share
        /// the prefix "AD", the ".JPG" extension, a JPEG-only file filter and a limit of 30 slides,
        /// and differ only in folder. An unknown name sets DeviceSettingsLoaded false and leaves
        /// the earlier values unchanged.
        /// </summary>
        internal void GetDeviceSettings()
        {
            string defaultFolder = Common.Utilities.Utilities.CrossPlatformUtilities.GetCommonApplicationFolder();
            string deviceDefaultPath = "";

            switch(DeviceAccessor.DeviceSetup.SetupModel.Ppd.MyDeviceName)
            {
                case "Ingenico iSC250":
                    deviceDefaultPath = @"XpressLink2\PinPadDevice\Ingenico iSC250\Slides\";
                    DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FilePrefix = "AD";
                    DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FileFormatExtension = ".JPG";
                    DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FileFormatFilter = "Image Files (*.jpg)|*.jpg";
                    DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.MaxNumberOfSlides = 30;
                    break;
                case "Ingenico iSC250 (US EMV)":
                    deviceDefaultPath = @"XpressLink2\PinPadDevice\Ingenico iSC250 (US EMV)\Slides\";
                    DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FilePrefix = "AD";
                    DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FileFormatExtension = ".JPG";
                    DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FileFormatFilter = "Image Files (*.jpg)|*.jpg";
                    DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.MaxNumberOfSlides = 30;
                    break;
                case "Ingenico iSC480":
                    deviceDefaultPath = @"XpressLink2\PinPadDevice\Ingenico iSC480\Slides\";
                    DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FilePrefix = "AD";
                    DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FileFormatExtension = ".JPG";
                    DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FileFormatFilter = "Image Files (*.jpg)|*.jpg";
                    DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.MaxNumberOfSlides = 30;
                    break;
                case "Ingenico iSC480 (US EMV)":
                    deviceDefaultPath = @"XpressLink2\PinPadDevice\Ingenico iSC480 (US EMV)\Slides\";
                    DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FilePrefix = "AD";
                    DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FileFormatExtension = ".JPG";
                    DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FileFormatFilter = "Image Files (*.jpg)|*.jpg";
                    DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.MaxNumberOfSlides = 30;
                    break;
                // Outside secure debug mode the virtual device sets none of the naming values and
                // leaves the path empty. SlideFolder then becomes the common application folder
                // itself, and DeviceSettingsLoaded is still set true.
                case "VirtualDevice" :
                    if (Mode.isDebugSecure)
                    {
                        deviceDefaultPath = @"XpressLink2\PinPadDevice\Ingenico iSC480 (US EMV)\Slides\";
                        DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FilePrefix = "AD";
                        DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FileFormatExtension = ".JPG";
                        DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FileFormatFilter = "Image Files (*.jpg)|*.jpg";
                        DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.MaxNumberOfSlides = 30;
                    }
                    break;
                default:
                    DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.DeviceSettingsLoaded = false;
                    return;
            }
            // The paths are written with backslashes; swapping them for the platform separator
            // keeps the combined folder valid where '/' is the separator.
            DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.SlideFolder = Path.Combine(defaultFolder, deviceDefaultPath.Replace('\\', Path.DirectorySeparatorChar));
            DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.DeviceSettingsLoaded = true;
        }
        /// <summary>
        /// Rebuilds ImageList from disk, replacing the previous list rather than adding to it.
        /// </summary>
        internal void LocateCurrentImages()
        {
            List<string> imageList = new List<string>();
            // Subfolders are searched too, and only names ending in .jpg, in any letter case, are
            // kept.
            List<string> images = Directory.EnumerateFiles(DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.SlideFolder, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)).ToList();
            // Stripping the folder prefix leaves names relative to SlideFolder. Because the known
            // paths end in a separator, that gives, for example, "AD1.JPG". Replace removes every
            // occurrence of the folder text, not only the leading one.
            imageList.AddRange(images.Select(image => image.Replace(DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.SlideFolder, "")));
            DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.ImageList = imageList;
        }
        /// <summary>
        /// Writes the enabled flag as 1 or 0, together with the pause and start values, into the
        /// device settings and storage. It then pushes them to the device when the device supports
        /// the automated slide show. Any failing step returns Failure.
        /// </summary>
        internal ResponseCodes UpdateDeviceSettings()
        {
            Dictionary<string, object> settingsDictionary = new Dictionary<string, object>();
            int slideShowEnabled = 0;

            if (DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.SlideShowEnabled)
                slideShowEnabled = 1;

            settingsDictionary.Add("SlideShow Enabled", slideShowEnabled);
            settingsDictionary.Add("SlideShow Pause", DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.SlideShowPause);
            settingsDictionary.Add("SlideShow Start", DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.SlideShowStart);

            // Because of ||, WriteChangesToStorage runs only after SetValues succeeds.
            if (!DeviceAccessor.DeviceSetup.SetupModel.Ppd.MyDeviceSettings.SetValues(settingsDictionary) || !DeviceAccessor.DeviceSetup.SetupModel.Ppd.MyDeviceSettings.WriteChangesToStorage())
                return ResponseCodes.Failure;
            
            //send slideshow update request to devie
            if (DeviceAccessor.DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.AutomatedSlideShow))
                if (DeviceAccessor.DeviceSetup.SetupModel.Ppd.UpdateSlideSettings() != ResponseCodes.Success)
                    return ResponseCodes.Failure;

            return ResponseCodes.Success;
        }
        /// <summary>
        /// Logs first, then shows a modal error box, so the log entry exists while the box waits
        /// for the user.
        /// </summary>
        internal void ShowErrorToUserAndLog(string error)
        {
            Log.LogError(error);
            Utility.GenerateMessageBox(error, "Error:", CrossPlatformMessageBoxIcon.Error, CrossPlatformMessageBoxButtons.Ok);
        }
        /// <summary>
        /// Renumbers slides to AD1..ADn with no gaps. Only files named prefix + number + extension,
        /// with numbers from 1 to MaxNumberOfSlides, take part, and List.Contains matches
        /// case-sensitively. Other .jpg files keep their names and still appear in ImageList.
        /// </summary>
        internal void ReorderSlideFiles()
        {
            // Re-Freshes the imageList.
            LocateCurrentImages();
            List<string> sortedImageList = new List<string>();
            int slideNum = 1; // Begins with Slide 1
            // Walking the numbers in ascending order builds the sorted list; for example, a folder
            // with a gap at 2 gives AD1, AD3, AD4.
            for (int i = 1; i <= DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.MaxNumberOfSlides; i++)
            {
                if (DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.ImageList.Contains(DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FilePrefix + i +
                                                                                            DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FileFormatExtension))
                {
                    sortedImageList.Add(DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FilePrefix + i + DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FileFormatExtension);
                }
            }
            try
            {
                // Each file moves to the next free number: AD1 stays, AD3 becomes AD2, and AD4
                // becomes AD3. A target number is never above the source number, and lower files
                // move first, so the overwriting copy only lands on a slot that is empty or
                // already vacated.
                foreach (string fileName in sortedImageList)
                {
                    string currentFilePath = Path.Combine(DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.SlideFolder, fileName);
                    string newFilePath = Path.Combine(DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.SlideFolder, DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FilePrefix + slideNum + DeviceAccessor.DeviceSetup.SetupModel.SlideShowSetup.FileFormatExtension);
                    // The comparison ignores case, so a file already in its slot is skipped rather
                    // than copied onto itself and then deleted.
                    if (!string.Equals(currentFilePath, newFilePath, StringComparison.CurrentCultureIgnoreCase))
                    {
                        File.Copy(currentFilePath, newFilePath, true);
                        File.Delete(currentFilePath);
                    }
                    slideNum++;
                }
            }
            catch (Exception ex)
            {
                // An error stops renumbering partway. Files moved so far keep their new names, and
                // ImageList keeps the list read before renumbering began.
                Log.LogException(ex, false);
                ShowErrorToUserAndLog("Error Re-ordering files");
                return;
            }
            // The folder is rescanned so ImageList shows the new names.
            LocateCurrentImages();
        }
    }
}
