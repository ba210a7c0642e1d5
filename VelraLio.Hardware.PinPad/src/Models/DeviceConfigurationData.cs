using System.Collections.Generic;
using VelraLio.Hardware.PinPad.Classes;
using static VelraLio.Hardware.PinPad.Helper.Utility;

namespace VelraLio.Hardware.PinPad.Models
{
    /// <summary>
    /// Data bucket for the PIN Pad Device configuration
    /// </summary>
    public class DeviceSettingsData
    {
        /// <summary>
        /// Communication type for Configuration
        /// </summary>
        public string COM_Type;
        /// <summary>
        /// Communication port for Configuration
        /// </summary>
        public string COM_Port;
        /// <summary>
        /// IP address for Configuration
        /// </summary>
        public string IP_Address;
        /// <summary>
        /// IP port for Configuration
        /// </summary>
        public string IP_Port;
        /// <summary>
        /// Merchant ID for Configuration
        /// </summary>
        public string MID;
        /// <summary>
        /// Merchant ID for Credit for Configuration
        /// </summary>
        public string CreditMid;
        /// <summary>
        /// Default message for Configuration
        /// </summary>
        public string Default_Message;
        /// <summary>
        /// Flag that enable/disable slide show for Configuration
        /// </summary>
        public string SlideShow_Enabled;
        /// <summary>
        /// The delay for showing the next picture for Configuration
        /// </summary>
        public string SlideShow_Pause;
        /// <summary>
        /// Delay before showing the first picture for Configuration
        /// </summary>
        public string SlideShow_Start;
        /// <summary>
        /// The minimum send delay setting for Configuration
        /// </summary>
        public string MinimumSendDelay;
        /// <summary>
        /// The delay before the next command can be processed for Configuration
        /// </summary>
        public string ReceiveDataWaitTime;
        /// <summary>
        /// Override Serial Timing for Configuration
        /// </summary>
        public string OverrideSerialTiming;
        /// <summary>
        /// Canadian Language for Configuration
        /// </summary>
        public string Default_Canadian_Language;
    }

    /// <summary>
    /// Input for running device setup: which device to set up, its settings, which setup actions to
    /// run, and whether to hide the UI while they run.
    /// </summary>
    public class DeviceConfigurationData
    {
        /// <summary>
        /// The name of the device for running the setup from Device Configurator.
        /// </summary>
        public string DeviceName;

        /// <summary>
        /// The device settings for the device configuration
        /// </summary>
        public DeviceSettingsData Settings;

        /// <summary>
        /// The list of actions to take when performing the setup actions
        /// </summary>
        public List<DeviceSetupFunctions> SetupActionsToRun;

        /// <summary>
        /// Flag to suppress the UI from appearing for the setup actions
        /// </summary>
        public bool SuppressUi;


        /// <summary>
        /// Default Constructor
        /// </summary>
        public DeviceConfigurationData()
        {
            // Both members are created here because RemoveRedundantSetupActions and callers that
            // add actions use them without a null check.
            Settings = new DeviceSettingsData();
            SetupActionsToRun = new List<DeviceSetupFunctions>();
        }

        /// <summary>
        /// Drops actions already covered by a broader one in the list. LoadSettings covers
        /// TestDevice, LoadForms covers LoadSettings and TestDevice, and DeviceUpdate covers all
        /// three. List.Remove drops only the first occurrence of each value.
        /// </summary>
        internal void RemoveRedundantSetupActions()
        {
            if (SetupActionsToRun.Contains(DeviceSetupFunctions.LoadSettings))
            {
                SetupActionsToRun.Remove(DeviceSetupFunctions.TestDevice);
            }

            if (SetupActionsToRun.Contains(DeviceSetupFunctions.LoadForms))
            {
                SetupActionsToRun.Remove(DeviceSetupFunctions.TestDevice);
                SetupActionsToRun.Remove(DeviceSetupFunctions.LoadSettings);
            }

            if (SetupActionsToRun.Contains(DeviceSetupFunctions.DeviceUpdate))
            {
                SetupActionsToRun.Remove(DeviceSetupFunctions.LoadForms);
                SetupActionsToRun.Remove(DeviceSetupFunctions.LoadSettings);
                SetupActionsToRun.Remove(DeviceSetupFunctions.TestDevice);
            }
        }

        /// <summary>
        /// Only the device name is checked. On failure the reason is logged and false is returned.
        /// </summary>
        internal bool ValidateData()
        {
            if (!ValidateDeviceName(DeviceName))
            {
                Log.LogStatus("Device Configuration Data Failed - Invalid Device Name");
                return false;
            }

            return true;
        }

        private static bool ValidateDeviceName(string deviceName)
        {
            // In secure debug mode the name "TestDevice" is accepted without being in the device
            // list.
            if (Common.Utilities.Settings.Mode.isDebugSecure && deviceName == "TestDevice")
            {
                return true;
            }

            // A DeviceSetup with null arguments is built here only to read its device list. The
            // name is valid only if it is a key in that list.
            var deviceSetup = new DeviceSetup(null, null);
            return deviceSetup.GetDeviceList().ContainsKey(deviceName);
        }
    }
}
