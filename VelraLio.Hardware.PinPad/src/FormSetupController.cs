/*
 * Loads the FormSetup window and replaces its content with the view of a new SetupViewController.
 * It ties the window's closing to ending the application's modal session. The shared interaction
 * model's WindowCloseStopModal flag is cleared when the window loads and set again just before
 * StopModal when the window closes.
 */
using System;
using Foundation;
using AppKit;

using Common.Utilities.Utilities;

using VelraLio.Hardware.PinPad.Classes;

namespace VelraLio.Hardware.PinPad
{
    public partial class FormSetupController : NSWindowController
    {
        #region Constructors

        // Called when created from unmanaged code
        public FormSetupController(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public FormSetupController(NSCoder coder) : base(coder)
        {
        }

        // Call to load from the XIB/NIB file
        public FormSetupController() : base("FormSetup")
        {
        }

        #endregion

        #region Overrides

        public override void AwakeFromNib()
        {
            var setup = new SetupViewController();
            // Closing the window from the setup view raises WillClose, so this path also ends the
            // modal session.
            setup.CloseSetupWindow += (source, e) => Close();

            Window.WillClose += Window_WillClose;
            Window.ContentView = setup.View;

            Window.Center();

            DeviceInteractions.InteractionModel.WindowCloseStopModal = false;

            // SetupUi is called only when IsOsx109 returns true.
            if (OsxUtilities.IsOsx109()) setup.SetupUi();

            base.AwakeFromNib();
        }

        private void Window_WillClose(object sender, EventArgs e)
        {
            // The flag is set before StopModal, so it is already true once the modal loop returns.
            DeviceInteractions.InteractionModel.WindowCloseStopModal = true;

            NSApplication.SharedApplication.StopModal();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The cast throws InvalidCastException if the nib's window is not a FormSetup.
        /// </summary>
        public new FormSetup Window
        {
            get { return (FormSetup)base.Window; }
        }

        #endregion
    }
}
