/*
 * Serves as the base for US EBT card transactions, setting US and USD. It adds US EBT elements,
 * the EBT type and a PIN data block to the inherited EBT request. GetRequest appends the base
 * fields, then UsEbtData's request when it is present, then EbtType's ToString text, then the PIN
 * block. Subclasses append their own fields after this. AuthApprovalCode and VoucherSerialNumber
 * are declared here, and the voucher clear subclass sends them.
 */
using System;
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.US
{
    public class EbtCardBasedTransactionUs : EbtCardBasedTransaction, IUsEbtTransaction
    {
        #region fields
        public string AuthApprovalCode = string.Empty;
        public string VoucherSerialNumber = string.Empty;
        public string PinDataBlock = string.Empty;
        #endregion

        public EbtCardBasedTransactionUs()
        {
            UsEbtData = new UsEbtElements();

            // Set Currency and Country
            Country = Countries.Us;
            Currency = Currencies.USD;
        }

        #region USEbt
        public UsEbtElements UsEbtData
        { get; set; }
        #endregion

        #region request

        internal override string GetRequest()
        {
            var fullRequest = string.Empty;

            // base
            fullRequest += base.GetRequest();

            // UsEbtElements
            if (UsEbtData != null)
            {
                fullRequest += UsEbtData.GetRequest();
            }

            // EBT Type
            fullRequest += TransactionHelper.GetParamValue(XWebRequestFields.EBTType, EbtType.ToString());

            // PinDataBlock
            fullRequest += TransactionHelper.GetParamValue(XWebRequestFields.PinDataBlock, PinDataBlock);

            return fullRequest;
        }
        
        internal override bool ValidateRequest(out string errorMsg)
        {
            // Check base
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }

            // Validate EbtElements
            if (UsEbtData == null || !UsEbtData.ValidateRequest(out errorMsg))
            {
                // This replaces any message from UsEbtData.ValidateRequest, so a null object and a
                // failed check report the same text.
                errorMsg = "No US Data";
                return false;
            }
            
            return true;
        }
        #endregion
    }
}
