/*
 * Shows a busy window whose label carries the Id text and whose progress bar starts animating as
 * soon as the nib wakes.
 */
using Foundation;
using System;
using AppKit;

namespace VelraLio.Hardware.PinPad
{
  [Register("FormPleaseWaitController")]
  public class FormPleaseWaitController : NSWindowController
  {
    public FormPleaseWaitController(IntPtr handle) : base(handle)
    {
    }

    [Export("initWithCoder:")]
    public FormPleaseWaitController(NSCoder coder)
      : base(coder)
    {
    }

    public FormPleaseWaitController()
      : base("FormPleaseWait")
    {
    }
    public FormPleaseWaitController(string id)
      : base("FormPleaseWait")
    {
      // Id must be set before the window loads, because AwakeFromNib copies it into the label only
      // once.
      Id = id;
    }

    [Outlet]
    NSTextField labelMessage { get; set; }

    [Outlet]
    NSProgressIndicator progressBar { get; set; }

    void ReleaseDesignerOutlets()
    {
      if (labelMessage != null)
      {
        labelMessage.Dispose();
        labelMessage = null;
      }

      if (progressBar != null)
      {
        progressBar.Dispose();
        progressBar = null;
      }
    }

    public string Id { get; set; }

    public override void AwakeFromNib()
    {
      // This runs once, when the nib loads, so later changes to Id do not reach the label.
      labelMessage.StringValue = Id;
      progressBar.StartAnimation(this);
      base.AwakeFromNib();
    }

    public new FormPleaseWait Window
    {
      get { return (FormPleaseWait)base.Window; }
    }
  }
}
