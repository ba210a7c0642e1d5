/*
 * Runs a pin pad firmware update and hands its outcome back through the shared
 * DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate model rather than through return values.
 * RunUpdate stores the BackgroundWorker and starts WorkerOnDoWork on it. That routine initializes,
 * verifies and resets the device, then makes sure a local firmware file with the expected CRC32
 * exists, downloading it with WebClient if not. It then runs the device update and resets the
 * device again. Progress goes out as worker reports carrying a two-string array, and the
 * DownloadError, DownloadInProgress and DownloadCanceled flags coordinate the download steps with
 * their callbacks. RunUpdate must run before any method that reports progress, because they all
 * use the stored worker.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Devices;
using VelraLio.Hardware.PinPad.Helper;
using VelraLio.Hardware.PinPad.UI.Interfaces;

namespace VelraLio.Hardware.PinPad.Classes
{
    internal class DeviceUpdate
    {
        /// <summary>
        /// Supplies every device-specific value used here: source URL, firmware file name, local
        /// folders and the expected CRC32 text, each looked up by the device's MyDeviceName.
        /// </summary>
        private readonly DeviceUpdateHelper _updateHelper = new DeviceUpdateHelper();
        private IUiFactory _ui;
        /// <summary>
        /// Set only by RunUpdate and used by every progress report in this class, so those methods
        /// throw NullReferenceException if called before RunUpdate.
        /// </summary>
        private BackgroundWorker _worker;

        internal DeviceUpdate(IUiFactory ui)
        {
            _ui = ui;
        }

        /// <summary>
        /// This method launches the device update dialog window
        /// </summary>
        /// <returns> The outcome regarding the firmware update</returns>
        internal ResponseCodes ShowDeviceUpdate()
        {          
            // The result does not come from the dialog call itself; it is whatever FormResponse
            // holds in the shared model once the dialog call returns.
            _ui.ReturnPinPadDeviceUpdate().ShowDialog();
            return DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.FormResponse;
        }

        /// <summary>
        /// This method runs the device update asynchronously using Background Worker
        /// </summary>
        /// <param name="worker"></param>
        internal void RunUpdate(BackgroundWorker worker)
        {
            _worker = worker;
            // RunWorkerAsync throws InvalidOperationException if the worker is already busy.
            // Otherwise WorkerOnDoWork runs on a thread-pool thread, and the worker needs
            // WorkerReportsProgress enabled for the ReportProgress calls it makes.
            _worker.DoWork += WorkerOnDoWork;
            _worker.RunWorkerAsync();
         }

        /// <summary>
        /// This is the method call back from the Background Worker, that is executed in a Sperate Thread
        /// to manage and update the layout without affecting the UI
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="doWorkEventArgs"></param>
        internal void WorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            // Starts pessimistic: only a CRC32 match in CheckForExistingFile or DownloadUpdateFile
            // clears this flag, and the firmware step below runs only when it is clear.
            DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DownloadError = true;
            string[] msgs = new[]{ "Initializing Device","Beginning Device Update"};
            // Every progress payload in this class is a two-element string array, a heading
            // followed by detail text, and the pause keeps the message on screen.
            _worker.ReportProgress(0,msgs);
            Thread.Sleep(1000);
            DeviceAccessor.DeviceSetup.SetupModel.Ppd.StopSlideShow(false);
            // Each failure below ends the work by copying the failing code into FormResponse;
            // DoWork returns nothing, so FormResponse is the only result a caller sees.
            var response = DeviceAccessor.DeviceSetup.SetupModel.Ppd.Init();
         
            // bail out if init fails
            if (response != ResponseCodes.Success)
            {
                DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.FormResponse = response;
                return;
            }
            bool result;
            // Two separate checks follow: the call's own status, then the out flag; a successful
            // call that reports false becomes DeviceNotConfigured.
            response = DeviceAccessor.DeviceSetup.SetupModel.Ppd.VerifyConnectedDevice(out result);
            if (response != ResponseCodes.Success)
            {
                DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.FormResponse = response;
                return;
            }

            if(!result)
            {
                DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.FormResponse = ResponseCodes.DeviceNotConfigured;
                return;
            }

            // The static SuppressIdlePrompt is forced on only for this Reset and then put back to
            // whatever value it held before.
            var oldValue = PinPadBaseClass.SuppressIdlePrompt;
            PinPadBaseClass.SuppressIdlePrompt = true;
            response = DeviceAccessor.DeviceSetup.SetupModel.Ppd.Reset();
            PinPadBaseClass.SuppressIdlePrompt = oldValue;
            if(response != ResponseCodes.Success)
            {
                DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.FormResponse = response;
                return;
            }
           
            // Returns Success both when a matching file was already on disk and when a download
            // verified; on failure it has already written the same code to FormResponse.
            response = RetriveUpdateFile();
            if(response != ResponseCodes.Success)
            {
                DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.FormResponse = response;
                return;
            }
            // The update call receives the same worker, and its return code becomes FormResponse
            // with no translation.
            if (!DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DownloadError)
                DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.FormResponse =
                    DeviceAccessor.DeviceSetup.SetupModel.Ppd.PerformDeviceUpdate(_worker);
            else
            {
                ReportFileError("Problem obtaining the Update file");
                return;
            }
           
            // A successful update is followed by Close, Init and Reset, and only Reset's result is
            // checked. Trace: the first Reset fails, then retries run at count 0 through 4, 3
            // seconds apart. If the fifth retry also fails, the loop sees count 5 and stores that
            // failing code, replacing the Success just recorded, after six attempts and 15 seconds
            // of retry pauses.
            if (DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.FormResponse == ResponseCodes.Success)
            {
                _worker.ReportProgress(100, new[] { "Reseting Device", "Device Update Complete" });
                Thread.Sleep(1000);
                DeviceAccessor.DeviceSetup.SetupModel.Ppd.Close();
                DeviceAccessor.DeviceSetup.SetupModel.Ppd.Init();
                response = DeviceAccessor.DeviceSetup.SetupModel.Ppd.Reset();
                int count = 0;
                //Add logic to retry at least 5 times until reset runs succesfully
                while (response != ResponseCodes.Success)
                {
                    if (count == 5)
                    {
                        DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.FormResponse = response;
                        return;
                    }
                    Thread.Sleep(3000);
                    DeviceAccessor.DeviceSetup.SetupModel.Ppd.Close();
                    DeviceAccessor.DeviceSetup.SetupModel.Ppd.Init();
                    response = DeviceAccessor.DeviceSetup.SetupModel.Ppd.Reset();
                    count++;
                }
               
            }
            else
            {
                // A failed update only closes the device, without the reinit and reset used on
                // success.
                _worker.ReportProgress(100, new[] { "Device Update", "Failed" });
                Thread.Sleep(1000);
                DeviceAccessor.DeviceSetup.SetupModel.Ppd.Close();
            }
        }

        /// <summary>
        /// Computes which file would have to be used depending on the Device 
        /// and Requests to download file from Server if not exist or checksum and file size fails
        /// </summary>
        /// <returns>The result of the download operation</returns>
        internal ResponseCodes RetriveUpdateFile()
        {
            // SourceUri is the source URL, a slash and the firmware file name, so X and F give
            // X/F. DestinationFile is Path.Combine of main folder M, device folder D and the same
            // F, giving M, D and F joined by the platform's separator.
            string strResponse = _updateHelper.GetSourceUrl(DeviceAccessor.DeviceSetup.SetupModel.Ppd.MyDeviceName);
            string strFileName =
                _updateHelper.GetFirmwareFileName(DeviceAccessor.DeviceSetup.SetupModel.Ppd.MyDeviceName);

            DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.SourceUri = strResponse + "/" + strFileName;

            // strResponse and strFileName are reused here for the two folder pieces, not for a
            // response or a file name.
            strResponse = _updateHelper.GetDeviceUpdateMainFolder();
            strFileName = _updateHelper.GetDestinationFolder(DeviceAccessor.DeviceSetup.SetupModel.Ppd.MyDeviceName);

            DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DestinationFolder = Path.Combine(strResponse, strFileName);
            strFileName =
                _updateHelper.GetFirmwareFileName(DeviceAccessor.DeviceSetup.SetupModel.Ppd.MyDeviceName);
            DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DestinationFile =
                Path.Combine(DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DestinationFolder, strFileName);

            bool fileExists;

            var response =
                CheckForExistingFile(out fileExists);
            if (response != ResponseCodes.Success)
            {
                DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.FormResponse = response;
                return response;
            }

            // True only when the local file's CRC32 matched, so a matching file skips the download
            // entirely.
            if (fileExists)
                return ResponseCodes.Success;

            response = DownloadUpdateFile();

            if (response != ResponseCodes.Success)
            {
                DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.FormResponse = response;
            }

            return response;
        }

        /// <summary>
        /// Verify if file exist and it is Complete and checksum is the same
        /// </summary>
        /// <param name="fileExists"></param>
        /// <returns></returns>
        internal ResponseCodes CheckForExistingFile(out bool fileExists)
        {
            try
            {
                // Assigned first so the out value is false on every path that returns without a
                // match.
                fileExists = false;
                string[] msgs = new[] { "Checking For File:", DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DestinationFile };
                _worker.ReportProgress(0, msgs);
                Thread.Sleep(500);

                if (File.Exists(DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DestinationFile))
                {
                    // The expected CRC32 comes from the helper as decimal text; text that
                    // uint.Parse cannot read throws FormatException, which the catch below logs
                    // and rethrows.
                    var checksum =
                        uint.Parse(_updateHelper.GetSourceCrc32Hash(DeviceAccessor.DeviceSetup.SetupModel.Ppd.MyDeviceName));

                    var fileBytes = File.ReadAllBytes(DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DestinationFile);

                    var calChecksum = Utility.ComputeCrc32(fileBytes);
                    if (calChecksum == checksum)
                    {
                        fileExists = true;
                        DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DownloadError = false;
                    }
                    else
                    {
                        // A mismatched file is deleted so the download that follows writes a fresh
                        // copy to the same path.
                        File.Delete(DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DestinationFile);
                    }
                }
                return ResponseCodes.Success;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and rethrown, so they leave WorkerOnDoWork;
                // BackgroundWorker passes such an exception to its RunWorkerCompleted handler
                // through the Error property.
                DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.FormResponse = ResponseCodes.Failure;
                Utility.Log.LogException(ex, false);
                throw;
            }
        }

        /// <summary>
        /// Method to request file from server
        /// </summary>
        /// <returns></returns>
        internal ResponseCodes DownloadUpdateFile()
        {
            try
            {
                // Raised before the download starts so the wait loop below holds until
                // DownloadCompleteCallback clears it.
                DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DownloadInProgress = true;
                string[] msgs = new[] { "Downloading File:", DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DestinationFile };
                _worker.ReportProgress(0, msgs);
                Thread.Sleep(1000);
                if (!Directory.Exists(DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DestinationFolder))
                {
                    Directory.CreateDirectory(DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DestinationFolder);
                }
                var webclient = new WebClient();

                webclient.DownloadFileCompleted += DownloadCompleteCallback;
                webclient.DownloadProgressChanged +=DownloadProgressCallback ;
                webclient.DownloadFileAsync(new Uri(DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.SourceUri), DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DestinationFile);
                // Polls every 100 ms while pumping application events; while DownloadCanceled is
                // true, CancelAsync is requested on each pass until the completion callback ends
                // the loop.
                while (DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DownloadInProgress)
                {
                    Thread.Sleep(100);
                    CrossPlatformUtilities.ApplicationDoEvents();
                    if(DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DownloadCanceled)
                        webclient.CancelAsync();
                }
                // FormResponse gets PcCancelled but Cancelled is returned, and RetriveUpdateFile
                // then writes Cancelled into FormResponse, so the caller finally sees Cancelled.
                if (DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DownloadCanceled)
                {
                    DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.FormResponse = ResponseCodes.PcCancelled;
                    return ResponseCodes.Cancelled;
                }

                // On a download error the message is shown (ReportFileError already pauses 3
                // seconds, and this adds 3 more), the callback's exception is logged, and any
                // partial file is removed.
                if (DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DownloadError)
                {
                    ReportFileError(DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DownloadException.Message);
                    Thread.Sleep(3000);
                    
                    Utility.Log.LogException(DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DownloadException, false);
                    DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.FormResponse = ResponseCodes.Failure;
                    if (File.Exists(DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DestinationFile))
                    {
                        File.Delete(DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DestinationFile);
                    }
                    return ResponseCodes.Failure;
                }
                // The downloaded file is checked against the same expected CRC32 as a cached copy;
                // a mismatched download stays on disk here, and the next CheckForExistingFile
                // deletes it.
                if (File.Exists(DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DestinationFile))
                {
                    var checksum =
                        uint.Parse(_updateHelper.GetSourceCrc32Hash(DeviceAccessor.DeviceSetup.SetupModel.Ppd.MyDeviceName));

                    var fileBytes = File.ReadAllBytes(DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DestinationFile);

                    var calChecksum = Utility.ComputeCrc32(fileBytes);
                    if (calChecksum == checksum)
                    {
                        DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DownloadError = false;
                        return ResponseCodes.Success;
                    }
                    ReportFileError("File Checksum is incorrect");
                    return ResponseCodes.Failure;
                }
                ReportFileError("File Does not Exist");
                return ResponseCodes.Failure;
            }
            catch (Exception ex)
            {
                DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.FormResponse = ResponseCodes.Failure;
                Utility.Log.LogException(ex, false);
                throw;
            }
        }

        /// <summary>
        /// Callback to update the bar and status while downloading file from server
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void DownloadProgressCallback(object sender, DownloadProgressChangedEventArgs e)
        {
            // Byte counts become kilobytes by integer division by 1000, so 2,500,999 bytes shows
            // as 2500 and anything under 1000 bytes shows as 0.
            string[] msgs = new[]
            {"Downloading Update File (Press ESC to Cancel)",
                "Downloaded " + e.BytesReceived/1000 + " of " + e.TotalBytesToReceive/1000 + " kilobytes. " +
                         e.ProgressPercentage + "% complete..."
            };
            _worker.ReportProgress(e.ProgressPercentage, msgs);
        }

        /// <summary>
        /// Callback executed from Async webclient to set download conditions
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void DownloadCompleteCallback(object sender, AsyncCompletedEventArgs e)
        {
            // Clearing DownloadInProgress releases the polling loop in DownloadUpdateFile, which
            // then reads the other three values set here.
            DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DownloadInProgress = false;
            DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DownloadCanceled = e.Cancelled;
            // True exactly when the completion carries an exception, which is kept for the error
            // message and the log.
            DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DownloadError = (e.Error != null);
            DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.DownloadException = e.Error;
        }

        /// <summary>
        /// Method to report an error regarding downloading the file
        /// </summary>
        /// <param name="details"></param>
        internal void ReportFileError(string details)
        {
            // Reported at progress 0; after the 3-second pause FormResponse becomes Failure, so a
            // caller that returns right after this already carries the failure.
            string[] msgs = new[] { "ERROR Downloading File:", details };
            _worker.ReportProgress(0, msgs);

            Thread.Sleep(3000);
            DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdate.FormResponse = ResponseCodes.Failure;
        }
    }
}
