/*
 * A top-most status window that runs one pin pad operation and mirrors the shared device
 * interaction model onto its controls. ShowScreen first lays out the panels from the model's
 * flags, then hands the private BackgroundWorker to DeviceAccessor.DeviceInteractions and blocks
 * in ShowDialog. The window closes only through the worker's completion handler, after which the
 * model's Response is returned. Methods that may be called from other threads check InvokeRequired
 * and re-enter themselves on the UI thread. While the model's KeepOpen is true, which Load sets
 * and a worker-driven close clears, the form keeps pulling itself to the front.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using VelraLio.Hardware.PinPad;
using VelraLio.Hardware.PinPad.Devices;
using VelraLio.Hardware.PinPad.Classes;
using VelraLio.Hardware.PinPad.Helper;
using static VelraLio.Hardware.PinPad.Helper.Utility;

namespace VelraLio.Hardware.PinPad.UI {
    internal partial class FormPinPadStatus : Form {
        /// <summary>
        /// Win32 keyboard input call, used once in the Shown handler with all-zero arguments just
        /// before Activate.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, int dwExtraInfo);

        /// <summary>
        /// Name of the entry assembly, or null when there is none or it cannot be read. A name
        /// containing RCM in any case turns on the stay-in-front behaviour in the Shown handler.
        /// </summary>
        private readonly string _callingApplication;
        /// <summary>
        /// Set only by the worker completion handler; FormClosing lets a close go through only when
        /// this is true.
        /// </summary>
        private bool closedByWorker;

        /// <summary>
        /// Handed to the device layer by PerformPinPadOperation, and its completion is what closes
        /// the form.
        /// </summary>
        private readonly System.ComponentModel.BackgroundWorker _worker = new System.ComponentModel.BackgroundWorker();

        public FormPinPadStatus() {
            InitializeComponent();

            // Subscribed before any operation can start, so completion always reaches the close
            // logic.
            _worker.RunWorkerCompleted += backgroundWorker_PPD_RunWorkerCompleted;

            _callingApplication = null;
            try {
                Assembly asm = Assembly.GetEntryAssembly();
                AssemblyName asmName = null;
                if (asm != null) {
                    asmName = asm.GetName();
                }
                if (asmName != null) {
                    _callingApplication = asmName.Name;
                }
            } catch(Exception ex) {
                _callingApplication = null;
                Log.LogMessage(ex.Message);
            }

            //needed for retail UI
            if (DeviceAccessor.DeviceInteractions != null &&
                DeviceAccessor.DeviceInteractions.InteractionModel == null) {
                // Ensures a model exists, since the handlers below dereference it without null
                // checks.
                DeviceAccessor.DeviceInteractions.InteractionModel = new Models.ModelDeviceInteraction();
            }

            // Starts with every panel hidden; SetUiProperties later shows only those the model
            // asks for.
            HideAll();

            if (_callingApplication != null &&
                DeviceAccessor.DeviceInteractions      != null &&
                DeviceAccessor.DeviceInteractions.InteractionModel == null &&
                _callingApplication.ToUpper().Contains("RCM") &&
                DeviceAccessor.DeviceInteractions.SuppressStatusUi
            ) {
                Hide();
            }

            // The control box, and with it the window's close button, is available only in
            // debug-secure mode.
            if (Common.Utilities.Settings.Mode.isDebugSecure) {
                ControlBox = true;
            }
            else {
                ControlBox = false;
            }
        }

        /// <summary>
        /// just set the size of the window to what it contains
        /// </summary>
        private void RightSizeWindow() {
			// These seeds are widened only by visible direct children of the form. Per the
			// designer, that is flowLayoutPanel1 at (8,10) sized 376x567, giving top 10, bottom
			// 577, left 8 and right 384.
			int topMost = 100;
			int bottomMost = 50;
			int leftMost = 100;
			int rightMost = 0;

			foreach (Control c in Controls) {
				if (c.Visible) {
					if (c.Top < topMost) {
						topMost = c.Top;
					}
					if (c.Top + c.Height > bottomMost) {
						bottomMost = c.Top + c.Height;
					}
					if (c.Left < leftMost) {
						leftMost = c.Left;
					}
					if (c.Left + c.Width > rightMost) {
						rightMost = c.Left + c.Width;
					}
				}
			}
			// borderWidth is the total horizontal chrome; titlebarHeight is the vertical chrome
			// minus that same amount.
			int borderWidth = Width - ClientSize.Width;   // Gets the Border Width
			int titlebarHeight = Height - ClientSize.Height - borderWidth; //gets the height of the top bar.

			// Adding leftMost and topMost again mirrors the near margin on the far side. In the
			// example, Width becomes 8 + 384 + border.
			Width = leftMost + rightMost + borderWidth;
			Height = topMost + bottomMost + titlebarHeight + borderWidth;
		}



        #region ShowPanel_ functions

        /// <summary>
        /// shows a 50 char status on the UI.
        /// </summary>
        /// <remarks>truncates the status to 50 chars increasing size of the form can cause issues with the rest of the UI
        ///          display.
        /// </remarks>
        void ShowStatusMessage(string message) {
            panel_Status.Visible = true;

            // Messages of 50 or more characters are cut to their first 50. message must not be
            // null, since Length is read.
            if (message.Length < 50)
            {
                label_Status.Text = message;
            }
            else
            {
                label_Status.Text = message.Substring(0, 50);
            }

            // Auto Center (if PPad has resized window)
            if (panel_Status.Width > label_Status.Width)
            {
                // label_Status is AutoSize, so its Width already fits the new text. For example, a
                // 370 panel and a 110 label give Left 130; a label as wide as the panel keeps its
                // old Left.
                label_Status.Left = (panel_Status.Width - label_Status.Width) / 2;
            }
        }

        void ShowYesNo() {
            panel_YesNo.Visible = DeviceAccessor.DeviceInteractions.InteractionModel.ShowYesNo;
        }

        void ShowCancel(bool enabled) {
            panel_Cancel.Visible = enabled;
            // Resets the text that an earlier cancel or close left as "Cancelling..." or
            // "Closing".
            button_Cancel.Text = "Cancel";
            button_Cancel.Enabled = enabled;
        }

        internal void ShowOkRetryDecline(bool okEnabled, bool retryEnabled, bool declineEnabled) {
            // Each step marshals itself to the UI thread separately, so this can be called from
            // any thread.
            SetPanelOkRetryDeclineVisible(true);
            SetButtonOkEnabled(okEnabled);
            SetButtonRetryEnabled(retryEnabled);
            SetButtonDeclineEnabled(declineEnabled);
        }


        private delegate void SetPanelOkRetryDeclineVisibleCallback(bool visible);

        private void SetPanelOkRetryDeclineVisible(bool visible) {
            if (panel_OkRetryDecline.InvokeRequired) {
                SetPanelOkRetryDeclineVisibleCallback d = SetPanelOkRetryDeclineVisible;

                Invoke(d, new object[] {visible});
            }
            else {
                panel_OkRetryDecline.Visible = visible;
                // Showing another panel changes the autosized flow layout, so the window is
                // refitted.
                RightSizeWindow();
            }
        }

        private delegate void SetButtonOkEnabledCallback(bool enabled);
        
        private void SetButtonOkEnabled(bool okEnabled) {
            if (button_Ok.InvokeRequired) {
                SetButtonOkEnabledCallback d = SetButtonOkEnabled;

                Invoke(d, new object[] {okEnabled});
            }
            else {
                button_Ok.Enabled = okEnabled;
                if (okEnabled) {
                    // With Ok as AcceptButton, Enter presses Ok. Passing false later does not
                    // clear AcceptButton.
                    AcceptButton = button_Ok;
                }
            }
        }

        private delegate void SetButtonRetryEnabledCallback(bool enabled);

        private void SetButtonRetryEnabled(bool retryEnabled) {
            // The thread check uses button_Ok; every control here belongs to the form's UI thread.
            if (button_Ok.InvokeRequired) {
                SetButtonRetryEnabledCallback d = SetButtonRetryEnabled;

                Invoke(d, new object[] {retryEnabled});
            }
            else {
                button_Retry.Enabled = retryEnabled;
            }
        }

        private delegate void SetButtonDeclineEnabledCallback(bool enabled);

        private void SetButtonDeclineEnabled(bool declineEnabled) {
            if (button_Ok.InvokeRequired) {
                SetButtonDeclineEnabledCallback d = SetButtonDeclineEnabled;

                Invoke(d, new object[] {declineEnabled});
            }
            else {
                button_Decline.Enabled = declineEnabled;
            }
        }

        void ShowLongMessage() {
            panel_Status.Visible = false;
            textBox_Memo.Visible = true;
            textBox_Memo.Text = DeviceAccessor.DeviceInteractions.InteractionModel.StatusMessage;
        }

        private delegate void SetSignaturePanelImageCallback(string path);
        /// <summary>
        /// loads a picture from file to be shown
        /// </summary>
        void ShowImage(string path) {
            if (pictureBox_Image.InvokeRequired) {
                SetSignaturePanelImageCallback d = ShowImage;
                Invoke(d, new object[] {path});
            }
            else {
                // The previous bitmap is disposed first, releasing its memory and the file GDI+
                // holds open, before a new file is loaded.
                if (pictureBox_Image.Image != null) {
                    pictureBox_Image.Image.Dispose();
                    pictureBox_Image.Image = null;
                }
                if (path != null) {
                    panel_Image.Visible = true;
                    pictureBox_Image.Image = new Bitmap(path);
                }
                else {
                    // A null path still shows the panel, with an empty picture box.
                    panel_Image.Visible = true;
                }
            }
        }

        /// <summary>
        /// makes sure the picture is fully disposed.
        /// </summary>
        void DisposeImage() {
            if (pictureBox_Image.Image == null) {
                return;
            }
            pictureBox_Image.Image.Dispose();
            pictureBox_Image.Image = null;
        }

        /// <summary>
        /// reset the UI.
        /// </summary>
        void HideAll() {
            // Only the flow panel's children are hidden; the flow panel itself stays visible.
            foreach (Control c in flowLayoutPanel1.Controls) {
                c.Visible = false;
            }
            DisposeImage();
        }
        #endregion ShowPanel_ functions

        #region Events

        /// <summary>
        /// closing the form
        /// </summary>
        /// <remarks>upon closing then we want to hide any statuses while it closes</remarks>
        private void Form_PinPadStatus_FormClosing(object sender, FormClosingEventArgs e) {
            // A close not started by the worker, such as the user's, becomes a cancel request. The
            // flags are raised for the device side, and the close is refused until the worker
            // finishes.
            if (!closedByWorker) {
                DeviceAccessor.DeviceInteractions.InteractionModel.Cancelled = true;
                DeviceAccessor.DeviceInteractions.InteractionModel.WindowWasClosed = true;
                button_Cancel.Text = "Cancelling...";
                button_Cancel.Enabled = false;
                e.Cancel = true;
            }
            else {
                // Clearing KeepOpen stops the stay-in-front timer and silences the Deactivate and
                // Leave handlers.
                DeviceAccessor.DeviceInteractions.InteractionModel.KeepOpen = false;
                HideAll();
            }
        }

        /// <summary>
        /// forces keep open and cancel false.
        /// </summary>
        private void Form_PinPadStatus_Load(object sender, EventArgs e) {
            // Reset on each load, so a cancel from an earlier operation does not carry over.
            DeviceAccessor.DeviceInteractions.InteractionModel.KeepOpen = true;
            DeviceAccessor.DeviceInteractions.InteractionModel.Cancelled = false;
        }

        /// <summary>
        /// True only in debug-secure mode, which lets the stay-in-front behaviour run without an
        /// RCM host.
        /// </summary>
        private bool TestStayOnTop {
            get {
                if (!Common.Utilities.Settings.Mode.isDebugSecure) {
                    return false;
                }

                return true;
            }
        }
        /// <summary>
        /// initializes the status
        /// </summary>
        /// <remarks>if rcm and suppress status ui then keep the window in front
        ///          while the model says to keep it open.</remarks>
        private void Form_PinPadStatus_Shown(object sender, EventArgs e) {
            // Size and position are recomputed now that the form is showing its final set of
            // panels.
            RightSizeWindow();
            CenterToScreen();
            keybd_event(0, 0, 0, 0);
            Activate();
            if (_callingApplication != null) {
                if (_callingApplication.ToUpper().Contains("RCM") ||
                    TestStayOnTop) {
                    if (DeviceAccessor.DeviceInteractions.SuppressStatusUi) {
                        Show();
                        // Runs only for an RCM or test caller with SuppressStatusUi set. Every 100
                        // ms it brings the window forward while KeepOpen holds, and stops itself
                        // once KeepOpen is cleared.
                        Timer t = new Timer {Interval = 100};
                        t.Tick += delegate(Object o, EventArgs args) {
                            if (DeviceAccessor.DeviceInteractions.InteractionModel.KeepOpen) {
                                HandleWindowFront();
                            }
                            else if (!DeviceAccessor.DeviceInteractions.InteractionModel.KeepOpen) {
                                t.Stop();
                            }
                        };

                        t.Enabled = true;
                        t.Start();
                    }
                }
            }
        }
        #endregion END Events

        #region Public Controls
        /// <summary>
        /// Public entry points may be called off the UI thread. Each re-runs itself through Invoke,
        /// which waits until the UI thread has executed it.
        /// </summary>
        public void DisableCancel() {
            if (InvokeRequired) {
                SetDiableCallback d = DisableCancel;
                Invoke(d);
            }
            else {
                button_Cancel.Enabled = false;
            }
        }

        public void EnableCancel() {
            if (InvokeRequired) {
                SetDiableCallback d = EnableCancel;
                Invoke(d);
            }
            else {
                button_Cancel.Enabled = true;
            }
        }

        public void SetClosing() {
            if (InvokeRequired) {
                SetCloseCallback d = SetClosing;
                Invoke(d);
            }
            else {
                button_Cancel.Text = "Closing";
                button_Cancel.Enabled = false;
            }
        }
        // show form and perform the operation
        // return the outcome of the operation
        public ResponseCodes ShowScreen(Features operation) {
            // Layout has to be applied first, because PerformPinPadOperation blocks in ShowDialog
            // until the operation ends.
            SetUiProperties();
            return PerformPinPadOperation(operation);
        }

        private void SetUiProperties() {
            RightSizeWindow();

            CenterToScreen();

            if (DeviceAccessor.DeviceInteractions.InteractionModel.ShowLongMessage) {
                ShowLongMessage();
            }
            else {
                ShowStatusMessage(DeviceAccessor.DeviceInteractions.InteractionModel.StatusMessage);
            }


            Text = DeviceAccessor.DeviceInteractions.InteractionModel.UiText;

            ShowCancel(DeviceAccessor.DeviceInteractions.InteractionModel.ShowCancel);

            ShowYesNo();

            if (DeviceAccessor.DeviceInteractions.InteractionModel.ShowImage) {
                ShowImage(DeviceAccessor.DeviceInteractions.InteractionModel.ShowImagePath);
            }
            else {
                panel_Image.Visible = false;
            }
            panel_CreditDebit.Visible = DeviceAccessor.DeviceInteractions.InteractionModel.ShowDebitCredit;
            // Wait cursor shown while the device works.
            Cursor.Current = Cursors.WaitCursor;
        }

        public void UpdatePcSignature(string signatureFile) {
            ShowImage(signatureFile);
            // A null file only clears the picture; Ok, Retry and Decline appear only when there is
            // a signature to judge.
            if (signatureFile != null) {
                ShowOkRetryDecline(true, true, true);
                if (button_Ok.InvokeRequired) {
                    Invoke(new MethodInvoker(delegate {
                        button_Ok.Focus();
                    }));
                }
                else {
                    button_Ok.Focus();
                }
            }
        }

        #endregion

        private ResponseCodes PerformPinPadOperation(Features operation) {
            // The device layer starts the operation on the worker. ShowDialog then blocks until
            // the completion handler closes the form, and Response holds the outcome the device
            // side recorded.
            DeviceAccessor.DeviceInteractions.PerformPinPadOperation(operation, _worker);

            ShowDialog();
            return DeviceAccessor.DeviceInteractions.InteractionModel.Response;
        }

        private void FormPinPadStatus_Deactivate(object sender, EventArgs e) {
            // Losing focus while the operation runs pulls the window straight back to the front.
            if (DeviceAccessor.DeviceInteractions.InteractionModel.KeepOpen) {
                HandleWindowFront();
            }
        }

        private void FormPinPadStatus_Leave(object sender, EventArgs e) {
            if (DeviceAccessor.DeviceInteractions.InteractionModel.KeepOpen) {
                HandleWindowFront();
            }
        }

        private void HandleWindowFront() {
            // Restores the window from minimized and reasserts top-most before activating it.
            WindowState = FormWindowState.Normal;
            TopMost = true;
            TopLevel = true;
            Activate();
        }


    }
}
