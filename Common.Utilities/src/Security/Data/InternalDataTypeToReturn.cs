/*
 * Selects which card data field to return, from CcNumber at 0 to Track3 at 6.
 */
namespace Common.Utilities.Security.Data
{
    public enum InternalDataTypeToReturn
    {
        CcNumber,
        ExpMonth,
        ExpYear,
        TrackData,
        Track1,
        Track2,
        Track3

    }
}
