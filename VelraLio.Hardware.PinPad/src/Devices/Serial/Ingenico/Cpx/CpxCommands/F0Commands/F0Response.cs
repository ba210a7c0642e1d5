/*
 * Parses an F0 reply. Input that is empty or lacks the F0. prefix is rejected; the rest is
 * decoded, and a big-endian length, a message type, a status and a trailing payload are read from
 * fixed positions whose layout depends on the type. In secure debug mode the fields are logged and
 * the payload is parsed into TLVData.
 */
using System.Collections.Generic;
using Common.Utilities.Security;
using Common.Utilities.Security.Data;
using Common.Utilities.Settings;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Helper;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx.CpxCommands.F0Commands
{
    internal class F0Response
    {
        public int MessageType;
        public SmartCardStatus Status;
        public int MessageLength;
        public byte[] Data;
        public bool ReadSmartCard;
        public Dictionary<EmvTags, byte[]> TLVData = new Dictionary<EmvTags, byte[]>();

        public bool Initialize(SensitiveString response)
        {
            if (SensitiveString.IsNullOrWhitespace(response))
            {
                return false;
            }
            if (!response.StartsWith("F0."))
            {
                return false;
            }

            // Header bytes sit at fixed indices of the decoded buffer: 3–4 length, 5 message type,
            // then status and data as chosen below.
            var result = Utility.P16DecodeData(response.GetBytes(), 3, 0);

            // Big-endian: bytes 0x01 and 0x2A give 256 + 42 = 298; the value is kept but not
            // checked against Data's size.
            MessageLength = (result[3] << 8) + result[4];
            MessageType = result[5];
            var offset = 0;
            // Type 5 carries a card-read flag before the status, so its status and data start one
            // byte later.
            if (MessageType == 5)
            {
                ReadSmartCard = result[6] == 1;
                if (ReadSmartCard)
                {
                    Status = SmartCardStatus.Success;
                    Data = new byte[0];
                }
                else
                {
                    Status = (SmartCardStatus)result[7];
                    Data = new byte[result.Length - 8];
                    offset = 8;
                }
            }
            else
            {
                // E.g. a 12-byte decoded buffer yields status from index 6 and a 5-byte Data
                // copied from indices 7 to 11.
                Status = (SmartCardStatus)result[6];
                Data = new byte[result.Length - 7];
                offset = 7;
            }
            for (int i = 0; i < Data.Length; i++)
            {
                Data[i] = result[i + offset];
            }

            // TLVData is filled only inside this branch, so outside secure debug mode it stays
            // empty even when Data holds tags.
            if (Mode.isDebugSecure)
            {
                Utility.Log.LogDebug("Decoded: " + StringUtilities.GetBytesAsCharString(result));
                Utility.Log.LogDebug("Message Length: " + MessageLength);
                Utility.Log.LogDebug("Message Type: " + GetMessageTypeAsString(MessageType));
                Utility.Log.LogDebug("Status: " + Status);
                Utility.Log.LogDebug("Data: " + StringUtilities.GetBytesAsCharString(Data));

                if (Data != null && Data.Length > 0)
                {
                    int endIndex;
                    TagList.ParseDataForTagsAndValues(0, Data, TLVData, out endIndex);

                }
                foreach (var kvp in TLVData)
                {
                    Utility.Log.LogStatus("  Tag  : " + kvp.Key + " - " + EmvUtilities.GetNameFromTag(kvp.Key));
                    Utility.Log.LogStatus("    Data  : " + EmvUtilities.GetPrintableValue(kvp.Key, kvp.Value));
                }
            }

            return true;
        }

        /// <summary>
        /// Turns the type byte into a log label; codes other than 3, 4, 5 and 7 read Unknown.
        /// </summary>
        private static string GetMessageTypeAsString(int messageType)
        {
            switch (messageType)
            {
                case 3:
                    return "Barcode Reader Commands";
                case 4:
                    return "Magnetic Card Driver Commands";
                case 5:
                    return "Magnetic Card Driver & Smart Card Detect Commands";
                case 7:
                    return "Smart Card Driver Commands";
                default:
                    return "Unknown";
            }
        }
    }
}
