/*
 * Turns a boolean into the uppercase TRUE or FALSE text written in request fields.
 */
namespace VelraLio.Transactions.Helper
{
    internal static class TransactionUtility
    {
        public static string BoolToXWebStr(bool value)
        {
            if (value)
                return "TRUE";
            else
                return "FALSE";
        }
    }
}
