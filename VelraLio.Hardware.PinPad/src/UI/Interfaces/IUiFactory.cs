/*
 * Has one method per UI interface, each returning an instance of that interface. Callers get
 * dialogs, the status screen and the forms helper through this without naming concrete classes.
 */
namespace VelraLio.Hardware.PinPad.UI.Interfaces
{
    interface IUiFactory
    {
        IPinPadDebitOrCredit ReturnPinPadDebitOrCredit();

        IPinPadDeviceUpdate ReturnPinPadDeviceUpdate();

        IPinPadLoadForms ReturnPinPadLoadForms();

        IPinPadPleaseWait ReturnPinPadPleaseWait();

        IPinPadSetup ReturnPinPadSetup();

        IPinPadSlideShowSetup ReturnPinPadSlideShowSetup();

        IPinPadStatus ReturnPinPadStatus();

        IDeviceFormsHelper DeviceFormsHelper();

        IPinPadDeviceBtOutOfRange ReturnPinPadBtOutOfRange();

        IPinPadUpdateSchedule ReturnPinPadUpdateSchedule();
    }
}
