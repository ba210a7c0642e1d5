// WARNING
//
// This file has been generated automatically by Rider IDE
//   to store outlets and actions made in Xcode.
// If it is removed, they will be lost.
// Manual changes to this file may not be handled correctly.
//
using Foundation;
using System.CodeDom.Compiler;

namespace VelraLio.Hardware.PinPad
{
	[Register ("PinPadStatusViewController")]
	partial class PinPadStatusViewController
	{
		[Outlet]
		AppKit.NSButton buttonCancelOutlet { get; set; }


		[Outlet]
		AppKit.NSButton buttonCreditOutlet { get; set; }


		[Outlet]
		AppKit.NSButton buttonDebitOutlet { get; set; }


		[Outlet]
		AppKit.NSButton buttonDeclineOutlet { get; set; }


		[Outlet]
		AppKit.NSButton buttonNoOutlet { get; set; }


		[Outlet]
		AppKit.NSButton buttonOkOutlet { get; set; }


		[Outlet]
		AppKit.NSButton buttonRetryOutlet { get; set; }


		[Outlet]
		AppKit.NSButton buttonYesOutlet { get; set; }


		[Outlet]
		AppKit.NSTextField label_status { get; set; }


		[Outlet]
		AppKit.NSBox panel_Cancel { get; set; }


		[Outlet]
		AppKit.NSBox panel_DebitCredit { get; set; }


		[Outlet]
		AppKit.NSBox panel_Image { get; set; }


		[Outlet]
		AppKit.NSBox panel_Memo { get; set; }


		[Outlet]
		AppKit.NSBox panel_OkRetryDecline { get; set; }


		[Outlet]
		AppKit.NSBox panel_Status { get; set; }


		[Outlet]
		AppKit.NSBox panel_YesNo { get; set; }


		[Outlet]
		AppKit.NSImageView pictureBox_image { get; set; }


		[Outlet]
		AppKit.NSStackView StackPanel { get; set; }


		[Outlet]
		AppKit.NSTextView textBox_Memo { get; set; }


		[Action ("buttonCancelAction:")]
		partial void buttonCancelAction (Foundation.NSObject sender);


		[Action ("buttonCreditAction:")]
		partial void buttonCreditAction (Foundation.NSObject sender);


		[Action ("buttonDebitAction:")]
		partial void buttonDebitAction (Foundation.NSObject sender);


		[Action ("buttonDeclineAction:")]
		partial void buttonDeclineAction (Foundation.NSObject sender);


		[Action ("buttonNoAction:")]
		partial void buttonNoAction (Foundation.NSObject sender);


		[Action ("buttonOkAction:")]
		partial void buttonOkAction (Foundation.NSObject sender);


		[Action ("buttonRetryAction:")]
		partial void buttonRetryAction (Foundation.NSObject sender);


		[Action ("buttonYesAction:")]
		partial void buttonYesAction (Foundation.NSObject sender);

		void ReleaseDesignerOutlets ()
		{
			if (buttonCancelOutlet != null) {
				buttonCancelOutlet.Dispose ();
				buttonCancelOutlet = null;
			}

			if (buttonCreditOutlet != null) {
				buttonCreditOutlet.Dispose ();
				buttonCreditOutlet = null;
			}

			if (buttonDebitOutlet != null) {
				buttonDebitOutlet.Dispose ();
				buttonDebitOutlet = null;
			}

			if (buttonDeclineOutlet != null) {
				buttonDeclineOutlet.Dispose ();
				buttonDeclineOutlet = null;
			}

			if (buttonNoOutlet != null) {
				buttonNoOutlet.Dispose ();
				buttonNoOutlet = null;
			}

			if (buttonOkOutlet != null) {
				buttonOkOutlet.Dispose ();
				buttonOkOutlet = null;
			}

			if (buttonRetryOutlet != null) {
				buttonRetryOutlet.Dispose ();
				buttonRetryOutlet = null;
			}

			if (buttonYesOutlet != null) {
				buttonYesOutlet.Dispose ();
				buttonYesOutlet = null;
			}

			if (label_status != null) {
				label_status.Dispose ();
				label_status = null;
			}

			if (panel_Cancel != null) {
				panel_Cancel.Dispose ();
				panel_Cancel = null;
			}

			if (panel_DebitCredit != null) {
				panel_DebitCredit.Dispose ();
				panel_DebitCredit = null;
			}

			if (panel_Image != null) {
				panel_Image.Dispose ();
				panel_Image = null;
			}

			if (panel_Memo != null) {
				panel_Memo.Dispose ();
				panel_Memo = null;
			}

			if (panel_OkRetryDecline != null) {
				panel_OkRetryDecline.Dispose ();
				panel_OkRetryDecline = null;
			}

			if (panel_Status != null) {
				panel_Status.Dispose ();
				panel_Status = null;
			}

			if (panel_YesNo != null) {
				panel_YesNo.Dispose ();
				panel_YesNo = null;
			}

			if (pictureBox_image != null) {
				pictureBox_image.Dispose ();
				pictureBox_image = null;
			}

			if (StackPanel != null) {
				StackPanel.Dispose ();
				StackPanel = null;
			}

			if (textBox_Memo != null) {
				textBox_Memo.Dispose ();
				textBox_Memo = null;
			}
		}
	}
}
