/*
 * One call that shows the debit-or-credit prompt and returns its dialog result.
 */
namespace VelraLio.Hardware.PinPad.UI.Interfaces
{
	interface IPinPadDebitOrCredit
	{
		CrossPlatformDialogResults Show();
    }
}
