/*
 * Builds the D15 command, which describes one card scheme record: its label, RID, CSN list and EMV
 * table record link. Initialize validates the strings, resets DataElements, and writes each field
 * into a fixed-width array in wire order. Two of the fields are written as little-endian integers
 * from ulong inputs. The constructor sets SpecifiesLength, unlike D13 and D18.
 */
using System.Collections.Generic;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Helper;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Verifone.Vx.VxEmvCommands
{
    internal class D15Command : BaseCommand
    {
        /// <summary>
        /// Widths: record number 2, transaction count 4, label 36, RID 11, CSN list 32, EMV table
        /// record 4 and CSN list file 31.
        /// </summary>
        private readonly byte[] _recordNumber = new byte[2]; // 2         
        private readonly byte[] _numberOfTransactions = new byte[4]; // 4         
        private readonly byte[] _schemeLabel = new byte[36]; // 36         
        private readonly byte[] _rid = new byte[11]; // 11       
        private readonly byte[] _csnList = new byte[32]; // 32       
        private readonly byte[] _emvTableRecord = new byte[4]; // 4         
        private readonly byte[] _csnListFile = new byte[31]; // 31                          

        public D15Command()
        {
            Initialized = false;
            Command = "D15";                        
            SpecifiesLength = true;                                    
        }

        public bool Initialize(string recordNumber, ulong numberOfTransactions, string schemeLabel, string rid, string csnList, ulong emvTableRecord, string csnListFile)
        {
            Initialized = false;

            try
            {
                // validate inputs
                if (!StringUtilities.ValidateFormat(recordNumber, true, "^[0-9]+$", 2) ||                    
                    !StringUtilities.ValidateFormat(schemeLabel, true, "^[A-Z|a-z]+$", 1, 36) ||
                    !StringUtilities.ValidateFormat(rid, true, "^[0-9|A-F]+$", 1, 11) ||
                    !StringUtilities.ValidateFormat(csnList, true, null, 1, 32) ||
                    !StringUtilities.ValidateFormat(csnListFile, false, null, 0, 31))
                {
                    return false;
                }

                // Replaced on each call so the list never holds two copies of a field.
                DataElements = new List<byte[]>();

                SetRecordNumber(recordNumber);
                DataElements.Add(_recordNumber);
                SetNumberOfTransactions(numberOfTransactions);
                DataElements.Add(_numberOfTransactions);
                SetSchemeLabel(schemeLabel);
                DataElements.Add(_schemeLabel);
                SetRid(rid);
                DataElements.Add(_rid);
                SetCsnList(csnList);
                DataElements.Add(_csnList);
                SetEmvTableRecord(emvTableRecord);
                DataElements.Add(_emvTableRecord);
                SetCsnListFile(csnListFile);
                DataElements.Add(_csnListFile);

                Initialized = true;
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void SetRecordNumber(string value)
        {
            Utility.SetStringValue(value, _recordNumber);
        }

        /// <summary>
        /// The unchecked cast keeps only the low 32 bits of the ulong, which is all the four-byte
        /// field can hold; the count is not range checked before this.
        /// </summary>
        private void SetNumberOfTransactions(ulong value)
        {
            Utility.SetIntLittleEndian((int)value, _numberOfTransactions);
        }

        private void SetSchemeLabel(string value)
        {
            Utility.SetStringValue(value, _schemeLabel);
        }
        
        private void SetRid(string value)
        {
            Utility.SetStringValue(value, _rid);
        }

        private void SetCsnList(string value)
        {
            Utility.SetStringValue(value, _csnList);
        }

        /// <summary>
        /// Same cast as the transaction count, so values above 32 bits are cut to their low four
        /// bytes.
        /// </summary>
        private void SetEmvTableRecord(ulong value)
        {
            Utility.SetIntLittleEndian((int)value, _emvTableRecord);
        }

        private void SetCsnListFile(string value)
        {
            Utility.SetStringValue(value, _csnListFile);
        }
    }
}
