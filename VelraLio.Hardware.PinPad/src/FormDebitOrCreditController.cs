/*
 * Window controller that loads the FormDebitOrCredit nib when built with no arguments and exposes
 * its window typed as FormDebitOrCredit; the cast throws if the nib holds another window type.
 */
using Foundation;
using System;
using AppKit;

namespace VelraLio.Hardware.PinPad
{
  public class FormDebitOrCreditController : NSWindowController
  {
    public FormDebitOrCreditController(IntPtr handle)
      : base(handle)
    {
    }

    [Export("initWithCoder:")]
    public FormDebitOrCreditController(NSCoder coder)
      : base(coder)
    {
    }

    public FormDebitOrCreditController()
      : base("FormDebitOrCredit")
    {
    }

    public override void AwakeFromNib()
    {
      base.AwakeFromNib();
    }

    public new FormDebitOrCredit Window
    {
      get { return (FormDebitOrCredit)base.Window; }
    }
  }
}
