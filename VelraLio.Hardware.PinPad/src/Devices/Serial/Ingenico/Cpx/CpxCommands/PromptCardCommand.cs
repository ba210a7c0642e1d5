/*
 * Builds the card prompt: a fixed header, then bilingual lines. Each line is fitted to 16
 * characters and ended with the 0x1C separator. The result is held as the single data element.
 */
using Common.Utilities.Security.Data;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Helper;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx.CpxCommands
{
	class PromptCardCommand : CoreCpxCommand
	{
		byte[] _message;

		public PromptCardCommand()
			: base()
		{
			// command value:
			this.Command = @"67.";
			this.Initialized = false;
		}

		public bool Initialize(bool promptInsert = false)
		{
			Initialized = false;
			// Clearing first lets an instance be re-initialized without keeping earlier messages.
			DataElements.Clear();
			string input;
			if (!promptInsert)
			{
				// The swipe-only form sends two lines, English then French, under a different
				// header from the insert form.
				input = "360122" + FormatMessageForDevice("SWIPE CARD") + "\u001C" + FormatMessageForDevice("GLISSER LA CARTE") + "\u001C";
			}
			else
			{
				// Sends four lines, the English pair then the French pair, with texts from
				// MessageUtilities.
				input = "360141"
					+ FormatMessageForDevice(MessageUtilities.GetGenericMessage(MessageUtilities.Messages.InsertOr, Languages.English)) + "\u001C"
					+ FormatMessageForDevice(MessageUtilities.GetGenericMessage(MessageUtilities.Messages.SwipeCard, Languages.English)) + "\u001C"
					+ FormatMessageForDevice(MessageUtilities.GetGenericMessage(MessageUtilities.Messages.InsertOr, Languages.French)) + "\u001C"
					+ FormatMessageForDevice(MessageUtilities.GetGenericMessage(MessageUtilities.Messages.SwipeCard, Languages.French)) + "\u001C";
			}
			_message = StringUtilities.GetRawBytesFromString(input);

			DataElements.Add(_message);
			Initialized = true;

			return true;
		}
	}
}
