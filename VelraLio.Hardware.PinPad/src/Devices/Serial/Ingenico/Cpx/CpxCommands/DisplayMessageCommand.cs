using System.Linq;
using System.Text;
using Common.Utilities.Security.Data;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Helper;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx.CpxCommands
{
	/// <summary>
	/// high level command to display a message on the pinpad
	/// </summary>
	class DisplayMessageCommand : CoreCpxCommand
	{
		//\u0058; Command identifier ASCII 0x58 X
		//
		//sub-command = \u0030; ASCII 0x30 0
		//\u0031; ASCII 0x31 1
		//
		//min-timeout = \u0030\u0030; ASCII 0x30 0, ASCII 0x30 0 00 seconds
		//\u0030\u0031; ASCII 0x30 0, ASCII 0x30 1 01 seconds
		//\u0030\u0032; ASCII 0x30 0, ASCII 0x30 2 02 seconds
		//\u0030\u0033; ASCII 0x30 0, ASCII 0x30 3 03 seconds
		//\u0030\u0034; ASCII 0x30 0, ASCII 0x30 4 04 seconds
		//\u0030\u0035; ASCII 0x30 0, ASCII 0x30 5 05 seconds
		//\u0030\u0036; ASCII 0x30 0, ASCII 0x30 6 06 seconds
		//\u0030\u0037; ASCII 0x30 0, ASCII 0x30 7 07 seconds
		//\u0030\u0038; ASCII 0x30 0, ASCII 0x30 8 08 seconds
		//\u0030\u0039; ASCII 0x30 0, ASCII 0x30 9 09 seconds
		//\u0031\u0030; ASCII 0x31 1, ASCII 0x30 0 10 seconds
		//\u0031\u0031; ASCII 0x31 1, ASCII 0x30 1 11 seconds
		//\u0031\u0032; ASCII 0x31 1, ASCII 0x30 2 12 seconds
		//\u0031\u0033; ASCII 0x31 1, ASCII 0x30 3 13 seconds
		//\u0031\u0034; ASCII 0x31 1, ASCII 0x30 4 14 seconds
		//\u0031\u0035; ASCII 0x31 1, ASCII 0x30 5 15 seconds
		//
		//display-line-no = \u0030; ASCII 0x30 0, Sub-command = '0'
		//\u0031; ASCII 0x31 1
		//\u0032; ASCII 0x32 2
		//\u0033; ASCII 0x33 3
		//
		//form-type = \u0034; ASCII 0x34 4
		//
		//column-no = \u0031; ASCII 0x31 1
		//
		//line-1-text = alphanumeric(16); Message to be displayed on display line 1
		//
		//line-2-text = alphanumeric(16); Message to be displayed on display line 2

		public enum PromptMode
		{
			None = 0,
			FunctionKey = 1
		}
		byte[] _content = new byte[0];

		/// <summary>
		/// default constructor
		/// </summary>
		public DisplayMessageCommand()
		{
			// command value:
			this.Command = @"58.";
		}

		/// <summary>
		/// initialize the command
		/// </summary>
		/// <param name="mode"></param>
		/// <param name="line1"></param>
		/// <param name="line2"></param>
		/// <param name="line3"></param>
		/// <param name="line4"></param>
		/// <returns></returns>
		public bool Initialize(PromptMode mode, string line1, string line2 = null, string line3 = null, string line4 = null)
		{
			this.Initialized = false;

			StringBuilder builder = new StringBuilder();
			int highestEntry = 1;

			//public method requires at least line1 be populated
			if (line1 == null)
			{
				return false;
			}

			//compute how many lines are going to be written to the screen
			if (line4 != null)
			{
				highestEntry = 4;
			}
			else if (line3 != null)
			{
				highestEntry = 3;
			}
			else if (line2 != null)
			{
				highestEntry = 2;
			}

			//if only one line, put the string in line 2, and blank out line 1
			if (highestEntry == 1)
			{
				line2 = line1;
				line1 = "";
			}
			//line these up differently
			else if (highestEntry == 2)
			{
				line3 = line2;
				line2 = line1;
				line1 = "";
			}

			//fnc mode - sub command must be 1:
			string output;
			if (mode == PromptMode.FunctionKey)
			{
				output = "1";
			}
			else
			{
				output = "0";
			}

			//sub-command:
			builder.Append(output);

			//display line 0 = always
			builder.Append("0");

			//form type = 4:
			builder.Append(4);

			//column 1 = always
			builder.Append("1");

			builder.Append(FormatMessageForDevice(line1));
			builder.Append(FormatMessageForDevice(line2));
			builder.Append(FormatMessageForDevice(line3));
			builder.Append(FormatMessageForDevice(line4));

			// The buffer is registered in DataElements before it is filled, so SetStringValue has
			// to write into this same array rather than a new one.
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
