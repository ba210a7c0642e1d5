/*
 * Gets localized prompt text for a message code. The enum member's name is used as the resource
 * key, and the language is mapped to a culture before lookup.
 */
using System;
using System.Globalization;
using Common.Utilities.Security.Data;
using VelraLio.Hardware.PinPad.Resources;

namespace VelraLio.Hardware.PinPad.Helper
{
	public class MessageUtilities
	{
		public static string GetGenericMessage(Messages code)
		{
			// Uses English, which maps to the invariant culture.
			return GetGenericMessage(code, Languages.English);
		}

		public static string GetGenericMessage(Messages code, Languages language)
		{
			if (!Enum.IsDefined(typeof (Languages), language))
			{
				// A cast value outside the Languages enum is rejected before any lookup.
				throw new ArgumentOutOfRangeException();
			}

			CultureInfo cultureInfo;
			switch (language)
			{
				case Languages.English:
					// The empty name is the invariant culture, so the neutral resources are used.
					cultureInfo = new CultureInfo(string.Empty);
					break;
				case Languages.Spanish:
					// ResourceManager falls back to the neutral resources when a key is absent for
					// this culture.
					cultureInfo = new CultureInfo("es-MX");
					break;
				case Languages.French:
					cultureInfo = new CultureInfo("fr-CA");
					break;
				case Languages.Portugues:
					throw new NotImplementedException();					
				default:
					cultureInfo = new CultureInfo(string.Empty);
					break;
			}
			var result = string.Empty;
			// A code with no named member, such as 20 or any cast value outside the enum, gives
			// null and so an empty string.
			var name = Enum.GetName(typeof(Messages), code);
			if (name != null)
			{
				// A key missing from every resource set also gives an empty string, never null.
				result = Localization.ResourceManager.GetString(name, cultureInfo) ?? string.Empty;
			}
			return result;
		}

		/// <summary>
		/// Member names are resource keys, so renaming a member changes which string is found. The
		/// numbers are not used for lookup.
		/// </summary>
		public enum Messages
		{
			Unknown = -1,
			Purchase = 1,
			Refund = 2,
			BalanceInquiry = 3,
			PurchaseCorrection = 4,
			RefundCorrection = 5,
			PleaseWait = 6,
			ObtainCard = 7,
			AmountAvailable = 8,
			ReceiptNot = 9,
			Available = 10,
			SwipeCard = 11,
			NotCompleted = 12,
			TimedOut = 13,
			Cancelled = 14,
			TipAmount = 15,
			TotalAmount = 16,
			EnterPin = 17,
			SelectAccount = 18,
			ReenterPin = 19,
			CheckingOrSavings = 21,
			InvalidAccount = 22,
			PromptAddTip = 23,
			DoNot = 24,
			RemoveCard = 25,
			InsertOr = 26,
			Welcome = 27,
			UseChipReader = 28,
			InvalidExpiration = 29,
			ExpiredCard = 30,
			CardType = 31,
			TryAgain = 32,
			LastPinAttempt = 33,
			InvalidPin = 34,
			CardBlocked = 35,
			InsertCard = 36,
			Approved = 37,
			Declined = 38,
			CannotProcessContactlessTransactionComplete = 39,
			CannotProcessContactlessTransactionLine1 = 40,
			CannotProcessContactlessTransactionLine2 = 41,
			CannotProcessContactlessTransactionLine3 = 42,
			CannotProcessContactlessTransactionLine4 = 43,
			Processing = 44,
			PresentOneCardOnly = 45,
			PresentOneCardOnlyLine1 = 46,
			PresentOneCardOnlyLine2 = 47,
			PresentOneCardOnlyLine3 = 48,
			NotAccepted = 49,
			NotAcceptedLine1 = 50,
			NotAcceptedLine2 = 51,
			CardFailure = 52,
			CardFailureLine1 = 53,
			CardFailureLine2 = 54,
			NoCard = 55,
			Void = 56,
			TransactionCancelled = 57,
			MaxPinRetries = 58,
			TapError = 59,
			ChipError = 60,
			CardReadError = 61,
			ChipRequired = 62,
			EnterCardData = 63,
			Amount = 64,
			Correct = 65,
			Question = 66,
			Ready = 67,
			CashbackLimitExceeded = 68,
		}
	}
}
