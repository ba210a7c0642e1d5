/*
 * One gateway key download that returns a bool, with message passed by ref.
 */
namespace VelraLio.Hardware.PinPad.Interfaces
{
    internal interface ICaKeyUpdator
    {
        bool DownloadKeyFromGateway(ref string message, bool silent = false);
    }
}
