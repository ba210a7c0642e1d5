/*
 * Builds a check sale: validation filters the entry class before the shared check rules run, and
 * the request appends verify, alias, entry class, account name and order ID after the shared check
 * fields.
 */
using System.Text;
using VelraLio.Transactions.XWeb.Common;
using VelraLio.Transactions.Helper;
using Common.Utilities.CommonInterfaces;

namespace VelraLio.Transactions.XWeb.Check
{
	class CheckSale : CheckBasedTransaction
	{
		public CheckSale(IProcessor processor) : base(processor)
		{
			TranType = XWebTranType.CheckSaleTransaction;
		}

		internal override bool ValidateRequest(out string errorMsg)
		{
			// CCD and NONE are refused for a sale. ARC, BOC, POP, TEL, EDT, IRC, PPD and WEB go on
			// to the base checks, and any other value fails.
			switch (EntryClass)
			{
				case global::Common.Utilities.Check.CheckEntryClasses.CCD:
				case global::Common.Utilities.Check.CheckEntryClasses.NONE:
					// The rejected class name is appended, so CCD yields "Invalid Entry Class For
					// Check Sale : CCD".
					errorMsg = "Invalid Entry Class For Check Sale : " + EntryClass;
					return false;
				case global::Common.Utilities.Check.CheckEntryClasses.ARC:
				case global::Common.Utilities.Check.CheckEntryClasses.BOC:
				case global::Common.Utilities.Check.CheckEntryClasses.POP:
				case global::Common.Utilities.Check.CheckEntryClasses.TEL:
				case global::Common.Utilities.Check.CheckEntryClasses.EDT:
				case global::Common.Utilities.Check.CheckEntryClasses.IRC:
				case global::Common.Utilities.Check.CheckEntryClasses.PPD:
				case global::Common.Utilities.Check.CheckEntryClasses.WEB:
					// Only accepted classes reach the base rules, so an entry-class error is
					// reported in place of any base error.
					return base.ValidateRequest(out errorMsg);
				default:
					errorMsg = "Unknown Entry Class";
					return false;
			}
		}

		internal override string GetRequest()
		{
			StringBuilder request = new StringBuilder();
			request.Append(base.GetRequest());
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.Verify, Verify));
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.CreateAlias, CreateAlias));
			// The enum member's name, from ToString, is sent as the entry class value.
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EntryClass, EntryClass.ToString()));
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.NameOnAccount, NameOnAccount));
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.OrderID, OrderID));

			return request.ToString();
		}
	}
}
