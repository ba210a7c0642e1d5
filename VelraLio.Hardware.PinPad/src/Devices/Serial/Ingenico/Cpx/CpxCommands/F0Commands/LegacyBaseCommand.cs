/*
 * Base for F0 requests. The constructor sets the F0. prefix with a length field; a subclass then
 * calls Initialize with a driver number, a timeout in milliseconds and a command number, which are
 * appended to DataElements in that order as the request body. In secure debug mode the outgoing
 * buffer is logged field by field.
 */
using Common.Utilities.Security.Data;
using Common.Utilities.Settings;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Helper;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx.CpxCommands.F0Commands
{
    internal class LegacyBaseCommand : EncodedCpxCommand
    {
        private byte[] _driverNumber;
        private byte[] _timeout;
        private byte[] _commandNumber;

        public LegacyBaseCommand()
        {
            Command = "F0.";
            SpecifiesLength = true;
            Initialized = false;
        }

        protected bool Initialize(byte driverNumber, int timeout, byte commandNumber)
        {
            // 120000 ms is the upper bound; a rejected timeout returns false before anything is
            // appended.
            if (timeout > 120000 || timeout < 0)
            {
                return false;
            }

            // Each accepted call appends three more elements; nothing clears DataElements here.
            _driverNumber = new byte[1];
            _driverNumber[0] = driverNumber;
            DataElements.Add(_driverNumber);

            _timeout = new byte[2];
            // Sent in units of 10 ms: 60000 becomes 6000 and 120000 becomes 12000, within short
            // range; values below 10 become 0.
            Utility.SetShort((short)(timeout / 10), _timeout);
            DataElements.Add(_timeout);

            _commandNumber = new byte[1];
            _commandNumber[0] = commandNumber;
            DataElements.Add(_commandNumber);
            return true;
        }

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

        /// <summary>
        /// Reads the built buffer at fixed positions: 4–5 length, 6 type, 7–8 timeout, 9 command,
        /// 10 onward data.
        /// </summary>
        protected override void PrintBufferForDebug(byte[] buffer)
        {
            if (Mode.isDebugSecure)
            {
                var message = StringUtilities.GetBytesAsCharString(buffer);
                Utility.Log.LogDebug("Preparing to send:");
                Utility.Log.LogDebug("Decoded: " + message);
                Utility.Log.LogDebug("Message Length: " + ((buffer[4] << 8) + buffer[5]));
                Utility.Log.LogDebug("Message Type: " + buffer[6] + " " + GetMessageTypeAsString(buffer[6]));
                Utility.Log.LogDebug("Timeout: " + message.Substring(7, 2));
                Utility.Log.LogDebug("Command: " + buffer[9]);
                Utility.Log.LogDebug("Data: " + message.Substring(10, message.Length - 10));
            }
        }
    }
}
