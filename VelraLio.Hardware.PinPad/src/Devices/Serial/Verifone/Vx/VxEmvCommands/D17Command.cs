/*
 * Builds the D17 command, one application-selection record that links a supported AID to an EMV
 * table record. It also carries flow, partial-name, account-select and contactless flags.
 * Initialize validates the strings, starts a new DataElements list, and writes nine fixed-width
 * fields, sending each bool as a "1" or "0" character. The constructor sets SpecifiesLength, as
 * D15 does.
 */
using System.Collections.Generic;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Helper;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Verifone.Vx.VxEmvCommands
{
    class D17Command : BaseCommand
    {
        /// <summary>
        /// Widths: record number 3, AID 32, EMV table record number 2, max AID length 2,
        /// application flow 2, three one-byte flags and transaction scheme 3.
        /// </summary>
        private readonly byte[] _recordNumber = new byte[3]; // 3
        private readonly byte[] _supportedAid = new byte[32]; // 32   
        private readonly byte[] _emvtRecordNumber = new byte[2]; // 2         
        private readonly byte[] _maxAidLength = new byte[2]; // 2         
        private readonly byte[] _applicationFlow = new byte[2]; // 2
        private readonly byte[] _partialName = new byte[1]; //1
        private readonly byte[] _accountSelectFlag = new byte[1]; //1
        private readonly byte[] _contactlessEnableFlag = new byte[1]; // 1                          
        private readonly byte[] _transactionScheme = new byte[3]; // 3                          

        public D17Command()
        {
            Initialized = false;
            Command = "D17";                                    
            SpecifiesLength = true;                                                   
        }

        public bool Initialize(string recordNumber, string supportedAid, string emvtRecordNumber, 
            string maxAidLength, string applicationFlow, bool partialName, bool accountSelectFlag, bool contactLessEnableFlag, string transactionScheme)
        {
            Initialized = false;

            try
            {
                // validate inputs
                if (!StringUtilities.ValidateFormat(recordNumber, true, "^[0-9]+$", 3) ||
                    !StringUtilities.ValidateFormat(supportedAid, true, "^[0-9|A-F]+$", 1, 32) ||
                    !StringUtilities.ValidateFormat(emvtRecordNumber, true, "^[0-9]+$", 2) ||
                    !StringUtilities.ValidateFormat(maxAidLength, true, "^[0-9]+$", 2) ||
                    !StringUtilities.ValidateFormat(applicationFlow, true, "^[0-9]+$", 2) ||
                    !StringUtilities.ValidateFormat(transactionScheme, true, "^[0-9]+$", 3))
                {
                    return false;
                }

                // A new list on each call; the Add calls below, not the field declarations or
                // setter order, fix the wire order.
                DataElements = new List<byte[]>();

                SetRecordNumber(recordNumber);
                DataElements.Add(_recordNumber);
                SetSupportedAid(supportedAid);
                DataElements.Add(_supportedAid);
                SetEmvtRecordNumber(emvtRecordNumber);
                // The two-digit EMV table record number is a string here, unlike D15, which takes
                // the EMV table record as a ulong.
                DataElements.Add(_emvtRecordNumber);
                SetMaxAidLength(maxAidLength);
                DataElements.Add(_maxAidLength);
                SetApplicationFlow(applicationFlow);
                DataElements.Add(_applicationFlow);
                SetPartialName(partialName ? "1" : "0");
                DataElements.Add(_partialName);
                SetAccountSelectFlag(accountSelectFlag ? "1" : "0");
                DataElements.Add(_accountSelectFlag);
                SetContactlessEnableFlag(contactLessEnableFlag ? "1" : "0");
                DataElements.Add(_contactlessEnableFlag);
                // The transaction scheme goes last on the wire, after the three flags, although
                // its setter is declared before them.
                SetTransactionScheme(transactionScheme);
                DataElements.Add(_transactionScheme);

                Initialized = true;
                return true;
            }
            catch
            {
                // An exception from any setter returns false and leaves Initialized false.
                return false;
            }
        }

        /// <summary>
        /// All setters are thin wrappers over Utility.SetStringValue writing into the readonly
        /// arrays, which Initialize adds to DataElements right after each call.
        /// </summary>
        private void SetRecordNumber(string value)
        {
            Utility.SetStringValue(value, _recordNumber);
        }

        private void SetSupportedAid(string value)
        {
            Utility.SetStringValue(value, _supportedAid);
        }

        private void SetEmvtRecordNumber(string value)
        {
            Utility.SetStringValue(value, _emvtRecordNumber);
        }

        private void SetMaxAidLength(string value)
        {
            Utility.SetStringValue(value, _maxAidLength);
        }

        private void SetApplicationFlow(string value)
        {
            Utility.SetStringValue(value, _applicationFlow);
        }

        private void SetTransactionScheme(string value)
        {
            Utility.SetStringValue(value, _transactionScheme);
        }

        private void SetPartialName(string value)
        {
            Utility.SetStringValue(value, _partialName);
        }

        private void SetAccountSelectFlag(string value)
        {
            Utility.SetStringValue(value, _accountSelectFlag);
        }

        private void SetContactlessEnableFlag(string value)
        {
            Utility.SetStringValue(value, _contactlessEnableFlag);
        }
    }
}
