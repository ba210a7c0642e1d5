// Stand-in for the 32feet.NET (InTheHand.Net) Bluetooth library, which is not served here and
// needs a Bluetooth radio: it has no radio, so discovery finds no device and no device answers.
using System;
using System.Net.Sockets;

namespace InTheHand.Net
{
    public sealed class BluetoothAddress
    {
        private readonly ulong _address;

        private BluetoothAddress(ulong address)
        {
            _address = address;
        }

        /// <summary>Parses 12 hex digits, with or without ':' separators.</summary>
        public static BluetoothAddress Parse(string address)
        {
            return new BluetoothAddress(Convert.ToUInt64(address.Replace(":", ""), 16));
        }

        public override string ToString()
        {
            return _address.ToString("X12");
        }
    }
}

namespace InTheHand.Net.Sockets
{
    public class BluetoothDeviceInfo
    {
        public BluetoothDeviceInfo(BluetoothAddress address)
        {
            DeviceAddress = address;
            DeviceName = address.ToString();
        }

        public BluetoothAddress DeviceAddress { get; }
        public string DeviceName { get; set; }
        public bool Authenticated { get; set; }
        public bool Connected { get; set; }
        public bool Remembered { get; set; }
        public DateTime LastSeen { get; set; }
        public DateTime LastUsed { get; set; }

        /// <summary>No radio: the device can't be reached.</summary>
        public object[] GetServiceRecords(Guid service)
        {
            throw new SocketException((int)SocketError.HostUnreachable);
        }
    }

    public class BluetoothClient
    {
        public BluetoothDeviceInfo[] DiscoverDevices()
        {
            return new BluetoothDeviceInfo[0];
        }

        public BluetoothDeviceInfo[] DiscoverDevices(int maxDevices, bool authenticated, bool remembered, bool unknown, bool discoverableOnly)
        {
            return new BluetoothDeviceInfo[0];
        }

        public BluetoothDeviceInfo[] DiscoverDevicesInRange()
        {
            return new BluetoothDeviceInfo[0];
        }
    }
}
