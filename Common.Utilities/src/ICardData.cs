/*
 * Declares a COM-visible card data object. CardDataInit takes a SecurityModel and a password, and
 * ParseTrackData turns a swipe string into a CardDataParseResult. Read-only properties expose
 * account, expiry, track and validity values; DoMod10Check and AccountToValidate are the only
 * settable members.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Common.Utilities.Models;
using Common.Utilities.Helper;

namespace Common.Utilities
{
    /// <summary>
    /// A dual interface is reached through both IDispatch and a vtable. Reordering or inserting
    /// members therefore breaks COM clients compiled against it.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICardData
    {
        
        bool CardDataInit(SecurityModel model, string pw);
        Security.Data.CardData.CardDataParseResult ParseTrackData(string swipe, bool ignoreErrorTracks);
       
        string Account { get; }
        string AccountTypeName { get; }
        string CVV { get; }
        string EncryptedDeviceTrackData { get; }
        string ExpirationMonth { get; }
        string ExpirationYear { get; }
        string Language { get; }
        string Name { get; }
        string ServiceCode { get; }
        string TrackData { get; }
        string Track1 { get; }
        string Track2 { get; }
        bool DoMod10Check { get; set; }
        string AccountToValidate { get; set; }
        bool IsValidAccountNumber { get; }
        bool IsValidGiftAccount { get; }
        bool IsValidMaskedAccountNumber { get; }
    }
}
