/*
 * Registered as FormSlideShowSetup so the nib can create it; the controller does all the work, and
 * this class adds only constructors.
 */
using Foundation;
using System;
using System.CodeDom.Compiler;
using AppKit;

namespace VelraLio.Hardware.PinPad
{
	[Register ("FormSlideShowSetup")]
	public class FormSlideShowSetup : NSWindow
	{
		public FormSlideShowSetup (IntPtr handle) : base (handle)
		{
		}

	    [Export("initWithCoder:")]
	    public FormSlideShowSetup(NSCoder coder) : base(coder)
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
