/*
 * Fits display text to one 16-character device line, for the display commands built on this base.
 */
namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx.CpxCommands
{
	abstract class CoreCpxCommand : BaseCommand
	{
		protected string FormatMessageForDevice(string input)
		{
			if (input == null)
			{
				input = "";
			}

			if (input.Length >= 16)
			{
				return input.Substring(0, 16);
			}
			else
			{
				// Odd leftover space goes right: a 9-character line gets 3 spaces left and 4
				// right.
				int padLeft = (16 - input.Length) / 2;
				return input.PadLeft(padLeft + input.Length).PadRight(16);
			}
		}
	}
}
