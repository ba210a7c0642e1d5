using Foundation;
using System;
using AppKit;
using VelraLio.Hardware.PinPad.Classes;
using VelraLio.Hardware.PinPad.Devices;
using VelraLio.Hardware.PinPad.Models;

namespace VelraLio.Hardware.PinPad
{
	/// <summary>
	/// Runs the transaction status window modally and returns the interaction's response code.
	/// </summary>
	[Register ("FormPinPadStatusController")]
	public class FormPinPadStatusController : NSWindowController
	{
	    /// <summary>
	    /// The view controller is built with the controller, before the window is loaded.
	    /// </summary>
	    private PinPadStatusViewController _view = new PinPadStatusViewController();

      public FormPinPadStatusController(IntPtr handle)
			: base(handle)
		{
		     ConstructorHandling();
		}

    [Export("initWithCoder:")]
    public FormPinPadStatusController(NSCoder coder) : base(coder)
    {
      ConstructorHandling();
    }

    public FormPinPadStatusController() : base("FormPinPadStatus")
    {
      ConstructorHandling();
    }

	    private void Window_WillClose(object sender, EventArgs e)
	    {
	      // Whether closing ends the modal session is left to the interaction model.
	      if(DeviceInteractions.InteractionModel.WindowCloseStopModal)
	      {
	        NSApplication.SharedApplication.StopModal();
	      }

	      // Closing while the worker runs cancels the running work.
	      if (_view.Worker.IsBusy)
	      {
	        _view.CancelButtonActions();
	      }
	    }

	    /// <summary>
	    /// Shared by every constructor so the close handler and interaction model are always set.
	    /// </summary>
	    private void ConstructorHandling()
	    {
	      //  send a message to our window close routine
	      Window.WillClose += Window_WillClose;

	      //  if our interaction model is not set, set it
	      if (DeviceInteractions.InteractionModel == null)
	        DeviceInteractions.InteractionModel = new ModelDeviceInteraction();
	    }
	
		public new FormPinPadStatus Window {
			get { return (FormPinPadStatus)base.Window; }
		}
    
    /// <summary>
    /// Blocks until the modal session ends, then closes and returns the response.
    /// </summary>
    public ResponseCodes ShowScreen(Features swipe)
    {
      _view.Swipe = swipe;
      Window.Center();
      Window.ContentView = _view.View;
      Window.Title = DeviceInteractions.InteractionModel.UiText;

      //  set up and start our transaction page if we are 10.9 or later
      if (OsxUtilities.IsOsx109())
      {
        _view.SetupForTransaction();
        _view.StartTransaction();
      }

      // Returns only when something stops the modal session, such as the close handler.
      NSApplication.SharedApplication.RunModalForWindow(Window);
      //  if we get here, the worker thread has stopped.
      //  the modal was stopped and we are ready to shut down.
      Close();
      return DeviceInteractions.InteractionModel.Response;
    }
    
    public void SetClosing()
    {
      _view.SetClosing();
    }

    public void UpdatePcSignature(string retFileName)
    {
      _view.UpdatePcSignature(retFileName);
    }
	}
}
