using System;
using System.Linq;
using System.Text;
using Common.Utilities.Settings;
using VelraLio.Hardware.PinPad.Helper;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx.CpxCommands
{
	class EncodedCpxCommand : BaseCommand
	{
		public override byte[] GetBuffer()
		{
			byte[] unencoded = base.GetBuffer();
			
			Utility.Log.AddLineBreak(Common.Utilities.Logging.LoggingLevel.Debug);
			Utility.Log.LogDebug("Message Buffer Content");
			LogBytes(unencoded, "Unencoded");

			// The frame is encoded before it is returned. The unencoded and encoded forms, card
			// data included, are logged only in secure debug mode.
			var encoded = Utility.P16EncodeData(unencoded, 4, 1);
			LogBytes(encoded, "Encoded");
			
			return encoded;
		}

		private static void LogBytes(byte[] message, string caption)
		{
			if (!Mode.isDebugSecure)
			{
				return;
			}

			StringBuilder builder = new StringBuilder("");
			foreach (byte value in message)
			{
				builder.Append("[" + value.ToString("x").PadLeft(2, '0').ToUpper() + "]");
			}

			var messages = builder.ToString();
			Utility.Log.LogDebug(caption + messages);
		}
	}
}
