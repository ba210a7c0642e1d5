using Common.Utilities.Logging;

namespace LansaTia.MeetInCloud
{
    /// <summary>
    /// Merges the KVP rows of a downloaded settings database into the local Settings.xdb.
    /// </summary>
    internal interface IRcmUpdateKeySets
    {
        ILogger Logger { set; }

        bool UpdateKeySet(string sourceFileName);
    }
}
