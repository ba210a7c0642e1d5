/*
 * Windows Forms implementation of IUiFactory. Each method creates and returns a new wrapper for
 * one UI interface, so every call yields a fresh object and callers only depend on the interfaces.
 * No instance is cached or shared between calls.
 */
using VelraLio.Hardware.PinPad.UI.Interfaces;

namespace VelraLio.Hardware.PinPad.UI.InterfaceImplementations
{
    class UiFactory : IUiFactory
    {
        public IPinPadDebitOrCredit ReturnPinPadDebitOrCredit()
        {
            return new WinForms.PinPadDebitOrCreditWinForms();

        }

        public IPinPadDeviceUpdate ReturnPinPadDeviceUpdate()
        {
            return new WinForms.PinPadDeviceUpdateWinForms();
        }

        public IPinPadLoadForms ReturnPinPadLoadForms()
        {
            return new WinForms.PinPadLoadFormsWinForms();
        }

        public IPinPadPleaseWait ReturnPinPadPleaseWait()
        {
            return new WinForms.PinPadPleaseWaitWinForms();
        }

        /// <summary>
        /// The returned wrapper runs its setup dialog on a separate STA thread and blocks until
        /// that dialog closes.
        /// </summary>
        public IPinPadSetup ReturnPinPadSetup()
        {
            return new WinForms.PinPadSetupWinForms();
        }

        public IPinPadSlideShowSetup ReturnPinPadSlideShowSetup()
        {
            return new WinForms.PinPadSlideShowSetupWinForms();
        }

        public IPinPadStatus ReturnPinPadStatus()
        {
            return new WinForms.PinPadStatusWinForms();
        }

        /// <summary>
        /// Unlike the other methods, this returns a message-box helper rather than a WinForms
        /// dialog wrapper.
        /// </summary>
        public IDeviceFormsHelper DeviceFormsHelper()
        {
            return new DeviceFormsHelper();
        }

        public IPinPadDeviceBtOutOfRange ReturnPinPadBtOutOfRange()
        {
            return new WinForms.PinPadDeviceBtOutOfRangeWinForms();
        }

        public IPinPadUpdateSchedule ReturnPinPadUpdateSchedule()
        {
            return new WinForms.PinPadUpdateScheduleWinForms();
        }

    }
}
