/*
 * Builds the Canadian EMV key retrieval request in CAD. It sends a limited header plus the
 * terminal's PIN, track and POS-type capabilities. No amount or card data is included, and
 * validation is inherited unchanged.
 */
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
    public class KeyRetrievalCa : TransactionBase
    {
        public KeyRetrievalCa()
        {
            TranType = XWebTranType.EmvCAKeyRetrievalTransaction;
            Country = Countries.Canada;
            Currency = Currencies.CAD;
        }

        internal override string GetRequest()
        {
            var request = string.Empty;
            // Uses the limited header instead of the full one used by card transactions.
            request += GetHeader(XWebHeaderType.Limited);
            request += TransactionHelper.GetParamValue(XWebRequestFields.PinCapabilities, TransactionUtility.BoolToXWebStr(PinCapable));
            request += TransactionHelper.GetParamValue(XWebRequestFields.TrackCapabilities, XWebTypeStrings.GetXWebTypeString(TrackCapabilities));
            request += TransactionHelper.GetParamValue(XWebRequestFields.POSType, PosType);
            return request;
        }

    }
}
