using System;
using System.Text.RegularExpressions;
using Common.Utilities;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Logging;
using Common.Utilities.Auxiliary;
using Common.Data.Utilities.DeviceUpdateRequest;
using Common.Utilities.Security.Data;
using Common.Utilities.Check;
using VelraLio.Hardware.PinPad;
using VelraLio.Hardware.PinPad.Helper;
using VelraLio.Hardware.PinPad.Devices;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;
using VelraLio.Transactions.XWeb.Check;
using VelraLio.XpressLink2.Handlers.Common;
using VelraLio.XpressLink2.Helper;
using VelraLio.XpressLink2.UI.Interfaces;
using VelraLio.XpressLink2.Interfaces;

namespace VelraLio.XpressLink2.Handlers.Check
{
	// ReSharper disable once InconsistentNaming
	internal class CheckHandler : BaseHandler
	{
		#region Public Constructor

		public CheckHandler():base() {}

		public CheckHandler(IUiFactory uiFactory, IPinPadDevice2 pinPadInterface, IProcessor processor, IProcessHelper processHelper,
			IDeviceUpdateAppStarter deviceUpdateAppStarter, IUpdateRequestUtilities updateRequestUtilities, IProcessMonitor processMonitor)
			: base(uiFactory, pinPadInterface, processor, processHelper, deviceUpdateAppStarter, updateRequestUtilities,processMonitor) { }

		#endregion

		#region Public Methods

		/// <summary>
		/// performs a consolidated transaction (ie:does not require pin pad interaction)
		/// </summary>
		/// <param name="tranType">The type of consolidated transaction</param>
		/// <returns></returns>
		public override InternalTransactionResult ConsolidatedTransaction(TransactionTypes tranType)
		{
			try
			{
				CommonMethodEntry();
				
				PerformanceLogger.Logger.LogTimeStamp(TimingTags.IndividualTransactionStarted);
				PerformanceLogger.Logger.LogMessage("TransactionType " + tranType);

				// Both gateway identifiers must be present before any key retrieval or request
				// building is attempted.
				if (!XLParam.VerifyRequiredFields(null,"XWEBID", "XWEBTERMINALID"))
				{
					return InternalTransactionResult.Failure;
				}

				string rsaKeyModulus;
				// The RSA modulus is fetched before the transaction object is built, because the
				// sale, credit, verification and alias create requests carry it to encrypt account
				// data.
				if (!GetRsaKey(out rsaKeyModulus))
				{
					return InternalTransactionResult.Failure;
				}

				// GetCheckTransaction returns null for any type it does not handle, which ends the
				// transaction here as Fatal.
				TransactionBase tran = GetCheckTransaction(tranType, rsaKeyModulus);
				if (tran == null)
				{
					//error already set and reported
					return InternalTransactionResult.Failure;
				}

				// Base fields are assigned before the check-specific ones. No card data is passed
				// because check transactions do not use the pin pad.
				InternalTransactionResult result = AssignBaseFields(tran, null);
				if (result != InternalTransactionResult.Success)
				{
					//error already set and reported
					return result;
				}

				result = AssignCheckBasedFields(tran, tranType);
				if (result != InternalTransactionResult.Success)
				{
					//error already set and reported
					return result;
				}

				string xml;
				if (ProcessTransaction(tran, out xml))
				{
					string hostResponseCode = XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ProcessorResponse, xml);
					// Even when the gateway exchange succeeded, the processor code decides the
					// outcome, so a host decline is reported separately from a transport or
					// gateway error.
					if (CheckResponseIsFailure(hostResponseCode))
					{
						SetDeclinedByHostResultFields(xml, null, false);
						return InternalTransactionResult.Failure;
					}

					SetApprovedResultFields(xml, null);
					return InternalTransactionResult.Success;
				}
				// This is reached when ProcessTransaction returns false, so xml may hold whatever
				// error response came back rather than an approval.
				SetErrorResults(xml, null, false, true);
				return InternalTransactionResult.Failure;
			}
			catch (Exception ex)
			{
				const string errorMessage = "Error Processing Check Transaction";
				EventLogger.Log.LogMessage(errorMessage);
				EventLogger.Log.LogException(ex, false);
				LibraryManager.Results.ReportGeneralError(errorMessage);
				return InternalTransactionResult.Failure;
			}
			finally
			{
				// This timestamp is logged on every exit path, including early returns and
				// exceptions, so it always pairs with the start timestamp.
				PerformanceLogger.Logger.LogTimeStamp(TimingTags.IndividualTransactionEnded);
			}
			
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Determines whether the host response code of a Check transaction indicates a failure
		/// </summary>
		/// <param name="hostResponseCode"></param>
		/// <returns></returns>
		private bool CheckResponseIsFailure(string hostResponseCode)
		{
			//All 8## and 9## response codes and the ACCEL Check specific 0## response codes should result in failure
			return Regex.IsMatch(hostResponseCode, "^(8|9)[0-9]{2}$") ||
				   hostResponseCode == "013" || hostResponseCode == "015" || hostResponseCode == "016" || hostResponseCode == "017" ||
				   hostResponseCode == "018" || hostResponseCode == "019" || hostResponseCode == "020" || hostResponseCode == "021" ||
				   hostResponseCode == "022";
		}

		/// <summary>
		/// Fills in the common transaction fields of any consolidated transaction type
		/// </summary>
		/// <param name="tran"></param>
		/// <param name="cardData"></param>
		/// <returns></returns>
		protected override InternalTransactionResult AssignBaseFields(TransactionBase tran, SecureCardData cardData)
		{
			AssignValueIfExists(ref tran.ClientTitle, "CLIENTTITLE");
			AssignValueIfExists(ref tran.SuppressUi, "SUPPRESSUI");
			AssignValueIfExists(ref tran.SuppressUiPrompts, "SUPPRESSUIPROMPTS");
			AssignValueIfExists(ref tran.CustomUrl, "CLIENT_CUSTOMURL");
			AssignValueIfExists(ref tran.XWebId, "XWEBID");
			//if the parameters contain XWEBAUTHKEY then the value is set if not then the OTK is set
			if(LibraryManager.Parameters.ContainsKey("XWEBAUTHKEY"))
				AssignValueIfExists(ref tran.AuthKey, "XWEBAUTHKEY");
			else
				AssignValueIfExists(ref tran.Otk, "OTK");
			AssignValueIfExists(ref tran.TerminalId, "XWEBTERMINALID");

			string alias;
			LibraryManager.Parameters.TryGetValue("ALIAS", out alias);

			return InternalTransactionResult.Success;
		}

		/// <summary>
		/// Verifies the data and then assigns all CheckBasedTransaction-based fields based on the transaction type.
		/// </summary>
		/// <param name="tran"></param>
		/// <param name="tranType"></param>
		/// <returns></returns>
		private InternalTransactionResult AssignCheckBasedFields(TransactionBase tran, TransactionTypes tranType)
		{
			//Build AccountNumber and RoutingNumber SensitiveStrings
			SensitiveString accountNumber = null;
			// An account or routing number that is missing or whitespace stays null, so the alias
			// create, sale, credit and verification requests receive null rather than an empty
			// value.
			if (LibraryManager.Parameters.ContainsKey("ACCOUNTNUMBER") && !string.IsNullOrWhiteSpace(LibraryManager.Parameters["ACCOUNTNUMBER"]))
				accountNumber = new SensitiveString(LibraryManager.Parameters["ACCOUNTNUMBER"]);
			SensitiveString routingNumber = null;
			if (LibraryManager.Parameters.ContainsKey("ROUTINGNUMBER") && !string.IsNullOrWhiteSpace(LibraryManager.Parameters["ROUTINGNUMBER"]))
				routingNumber = new SensitiveString(LibraryManager.Parameters["ROUTINGNUMBER"]);

			CheckEntryClasses entryClass = CheckEntryClasses.POP;
			bool parseEntry = false;
			if (LibraryManager.Parameters.ContainsKey("ENTRYCLASS"))
			{
				// If ENTRYCLASS is present but blank, or names no CheckEntryClasses member (case
				// is ignored), the transaction is refused. If the key is absent, Point_of_Purchase
				// stays as the default but is never assigned, because parseEntry stays false.
				if (!string.IsNullOrWhiteSpace(LibraryManager.Parameters["ENTRYCLASS"]))
					parseEntry = Enum.TryParse(LibraryManager.Parameters["ENTRYCLASS"], true, out entryClass);
				if (!parseEntry)
				{
					EventLogger.Log.LogError("Invalid Entry Class");
					return InternalTransactionResult.Failure;
				}
			}

			//assign the transaction specific fields
			switch (tranType)
			{
				//These are checkaliascreate transactions
				case TransactionTypes.CheckAliasCreate:
					if (tran is CheckAliasCreate)
					{
						((CheckAliasCreate)tran).AccountNumber = accountNumber;
						((CheckAliasCreate)tran).RoutingNumber = routingNumber;
						AssignValueIfExists(ref ((CheckAliasCreate)tran).NameOnAccount, "NAMEONACCOUNT");
					}
					else return InternalTransactionResult.Failure;
					break;
				//These are checkaliasdelete transactions
				case TransactionTypes.CheckAliasDelete:
					if (tran is CheckAliasDelete)
					{
						AssignValueIfExists(ref ((CheckAliasDelete)tran).Alias, "ALIAS");
					}
					else return InternalTransactionResult.Failure;
					break;
				//These are checkaliaslookup transactions
				case TransactionTypes.CheckAliasLookup:
					if (tran is CheckAliasLookup)
					{
						AssignValueIfExists(ref ((CheckAliasLookup)tran).Alias, "ALIAS");
					}
					else return InternalTransactionResult.Failure;
					break;
				//These are the checksale, checkcredit and checkverification transactions, they are all related.
				case TransactionTypes.CheckSale:
				case TransactionTypes.CheckCredit:
				case TransactionTypes.CheckVerification:
					if (tran is CheckBasedTransaction)
					{
						if (parseEntry)
							((CheckBasedTransaction)tran).EntryClass = entryClass;
						((CheckBasedTransaction)tran).AccountNumber = accountNumber;
						((CheckBasedTransaction)tran).RoutingNumber = routingNumber;
						AssignValueIfExists(ref ((CheckBasedTransaction)tran).Alias, "ALIAS");
						AssignValueIfExists(ref ((CheckBasedTransaction)tran).CheckNumber, "CHECKNUMBER");
						AssignValueIfExists(ref ((CheckBasedTransaction)tran).MICR, "MICR");
						AssignValueIfExists(ref ((CheckBasedTransaction)tran).FrontImage, "CHECKFRONTIMAGE");
						AssignValueIfExists(ref ((CheckBasedTransaction)tran).RearImage, "CHECKREARIMAGE");
						AssignValueIfExists(ref ((CheckBasedTransaction)tran).Amount, "AMOUNT");
						AssignValueIfExists(ref ((CheckBasedTransaction)tran).NameOnAccount, "NAMEONACCOUNT");
						AssignValueIfExists(ref ((TransactionBase)tran).ReferenceOrderID, "REFERENCEORDERID");
						AssignValueIfExists(ref ((TransactionBase)tran).OrderID, "ORDERID");
						// These flags are only ever set to true here. When the parameter is absent
						// or false, whatever value the transaction object already holds is left in
						// place.
						if (LibraryManager.GetBooleanParameterValue("CHECKVERIFY"))
							((CheckBasedTransaction)tran).Verify = true;
						if (LibraryManager.GetBooleanParameterValue("CREATECHECKALIAS"))
							((CheckBasedTransaction)tran).CreateAlias = true;
					}
					else return InternalTransactionResult.Failure;
					break;
				// An unsupported type is only logged here and the method still returns Success. In
				// practice GetCheckTransaction has already returned null for such a type, so
				// ConsolidatedTransaction stops before reaching this point.
				default:
					EventLogger.Log.LogError("Invalid Transaction Type");
					break;
			}

			//if this is a checkverification then assign the dlNumber
			if (tranType == TransactionTypes.CheckVerification)
				AssignValueIfExists(ref ((CheckVerification)tran).DLNumber, "DLNUMBER");

			return InternalTransactionResult.Success;
		}

		/// <summary>
		/// Returns the proper consolidated transaction based on the TranType value
		/// </summary>
		/// <param name="tranType">The type of transaction requested.</param>
		/// <param name="rsaKeyModulus"> may be null, converted to empty byte array, key will be ignored. </param>
		/// <returns></returns>
		private TransactionBase GetCheckTransaction(TransactionTypes tranType, string rsaKeyModulus)
		{
			TransactionBase tran = null;
			switch (tranType)
			{
				case TransactionTypes.CheckAliasCreate:
					// Delete and lookup only reference an existing alias, so they are given no
					// modulus. Only requests that send account data receive one.
					tran = new CheckAliasCreate(Processor){Modulus = rsaKeyModulus};
					break;
				case TransactionTypes.CheckAliasDelete:
					tran = new CheckAliasDelete(Processor);
					break;
				case TransactionTypes.CheckAliasLookup:
					tran = new CheckAliasLookup(Processor);
					break;
				case TransactionTypes.CheckCredit:
					tran = new CheckCredit(Processor){Modulus = rsaKeyModulus};
					break;
				case TransactionTypes.CheckSale:
					tran = new CheckSale(Processor){Modulus = rsaKeyModulus};
					break;
				case TransactionTypes.CheckVerification:
					tran = new CheckVerification(Processor){Modulus = rsaKeyModulus};
					break;
				default:
					EventLogger.Log.LogError("Invalid Transaction Type");
					break;
			}
			return tran;
		}

		#endregion

		#region Device interaction and transaction building

		// Check transactions never read a card, and ConsolidatedTransaction above builds them itself.
		protected override ResponseCodes StartDeviceInteraction(DeviceParameters parameters, out SecureCardData cardData)
		{
			cardData = null;
			return ResponseCodes.NotSupportedByDevice;
		}

		protected override InternalTransactionResult GetTransaction(TransactionTypes tranType, SecureCardData cardData, out TransactionBase tran)
		{
			tran = null;
			return InternalTransactionResult.Failure;
		}

		#endregion
	}
}
