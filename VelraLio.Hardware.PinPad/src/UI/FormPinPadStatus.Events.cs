/*
 * Button handlers report the operator's choice by setting flags on the shared device interaction
 * model, which the device side reads while this form stays open. Every button sets UiResponse so
 * the waiting side knows a choice was made, and the other fields say which one. Decline, Yes, No,
 * Credit, Debit and Cancel also raise Cancelled; Ok and Retry do not. The form itself closes only
 * from the worker's completion handler.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using VelraLio.Hardware.PinPad.Devices;
using VelraLio.Hardware.PinPad.Classes;

namespace VelraLio.Hardware.PinPad.UI {
    partial class FormPinPadStatus {
        #region Private Delegates
        /// <summary>
        /// Parameterless delegate used to re-run SetClosing on the UI thread through Invoke.
        /// </summary>
        private delegate void SetCloseCallback();
        /// <summary>
        /// Same shape, used by DisableCancel and EnableCancel to marshal themselves onto the UI
        /// thread.
        /// </summary>
        private delegate void SetDiableCallback();
        #endregion

        #region DoWork Event Handlers
        /// <summary>
        /// DoEvents first handles pending UI messages. closedByWorker must be set before Close so
        /// FormClosing lets the close through instead of turning it into a cancel request.
        /// DialogResult OK ends the ShowDialog call waiting in PerformPinPadOperation.
        /// </summary>
        private void backgroundWorker_PPD_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            Application.DoEvents();
            closedByWorker = true;
            DialogResult = DialogResult.OK;
            Close();
        }
        #endregion

        #region UiButton Clicks
        private void button_Ok_Click(object sender, EventArgs e) {
            // UiResponse marks that a button was pressed; FormResponse carries which answer it
            // was.
            DeviceAccessor.DeviceInteractions.InteractionModel.UiResponse = true;
            DeviceAccessor.DeviceInteractions.InteractionModel.FormResponse = PcResponse.Accept;
        }

        private void button_Retry_Click(object sender, EventArgs e) {
            DeviceAccessor.DeviceInteractions.InteractionModel.UiResponse = true;
            DeviceAccessor.DeviceInteractions.InteractionModel.FormResponse = PcResponse.Retry;
        }

        private void button_Decline_Click(object sender, EventArgs e) {
            DeviceAccessor.DeviceInteractions.InteractionModel.UiResponse = true;
            DeviceAccessor.DeviceInteractions.InteractionModel.Cancelled = true;
            DeviceAccessor.DeviceInteractions.InteractionModel.FormResponse = PcResponse.Decline;
        }

        private void button_Yes_Click(object sender, EventArgs e) {
            DeviceAccessor.DeviceInteractions.InteractionModel.UiResponse = true;
            DeviceAccessor.DeviceInteractions.InteractionModel.Cancelled  = true;
            DeviceAccessor.DeviceInteractions.InteractionModel.FormResponse = PcResponse.Yes;
        }

        private void button_No_Click(object sender, EventArgs e) {
            DeviceAccessor.DeviceInteractions.InteractionModel.UiResponse = true;
            DeviceAccessor.DeviceInteractions.InteractionModel.Cancelled = true;
            DeviceAccessor.DeviceInteractions.InteractionModel.FormResponse = PcResponse.No;
        }

        private void button_Credit_Click(object sender, EventArgs e) {
            DeviceAccessor.DeviceInteractions.InteractionModel.UiResponse = true;
            DeviceAccessor.DeviceInteractions.InteractionModel.Cancelled  = true;
            // Both card-type buttons are disabled so only the first choice is recorded in
            // LocalRetCardType.
            button_Credit.Enabled = false;
            button_Debit.Enabled = false;
            DeviceAccessor.DeviceInteractions.InteractionModel.LocalRetCardType = CardTypes.Credit;
        }
        private void button_Debit_Click(object sender, EventArgs e) {
            DeviceAccessor.DeviceInteractions.InteractionModel.UiResponse = true;
            DeviceAccessor.DeviceInteractions.InteractionModel.Cancelled  = true;
            button_Credit.Enabled = false;
            button_Debit.Enabled = false;
            DeviceAccessor.DeviceInteractions.InteractionModel.LocalRetCardType = CardTypes.Debit;
        }
        /// <summary>
        /// cancel and trigger the cancel flags for the device.
        /// </summary>
        private void button_Cancel_Click(object sender, EventArgs e) {
            // Cancel only raises the flags, and the form stays open until the worker completes, so
            // the button shows progress and is disabled against repeat presses.
            DeviceAccessor.DeviceInteractions.InteractionModel.UiResponse = true;
            DeviceAccessor.DeviceInteractions.InteractionModel.Cancelled  = true;
            button_Cancel.Text = "Cancelling...";
            button_Cancel.Enabled = false;
        }
        #endregion

    }
}
