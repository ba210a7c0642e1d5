using VelraLio.Hardware.PinPad.Helper;
using VelraLio.Hardware.PinPad.Interfaces;
using Common.Utilities.CommonInterfaces;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Rba
{
    /// <summary>
    /// Non-EMV iSC480 on RbaDevice: 40 columns by 15 rows of display text, RBA version "1504" at
    /// least, and a reboot time of 15000.
    /// </summary>
    internal class RbaIsc480 : RbaDevice
    {
        /// <summary>
        /// Hides the base DeviceName. MyDeviceName and DeviceFolderName both return it, so renaming
        /// it also changes the device folder.
        /// </summary>
        internal new const string DeviceName = "Ingenico iSC480";

        #region Overloaded Properties and Methods
        internal override string MyDeviceName
        {
            get { return DeviceName; }
        }

        internal override string DeviceFolderName
        {
            get { return DeviceName; }
        }

        internal override string MinimumRbaVersion
        {
            get { return "1504"; }
        }

        internal override string IngenicoDeviceName
        {
            get { return "iSC480"; }
        }

        protected override int DisplayTextCollumnWidth
        {
            get { return 40; }
        }

        protected override int DisplayTextRowCount
        {
            get { return 15; }
        }

        protected override int YesNoTextCollumnWidth
        {
            get { return 40; }
        }

        protected override string PromptPinAmountMessage
        {
            get { return "Amount Due: $"; }
        }

        protected override string LogoSize
        {
            get { return ""; }
        }

        /// <summary>
        /// The amount of time needed for the device to reboot.
        /// </summary>
        protected override int DeviceRebootTime
        {
            get { return 15000; }
        }
        #endregion

        #region Constructors
        internal RbaIsc480(ISerialPort commPort, ICommonIo io) : base(commPort, io)
        {
        }

        public RbaIsc480(ISerialPort commPort) : base(commPort)
        {
        }

        public RbaIsc480()
            : this(null)
        {
        }
        #endregion

        /// <summary>
        /// Width of one character of survey text as a share of a full-width response button
        /// (the survey limits are 1 for a horizontal and 0.495 for a vertical layout): about 40
        /// average characters fill the button; narrow glyphs take half that, wide ones half again.
        /// </summary>
        internal static double GetDeviceCharWidth(char c)
        {
            // About 40 average characters fill a horizontal button; a vertical one (limit 0.495)
            // holds 19, since 0.495 × 40 = 19.8.
            const double averageWidth = 1.0 / 40;
            // The match is case-sensitive and the space counts as narrow. Example: "Will" = (1.5 +
            // 0.5 + 0.5 + 0.5) / 40 = 3/40 = 0.075.
            if ("iIjlft.,;:!'|() ".IndexOf(c) >= 0)
                return averageWidth / 2;
            if ("MWmw@%".IndexOf(c) >= 0)
                return averageWidth * 1.5;
            return averageWidth;
        }

        public override DeviceTypes GetDeviceType()
        {
            return DeviceTypes.RbaIsc480;
        }

        public override bool SupportsFeature(Features feature)
        {
            // Listed features answer true and any other falls to the base class; VelraLioNonEmv is
            // listed here but not in RbaIsc480UsEmv.
            switch (feature)
            {
                case Features.RcmDevices:
                case Features.ContactlessEnabled:
                case Features.VelraLioNonEmv:
                case Features.ScheduledUpdates:
                case Features.Signature:
                case Features.SignatureEx2:
                case Features.DisplayText:
                case Features.DisplayScrollingText:
                case Features.ShowLogo:
                case Features.SlideShow:
                case Features.AutomatedSlideShow:
                case Features.MultipleChoiceQuestion:
                case Features.MultipleChoiceSurvey:
                    return true;
                default:
                    return base.SupportsFeature(feature);
            }
        }
    }
}
