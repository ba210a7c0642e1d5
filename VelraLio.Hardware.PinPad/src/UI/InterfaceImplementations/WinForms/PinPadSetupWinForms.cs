using System.Threading;
using Common.Utilities.Helper;

namespace VelraLio.Hardware.PinPad.UI.InterfaceImplementations.WinForms
{
    class PinPadSetupWinForms : Interfaces.IPinPadSetup
    {
        public void ShowDialog()
        {
            //ShowDialog must be on another thread. Since the form is non-modal and 
            //streaming data, it will consume 100% of the processor if called from the
            //main forms thread.
            var thread1 = new Thread(() =>
            {
                var form = new FormSetup();
                WinFormHandleTracker.SetWindowHandle(form.Handle);
                form.ShowDialog();
            });
            // WinForms dialogs need an STA thread. Join keeps the call blocking until the setup
            // form closes.
            thread1.SetApartmentState(ApartmentState.STA);
            thread1.Start();
            thread1.Join();
        }
    }
}
