using Common.Utilities.Utilities;

namespace VelraLio.XpressLink2.UI
{
    /// <summary>
    /// Told when the device needs an update before it may read chip cards, so this transaction
    /// takes the card by swipe.
    /// </summary>
    internal static class EmvFallbackToSwiped
    {
        public static void DisplayFallbackMessage()
        {
            CrossPlatformUtilities.Utility.GenerateMessageBox(
                "The PIN Pad device needs an update before chip cards can be read.\n" +
                "Please swipe the card for this transaction.",
                "TelriLin EMV", CrossPlatformMessageBoxIcon.Warning);
        }
    }
}
