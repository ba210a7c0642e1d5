using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Common.Utilities.Security.Data.EMV;
using VelraLio.Hardware.PinPad.Classes;
using static VelraLio.Hardware.PinPad.Helper.Utility;
using VelraLio.Hardware.PinPad.Interfaces;
using CommonInterfaces = Common.Utilities.CommonInterfaces;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Rba
{
    internal class RbaIuc285UsEmv : RbaEmv
    {
        internal const string DeviceName = "Ingenico iUC285 (US EMV)";
        internal const string SlideShowImagesFolder = "XpressLink2\\PinPadDevice\\Ingenico iUC285 (US EMV)\\Slides\\";

        internal override string MyDeviceName { get { return DeviceName; } }

        internal override string DeviceFolderName { get { return DeviceName; } }

        internal override string MinimumRbaVersion { get { return "200C"; } }

        internal override string IngenicoDeviceName { get { return "iUC285"; } }

        protected override int DisplayTextCollumnWidth { get { return 23; } }

        protected override int DisplayTextRowCount { get { return 10; } }

        protected override int YesNoTextCollumnWidth { get { return 23; } }

        protected override string PromptPinAmountMessage { get { return "Amount Due : $"; } }

        protected override string LogoSize { get { return ""; } }

        /// <summary>
        /// Reboot wait in milliseconds, 33000 being 33 seconds.
        /// </summary>
        protected override int DeviceRebootTime { get { return 33000; } }

        internal RbaIuc285UsEmv(ISerialPort commPort, CommonInterfaces.ICommonIo io)
            : base(commPort, io) { }

        public RbaIuc285UsEmv(ISerialPort commPort) : base(commPort) { }

        public RbaIuc285UsEmv() : this(null) { }

        internal override ResponseCodes InternalEmvStartTransaction()
        {
            // This flag is set on the shared base class, so it stays in effect for later work
            // until something else clears it.
            PinPadBaseClass.DisableManualEntry = true; // Node: Disallow device manual entry since the device doesn't support manual entry during transactions via EMV
            return base.InternalEmvStartTransaction();
        }

        public override DeviceTypes GetDeviceType() { return DeviceTypes.RbaIuc285UsEmv; }

        public override ResponseCodes TestDevice()
        {
            StandardMethodEnter(MethodBase.GetCurrentMethod().Name);
            try
            {
                ClearDisplay(false);

                var deviceTestMessage = new StringBuilder();

                // The test command is framed between STX and ETX; the command text is sent exactly
                // as written.
                deviceTestMessage.Append((char)Helper.ControlCodeUtilities.STX);
                deviceTestMessage.Append("24.DeviceTest.K3Z");
                deviceTestMessage.Append((char)Helper.ControlCodeUtilities.ETX);

                if (!SendMessageToDevice(deviceTestMessage.ToString()))
                {
                    return ResponseCodes.Failure;
                }

                bool bClearPendingMessages;
                var sTestResponse = WaitForMessage(UserPromptWaitTime, out bClearPendingMessages, true).ToString();

                // Closing is marked right after the reply arrives, before the cancel checks, so
                // every later return path leaves the device closing.
                SetClosing();

                // With no status form and neither prompt suppression flag set, the test is
                // reported as cancelled instead of passed, even when the device answered.
                if (DeviceAccessor.DeviceInteractions.StatusForm == null && !DeviceAccessor.DeviceInteractions.SuppressUiPrompts && !DeviceAccessor.DeviceInteractions.SuppressStatusUi)
                {
                    return ResponseCodes.PcCancelled;
                }

                if (PcCancelled())
                {
                    return ResponseCodes.PcCancelled;
                }

                // A reply shorter than four characters counts as a failed test; any longer reply
                // counts as success, since its content is not inspected.
                if (sTestResponse.Length < 4)
                {
                    return ResponseCodes.Failure;
                }

                return ResponseCodes.Success;
            }
            catch (Exception ex)
            {
                Log.LogException(ex, false);
                return ResponseCodes.Failure;
            }
            finally
            {
                // Reset runs in the finally block, so the device is reset on success, failure,
                // cancel and exception alike.
                Reset();
                StandardMethodExit(MethodBase.GetCurrentMethod().Name);
            }
        }

        internal override EmvCertifiedDevices GetCertifiedDeviceType()
        {
            return EmvCertifiedDevices.IngenicoIuc285Us;
        }

        public override ResponseCodes PromptCardSwipe(Common.Utilities.Security.Data.SecureCardData cardData)
        {
            // Node: iUC with EMV certificate do not send transaction data to reader for contactless transactions, however the reader responds to the status request before the transaction amount is 
            // available, therefore we are setting the amount to 1 and sending it to the device in order for the PinPad Device to detect it in the status response
            _amount = 1;
            // The amount is forced to 1 and sent before the base prompt runs, so the reader has an
            // amount to report in its status reply; the base prompt relies on that status to
            // detect a contactless card.
            SendTransactionAmountToDevice(true);

            ResponseCodes responseCode = base.PromptCardSwipe(cardData);

            // Node: iUC with EMV certificate does not beep when a tap or chip is detected
            if (cardData.CardEntryMethod == Common.Utilities.Security.Data.CardEntryMethods.ProximityReader || cardData.CardEntryMethod == Common.Utilities.Security.Data.CardEntryMethods.ChipReader)
            {
                // The beep is issued here because the device itself stays silent on tap or chip
                // reads; swiped or other entry methods get no extra beep.
                GeneralBeep(RbaBeepTones.Middle, RbaBeepDuration.Short);
            }

            // Reset runs after the beep so the device is returned to idle only once the card read
            // and the feedback are both done.
            Reset();

            return responseCode;
        }

        /// <summary>
        /// Features listed here override the base answer for this model; anything not listed falls
        /// through to the base class.
        /// </summary>
        public override bool SupportsFeature(Features feature)
        {
            switch (feature)
            {
                case Features.DebitPin:
                case Features.PromptDebitCredit:
                case Features.PromptYesNo:            //Asking a question is depricated, don't use it.
                case Features.DisplayText:            //Showing text is depricated, don't use it.
                case Features.PromptTip:              //Prompting for a tip is an RBA UI function, don't do it
                case Features.PromptTipEx:            //Prompting for a tip is an RBA UI function, don't do it
                case Features.PromptManualCardData:   //Prompting for card data via the device is an RBA UI function, don't do it
                case Features.ConfirmAmount:          //Changing the amount on the device is depricated, so don't use it.
                case Features.SecureDebitPin:         //PPA requires prompting for a PIN using the XGateway.  We should never let the PinPad encrypt our secure fields.
                case Features.PromptCashBack:         //Prompting for cashback is an RBA UI function, don't do it
                case Features.VelraLioEmv:             //VelraLio EMV is not supported
                    return false;

                case Features.ContactlessSupported:
                case Features.ContactlessEnabled:
                case Features.ScheduledUpdates:
                case Features.RcmDevices:
                case Features.UnattendedDevices:
                    return true;
                default:
                    return base.SupportsFeature(feature);
            }
        }

        /// <summary>
        /// Null is returned whatever the preference, so this model supplies no debit AID priority
        /// list.
        /// </summary>
        internal override List<string[]> PrepareDebitAIDPriority(bool preferDebitAIDOverCredit)
        {
            return null;
        }
    }
}
