/*
 * Builds and checks the Canadian debit part of an xWeb request from three caller-set fields.
 * GetRequest turns the account type into CHECKING, SAVINGS or DEFAULT and appends the MAC and POS
 * sequence number through TransactionHelper.GetParamValue, which drops any empty value.
 * ValidateRequest returns at the first failure, and DebitCardBasedTransactionCa calls both
 * methods.
 */
using System.Text;
using System.Text.RegularExpressions;
using GalviTra.Properties;
using Common.Utilities.Utilities;

namespace GalviTra.Helper
{
    /// <summary>
    /// Canadian Debit specific settings
    /// </summary>
    public class CanadianDebitElements
    {
        /// <summary>
        /// value
        /// </summary>
        public XWebDebitAccountType BankAccountType;
        /// <summary>
        /// value
        /// </summary>
        public string MessageAuthenticationCode = string.Empty;
        /// <summary>
        /// value
        /// </summary>
        public string POSSequenceNumber = string.Empty;

        #region Functions

        /// <summary>
        /// Get the xWeb request strings 
        /// </summary>
        /// <returns></returns>
        public string GetRequest()
        {
            StringBuilder requestString = new StringBuilder();

            // Any account type other than Checking or Savings, including the enum's default value,
            // is sent as DEFAULT. An empty MAC or sequence number adds no parameter.
            if (BankAccountType == XWebDebitAccountType.Checking)
            {
                requestString.Append(TransactionHelper.GetParamValue(XWebRequestFields.BankAccountType, "CHECKING"));
            }
            else if (BankAccountType == XWebDebitAccountType.Savings)
            {
                requestString.Append(TransactionHelper.GetParamValue(XWebRequestFields.BankAccountType, "SAVINGS"));
            }
            else
            {
                requestString.Append(TransactionHelper.GetParamValue(XWebRequestFields.BankAccountType, "DEFAULT"));
            }

            requestString.Append(TransactionHelper.GetParamValue(XWebRequestFields.MessageAuthenticationCode, MessageAuthenticationCode));
            requestString.Append(TransactionHelper.GetParamValue(XWebRequestFields.POSSequenceNumber, POSSequenceNumber));

            return requestString.ToString();
        }

        /// <summary>
        /// Validates the debit request.
        /// </summary>
        /// <param name="errorMsg">The error MSG.</param>
        /// <returns><c>true</c> if valid, <c>false</c> otherwise.</returns>
        public bool ValidateRequest(out string errorMsg)
        {
            errorMsg = string.Empty;

            if (StringUtilities.IsNullOrWhitespace(MessageAuthenticationCode))
            {
                errorMsg = "Missing MAC";
                return false;
            }

            // The code must be exactly eight characters from the pattern's class, so DEADBEEF
            // passes while deadbeef and a seven-character code fail.
            if (!Regex.IsMatch(MessageAuthenticationCode, @"^[0-9|A-F]{8}$"))
            {
                errorMsg = "Invalid MAC";
                return false;
            }

            if (StringUtilities.IsNullOrWhitespace(POSSequenceNumber))
            {
                errorMsg = "Missing POSSequenceNumber";
                return false;
            }

            int _intPOSSequenceNumber;

            // TryParse rejects text such as 12a and anything beyond int.MaxValue, like 2147483648.
            // The check that follows rejects -1, while 0 passes.
            if (!int.TryParse(POSSequenceNumber, out _intPOSSequenceNumber) || _intPOSSequenceNumber < 0)
            {
                errorMsg = "Invalid POSSequenceNumber";
                return false;
            }

            return true;
        }

        #endregion
    }
}
