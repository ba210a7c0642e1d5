/*
 * Fills XWeb transaction objects from the handler's request parameters, read by name through
 * AssignValueIfExists. AssignCardBasedFields copies the shared fields, the card data, and the
 * credit and purchase extras; it returns Failure when a credit transaction carries a card that
 * ValidCardForLegacyCreditTransaction rejects. AssignTranSpecificFields adds what each follow-up
 * kind needs. ProcessFSALookup runs a BIN lookup at the gateway before an IIAS sale is marked as
 * one.
 */
using Common.Utilities.Security.Data;
using VelraLio.Hardware.PinPad.Devices;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb;
using VelraLio.Transactions.XWeb.Common;
using VelraLio.Transactions.XWeb.OfflineHealthAudit;
using VelraLio.Transactions.XWeb.US;
using VelraLio.XpressLink2.Helper;

namespace VelraLio.XpressLink2.Handlers.Common
{
    /// <summary>
    /// The request fields every card-based transaction takes from the parameters, the fields of
    /// each transaction kind, and the FSA card lookup of US credit sales. The country handlers
    /// add their own fields after these.
    /// </summary>
    internal abstract partial class BaseHandler
    {
        /// <summary>
        /// On the legacy card failure the common and receipt fields are already set on tran, but
        /// none of the card data is.
        /// </summary>
        protected internal virtual InternalTransactionResult AssignCardBasedFields(CardBasedTransaction tran, SecureCardData cardData)
        {
            AssignValueIfExists(ref tran.Amount, "AMOUNT");
            AssignValueIfExists(ref tran.InvoiceNumber, "INVOICENO");
            AssignValueIfExists(ref tran.DeviceEncryptedData, "DEVICEENCRYPTEDDATA");
            AssignValueIfExists(ref tran.ReceiptClerk, "CLERK");
            AssignValueIfExists(ref tran.ReceiptHeader, "RECEIPTHEADER");
            AssignValueIfExists(ref tran.ReceiptMerchantName, "RECEIPTSTORENAME");
            AssignValueIfExists(ref tran.ReceiptAddress, "RECEIPTADDRESS");
            AssignValueIfExists(ref tran.ReceiptPhone, "RECEIPTPHONE");
            AssignValueIfExists(ref tran.ReceiptLineItems, "RECEIPTLINEITEMS");
            AssignValueIfExists(ref tran.ReceiptCopyLabel, "RECEIPTCOPYLABEL");
            AssignValueIfExists(ref tran.ReceiptFooter, "RECEIPTFOOTER");
            AssignValueIfExists(ref tran.ReceiptPolicy, "RECEIPTPOLICY");
            AssignValueIfExists(ref tran.ReceiptCardholderName, "RECEIPTCARDHOLDERNAME");
            // Read here for every card-based kind; among the follow-up kinds, only
            // CreditOnlineCapture sets DuplicateMode again, in AssignTranSpecificFields.
            tran.DuplicateMode = GetDuplictateMode();
            tran.APIVersion = GetAPIVersion();

            // With no card data, the encrypted data, presence, form factor and fallback fields
            // keep whatever the object already holds, and the debit card check is skipped.
            if (cardData != null)
            {
                // A Canadian debit card read on a legacy device must not go out as credit.
                if (tran is CreditCardBasedTransaction && !ValidCardForLegacyCreditTransaction(cardData))
                {
                    LibraryManager.Results.ReportFailure("Debit cards are not accepted for credit transactions.", "Function");
                    return InternalTransactionResult.Failure;
                }

                tran.XWebRsaEncryptedData = cardData.EncryptedCardData ?? "";
                tran.PhysicalCardPresent = cardData.PhysicalCardPresent;
                tran.FormFactorIndicator = cardData.FormFactorIndicator;
                tran.EmvFallback = GetEMVFallBackSetting(cardData);
            }

            // The two as-casts are independent, so a purchase that is also a credit transaction
            // gets both blocks: the credit fields first, then TIP and TAXAMOUNT.
            var credit = tran as CreditCardBasedTransaction;
            if (credit != null)
            {
                AssignValueIfExists(ref credit.Alias, "ALIAS");
                AssignValueIfExists(ref credit.CreateAlias, "CREATEALIAS");
                AssignValueIfExists(ref credit.Address, "ADDRESS");
                AssignValueIfExists(ref credit.ZipCode, "ZIP");
                AssignValueIfExists(ref credit.DestZipCode, "DESTINATIONZIP");
                AssignValueIfExists(ref credit.ShippingDate, "SHIPPINGDATE");
                AssignValueIfExists(ref credit.PoNumber, "PONUMBER");
                AssignValueIfExists(ref credit.PurchaseCard, "PURCHASECARD");
                AssignValueIfExists(ref credit.Recurring, "RECURRING");
                AssignValueIfExists(ref credit.InvoiceNumber, "INVOICENO");
            }

            var purchase = tran as CreditCardPurchaseTransaction;
            if (purchase != null)
            {
                AssignValueIfExists(ref purchase.GratuityAmount, "TIP");
                AssignValueIfExists(ref purchase.TaxAmount, "TAXAMOUNT");
            }

            return InternalTransactionResult.Success;
        }

        /// <summary>
        /// Follow-up transactions name the one they act on by TRANSACTIONID; each kind keeps its
        /// own copy of the field, so it is set through the kind.
        /// </summary>
        protected virtual InternalTransactionResult AssignTranSpecificFields(TransactionBase tran, SecureCardData cardData)
        {
            // Credit and debit updates keep theirs in UpdateTransaction.
            if (tran is UpdateTransaction)
            {
                // This check sits outside the else-if chain, so an update type matched further
                // down still gets TRANSACTIONID here; the CreditUpdate branch reads no
                // TRANSACTIONID of its own.
                AssignValueIfExists(ref (tran as UpdateTransaction).TransactionId, "TRANSACTIONID");
            }

            // Only the first matching branch runs. If a listed type derives from a type listed
            // above it, its own branch is never reached, so new branches should go above their
            // base types.
            if (tran is CreditReturn)
            {
                AssignValueIfExists(ref (tran as CreditReturn).TransactionId, "TRANSACTIONID");
            }
            else if (tran is CreditOfflineCapture)
            {
                // An offline capture names its authorization by APPROVALCODE rather than by a
                // transaction ID.
                AssignValueIfExists(ref (tran as CreditOfflineCapture).AuthApprovalCode, "APPROVALCODE");
            }
            else if (tran is CreditVoid)
            {
                var voidTran = (CreditVoid)tran;
                AssignValueIfExists(ref voidTran.TransactionId, "TRANSACTIONID");
                AssignValueIfExists(ref voidTran.Amount, "AMOUNT");
                AssignValueIfExists(ref voidTran.InvoiceNumber, "INVOICENO");
                // Only the credit void reads RETURNID; the debit void below takes just the other
                // three fields.
                AssignValueIfExists(ref voidTran.ReturnID, "RETURNID");
            }
            else if (tran is CreditUpdate)
            {
                var update = (CreditUpdate)tran;
                AssignValueIfExists(ref update.Amount, "AMOUNT");
                AssignValueIfExists(ref update.GratuityAmount, "TIP");
                AssignValueIfExists(ref update.TaxAmount, "TAXAMOUNT");
                AssignValueIfExists(ref update.ShippingDate, "SHIPPINGDATE");
                AssignValueIfExists(ref update.DestZipCode, "DESTINATIONZIP");
                AssignValueIfExists(ref update.PoNumber, "PONUMBER");
                AssignValueIfExists(ref update.InvoiceNumber, "INVOICENO");
                AssignValueIfExists(ref update.PurchaseCard, "PURCHASECARD");
            }
            else if (tran is CreditOnlineCapture)
            {
                var capture = (CreditOnlineCapture)tran;
                AssignValueIfExists(ref capture.TransactionId, "TRANSACTIONID");
                AssignValueIfExists(ref capture.Amount, "AMOUNT");
                AssignValueIfExists(ref capture.GratuityAmount, "TIP");
                AssignValueIfExists(ref capture.TaxAmount, "TAXAMOUNT");
                AssignValueIfExists(ref capture.ShippingDate, "SHIPPINGDATE");
                AssignValueIfExists(ref capture.DestZipCode, "DESTINATIONZIP");
                AssignValueIfExists(ref capture.PoNumber, "PONUMBER");
                AssignValueIfExists(ref capture.InvoiceNumber, "INVOICENO");
                AssignValueIfExists(ref capture.PurchaseCard, "PURCHASECARD");
                capture.DuplicateMode = GetDuplictateMode();
            }
            else if (tran is DebitVoid)
            {
                var voidTran = (DebitVoid)tran;
                AssignValueIfExists(ref voidTran.TransactionId, "TRANSACTIONID");
                AssignValueIfExists(ref voidTran.Amount, "AMOUNT");
                AssignValueIfExists(ref voidTran.InvoiceNumber, "INVOICENO");
            }
            else if (tran is LookupTransaction)
            {
                AssignValueIfExists(ref (tran as LookupTransaction).TransactionId, "TRANSACTIONID");
            }
            else if (tran is AliasUpdate)
            {
                AssignValueIfExists(ref (tran as AliasUpdate).ExpDate, "EXPDATE");
            }
            else if (tran is OfflineHealthAuditTransaction)
            {
                var audit = (OfflineHealthAuditTransaction)tran;
                AssignValueIfExists(ref audit.OfflineSupport, "OFFLINESUPPORT");
                AssignValueIfExists(ref audit.OfflineStatus, "OFFLINESTATUS");
                AssignValueIfExists(ref audit.OfflineStatusDetail, "OFFLINESTATUSDETAIL");
                AssignValueIfExists(ref audit.MerchantEmailAddress, "MERCHANTEMAILADDRESS");
            }

            // None of the branches can fail, and a kind that matches no branch passes through with
            // no fields added.
            return InternalTransactionResult.Success;
        }

        /// <summary>
        /// An FSA/IIAS sale (IIASTRANSACTION true, U or V) carries its eligible amounts; the
        /// card's range is looked up at the gateway first, and a lookup the gateway refuses stops
        /// the sale. Other credit sales pass unchanged.
        /// </summary>
        protected bool ProcessFSALookup(ref CreditCardBasedTransaction creditTransaction)
        {
            string iias = "";
            // iias is initialized first because a ref argument must be definitely assigned, and
            // the ToUpper calls below need a string.
            AssignValueIfExists(ref iias, "IIASTRANSACTION");
            var purchase = creditTransaction as CreditCardPurchaseTransaction;
            // For example, IIASTRANSACTION=v goes on to the lookup because ToUpper gives V. A
            // credit transaction that is not a purchase returns true without the flag mattering.
            if (purchase == null || !(Utility.StringToBool(iias) || iias.ToUpper() == "U" || iias.ToUpper() == "V"))
            {
                return true;
            }

            var lookup = new BINLookup(Processor);
            // Card data is passed as null; the lookup instead copies the sale's encrypted fields
            // on the next two lines, so they must already be set on the sale before this runs.
            AssignBaseFields(lookup, null);
            lookup.XWebRsaEncryptedData = creditTransaction.XWebRsaEncryptedData;
            lookup.DeviceEncryptedData = creditTransaction.DeviceEncryptedData;
            string output;
            // This fails when the request itself fails, or when the gateway's response code is one
            // the lookup counts as unsuccessful. Thanks to ||, the response is parsed only after
            // ProcessTransaction succeeds.
            if (!ProcessTransaction(lookup, out output) ||
                !lookup.TransactionSuccessful(XmlResponseUtilities.GetResponseValueByTag(XWebResponseFields.ResponseCode, output)))
            {
                // The lookup's output becomes the error result, and the sale is left without any
                // IIAS fields.
                SetErrorResults(output);
                return false;
            }

            // These are set only after a successful lookup, which is the only path that reads the
            // two eligible amounts.
            purchase.IiasTransaction = true;
            AssignValueIfExists(ref purchase.IiasAuthorizedAmount, "IIASAUTHORIZEDAMOUNT");
            AssignValueIfExists(ref purchase.IiasRxAmount, "IIASRXAMOUNT");
            return true;
        }
    }
}
