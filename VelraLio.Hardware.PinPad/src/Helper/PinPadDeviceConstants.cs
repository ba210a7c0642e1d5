/*
 * Fixed strings for the spec version and the gateway application name, version and password.
 */
namespace VelraLio.Hardware.PinPad.Helper
{
    internal static class PinPadDeviceConstants
    {
        public const string SpecVersionUs = "XWeb3.6";
        public const string EGWApplicationName = "VelraLio";
        public const string EGWApplicationVersion = "8.0R1";
        public const string EGWApplicationPassword = "YOUR_GATEWAY_APPLICATION_PASSWORD";
    }
}
