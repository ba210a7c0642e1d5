/*
 * Progress window for a device update that lets a key press flag cancellation: after normal key
 * handling, key code 53 sets SetupModel.DeviceUpdate.DownloadCanceled, and every other key gets
 * only the base behavior.
 */
using Foundation;
using System;
using System.CodeDom.Compiler;
using AppKit;
using VelraLio.Hardware.PinPad.Classes.DeviceSetup;

namespace VelraLio.Hardware.PinPad
{
	[Register ("FormDeviceUpdate")]
	public class FormDeviceUpdate : NSWindow
	{
		public FormDeviceUpdate (IntPtr handle) : base (handle)
		{
		}

	    [Export("initWithCoder:")]
	    public FormDeviceUpdate(NSCoder coder) : base(coder)
	    {
	    }

    public override void KeyDown(NSEvent theEvent)
    {
      base.KeyDown(theEvent);
      if (theEvent.KeyCode == 53)
      {
        SetupModel.DeviceUpdate.DownloadCanceled = true;
      }
    }

	  public override void AwakeFromNib()
		{
			base.AwakeFromNib();
    }

	  void ReleaseDesignerOutlets()
	  {
	  }
	}
}
