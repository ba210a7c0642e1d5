/*
 * Builds the D13 command, which carries one supported-AID record with its terminal application
 * version numbers and a recommended name. Initialize checks every string input with
 * ValidateFormat, then rebuilds DataElements from scratch. It writes each value into its
 * fixed-width array and adds the arrays in wire order. The command is marked initialized only
 * after every element has been added.
 */
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Helper;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Verifone.Vx.VxEmvCommands
{
    class D13Command : BaseCommand
   {
        /// <summary>
        /// Widths of the fixed fields: record and AID numbers take two bytes, the AID 32, the
        /// partial name flag 4, each version number 6 and the name 16.
        /// </summary>
        private readonly byte[] _recordNumber = new byte[2]; // 2         
        private readonly byte[] _aidNumber = new byte[2]; // 2         
        private readonly byte[] _supportedAid = new byte[32]; // 32   
        private readonly byte[] _partialNameFlag = new byte[4]; //4
        private readonly byte[] _termAvn = new byte[6]; // 6
        private readonly byte[] _secondTermAvn = new byte[6]; //6
        private readonly byte[] _recommendAidName = new byte[16]; //16

        public D13Command()
        {
            Initialized = false;
            Command = "D13";     
        }

        public bool Initialize(string recordNumber, string aidNumber, string supportedAid, bool partialNameSupport, string termAvn, string secondTermAvn, string recommendedAidName)
        {
            Initialized = false;

            try
            {
                // validate inputs
                if (!StringUtilities.ValidateFormat(recordNumber, true, "^[0-9]+$", 2) ||
                    !StringUtilities.ValidateFormat(aidNumber, true, "^[0-9]+$", 2) ||
                    !StringUtilities.ValidateFormat(supportedAid, true, "^[0-9|A-F]+$", 1, 32) ||
                    !StringUtilities.ValidateFormat(termAvn, true, "^[0-9|A-F]+$", 1, 6) ||
                    !StringUtilities.ValidateFormat(secondTermAvn, true, "^[0-9|A-F]+$", 1, 6) ||
                    !StringUtilities.ValidateFormat(recommendedAidName, true, "^[A-Z|a-z]+$", 1, 16))
                {
                    return false;
                }

                // A fresh list keeps repeated calls from appending a second copy of every field.
                DataElements = new System.Collections.Generic.List<byte[]>();

                SetRecordNumber(recordNumber);
                DataElements.Add(_recordNumber);
                SetAidNumber(aidNumber);
                DataElements.Add(_aidNumber);
                SetSupportedAid(supportedAid);
                DataElements.Add(_supportedAid);
                string partialNameSupportString;
                // The flag is a control character, 1 when partial names are off and 2 when on,
                // followed by three NUL characters to fill the four-byte field.
                if (!partialNameSupport)
                {
                    partialNameSupportString = "\u0001\0\0\0";
                }
                else
                {
                    partialNameSupportString = "\u0002\0\0\0";
                }
                SetPartialNameFlag(partialNameSupportString);
                DataElements.Add(_partialNameFlag);

                SetTermAvn(termAvn);
                DataElements.Add(_termAvn);

                SetSecondTermAvn(secondTermAvn);
                DataElements.Add(_secondTermAvn);

                SetRecommendAidName(recommendedAidName);
                DataElements.Add(_recommendAidName);

                Initialized = true;
                return true;
            }
            catch
            {
                // Any exception while writing fields returns false with Initialized still false.
                return false;
            }
        }

        /// <summary>
        /// Each setter writes its string through Utility.SetStringValue into the matching fixed
        /// array; the arrays are reused, not reallocated, across calls.
        /// </summary>
        private void SetRecordNumber(string value)
        {
            Utility.SetStringValue(value, _recordNumber);
        }

        private void SetAidNumber(string value)
        {
            Utility.SetStringValue(value, _aidNumber);
        }

        private void SetSupportedAid(string value)
        {
            Utility.SetStringValue(value, _supportedAid);
        }

        private void SetPartialNameFlag(string value)
        {
            Utility.SetStringValue(value, _partialNameFlag);
        }

        private void SetTermAvn(string value)
        {
            Utility.SetStringValue(value, _termAvn);
        }

        private void SetSecondTermAvn(string value)
        {
            Utility.SetStringValue(value, _secondTermAvn);
        }

        private void SetRecommendAidName(string value)
        {
            Utility.SetStringValue(value, _recommendAidName);
        }
    }
}
