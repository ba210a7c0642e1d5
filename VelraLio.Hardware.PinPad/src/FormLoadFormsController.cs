/*
 * Runs DeviceLoadForms.RunLoadForms behind a modal progress window. Once the window loads, it
 * blanks both labels, centers the window and hands a progress-reporting BackgroundWorker to
 * RunLoadForms. Each report updates the bar and both labels. On completion DialogResult is set to
 * Ok and the window closes, and the WillClose handler ends the modal loop.
 */
using System;
using System.ComponentModel;
using Foundation;
using AppKit;
using VelraLio.Hardware.PinPad.Classes;

namespace VelraLio.Hardware.PinPad
{
  [Register("FormLoadFormsController")]
  public class FormLoadFormsController : NSWindowController
  {
    [Outlet]
    NSTextField labelDetailedProgress { get; set; }

    [Outlet]
    NSTextField labelMainProgress { get; set; }

    [Outlet]
    NSProgressIndicator progressIndicatorProgress { get; set; }

    void ReleaseDesignerOutlets()
    {
      if (labelMainProgress != null)
      {
        labelMainProgress.Dispose();
        labelMainProgress = null;
      }

      if (labelDetailedProgress != null)
      {
        labelDetailedProgress.Dispose();
        labelDetailedProgress = null;
      }

      if (progressIndicatorProgress != null)
      {
        progressIndicatorProgress.Dispose();
        progressIndicatorProgress = null;
      }
    }

    public CrossPlatformDialogResults DialogResult { get; set; }

    public override void WindowDidLoad()
    {
      //  set the labels to blank
      labelMainProgress.StringValue = string.Empty;
      labelDetailedProgress.StringValue = string.Empty;

      //  center the window
      Window.Center();

      //  continue with the window load
      base.WindowDidLoad();

      //  make sure we stop modal if window is closed
      Window.WillClose += (object sender, EventArgs e) =>
      {
        // Any close, including the one on completion, ends the modal session, so the code that
        // started it can resume.
        NSApplication.SharedApplication.StopModal();
      };

      //  create background worker and report on load forms
      var worker = new BackgroundWorker { WorkerReportsProgress = true };
      // The handlers are attached before RunLoadForms receives the worker, so no report arrives
      // before they exist.
      worker.ProgressChanged += Worker_ProgressChanged;
      worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
      DeviceLoadForms.RunLoadForms(worker);
    }

    private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      //  get our progress coming in from our background worker
      progressIndicatorProgress.DoubleValue = e.ProgressPercentage;

      //  change the text of our labels
      labelMainProgress.StringValue = ((string[])e.UserState)[0];
      // UserState must be a string array with at least two entries, main text first and detail
      // second, or the cast or the index throws.
      labelDetailedProgress.StringValue = ((string[])e.UserState)[1];
    }

    private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // Ok is set whatever e.Error or e.Cancelled hold, since neither is checked.
      DialogResult = CrossPlatformDialogResults.Ok;
      Close();
    }

    public override void AwakeFromNib()
    {
      base.AwakeFromNib();
    }

    public new FormLoadForms Window
    {
      get { return (FormLoadForms)base.Window; }
    }

    public FormLoadFormsController(IntPtr handle)
      : base(handle)
    {
    }

    [Export("initWithCoder:")]
    public FormLoadFormsController(NSCoder coder)
      : base(coder)
    {
    }

    public FormLoadFormsController()
      : base("FormLoadForms")
    {
    }
  }
}
