/*
 * Holds card brand display names as string constants in a static class with no access modifier,
 * which makes it internal to its assembly. There are two sets, a general one and one prefixed with
 * CONCORD. Some brands are spelled differently in the two sets, such as "American Express" and
 * "AmericanExpress", or "Diners Club" and "Diners", so testing a name from one set against the
 * other set's constant fails for those brands.
 */
namespace Common.Data.Models.Reports
{
    static class CCNames
    {
        /// <summary>
        /// Only the general set has this fallback, which a lookup can use when no brand matches.
        /// </summary>
        public const string CCNAME_UNKNOWN = "Unknown";

        public const string CCNAME_MASTERCARD = "MasterCard";
        public const string CCNAME_VISA = "VISA";
        public const string CCNAME_AMERICANEXPRESS = "American Express";
        public const string CCNAME_DINERS = "Diners Club";
        public const string CCNAME_DISCOVER = "Discover";
        public const string CCNAME_JCB = "JCB";
        public const string CCNAME_DEBIT = "Debit";
        public const string CCNAME_SEARS = "Sears";

        public const string CCNAME_FLEETONE = "Fleet One";
        public const string CCNAME_FLEETWIDE = "Fleetwide";
        public const string CCNAME_FUELMAN = "Fuelman";
        public const string CCNAME_VOYAGER = "Voyager";
        public const string CCNAME_WEX = "Wright Express";
        public const string CCNAME_MASTERCARDFLEET = "MasterCard Fleet";
        public const string CCNAME_VISAFLEET = "Visa Fleet";
        public const string CCNAME_PAYPAL = "PayPal";

        // Concord
        public const string CONCORD_CCNAME_VISA = "VISA";

        public const string CONCORD_CCNAME_MASTERCARD = "MasterCard";
        public const string CONCORD_CCNAME_AMERICANEXPRESS = "AmericanExpress";
        public const string CONCORD_CCNAME_DISCOVER = "Discover";
        public const string CONCORD_CCNAME_DINERS = "Diners";
        public const string CONCORD_CCNAME_JCB = "JCB";
        public const string CONCORD_CCNAME_DEBIT = "Debit";
        public const string CONCORD_CCNAME_PAYPAL = "PayPal";
    }
}
