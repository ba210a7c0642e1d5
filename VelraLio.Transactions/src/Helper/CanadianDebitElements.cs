using System;
using System.Text;
using System.Text.RegularExpressions;
using Common.Utilities.Logging;
using NORNEZA.XLCloud.Helper;

namespace VelraLio.Transactions.Helper
{
    /// <summary>
    /// Canadian Debit Elements
    /// </summary>
    internal class CanadianDebitElements
    {
        #region Fields

        /// <summary>
        /// Canadian Debit Account Type -- (Checking, Savings)
        /// </summary>
        public XWebDebitAccountType BankAccountType;

        /// <summary>
        /// Certification Id -- String
        /// </summary>
        public string CertificationId;

        /// <summary>
        /// Message Authentication Code -- String
        /// </summary>
        public string MessageAuthenticationCode;

        /// <summary>
        /// POS Sequence Number -- String
        /// </summary>
        public string POSSequenceNumber;

        /// <summary>
        /// This is used for CertificationId==XL2.RBA.7C.1 which 
        /// prohibit from sending MAC data.
        /// </summary>
        private const string NonMACingCertId = "XL2.RBA.7C.1";
        #endregion

        #region Constructors

        /// <summary>
        /// User supplied constructor.
        /// </summary>
        /// <param name="certificationId">Certification Id</param>
        public CanadianDebitElements(string certificationId)
        {
            CertificationId = certificationId;
            MessageAuthenticationCode = "";
            POSSequenceNumber = "";
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public CanadianDebitElements()
        {
            MessageAuthenticationCode = "";
            POSSequenceNumber = "";
        }

        #endregion

        /// <summary>
        /// Get Request -- Create the XWeb Request String for the Canadian Debit elements.
        /// </summary>
        /// <returns>String</returns>
        public string GetRequest()
        {
            var request = new StringBuilder();
            // Any account type other than Checking or Savings, including the enum default, is sent
            // as DEFAULT.
            switch (BankAccountType)
            {
                case XWebDebitAccountType.Checking:
                    request.Append(TransactionHelper.GetParamValue(XWebRequestFields.BankAccountType, "CHECKING"));
                    break;

                case XWebDebitAccountType.Savings:
                    request.Append(TransactionHelper.GetParamValue(XWebRequestFields.BankAccountType, "SAVINGS"));
                    break;

                default:
                    request.Append(TransactionHelper.GetParamValue(XWebRequestFields.BankAccountType, "DEFAULT"));
                    break;
            }
            // Blank MAC or sequence values produce no field at all, because GetParamValue drops
            // blank values.
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.MessageAuthenticationCode, MessageAuthenticationCode));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.POSSequenceNumber, POSSequenceNumber));
            return request.ToString();
        }

        /// <summary>
        /// Validate Request -- Validates the fields.
        /// </summary>
        /// <param name="errorMsg">string</param>
        /// <returns>boolean</returns>
        public bool ValidateRequest(out string errorMsg)
        {
            errorMsg = "";
            // Only this one certification id skips the MAC checks; a null id is still checked.
            if (CertificationId != NonMACingCertId)
            {
                if (string.IsNullOrWhiteSpace(MessageAuthenticationCode))
                {
                    errorMsg = "Missing MAC";
                    return false;
                }

                // Needs exactly 8 characters from 0-9 and A-F; the pipe inside the class is also
                // accepted, and lowercase hex fails.
                if (!Regex.IsMatch(MessageAuthenticationCode, @"^[0-9|A-F]{8}$"))
                {
                    errorMsg = "Invalid MAC";
                    return false;
                }
            }

            if (string.IsNullOrWhiteSpace(POSSequenceNumber))
            {
                errorMsg = "Missing POSSequenceNumber";
                return false;
            }

            int sequence;
            // Must parse as a non-negative Int32, so "0" passes and "-1" or "12a" fail.
            if (!int.TryParse(POSSequenceNumber, out sequence) || sequence < 0)
            {
                errorMsg = "Invalid POSSequenceNumber";
                return false;
            }

            return true;
        }
    }
}
