using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.Security.Data;
using VelraLio.Hardware.PinPad.Interfaces;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Rba
{
    /// <summary>
    /// Base for RBA EMV pads reached over a Bluetooth serial port. The subclass finds the port and
    /// records the device's Bluetooth address; a card read that times out is reported as
    /// OutOfRange when the device no longer answers at that address.
    /// </summary>
    internal abstract class RbaBluetooth : RbaEmv
    {
        /// <summary>
        /// The Bluetooth address of the connected device, set when its port is looked up. Empty
        /// until then, in which case the range check goes by the COM port.
        /// </summary>
        protected string DeviceBluetoothAddress { get; set; }

        protected RbaBluetooth(ISerialPort commPort, ICommonIo io)
            : base(commPort, io)
        {
        }

        protected RbaBluetooth(ISerialPort commPort)
            : base(commPort)
        {
        }

        protected override ResponseCodes WaitForCardReadResponse(out SensitiveString response, int timeout = 5000)
        {
            var result = base.WaitForCardReadResponse(out response, timeout);
            if (result == ResponseCodes.TimeOut && !Container.Get<IBluetoothUtilities>().IsDeviceInRange(DeviceBluetoothAddress, PortName))
            {
                return ResponseCodes.OutOfRange;
            }
            return result;
        }
    }
}
