/*
 * Bank account kinds; Unknown is -1, and default(BankAccountTypes) is 0, which names no member.
 */
namespace Common.Utilities.Security.Data
{
    public enum BankAccountTypes
    {
        Unknown = -1,
        Checking = 1,
        Savings = 2,
        Default = 3

    }
}
