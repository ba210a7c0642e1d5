/*
 * Describes the Ingenico iSC480 US EMV pad to the RBA EMV base with fixed values for its names,
 * display grid, PIN amount prompt and reboot wait. Its feature check answers true for a fixed set
 * of features and defers every other feature to the base. The constructors only pass the port and
 * I/O on, and the parameterless one passes a null port through the one-argument constructor.
 */
using VelraLio.Hardware.PinPad.Helper;
using VelraLio.Hardware.PinPad.Interfaces;
using Common.Utilities.CommonInterfaces;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Rba
{
    internal class RbaIsc480UsEmv : RbaEmv
    {
        /// <summary>
        /// new hides the base DeviceName, and both MyDeviceName and DeviceFolderName return this
        /// text, so the device folder carries the full display name.
        /// </summary>
        internal new const string DeviceName = "Ingenico iSC480 (US EMV)";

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
            get { return "230Q"; }
        }

        internal override string IngenicoDeviceName
        {
            get { return "iSC480"; }
        }

        /// <summary>
        /// A width of 40 and a row count of 15 set the text grid the base class lays out for this
        /// pad; the Yes/No text width below is also 40.
        /// </summary>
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
        internal RbaIsc480UsEmv(ISerialPort commPort, ICommonIo io) : base(commPort, io)
        {
        }

        public RbaIsc480UsEmv(ISerialPort commPort) : base(commPort)
        {
        }

        public RbaIsc480UsEmv()
            : this(null)
        {
        }
        #endregion

        public override DeviceTypes GetDeviceType()
        {
            return DeviceTypes.RbaIsc480UsEmv;
        }

        /// <summary>
        /// A feature is supported here if it is listed below or if RbaEmv supports it.
        /// </summary>
        public override bool SupportsFeature(Features feature)
        {
            switch (feature)
            {
                case Features.RcmDevices:
                case Features.ContactlessEnabled:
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
                    // Because unlisted features fall through to the base answer, taking a case out
                    // of this list does not by itself turn that feature off.
                    return base.SupportsFeature(feature);
            }
        }
    }
}
