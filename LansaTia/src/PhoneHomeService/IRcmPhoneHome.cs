using Common.Utilities.Logging;

namespace LansaTia.PhoneHomeService
{
    /// <summary>
    /// Phones home for a token set and merges it.
    /// </summary>
    internal interface IRcmPhoneHome
    {
        ILogger Logger { set; }

        bool PhoneHomeForKeySet();
    }
}
