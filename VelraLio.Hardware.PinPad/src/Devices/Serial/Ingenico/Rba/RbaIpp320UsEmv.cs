/*
 * Adapts the shared RbaEmv logic to the Ingenico iPP320 running the US EMV application. Each
 * override returns a fixed value, such as names, minimum RBA version, display geometry, PIN amount
 * text or reboot wait, that the EMV base reads. Feature queries answer true for three features and
 * pass every other feature to the base.
 */
using VelraLio.Hardware.PinPad.Helper;
using VelraLio.Hardware.PinPad.Interfaces;
using Common.Utilities.CommonInterfaces;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Rba
{
    internal class RbaIpp320UsEmv : RbaEmv
    {
        /// <summary>
        /// Declared with new, so it hides the base DeviceName; MyDeviceName and DeviceFolderName
        /// both return this text.
        /// </summary>
        internal new const string DeviceName = "Ingenico iPP320 (US EMV)";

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
            get { return "iPP320"; }
        }

        protected override int DisplayTextCollumnWidth
        {
            get { return 23; }
        }

        protected override int DisplayTextRowCount
        {
            get { return 10; }
        }

        protected override int YesNoTextCollumnWidth
        {
            get { return 23; }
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
        internal RbaIpp320UsEmv(ISerialPort commPort, ICommonIo io) : base(commPort, io)
        {
        }

        public RbaIpp320UsEmv(ISerialPort commPort) : base(commPort)
        {
        }

        /// <summary>
        /// Chains to the one-argument constructor with a null serial port.
        /// </summary>
        public RbaIpp320UsEmv()
            : this(null)
        {
        }
        #endregion

        public override DeviceTypes GetDeviceType()
        {
            return DeviceTypes.RbaIpp320UsEmv;
        }

        /// <summary>
        /// The three listed features are reported as supported whatever the base says; any other
        /// feature is answered by RbaEmv.SupportsFeature.
        /// </summary>
        public override bool SupportsFeature(Features feature)
        {
            switch (feature)
            {
                case Features.RcmDevices:
                case Features.ContactlessEnabled:
                case Features.ScheduledUpdates:
                    return true;
                default:
                    return base.SupportsFeature(feature);
            }
        }
    }
}
