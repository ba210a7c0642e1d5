using System;
using System.Linq;
using System.Text;
using Common.Utilities.Logging;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Helper;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx.CpxCommands
{
	/// <summary>
	/// high level command to display a message on the pinpad
	/// </summary>
	class DisplayPromptCommand : CoreCpxCommand
	{

		//\u0058; Command identifier ASCII 0x58 X
		//sub-command = \u0032; ASCII 0x32 2 Alpha numeric entry with entry characters displayed
		//\u0033; ASCII 0x33 3 Numeric entry with entry characters displayed
		//\u0035; ASCII 0x35 5 Password entry with entry characters displayed
		//\u0036; ASCII 0x35 6 Amount Entry entry with entry characters displayed
		//\u0037; ASCII 0x35 7 Numeric Entry: 1-4 digits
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
		//\u0031\u0036; ASCII 0x31 1, ASCII 0x30 6 16 seconds
		//\u0031\u0037; ASCII 0x31 1, ASCII 0x30 7 17 seconds
		//\u0031\u0038; ASCII 0x31 1, ASCII 0x30 8 18 seconds
		//\u0031\u0039; ASCII 0x31 1, ASCII 0x30 9 19 seconds
		//\u0032\u0030; ASCII 0x32 2, ASCII 0x30 0 20 seconds
		//\u0032\u0031; ASCII 0x32 2, ASCII 0x30 1 21 seconds
		//\u0032\u0032; ASCII 0x32 2, ASCII 0x30 2 22 seconds
		//\u0032\u0033; ASCII 0x32 2, ASCII 0x30 3 23 seconds
		//\u0032\u0034; ASCII 0x32 2, ASCII 0x30 4 24 seconds
		//\u0032\u0035; ASCII 0x32 2, ASCII 0x30 5 25 seconds
		//\u0032\u0036; ASCII 0x32 2, ASCII 0x30 6 26 seconds
		//\u0032\u0037; ASCII 0x32 2, ASCII 0x30 7 27 seconds
		//\u0032\u0038; ASCII 0x32 2, ASCII 0x30 8 28 seconds
		//\u0032\u0039; ASCII 0x32 2, ASCII 0x30 9 29 seconds
		//\u0033\u0030; ASCII 0x33 3, ASCII 0x30 0 30 seconds
		//\u0033\u0031; ASCII 0x33 3, ASCII 0x30 1 31 seconds
		//\u0033\u0032; ASCII 0x33 3, ASCII 0x30 2 32 seconds
		//\u0033\u0033; ASCII 0x33 3, ASCII 0x30 3 33 seconds
		//\u0033\u0034; ASCII 0x33 3, ASCII 0x30 4 34 seconds
		//\u0033\u0035; ASCII 0x33 3, ASCII 0x30 5 35 seconds
		//\u0033\u0036; ASCII 0x33 3, ASCII 0x30 6 36 seconds
		//\u0033\u0037; ASCII 0x33 3, ASCII 0x30 7 37 seconds
		//\u0033\u0038; ASCII 0x33 3, ASCII 0x30 8 38 seconds
		//\u0033\u0039; ASCII 0x33 3, ASCII 0x30 9 39 seconds
		//\u0034\u0030; ASCII 0x34 4, ASCII 0x30 0 40 seconds
		//\u0034\u0031; ASCII 0x34 4, ASCII 0x30 1 41 seconds
		//\u0034\u0032; ASCII 0x34 4, ASCII 0x30 2 42 seconds
		//\u0034\u0033; ASCII 0x34 4, ASCII 0x30 3 43 seconds
		//\u0034\u0034; ASCII 0x34 4, ASCII 0x30 4 44 seconds
		//\u0034\u0035; ASCII 0x34 4, ASCII 0x30 5 45 seconds
		//\u0034\u0036; ASCII 0x34 4, ASCII 0x30 6 46 seconds
		//\u0034\u0037; ASCII 0x34 4, ASCII 0x30 7 47 seconds
		//\u0034\u0038; ASCII 0x34 4, ASCII 0x30 8 48 seconds
		//\u0034\u0039; ASCII 0x34 4, ASCII 0x30 9 49 seconds
		//\u0035\u0030; ASCII 0x35 5, ASCII 0x30 0 50 seconds
		//\u0035\u0031; ASCII 0x35 5, ASCII 0x30 1 51 seconds
		//\u0035\u0032; ASCII 0x35 5, ASCII 0x30 2 52 seconds
		//\u0035\u0033; ASCII 0x35 5, ASCII 0x30 3 53 seconds
		//\u0035\u0034; ASCII 0x35 5, ASCII 0x30 4 54 seconds
		//\u0035\u0035; ASCII 0x35 5, ASCII 0x30 5 55 seconds
		//\u0035\u0036; ASCII 0x35 5, ASCII 0x30 6 56 seconds
		//\u0035\u0037; ASCII 0x35 5, ASCII 0x30 7 57 seconds
		//\u0035\u0038; ASCII 0x35 5, ASCII 0x30 8 58 seconds
		//\u0035\u0039; ASCII 0x35 5, ASCII 0x30 9 59 seconds
		//\u0036\u0030 ASCII 0x36 6, ASCII 0x30 0 60 seconds
		//
		//display-line-no = \u0030; ASCII 0x30 0 Line index of the first line of the prompt message
		//
		//line-1-text = alphanumeric(16); Message to be displayed on display line 1
		//F  idx  one  two  text
		//2  00   00   F0   Department:    
		//2  01   01   F1   Department:    
		//2  02   02   F2   Department:    
		//2  03   03   F3   Server #:
		//2  04   04   F4   Department:
		//2  05   05   F5   Department:
		//2  06   06   F6   Department:
		//3  00   00   00   Enter PIN:
		//3  01   01   01   Tip: XX% Max:
		//3  02   02   02   Client password:
		//5  00   00   00
		//6  00   00   00   Total:

		//prompt-index = alphanumeric(16); ASCII Prompt Index
		//10 is a generic "alphanumeric here" text
		public enum PromptMode
		{
			AlphaNumeric = 2,
			Numeric = 3,
			Password = 5,
			TipAmount = 6,
			PasswordNumeric = 7
		}

		byte[] _content = new byte[0];

		/// <summary>
		/// default constructor
		/// </summary>
		public DisplayPromptCommand()
		{
			this.Command = @"58.";
		}

		/// <summary>
		/// promptIndex and maxInputLength must each be exactly 2 characters, or the method returns
		/// false. The field order is sub-command, timeout, text, prompt index, then maximum input
		/// length.
		/// </summary>
		public bool Initialize(PromptMode mode, string line1, string promptIndex = "FF", string maxInputLength = "10")
		{
			this.Initialized = false;

			StringBuilder builder = new StringBuilder();

			//public method requires at least line1 be populated
			if (line1 == null)
			{
				return false;
			}

			if(string.IsNullOrWhiteSpace(promptIndex) || promptIndex.Length != 2){
				return false;
			}

			if(string.IsNullOrWhiteSpace(maxInputLength) || maxInputLength.Length != 2){
				return false;
			}

			// The sub-command is the numeric value of the enum written as text; for example,
			// TipAmount gives "6".
			string output = StringUtilities.ToInternalString((int)mode);

			//sub-command:
			builder.Append(output);

			//min-timeout
			if (mode == PromptMode.TipAmount)
			{
				builder.Append("2");
				builder.Append("8");
			}
			else
			{
				builder.Append("2");
				builder.Append("0");
			}


			// PadRight does not cut text, so a line1 longer than 32 characters makes the message
			// longer and moves the prompt index and length fields along.
			builder.Append(line1.PadRight(32,' ')); //click to continue message is 4 lines wide (8*4=32)

			builder.Append(promptIndex);

			builder.Append(maxInputLength);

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
