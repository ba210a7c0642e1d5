using VelraLio.Hardware.PinPad.Devices;

namespace VelraLio.Hardware.PinPad.Helper
{
	/// <summary>
	/// These checks overlap, so one type can fall into several groups; for example, CreditPurchase
	/// is both a credit and a purchase transaction.
	/// </summary>
	internal class TransactionUtilities
	{
		/// <summary>
		/// Checks whether a given transaction is a simple credit transaction.
		/// </summary>
		/// <param name="transaction"></param>
		/// <returns></returns>
		public static bool IsCreditTransaction(TransactionTypes transaction)
		{
			// Alias create and update are treated as credit here, but alias delete and lookup are
			// not.
			switch (transaction)
			{
				case TransactionTypes.CreditPurchase:
				case TransactionTypes.CreditRefund:
				case TransactionTypes.CreditAuth:
				case TransactionTypes.CreditOfflineCapture:
				case TransactionTypes.CreditVoid:
				case TransactionTypes.CreditOnlineCapture:
				case TransactionTypes.CreditUpdate:
				case TransactionTypes.AliasCreateTransaction:
				case TransactionTypes.AliasUpdateTransaction:
					{
						return true;
					}
			}
			// Any value not listed, including the generic Sale, falls through to false.
			return false;
		}

		/// <summary>
		/// Checks whether a given transaction
		/// 	is based on a debit transaction
		/// </summary>
		/// <param name="transaction"></param>
		/// <returns></returns>
		public static bool IsDebitTransaction(TransactionTypes transaction)
		{
			switch (transaction)
			{
				case TransactionTypes.DebitPurchase:
				case TransactionTypes.DebitRefund:
				case TransactionTypes.DebitPurchaseCorrection:
				case TransactionTypes.DebitRefundCorrection:
				case TransactionTypes.DebitVoid:
				case TransactionTypes.DebitPurchaseVoid:
				case TransactionTypes.DebitRefundVoid:
					{
						return true;
					}
			}

			return false;
		}

		/// <summary>
		/// Checks whether a given transaction is an EBT sale, return or voucher clear.
		/// </summary>
		public static bool IsEbtTransaction(TransactionTypes transaction)
		{
			switch (transaction)
			{
				case TransactionTypes.EbtSale:
				case TransactionTypes.EbtReturn:
				case TransactionTypes.EbtVoucherClear:
					{
						return true;
					}
			}

			return false;
		}

		/// <summary>
		/// Checks whether a given transaction
		/// 	is of a purchase, authorization, capture or alias type.
		/// </summary>
		/// <param name="transaction"></param>
		/// <returns></returns>
		public static bool IsPurchaseTransaction(TransactionTypes transaction)
		{
			// Counts alias delete and lookup as purchases even though they are not counted as
			// credit.
			switch (transaction)
			{
				case TransactionTypes.DebitPurchase:
				case TransactionTypes.CreditPurchase:
				case TransactionTypes.CreditAuth:
				case TransactionTypes.CreditOfflineCapture:
				case TransactionTypes.CreditOnlineCapture:
				case TransactionTypes.AliasCreateTransaction:
				case TransactionTypes.Sale:
				case TransactionTypes.EbtSale:
				case TransactionTypes.AliasDeleteTransaction:
				case TransactionTypes.AliasUpdateTransaction:
				case TransactionTypes.AliasLookupTransaction:
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Checks whether a transaction is a void of some sort 
		/// </summary>
		/// <param name="transaction"></param>
		/// <returns></returns>
		public static bool IsVoidTransaction(TransactionTypes transaction)
		{
			// Only these three types count as voids. DebitVoid is counted as debit but not as a
			// void.
			switch (transaction)
			{
				case TransactionTypes.CreditVoid:
				case TransactionTypes.DebitPurchaseVoid:
				case TransactionTypes.DebitRefundVoid:
					{
						return true;
					}
			}

			return false;
		}

		/// <summary>
		/// Check whether a transaction is a refund of some sort
		/// </summary>
		/// <param name="transaction"></param>
		/// <returns></returns>
		public static bool IsReturnTransaction(TransactionTypes transaction)
		{
			switch (transaction)
			{
				case TransactionTypes.DebitRefund:
				case TransactionTypes.CreditRefund:
				case TransactionTypes.EbtReturn:
					{
						return true;
					}
			}

			return false;
		}
	}
}
