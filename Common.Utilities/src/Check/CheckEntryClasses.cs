/*
 * Lists ten entry class codes; with no explicit values they number 0 to 9 in declared order.
 */
namespace Common.Utilities.Check
{
    internal enum CheckEntryClasses
    {
        ARC,
        BOC,
        CCD,
        POP,
        PPD,
        TEL,
        WEB,
        NONE,
        EDT,
        IRC
    }
}
