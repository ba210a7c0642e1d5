/*
 * Declares an empty internal class with no members or behavior.
 */
namespace VelraLio.Transactions.Helper
{
    class TranData
    {
    }
}
