/*
 * Plain NSWindow registered as FormPleaseWait; its message and spinner are driven by
 * FormPleaseWaitController, and this class only supplies creation constructors.
 */
using AppKit;
using Foundation;
using System;

namespace VelraLio.Hardware.PinPad
{
	[Register ("FormPleaseWait")]
	public class FormPleaseWait : NSWindow
	{
		public FormPleaseWait (IntPtr handle) : base (handle)
		{
		}

    [Export("initWithCoder:")]
    public FormPleaseWait(NSCoder coder) : base(coder)
    {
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
