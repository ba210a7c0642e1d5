/*
 * Builds F1 asynchronous requests carrying a service code, a reason code and an optional payload
 * slice. Initialize checks offset and length against the source array and the size limit, writes a
 * small header and the slice into one block, and hands it to the base Initialize, which appends it
 * after the fixed F1 fields. The header values are also kept for debug logging.
 */
using Common.Utilities.Security.Data;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Helper;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx.CpxCommands.F1Commands
{
    /// <summary>
    /// This class can be used to access any service on the device and is not
    /// limited to just reading EMV cards.
    /// Although EMV data can be packed into this command, it is not required.
    /// </summary>
    internal abstract class EmvAsyncCommand : EmvBaseCommand
    {
        /// <summary>
        /// Copies of the header values, read only by PrintBufferForDebug for logging.
        /// </summary>
        private VegaServiceCode _serviceCode;
        private VegaReasonCode _reasonCode;
        private int _length;
        private byte[] _data;

        /// <summary>
        /// Passes the whole string as the payload: length is its character count, offset 0, single
        /// packet; null means an empty payload.
        /// </summary>
        public bool Initialize(byte sequenceNo, VegaServiceCode serviceCode, VegaReasonCode reasonCode, string emvData = null)
        {
            return Initialize(sequenceNo, serviceCode, reasonCode, (emvData == null) ? 0 : emvData.Length, 0, StringUtilities.GetRawBytesFromString(emvData));
        }

        protected bool Initialize(byte sequenceNo, VegaServiceCode serviceCode, VegaReasonCode reasonCode,
            int length, int offset, byte[] emvData, bool multiPacket = false, bool moreBytesToCome = false)
        {
            if (offset < 0 || length < 0)
            {
                return false;
            }
            if (emvData == null)
            {
                if (offset > 0 || length > 0)
                {
                    return false;
                }
            }
            //Allow an empty message, the device will give informative result
            if (emvData != null && emvData.Length < (offset + length))
            {
                return false;
            }

            // The declared length counts the more-bytes flag in multi-packet mode, so the payload
            // limit is 498 for single and 497 for multi-packet requests.
            var lengthMessage = (short)((!multiPacket) ? length : length + 1);
            if (lengthMessage > MaxEmvDataSize)
            {
                return false;
            }

            var headerSize = 4;
            if (multiPacket)
            {
                headerSize = 5;
            }
            // E.g. length 10 single-packet gives a 14-byte block: service, reason, length 0x0A
            // 0x00, then 10 payload bytes; multi-packet adds the flag byte and declares 11.
            var data = new byte[length + headerSize];
            var offsetDestination = 0;

            data[offsetDestination++] = Utility.GetByteFromInt((int)serviceCode);
            _serviceCode = serviceCode;
            data[offsetDestination++] = Utility.GetByteFromInt((int)reasonCode);
            _reasonCode = reasonCode;

            var messageLength = new byte[2];
            // Payload length goes out little-endian, low byte first.
            Utility.SetShortLittleEndian(lengthMessage, messageLength);
            _length = lengthMessage;
            data[offsetDestination++] = messageLength[0];
            data[offsetDestination++] = messageLength[1];
            if (multiPacket)
            {
                data[offsetDestination++] = (byte)((moreBytesToCome) ? 0x01 : 0x00);
            }

            _data = new byte[length];
            var index = 0;

            // copy emv tlv data
            for (int i = offset; i < offset + length; i++)
            {
                if (emvData == null)
                {
                    return false;
                }
                data[offsetDestination++] = emvData[i];
                _data[index++] = emvData[i];
            }
            // The block becomes the data element of an AsyncCommand that carries a status byte of
            // 0.
            return Initialize(CpxEmvCommands.AsyncCommand, sequenceNo, data, true, 0);
        }

        /// <summary>
        /// Bytes 6–8 of the outgoing buffer are logged as command type, sequence id and status; the
        /// remaining fields come from the stored copies.
        /// </summary>
        protected override void PrintBufferForDebug(byte[] buffer)
        {
            Utility.Log.LogDebug(StringUtilities.GetBytesAsCharString(buffer));
            Utility.Log.LogDebug("---Outbound F1. Message Contents:---");
            Utility.Log.LogDebug("Command Type: " + buffer[6]);
            Utility.Log.LogDebug("Sequence Id: " + buffer[7]);
            Utility.Log.LogDebug("Status: " + buffer[8]);
            Utility.Log.LogDebug("Service Code: " + (int)_serviceCode + " " + _serviceCode);
            Utility.Log.LogDebug("Reason Code: " + (int)_reasonCode + " " + _reasonCode);
            Utility.Log.LogDebug("Message Length: " + _length);
            Utility.Log.LogDebug("Message: " + StringUtilities.GetBytesAsCharString(_data));
        }
    }
}
