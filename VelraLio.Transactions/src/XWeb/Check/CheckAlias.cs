/*
 * Builds the request strings for three check alias operations: lookup, delete and create. Each
 * class sets its transaction type in its constructor, starts its request with the limited header
 * from TransactionBase and then appends its own fields. The create class also checks that the
 * account and routing numbers arrive as a pair. While the request is being built, it RSA-encrypts
 * them with Modulus into EncryptedData, so calling GetRequest can change that field.
 */
using System.Text;
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;

namespace VelraLio.Transactions.XWeb.Check
{
    /// <summary>
    /// Alias is added only when it is non-empty, and the class has no validation override. An empty
    /// Alias therefore passes base validation, and the request goes out with no Alias field.
    /// </summary>
    internal class CheckAliasLookup : TransactionBase
    {
        internal string Alias;

        public CheckAliasLookup(IProcessor processor)
            : base(processor)
        {
            TranType = XWebTranType.CheckAliasLookupTransaction;
        }

        internal override string GetRequest()
        {
            var sb = new StringBuilder();

            sb.Append(GetHeader(XWebHeaderType.Limited));

            if (!string.IsNullOrEmpty(Alias))
                sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.Alias, Alias));

            return sb.ToString();
        }
    }

    /// <summary>
    /// Has the same request shape as the lookup; only the transaction type differs, and the header
    /// turns that type into its transaction type field.
    /// </summary>
    internal class CheckAliasDelete : TransactionBase
    {
        internal string Alias;

        public CheckAliasDelete(IProcessor processor)
            : base(processor)
        {
            TranType = XWebTranType.CheckAliasDeleteTransaction;
        }

        internal override string GetRequest()
        {
            var sb = new StringBuilder();

            sb.Append(GetHeader(XWebHeaderType.Limited));

            if (!string.IsNullOrEmpty(Alias))
                sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.Alias, Alias));

            return sb.ToString();
        }
    }

    internal class CheckAliasCreate : TransactionBase
    {
        internal string Modulus;
        internal global::Common.Utilities.Security.Data.SensitiveString AccountNumber;
        internal global::Common.Utilities.Security.Data.SensitiveString RoutingNumber;
        /// <summary>
        /// Either the caller sets this to already-encrypted hex, or GetCheckData overwrites it
        /// whenever both AccountNumber and RoutingNumber are present.
        /// </summary>
        internal string EncryptedData;
        internal string NameOnAccount;

        #region Constructors
        public CheckAliasCreate(IProcessor processor)
            : base(processor)
        {
            TranType = XWebTranType.CheckAliasCreateTransaction;
        }
        #endregion

        internal override string GetRequest()
        {
            var sb = new StringBuilder();

            sb.Append(GetHeader(XWebHeaderType.Limited));

            sb.Append(GetCheckData());

            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.NameOnAccount, NameOnAccount));

            return sb.ToString();
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!base.ValidateRequest(out errorMsg))
                return false;

            // The two IsNullOrWhitespace results must match. If both numbers are given they are
            // encrypted; if both are absent, EncryptedData is relied on; one without the other is
            // rejected.
            if (global::Common.Utilities.Security.Data.SensitiveString.IsNullOrWhitespace(AccountNumber) != global::Common.Utilities.Security.Data.SensitiveString.IsNullOrWhitespace(RoutingNumber))
            {
                errorMsg = "AccountNumber and RoutingNumber must be included together";
                return false;
            }

            return true;
        }

        /// <summary>
        /// When both numbers are present, they are wrapped as AccountNumber and RoutingNumber
        /// elements and encrypted with Modulus. The hex result replaces EncryptedData, and a failed
        /// encryption throws instead of sending the numbers. Otherwise the existing EncryptedData
        /// is emitted as it stands.
        /// </summary>
        internal string GetCheckData()
        {
            if (!global::Common.Utilities.Security.Data.SensitiveString.IsNullOrWhitespace(AccountNumber) &&
                !global::Common.Utilities.Security.Data.SensitiveString.IsNullOrWhitespace(RoutingNumber))
            {
                var data = new StringBuilder();
                data.Append("<AccountNumber>");
                data.Append(AccountNumber);
                data.Append("</AccountNumber>");
                data.Append("<RoutingNumber>");
                data.Append(RoutingNumber);
                data.Append("</RoutingNumber>");

                if (global::Common.Utilities.Security.RsaEncryption.EncryptData(data.ToString(), Modulus, out string hexEncodedData))
                    EncryptedData = hexEncodedData;
                else
                    throw new System.Exception("Error Encrypting Check Data");
            }

            var request = new StringBuilder();
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EncryptedData, EncryptedData));
            return request.ToString();
        }
    }
}
