/*
 * Adds chip data to the Canadian debit sale. GetRequest appends the EMV elements after the sale
 * request, including tip and cash back. ValidateRequest adds a chip-field check after the sale
 * checks.
 */
using System.Text;
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
    public class DebitSaleEmvCa : DebitSaleCa, IEmvTransaction
    {
        public EmvDataElements EmvData { get; set; }
        public DebitSaleEmvCa()
        {
            EmvData = new EmvDataElements();
            Country = Countries.Canada;
            Currency = Currencies.CAD;
        }

        internal override string GetRequest()
		{
			var sb = new StringBuilder();
			sb.Append(base.GetRequest());
			if (EmvData != null)
			{
				sb.Append(EmvData.GetFullRequest());
			}
			return sb.ToString();
		}

		internal override bool ValidateRequest(out string errorMsg)
		{
			if (!base.ValidateRequest(out errorMsg))
			{
				return false;
			}
			// Runs only after the base amounts are valid, so an invalid tip is reported first.
			if (EmvData == null || !EmvData.ValidateChipTransactionFields())
			{
				errorMsg = "Missing EMV data";
				return false;
			}
			return true;
		}
    }
}
