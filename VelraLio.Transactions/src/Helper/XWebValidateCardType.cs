/*
 * Card brands for validation; None comes last, so the default value is VISA.
 */
namespace VelraLio.Transactions.Helper
{
    internal enum XWebValidateCardType
    {
        VISA,
        MasterCard,
        Discover,
        AmericanExpress,
        DinersClub,
        JCB,
        None
    }
}
