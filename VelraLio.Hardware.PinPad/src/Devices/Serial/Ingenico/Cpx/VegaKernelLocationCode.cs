/*
 * Kernel locations numbered 0 to 2 by order; 255 means none.
 */
namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx
{
    enum VegaKernelLocationCode
    {
        EMV_KERNEL_LOCATION_NONE = 255,
        EMV_EXTERNAL_READER_KERNEL = 0,
        EMV_PC_KERNEL,
        EMV_INGENICO_KERNEL
    }
}
