/*
 * Registered as FormPinPadStatus for nib use, and adds only the handle and decoding constructors
 * to plain NSWindow behavior.
 */
using Foundation;
using System;
using AppKit;

namespace VelraLio.Hardware.PinPad
{
	[Register ("FormPinPadStatus")]
	public class FormPinPadStatus : NSWindow
	{
		public FormPinPadStatus (IntPtr handle) : base (handle)
		{
		}

    [Export("initWithCoder:")]
    public FormPinPadStatus(NSCoder coder) : base(coder)
    {
    }

    public override void AwakeFromNib()
    {
      base.AwakeFromNib();
    }
	}
}
