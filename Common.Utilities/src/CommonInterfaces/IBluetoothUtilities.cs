/*
 * Declares Bluetooth queries returning InTheHand BluetoothDeviceInfo arrays or lists, or
 * Models.BluetoothDevice lists filtered by a startsWith string, plus lookups between a device
 * address and its COM port.
 */
using System.Collections.Generic;
using InTheHand.Net.Sockets;

namespace Common.Utilities.CommonInterfaces
{
    public interface IBluetoothUtilities
    {
        BluetoothDeviceInfo[] GetAvaialableDevices(int maxDevices, bool authenticated, bool remembered, bool unknown,
            bool discoverableOnly);

        BluetoothDeviceInfo[] GetAllDevicesInRangeandDisoverable();

        List<BluetoothDeviceInfo> GetAllDevicesPairedandInRange();

        List<Models.BluetoothDevice> GetDevicesPairedInRangeandStartwith(string startsWith);

        List<Models.BluetoothDevice> GetBluetoothDevicesUsingWmi(string startsWith);

        string GetPortNumber(string deviceBluetoothAddress);

        string GetBluetoothAddressByPortNumber(string comPort);

        /// <summary>
        /// When called through this interface, comPort defaults to null.
        /// </summary>
        bool IsDeviceInRange(string deviceBluetoothAddress, string comPort = null);
    }
}
