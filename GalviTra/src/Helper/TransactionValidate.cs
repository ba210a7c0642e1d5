using Common.Utilities.Utilities;

namespace GalviTra.Helper
{
    public static class TransactionValidate
    {
        #region Friend Functions

        /// <summary>
        /// Determines whether [is valid amount] [the specified amount].
        /// </summary>
        /// <param name="amount">The amount.</param>
        /// <param name="allowZero">if set to <c>true</c> a zero amount is valid.</param>
        /// <returns><c>true</c> if [is valid amount] [the specified amount]; otherwise, <c>false</c>.</returns>
        internal static bool IsValidAmount(string amount, bool allowZero = false)
        {
            double _amount;

            // Null, empty or non-numeric text gives false, with parsing in the current culture.
            // Negatives never pass. Zero passes only with allowZero, so "0.00" is valid only when
            // allowZero is true.
            if (!string.IsNullOrEmpty(amount) && double.TryParse(amount, out _amount))
            {
                if (allowZero)
                {
                    return (_amount >= 0);
                }
                return (_amount > 0);
            }

            return false;
        }

        /// <summary>
        /// Determines whether [is card required] [the specified industry].
        /// </summary>
        /// <param name="industry">The industry.</param>
        /// <param name="recurring">if set to <c>true</c> [recurring].</param>
        /// <param name="alias">The alias.</param>
        /// <returns><c>true</c> if [is card required] [the specified industry]; otherwise, <c>false</c>.</returns>
        internal static bool IsCCPresent(XWebIndustry industry, bool recurring, string alias)
        {
            // The card counts as not present for e-commerce, MOTO, recurring payments, or when an
            // alias stands in for it. In every other case it is required.
            if (industry == XWebIndustry.ECOMMERCE || industry == XWebIndustry.MOTO || recurring || !string.IsNullOrEmpty(alias))
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
