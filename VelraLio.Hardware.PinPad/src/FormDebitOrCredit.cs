/*
 * Window asking credit or debit; each button ends the modal session in a different way, so the
 * caller can tell the two apart.
 */
using Foundation;
using System;
using System.CodeDom.Compiler;
using AppKit;

namespace VelraLio.Hardware.PinPad
{
	[Register ("FormDebitOrCredit")]
	public class FormDebitOrCredit : NSWindow
	{
		public FormDebitOrCredit (IntPtr handle) : base (handle)
		{
		}

    [Export("initWithCoder:")]
    public FormDebitOrCredit(NSCoder coder)
      : base(coder)
    {
    }

    public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}

		[Action("buttonCredit:")]
		void buttonCredit(NSObject sender)
		{
		  // Credit makes the modal run return Stop, and the window closes.
		  NSApplication.SharedApplication.StopModal();
      Close();
		}

		[Action("buttonDebit:")]
		void buttonDebit(NSObject sender)
		{
		    // Debit makes the modal run return Abort, and the window is not closed here.
		    NSApplication.SharedApplication.AbortModal();
		}

		void ReleaseDesignerOutlets()
		{
		}
	}
}
