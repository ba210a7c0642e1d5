/*
 * Holds setup state for a PIN pad. This includes the known devices keyed by name, communication
 * port and type choices, the selected device Ppd, and models for the slide show, update, form
 * loading and update scheduling steps. CommPort derives a port name from the selected device's
 * settings each time it is read.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VelraLio.Hardware.PinPad.Classes;
using VelraLio.Hardware.PinPad.Devices;
using static VelraLio.Hardware.PinPad.Helper.Utility;

namespace VelraLio.Hardware.PinPad.Models
{
    internal class ModelDeviceSetup
    {
        // Properties
        internal string ConfiguredDeviceKey;

        internal Dictionary<string, PinPadBaseClass> Devices { get; set; }
        internal Dictionary<string, string> CommPorts { get; set; }
        internal Dictionary<string, string> CommTypes { get; set; }
        /// <summary>
        /// A numeric setting such as "3" gives "COM3", and a non-numeric setting is returned
        /// unchanged. When Ppd is null the result is "".
        /// </summary>
        internal string CommPort
        {
            get
            {
                if (Ppd == null)
                {
                    return "";
                }

                int commPortInt;
                string retValue;

                if (int.TryParse(Ppd.MyDeviceSettings.CommPort, out commPortInt))
                {
                    try
                    {
                        retValue = "COM" + commPortInt;
                    }
                    catch (Exception)
                    {
                        retValue = "";
                    }
                }
                else
                {
                    try
                    {
                        retValue = Ppd.MyDeviceSettings.CommPort;
                    }
                    catch (Exception)
                    {
                        retValue = "";
                    }
                }
                return retValue;
            }
        }

        internal PinPadBaseClass Ppd { get; set; }
        internal string UiTitle { get; set; }
        internal string OriginalDeviceName { get; set; }
        /// <summary>
        /// Requires Ppd to be set. It is true only when the device supports both the CountryUs and
        /// Emv features.
        /// </summary>
        internal bool IsUsEmvDevice => Ppd.SupportsFeature(Features.CountryUs) && Ppd.SupportsFeature(Features.Emv);
        internal ModelDeviceSlideShowSetup SlideShowSetup { get; set; }
        internal ModelDeviceUpdate DeviceUpdate { get; set; }
        internal ModelDeviceLoadForms LoadForms { get; set; }
        internal ModelDeviceUpdateSchedule DeviceUpdateSchedule { get; set; }

        // Constructor
        internal ModelDeviceSetup()
        {
            Devices = new Dictionary<string, PinPadBaseClass>();
            // CommPorts starts with one entry mapping "" to "", so adding the key "" again with
            // Add throws ArgumentException.
            CommPorts = new Dictionary<string, string>() { { "", "" } };
            CommTypes = new Dictionary<string, string>();
        }

        internal IntPtr Handle { get; set; }
    }
}
