/*
 * Plain data holder for one Bluetooth device: its address and name, the Authenticated, Connected
 * and Remembered flags, last seen and last used times, and COM port.
 */
using System;

namespace Common.Utilities.Models
{
    public class BluetoothDevice
    {
        public bool Authenticated { get; set; }
        public bool Connected { get; set; }
        public string DeviceAddress { get; set; }
        public string DeviceName { get; set; }
        public DateTime LastSeen { get; set; }
        public DateTime LastUsed { get; set; }
        public bool Remembered { get; set; }
        public string ComPort { get; set; }
    }
}
