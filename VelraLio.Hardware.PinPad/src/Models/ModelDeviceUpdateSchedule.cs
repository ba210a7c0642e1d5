/*
 * Carries the result of the update scheduling form and the chosen device update time.
 */
using System;
using VelraLio.Hardware.PinPad.Devices;

namespace VelraLio.Hardware.PinPad.Models
{
    internal class ModelDeviceUpdateSchedule
    {
        // Properties
        public ResponseCodes FormResponse { get; set; }
        public DateTime ScheduledDeviceUpdateTime { get; set; }
    }
}
