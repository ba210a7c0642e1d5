/*
 * Holds the result codes as numeric text, not integers, so results are compared as strings.
 * Success is "0", the other codes run from "1" to "12", and then jump to "100" through "102" for
 * field and format errors.
 */
using System;

internal static class XLResultCode
{
    public const String Success = "0";
    public const String NotSupportedByDevice = "1";
    public const String CommError = "2";
    public const String Canceled = "3";
    public const String Fail = "4";
    public const String NoDeviceConfigured = "5";
    public const String DeviceNotConfigured = "6";
    public const String DeviceInitError = "7";
    public const String InvalidCardType = "8";
    public const String InvalidCcNumber = "9";
    public const String InvalidAmount = "10";
    public const String InvalidTrack2 = "11";
    public const String Declined = "12";
    public const String MissingRequiredField = "100";
    public const String ImproperDataFormat = "101";
    public const String InvalidRequestFormat = "102";
}
