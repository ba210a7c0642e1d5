/*
 * Builds the two-byte F1 acknowledgement: type byte 0x05, then the sequence number copied from the
 * device's asynchronous request. The frame is returned P16-encoded.
 */
using System.Linq;
using VelraLio.Hardware.PinPad.Helper;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx.CpxCommands.F1Commands
{
	#region EMV ACK

	class EmvAck : BaseCommand
	{
		// 0   EMV Request  0x05
		// 1   Sequence No  copy value from async request
		private byte[] _commandType;
		private byte[] _sequenceId;

		public EmvAck()
		{
			this.Command = @"F1.";
			this.SpecifiesLength = true;
			this.Initialized = false;

			
		}

		/// <summary>
		/// DataElements is not cleared here, so each call appends another type and sequence pair.
		/// </summary>
		public bool Initialize(byte sequenceNo)
		{
			_commandType = new byte[1];
			_commandType[0] = 0x05;
			DataElements.Add(_commandType);

			_sequenceId = new byte[1];
			_sequenceId[0] = sequenceNo;
			DataElements.Add(_sequenceId);

			Initialized = true;

			return true;
		}

		public override byte[] GetBuffer()
		{
			byte[] data = base.GetBuffer();
			// Encoding is applied after the base frame is built.
			return Utility.P16EncodeData(data, 4, 1);
		}

		/// <summary>
		/// Builds, initializes and encodes a fresh instance on each call.
		/// </summary>
		public static byte[] GetBuffer(byte sequenceId)
		{
			EmvAck ack = new EmvAck();
			ack.Initialize(sequenceId);
			return ack.GetBuffer();

		}
	}
	#endregion
}
