/*
 * Builds an outgoing serial frame from a three-byte command code and a list of byte-array data
 * elements that derived classes fill. GetBuffer lays out STX, the command bytes, an optional
 * two-byte length, every element in order, and then ETX. BufferSize sums the element lengths and,
 * when SpecifiesLength is set, stores that sum in the length bytes. GetBuffer calls it before
 * copying the header, so the length is current. Derived classes set Command and SpecifiesLength in
 * their constructors and append to DataElements; no LRC byte is added here.
 */
using System;
using System.Collections.Generic;
using static VelraLio.Hardware.PinPad.Helper.Utility;

namespace VelraLio.Hardware.PinPad.Devices.Serial
{
    internal abstract class BaseCommand
    {
        protected bool SpecifiesLength = false;

        protected string Command
        {
            set
            {
                // _command is passed as the target; GetBuffer copies exactly its three bytes right
                // after STX.
                SetStringValue(value, _command);
            }
        }

        /// <summary>
        /// Written only by BufferSize, so its contents are stale until BufferSize runs; GetBuffer
        /// calls it before reading these bytes.
        /// </summary>
        private byte[] _msgLen = new byte[2];   // 2 byte length, only used when enabled (SpecifiesLength)
        private byte[] _command = new byte[3];  // 3 byte command

        protected byte[] _fieldSeparator = { 0x1C };
        /// <summary>
        /// GetBuffer throws MissingFieldException, outside its try block, whenever a derived class
        /// has set this to false.
        /// </summary>
        protected bool Initialized = true;
        protected List<byte[]> DataElements = new List<byte[]>();

        protected BaseCommand()
        {
            Clear();
        }

        #region Constants for Data Element Sizes
        protected const int EmvSchemeNameSize = 36;
        protected const int EmvRidSize = 11;
        protected const int EmvCsnFileNameSize = 32;
        protected const int EmvCsnFileListSize = 31;
        protected const int EmvPkFileName = 31;
        protected const int EmvMaxAidSize = 33;
        protected const int EmvAvnSize = 5;
        protected const int MaxAppNameLen = 17;
        protected const int EmvTacSize = 12;
        protected const int EmvMaxTdolSize = 66;
        protected const int EmvMaxDdolSize = 66;
        protected const int EmvCountryCodeSize = 6;
        protected const int EmvCurrencyCodeSize = 6;
        protected const int EmvTermCapabilitiesSize = 8;
        protected const int EmvAddTermCapabilitiesSize = 12;
        protected const int EmvTermTypeSize = 4;
        protected const int EmvMerchCatCodeSize = 6;
        protected const int EmvTermCatCodeSize = 4;
        protected const int EmvTermIdSize = 9;
        protected const int EmvMerchIdSize = 16;
        protected const int EmvAcquIdSize = 14;
        protected const int EmvCapkIndSize = 3;
        protected const int FlagSize = 2;
        protected const int TimeoutSize = 4;
        protected const int PinFormatSize = 2;
        protected const int SecScriptNumSize = 2;
        protected const int PinMacroNumSize = 3;
        protected const int EmvStringSize = 26;
        protected const int CtlsGroupNameSize = 20;
        protected const int CtlsAmountLimitSize = 12;
        protected const int CtlsTacSize = 10;
        protected const int CtlsVisaTtqSize = 8;
        protected const int CtlsTermCapabilitiesSize = 6;
        protected const int CtlsAddTermCapabilitiesSize = 10;
        protected const int CtlsCountryCodeSize = 3;
        protected const int EmvRecordNumSize = 2;
        #endregion

        protected const int CommandSize = 3; // in Chars
        protected const int LongType = 4;
        protected const int ShortType = 2;

        #region Public Methods
        /// <summary>
        /// Example: elements of 3 and 5 bytes give 8, which is also stored in _msgLen when
        /// SpecifiesLength is set. The sum is cast to short before storing, so only its low 16 bits
        /// reach the header.
        /// </summary>
        public int BufferSize()
        {
            if (DataElements == null)
            {
                return 0;
            }

            int returnValue = 0;
            foreach (var tmp in DataElements)
            {
                returnValue += tmp.Length;
            }

            if (SpecifiesLength)
            {
                SetShort((short)returnValue, _msgLen);
            }

            return returnValue;
        }

        public virtual byte[] GetBuffer()
        {
            if (Initialized == false)
            {
                throw new MissingFieldException(); // Programming / logic error, invalid function call sequence
            }

            // Example: 8 data bytes without a length field give a 13-byte buffer; with
            // SpecifiesLength it is 15.
            var headerSize = 5; // 1 + 3 + 1 = STX + Command + ETX;
            if (SpecifiesLength)
            {
                headerSize += 2; // Size bytes (low byte then high byte)
            }

            int totalBytes = BufferSize();
            var returnValue = new byte[totalBytes + headerSize];
            int index = 0;

            try
            {
                // Header
                returnValue[index++] = 0x02;            // 1 byte  STX
                returnValue[index++] = _command[0];     // 3 bytes Command
                returnValue[index++] = _command[1];
                returnValue[index++] = _command[2];

                if (SpecifiesLength)
                {
                    returnValue[index++] = _msgLen[0];  // 2 bytes 'expected' size of data
                    returnValue[index++] = _msgLen[1];
                }

                // Data
                foreach (var element in DataElements)
                {
                    // A null or empty element throws here, and the catch below turns that into a
                    // null return rather than an exception to the caller.
                    if (element == null || element.Length <= 0)
                    {
                        throw new Exception("Data element has not been specified"); // Programming / logic error
                    }

                    foreach (var bt in element)
                    {
                        if (index >= returnValue.Length)
                        {
                            break; // reached the end of the buffer, this would be an error
                        }
                        returnValue[index++] = bt;
                    }
                }

                // After all the data is copied, index equals the buffer length minus one, the slot
                // left for ETX.
                returnValue[index] = 0x03;  // ETX (end of text)

                PrintBufferForDebug(returnValue);
            }
            catch (Exception e)
            {
                Helper.Utility.Log.LogException(e);
                // Callers get null for any failure inside the try; only the Initialized check
                // throws.
                returnValue = null;
            }

            return returnValue;
        }

        protected virtual void PrintBufferForDebug(byte[] buffer)
        {
            // intended to be overridden by derived classes
        }

        /// <summary>
        /// Each element is passed to ClearByteArray, but the list keeps the same entries, so
        /// BufferSize still counts their lengths afterwards.
        /// </summary>
        public void Clear()
        {
            if (DataElements == null)
            {
                return;
            }
            foreach (var element in DataElements)
            {
                ClearByteArray(element);
            }
        }
        #endregion
    }
}
