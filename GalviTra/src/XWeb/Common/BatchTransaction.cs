/*
 * Builds batch requests from a full header plus the batch type (inquiry or settlement, set by
 * subclasses). It then appends a Client_Port value chosen from a registry setting.
 */
using Common.Utilities.Utilities;
using GalviTra.Helper;

namespace GalviTra.XWeb.Common
{
    public abstract class BatchTransaction : TransactionBase
    {
		public XWebBatchTransactionType BatchTransactionType;

	    protected BatchTransaction()
	    {
	    }

	    internal override string GetRequest()
	    {
		    var request = string.Empty;
			request += GetHeader(XWebHeaderType.Full);
			request += TransactionHelper.GetParamValue(XWebRequestFields.BatchTransactionType, XWebTypeStrings.GetXWebTypeString(BatchTransactionType));
			// The TestMode registry value picks the port: "Test" gives 28716, "Dev" gives 27716,
			// and "Production", a missing value or anything else gives 29716.
			var testMode = CrossPlatformUtilities.GetRegistryString(RegistryToUse.Default, @"Software\XLCloud", "TestMode");
			switch (testMode)
			{
			    case "Production":
			        request += TransactionHelper.GetParamValue("Client_Port", "29716");
			        break;
			    case "Test":
			        request += TransactionHelper.GetParamValue("Client_Port", "28716");
			        break;
			    case "Dev":
			        request += TransactionHelper.GetParamValue("Client_Port", "27716");
			        break;
			    default:
			        request += TransactionHelper.GetParamValue("Client_Port", "29716");
			        break;
			}
			return request;
	    }
    }
}
