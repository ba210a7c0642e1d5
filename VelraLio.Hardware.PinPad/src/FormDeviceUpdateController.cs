using Foundation;
using System;
using AppKit;
using System.ComponentModel;
using VelraLio.Hardware.PinPad.Classes;

namespace VelraLio.Hardware.PinPad
{
  /// <summary>
  /// Drives the device update dialog: a background worker runs the update and reports progress to
  /// two labels and a progress bar.
  /// </summary>
  [Register("FormDeviceUpdateController")]
  public class FormDeviceUpdateController : NSWindowController
  {
    [Outlet]
    NSTextField labelDetailProgress { get; set; }

    [Outlet]
    NSTextField labelMainProgress { get; set; }

    [Outlet]
    NSProgressIndicator progressIndicatorProgress { get; set; }

    void ReleaseDesignerOutlets()
    {
      if (labelDetailProgress != null)
      {
        labelDetailProgress.Dispose();
        labelDetailProgress = null;
      }

      if (labelMainProgress != null)
      {
        labelMainProgress.Dispose();
        labelMainProgress = null;
      }

      if (progressIndicatorProgress != null)
      {
        progressIndicatorProgress.Dispose();
        progressIndicatorProgress = null;
      }
    }

    /// <summary>
    /// Set to Ok only when the worker completes; a close before that leaves the default value.
    /// </summary>
    public CrossPlatformDialogResults DialogResult { get; set; }

    public override void AwakeFromNib()
    {
      base.AwakeFromNib();
    }

    /// <summary>
    /// The update starts as soon as the window loads, so showing this dialog is enough to begin
    /// updating the device.
    /// </summary>
    public override void WindowDidLoad()
    {
      //  set the labels to blank
      labelMainProgress.StringValue = string.Empty;
      labelDetailProgress.StringValue = string.Empty;

      //  center the window
      Window.Center();

      //  continue with the windows loaded actions
      base.WindowDidLoad();

      //  stop modal if window is closed
      Window.WillClose += (object sender, EventArgs e) =>
      {
        // Without this, closing the window by hand would leave the modal loop running.
        NSApplication.SharedApplication.StopModal();
      };

      //  create a background worker that we will use to work in a
      //  background thread to manage communications with our device.
      var worker = new BackgroundWorker { WorkerReportsProgress = true };
      // ProgressChanged and RunWorkerCompleted are hooked before the run starts so no early report
      // is lost.
      worker.ProgressChanged += Worker_ProgressChanged;
      worker.RunWorkerCompleted += Worker_RunWorkerCompleted;

      // The worker is handed over here; the run is expected to report progress with a two-item
      // string array.
      DeviceUpdate.RunUpdate(worker);
    }

    /// <summary>
    /// UserState must be a string array with at least two items: main text first, detail text
    /// second, or the cast or index throws.
    /// </summary>
    private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      //  get our progress coming in from our background worker
      progressIndicatorProgress.DoubleValue = e.ProgressPercentage;

      //  change the text of our labels
      labelMainProgress.StringValue = ((string[])e.UserState)[0];
      labelDetailProgress.StringValue = ((string[])e.UserState)[1];
    }

    /// <summary>
    /// Completion always reports Ok, even when the worker ended with an error or was canceled.
    /// </summary>
    private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      DialogResult = CrossPlatformDialogResults.Ok;
      // Closing raises WillClose, which ends the modal session.
      Close();
    }

    public new FormDeviceUpdate Window
    {
      get { return (FormDeviceUpdate)base.Window; }
    }

    public FormDeviceUpdateController(IntPtr handle)
      : base(handle)
    {
    }

    [Export("initWithCoder:")]
    public FormDeviceUpdateController(NSCoder coder)
      : base(coder)
    {
    }

    public FormDeviceUpdateController()
      : base("FormDeviceUpdate")
    {
    }
  }
}
