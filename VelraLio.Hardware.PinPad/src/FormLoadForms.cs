/*
 * Registered with the Objective-C runtime as FormLoadForms, and adds only the constructors needed
 * to create it from a handle or a nib archive.
 */
using Foundation;
using System;
using System.CodeDom.Compiler;
using AppKit;

namespace VelraLio.Hardware.PinPad
{
	[Register ("FormLoadForms")]
	public class FormLoadForms : NSWindow
	{
		public FormLoadForms (IntPtr handle) : base (handle)
		{
		}

	    [Export("initWithCoder:")]
	    public FormLoadForms(NSCoder coder) : base(coder)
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
