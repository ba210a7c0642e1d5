/*
 * Lookups keyed by method name and sequence, returning either response data or a ResponseCodes
 * value.
 */
namespace VelraLio.Hardware.PinPad.Devices.Virtual
{
    internal interface IVirtualDeviceResponseParser
    {
        string GetResponseDataForMethod(string MethodName, int sequence);
        ResponseCodes GetResponseCode(string MethodName, int sequence);
    }
}
