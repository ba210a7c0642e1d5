using Common.Utilities.Logging;

namespace LansaTia.PhoneHomeService
{
    /// <summary>
    /// Sends the token set request to the phone home service.
    /// </summary>
    internal interface IRcmPhoneHomeRequestData
    {
        ILogger Logger { set; }

        string SendKeySetRequestToPhoneHomeServer();
    }
}
