/*
 * Two yes-or-no checks on showing forms prompts during setup or transactions.
 */
namespace VelraLio.Hardware.PinPad.UI.Interfaces
{
    internal interface IDeviceFormsHelper
    {
        bool ShowValidationPromptDurringSetup();

        bool ShowFormsUpdatePromptDurringTransactions();
    }
}
