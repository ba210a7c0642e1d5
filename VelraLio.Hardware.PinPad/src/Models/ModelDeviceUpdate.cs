/*
 * Tracks one device update download: the form result, the progress, cancel and error flags, any
 * exception raised, and the source URI with its destination folder and file.
 */
using System;
using VelraLio.Hardware.PinPad.Devices;

namespace VelraLio.Hardware.PinPad.Models
{
    internal class ModelDeviceUpdate
    {
        // Properties
        public ResponseCodes FormResponse { get; set; }
        public bool DownloadInProgress { get; set; }
        public bool DownloadCanceled { get; set; }
        public bool DownloadError { get; set; }
        public Exception DownloadException { get; set; }
        public string SourceUri { get; set; }
        public string DestinationFolder { get; set; }
        public string DestinationFile { get; set; }
    }
}
