/*
 * Base for F1 EMV requests. The constructor sets the F1. prefix with a length field; a subclass
 * then calls Initialize, which appends the request body to DataElements in fixed order: command
 * type, sequence id, an optional status byte, version 1, two 12-byte name fields filled from fixed
 * strings, and an optional payload. Initialized is set to true unconditionally.
 */
using Common.Utilities.Security.Data;
using VelraLio.Hardware.PinPad.Helper;
using Common.Utilities.Utilities;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx.CpxCommands.F1Commands
{
    internal abstract class EmvBaseCommand : EncodedCpxCommand
    {
        private byte[] _commandType;
        private byte[] _sequenceId;
        private byte[] _messageVersion;
        private byte[] _paymentApplicationName;
        private byte[] _emvApplicationName;
        private byte[] _data;
        private byte[] _status;

        public const int MaxEmvDataSize = 498; // This is the max size of all data (4 byte header + user data) 502 - 4
        /// <summary>
        /// 497 is MaxEmvDataSize less the flag byte a multi-packet request adds, the same limit
        /// EmvAsyncCommand enforces through length + 1.
        /// </summary>
        public const int MaxEmvMultiPacketDataSize = 497;

        /// <summary>
        /// CommandType and SequenceNo return -1 until Initialize has stored their byte.
        /// </summary>
        public int CommandType
        {
            get
            {
                if (_commandType != null && _commandType.Length == 1)
                {
                    return _commandType[0];
                }
                return -1;
            }
        }

        public int SequenceNo
        {
            get
            {
                if (_sequenceId != null && _sequenceId.Length == 1)
                {
                    return _sequenceId[0];
                }
                return -1;
            }
        }

        protected EmvBaseCommand()
        {
            Command = "F1.";
            SpecifiesLength = true;
            Initialized = false;
        }

        protected bool Initialize(
            CpxEmvCommands commandType, byte sequenceId = 0, byte[] data = null,
            bool reportsStatus = false, byte status = 0)
        {
            _commandType = new byte[1];
            _commandType[0] = (byte)commandType;
            DataElements.Add(_commandType);

            _sequenceId = new byte[1];
            _sequenceId[0] = sequenceId;
            DataElements.Add(_sequenceId);

            // When set, the status byte sits between sequence id and version, moving every later
            // field one byte; EmvAsyncCommand always sets it.
            if (reportsStatus)
            {
                _status = new byte[1];
                _status[0] = status;
                DataElements.Add(_status);
            }

            _messageVersion = new byte[1];
            _messageVersion[0] = 0x01;
            DataElements.Add(_messageVersion);

            _paymentApplicationName = new byte[12];
            Utility.SetStringValue("DLLAPI_COM9_", _paymentApplicationName);
            DataElements.Add(_paymentApplicationName);

            _emvApplicationName = new byte[12];
            Utility.SetStringValue("CA0C", _emvApplicationName);
            DataElements.Add(_emvApplicationName);

            if (data != null)
            {
                // Cloned, so later changes to the caller's array do not alter the queued element.
                _data = (byte[])data.Clone();
                DataElements.Add(_data);
            }
            Initialized = true;
            return true;
        }
    }
}
