/*
 * NSView registered as PinPadStatusView; both constructors call Initialize, so setup placed there
 * runs for both handle and nib creation.
 */
using Foundation;
using System;
using System.CodeDom.Compiler;
using AppKit;

namespace VelraLio.Hardware.PinPad
{
	[Register ("PinPadStatusView")]
	public class PinPadStatusView : NSView
	{
		public PinPadStatusView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public PinPadStatusView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		void ReleaseDesignerOutlets ()
		{
		}
	}
}
