using Common.Utilities.Utilities;
using Common.Utilities.Security.Data;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx.CpxCommands
{
	/// <summary>
	/// Sets only the command code, sends no length field, and never becomes initialized.
	/// </summary>
	class InteracDebitSequenceCommand : BaseCommand
	{
		//3. Timeout. This field shall be set to 60 seconds, represented as hexC.
		private byte[] _timeout;
		//4. LineNumber. 0.
		private byte[] _lineNumber;
		//5. CcNumber. The captured credit card number, represented as ASCII characters, otherwise zeros.
		private byte[] _CcNumber;
		//6. DisplayPrompt “PIN=” or “NIP=”, represented as ASCII characters. 

		private byte[] _displayPrompt;

		public InteracDebitSequenceCommand()
		{
			// command value:
			this.Command = @"6B.";
			this.SpecifiesLength = false;
			this.Initialized = false;
		}
	}
}
