/*
 * Runs the pin pad's file load on a BackgroundWorker and shows a modal load dialog, passing the
 * outcome back through the shared setup model's LoadForms.FormResponse. The worker initializes the
 * device, resets it with the idle prompt suppressed, copies the files, reports progress and closes
 * the device. ShowDeviceLoadForms reads FormResponse once the dialog has closed.
 */
using VelraLio.Hardware.PinPad.Devices;
using VelraLio.Hardware.PinPad.UI.Interfaces;
using System.ComponentModel;

namespace VelraLio.Hardware.PinPad.Classes
{
    internal class DeviceLoadForms
    {
        private BackgroundWorker _worker;
        private IUiFactory _ui;
        internal DeviceLoadForms(IUiFactory ui)
        {
            _ui = ui;
        }
        /// <summary>
        /// Returns whatever FormResponse holds when the modal dialog closes, so the load must have
        /// stored its result there by then.
        /// </summary>
        internal ResponseCodes ShowDeviceLoadForms()
        {
            _ui.ReturnPinPadLoadForms().ShowDialog();
            return DeviceAccessor.DeviceSetup.SetupModel.LoadForms.FormResponse;
        }
        /// <summary>
        /// The worker needs WorkerReportsProgress enabled, because the handler calls ReportProgress
        /// and that throws otherwise.
        /// </summary>
        internal void RunLoadForms(BackgroundWorker worker)
        {
            _worker = worker;
            _worker.DoWork += WorkerOnDoWork;
            _worker.RunWorkerAsync();
        }
        /// <summary>
        /// Runs on the worker thread. Each early return leaves the failing code in FormResponse; on
        /// the full path FormResponse holds the copy result.
        /// </summary>
        internal void WorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            _worker.ReportProgress(0, new[] { "Initializing Device", "Beginning File Load" });
            var response = DeviceAccessor.DeviceSetup.SetupModel.Ppd.Init();
            if (response != ResponseCodes.Success)
            {
                DeviceAccessor.DeviceSetup.SetupModel.LoadForms.FormResponse = response;
                return;
            }

            bool temp = PinPadBaseClass.SuppressIdlePrompt; //device reset will indirectly flip this boolean and cause the device to reset to idle prompt
            PinPadBaseClass.SuppressIdlePrompt = true;
            response = DeviceAccessor.DeviceSetup.SetupModel.Ppd.Reset();
            if (response != ResponseCodes.Success)
            {
                DeviceAccessor.DeviceSetup.SetupModel.LoadForms.FormResponse = response;
                return;
            }
            PinPadBaseClass.SuppressIdlePrompt = temp;

            DeviceAccessor.DeviceSetup.SetupModel.LoadForms.FormResponse = DeviceAccessor.DeviceSetup.SetupModel.Ppd.CopyFilesToDevice(_worker);
            _worker.ReportProgress(100, new[] { "Reseting Device", "File Load Complete" });
            DeviceAccessor.DeviceSetup.SetupModel.Ppd.Close();
        }
    }
}
