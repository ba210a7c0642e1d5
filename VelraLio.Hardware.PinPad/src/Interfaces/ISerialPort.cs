/*
 * Wraps a serial port in just the members this code needs: open and close, state and data bits,
 * reading into a byte buffer, writing text or bytes, and a settable write timeout.
 */
namespace VelraLio.Hardware.PinPad.Interfaces
{
    internal interface ISerialPort
    {
        int BytesToRead
        {
            get;
        }

        bool IsOpen
        {
            get;
        }

        int DataBits
        {
            get;
        }

        void Open();

        void Close();

        int Read(byte[] buffer, int offset, int count);

        void Write(string text);

        void Write(byte[] buffer, int offset, int count);

        int WriteTimeout
        {
            get;
            set;
        }
    }
}
