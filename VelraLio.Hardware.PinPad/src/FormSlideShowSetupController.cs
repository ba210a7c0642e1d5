/*
 * Binds the slide show setup window to the shared SetupModel.SlideShowSetup state. AwakeFromNib
 * wires the control events and a WillClose handler. WindowDidLoad fills the checkbox, the start
 * and pause text fields and their steppers from SetupModel.Ppd.MyRegistrySettings, then builds the
 * image list. Each edit writes straight into SetupModel.SlideShowSetup, and each text field
 * mirrors its stepper. The Add, Delete, Test and OK buttons call DeviceSlideShowSetup, and the
 * list is rebuilt or edited to match.
 */
using Foundation;
using System;
using AppKit;
using VelraLio.Hardware.PinPad.Classes;
using VelraLio.Hardware.PinPad.Classes.DeviceSetup;
using VelraLio.Hardware.PinPad.Devices;

namespace VelraLio.Hardware.PinPad
{
  [Register("FormSlideShowSetupController")]
  public class FormSlideShowSetupController : NSWindowController
  {
    /// <summary>
    /// Holds the item last reported by the list's ItemSelected event; LoadListView and a successful
    /// delete set it back to null.
    /// </summary>
    private SourceListItem _selectedItem;
    /// <summary>
    /// Parent node with one child per image; LoadListView replaces it, and Delete edits it in
    /// place.
    /// </summary>
    private SourceListItem _imageItems;

    public FormSlideShowSetupController(IntPtr handle)
      : base(handle)
    {
    }

    [Export("initWithCoder:")]
    public FormSlideShowSetupController(NSCoder coder)
      : base(coder)
    {
    }

    public FormSlideShowSetupController()
      : base("FormSlideShowSetup")
    {
    }

    [Outlet]
    NSButton buttonAddOutlet { get; set; }

    [Outlet]
    NSButton buttonDeleteOutlet { get; set; }

    [Outlet]
    NSButton buttonDisplayOutlet { get; set; }

    [Outlet]
    NSButton buttonTestSlideShowOutlet { get; set; }

    [Outlet]
    NSButton checkBox_SlideShowEnabled { get; set; }

    [Outlet]
    SourceListView listBox_Images { get; set; }

    [Outlet]
    NSStepper stepperSlideShowPause { get; set; }

    [Outlet]
    NSStepper stepperSlideShowStart { get; set; }

    [Outlet]
    NSTextField textBox_SlideShowStart { get; set; }

    [Outlet]
    NSTextField textBoxSlideShowPause { get; set; }

    void ReleaseDesignerOutlets()
    {
      if (buttonAddOutlet != null)
      {
        buttonAddOutlet.Dispose();
        buttonAddOutlet = null;
      }

      if (buttonDeleteOutlet != null)
      {
        buttonDeleteOutlet.Dispose();
        buttonDeleteOutlet = null;
      }

      if (buttonDisplayOutlet != null)
      {
        buttonDisplayOutlet.Dispose();
        buttonDisplayOutlet = null;
      }

      if (buttonTestSlideShowOutlet != null)
      {
        buttonTestSlideShowOutlet.Dispose();
        buttonTestSlideShowOutlet = null;
      }

      if (checkBox_SlideShowEnabled != null)
      {
        checkBox_SlideShowEnabled.Dispose();
        checkBox_SlideShowEnabled = null;
      }

      if (stepperSlideShowPause != null)
      {
        stepperSlideShowPause.Dispose();
        stepperSlideShowPause = null;
      }

      if (stepperSlideShowStart != null)
      {
        stepperSlideShowStart.Dispose();
        stepperSlideShowStart = null;
      }

      if (textBox_SlideShowStart != null)
      {
        textBox_SlideShowStart.Dispose();
        textBox_SlideShowStart = null;
      }

      if (textBoxSlideShowPause != null)
      {
        textBoxSlideShowPause.Dispose();
        textBoxSlideShowPause = null;
      }

      if (listBox_Images != null)
      {
        listBox_Images.Dispose();
        listBox_Images = null;
      }
    }

    public override void AwakeFromNib()
    {
      base.AwakeFromNib();

      //  make sure we stop the modal if window is closed
      Window.WillClose += (object sender, EventArgs e) =>
      {
        // Runs on every close, including OK, so the modal session ends and
        // DeviceSlideShowSetup.UiClosing is called.
        NSApplication.SharedApplication.StopModal();
        DeviceSlideShowSetup.UiClosing();
      };

      // Wired here because the outlets are connected by now; the value handlers copy their
      // control's value into SetupModel.SlideShowSetup.
      checkBox_SlideShowEnabled.Activated += CheckBox_SlideShowEnabled_Activated;
      textBox_SlideShowStart.Changed += TextBox_SlideShowStart_Changed;
      stepperSlideShowStart.Activated += StepperSlideShowStart_Activated;
      textBoxSlideShowPause.Changed += TextBoxSlideShowPause_Changed;
      stepperSlideShowPause.Activated += StepperSlideShowPause_Activated;
      listBox_Images.ItemSelected += ListBox_Images_ItemSelected;
    }

    public new FormSlideShowSetup Window
    {
      get { return (FormSlideShowSetup)base.Window; }
    }

    public override void WindowDidLoad()
    {
      //  let's see if the device is supported or not
      if (!SetupModel.SlideShowSetup.DeviceSettingsLoaded)
      {
        // The controls are disabled, but the code below still fills them from the registry
        // settings, so an unsupported device still shows the stored values.
        Window.Title = "Device Not Supported";

        //  disable all the controls
        SetEnabled(false);
      }

      //  get the setup data ready
      checkBox_SlideShowEnabled.State = SetupModel.Ppd.MyRegistrySettings.SlideShowEnabled == 1 ? NSCellStateValue.On : NSCellStateValue.Off;
      // Keeps the state as it was at load time, apart from SlideShowEnabled, which the checkbox
      // handler changes later.
      SetupModel.SlideShowSetup.SlideShowInitalState = SetupModel.Ppd.MyRegistrySettings.SlideShowEnabled == 1;
      // A stored 0 is shown as 1: SlideShowPause 0 gives "1" and 7 gives "7". The steppers are
      // then parsed from this text, which is always a whole number.
      textBoxSlideShowPause.StringValue = SetupModel.Ppd.MyRegistrySettings.SlideShowPause == 0 ? "1" : SetupModel.Ppd.MyRegistrySettings.SlideShowPause.ToString();
      textBox_SlideShowStart.StringValue = SetupModel.Ppd.MyRegistrySettings.SlideShowStart == 0 ? "1" : SetupModel.Ppd.MyRegistrySettings.SlideShowStart.ToString();
      stepperSlideShowStart.IntValue = Convert.ToInt32(textBox_SlideShowStart.StringValue);
      stepperSlideShowPause.IntValue = Convert.ToInt32(textBoxSlideShowPause.StringValue);

      //  if the device supports automating the slide show, disable the display button
      if (SetupModel.Ppd.SupportsFeature(Features.AutomatedSlideShow))
      {
        // With Features.AutomatedSlideShow the Display button is disabled, whatever the
        // device-settings check above did.
        buttonDisplayOutlet.Enabled = false;
      }

      //  initialize and reload the data in our source listing
      listBox_Images.Initialize();
      LoadListView();
      base.WindowDidLoad();
    }

    /// <summary>
    /// Sets one enabled state on every value control and on the Add, Delete, Display and Test
    /// buttons; the image list is left as it is.
    /// </summary>
    private void SetEnabled(bool enabled)
    {
      checkBox_SlideShowEnabled.Enabled = enabled;
      textBox_SlideShowStart.Enabled = enabled;
      stepperSlideShowStart.Enabled = enabled;
      textBoxSlideShowPause.Enabled = enabled;
      stepperSlideShowPause.Enabled = enabled;
      buttonAddOutlet.Enabled = enabled;
      buttonDeleteOutlet.Enabled = enabled;
      buttonDisplayOutlet.Enabled = enabled;
      buttonTestSlideShowOutlet.Enabled = enabled;
    }

    /// <summary>
    /// Rebuilds the list from ImageList. It clears the current items, makes a new "Slide Images"
    /// parent with one child per image, adds it, reloads and expands. The selection is reset, so
    /// Delete needs a fresh pick.
    /// </summary>
    private void LoadListView()
    {
      //  load up our images list view
      if (listBox_Images.Data != null)
      {
        listBox_Images.Data.Items.Clear();
      }
      _imageItems = new SourceListItem("Slide Images");

      //  load up our current images
      foreach (string image in SetupModel.SlideShowSetup.ImageList)
      {
        _imageItems.AddItem(new SourceListItem(image));
      }

      //  add to our listing
      listBox_Images.AddItem(_imageItems);
      listBox_Images.ReloadData();
      listBox_Images.ExpandItem(null, true);

      //  let's make no selections
      _selectedItem = null;
    }

    #region -- button events --

    [Action("buttonAddAction:")]
    private void buttonAddAction(NSObject sender)
    {
      // Only when AddSlide returns true is the list rebuilt from ImageList and the window made key
      // again.
      if (DeviceSlideShowSetup.AddSlide())
      {
        LoadListView();
        Window.MakeKeyAndOrderFront(this);
      }
    }

    [Action("buttonDeleteAction:")]
    private void buttonDeleteAction(NSObject sender)
    {
      // Delete does nothing without a selection, and each reload and each delete clears the
      // selection.
      if (_selectedItem == null)
      {
        return;
      }
      // The selected item's Title goes to DeleteSlide. On success only that node is removed and
      // the view reloaded, instead of rebuilding from ImageList.
      if (DeviceSlideShowSetup.DeleteSlide(_selectedItem.Title))
      {
        _imageItems.RemoveItem(_selectedItem);
        listBox_Images.ReloadData();
        listBox_Images.ExpandItem(null, true);
        _selectedItem = null;
        Window.MakeKeyAndOrderFront(this);
      }
    }

    [Action("buttonTestSlideShowAction:")]
    private void buttonTestSlideShowAction(NSObject sender)
    {
      string message;

      // Only non-blank text from Test replaces the Test button's title; otherwise the title stays
      // as it was.
      DeviceSlideShowSetup.Test(out message);
      if (!string.IsNullOrWhiteSpace(message))
      {
        buttonTestSlideShowOutlet.Title = message;
      }
    }

    [Action("buttonOkAction:")]
    private void buttonOkAction(NSObject sender)
    {
      //  save our settings
      DeviceSlideShowSetup.AcceptOk();
      //  and close this UI
      Close();
    }
    #endregion

    #region -- control events --

    private void CheckBox_SlideShowEnabled_Activated(object sender, EventArgs e)
    {
      // Only the On state counts as enabled; any other state stores false.
      SetupModel.SlideShowSetup.SlideShowEnabled = checkBox_SlideShowEnabled.State == NSCellStateValue.On;
    }

    /// <summary>
    /// Text that is not a whole number, including empty text while typing, is ignored.
    /// </summary>
    private void TextBox_SlideShowStart_Changed(object sender, EventArgs e)
    {
      int value;
      if (!int.TryParse(textBox_SlideShowStart.StringValue, out value))
      {
        return;
      }
      // The parsed value goes to the stepper first, and SlideShowStart is read back from the
      // stepper, so whatever the stepper holds is what gets saved; typing 5 leaves both at 5.
      stepperSlideShowStart.IntValue = value;
      SetupModel.SlideShowSetup.SlideShowStart = (int)stepperSlideShowStart.IntValue;
    }

    private void StepperSlideShowStart_Activated(object sender, EventArgs e)
    {
      // Works in the opposite direction: the stepper value is echoed into the text field and
      // saved, so the pair stays in step.
      textBox_SlideShowStart.StringValue = stepperSlideShowStart.IntValue.ToString();
      SetupModel.SlideShowSetup.SlideShowStart = (int)stepperSlideShowStart.IntValue;
    }

    /// <summary>
    /// Text that is not a whole number, including empty text while typing, is ignored.
    /// </summary>
    private void TextBoxSlideShowPause_Changed(object sender, EventArgs e)
    {
      int value;
      if (!int.TryParse(textBoxSlideShowPause.StringValue, out value))
      {
        return;
      }
      stepperSlideShowPause.IntValue = value;
      SetupModel.SlideShowSetup.SlideShowPause = (int)stepperSlideShowPause.IntValue;
    }

    private void StepperSlideShowPause_Activated(object sender, EventArgs e)
    {
      textBoxSlideShowPause.StringValue = stepperSlideShowPause.IntValue.ToString();
      SetupModel.SlideShowSetup.SlideShowPause = (int)stepperSlideShowPause.IntValue;
    }

    private void ListBox_Images_ItemSelected(SourceListItem item)
    {
      // Kept for the Delete button until the next reload or delete.
      _selectedItem = item;
    }
    #endregion
  }
}
