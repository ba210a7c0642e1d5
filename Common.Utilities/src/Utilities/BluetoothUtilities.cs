/*
 * Finds Bluetooth devices and the serial COM ports tied to them. Radio queries use the InTheHand
 * discovery client, and port and name lookups use WMI and the registry. A serial port is matched
 * to a device by taking its PnP device ID, splitting it on '&', and reading the fifth field up to
 * its first underscore as the address. GetPortNumber and GetBluetoothAddressByPortNumber are
 * inverse lookups over the same WMI class. Name filters compare trimmed, upper-cased prefixes, and
 * GetDevicesPairedInRangeandStartwith fills each match's port through GetPortNumber.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Common.Utilities.Models;
using Microsoft.Win32;
using InTheHand.Net;
using InTheHand.Net.Sockets;
using System.Text.RegularExpressions;

namespace Common.Utilities.Utilities
{
    internal sealed class BluetoothUtilities : CommonInterfaces.IBluetoothUtilities
    {

        public BluetoothDeviceInfo[] GetAvaialableDevices(int maxDevices, bool authenticated, bool remembered, bool unknown, bool discoverableOnly)
        {
            // Each call creates its own client and passes the filters and device limit straight to
            // DiscoverDevices.
            BluetoothClient oClient = new BluetoothClient();
            BluetoothDeviceInfo[] oPeers = null;

            oPeers = oClient.DiscoverDevices(maxDevices, authenticated, remembered, unknown, discoverableOnly);
            return oPeers;
        }

        public BluetoothDeviceInfo[] GetAllDevicesInRangeandDisoverable()
        {
            var bluetoothClient = new BluetoothClient();
            return bluetoothClient.DiscoverDevicesInRange();
        }

        /// <summary>
        /// Returns a list of devices that are Paired, Not Authenticated, and In Range.
        /// </summary>
        /// <returns></returns>
        public List<BluetoothDeviceInfo> GetAllDevicesPairedandInRange()
        {
            // Keeps only the discovered devices that report Connected; the default DiscoverDevices
            // overload decides which devices are considered at all.
            var bluetoothClient = new BluetoothClient();
            var peers = bluetoothClient.DiscoverDevices();
            return peers.Where(i => i.Connected).ToList();
        }

        /// <summary>
        /// Returns a list of device addresses that are paired/not authenticated & in range.
        /// </summary>
        /// <param name="startsWith">They pair name to look for, ignores case.</param>
        /// <returns>List of Paired/Not Authenticated & In Range devices whos names start with the passed in device type.</returns>
        public List<BluetoothDevice> GetDevicesPairedInRangeandStartwith(string startsWith)
        {
            var oReturnList = new List<BluetoothDevice>();
            List<BluetoothDeviceInfo> lstDevices = GetAllDevicesPairedandInRange();
            foreach (BluetoothDeviceInfo device in lstDevices)
            {
                // Both sides are trimmed and upper-cased, so a prefix of " ab" matches a device
                // named "AB-100", and an empty prefix matches every device.
                if (device.DeviceName.Trim().ToUpper().StartsWith(startsWith.Trim().ToUpper()))
                {
                    // ComPort runs a WMI query for each matching device and is empty when no
                    // Bluetooth serial port carries this address.
                    BluetoothDevice objDevice = new BluetoothDevice()
                    {
                        DeviceName = device.DeviceName,
                        Authenticated = device.Authenticated,
                        Connected = device.Connected,
                        DeviceAddress = device.DeviceAddress.ToString(),
                        LastSeen = device.LastSeen,
                        LastUsed = device.LastUsed,
                        Remembered = device.Remembered,
                        ComPort = GetPortNumber(device.DeviceAddress.ToString())

                    };
                    oReturnList.Add(objDevice);
                }
            }
            return oReturnList;
        }

        public bool IsDeviceInRange(string deviceBluetoothAddress, string comPort = null)
        {
            // With no address, the COM port is mapped back to an address through WMI; with neither
            // an address nor a port, the device is reported as not in range.
            if (String.IsNullOrEmpty(deviceBluetoothAddress))
            {
                if (String.IsNullOrEmpty(comPort))
                    return false;

                deviceBluetoothAddress = GetBluetoothAddressByPortNumber(comPort);
            }

            try
            {
                // Service records are requested for a freshly generated GUID only to see whether
                // the query completes; the records are not used. Any exception, whether from
                // parsing the address or from the query, counts as out of range.
                var oRemoteDevice = new BluetoothDeviceInfo(BluetoothAddress.Parse(deviceBluetoothAddress));
                var records = oRemoteDevice.GetServiceRecords(System.Guid.NewGuid());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Looks for a particular bluetooth device and returns the com port number.
        /// </summary>
        /// <param name="deviceBluetoothAddress"></param>
        /// <returns></returns>
        public string GetPortNumber(string deviceBluetoothAddress)
        {

            // Scans every serial port that WMI reports; ports whose PnP ID lacks BTHENUM are
            // skipped.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_SerialPort");
            foreach (var port in searcher.Get())
            {
                var deviceId = port["PNPDeviceID"].ToString();
                if (!deviceId.Contains("BTHENUM"))
                    continue;

                var arrayDeviceId = deviceId.Split('&');
                var deviceAddress = arrayDeviceId[4].Split('_')[0];
                // The comparison is exact and case-sensitive, so the caller's address must have
                // the same form as the PnP ID field.
                if (deviceAddress != deviceBluetoothAddress)
                    continue;

                return port["DeviceID"].ToString();
            }
            // Returns an empty string, not null, when no port matches.
            return string.Empty;
        }
        /// <summary>
        /// Get the bluetooth address based on the com port used.
        /// </summary>
        /// <param name="comPort"></param>
        /// <returns></returns>
        public string GetBluetoothAddressByPortNumber(string comPort)
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_SerialPort");
            foreach (var port in searcher.Get())
            {
                var deviceId = port["PNPDeviceID"].ToString();
                if (!deviceId.Contains("BTHENUM"))
                    continue;

                var portId = port["DeviceID"].ToString();
                // Port names compare ignoring case, so "com5" finds "COM5".
                if (!String.Equals(portId, comPort, StringComparison.CurrentCultureIgnoreCase))
                    continue;

                var deviceAddress = deviceId.Split('&')[4].Split('_')[0];
                return deviceAddress;
            }
            return string.Empty;

        }

        /// <summary>
        /// Reads the Name value stored under the BTHPORT devices key for this address string;
        /// returns "" when the key or the value is missing or is not a byte array.
        /// </summary>
        private string GetBluetoothRegistryName(string deviceAddress)
        {
            string deviceName = "";
            string key = @"SYSTEM\CurrentControlSet\Services\BTHPORT\Parameters\Devices";
            string subkey = string.Format(@"{0}\{1}", key, deviceAddress);

            using (RegistryKey oKey = Registry.LocalMachine.OpenSubKey(subkey))
            {
                if (oKey != null)
                {
                    byte[] tempVal = oKey.GetValue("Name") as byte[];

                    if (tempVal != null)
                    {
                        // The raw bytes are decoded as ASCII and cut at the first NUL, which drops
                        // the terminator and any padding after it.
                        deviceName = System.Text.Encoding.ASCII.GetString(tempVal);

                        deviceName = deviceName.Split('\0')[0];
                    }
                }
            }
            return deviceName;
        }

        /// <summary>
        ///  This will get all the bluetooth devices using the native Windows calls.
        /// </summary>
        /// <returns></returns>
        public List<BluetoothDevice> GetBluetoothDevicesUsingWmi(string bluetoothDeviceType)
        { 

            //This pattern will get the COM port supplied by the device
            System.Text.RegularExpressions.Regex comPortPattern = new Regex("(COM\\d+)");

            List<BluetoothDevice> oReturnList = new List<BluetoothDevice>();

            // Only working devices (ConfigManagerErrorCode 0) whose caption marks them as a
            // standard serial-over-Bluetooth link are returned.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                @"SELECT Name, ClassGuid, DeviceId FROM Win32_PnPEntity
      WHERE ConfigManagerErrorCode = 0 and Caption like 'Standard Serial over Bluetooth link (COM%'");

            foreach (ManagementObject queryObj in searcher.Get())
            {
                string DeviceName = queryObj["Name"] as string;
                string ClassGuid = queryObj["ClassGuid"] as string;
                string DeviceID = queryObj["DeviceID"] as string;
                  
                if (ClassGuid != null && DeviceID != null) 
                {
                    string[] arrayDeviceId = DeviceID.Split('&');
                    // Device IDs with fewer than five '&' fields hold no address and are skipped.
                    if (arrayDeviceId.Length > 4)
                    {
                        string deviceAddress = arrayDeviceId[4].Split('_')[0];
                        // The COM port comes from the display name; for example, "... (COM7)"
                        // gives "COM7". ComPort stays empty when no COMn appears.
                        Match m = comPortPattern.Match(DeviceName);
                        string comPort = "";
                        if (m.Success)
                        {
                            comPort = m.Groups[1].ToString();
                        }
                        //Check to see if it as a device
                        if (Convert.ToUInt64(deviceAddress, 16) > 0)
                        {
                            // The name is read from the registry, not from WMI, and it must begin
                            // with bluetoothDeviceType after both are trimmed and upper-cased.
                            string sBluetoothDevicename = GetBluetoothRegistryName(deviceAddress);
                            if (sBluetoothDevicename.Trim().ToUpper().StartsWith(bluetoothDeviceType.Trim().ToUpper()))
                            {
                                oReturnList.Add(new BluetoothDevice() { DeviceName = sBluetoothDevicename, DeviceAddress = deviceAddress, ComPort = comPort });
                            }
                        }
                    }
                }
            }
            return oReturnList;
        }
    }   
}
