using System.Threading;
using Common.Utilities.Helper;

namespace VelraLio.Hardware.PinPad.UI.InterfaceImplementations.WinForms
{
    class PinPadUpdateScheduleWinForms : Interfaces.IPinPadUpdateSchedule
    {
        public void ShowDialog()
        {
            //ShowDialog must be on another thread. Since the form is non-modal and 
            //streaming data, it will consume 100% of the processor if called from the
            //main forms thread.
            var updateScheduleExecuterForm = new Thread(() =>
            {
                var form = new FormUpdateSchedule();
                WinFormHandleTracker.SetWindowHandle(form.Handle);
                form.ShowDialog();
            });
            // WinForms dialogs need an STA thread. Join blocks the caller until the dialog closes,
            // so the call stays synchronous.
            updateScheduleExecuterForm.SetApartmentState(ApartmentState.STA);
            updateScheduleExecuterForm.Start();
            updateScheduleExecuterForm.Join();
        }
    }
}
