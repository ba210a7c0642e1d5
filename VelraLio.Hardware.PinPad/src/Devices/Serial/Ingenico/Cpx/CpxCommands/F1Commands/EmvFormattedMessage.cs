/*
 * Parses an F1 reply into header fields and an optional service block. A reply needs the F1.
 * prefix and an encoded length of exactly 9, giving length, command type and sequence id only, or
 * at least 33, which adds status, version, two 12-character names and trailing RawData. Trailing
 * bytes form a block of service code, reason code, little-endian length and message, checked for
 * size mismatch. Successful and the Validate methods then read this state.
 */
using System.Collections.Generic;
using Common.Utilities.Security;
using Common.Utilities.Security.Data;
using System;
using Common.Utilities.Settings;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Helper;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx.CpxCommands.F1Commands
{
    internal class EmvFormattedMessage
    {
        /// <summary>
        /// Set only after a parse completes; Successful and the Validate methods return false while
        /// it is false.
        /// </summary>
        private bool _initialized;

        public int Length { get; private set; }
        public int CommandType { get; private set; }
        public int SequenceId { get; private set; }
        public int Status { get; private set; }
        public int MessageVersion { get; private set; }
        public string EmvAppName { get; private set; }
        public string PaymentAppName { get; private set; }
        public SensitiveString RawData { get; private set; }
        public SensitiveString OriginalData { get; private set; }

        public EmvData Data { get; private set; }
        /// <summary>
        /// Filled only in secure debug mode and never cleared here, so tags from earlier parses
        /// stay.
        /// </summary>
        public Dictionary<EmvTags, byte[]> TLVData = new Dictionary<EmvTags, byte[]>();

        public class EmvData
        {
            public int ServiceCode;
            public int ReasonCode;
            public int DataLength;
            public byte[] Message;
            public bool DataError;
        }

        public bool Initialize(SensitiveString response, bool received = true)
        {
            if (response == null)
            {
                return false;
            }
            // The null and prefix checks return before _initialized is reset, so a rejected reply
            // leaves an earlier parse in effect.
            if (!response.StartsWith("F1."))
            {
                return false;
            }

            _initialized = false;
            var shortResponse = false;

            OriginalData = new SensitiveString(response.GetBytes());

            // Lengths refer to the encoded reply: exactly 9 characters is a short reply with only
            // length, command type and sequence id; anything else under 33 is rejected.
            if (response.Length < 33)
            {
                if (response.Length != 9)
                {
                    return false;
                }
                shortResponse = true;
            }

            var output = Utility.P16DecodeData(response, 3, 0);

            // Fields are read from index 3 onward: 3–4 big-endian length, 5 command type, 6
            // sequence id.
            var offset = 3;
            Length = (output[offset] << 8) + output[offset + 1];
            offset += 2;
            CommandType = output[offset++];
            SequenceId = output[offset++];

            // A short reply assigns none of the fields below, so Status, names and Data keep their
            // previous values, which on a new instance leaves Status at 0.
            if (!shortResponse)
            {
                Status = output[offset++];
                MessageVersion = output[offset++];
                // Full replies continue with 7 status, 8 version, 9–20 and 21–32 as the two names,
                // and 33 onward as RawData.
                EmvAppName = output.Substring(offset, 12).ToString();
                offset += 12;
                PaymentAppName = output.Substring(offset, 12).ToString();
                offset += 12;
                if (output.Length > offset)
                {
                    RawData = output.Substring(offset, output.Length - offset);
                }
                // The block is parsed when at least three bytes follow the names: 33 service code,
                // 34 reason code, 35–36 the length.
                if (output.Length >= offset + 3)
                {
                    Data = new EmvData();

                    Data.ServiceCode = output[offset++];
                    Data.ReasonCode = output[offset++];
                    // Unlike the header length this one is little-endian, matching what
                    // EmvAsyncCommand sends: bytes 0x2C, 0x01 give 300.
                    Data.DataLength = (output[offset + 1] << 8) + output[offset];
                    offset += 2;
                    if (output.Length > offset)
                    {
                        Data.Message = new byte[output.Length - offset];
                        for (var i = 0; i < Data.Message.Length; i++)
                        {
                            Data.Message[i] = (byte)output[i + offset];
                        }

                        // The reply still parses as valid; callers must check DataError for a size
                        // mismatch or a length above 498.
                        if (Data.Message.Length != Data.DataLength || Data.DataLength > EmvBaseCommand.MaxEmvDataSize)
                        {
                            Data.DataError = true;
                        }
                    }
                    else
                    {
                        Data.Message = null;
                        if (Data.DataLength != 0)
                        {
                            Data.DataError = true;
                        }
                    }
                }
                else
                {
                    Data = null;
                }
            }
            if (Mode.isDebugSecure && Data != null && Data.DataLength > 0)
            {
                int endIndex;
                TagList.ParseDataForTagsAndValues(0, Data.Message, TLVData, out endIndex);
            }
            _initialized = true;
            if (Mode.isDebugSecure && received)
            {
                Utility.Log.AddLineBreak();
                Utility.Log.LogStatus("Received F1 Response");
                Utility.Log.LogStatus("Decoded: " + output);
                Utility.Log.LogStatus("Length: " + Length);
                Utility.Log.LogStatus("CommandType: " + CommandType);
                Utility.Log.LogStatus("SequenceId: " + SequenceId);
                if (!shortResponse)
                {
                    Utility.Log.LogStatus("Status: " + Status);
                    Utility.Log.LogStatus("MessageVersion: " + MessageVersion);
                    Utility.Log.LogStatus("EmvAppName: " + EmvAppName);
                    Utility.Log.LogStatus("PaymentAppName: " + PaymentAppName);
                    Utility.Log.LogStatus("RawData: " + RawData);
                    if (Data != null)
                    {
                        Utility.Log.LogStatus("Service Code: " + Data.ServiceCode + " (" + ((VegaServiceCode)Data.ServiceCode) + ")");
                        // For service code 0x12 the reason byte is logged as an EMV step instead
                        // of a reason code.
                        if (Data.ServiceCode == 0x12)
                        {
                            Utility.Log.LogStatus("EMV Step: " + Data.ReasonCode + " (" + ((VegaEmvStep)Data.ReasonCode) + ")");
                        }
                        else
                        {
                            Utility.Log.LogStatus("Reason Code: " + Data.ReasonCode + " (" + ((VegaReasonCode)Data.ReasonCode) + ")");
                        }
                        Utility.Log.LogStatus("Length: " + Data.DataLength);
                        Utility.Log.LogStatus("DataError: " + Data.DataError);
                        Utility.Log.LogDebug("Data Tags:" + TLVData.Count);
                        foreach (var kvp in TLVData)
                        {
                            Utility.Log.LogDebug("  Tag  : " + kvp.Key + " - " + EmvUtilities.GetNameFromTag(kvp.Key));
                            Utility.Log.LogDebug("    Data  : " + EmvUtilities.GetPrintableValue(kvp.Key, kvp.Value));
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// True after a parse with status 0, or with status 3 when the command type is 3.
        /// </summary>
        public bool Successful()
        {
            return (_initialized && Status == 0) ||
                    (_initialized && CommandType == 3 && Status == 3);
        }

        /// <summary>
        /// Both Validate methods return false when no service block was parsed, then compare the
        /// raw byte with the enum's integer value.
        /// </summary>
        public bool ValidateServiceCode(VegaServiceCode serviceCode)
        {
            if (Data == null || !_initialized)
            {
                return false;
            }
            return Data.ServiceCode == (int) serviceCode;
        }

        public bool ValidateReasonCode(VegaReasonCode reasonCode)
        {
            if (Data == null || !_initialized)
            {
                return false;
            }
            return Data.ReasonCode == (int) reasonCode;
        }
    }
}
