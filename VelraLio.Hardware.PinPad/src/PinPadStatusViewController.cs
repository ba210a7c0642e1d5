/*
 * Shows the progress of a pin pad operation as a stack of panels and writes the operator's button
 * choices to the static DeviceInteractions.InteractionModel. Each constructor hooks Worker's
 * completion handler and creates the model if it is missing. ViewDidLoad hides every panel, then
 * shows panels from the model's flags. ViewDidAppear starts the device operation with Swipe and
 * Worker. Buttons set Cancelled, FormResponse or LocalRetCardType on the model. When Worker
 * completes, pending UI events are pumped for about a second and then the application's modal
 * session is stopped.
 */
using System;
using System.ComponentModel;
using System.Threading;

using AppKit;

using Common.Utilities.Classes;
using Common.Utilities.Entities;
using Common.Utilities.Entities.Enumerations;
using Common.Utilities.Entities.Enumerations.Pp;
using Common.Utilities.Utilities;

using Foundation;

using PinPadDevice2.BELTELORPinpadLib.Classes;

using VelraLio.Hardware.PinPad.Classes;
using VelraLio.Hardware.PinPad.Devices;
using VelraLio.Hardware.PinPad.UI;

namespace VelraLio.Hardware.PinPad
{
    public partial class PinPadStatusViewController : NSViewController
    {
        #region Properties

        #region Public

        /// <summary>
        /// StartTransaction passes this worker to PerformPinPadOperation, and its completion
        /// handler ends the modal session.
        /// </summary>
        public BackgroundWorker Worker = new BackgroundWorker();

        #endregion

        public new PinPadStatusView View
        {
            get { return (PinPadStatusView)base.View; }
        }

        /// <summary>
        /// Passed unchanged to PerformPinPadOperation when the view appears.
        /// </summary>
        public Features Swipe { get; set; }

        #endregion

        #region Constructors

        public PinPadStatusViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public PinPadStatusViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public PinPadStatusViewController() : base("PinPadStatusView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
            // All three constructors run this, so each instance attaches the completion handler
            // once, and the model exists before ViewDidLoad reads it.
            ConstructorHandling();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The panels are added in this order, and that order is their order in the stack.
        /// Autoresizing-mask constraints are turned off so that the stack view's own constraints
        /// place each panel.
        /// </summary>
        public override void AwakeFromNib()
        {
            panel_Status.TranslatesAutoresizingMaskIntoConstraints = false;
            StackPanel.AddView(panel_Status, NSStackViewGravity.Center);

            panel_Image.TranslatesAutoresizingMaskIntoConstraints = false;
            StackPanel.AddView(panel_Image, NSStackViewGravity.Center);

            panel_Memo.TranslatesAutoresizingMaskIntoConstraints = false;
            StackPanel.AddView(panel_Memo, NSStackViewGravity.Center);

            panel_Cancel.TranslatesAutoresizingMaskIntoConstraints = false;
            StackPanel.AddView(panel_Cancel, NSStackViewGravity.Center);

            panel_DebitCredit.TranslatesAutoresizingMaskIntoConstraints = false;
            StackPanel.AddView(panel_DebitCredit, NSStackViewGravity.Center);

            panel_OkRetryDecline.TranslatesAutoresizingMaskIntoConstraints = false;
            StackPanel.AddView(panel_OkRetryDecline, NSStackViewGravity.Center);

            panel_YesNo.TranslatesAutoresizingMaskIntoConstraints = false;
            StackPanel.AddView(panel_YesNo, NSStackViewGravity.Center);

            base.AwakeFromNib();
        }

        private void ConstructorHandling()
        {
            Worker.RunWorkerCompleted += Worker_RunWorkerCompleted;

            // The model is static and shared, so it is created only when absent. An existing model
            // keeps its flags, such as WindowCloseStopModal.
            if (DeviceInteractions.InteractionModel == null)
            {
                DeviceInteractions.InteractionModel = new VelraLio.Hardware.PinPad.Models.ModelDeviceInteraction();
            }
        }

        private void ShowYesNo()
        {
            StackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(DeviceInteractions.InteractionModel.ShowYesNo), panel_YesNo);
        }

        /// <summary>
        /// Visibility and enabled state both follow the flag. The title is written as "Cancel" on
        /// every call, replacing any earlier title.
        /// </summary>
        private void ShowCancel(bool enabled)
        {
            StackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(enabled), panel_Cancel);
            buttonCancelOutlet.Title = "Cancel";
            buttonCancelOutlet.Enabled = enabled;
        }

        /// <summary>
        /// The panel is always made visible; each of the three buttons is enabled separately. The
        /// helpers below run their changes on the main thread, so this can be called from another
        /// thread.
        /// </summary>
        private void ShowOkRetryDecline(bool okEnabled, bool retryEnabled, bool declineEnabled)
        {
            SetPanelOkRetryDeclineVisible(true);

            SetButtonOkEnabled(okEnabled);

            SetButtonRetryEnabled(retryEnabled);

            SetButtonDeclineEnabled(declineEnabled);
        }

        private void SetPanelOkRetryDeclineVisible(bool visible)
        {
            // InvokeOnMainThread runs the change synchronously on the main thread, where AppKit
            // views must be changed.
            InvokeOnMainThread(() => StackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(visible),
                                                                      panel_OkRetryDecline));
        }

        private void SetButtonOkEnabled(bool okEnabled)
        {
            InvokeOnMainThread(() => buttonOkOutlet.Enabled = okEnabled);
        }

        private void SetButtonRetryEnabled(bool retryEnabled)
        {
            InvokeOnMainThread(() => buttonRetryOutlet.Enabled = retryEnabled);
        }

        private void SetButtonDeclineEnabled(bool declineEnabled)
        {
            InvokeOnMainThread(() => buttonDeclineOutlet.Enabled = declineEnabled);
        }

        private void ShowStatusMessage(string message)
        {
            StackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(true), panel_Status);

            // The label holds at most 50 characters. An 80-character message shows its first 50,
            // and a message of exactly 50 takes the else branch, where Substring(0, 50) keeps all
            // of it.
            if (message.Length < 50)
            {
                label_status.StringValue = message;
            }
            else
            {
                label_status.StringValue = message.Substring(0, 50);
            }
        }

        private void ShowLongMessage()
        {
            // Long text goes to the memo view in full, without the 50-character cut, and the
            // status panel is hidden instead.
            StackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(false), panel_Status);
            StackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(true), panel_Memo);
            textBox_Memo.Value = DeviceInteractions.InteractionModel.StatusMessage;
        }

        private void ShowImage(string path)
        {
            InvokeOnMainThread(() =>
            {
                // The previous image is disposed before it is replaced or cleared.
                if (pictureBox_image.Image != null)
                {
                    pictureBox_image.Image.Dispose();
                    pictureBox_image.Image = null;
                }

                if (path != null)
                {
                    StackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(true), panel_Image);
                    pictureBox_image.Image = new NSImage(path);
                }
                else
                {
                    // With a null path the panel is still shown, but it has no image.
                    StackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(true), panel_Image);
                }
            });
        }

        /// <summary>
        /// Hides all seven panels and releases any image, giving SetUiProperties a blank starting
        /// state.
        /// </summary>
        private void HideAll()
        {
            StackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(false), panel_Status);
            StackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(false), panel_Image);
            StackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(false), panel_Memo);
            StackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(false), panel_Cancel);
            StackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(false), panel_DebitCredit);
            StackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(false), panel_OkRetryDecline);
            StackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(false), panel_YesNo);

            DisposeImage();
        }

        private void DisposeImage()
        {
            if (pictureBox_image.Image == null) return;
            pictureBox_image.Image.Dispose();
            pictureBox_image.Image = null;
        }

        /// <summary>
        /// Sets the message, Cancel, Yes/No, image and Debit/Credit panels from the model. The
        /// Ok/Retry/Decline panel is not touched, so it stays hidden after HideAll until
        /// UpdatePcSignature shows it.
        /// </summary>
        private void SetUiProperties()
        {
            var interactionModel = DeviceInteractions.InteractionModel;

            if (interactionModel.ShowLongMessage)
            {
                ShowLongMessage();
            }
            else
            {
                ShowStatusMessage(interactionModel.StatusMessage);
            }

            ShowCancel(interactionModel.ShowCancel);

            ShowYesNo();

            if (interactionModel.ShowImage) ShowImage(interactionModel.ShowImagePath);

            else StackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(false), panel_Image);

            StackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(interactionModel.ShowDebitCredit), panel_DebitCredit);
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            SetupForTransaction();
        }

        public void SetupForTransaction()
        {
            // Cancelled is reset before the panels are rebuilt, so a cancel from an earlier
            // transaction does not carry into this one.
            DeviceInteractions.InteractionModel.Cancelled = false;

            HideAll();

            SetUiProperties();
        }

        /// <summary>
        /// The operation starts on every appearance, not only the first.
        /// </summary>
        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            StartTransaction();
        }

        #endregion

        #region Methods

        public void StartTransaction()
        {
            DeviceInteractions.PerformPinPadOperation(Swipe, Worker);
        }

        /// <summary>
        /// A non-null file shows the signature and enables Ok, Retry and Decline. A null file
        /// clears the image and shows no buttons.
        /// </summary>
        public void UpdatePcSignature(string signatureFile)
        {
            ShowImage(signatureFile);

            if (signatureFile == null) return;

            ShowOkRetryDecline(true, true, true);
        }

        #region Workers

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Four passes of 250 ms give about one second of event pumping, so queued UI updates
            // are handled before StopModal ends the modal loop.
            for (var i = 0; i < 4; i++)
            {
                CrossPlatformUtilities.ApplicationDoEvents();
                Thread.Sleep(250);
            }
            NSApplication.SharedApplication.StopModal();
        }

        #endregion

        #region Acion Control Delegate

        public void SetClosing()
        {
            // Runs on the main thread, so it can be called while the worker is running.
            InvokeOnMainThread(() =>
            {
                buttonCancelOutlet.StringValue = "Closing";
                buttonCancelOutlet.Enabled = false;
            });
        }

        /// <summary>
        /// Ok and Retry set only FormResponse; Decline, Yes and No also set Cancelled to true.
        /// </summary>
        partial void buttonOkAction(NSObject sender)
        {
            DeviceInteractions.InteractionModel.FormResponse = PcResponse.Accept;
        }

        partial void buttonRetryAction(NSObject sender)
        {
            DeviceInteractions.InteractionModel.FormResponse = PcResponse.Retry;
        }

        partial void buttonDeclineAction(NSObject sender)
        {
            DeviceInteractions.InteractionModel.Cancelled = true;
            DeviceInteractions.InteractionModel.FormResponse = PcResponse.Decline;
        }

        partial void buttonYesAction(NSObject sender)
        {
            DeviceInteractions.InteractionModel.Cancelled = true;
            DeviceInteractions.InteractionModel.FormResponse = PcResponse.Yes;
        }

        partial void buttonNoAction(NSObject sender)
        {
            DeviceInteractions.InteractionModel.Cancelled = true;
            DeviceInteractions.InteractionModel.FormResponse = PcResponse.No;
        }

        /// <summary>
        /// Credit and Debit both disable the two buttons, so only the first click records a card
        /// type. Both set Cancelled to true.
        /// </summary>
        partial void buttonCreditAction(NSObject sender)
        {
            DeviceInteractions.InteractionModel.Cancelled = true;
            buttonCreditOutlet.Enabled = false;
            buttonDebitOutlet.Enabled = false;
            DeviceInteractions.InteractionModel.LocalRetCardType = CardTypes.Credit;
        }

        partial void buttonDebitAction(NSObject sender)
        {
            DeviceInteractions.InteractionModel.Cancelled = true;
            buttonCreditOutlet.Enabled = false;
            buttonDebitOutlet.Enabled = false;
            DeviceInteractions.InteractionModel.LocalRetCardType = CardTypes.Debit;
        }

        partial void buttonCancelAction(NSObject sender)
        {
            CancelButtonActions();
        }

        /// <summary>
        /// Public so code outside the button action can run the same cancel steps. The button is
        /// changed directly on the calling thread.
        /// </summary>
        public void CancelButtonActions()
        {
            DeviceInteractions.InteractionModel.Cancelled = true;
            buttonCancelOutlet.StringValue = "Cancelling...";
            buttonCancelOutlet.Enabled = false;
        }

        #endregion

        #endregion
    }
}
