namespace VelraLio.Transactions.Helper
{
    internal static class TransactionValidate
    {
        internal static bool IsValidAmount(string amount, bool allowZero = false)
        {
            double value;

            // Parsed with the invariant culture, as requests write amounts; zero passes only when
            // allowZero is set, and negatives always fail.
            if (string.IsNullOrEmpty(amount) || !double.TryParse(amount, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out value))
                return false;

            return allowZero ? value >= 0 : value > 0;
        }

        /// <summary>
        /// Card counts as present only for non-ecommerce, non-MOTO, non-recurring sales without an
        /// alias.
        /// </summary>
        internal static bool IsCCPresent(XWebIndustry industry, bool recurring, string alias)
        {
            return industry != XWebIndustry.ECOMMERCE &&
                   industry != XWebIndustry.MOTO &&
                   recurring == false &&
                   string.IsNullOrEmpty(alias);
        }

    }
}
