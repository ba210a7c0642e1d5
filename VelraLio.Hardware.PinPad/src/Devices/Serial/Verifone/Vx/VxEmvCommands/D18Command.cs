/*
 * Builds the D18 command, which sets the terminal capabilities used below and above the floor
 * limit, and the floor limit itself. Initialize validates the three strings, starts a new
 * DataElements list and writes each value, left-padded with zeros, into its fixed-width array.
 */
using System.Collections.Generic;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Helper;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Verifone.Vx.VxEmvCommands
{
    class D18Command : BaseCommand
    {
        private readonly byte[] _belowFloorLimitTerminalCapabilities = new byte[6]; // 6        
        private readonly byte[] _aboveFloorLimitTerminalCapabilities = new byte[6]; // 6        
        /// <summary>
        /// Capability fields take six hex characters and the floor limit twelve digits.
        /// </summary>
        private readonly byte[] _floorLimit = new byte[12]; // 12               

        public D18Command()
        {

            Initialized = false;            
            Command = "D18";          
        }

        public bool Initialize(string belowFloorLimitTerminalCapabilities, string aboveFloorLimitTerminalCapabilities, string floorLimit)
        {
            Initialized = false;

            try
            {
                // validate inputs          
                if (!StringUtilities.ValidateFormat(belowFloorLimitTerminalCapabilities, true, "^[0-9|A-F]+$", 6) ||
                    !StringUtilities.ValidateFormat(aboveFloorLimitTerminalCapabilities, true, "^[0-9|A-F]+$", 6) ||
                    !StringUtilities.ValidateFormat(floorLimit, true, "^[0-9]+$", 1, 12))
                {
                    return false;
                }

                DataElements = new List<byte[]>();

                SetBelowFloorLimitCapabilities(belowFloorLimitTerminalCapabilities);
                DataElements.Add(_belowFloorLimitTerminalCapabilities);                
                SetAboveFloorLimitCapabilities(aboveFloorLimitTerminalCapabilities);
                DataElements.Add(_aboveFloorLimitTerminalCapabilities);
                SetFloorLimit(floorLimit);
                DataElements.Add(_floorLimit);

                Initialized = true;
                return true;
            }
            catch
            {
                // An exception returns false, leaving Initialized false.
                return false;
            }
        }
      
        /// <summary>
        /// Pads shorter capability strings with leading zeros to six characters, e.g. "E0B8"
        /// becomes "00E0B8".
        /// </summary>
        private void SetBelowFloorLimitCapabilities(string value)
        {
            Utility.SetStringValue(value.PadLeft(6, '0'), _belowFloorLimitTerminalCapabilities);
        }

        private void SetAboveFloorLimitCapabilities(string value)
        {
            Utility.SetStringValue(value.PadLeft(6, '0'), _aboveFloorLimitTerminalCapabilities);
        }

        /// <summary>
        /// Zero padding fills the twelve-character field, e.g. "5000" becomes "000000005000".
        /// </summary>
        private void SetFloorLimit(string value)
        {
            Utility.SetStringValue(value.PadLeft(12, '0'), _floorLimit);
        }
    }
}
