/*
 * XML-bound model of the update path document. Each device entry carries a minimum firmware
 * version and a list of firmware packages, and DeviceUpdateHelper reads them to find and place the
 * latest firmware.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.Utilities.Utilities;

namespace VelraLio.Hardware.PinPad.Helper
{
    public class DeviceUpdatePath
    {
        #region StaticProperties

        private const String SubFolder = "XpressLink2\\PinPadDevice\\";
        private const String XmlFileName = "UpdatePath.xml";

        internal static String GetFileName()
        {
            // The subfolder is written with backslashes and converted to the platform separator
            // before combining.
            return Path.Combine(CrossPlatformUtilities.GetCommonApplicationFolder(), SubFolder.Replace('\\', Path.DirectorySeparatorChar), XmlFileName);
        }
        #endregion

        /// <summary>
        /// Looked up by DeviceName; the helper uses the first matching entry.
        /// </summary>
        public List<DeviceUpdateModel> UpdatePathList { get; set; }

        public class DeviceUpdateModel
        {
            public string DeviceName { get; set; }
            public string FirmwareType { get; set; }
            public string MinimumFirmwareVersion { get; set; }
            public List<DeviceFirmwareModel> SupportedFirmwareList { get; set; }
        }

        public class DeviceFirmwareModel
        {
            private string _destinationFolder;
            private string _pathToDeviceFirmware;

            /// <summary>
            /// Compared part by part as dot-separated numbers when choosing the latest entry.
            /// </summary>
            public string Version { get; set; }
            public string SourceUrl { get; set; }
            //This is the zip file hash
            public string Crc32Hash { get; set; }
            /// <summary>
            /// Hash of the firmware itself, returned by GetDeviceCrc32Hash, kept apart from the
            /// archive hash above.
            /// </summary>
            public string FirmwareCrc32Hash { get; set; }
            /// <summary>
            /// Relative folder under the common PIN pad device folder; it holds the archive and is
            /// deleted and refilled on extraction.
            /// </summary>
            public string DestinationFolder
            {
                get { return _destinationFolder; }
                set { _destinationFolder = value; }
            }
            public string FileName { get; set; }
            /// <summary>
            /// Path of the firmware relative to DestinationFolder after the archive has been
            /// extracted.
            /// </summary>
            public string PathToDeviceFirmware
            {
                get { return _pathToDeviceFirmware; }
                set { _pathToDeviceFirmware = value; }
            }
        }
    }
}
