using Common.Data.Utilities;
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
        string CleanParameter(string parameter);
        bool WriteKvp(string id, string value, ISimpleSqlite sql);
    }
}
