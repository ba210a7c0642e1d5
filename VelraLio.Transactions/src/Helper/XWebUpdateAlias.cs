/*
 * Two-way choice on updating an alias; UpdateAlias is the default value.
 */
namespace VelraLio.Transactions.Helper
{
    internal enum XWebUpdateAlias
    {
        UpdateAlias,
        DoNotUpdateAlias
    }
}
