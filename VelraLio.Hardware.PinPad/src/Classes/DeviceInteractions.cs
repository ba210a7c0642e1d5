/*
 * Drives a PIN pad device through one shared InteractionModel: each caller-facing method writes
 * its inputs and status text into the model, then runs one Features operation on one of two paths.
 * Either it passes the operation to StatusForm.ShowScreen and returns what that returns, or it
 * uses ProcessWithoutScreen, which calls PerformPinPadOperation with no worker and so reaches
 * worker_DoWork on a new thread that the caller waits for. worker_DoWork picks one
 * PinPadDevice2.MyPinPad call by InteractionModel.Operation, stores Response and returned values
 * in the model, and records them in debug-secure mode. The caller then copies those values into
 * its out parameters. Because the model and StatusForm are shared, operations on one instance must
 * not overlap; SuppressStatusUi and SuppressUiPrompts choose the path, and wait forms are tracked
 * apart in WaitForms.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using VelraLio.Hardware.PinPad.Devices;
using VelraLio.Hardware.PinPad.Devices.Virtual;
using VelraLio.Hardware.PinPad.Emv;
using VelraLio.Hardware.PinPad.Helper;
using VelraLio.Hardware.PinPad.UI;
using VelraLio.Hardware.PinPad.UI.Interfaces;


namespace VelraLio.Hardware.PinPad.Classes
{
    /// <summary>
    /// One instance carries one InteractionModel and one StatusForm that every method reuses, so
    /// operations on the same instance must not overlap. Each method writes the fields it needs,
    /// and any field it leaves alone keeps whatever an earlier call, or the resets in
    /// ProcessWithoutScreen and worker_DoWork, left there.
    /// </summary>
    internal class DeviceInteractions
    {
        /// <summary>
        /// Source of every status window, wait form and debit-or-credit dialog this class uses; the
        /// class creates no UI in any other way.
        /// </summary>
        private readonly IUiFactory _uiFactory;
        /// <summary>
        /// Current status window. It is null before the first fetch and after DeleteStatusWindow.
        /// GetStatusWindow and DebitOrCredit replace it by plain assignment without disposing the
        /// window it held, and only DeleteStatusWindow disposes one.
        /// </summary>
        internal IPinPadStatus StatusForm = null;
        /// <summary>
        /// Chooses between the window path and ProcessWithoutScreen in most prompt methods, and is
        /// also handed to each new window through SetUiSupression.
        /// </summary>
        internal bool SuppressStatusUi { get; set; }
        /// <summary>
        /// Read by DebitOrCredit, YesNoPrompt and PromptSignatureGeneral; in the signature method
        /// either this flag or SuppressStatusUi alone is enough to skip the window.
        /// </summary>
        internal bool SuppressUiPrompts { get; set; }

        /// <summary>
        /// Open wait forms in the order they were added. Lookups take the first form whose Id
        /// equals the text, so while forms are added only through ShowWaitScreen the list holds at
        /// most one form per text.
        /// </summary>
        internal readonly List<IPinPadPleaseWait> WaitForms = new List<IPinPadPleaseWait>();

        /// <summary>
        /// Shared input and output record for every operation. Callers fill inputs, worker_DoWork
        /// reads them and writes Response and the returned values, and callers copy those out
        /// afterwards.
        /// </summary>
        internal Models.ModelDeviceInteraction InteractionModel = new Models.ModelDeviceInteraction();

        internal DeviceInteractions(IUiFactory uiFactory)
        {
            _uiFactory = uiFactory;
        }

        /// <summary>
        /// Independent of InteractionModel, StatusForm and the device: it shows the factory's
        /// dialog and returns that dialog's result as is.
        /// </summary>
        internal CrossPlatformDialogResults PromptDebitCredit()
        {
            return _uiFactory.ReturnPinPadDebitOrCredit().Show();
        }

        /// <summary>
        /// Wait forms are keyed by their text. Showing the same text again reshows the existing
        /// form instead of adding another.
        /// </summary>
        internal void ShowWaitScreen(string waitText)
        {
            // Id is compared with ordinary string equality, so texts that differ only in case or
            // spacing get separate forms.
            var form = WaitForms.FirstOrDefault(form0 => form0.Id == waitText);
            if (form == null)
            {
                // The count taken before Add is the index the new form receives. Example: with two
                // forms in the list, index is 2, Add places the new form at position 2, and
                // WaitForms[index] refers to it.
                var index = WaitForms.Count;
                WaitForms.Add(_uiFactory.ReturnPinPadPleaseWait());
                // SetupForm runs before Show so the form already carries the text that later
                // ShowWaitScreen and CloseWaitScreen calls match against.
                WaitForms[index].SetupForm(waitText);
                WaitForms[index].Show();
            }
            else
            {
                // A matching form is shown again and nothing is added, so repeated calls with the
                // same text do not grow the list.
                form.Show();
            }
        }

        internal void GetStatusWindow()
        {
            // A new window replaces the reference on each call; a window that StatusForm already
            // held is not disposed here.
            StatusForm = _uiFactory.ReturnPinPadStatus();
            StatusForm.SetUiSupression(SuppressStatusUi);
        }

        /// <summary>
        /// When ignoreSuppressUi is true the window is never suppressed, even if SuppressStatusUi
        /// is set.
        /// </summary>
        internal void GetStatusWindow(bool ignoreSuppressUi)
        {
            StatusForm = _uiFactory.ReturnPinPadStatus();
            // Example: SuppressStatusUi true and ignoreSuppressUi true gives true & false, so
            // false is passed and the window is shown. With ignoreSuppressUi false the value
            // passed equals SuppressStatusUi.
            StatusForm.SetUiSupression(SuppressStatusUi & !ignoreSuppressUi);
        }

        /// <summary>
        /// Safe to call when no window exists. Afterwards StatusForm is null, so callers must fetch
        /// it again before use.
        /// </summary>
        internal void DeleteStatusWindow()
        {
            if (StatusForm == null)
            {
                return;
            }

            // Dispose runs before the reference is cleared, so the window is released before the
            // field stops pointing to it.
            StatusForm.Dispose();
            StatusForm = null;
        }

        /// <summary>
        /// Closes and forgets the form with this text. Unknown text does nothing.
        /// </summary>
        internal void CloseWaitScreen(string waitText)
        {
            // Same first-match lookup as ShowWaitScreen, so it finds the form that call created
            // for this text.
            var form = WaitForms.FirstOrDefault(form0 => form0.Id == waitText);
            if (form == null)
            {
                return;
            }

            // The form is closed before it leaves the list; a later ShowWaitScreen with the same
            // text then builds a new form instead of reshowing this closed one.
            form.Close();
            WaitForms.Remove(form);
        }

        /// <summary>
        /// StatusForm is dereferenced without a null check, unlike SetClosing. A window must exist
        /// whenever status UI is not suppressed.
        /// </summary>
        internal void DisableCancel()
        {
            if (!SuppressStatusUi)
            {
                StatusForm.DisableCancel();
            }
        }

        internal void SetClosing()
        {
            if (!SuppressStatusUi)
            {
                // The null-conditional call makes this a no-op when no window exists, as after a
                // screenless operation has deleted it.
                StatusForm?.SetClosing();
            }
        }

        /// <summary>
        /// Sets Operation and clears FormResponse, then runs worker_DoWork. With a null worker it
        /// runs inline on the calling thread and returns when the work is done. With a worker it
        /// runs asynchronously and returns at once.
        /// </summary>
        internal void PerformPinPadOperation(Features operation, System.ComponentModel.BackgroundWorker worker)
        {
            // The null-worker path skips both the IsBusy guard and the SupportsFeature check,
            // writes the same two model fields, and runs the work inline.
            if (worker == null)
            {
                InteractionModel.Operation = operation;
                InteractionModel.FormResponse = PcResponse.NoResponse;
                // worker_DoWork never reads sender or e, so null for both is enough.
                worker_DoWork(null, null);
                return;
            }

            // A busy worker means an operation is already in flight. Failure is recorded and
            // nothing is started, and Operation is left as it was.
            if (worker.IsBusy)
            {
                InteractionModel.Response = ResponseCodes.Failure; //device should not allow multiple async calls. being busy indicates uncoordinated calls
                return;
            }

            // The handler is attached on every call that reaches this point. Any earlier
            // attachment is removed first, so a reused worker runs worker_DoWork once per
            // RunWorkerAsync.
            worker.DoWork -= worker_DoWork;
            worker.DoWork += worker_DoWork;
            InteractionModel.Operation = operation;
            InteractionModel.FormResponse = PcResponse.NoResponse;

            // NotSupportedByDevice is only recorded here; the worker still starts. The switch can
            // then overwrite Response with the device's own result.
            if (!PinPadDevice2.MyPinPad.SupportsFeature(InteractionModel.Operation))
            {
                InteractionModel.Response = ResponseCodes.NotSupportedByDevice;
            }

            InteractionModel.Operation = operation;
            // RunWorkerAsync raises DoWork on a thread-pool thread, so worker_DoWork writes into
            // InteractionModel there after this method has returned. Results are complete only
            // once the worker finishes, so the caller has to wait for that before reading the
            // model.
            worker.RunWorkerAsync();
        }

        private void MonoSleep()
        {
        }

        /// <summary>
        /// Runs one device call chosen by InteractionModel.Operation. Inputs are read from and
        /// outputs written to InteractionModel, so the caller must finish filling the model before
        /// the call and read it only after the call ends.
        /// </summary>
        internal void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Logs the Features value before any return data is cleared.
            Utility.Log.LogMessage("Starting thread for function " + InteractionModel.Operation);
	
            // EmvCompleteTransaction keeps the previous return data. The finish step may depend on
            // state from the EMV start, so clearing here would lose it.
            if(InteractionModel.Operation != Features.EmvCompleteTransaction) { InteractionModel.ClearReturnData(); }

            // Any exception from a device call or a recorder call is caught below and logged, not
            // rethrown, so the caller sees only what Response holds at that moment.
            try
            {
                // The slideshow is stopped before any prompt, but only on an initialized device.
                // Init itself reaches here with an uninitialized device.
                if (PinPadDevice2.MyPinPad.DeviceInitialized)
                {
                    PinPadDevice2.MyPinPad.StopSlideShow(false);
                }

                MonoSleep();

                // Nearly every case has the same shape: pass inputs from the model to the device,
                // store the returned code in Response and any out values in model fields, then
                // record both in debug-secure mode. A Features value with no case gets
                // NotSupportedByDevice from default.
                switch (InteractionModel.Operation)
                {
                    case Features.Init:
                        // The device call takes no arguments; the name Init(string) stores in
                        // DeviceMid is not passed to it.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.Init();
                        // In debug-secure mode each result is also recorded, so a virtual device
                        // can replay it. Operations with no Record call here are not replayed.
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordInit(InteractionModel.Response);
                        }
                        break;

                    case Features.Close:
                        // ShowClose runs this case screenless and sets no model inputs for it.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.Close();
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordClose(InteractionModel.Response);
                        }
                        break;

                    case Features.SwipeWithAmount:
                        // True whenever TransactionUtilities classes the type as EBT, and true for
                        // DebitRefund whatever that check returns, so both reach the device with
                        // the same flag.
                        var isEbtTransaction = TransactionUtilities.IsEbtTransaction(InteractionModel.TransactionType) || InteractionModel.TransactionType == TransactionTypes.DebitRefund;
                        // The amount goes in as the integer AmountInteger, not the string Amount
                        // used by the PIN, tip and MAC cases.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.PromptCardSwipeWithAmount(InteractionModel.CardData, InteractionModel.AmountInteger, InteractionModel.IsRefundType, isEbtTransaction);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordPromptCardSwipeWithAmount(InteractionModel.Response, InteractionModel.CardData);
                        }
                        break;

                    case Features.Swipe:
                        // No out value is taken, so whatever the swipe produces has to come back
                        // inside the CardData object itself. SecureSwipe passes the caller's own
                        // object here, while Swipe passes a fresh empty one.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.PromptCardSwipe(InteractionModel.CardData);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordPromptCardSwipe(InteractionModel.Response, InteractionModel.CardData);
                        }
                        break;

                    case Features.PromptManualCardData:
                        // ManualCardEntryOption is passed straight through from the caller;
                        // results come back through CardData as in the swipe cases.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.PromptManualCardData(InteractionModel.ManualCardEntryOption, InteractionModel.CardData);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordPromptManualCardData(InteractionModel.Response, InteractionModel.CardData);
                        }
                        break;

                    case Features.PromptDebitCredit:
                        // The out arguments in this switch target model fields directly. This
                        // compiles only because RetCardType and the other returned members are
                        // fields; turning one into a property would break these lines.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.PromptDebitOrCredit(out InteractionModel.RetCardType);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordPromptDebitOrCredit(InteractionModel.Response, InteractionModel.RetCardType);
                        }
                        break;

                    case Features.PromptYesNo:
                        // Text and Title come from YesNoPrompt. RetYesNo is the same field
                        // ConfirmAmount reads.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.PromptYesNo(InteractionModel.Text, InteractionModel.Title, out InteractionModel.RetYesNo);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordPromptYesNo(InteractionModel.Response, InteractionModel.RetYesNo);
                        }
                        break;

                    case Features.DebitPin:
                        // A new SensitiveString is built from the plain Cc string on each call;
                        // the PIN block and key come back in separate out fields.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.PromptDebitPin(InteractionModel.Title, new Common.Utilities.Security.Data.SensitiveString(InteractionModel.Cc), InteractionModel.Amount, out InteractionModel.RetPinBlock, out InteractionModel.RetKey);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordPromptDebitPin(InteractionModel.Response, InteractionModel.RetPinBlock, InteractionModel.RetKey);
                        }
                        break;

                    // This branch has no recorder call. The PIN result travels back in
                    // CardData.PinBlock, not in an out parameter.
                    case Features.SecureDebitPin:
                        InteractionModel.Response = PinPadDevice2.MyPinPad.PromptSecureDebitPin(InteractionModel.Title, InteractionModel.CardData, InteractionModel.Amount);
                        break;

                    case Features.Signature:
                        // RetFileName is the device's own capture path, which
                        // PromptSignatureGeneral later copies, converts or reads.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.PromptSignature(InteractionModel.Title, out InteractionModel.RetFileName, InteractionModel.DisplaySignature);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordPromptSignature(InteractionModel.Response, InteractionModel.RetFileName);
                        }
                        break;

                    case Features.SignatureEx2:
                        // SignatureEx2 also passes Text, the displayText argument. It is recorded
                        // through the same RecordPromptSignature call as Signature, so a recorded
                        // entry does not show which variant produced it.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.PromptSignatureEx2(InteractionModel.Title, InteractionModel.Text, out InteractionModel.RetFileName, InteractionModel.DisplaySignature);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordPromptSignature(InteractionModel.Response, InteractionModel.RetFileName);
                        }
                        break;

                    case Features.DisplayText:
                        // DisplayText and DisplayScrollingText both read Text and return nothing
                        // but the response code.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.DisplayText(InteractionModel.Text);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordDisplayText(InteractionModel.Response);
                        }
                        break;

                    case Features.DisplayScrollingText:
                        InteractionModel.Response = PinPadDevice2.MyPinPad.DisplayScrollingText(InteractionModel.Text);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordDisplayScrollingText(InteractionModel.Response);
                        }
                        break;

                    case Features.PromptTip:
                        // Plain tip prompt with no inputs; PromptTipEx below uses the overload
                        // that also takes language and amount. Both fill RetTipAmount and share
                        // RecordPromptTip.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.PromptTip(out InteractionModel.RetTipAmount);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordPromptTip(InteractionModel.Response, InteractionModel.RetTipAmount);
                        }
                        break;

                    case Features.PromptTipEx:
                        InteractionModel.Response = PinPadDevice2.MyPinPad.PromptTip(InteractionModel.Language, InteractionModel.Amount, out InteractionModel.RetTipAmount);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordPromptTip(InteractionModel.Response, InteractionModel.RetTipAmount);
                        }
                        break;

                    case Features.ShowLogo:
                        // ShowLogo takes no inputs and returns only a code.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.ShowLogo();
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordShowLogo(InteractionModel.Response);
                        }
                        break;

                    case Features.LoadForms:
                        // LoadForms maps to the device's LoadSlides call.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.LoadSlides();
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordLoadSlides(InteractionModel.Response);
                        }
                        break;

                    case Features.Fleet:
                        // FleetPrompt selects which fleet value is requested; the entered value
                        // comes back as a string in RetFleetValue.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.PromptFleet(InteractionModel.FleetPrompt, out InteractionModel.RetFleetValue);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordPromptFleet(InteractionModel.Response, InteractionModel.RetFleetValue);
                        }
                        break;

                    case Features.DeviceMid:
                        // DeviceMid and DeviceCreditMid both write RetMid, so each getter reads it
                        // straight after its own run.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.GetDeviceMid(out InteractionModel.RetMid);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordGetDeviceMid(InteractionModel.Response, InteractionModel.RetMid);
                        }
                        break;

                    case Features.DeviceCreditMid:
                        InteractionModel.Response = PinPadDevice2.MyPinPad.GetDeviceCreditMid(out InteractionModel.RetMid);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordGetDeviceCreditMid(InteractionModel.Response, InteractionModel.RetMid);
                        }
                        break;

                    case Features.DeviceSerialNumber:
                        // DeviceSerialNumber maps to the Canadian debit serial call. RetSerialNo
                        // is also one of the out fields of CanadianDebitPin.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.GetCanadianDebitSerialNo(out InteractionModel.RetSerialNo);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordGetCanadianDebitSerialNo(InteractionModel.Response, InteractionModel.RetSerialNo);
                        }
                        break;

                    case Features.CanadianDebitPin:
                        // One device call returns four values: PIN block, bank account type,
                        // serial number and tip amount. CanadianDebitPin copies all four out
                        // whatever the response.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.PromptCanadianDebitPin(InteractionModel.CardData, InteractionModel.Amount, InteractionModel.Language, InteractionModel.TransactionType, InteractionModel.TipSupport, out InteractionModel.RetPinBlock, out InteractionModel.RetBankAccountType, out InteractionModel.RetSerialNo, out InteractionModel.RetTipAmount);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordPromptCanadianDebitPin(InteractionModel.Response, InteractionModel.RetPinBlock, InteractionModel.RetBankAccountType, InteractionModel.RetSerialNo, InteractionModel.RetTipAmount);
                        }
                        break;

                    case Features.CanadianDebit:
                        // The two string values are handed over without interpretation; what they
                        // mean depends on CanadianDebitOperation.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.CanadianDebitOperation(InteractionModel.CanadianDebitOperation, InteractionModel.Language, InteractionModel.CanadianDebitOperationValue1, InteractionModel.CanadianDebitOperationValue2);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordCanadianDebitOperation(InteractionModel.Response);
                        }
                        break;

                    case Features.ResponseValidation:
                        // All inputs come from CanadianDebitResponse. DeviceMid here holds that
                        // method's mid argument, not a device name.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.GetCanadianDebitResponseValidation(InteractionModel.Language, InteractionModel.MacBlock, InteractionModel.BalanceEncryption, InteractionModel.FieldKey, InteractionModel.PinKey, InteractionModel.MacKey, InteractionModel.IsoResponseCode, InteractionModel.BankResponseCode, InteractionModel.Balance, InteractionModel.DeviceMid, InteractionModel.TransactionDate, InteractionModel.TransactionTime, InteractionModel.TransactionType, InteractionModel.ApprovalCode, InteractionModel.PosSequenceNo, out InteractionModel.RetMacResult, InteractionModel.NewFieldKey, InteractionModel.NewPinKey, InteractionModel.NewMacKey);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordGetCanadianDebitResponseValidation(InteractionModel.Response, InteractionModel.RetMacResult);
                        }
                        break;

                    case Features.MacData:
                        // The inputs are the ones CanadianDebitMacData stores; the MAC comes back
                        // as a string in RetMacValue.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.GetCanadianDebitMacData(InteractionModel.DeviceMid, InteractionModel.TransactionType, InteractionModel.Amount, InteractionModel.AccountType, InteractionModel.PosSequenceNo, InteractionModel.CardData, out InteractionModel.RetMacValue);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordGetCanadianDebitMacData(InteractionModel.Response, InteractionModel.RetMacValue);
                        }
                        break;

                    case Features.EmvStartTransaction:
                        // The start step writes RetEmvResultData, which EmvPrompt clones.
                        // EmvCompleteTransaction later runs without clearing return data, so this
                        // result is still in the model at that point.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.EmvStartTransaction(InteractionModel.EmvParameters, out InteractionModel.RetEmvResultData);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordEmvStartTransaction(InteractionModel.Response, InteractionModel.RetEmvResultData);
                        }
                        break;

                    case Features.EmvConfigureDevice:
                        // Configuration takes no model inputs; EmvConfigure hides cancel for it.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.EmvConfigureDevice();
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordEmvConfigureDevice(InteractionModel.Response);
                        }
                        break;

                    case Features.ScheduledUpdates:
                        // ScheduledUpdates maps to the device reboot status display.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.DisplayDeviceRebootStatus();
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordDisplayDeviceRebootStatus(InteractionModel.Response);
                        }
                        break;

                    case Features.EmvCompleteTransaction:
                        // EmvProcessorResponse is set by EmvComplete; the card's answer comes back
                        // in RetCardResponse.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.EMVFinishTransaction(InteractionModel.EmvProcessorResponse, out InteractionModel.RetCardResponse);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordEMVFinishTransaction(InteractionModel.Response, InteractionModel.RetCardResponse);
                        }
                        break;

                    case Features.QuickChip:
                        // QuickChip passes the message chosen by QuickChipFinishTransaction.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.QuickChipFinishTransaction(InteractionModel.GeneralMessage);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordQuickChipFinishTransaction(InteractionModel.Response);
                        }
                        break;

                    case Features.CapkFileVersion:
                        // The version lands in CapkFileVersion, which EmvGetCapkFileVersion reads
                        // whatever the response.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.EmvGetCapkFileVersion(out InteractionModel.CapkFileVersion);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordEmvGetCapkFileVersion(InteractionModel.Response, InteractionModel.CapkFileVersion);
                        }
                        break;

                    // No recorder call here either, so a replayed session has no entry for
                    // TestDevice.
                    case Features.TestDevice:
                        InteractionModel.Response = PinPadDevice2.MyPinPad.TestDevice();
                        break;

                    case Features.ConfirmAmount:
                        // The int AmountInteger is confirmed here; the yes or no answer shares
                        // RetYesNo with PromptYesNo.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.ConfirmAmount(InteractionModel.Language, InteractionModel.TransactionType, InteractionModel.AmountInteger, out InteractionModel.RetYesNo);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordConfirmAmount(InteractionModel.Response, InteractionModel.RetYesNo);
                        }
                        break;

                    case Features.MultipleChoiceQuestion:
                        // No out value: the device receives the question object itself, and the
                        // recorder receives that same object afterwards.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.PromptMultipleChoiceQuestion(InteractionModel.Question);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordPromptMultipleChoiceQuestion(InteractionModel.Response, InteractionModel.Question);
                        }
                        break;

                    case Features.MultipleChoiceSurvey:
                        // Same pattern as the question case, using the Survey object for both the
                        // device call and the recorder.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.PromptMultipleChoiceSurvey(InteractionModel.Survey);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordPromptMultipleChoiceSurvey(InteractionModel.Response, InteractionModel.Survey);
                        }
                        break;

                    case Features.FormVersioning:
                        // The form version comes back as a string in FormVersion.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.GetFormVersionFromDevice(out InteractionModel.FormVersion);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordGetFormVersionFromDevice(InteractionModel.Response, InteractionModel.FormVersion);
                        }
                        break;

                    case Features.RBAVersion:
                        // Outside debug-secure mode the device is never queried for this, and
                        // NotSupportedByDevice is returned whatever the device supports.
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                            InteractionModel.Response = PinPadDevice2.MyPinPad.GetDeviceRBAVersion(out InteractionModel.RBAVersion);
                        else
                            InteractionModel.Response = ResponseCodes.NotSupportedByDevice;
                        // Recording happens only in debug-secure mode, where the device was
                        // queried above, so a recorded RBA version is always a real device result.
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordGetDeviceRBAVersion(InteractionModel.Response, InteractionModel.RBAVersion);
                        }
                        break;

                    case Features.ShowMessage:
                        // Both ShowMessage variants record through RecordShowMessage; only the
                        // second passes a language.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.ShowMessage(InteractionModel.GeneralMessage);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordShowMessage(InteractionModel.Response);
                        }
                        break;

                    case Features.ShowMessageWithLanguage:
                        InteractionModel.Response = PinPadDevice2.MyPinPad.ShowMessage(InteractionModel.GeneralMessage, InteractionModel.Language);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordShowMessage(InteractionModel.Response);
                        }
                        break;

                    case Features.BatteryStatus:
                        // Battery status is a string and charging status a bool, both read back by
                        // GetBatteryStatus.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.GetBatteryStatus(out InteractionModel.BatteryStatus, out InteractionModel.ChargingStatus);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordGetBatteryStatus(InteractionModel.Response, InteractionModel.BatteryStatus, InteractionModel.ChargingStatus);
                        }
                        break;

                    case Features.PromptCashBack:
                        // The recorder receives EmvParameters rather than CashBackAmount.
                        InteractionModel.Response = PinPadDevice2.MyPinPad.PromptForCashBack(InteractionModel.Language, InteractionModel.EmvParameters, out InteractionModel.CashBackAmount);
                        if (Common.Utilities.Settings.Mode.isDebugSecure)
                        {
                            VirtualDeviceRecorder.Recorder.RecordCashBackPrompt(InteractionModel.Response, InteractionModel.EmvParameters);
                        }
                        break;

                    default:
                        // Reached for any Features value with no case above, whichever path
                        // started the operation.
                        InteractionModel.Response = ResponseCodes.NotSupportedByDevice;
                        break;
                }
            }
            catch (Exception ex)
            {
                Utility.Log.LogException(ex, true);
            }
            finally
            {
                // Runs on every path, so UI flags and PreventDeviceOffline are cleared even when
                // the device call throws. A caller wanting either one for the next operation must
                // set it again.
                InteractionModel.ResetUiProperties();
                InteractionModel.PreventDeviceOffline = false;
            }
        }


        /// <summary>
        /// deviceName is stored as DeviceMid before the Init call, and the same field is later
        /// reused for merchant IDs. Cancel is hidden while initializing.
        /// </summary>
        internal ResponseCodes Init(string deviceName)
        {
            InteractionModel.DeviceMid = deviceName;
            // Example: deviceName "Pad1" gives the status text "Initializing Pad1...".
            InteractionModel.StatusMessage = "Initializing " + deviceName + "...";
            InteractionModel.UiText = "Initializing";
            InteractionModel.ShowCancel = false;

            // Screenless path: no window is fetched, and ProcessWithoutScreen disposes any window
            // left from an earlier operation.
            if (SuppressStatusUi)
            {
                return ProcessWithoutScreen(Features.Init);
            }

            // The window is fetched only on this branch, and its ShowScreen result becomes Init's
            // return value.
            GetStatusWindow();
            return StatusForm.ShowScreen(Features.Init);
        }

        /// <summary>
        /// Hands the caller's SecureCardData object itself to the model, not a copy, so whatever
        /// the device stores in it is visible to the caller after return.
        /// </summary>
        internal ResponseCodes SecureSwipeWithAmount(Common.Utilities.Security.Data.SecureCardData cardData, int amount, bool isRefundType, TransactionTypes transactionType)
        {
            InteractionModel.StatusMessage = "Waiting for card swipe...";
            InteractionModel.UiText = "Swipe Card";
            InteractionModel.ShowCancel = true;
            InteractionModel.CardData = cardData;
            InteractionModel.AmountInteger = amount;
            InteractionModel.IsRefundType = isRefundType;
            InteractionModel.TransactionType = transactionType;

            if (SuppressStatusUi)
            {
                return ProcessWithoutScreen(Features.SwipeWithAmount);
            }

            GetStatusWindow();
            return StatusForm.ShowScreen(Features.SwipeWithAmount);
        }

        /// <summary>
        /// Like SecureSwipeWithAmount but with no amount, refund flag or transaction type; the
        /// caller's object is passed as is.
        /// </summary>
        internal ResponseCodes SecureSwipe(Common.Utilities.Security.Data.SecureCardData cardData)
        {
            InteractionModel.StatusMessage = "Waiting for card swipe...";
            InteractionModel.UiText = "Swipe Card";
            InteractionModel.ShowCancel = true;
            InteractionModel.CardData = cardData;

            if (SuppressStatusUi)
            {
                return ProcessWithoutScreen(Features.Swipe);
            }

            GetStatusWindow();
            return StatusForm.ShowScreen(Features.Swipe);
        }

        /// <summary>
        /// Uses a secure swipe internally, then copies the result into the plain CardData by
        /// parsing Track 2. Both PcCancelled and Cancelled are returned as Cancelled.
        /// </summary>
        internal ResponseCodes Swipe(Common.Utilities.Security.Data.CardData cardData)
        {
            InteractionModel.StatusMessage = "Waiting for card swipe...";
            InteractionModel.UiText = "Swipe Card";
            InteractionModel.ShowCancel = true;
            // Always starts from an empty secure card object, so no track data from an earlier
            // swipe can be parsed by mistake.
            InteractionModel.CardData = new Common.Utilities.Security.Data.SecureCardData((string)null);

            // The status window is created even when status UI is suppressed. ProcessWithoutScreen
            // then disposes it straight away.
            GetStatusWindow();
            var response = SuppressStatusUi
                ? ProcessWithoutScreen(Features.Swipe)
                : StatusForm.ShowScreen(Features.Swipe);

            if (response == ResponseCodes.Cancelled || response == ResponseCodes.PcCancelled )
            {
                return ResponseCodes.Cancelled;
            }

            // A successful device response with no track data still counts as Failure. Only a
            // Track 2 string that parses is reported as Success.
            if (response != ResponseCodes.Success || !InteractionModel.CardData.HasTrackData())
            {
                return ResponseCodes.Failure;
            }

            // Track 2 is taken from the secure object as text and parsed into the caller's plain
            // CardData. The outcome rests on that parse, so a good swipe whose Track 2 does not
            // parse still returns Failure.
            return (cardData.ParseTrackData(SecureCardDataInternalValueUtility.GetValue(Common.Utilities.Security.Data.InternalDataTypeToReturn.Track2, InteractionModel.CardData).ToString(), false)
                == Common.Utilities.Security.Data.CardData.CardDataParseResult.Success)
                ? ResponseCodes.Success
                : ResponseCodes.Failure;
        }

        /// <summary>
        /// Same pattern as SecureSwipe: the caller's object goes into the model unchanged, and the
        /// prompt option picks the entry mode.
        /// </summary>
        internal ResponseCodes SecureManualCardData(ManualCardEntryOptions promptOption, Common.Utilities.Security.Data.SecureCardData cardData)
        {
            InteractionModel.StatusMessage = "Waiting for Manual Card Data...";
            InteractionModel.UiText = "Enter Card Data on Device";
            InteractionModel.ShowCancel = true;
            InteractionModel.CardData = cardData;
            InteractionModel.ManualCardEntryOption = promptOption;

            if (SuppressStatusUi)
            {
                return ProcessWithoutScreen(Features.PromptManualCardData);
            }

            GetStatusWindow();
            return StatusForm.ShowScreen(Features.PromptManualCardData);
        }

        /// <summary>
        /// Tries track data first. Without track data it needs expiry month, expiry year and
        /// account number all present, or it returns Failure; cardData is only filled on Success.
        /// </summary>
        internal ResponseCodes ManualCardData(ManualCardEntryOptions promptOption, Common.Utilities.Security.Data.CardData cardData)
        {
            InteractionModel.StatusMessage = "Waiting for Manual Card Data...";
            InteractionModel.UiText = "Enter Card Data on Device";
            InteractionModel.ShowCancel = true;
            // A fresh empty secure object, as in Swipe, so only data from this entry is read
            // below.
            InteractionModel.CardData = new Common.Utilities.Security.Data.SecureCardData((string)null);
            InteractionModel.ManualCardEntryOption = promptOption;

            GetStatusWindow();
            var response = SuppressStatusUi
                ? ProcessWithoutScreen(Features.PromptManualCardData)
                : StatusForm.ShowScreen(Features.PromptManualCardData);

            if (response == ResponseCodes.Cancelled || response == ResponseCodes.PcCancelled )
            {
                return ResponseCodes.Cancelled;
            }
            // Any other non-Success code becomes Failure here, whereas ConfirmAmount passes such
            // codes through.
            if (response != ResponseCodes.Success)
            {
                return ResponseCodes.Failure;
            }

            // Track data wins when present; the field-by-field copy below runs only without it.
            if (InteractionModel.CardData.HasTrackData())
            {
                return (cardData.ParseTrackData(SecureCardDataInternalValueUtility.GetValue(Common.Utilities.Security.Data.InternalDataTypeToReturn.Track2, InteractionModel.CardData).ToString(), false)
                    == Common.Utilities.Security.Data.CardData.CardDataParseResult.Success)
                    ? ResponseCodes.Success
                    : ResponseCodes.Failure;
            }

            // Checked before any field is copied, so cardData is never left half filled.
            if (InteractionModel.CardData.ExpMonth == null
                || InteractionModel.CardData.ExpYear == null
                || InteractionModel.CardData.CcNum == null)
            {
                return ResponseCodes.Failure;
            }

            // Each value is copied into the plain CardData as its ToString text.
            cardData.ExpirationMonth = InteractionModel.CardData.ExpMonth.ToString();
            cardData.ExpirationYear = InteractionModel.CardData.ExpYear.ToString();
            cardData.Account = InteractionModel.CardData.CcNum.ToString();
            return ResponseCodes.Success;
        }

        internal ResponseCodes ConfirmAmount(Common.Utilities.Security.Data.Languages language, TransactionTypes transactionType, int amount, out bool yesOrNo)
        {
            InteractionModel.StatusMessage = "Waiting for Confirmation...";
            InteractionModel.UiText = "Confirm Amount on Device";
            InteractionModel.ShowCancel = true;
            InteractionModel.Language = language;
            InteractionModel.TransactionType = transactionType;
            InteractionModel.AmountInteger = amount;
            // Reset before the run, so yesOrNo is false unless this operation sets the field.
            InteractionModel.RetYesNo = false;
            GetStatusWindow();

            var response = SuppressStatusUi
                    ? ProcessWithoutScreen(Features.ConfirmAmount)
                    : StatusForm.ShowScreen(Features.ConfirmAmount);

            // Read whatever the response, so a cancelled confirmation still hands back the model's
            // current value.
            yesOrNo = InteractionModel.RetYesNo;

            // PcCancelled is folded into Cancelled. Every other response, including Failure, is
            // passed through unchanged.
            return (response == ResponseCodes.Cancelled || response == ResponseCodes.PcCancelled )
                ? ResponseCodes.Cancelled
                : response;
        }

        /// <summary>
        /// Unlike SecureDebitPin, the card number arrives as a plain string stored in Cc, and the
        /// PIN block and key come back through out parameters.
        /// </summary>
        internal ResponseCodes DebitPin(string title, string ccNum, string amount, out string pinBlock, out string pinKey)
        {
            InteractionModel.Title = title;
            InteractionModel.Cc = ccNum;
            InteractionModel.Amount = amount;
            InteractionModel.StatusMessage = "Waiting for PIN entry...";
            InteractionModel.UiText = "Debit PIN";
            InteractionModel.ShowCancel = true;
            GetStatusWindow();

            var response = SuppressStatusUi
                    ? ProcessWithoutScreen(Features.DebitPin)
                    : StatusForm.ShowScreen(Features.DebitPin);

            // Both outs are copied whatever the response, including after a cancel.
            pinBlock = InteractionModel.RetPinBlock;
            pinKey = InteractionModel.RetKey;

            return response;
        }

        internal ResponseCodes SecureDebitPin(string title, Common.Utilities.Security.Data.SecureCardData cardData, string amount)
        {
            InteractionModel.Title = title;
            // A clone is handed to the device, so only PinBlock is written back into the caller's
            // card data.
            InteractionModel.CardData = (Common.Utilities.Security.Data.SecureCardData)cardData.Clone();
            InteractionModel.Amount = amount;
            InteractionModel.StatusMessage = "Waiting for PIN entry...";
            InteractionModel.UiText = "Debit PIN";
            InteractionModel.ShowCancel = true;
            GetStatusWindow();

            var response = SuppressStatusUi
                    ? ProcessWithoutScreen(Features.SecureDebitPin)
                    : StatusForm.ShowScreen(Features.SecureDebitPin);

            // Copied back whatever the response, so after a cancel or failure the caller's
            // PinBlock takes whatever value the clone holds.
            cardData.PinBlock = InteractionModel.CardData.PinBlock;

            return response;
        }

        /// <summary>
        /// This prompt is governed by SuppressUiPrompts, not SuppressStatusUi. The window is
        /// fetched without setting suppression, which is applied only after the prompt returns.
        /// </summary>
        internal ResponseCodes DebitOrCredit(out CardTypes cardType)
        {
            InteractionModel.ShowDebitCredit = true;
            InteractionModel.StatusMessage = "Credit or Debit?";
            InteractionModel.UiText = "Select Transaction Type";
            // The factory is called directly instead of through GetStatusWindow, which replaces
            // StatusForm without disposing the earlier window.
            StatusForm = _uiFactory.ReturnPinPadStatus();

            var response = SuppressUiPrompts
                ? ProcessWithoutScreen(Features.PromptDebitCredit)
                : StatusForm.ShowScreen(Features.PromptDebitCredit);

            // On the screenless path the window has already been disposed, so the method returns
            // before touching StatusForm.
            if (SuppressUiPrompts)
            {
                cardType = InteractionModel.RetCardType;
                return response;
            }

            StatusForm.SetUiSupression(SuppressStatusUi);

            // Closing the window counts as a cancel, whatever the device returned.
            if (InteractionModel.WindowWasClosed)
            {
                cardType = CardTypes.Undefined;
                return ResponseCodes.Cancelled;
            }

            // A choice made in the on-screen dialog cancels the device prompt. That PcCancelled is
            // turned into Success, and the card type comes from the locally chosen value.
            if (InteractionModel.UiResponse && response == ResponseCodes.PcCancelled)
            {
                response = ResponseCodes.Success;
                cardType = InteractionModel.LocalRetCardType;
            }
            else
            {
                cardType = InteractionModel.RetCardType;
            }

            return response;
        }

        internal ResponseCodes YesNoPrompt(string promptMessage, string title, out bool yesNo)
        {
            // promptMessage is stored twice: as StatusMessage for the window and as Text for the
            // device call, with ShowLongMessage and ShowYesNo set for the window.
            InteractionModel.ShowLongMessage = true;
            InteractionModel.StatusMessage = promptMessage;
            InteractionModel.ShowYesNo = true;
            InteractionModel.UiText = "User prompt";
            InteractionModel.Text = promptMessage;
            InteractionModel.Title = title;
            // true means the window ignores SuppressStatusUi. Whether this prompt is shown depends
            // only on SuppressUiPrompts.
            GetStatusWindow(true);

            var response = SuppressUiPrompts
                ? ProcessWithoutScreen(Features.PromptYesNo)
                : StatusForm.ShowScreen(Features.PromptYesNo);

            // Read whatever the response; unlike ConfirmAmount, RetYesNo is not reset before this
            // run.
            yesNo = InteractionModel.RetYesNo;

            return response;
        }

        internal ResponseCodes MultipleChoiceQuestion(PinPadDeviceSurveyQuestion question)
        {
            // Cancel codes are returned as the device gave them; neither this method nor
            // MultipleChoiceSurvey folds PcCancelled into Cancelled.
            InteractionModel.StatusMessage = "Question In Progress";
            InteractionModel.ShowCancel = true;
            InteractionModel.UiText = "User prompt";
            InteractionModel.Text = "Question In Progress";
            InteractionModel.Question = question;
            GetStatusWindow();

            return SuppressStatusUi
                ? ProcessWithoutScreen(Features.MultipleChoiceQuestion)
                : StatusForm.ShowScreen(Features.MultipleChoiceQuestion);
        }

        internal ResponseCodes MultipleChoiceSurvey(PinPadDeviceSurvey survey)
        {
            // Same flow as MultipleChoiceQuestion, with the survey object in place of the
            // question.
            InteractionModel.StatusMessage = "Survey In Progress";
            InteractionModel.ShowCancel = true;
            InteractionModel.UiText = "User prompt";
            InteractionModel.Text = "Survey In Progress";
            InteractionModel.Survey = survey;
            GetStatusWindow();

            return SuppressStatusUi
                ? ProcessWithoutScreen(Features.MultipleChoiceSurvey)
                : StatusForm.ShowScreen(Features.MultipleChoiceSurvey);
        }

        internal ResponseCodes Tip(out int tipAmount)
        {
            // No language or amount is set, so the device gets the plain PromptTip call without
            // them.
            InteractionModel.StatusMessage = "Waiting for Tip...";
            InteractionModel.UiText = "Tip";
            InteractionModel.ShowCancel = true;

            // ReSharper disable once JoinDeclarationAndInitializer

            ResponseCodes response;
            GetStatusWindow();

            response = SuppressStatusUi
                ? ProcessWithoutScreen(Features.PromptTip)
                : StatusForm.ShowScreen(Features.PromptTip);

            // Copied whatever the response, including after a cancel.
            tipAmount = InteractionModel.RetTipAmount;

            return response;
        }

        internal ResponseCodes TestDevice()
        {
            // No UiText is set here, so the window gets whatever UiText the model holds at this
            // point.
            InteractionModel.StatusMessage = "Performing Device Test...";
            InteractionModel.ShowCancel = true;
            GetStatusWindow();

            return SuppressStatusUi
                ? ProcessWithoutScreen(Features.TestDevice)
                : StatusForm.ShowScreen(Features.TestDevice);
        }

        internal ResponseCodes TipEx(Common.Utilities.Security.Data.Languages language, string amount, out int tipAmount)
        {
            InteractionModel.StatusMessage = "Waiting for Tip...";
            InteractionModel.UiText = "Tip";
            InteractionModel.ShowCancel = true;
            // Language and the string amount feed the PromptTipEx overload; the result arrives in
            // the same RetTipAmount that Tip reads.
            InteractionModel.Language = language;
            InteractionModel.Amount = amount;

            // ReSharper disable once JoinDeclarationAndInitializer

            ResponseCodes response;
            GetStatusWindow();

            response = SuppressStatusUi
                ? ProcessWithoutScreen(Features.PromptTipEx)
                : StatusForm.ShowScreen(Features.PromptTipEx);

            tipAmount = InteractionModel.RetTipAmount;
            return response;
        }

        internal ResponseCodes CanadianDebitPin(Common.Utilities.Security.Data.SecureCardData cardData, string amount, Common.Utilities.Security.Data.Languages language, TransactionTypes transactionType, int tipSupport, out string pinBlock, out Common.Utilities.Security.Data.BankAccountTypes bankAccountType, out string serialNo, out int tipAmount)
        {
            InteractionModel.StatusMessage = "Waiting for PIN entry...";
            InteractionModel.UiText = "Debit PIN";
            InteractionModel.ShowCancel = true;
            // The caller's object is passed as is, unlike SecureDebitPin, which hands the device a
            // clone.
            InteractionModel.CardData = cardData;
            InteractionModel.Amount = amount;
            InteractionModel.Language = language;
            InteractionModel.TransactionType = transactionType;
            InteractionModel.TipSupport = tipSupport;
            GetStatusWindow();

            var response = SuppressStatusUi
                    ? ProcessWithoutScreen(Features.CanadianDebitPin)
                    : StatusForm.ShowScreen(Features.CanadianDebitPin);

            pinBlock = InteractionModel.RetPinBlock;
            bankAccountType = InteractionModel.RetBankAccountType;
            serialNo = InteractionModel.RetSerialNo;
            tipAmount = InteractionModel.RetTipAmount;

            return response;
        }

        internal ResponseCodes Fleet(FleetPrompts fleetPrompt, out string value)
        {
            // Concatenating the enum puts its member name in the status text, while UiText comes
            // from PinPadBaseClass.GetFleetMessage for the same prompt.
            InteractionModel.StatusMessage = "Waiting for " + fleetPrompt + "...";
            InteractionModel.UiText = PinPadBaseClass.GetFleetMessage(fleetPrompt);
            InteractionModel.ShowCancel = true;
            InteractionModel.FleetPrompt = fleetPrompt;
            GetStatusWindow();

            var response = SuppressStatusUi
                    ? ProcessWithoutScreen(Features.Fleet)
                    : StatusForm.ShowScreen(Features.Fleet);

            value = InteractionModel.RetFleetValue;

            return response;
        }

        /// <summary>
        /// The result is cloned through its concrete type, so the caller's copy keeps the US or
        /// Canadian data type. RetEmvResultData must not be null here, even when the operation
        /// failed or was cancelled, or the last Clone call throws.
        /// </summary>
        internal ResponseCodes EmvPrompt(EmvParameters parameters, out Common.Utilities.Security.Data.EMV.EmvCardData secureCardData)
        {
            InteractionModel.StatusMessage = "Transaction in progress.  Please wait...";
            InteractionModel.UiText = "Use Pin Pad Device";
            InteractionModel.ShowCancel = true;
            InteractionModel.EmvParameters = parameters;
            GetStatusWindow();

            var response = SuppressStatusUi
                ? ProcessWithoutScreen(Features.EmvStartTransaction)
                : StatusForm.ShowScreen(Features.EmvStartTransaction);

            if (InteractionModel.RetEmvResultData is Common.Utilities.Security.Data.EMV.UsEmvCardData)
            {
                secureCardData = ((Common.Utilities.Security.Data.EMV.UsEmvCardData)InteractionModel.RetEmvResultData).Clone();
            }
            else if (InteractionModel.RetEmvResultData is Common.Utilities.Security.Data.EMV.CaEmvCardData)
            {
                secureCardData = ((Common.Utilities.Security.Data.EMV.CaEmvCardData)InteractionModel.RetEmvResultData).Clone();
            }
            else
            {
                secureCardData = InteractionModel.RetEmvResultData.Clone();
            }
            return response;
        }

        /// <summary>
        /// Unlike the other prompts, this one sets no status message, UI text or cancel option.
        /// </summary>
        internal ResponseCodes CashbackPrompt(Common.Utilities.Security.Data.Languages language, EmvParameters parameters, out int cashBackAmount)
        {
            // Both inputs are stored before the window is fetched, so either path sees them.
            InteractionModel.EmvParameters = parameters;
            InteractionModel.Language = language;
            GetStatusWindow();

            var response = SuppressStatusUi
                ? ProcessWithoutScreen(Features.PromptCashBack)
                : StatusForm.ShowScreen(Features.PromptCashBack);

            // Read whatever the response, including after a cancel.
            cashBackAmount = InteractionModel.CashBackAmount;
            return response;
        }

        internal ResponseCodes EmvComplete(EmvProcessorResponse processorResponse, out EmvCardResponse cardResponse)
        {
            // ShowCancel is not set here, so the window uses whatever value the model holds at
            // this point.
            InteractionModel.StatusMessage = "Finalizing EMV transaction...";
            InteractionModel.UiText = "Finalizing";
            InteractionModel.EmvProcessorResponse = processorResponse;
            GetStatusWindow();

            var response = SuppressStatusUi
                ? ProcessWithoutScreen(Features.EmvCompleteTransaction)
                : StatusForm.ShowScreen(Features.EmvCompleteTransaction);

            cardResponse = InteractionModel.RetCardResponse;
            return response;
        }

        internal ResponseCodes EmvConfigure()
        {
            InteractionModel.StatusMessage = "Loading configuration settings to device";
            InteractionModel.UiText = "Loading";
            // Cancel is hidden while configuration loads, as in Init.
            InteractionModel.ShowCancel = false;
            GetStatusWindow();

            return SuppressStatusUi
                ? ProcessWithoutScreen(Features.EmvConfigureDevice)
                : StatusForm.ShowScreen(Features.EmvConfigureDevice);
        }

        internal ResponseCodes ShowDeviceRebootStatus()
        {
            InteractionModel.StatusMessage = "Configuring device reboot settings";
            InteractionModel.UiText = "Scheduling Restart";
            // No cancel is offered while reboot settings are written.
            InteractionModel.ShowCancel = false;
            GetStatusWindow();

            return SuppressStatusUi
                ? ProcessWithoutScreen(Features.ScheduledUpdates)
                : StatusForm.ShowScreen(Features.ScheduledUpdates);
        }

        /// <summary>
        /// Always screenless. The version is read from the model even when the response is not
        /// Success.
        /// </summary>
        internal ResponseCodes EmvGetCapkFileVersion(out string version)
        {
            var response = ProcessWithoutScreen(Features.CapkFileVersion);
            version = InteractionModel.CapkFileVersion;
            return response;
        }

        internal ResponseCodes CanadianOperation(CanadianDebitOperations operation, Common.Utilities.Security.Data.Languages language, string value1, string value2)
        {
            // Both values are stored as given and reach the device unchanged through the
            // CanadianDebit case.
            InteractionModel.CanadianDebitOperation = operation;
            InteractionModel.Language = language;
            InteractionModel.CanadianDebitOperationValue1 = value1;
            InteractionModel.CanadianDebitOperationValue2 = value2;
            InteractionModel.ShowCancel = false;

            // Only PrinterDown asks the operator a question. Every other operation shows a generic
            // wait message.
            if (operation == CanadianDebitOperations.PrinterDown)
            {
                InteractionModel.StatusMessage = "Proceed without printing receipt?";
                InteractionModel.UiText = "Printer Down";
            }
            else
            {
                InteractionModel.StatusMessage = "Please wait...";
                InteractionModel.UiText = "Displaying message on device";
            }
            GetStatusWindow();

            return SuppressStatusUi
                ? ProcessWithoutScreen(Features.CanadianDebit)
                : StatusForm.ShowScreen(Features.CanadianDebit);
        }

        /// <summary>
        /// fileName starts empty, so the device's own file path is always returned unless the
        /// format is Base64 only.
        /// </summary>
        internal ResponseCodes Signature(string title, bool displayCapturedSignature, Common.Utilities.Security.Data.SignatureFileFormat sigFileFormat, Common.Utilities.Security.Data.ReturnSignatureFormat retSignatureFormat, out string fileName, out string imageBase64)
        {
            fileName = "";
            // Passes string.Empty as display text; PromptSignatureEx2 is the variant that supplies
            // one.
            return PromptSignatureGeneral(title, string.Empty, displayCapturedSignature, sigFileFormat, retSignatureFormat, ref fileName, out imageBase64, Features.Signature);
        }

        /// <summary>
        /// The caller's fileName decides where the signature ends up: blank keeps the device path,
        /// anything else is a copy target. The final value is written back through ref.
        /// </summary>
        internal ResponseCodes PromptSignatureEx2(string title, string displayText, bool displayCapturedSignature, Common.Utilities.Security.Data.SignatureFileFormat sigFileFormat, Common.Utilities.Security.Data.ReturnSignatureFormat retSignatureFormat, ref string fileName, out string imageBase64)
        {
            return PromptSignatureGeneral(title, displayText, displayCapturedSignature, sigFileFormat, retSignatureFormat, ref fileName, out imageBase64, Features.SignatureEx2);
        }

        /// <summary>
        /// Captures a signature to a file, and can copy it to the caller's path, convert it to PNG
        /// and return it as Base64. On any non-Success response it returns at once: fileName is
        /// unchanged and imageBase64 stays empty.
        /// </summary>
        internal ResponseCodes PromptSignatureGeneral(string title,
                                                      string displayText,
                                                      bool displayCapturedSignature,
                                                      Common.Utilities.Security.Data.SignatureFileFormat sigFileFormat,
                                                      Common.Utilities.Security.Data.ReturnSignatureFormat retSignatureFormat,
                                                      ref string fileName,
                                                      out string imageBase64,
                                                      Features signatureType)
        {
            // Set first so every early return hands back an empty string.
            imageBase64 = "";

            if (displayCapturedSignature)
            {
                InteractionModel.ShowImage = true;
                InteractionModel.ShowImagePath = null;
                InteractionModel.ShowCancel = false;
            }
            else
            {
                InteractionModel.ShowImage = true;
                InteractionModel.ShowImagePath = null;
                InteractionModel.ShowCancel = false;
            }

            // Example: a title of null, "" or "   " shows "Please Enter Signature"; any other
            // title is shown as is.
            if (string.IsNullOrWhiteSpace(title))
            {
                InteractionModel.StatusMessage = "Please Enter Signature";
            }
            else
            {
                InteractionModel.StatusMessage = title;
            }

            InteractionModel.UiText = "Signature Entry";
            InteractionModel.Text = displayText;
            // Title still gets the raw argument, blank or not, for the device call.
            InteractionModel.Title = title;
            // The display flag reaches the device through DisplaySignature in both signature
            // cases.
            InteractionModel.DisplaySignature = displayCapturedSignature;
            GetStatusWindow();

            // Either suppression flag skips the window, so signatures can be captured with no
            // PC-side display.
            var response = SuppressStatusUi || SuppressUiPrompts
                ? ProcessWithoutScreen(signatureType)
                : StatusForm.ShowScreen(signatureType);

            if (response != ResponseCodes.Success)
            {
                return response;
            }


            // An empty or whitespace fileName takes the device's path as is. Otherwise the capture
            // is copied to the caller's path with a .bmp extension, because the captured file is
            // handled as a bitmap.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                fileName = InteractionModel.RetFileName;
            }
            else
            {
                try
                {
                    // Example: "sig.png" becomes "sig.bmp", and "sig" becomes "sig.bmp". Any
                    // ".png" anywhere in the path is replaced, not only the extension.
                    fileName = fileName.Replace(".png", ".bmp");

                    // The extension check ignores case but the Replace above does not. Example:
                    // "SIG.PNG" passes through Replace unchanged, contains no ".bmp" in any case,
                    // and becomes "SIG.PNG.bmp".
                    if (!fileName.ToLower().Contains(".bmp"))
                        fileName = fileName + ".bmp";

                    // When the captured file does not exist, nothing is copied but fileName still
                    // names the new path. The later PNG conversion or Base64 read then opens a
                    // missing file.
                    if (File.Exists(InteractionModel.RetFileName))
                    {
                        // Overwrite is true, so a file already at the target path is replaced.
                        File.Copy(InteractionModel.RetFileName, fileName, true);
                    }
                }
                catch
                {
                    // in case saving fails
                    fileName = InteractionModel.RetFileName;
                }
            }

            //now check format required, convert to png if necessary

            if (sigFileFormat == Common.Utilities.Security.Data.SignatureFileFormat.Png)
            {
                // Every ".bmp" in the path is replaced with ".png". The bitmap is disposed only
                // after saving, and an exception here escapes the method without reaching Dispose.
                var bmp = new Bitmap(fileName);
                // Example: "sigs/a.bmp" is loaded as a bitmap and saved as "sigs/a.png"; the .bmp
                // file stays on disk. A device path without ".bmp" is saved back over its own
                // name.
                fileName = fileName.Replace(".bmp", ".png");
                bmp.Save(fileName, ImageFormat.Png);
                bmp.Dispose();
            }

            imageBase64 = "";

            if (retSignatureFormat == Common.Utilities.Security.Data.ReturnSignatureFormat.Base64 || retSignatureFormat == Common.Utilities.Security.Data.ReturnSignatureFormat.FilePath_And_Base64)
            {
                //get file and return in base 64 string
                var imageFile = File.ReadAllBytes(fileName);
                imageBase64 = Convert.ToBase64String(imageFile);
            }

            // For Base64-only requests the path is blanked after the file is read. The file itself
            // stays on disk.
            if (retSignatureFormat == Common.Utilities.Security.Data.ReturnSignatureFormat.Base64)
            {
                fileName = "";
            }

            return response;
        }

        /// <summary>
        /// Always screenless. The three new-key flags default to false, and macResult comes from
        /// the model whatever the response.
        /// </summary>
        internal ResponseCodes CanadianDebitResponse(
            Common.Utilities.Security.Data.Languages language, string macBlock, string balanceEncryption, 
            string fieldKey, string pinKey, string macKey,
            string isoResponseCode, string bankResponseCode, string balance,
            string mid, string tranDate, string tranTime,
            TransactionTypes tranType, string approvalCode, string posSequenceNo, out Common.Utilities.Security.Data.MacValidationResults macResult,
            bool newFieldKey = false, bool newPinKey = false, bool newMacKey = false)
        {

            InteractionModel.Language = language;
            InteractionModel.MacBlock = macBlock;
            InteractionModel.BalanceEncryption = balanceEncryption;
            InteractionModel.FieldKey = fieldKey;
            InteractionModel.PinKey = pinKey;
            InteractionModel.MacKey = macKey;
            InteractionModel.IsoResponseCode = isoResponseCode;
            InteractionModel.BankResponseCode = bankResponseCode;
            InteractionModel.Balance = balance;
            // mid goes into DeviceMid, the same field Init fills with the device name.
            InteractionModel.DeviceMid = mid;
            InteractionModel.TransactionDate = tranDate;
            InteractionModel.TransactionTime = tranTime;
            InteractionModel.TransactionType = tranType;
            InteractionModel.ApprovalCode = approvalCode;
            InteractionModel.PosSequenceNo = posSequenceNo;
            InteractionModel.NewFieldKey = newFieldKey;
            InteractionModel.NewPinKey = newPinKey;
            InteractionModel.NewMacKey = newMacKey;

            // No window is used; the inputs above reach the device through the ResponseValidation
            // case.
            var response = ProcessWithoutScreen(Features.ResponseValidation);

            macResult = InteractionModel.RetMacResult;

            return response;
        }

        internal ResponseCodes ShowClose()
        {
            // Close runs screenless and sets no model inputs.
            return ProcessWithoutScreen(Features.Close);
        }

        internal ResponseCodes ShowLogo()
        {
            return ProcessWithoutScreen(Features.ShowLogo);
        }

        internal ResponseCodes ShowMessage(MessageUtilities.Messages message)
        {
            // No language is stored, so the ShowMessage case uses the one-argument device
            // overload.
            InteractionModel.GeneralMessage = message;
            return ProcessWithoutScreen(Features.ShowMessage);
        }

        internal ResponseCodes QuickChipFinishTransaction(MessageUtilities.Messages message)
        {
            // Screenless; the message is the only input for the QuickChip case.
            InteractionModel.GeneralMessage = message;
            return ProcessWithoutScreen(Features.QuickChip);
        }

        internal ResponseCodes ShowMessage(MessageUtilities.Messages message, Common.Utilities.Security.Data.Languages language)
        {
            InteractionModel.GeneralMessage = message;
            // Language selects the ShowMessageWithLanguage case and the two-argument device
            // overload.
            InteractionModel.Language = language;
            return ProcessWithoutScreen(Features.ShowMessageWithLanguage);
        }

        internal ResponseCodes DisplayText(string text)
        {
            // Screenless, like the other display and query helpers below.
            InteractionModel.Text = text;
            return ProcessWithoutScreen(Features.DisplayText);
        }

        internal ResponseCodes DisplayScrollingText(string text)
        {
            InteractionModel.Text = text;
            return ProcessWithoutScreen(Features.DisplayScrollingText);
        }

        internal ResponseCodes CanadianDebitMacData(string mid, TransactionTypes transactionType, string amount, Common.Utilities.Security.Data.BankAccountTypes accountType, string posSequenceNo, Common.Utilities.Security.Data.SecureCardData cardData, out string macData)
        {
            InteractionModel.DeviceMid = mid;
            InteractionModel.TransactionType = transactionType;
            InteractionModel.Amount = amount;
            InteractionModel.AccountType = accountType;
            InteractionModel.PosSequenceNo = posSequenceNo;
            // The caller's card object is passed as is for the MAC calculation.
            InteractionModel.CardData = cardData;

            var response = ProcessWithoutScreen(Features.MacData);

            macData = InteractionModel.RetMacValue;

            return response;
        }

        internal ResponseCodes CanadianDebitSerialNo(out string serialNo)
        {
            // Screenless; the serial number is read whatever the response.
            var response = ProcessWithoutScreen(Features.DeviceSerialNumber);
            serialNo = InteractionModel.RetSerialNo;
            return response;
        }

        internal ResponseCodes GetDeviceMid(out string mid)
        {
            // Reads RetMid right after its own run, since DeviceCreditMid writes the same field.
            var response = ProcessWithoutScreen(Features.DeviceMid);
            mid = InteractionModel.RetMid;
            return response;
        }

        internal ResponseCodes GetDeviceCreditMid(out string mid)
        {
            var response = ProcessWithoutScreen(Features.DeviceCreditMid);
            mid = InteractionModel.RetMid;
            return response;
        }

        internal ResponseCodes GetFormVersionFromDevice(out string version)
        {
            var response = ProcessWithoutScreen(Features.FormVersioning);
            version = InteractionModel.FormVersion;
            return response;
        }

        internal ResponseCodes GetDeviceRBAVersion(out string RBAVersion)
        {
            // Outside debug-secure mode Response is NotSupportedByDevice and RBAVersion is
            // whatever the model holds after the runtime reset.
            var response = ProcessWithoutScreen(Features.RBAVersion);
            RBAVersion = InteractionModel.RBAVersion;
            return response;
        }

        internal ResponseCodes GetBatteryStatus(out string batteryStatus, out bool chargingStatus)
        {
            // Both values are read whatever the response.
            var response = ProcessWithoutScreen(Features.BatteryStatus);
            batteryStatus = InteractionModel.BatteryStatus;
            chargingStatus = InteractionModel.ChargingStatus;
            return response;
        }

        /// <summary>
        /// Runs one operation synchronously on a fresh thread and blocks until it ends, so callers
        /// read results from InteractionModel right after. Any open status window is disposed first
        /// and runtime properties are reset before the thread starts.
        /// </summary>
        private ResponseCodes ProcessWithoutScreen(Features operation)
        {
            // Disposes any window first, so the screenless path leaves no status window open; a
            // window a caller fetched just before is disposed here too.
            DeleteStatusWindow();
            // Runtime properties are reset before Operation is set, so inputs the caller stored
            // are not touched unless the reset covers them.
            InteractionModel.ResetRuntimeProperties();
            // A null worker makes PerformPinPadOperation call worker_DoWork directly on this new
            // thread, skipping the busy check and the SupportsFeature check.
            var thread = new Thread(() => PerformPinPadOperation(operation, null));
            // Start then Join: the calling thread waits until worker_DoWork finishes, so the
            // model's outputs are complete when read below. A UI thread that calls this stays
            // blocked for the whole device call.
            thread.Start();
            thread.Join();
            // Response holds whatever worker_DoWork left. If the device call threw, the exception
            // is only logged, so this returns the value set before the call.
            return InteractionModel.Response;
        }
    }
}
