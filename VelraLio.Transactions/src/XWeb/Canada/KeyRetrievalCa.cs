/*
 * Canadian EMV CA key retrieval request. The constructor fixes the type, country and currency, and
 * GetRequest appends PIN capability, track capability and POS type fields to a limited header.
 */
using Common.Data.Virtualization;
using Common.Utilities;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Logging;
using NORNEZA.XLCloud.Helper;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;
using VelraLio.XpressLink2.Helper;

namespace VelraLio.Transactions.XWeb.Canada
{
    internal class KeyRetrievalCa : TransactionBase
    {
        public KeyRetrievalCa(IProcessor processor)
            : base(processor)
        {
            TranType = XWebTranType.EmvCAKeyRetrievalTransaction;
            Country = Countries.Canada;
            Currency = Currencies.CAD;
        }

        internal override string GetRequest()
        {
            // PinCapable is always written as TRUE or FALSE. TrackCapabilities is sent as its
            // upper-cased name, and an empty PosType drops out of the request.
            string request =
                GetHeader(XWebHeaderType.Limited) +
                TransactionHelper.GetParamValue(XWebRequestFields.PinCapabilities, TransactionUtility.BoolToXWebStr(PinCapable)) +
                TransactionHelper.GetParamValue(XWebRequestFields.TrackCapabilities, XWebTypeStrings.GetXWebTypeString(TrackCapabilities)) +
                TransactionHelper.GetParamValue(XWebRequestFields.POSType, PosType);
            return request;
        }
    }
}
