/*
 * Declares a contract for parsing boolean text and cleaning up its library.
 */
using Common.Utilities.Logging;
using VelraLio.Transactions.Helper;

namespace VelraLio.XpressLink2.Helper
{
    internal interface IBooleanParameterHelper
    {
        void CleanUpLibrary();
        /// <summary>
        /// Follows the Try pattern: the return value reports success, and the out parameter carries
        /// the parsed value.
        /// </summary>
        bool TryParseBool(string inputValue, out bool parsedValue);
    }
}
