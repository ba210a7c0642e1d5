using System;
using GalviTra.Properties;
using Common.Utilities.Utilities;

namespace GalviTra.Helper
{
    public static class TransactionUtility
    {
        /// <summary>
        /// Converts the bool to XWeb string.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>String.</returns>
        public static string BoolToXWebStr(bool value)
        {
            // Upper-case, matching the TRUE/FALSE entries in the XWebTypeStrings tables.
            return value ? "TRUE" : "FALSE";
        }
    }
}
