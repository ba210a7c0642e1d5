/*
 * Fourteen UI method codes, set explicitly from 0 to 13 in declaration order with no gaps.
 */
namespace VelraLio.Hardware.PinPad.UI
{
    enum Method
    {
        Init = 0,
        Hidden = 1,
        FormLoad = 2,
        ShowImage = 3,
        Refresh = 4,
        Signature = 5,
        UpdatePcSignature = 6,
        Swipe = 7,
        DebitPin = 8,
        DebitOrCredit = 9,
        YesNo = 10,
        PrinterDown = 11,
        Tip = 12,
        Fleet = 13
    }
}
