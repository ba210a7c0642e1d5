using Foundation;

namespace VelraLio.Hardware.PinPad
{
    [Register("SetupViewController")]
    partial class SetupViewController
    {
        [Outlet]
        AppKit.NSComboBox comboBox_CommTypeOutlet { get; set; }

        [Outlet]
        AppKit.NSComboBox comboBox_DeviceOutlet { get; set; }

        [Outlet]
        AppKit.NSComboBox comboBox_PortsOutlet { get; set; }

        [Outlet]
        AppKit.NSTextField labelContactlessSupport { get; set; }

        [Outlet]
        AppKit.NSTextField labelContactlessSupportOutlet { get; set; }

        [Outlet]
        AppKit.NSTextField labelMid { get; set; }

        [Outlet]
        AppKit.NSBox panel_CommType { get; set; }

        [Outlet]
        AppKit.NSBox panel_ComPort { get; set; }

        [Outlet]
        AppKit.NSBox panel_ContactlessEnabled { get; set; }

        [Outlet]
        AppKit.NSBox panel_CreditMid { get; set; }

        [Outlet]
        AppKit.NSBox panel_DefaultMessage { get; set; }

        [Outlet]
        AppKit.NSBox panel_DeviceUpdate { get; set; }

        [Outlet]
        AppKit.NSBox panel_EditLogo { get; set; }

        [Outlet]
        AppKit.NSBox panel_IpAddress { get; set; }

        [Outlet]
        AppKit.NSBox panel_IpPort { get; set; }

        [Outlet]
        AppKit.NSBox panel_LoadForms { get; set; }

        [Outlet]
        AppKit.NSBox panel_LoadSettings { get; set; }

        [Outlet]
        AppKit.NSBox panel_Mid { get; set; }

        [Outlet]
        AppKit.NSBox panel_SlideShow { get; set; }

        [Outlet]
        AppKit.NSBox panel_Subnet { get; set; }

        [Outlet]
        AppKit.NSBox panel_Test { get; set; }

        [Outlet]
        AppKit.NSStackView stackPanel { get; set; }

        [Outlet]
        AppKit.NSStepper stepper_IpPortOutlet { get; set; }

        [Outlet]
        AppKit.NSTextField textBox_CreditMidOutlet { get; set; }

        [Outlet]
        AppKit.NSTextField textBox_DefaultMessageOutlet { get; set; }

        [Outlet]
        AppKit.NSTextField textBox_IpAddressOutlet { get; set; }

        [Outlet]
        AppKit.NSTextField textBox_IpPortOutlet { get; set; }

        [Outlet]
        AppKit.NSTextField textBox_MidOutlet { get; set; }

        [Action("buttonEditLogoAction:")]
        partial void buttonEditLogoAction(NSObject sender);

        [Action("buttonTestAction:")]
        partial void buttonTestAction(NSObject sender);

        [Action("buttonLoadFormsToDeviceAction:")]
        partial void buttonLoadFormsToDeviceAction(NSObject sender);

        [Action("buttonDeviceUpdateAction:")]
        partial void buttonDeviceUpdateAction(NSObject sender);

        [Action("buttonLoadSettingsToDeviceAction:")]
        partial void buttonLoadSettingsToDeviceAction(NSObject sender);

        [Action("buttonSlideShowAction:")]
        partial void buttonSlideShowAction(NSObject sender);

        [Action("buttonOkAction:")]
        partial void buttonOkAction(NSObject sender);

        [Action("buttonCancelAction:")]
        partial void buttonCancelAction(NSObject sender);

        void ReleaseDesignerOutlets()
        {
            if (comboBox_DeviceOutlet != null)
            {
                comboBox_DeviceOutlet.Dispose();
                comboBox_DeviceOutlet = null;
            }

            if (labelContactlessSupport != null)
            {
                labelContactlessSupport.Dispose();
                labelContactlessSupport = null;
            }

            if (labelMid != null)
            {
                labelMid.Dispose();
                labelMid = null;
            }

            if (panel_CommType != null)
            {
                panel_CommType.Dispose();
                panel_CommType = null;
            }

            if (panel_ComPort != null)
            {
                panel_ComPort.Dispose();
                panel_ComPort = null;
            }

            if (panel_ContactlessEnabled != null)
            {
                panel_ContactlessEnabled.Dispose();
                panel_ContactlessEnabled = null;
            }

            if (panel_CreditMid != null)
            {
                panel_CreditMid.Dispose();
                panel_CreditMid = null;
            }

            if (panel_DefaultMessage != null)
            {
                panel_DefaultMessage.Dispose();
                panel_DefaultMessage = null;
            }

            if (panel_DeviceUpdate != null)
            {
                panel_DeviceUpdate.Dispose();
                panel_DeviceUpdate = null;
            }

            if (panel_EditLogo != null)
            {
                panel_EditLogo.Dispose();
                panel_EditLogo = null;
            }

            if (panel_IpAddress != null)
            {
                panel_IpAddress.Dispose();
                panel_IpAddress = null;
            }

            if (panel_IpPort != null)
            {
                panel_IpPort.Dispose();
                panel_IpPort = null;
            }

            if (panel_LoadForms != null)
            {
                panel_LoadForms.Dispose();
                panel_LoadForms = null;
            }

            if (panel_LoadSettings != null)
            {
                panel_LoadSettings.Dispose();
                panel_LoadSettings = null;
            }

            if (panel_Mid != null)
            {
                panel_Mid.Dispose();
                panel_Mid = null;
            }

            if (panel_SlideShow != null)
            {
                panel_SlideShow.Dispose();
                panel_SlideShow = null;
            }

            if (panel_Subnet != null)
            {
                panel_Subnet.Dispose();
                panel_Subnet = null;
            }

            if (panel_Test != null)
            {
                panel_Test.Dispose();
                panel_Test = null;
            }

            if (stackPanel != null)
            {
                stackPanel.Dispose();
                stackPanel = null;
            }

            if (comboBox_PortsOutlet != null)
            {
                comboBox_PortsOutlet.Dispose();
                comboBox_PortsOutlet = null;
            }

            if (textBox_MidOutlet != null)
            {
                textBox_MidOutlet.Dispose();
                textBox_MidOutlet = null;
            }

            if (textBox_CreditMidOutlet != null)
            {
                textBox_CreditMidOutlet.Dispose();
                textBox_CreditMidOutlet = null;
            }

            if (comboBox_CommTypeOutlet != null)
            {
                comboBox_CommTypeOutlet.Dispose();
                comboBox_CommTypeOutlet = null;
            }

            if (textBox_IpPortOutlet != null)
            {
                textBox_IpPortOutlet.Dispose();
                textBox_IpPortOutlet = null;
            }

            if (textBox_DefaultMessageOutlet != null)
            {
                textBox_DefaultMessageOutlet.Dispose();
                textBox_DefaultMessageOutlet = null;
            }

            if (textBox_IpAddressOutlet != null)
            {
                textBox_IpAddressOutlet.Dispose();
                textBox_IpAddressOutlet = null;
            }

            if (stepper_IpPortOutlet != null)
            {
                stepper_IpPortOutlet.Dispose();
                stepper_IpPortOutlet = null;
            }

            if (labelContactlessSupportOutlet != null)
            {
                labelContactlessSupportOutlet.Dispose();
                labelContactlessSupportOutlet = null;
            }
        }
    }
}
