/*
 * Five values for the card data on offer: no track, track 1, track 2, both tracks, or chip.
 */
namespace VelraLio.Transactions.Helper
{
    internal enum XWebTrackCapabilities
    {
        NONE,
        TRACK1,
        TRACK2,
        BOTH,
        CHIP
    }
}
