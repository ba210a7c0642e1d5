/*
 * Adds US EBT PIN data and the EBT type to a card-based EBT transaction. It also holds the
 * approval code and voucher serial number that the voucher clear request sends. Validation here is
 * only the base validation, while subclasses check the US EBT data.
 */
namespace VelraLio.Transactions.XWeb.US
{
    using VelraLio.Transactions.Helper;
    using VelraLio.Transactions.XWeb.Common;
    using global::Common.Utilities.CommonInterfaces;

    /// <summary>
    /// US EBT Non EMV transaction
    /// </summary>
    internal class EbtCardBasedTransactionUs : EbtCardBasedTransaction,  IUsEbtTransaction
    {
        public UsEbtElements UsEbtData { get; set; }
        public string AuthApprovalCode = "";
        public string VoucherSerialNumber = "";

        public EbtCardBasedTransactionUs(IProcessor processor) : base(processor)
        {
            UsEbtData = new UsEbtElements();
            Country = Countries.Us;
            Currency = Currencies.USD;
        }

        /// <summary>
        /// Returns the full request message
        /// </summary>
        /// <returns></returns>
        internal override string GetRequest()
        {
            // A null base request counts as empty. The EBT type follows the US EBT block and is
            // sent as the enum's ToString name rather than through XWebTypeStrings.
            return (base.GetRequest() ?? "") + (UsEbtData.GetRequest() + TransactionHelper.GetParamValue(XWebRequestFields.EBTType, EbtType.ToString()));
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            return base.ValidateRequest(out errorMsg);
        }
    }
}
