/*
 * Extends the Canadian debit return with chip data in CAD. GetRequest appends the EMV elements
 * after the inherited return request. ValidateRequest keeps the base result and also rejects
 * missing or incomplete chip fields.
 */
using System.Text;
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
	public class DebitReturnEmvCa : DebitReturnCa, IEmvTransaction
	{
		public EmvDataElements EmvData { get; set; }

        public DebitReturnEmvCa()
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
			// A null EmvData or a failed chip-field check both give the same message.
			if (EmvData == null || !EmvData.ValidateChipTransactionFields())
			{
				errorMsg = "Missing EMV data";
				return false;
			}
			return true;
		}
	}
}
