using System.IO.Ports;

namespace VelraLio.Hardware.PinPad.Interfaces
{
    /// <summary>
    /// The serial port the RBA devices open: System.IO.Ports.SerialPort seen through ISerialPort,
    /// so tests can hand a device another port.
    /// </summary>
    internal class SerialPortExtension : SerialPort, ISerialPort
    {
        internal SerialPortExtension(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
            : base(portName, baudRate, parity, dataBits, stopBits)
        {
        }
    }
}
