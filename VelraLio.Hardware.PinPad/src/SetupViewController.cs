/*
 * Drives a setup view for pin pad devices: it copies edits from text fields and combo boxes into
 * DeviceSetup.SetupModel.Ppd.MyRegistrySettings, and shows or hides panels in a stack view
 * according to the features the selected device reports. AwakeFromNib adds the panels to the stack
 * view, attaches data sources to the device and port combo boxes, wires the change handlers and
 * then hides every panel. Each time the view appears, SetupUi selects the configured device key. A
 * selection change in the device combo box closes any open device, asks DeviceSetup to select the
 * new one, and either rebuilds the panels through SetControls or hides them all. Buttons forward
 * to DeviceSetup, and OK and Cancel raise CloseSetupWindow.
 */
using System;

using Common.Utilities.Utilities;
using Foundation;
using AppKit;
using VelraLio.Hardware.PinPad.Classes;
using VelraLio.Hardware.PinPad.Devices;

namespace VelraLio.Hardware.PinPad
{
    public partial class SetupViewController : NSViewController
    {
        /// <summary>
        /// Raised by Cancel every time, and by OK only when DeviceSetup.AcceptClose returns true.
        /// It is invoked without a null check, so a subscriber must be attached before either
        /// button is pressed.
        /// </summary>
        internal event CloseWindow CloseSetupWindow;

        #region Constructors

        // Called when created from unmanaged code
        public SetupViewController(IntPtr handle) : base(handle) { Initialize(); }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public SetupViewController(NSCoder coder) : base(coder) { Initialize(); }

        /// <summary>
        /// Empty, but every constructor calls it, so shared setup added here runs whichever way the
        /// controller is created.
        /// </summary>
        private void Initialize()
        {
        }

        // Call to load from the XIB/NIB file
        public SetupViewController() : base("SetupView", NSBundle.MainBundle)
        {
            Initialize();
        }

        // Shortcut to the strongly typed view
        public new SetupView View
        {
            // Casts the base view to SetupView, so the view loaded from the SetupView nib must be
            // of that type or the cast throws.
            get { return (SetupView)base.View; }
        }

        #endregion

        #region UI

        #region Panel Stuff
        
        #region Mid

        /// <summary>
        /// Writes the field into the settings on each edit, not on commit. Edits are dropped while
        /// no device is loaded.
        /// </summary>
        private void TextBox_MidOutlet_Changed(object sender, EventArgs e)
        {
            if (DeviceSetup.SetupModel.Ppd == null)
            {
                return;
            }

            DeviceSetup.SetupModel.Ppd.MyRegistrySettings.Mid = textBox_MidOutlet.StringValue;
        }

        #endregion

        #region Credit Mid

        private void TextBox_CreditMidOutlet_Changed(object sender, EventArgs e)
        {
            if (DeviceSetup.SetupModel.Ppd == null)
            {
                return;
            }

            DeviceSetup.SetupModel.Ppd.MyRegistrySettings.CreditMid = textBox_CreditMidOutlet.StringValue;
        }

        #endregion

        #region Comm Type

        /// <summary>
        /// Reads the chosen comm type text through the data source, because the box runs in data
        /// source mode and holds no items of its own.
        /// </summary>
        private void ComboBox_CommTypeOutlet_SelectionChanged(object sender, EventArgs e)
        {
            if (DeviceSetup.SetupModel.Ppd == null)
            {
                return;
            }

            nint index = comboBox_CommTypeOutlet.SelectedIndex;

            // A cleared selection (index -1) clears CommType to null rather than keeping the
            // previous value.
            if (index == -1)
            {
                DeviceSetup.SetupModel.Ppd.MyRegistrySettings.CommType = null;
                return;
            }       

            DeviceSetup.SetupModel.Ppd.MyRegistrySettings.CommType = comboBox_CommTypeOutlet.DataSource.ObjectValueForItem(comboBox_CommTypeOutlet, index).ToString();
        }

        #endregion

        #region Comm Ports

        private void ComboBox_PortsOutlet_SelectionChanged(object sender, EventArgs e)
        {
            if (DeviceSetup.SetupModel.Ppd == null)
            {
                return;
            }

            nint index = comboBox_PortsOutlet.SelectedIndex;

            // Unlike the comm type box, a cleared port selection leaves the stored CommPort
            // unchanged.
            if (index == -1)
            {
                return;
            }

            DeviceSetup.SetupModel.Ppd.MyRegistrySettings.CommPort = comboBox_PortsOutlet.DataSource.ObjectValueForItem(comboBox_PortsOutlet, index).ToString();
        }

        #endregion

        #region IP Port

        /// <summary>
        /// Keeps the text box and the stepper in step. For example, "8080" parses, so the stepper
        /// is set to 8080 and IpPort receives the stepper's value. "80a" fails TryParse, so the
        /// stepper and IpPort keep their previous values.
        /// </summary>
        private void TextBox_IpPortOutlet_Changed(object sender, EventArgs e)
        {
            int port;
            if (!int.TryParse(textBox_IpPortOutlet.StringValue, out port))
            {
                return;
            }

            stepper_IpPortOutlet.IntValue = port;

            // Reads the value back from the stepper rather than using port, so the stored port
            // always equals what the stepper holds after the assignment.
            DeviceSetup.SetupModel.Ppd.MyRegistrySettings.IpPort = stepper_IpPortOutlet.IntValue;
        }

        /// <summary>
        /// The reverse path of the text box handler: a stepper click rewrites the text box and
        /// stores the same value.
        /// </summary>
        private void Stepper_IpPortOutlet_Activated(object sender, EventArgs e)
        {
            textBox_IpPortOutlet.StringValue = stepper_IpPortOutlet.IntValue.ToString();

            DeviceSetup.SetupModel.Ppd.MyRegistrySettings.IpPort = stepper_IpPortOutlet.IntValue;
        }

        #endregion

        #region Default Message

        private void TextBox_DefaultMessageOutlet_Changed(object sender, EventArgs e)
        {
            if (DeviceSetup.SetupModel.Ppd == null)
            {
                return;
            }

            DeviceSetup.SetupModel.Ppd.MyRegistrySettings.DefaultMessage = textBox_DefaultMessageOutlet.StringValue;
        }

        #endregion

        #region IP Address

        private void TextBox_IpAddressOutlet_Changed(object sender, EventArgs e)
        {
            if (DeviceSetup.SetupModel.Ppd == null)
            {
                return;
            }

            DeviceSetup.SetupModel.Ppd.MyRegistrySettings.IpAddress = textBox_IpAddressOutlet.StringValue;
        }

        #endregion

        #endregion

        #region Button Presses

        #region Logo

        partial void buttonEditLogoAction(NSObject sender)
        {
            DeviceSetup.EditLogo();
        }

        #endregion

        #region Test

        /// <summary>
        /// The contactless check runs only when the setup test passes and the device reports
        /// ContactlessSupported. The device is opened with Init around the ContactlessEnabled query
        /// and closed again afterwards. The label then shows the result as bool text, "True" or
        /// "False".
        /// </summary>
        partial void buttonTestAction(NSObject sender)
        {
            if (DeviceSetup.RunSetupTest())
            {
                if (DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.ContactlessSupported))
                {
                    DeviceSetup.SetupModel.Ppd.Init();
                    labelContactlessSupportOutlet.StringValue = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.ContactlessEnabled).ToString();
                    DeviceSetup.SetupModel.Ppd.Close();
                }
            }
        }

        #endregion

        #region Load Forms

        partial void buttonLoadFormsToDeviceAction(NSObject sender)
        {
            DeviceSetup.LoadForms();
        }

        #endregion

        #region Device Update

        partial void buttonDeviceUpdateAction(NSObject sender)
        {
            DeviceSetup.DeviceUpdate();
        }

        #endregion

        #region Load Settings

        partial void buttonLoadSettingsToDeviceAction(NSObject sender)
        {
            DeviceSetup.LoadSettings();
        }

        #endregion

        #region Slide Show

        partial void buttonSlideShowAction(NSObject sender)
        {
            DeviceSetup.SlideShow();
        }

        #endregion

        #region OK

        /// <summary>
        /// When AcceptClose returns false, the window stays open and the user can correct the
        /// settings.
        /// </summary>
        partial void buttonOkAction(NSObject sender)
        {
            bool ret = DeviceSetup.AcceptClose();

            if (ret)
            {
                CloseSetupWindow(this, new EventArgs());
            }
        }

        #endregion

        #region Cancel

        /// <summary>
        /// Cancel closes the window whatever CancelClose does.
        /// </summary>
        partial void buttonCancelAction(NSObject sender)
        {
            DeviceSetup.CancelClose();
            CloseSetupWindow(this, new EventArgs());
        }

        #endregion

        #endregion

        /// <summary>
        /// Rebuilds the panel layout and field values for the device currently in SetupModel.Ppd.
        /// With no device, it leaves the controls as they are.
        /// </summary>
        private void SetControls()
        {
            if (DeviceSetup.SetupModel.Ppd == null)
            {
                return;
            }

            #region Comm Type

            // The comm type data source is detached, the box is emptied and a new source is
            // attached, so the list is reloaded for the newly selected device.
            comboBox_CommTypeOutlet.DataSource = null;
            comboBox_CommTypeOutlet.RemoveAll();
            comboBox_CommTypeOutlet.DataSource = new CommTypesDataSource();

            // The comm type panel appears only when there is a real choice. With exactly one comm
            // type, Count > 1 is false and the panel is hidden.
            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(DeviceSetup.SetupModel.CommTypes.Count > 1), panel_CommType);

            #endregion

            #region Mid

            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.DeviceMid)), panel_Mid);

            #endregion

            #region Credit Mid

            // The credit panel needs both the DeviceCreditMid feature and a device that is not a
            // US EMV device. A US EMV device with the feature still hides it.
            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.DeviceCreditMid) && !DeviceSetup.SetupModel.IsUsEmvDevice), panel_CreditMid);

            #endregion

            #region Comm Ports

            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.CommMethodSerial)), panel_ComPort);

            #endregion

            #region Default Message

            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.DefaultMessage)), panel_DefaultMessage);

            #endregion

            #region IP Address

            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.CommMethodTcpIp)), panel_IpAddress);

            #endregion

            #region IP Port

            // The IP port panel is keyed on the same TCP/IP feature as the IP address panel, so
            // the two always appear together.
            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.CommMethodTcpIp)), panel_IpPort);

            #endregion

            #region Edit Logo

            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.ShowLogo)), panel_EditLogo);

            #endregion

            #region Test

            // test button is always visible
            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(true), panel_Test);

            #endregion

            #region Load Forms

            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.LoadForms)), panel_LoadForms);

            #endregion
            
            #region Slide Show

            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.SlideShow)), panel_SlideShow);

            #endregion

            #region Load Settings

            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.EmvConfigureDevice)), panel_LoadSettings);

            #endregion

            #region Contactless Enabled

            // The contactless panel is kept hidden here regardless of device features. The Test
            // button fills its label.
            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(false), panel_ContactlessEnabled);

            #endregion

            #region Device Update

            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.DeviceUpdate)), panel_DeviceUpdate);

            #endregion

            #region Set values

            // The stored comm type is preselected only when the comm type panel is shown. A value
            // the data source cannot find (index -1) selects nothing.
            if (DeviceSetup.SetupModel.CommTypes.Count > 1)
            {
                nint i1 = comboBox_CommTypeOutlet.DataSource.IndexOfItem(comboBox_CommTypeOutlet, DeviceSetup.SetupModel.Ppd.MyRegistrySettings.CommType);

                if (i1 != -1)
                {
                    comboBox_CommTypeOutlet.SelectItem(i1);
                }
            }

            if (DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.CommMethodSerial))
            {
                // The port is looked up from SetupModel.CommPort, not from
                // MyRegistrySettings.CommPort, which the port handler writes.
                nint i1 = comboBox_PortsOutlet.DataSource.IndexOfItem(comboBox_PortsOutlet, DeviceSetup.SetupModel.CommPort);

                if (i1 != -1)
                {
                    comboBox_PortsOutlet.SelectItem(i1);
                }
            }

            // Fields for unsupported features are blanked, so text from a previously selected
            // device does not linger.
            textBox_IpAddressOutlet.StringValue = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.CommMethodTcpIp) ? DeviceSetup.SetupModel.Ppd.MyRegistrySettings.IpAddress : String.Empty;
            // The IP port box shows "-1" when TCP/IP is unsupported. The stepper is not updated by
            // this assignment.
            textBox_IpPortOutlet.StringValue = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.CommMethodTcpIp) ? DeviceSetup.SetupModel.Ppd.MyRegistrySettings.IpPort.ToString() : "-1";
            textBox_MidOutlet.StringValue = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.DeviceMid) ? DeviceSetup.SetupModel.Ppd.MyRegistrySettings.Mid : String.Empty;
            textBox_CreditMidOutlet.StringValue = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.DeviceCreditMid) ? DeviceSetup.SetupModel.Ppd.MyRegistrySettings.CreditMid : String.Empty;
            textBox_DefaultMessageOutlet.StringValue = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.DefaultMessage) ? DeviceSetup.SetupModel.Ppd.MyRegistrySettings.DefaultMessage : String.Empty;
            // The same Mid field is labelled "EMV TID" for US EMV devices and "Debit TID"
            // otherwise.
            labelMid.StringValue = DeviceSetup.SetupModel.IsUsEmvDevice ? "EMV TID" : "Debit TID";

            #endregion
        }

        #endregion

        #region AwakeFromNib

        /// <summary>
        /// Each panel has autoresizing translation turned off so that the stack view's Auto Layout
        /// constraints position it. The order of AddView calls is the top-to-bottom order of the
        /// panels. HideAll and SetControls later toggle these same fourteen panels.
        /// </summary>
        public override void AwakeFromNib()
        {
            // Translations seemed to be lost in the xib file.  This fixes them.
            panel_CommType.TranslatesAutoresizingMaskIntoConstraints = false;
            stackPanel.AddView(panel_CommType, NSStackViewGravity.Center);

            panel_Mid.TranslatesAutoresizingMaskIntoConstraints = false;
            stackPanel.AddView(panel_Mid, NSStackViewGravity.Center);

            panel_CreditMid.TranslatesAutoresizingMaskIntoConstraints = false;
            stackPanel.AddView(panel_CreditMid, NSStackViewGravity.Center);

            panel_ComPort.TranslatesAutoresizingMaskIntoConstraints = false;
            stackPanel.AddView(panel_ComPort, NSStackViewGravity.Center);

            panel_DefaultMessage.TranslatesAutoresizingMaskIntoConstraints = false;
            stackPanel.AddView(panel_DefaultMessage, NSStackViewGravity.Center);

            panel_IpAddress.TranslatesAutoresizingMaskIntoConstraints = false;
            stackPanel.AddView(panel_IpAddress, NSStackViewGravity.Center);

            panel_IpPort.TranslatesAutoresizingMaskIntoConstraints = false;
            stackPanel.AddView(panel_IpPort, NSStackViewGravity.Center);

            panel_ContactlessEnabled.TranslatesAutoresizingMaskIntoConstraints = false;
            stackPanel.AddView(panel_ContactlessEnabled, NSStackViewGravity.Center);

            panel_EditLogo.TranslatesAutoresizingMaskIntoConstraints = false;
            stackPanel.AddView(panel_EditLogo, NSStackViewGravity.Center);

            panel_Test.TranslatesAutoresizingMaskIntoConstraints = false;
            stackPanel.AddView(panel_Test, NSStackViewGravity.Center);

            panel_LoadForms.TranslatesAutoresizingMaskIntoConstraints = false;
            stackPanel.AddView(panel_LoadForms, NSStackViewGravity.Center);

            panel_DeviceUpdate.TranslatesAutoresizingMaskIntoConstraints = false;
            stackPanel.AddView(panel_DeviceUpdate, NSStackViewGravity.Center);

            panel_SlideShow.TranslatesAutoresizingMaskIntoConstraints = false;
            stackPanel.AddView(panel_SlideShow, NSStackViewGravity.Center);

            panel_LoadSettings.TranslatesAutoresizingMaskIntoConstraints = false;
            stackPanel.AddView(panel_LoadSettings, NSStackViewGravity.Center);

            // Device comboBox
            comboBox_DeviceOutlet.RemoveAll();
            // AppKit consults DataSource only when UsesDataSource is true, so this must be set
            // before the source is assigned and read.
            comboBox_DeviceOutlet.UsesDataSource = true;
            comboBox_DeviceOutlet.DataSource = new DeviceDataSource();

            // Comm port comboBox
            comboBox_PortsOutlet.RemoveAll();
            comboBox_PortsOutlet.UsesDataSource = true;
            comboBox_PortsOutlet.DataSource = new CommPortsDataSource();

            // Device Events
            comboBox_DeviceOutlet.SelectionChanged += ComboBox_DeviceOutlet_SelectionChanged;
            // Handlers are attached after the data sources exist, since the selection handlers
            // read values through them.
            textBox_MidOutlet.Changed += TextBox_MidOutlet_Changed;
            textBox_CreditMidOutlet.Changed += TextBox_CreditMidOutlet_Changed;
            comboBox_CommTypeOutlet.SelectionChanged += ComboBox_CommTypeOutlet_SelectionChanged;
            comboBox_PortsOutlet.SelectionChanged += ComboBox_PortsOutlet_SelectionChanged;
            textBox_IpPortOutlet.Changed += TextBox_IpPortOutlet_Changed;
            stepper_IpPortOutlet.Activated += Stepper_IpPortOutlet_Activated;
            textBox_DefaultMessageOutlet.Changed += TextBox_DefaultMessageOutlet_Changed;
            textBox_IpAddressOutlet.Changed += TextBox_IpAddressOutlet_Changed;

            base.AwakeFromNib();

            // Every panel starts hidden, including Test, until a device is selected and
            // SetControls decides what to show.
            HideAll();
        }

        /// <summary>
        /// Switches the active device. A blank selected item is ignored. Any open device is closed
        /// before DeviceSetup selects the new one. When selection fails, all panels are hidden, so
        /// no controls for the old device remain visible.
        /// </summary>
        private void ComboBox_DeviceOutlet_SelectionChanged(object sender, EventArgs e)
        {
            string selectedItem = comboBox_DeviceOutlet.DataSource.ObjectValueForItem(comboBox_DeviceOutlet, comboBox_DeviceOutlet.SelectedIndex).ToString();

            if (string.IsNullOrWhiteSpace(selectedItem))
            {
                return;
            }

            if (DeviceSetup.SetupModel.Ppd != null)
            {
                DeviceSetup.SetupModel.Ppd.Close();
            }

            if (DeviceSetup.SetSelectedDevice(selectedItem))
            {
                SetControls();
            }
            else
            {
                HideAll();
            }                   
        }

        #endregion

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            // Runs on every appearance, so reopening the view reselects the configured device.
            SetupUi();
        }

        #region Helpers

        /// <summary>
        /// Without a configured device key, nothing is selected and the panels stay hidden. A key
        /// missing from the data source gives index -1.
        /// </summary>
        public void SetupUi()
        {
            if (DeviceSetup.SetupModel.ConfiguredDeviceKey == null)
            {
                return;
            }

            comboBox_DeviceOutlet.SelectItem(comboBox_DeviceOutlet.DataSource.IndexOfItem(comboBox_DeviceOutlet, DeviceSetup.SetupModel.ConfiguredDeviceKey));
        }

        /// <summary>
        /// Hides all fourteen panels that AwakeFromNib added. This also hides Test, which
        /// SetControls always shows once a device loads.
        /// </summary>
        private void HideAll()
        {
            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(false), panel_CommType);
            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(false), panel_Mid);
            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(false), panel_CreditMid);
            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(false), panel_ComPort);
            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(false), panel_DefaultMessage);
            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(false), panel_IpAddress);
            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(false), panel_IpPort);
            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(false), panel_EditLogo);
            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(false), panel_Test);
            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(false), panel_LoadForms);
            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(false), panel_SlideShow);
            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(false), panel_LoadSettings);
            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(false), panel_ContactlessEnabled);
            stackPanel.SetVisibilityPriority(CrossPlatformUtilities.ConvertBoolToStackViewVisibility(false), panel_DeviceUpdate);
        }

        #endregion
    }
}
