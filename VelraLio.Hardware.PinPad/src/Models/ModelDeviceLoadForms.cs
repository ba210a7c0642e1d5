/*
 * Holds only the result code reported by the form-loading step.
 */
using VelraLio.Hardware.PinPad.Devices;

namespace VelraLio.Hardware.PinPad.Models
{
    internal class ModelDeviceLoadForms
    {
        // Properties
        public ResponseCodes FormResponse { get; set; }
    }
}
