using VelraLio.Hardware.PinPad.Devices;

namespace VelraLio.Hardware.PinPad.Helper
{
    /// <summary>
    /// The control codes that frame RBA messages, as PinPadBaseClass defines them: STX opens a
    /// message, ETX closes it (the LRC follows), FS separates fields and GS groups within a field.
    /// </summary>
    internal static class ControlCodeUtilities
    {
        internal const char STX = PinPadBaseClass.STX;
        internal const char ETX = PinPadBaseClass.ETX;
        internal const char FS = PinPadBaseClass.FS;
        internal const char GS = PinPadBaseClass.GS;
    }
}
