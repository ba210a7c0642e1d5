/*
 * Holds the D19 command with the contactless limits, terminal action codes, capabilities, and
 * country and currency codes for one contactless group record. Unlike the other commands, the
 * constructor registers all fourteen fixed arrays in DataElements at once. Callers fill them
 * through public setters in any order, since the registered order is fixed. There is no Initialize
 * or input validation here; each setter writes its string straight into its array.
 */
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Helper;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Verifone.Vx.VxEmvCommands
{
    class D19Command : BaseCommand
    {
        /// <summary>
        /// Widths: record number 3, group name 20, three limits 12 each, three action codes 10
        /// each, TTQ 8, MVT index 2, capabilities 6, additional capabilities 10, and country and
        /// currency codes 3 each.
        /// </summary>
        private readonly byte[] _recordNum = new byte[3]; // 3
        private readonly byte[] _contactlessGroupName = new byte[20]; // 20
        private readonly byte[] _contactlessFloorLimit = new byte[12]; // 12
        private readonly byte[] _contactlessCvmLimit = new byte[12]; // 12
        private readonly byte[] _contactlessTranLimit = new byte[12]; // 12
        private readonly byte[] _contactlessTacDefault = new byte[10]; // 10
        private readonly byte[] _contactlessTacDenial = new byte[10]; // 10
        private readonly byte[] _contactlessTacOnline = new byte[10]; // 10
        private readonly byte[] _contactlessVisaTtq = new byte[8]; // 8
        private readonly byte[] _contactlessMvtIndex = new byte[2]; // 2
        private readonly byte[] _contactlessTerminalCapabilities = new byte[6]; // 6
        private readonly byte[] _contactlessTerminalAdditionalCapabilities = new byte[10]; // 10
        private readonly byte[] _contactlessCountryCode = new byte[3]; // 3
        private readonly byte[] _contactlessCurrencyCode = new byte[3]; // 3

        #region Constructor

        public D19Command()
        {
            // SpecifiesLength is set as in D15 and D17.
            Command = "D19";
            SpecifiesLength = true;
            
            #region Initialize DataElements list

                // The arrays are readonly and filled in place, so these registered references are
                // the ones sent even after setters run.
                DataElements.Add(_recordNum);
                DataElements.Add(_contactlessGroupName);
                DataElements.Add(_contactlessFloorLimit);
                DataElements.Add(_contactlessCvmLimit);
                DataElements.Add(_contactlessTranLimit);
                DataElements.Add(_contactlessTacDefault);
                DataElements.Add(_contactlessTacDenial);
                DataElements.Add(_contactlessTacOnline);
                DataElements.Add(_contactlessVisaTtq);
                // The MVT index sits tenth on the wire, between the TTQ and the capabilities,
                // although its setter comes last.
                DataElements.Add(_contactlessMvtIndex);
                DataElements.Add(_contactlessTerminalCapabilities);
                DataElements.Add(_contactlessTerminalAdditionalCapabilities);
                DataElements.Add(_contactlessCountryCode);
                DataElements.Add(_contactlessCurrencyCode);
        
            #endregion
        }

        #endregion

        #region Set Methods

        /// <summary>
        /// No setter checks length or format; whatever Utility.SetStringValue does with a value too
        /// long or short for its array applies here unchanged.
        /// </summary>
        public void Set_RecordNum(string value)
        {
            Utility.SetStringValue(value, _recordNum);
        }

        public void SetContactlessGroupName(string value)
        {
            Utility.SetStringValue(value, _contactlessGroupName);
        }

        /// <summary>
        /// Unlike D18, no zero padding is applied to the floor limit here.
        /// </summary>
        public void SetContactlessFlrLimit(string value)
        {
            Utility.SetStringValue(value, _contactlessFloorLimit);
        }

        public void SetContactlessCvmLimit(string value)
        {
            Utility.SetStringValue(value, _contactlessCvmLimit);
        }

        public void SetContactlessTranLimit(string value)
        {
            Utility.SetStringValue(value, _contactlessTranLimit);
        }

        public void SetContactlessTacDefault(string value)
        {
            Utility.SetStringValue(value, _contactlessTacDefault);
        }

        public void SetContactlessTacDenial(string value)
        {
            Utility.SetStringValue(value, _contactlessTacDenial);
        }

        public void SetContactlessTacOnline(string value)
        {
            Utility.SetStringValue(value, _contactlessTacOnline);
        }

        public void SetContactlessVisaTtq(string value)
        {
            Utility.SetStringValue(value, _contactlessVisaTtq);
        }

        public void SetContactlessTermCapabilities(string value)
        {
            Utility.SetStringValue(value, _contactlessTerminalCapabilities);
        }

        public void SetContactlessTermAddCapabilities(string value)
        {
            Utility.SetStringValue(value, _contactlessTerminalAdditionalCapabilities);
        }

        /// <summary>
        /// Country and currency codes each take three characters.
        /// </summary>
        public void SetContactlessCountryCode(string value)
        {
            Utility.SetStringValue(value, _contactlessCountryCode);
        }

        public void SetContactlessCurrencyCode(string value)
        {
            Utility.SetStringValue(value, _contactlessCurrencyCode);
        }

        public void SetContactlessMvtIndex(string value)
        {
            Utility.SetStringValue(value, _contactlessMvtIndex);
        }

        #endregion 
    }
}
