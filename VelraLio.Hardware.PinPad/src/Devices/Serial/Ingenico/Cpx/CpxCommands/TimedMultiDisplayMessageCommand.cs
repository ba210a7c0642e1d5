using System;
using System.Linq;
using System.Text;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Helper;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx.CpxCommands
{
	/// <summary>
	/// high level command to display a message on the pinpad
	/// </summary>
	class TimedMultiDisplayMessageCommand : CoreCpxCommand
	{
		//\u0040; Command identifier ASCII 0x60 '
		//
		//sub-command  = \u0031; ASCII 0x30 0
		//\u0032; ASCII 0x31 1
		//
		//time-to-wait = \u0030;  ASCII 0x30 0, Set time
		//\u0031;  ASCII 0x31 1 (in conjunction with sub-command == 1)
		//\u0032;  ASCII 0x31 2
		//\u0033;  ASCII 0x31 3
		//\u0034;  ASCII 0x31 4
		//\u0035;  ASCII 0x31 5
		//\u0036;  ASCII 0x31 6
		//\u0037;  ASCII 0x31 7
		//\u0038;  ASCII 0x31 8
		//\u0039;  ASCII 0x31 9
		//\u0041;  ASCII 0x41 A 0 seconds in hex
		//\u0042;  ASCII 0x41 B 1 seconds in hex
		//\u0043;  ASCII 0x41 C 2 seconds in hex
		//\u0044    ASCII 0x41 D 3 seconds in hex
		//
		//prompt-mode  = \u0030; ASCII 0x30 0 Sub-command = '\u0031'
		//\u0031; ASCII 0x31 1
		//\u0034; ASCII 0x34 4 Sub-command = '\u0030'
		//
		//display-line-no = \u0030; ASCII 0x30 0,    Sub-command = '\u0030'
		//\u0031; ASCII 0x31 1
		//\u0032; ASCII 0x32 2
		//\u0033; ASCII 0x33 3
		//\u0034; ASCII 0x34 4


		//line-text       = alphanumeric(16); Message to be displayed on display line 1
		public enum PromptMode
		{
			None = 0,
			CancelOnly = 1
		}

		/// <summary>
		/// default constructor
		/// </summary>
		public TimedMultiDisplayMessageCommand()
		{
			// command value:
			this.Command = @"6D.";
		}

		byte[] _content = new byte[0];
		/// <summary>
		/// timeDelay must be in the range 0 to 10 and lineNum in the range 0 to 4, and each message
		/// can have at most 16 characters. Breaking any of these returns false. A delay of 10 is
		/// written as the two characters "10".
		/// </summary>
		public bool Initialize(PromptMode mode, int timeDelay, int lineNum, string msg1, string msg2 = null, string msg3 = null, string msg4 = null, string msg5 = null, string msg6 = null)
		{
			this.Initialized = false;

			StringBuilder builder = new StringBuilder();

			//validate the time delay is between 0 and 10
			if (timeDelay < 0 || timeDelay > 10)
			{
				return false;
			}

			//validate the lineNum is between 0 and 4
			if (lineNum < 0 || lineNum > 4)
			{
				return false;
			}

			if (msg1 == null || msg1.Length > 16)
			{
				return false;
			}
			if (msg2 != null && msg2.Length > 16)
			{
				return false;
			}
			if (msg3 != null && msg3.Length > 16)
			{
				return false;
			}
			if (msg4 != null && msg4.Length > 16)
			{
				return false;
			}
			if (msg5 != null && msg5.Length > 16)
			{
				return false;
			}
			if (msg6 != null && msg6.Length > 16)
			{
				return false;
			}

			//sub-command = \u0030;
			builder.Append("0");

			//time-to-wait - convert to a character representation: 0 = 30, 3 = 33
			builder.Append(timeDelay.ToString(System.Globalization.CultureInfo.InvariantCulture));

			if (mode == PromptMode.CancelOnly)
			{
				//prompt-mode  = \u0034;
				builder.Append("4");
			}
			else
			{
				//prompt-mode  = \u0030;
				builder.Append("0");
			}

			//display-line-no = \u0030; ASCII 0x30 0, Sub-command = '\u0030'
			//\u0031; ASCII 0x31 1
			//\u0032; ASCII 0x32 2
			//\u0033; ASCII 0x33 3
			//\u0034; ASCII 0x34 4
			builder.Append(lineNum);

			//line-text
			builder.Append(FormatMessageForDevice(msg1));
			//for most commands, we'd be done now, but this is a multi-command, so we need to append the next message
			//this is the new line character
			//note that this character will be muddled a byte by visa encoding
			// 0x1C is the new-line command to move forward a line
			//0x14 is the re-write the line command
			//this messaging will need to be changed on a per-device basis
			builder.Append('\u001C');

			//if theres a msg2, then add it on per 6k spec, and repeat.  in the case of 6583, 4 lines are required
			if (!String.IsNullOrEmpty(msg2))
			{
				builder.Append(FormatMessageForDevice(msg2));
				//if theres a msg3...
				builder.Append('\u001C');
			}

			if (!String.IsNullOrEmpty(msg3))
			{
				builder.Append(FormatMessageForDevice(msg3));
				//if theres a msg4...
				builder.Append('\u001C');
			}

			if (!String.IsNullOrEmpty(msg4))
			{
				builder.Append(FormatMessageForDevice(msg4));
				builder.Append('\u001C');
			}

			//if theres a msg5...
			if (!String.IsNullOrEmpty(msg5))
			{
				builder.Append(FormatMessageForDevice(msg5));
				builder.Append('\u001C');
			}

			//if theres a msg6...
			if (!String.IsNullOrEmpty(msg6))
			{
				builder.Append(FormatMessageForDevice(msg6));
				builder.Append('\u001C');
			}

			_content = new byte[builder.Length];
			DataElements.Clear();
			DataElements.Add(_content);

			//copy the actual message into the body of the version
			Utility.SetStringValue(builder.ToString(), _content);
			this.Initialized = true;

			return true;
		}
	}
}
