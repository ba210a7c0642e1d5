/*
 * Holds fixed text and counts for the EMV update prompts, and derives the encryption key from a
 * constant passphrase.
 */
using Common.Utilities.Utilities;

namespace VelraLio.XpressLink2.Helper
{
    internal class XlConstants
    {
        internal const string Xl2PassPhrase = "<XL2_PASSPHRASE>";

        internal const string EmvCompanyTitle = "PaymentsVendor";
        internal const string EmvApplicationTitle = "PaymentsVendor EMV";

        /// <summary>
        /// This piece ends with "postponed " and the next one starts with a space, so a count
        /// placed between them reads, for example, "may be postponed 3 more times."
        /// </summary>
        internal const string EmvSecurityUpdatePromptPiece1 =
            "A new EMV security file must be loaded into the EMV PIN Pad device.  The load process will take 1 to 2 " +
            "minutes to complete.\n\nThe security file may be manually loaded from the Device Configure/Setup screen." +
            "\n\nSelect 'Yes' to load the security file now.\nSelect 'No' to postpone for 6 hours. The load process " +
            "may be postponed ";

        internal const string EmvSecurityUpdatePromptPiece2 = " more times.";
        internal const int EmvFallbackNumberOfPrompts = 6;
        internal const int EmvFallbackNumberOfDaysToDelay = 28;
        internal const int EmvFallbackNumberOfHoursToDelay = 24;

        /// <summary>
        /// Returns the passphrase converted to a hex string by StringUtilities, so changing
        /// Xl2PassPhrase changes the key.
        /// </summary>
        internal static string ReturnXl2EncryptionKey()
        {
            return StringUtilities.ConvertStringToHexString(Xl2PassPhrase);
        }
    }
}
