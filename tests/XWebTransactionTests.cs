/*
 * Runs transaction request classes through Process with a RecordingProcessor that stores each
 * request string it is handed and returns a reply the test sets. Fields turns the recorded
 * /Name:value text into a dictionary so single fields can be asserted. Credentials fills the login
 * fields every request needs. ProcessApproved checks that the call succeeded and that exactly one
 * request went out. Failure cases assert the returned message and that the request count did not
 * grow, which shows the check ran before anything was sent. The last test feeds a recorded request
 * to CloudLogger to check that its output masks fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Common.Utilities.Check;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Logging;
using Common.Utilities.Security.Data;
using NORNEZA.XLCloud.Helper;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Canada;
using VelraLio.Transactions.XWeb.Check;
using VelraLio.Transactions.XWeb.Common;
using VelraLio.Transactions.XWeb.US;
using Xunit;

namespace RCM.Tests
{
    /// <summary>
    /// VelraLio.Transactions' request classes, each run through Process with a processor that
    /// records the /Field:value request it is sent and answers with a set reply.
    /// </summary>
    public class XWebTransactionTests
    {
        /// <summary>
        /// The smallest reply that counts as approved. As the missing-ResponseCode test shows,
        /// Process fails without a ResponseCode element, so this one element is what makes the
        /// other tests succeed.
        /// </summary>
        private const string Approved = "<GatewayResponse><ResponseCode>000</ResponseCode></GatewayResponse>";

        /// <summary>
        /// Stands in for the network side. Every call appends to Requests, so a count of one means
        /// one send, and zero means validation stopped the request first.
        /// </summary>
        internal class RecordingProcessor : IProcessor
        {
            public readonly List<string> Requests = new List<string>();
            /// <summary>
            /// Public and settable so a test can swap in an error reply or null after construction.
            /// </summary>
            public string Reply = Approved;

            public string ProcessRequest(string request)
            {
                Requests.Add(request);
                return Reply;
            }
        }

        /// <summary>
        /// The first value of each field, quotes taken off.
        /// </summary>
        private static Dictionary<string, string> Fields(string request)
        {
            var fields = new Dictionary<string, string>();
            // A field is a slash, a word name, a colon, then either a quoted value (which may hold
            // spaces) or a run of non-space characters, and it must be followed by a space. For
            // example, "/Amount:12.34 /Name:\"A B\" " yields Amount=12.34 and Name=A B. A last
            // field with no trailing space is not matched, and for a repeated name only the first
            // value is kept.
            foreach (Match m in Regex.Matches(request, "/(\\w+):(\"[^\"]*\"|\\S*) "))
                if (!fields.ContainsKey(m.Groups[1].Value))
                    fields.Add(m.Groups[1].Value, m.Groups[2].Value.Trim('"'));
            return fields;
        }

        /// <summary>
        /// Returns the same instance it was given, so it can wrap an object initializer inline and
        /// keep the derived type.
        /// </summary>
        private static T Credentials<T>(T tran) where T : TransactionBase
        {
            tran.XWebId = "800000001234";
            tran.AuthKey = "AUTHKEY-SECRET-1";
            tran.TerminalId = "80012345";
            tran.Industry = XWebIndustry.RETAIL;
            return tran;
        }

        private static Dictionary<string, string> ProcessApproved(TransactionBase tran, RecordingProcessor processor)
        {
            // The output string is passed as the assertion message, so a failed run shows the
            // reason Process gave.
            Assert.True(tran.Process(out var output), output);
            Assert.Equal(Approved, output);
            // Exactly one request must have been sent; a second send for the same call would fail
            // here.
            Assert.Single(processor.Requests);
            return Fields(processor.Requests[0]);
        }

        [Fact]
        public void UsCreditSaleCarriesAmountCardDataAndTransactionType()
        {
            var processor = new RecordingProcessor();
            var sale = Credentials(new CreditSaleUs(processor) { Amount = "12.34", DeviceEncryptedData = "DEVICEBLOB01" });
            sale.CertificationId = "XL2.RBA.1C.3";

            var f = ProcessApproved(sale, processor);

            Assert.Equal("CreditSaleTransaction", f["TransactionType"]);
            Assert.Equal("12.34", f["Amount"]);
            Assert.Equal("DEVICEBLOB01", f["DeviceEncryptedData"]);
            Assert.Equal("800000001234", f["XWebID"]);
            Assert.Equal("AUTHKEY-SECRET-1", f["AuthKey"]);
            Assert.Equal("80012345", f["TerminalID"]);
            Assert.Equal("840", f["CountryCode"]);
            Assert.Equal("840", f["CurrencyCode"]);
            Assert.Equal("RETAIL", f["Industry"]);
            Assert.Equal("TRUE", f["CardPresent"]);
            // This certification ID lifts the US spec to 3.10, which carries CertificationID.
            Assert.Equal("XWeb3.10", f["SpecVersion"]);
            Assert.Equal("XL2.RBA.1C.3", f["CertificationID"]);
            Assert.Equal("DTG", f["Client_Operation"]);
            // A US sale sends no Language field, while the Canadian sale below sends it as FRENCH.
            Assert.False(f.ContainsKey("Language"));
        }

        [Fact]
        public void CanadianDebitSaleCarriesDebitDataAndNeedsAValidMac()
        {
            var processor = new RecordingProcessor();
            var sale = Credentials(new DebitSaleCa(processor) { Amount = "20.00", DeviceEncryptedData = "DEVICEBLOB02", PinDataBlock = "PINBLOCK99" });
            sale.CanadianDebitData.BankAccountType = XWebDebitAccountType.Savings;
            sale.CanadianDebitData.MessageAuthenticationCode = "0A1B2C3D";
            sale.CanadianDebitData.POSSequenceNumber = "12";
            sale.Language = XWebLanguage.French;

            var f = ProcessApproved(sale, processor);

            Assert.Equal("DebitSaleTransaction", f["TransactionType"]);
            Assert.Equal("20.00", f["Amount"]);
            Assert.Equal("124", f["CountryCode"]);
            Assert.Equal("124", f["CurrencyCode"]);
            Assert.Equal("FRENCH", f["Language"]);
            Assert.Equal("PINBLOCK99", f["PinDataBlock"]);
            Assert.Equal("SAVINGS", f["BankAccountType"]);
            Assert.Equal("0A1B2C3D", f["MessageAuthenticationCode"]);
            Assert.Equal("12", f["POSSequenceNumber"]);

            // A MAC that is not hex makes Process refuse the sale with the Canadian-data message.
            // The count staying at one shows the refused call sent nothing.
            sale.CanadianDebitData.MessageAuthenticationCode = "not-hex";
            Assert.False(sale.Process(out var output));
            Assert.Equal("No Canadian Data", output);
            Assert.Single(processor.Requests);
        }

        [Fact]
        public void VoidSendsTheTransactionIdAndNeedsOne()
        {
            var processor = new RecordingProcessor();
            var voidTran = Credentials(new CreditVoidUs(processor) { TransactionId = "000123456789", ReasonCode = XWebVoidReasonCode.CreditTimeout });

            var f = ProcessApproved(voidTran, processor);

            Assert.Equal("CreditVoidTransaction", f["TransactionType"]);
            Assert.Equal("000123456789", f["TransactionID"]);
            Assert.Equal("4021", f["ReasonCode"]);

            // With an empty transaction ID the void is refused before sending, so only the first
            // request is on record.
            voidTran.TransactionId = "";
            Assert.False(voidTran.Process(out var output));
            Assert.Equal("XCTRANSACTIONID or REFERENCEORDERID is required", output);
            Assert.Single(processor.Requests);
        }

        [Fact]
        public void BatchSettleAsksForSettlementOnTheBatchPort()
        {
            var processor = new RecordingProcessor();

            var f = ProcessApproved(Credentials(new BatchSettlementUs(processor)), processor);

            Assert.Equal("BatchRequestTransaction", f["TransactionType"]);
            Assert.Equal("SETTLEMENT", f["BatchTransactionType"]);
            // Settlement sets its own Client_Port value, checked here as the literal string the
            // request carries.
            Assert.Equal("29716", f["Client_Port"]);
        }

        [Fact]
        public void AliasCreateSendsCardDataWithoutCertificationId()
        {
            var processor = new RecordingProcessor();
            var alias = Credentials(new AliasCreate(processor) { DeviceEncryptedData = "DEVICEBLOB03", ZipCode = "30301" });
            alias.CertificationId = "XL2.RBA.1C.3";
            alias.Country = Countries.Us;

            var f = ProcessApproved(alias, processor);

            Assert.Equal("AliasCreateTransaction", f["TransactionType"]);
            Assert.Equal("DEVICEBLOB03", f["DeviceEncryptedData"]);
            Assert.Equal("30301", f["ZipCode"]);
            Assert.Equal("XWeb3.10", f["SpecVersion"]);
            // The certification ID still lifts SpecVersion to 3.10 for alias creation, but unlike
            // the sale test the CertificationID field itself is left out, and no Amount is sent.
            Assert.False(f.ContainsKey("CertificationID"));
            Assert.False(f.ContainsKey("Amount"));
        }

        [Fact]
        public void CheckSaleSendsAccountDataOnlyEncryptedWithTheGivenModulus()
        {
            // A fresh 2048-bit key pair is made for each run. Only the public modulus is given to
            // the check, and the test keeps the private key to decrypt what was sent.
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                // BitConverter gives "AB-CD-..." form, so the dashes are removed to pass a plain
                // uppercase hex modulus.
                var modulus = BitConverter.ToString(rsa.ExportParameters(false).Modulus).Replace("-", "");
                var processor = new RecordingProcessor();
                var check = Credentials(new CheckSale(processor));
                check.Amount = "45.67";
                check.EntryClass = CheckEntryClasses.WEB;
                check.NameOnAccount = "Pat Doe";
                check.AccountNumber = new SensitiveString("123456789012");
                check.RoutingNumber = new SensitiveString("021000021");
                check.Modulus = modulus;

                var f = ProcessApproved(check, processor);

                Assert.Equal("CheckSaleTransaction", f["TransactionType"]);
                Assert.Equal("45.67", f["Amount"]);
                Assert.Equal("WEB", f["EntryClass"]);
                Assert.Equal("Pat Doe", f["NameOnAccount"]);
                // Neither raw number may appear anywhere in the request text, not only in named
                // fields.
                Assert.DoesNotContain("123456789012", processor.Requests[0]);
                Assert.DoesNotContain("021000021", processor.Requests[0]);
                var cipher = f["EncryptedData"];
                // EncryptedData is hex; each pair of characters becomes one byte, so a
                // 512-character value gives the 256 bytes of a 2048-bit block.
                var bytes = new byte[cipher.Length / 2];
                for (var i = 0; i < bytes.Length; i++)
                    bytes[i] = Convert.ToByte(cipher.Substring(i * 2, 2), 16);
                // Decrypting with OAEP off (PKCS#1 v1.5 padding) must give back the XML fragment
                // holding both numbers.
                Assert.Equal("<AccountNumber>123456789012</AccountNumber><RoutingNumber>021000021</RoutingNumber>",
                    Encoding.UTF8.GetString(rsa.Decrypt(bytes, false)));

                // A sale refuses the corporate entry class before anything is sent.
                check.EntryClass = CheckEntryClasses.CCD;
                // The CCD entry class is refused for a sale before sending, leaving the request
                // count at one.
                Assert.False(check.Process(out var output));
                Assert.Equal("Invalid Entry Class For Check Sale : CCD", output);
                Assert.Single(processor.Requests);
            }
        }

        [Fact]
        public void ProcessFailsWhenTheReplyLacksResponseCode()
        {
            // The reply has no ResponseCode element, so Process reports a communication error even
            // though the host answered.
            var processor = new RecordingProcessor { Reply = "<GatewayResponse><Error>timeout</Error></GatewayResponse>" };
            var sale = Credentials(new CreditSaleUs(processor) { Amount = "1.00", DeviceEncryptedData = "DEVICEBLOB04" });

            Assert.False(sale.Process(out var output));
            Assert.Equal("Error communicating with host", output);

            // A null reply fails with the same message.
            processor.Reply = null;
            Assert.False(sale.Process(out output));
            Assert.Equal("Error communicating with host", output);
            // Both attempts reached the processor, so this failure happens after sending, unlike
            // the validation failures elsewhere.
            Assert.Equal(2, processor.Requests.Count);
        }

        [Fact]
        public void AmountRuleStopsABadSaleBeforeItIsSent()
        {
            // The second argument allows zero: "0.00" passes only when it is true, and a negative
            // amount fails either way.
            Assert.False(TransactionValidate.IsValidAmount("abc"));
            Assert.False(TransactionValidate.IsValidAmount("-1.00", true));
            Assert.False(TransactionValidate.IsValidAmount("0.00"));
            Assert.True(TransactionValidate.IsValidAmount("0.00", true));

            var processor = new RecordingProcessor();
            // An amount that cannot be parsed stops the sale with "Invalid Amount".
            var sale = Credentials(new CreditSaleUs(processor) { Amount = "12,x", DeviceEncryptedData = "DEVICEBLOB05" });
            Assert.False(sale.Process(out var output));
            Assert.Equal("Invalid Amount", output);

            sale.Amount = "5.00";
            // With a good amount, an empty AuthKey is the next thing refused.
            sale.AuthKey = "";
            Assert.False(sale.Process(out output));
            Assert.Equal("Invalid AuthKey or OTK", output);
            // Neither refused call reached the processor.
            Assert.Empty(processor.Requests);
        }

        [Fact]
        public void EbtCashBackIsSentOnlyWithACashBenefitSale()
        {
            var processor = new RecordingProcessor();
            // Cash back on a food-stamp sale is refused before sending.
            var sale = Credentials(new EbtSaleUs(processor) { Amount = "10.00", DeviceEncryptedData = "DEVICEBLOB06", CashBackAmount = "5.00", EbtType = XWebEbtType.FoodStamp });
            sale.UsEbtData.PinDataBlock = "PINBLOCK98";
            Assert.False(sale.Process(out var output));
            Assert.Equal("Cashback only supported with Cash Benefit transactions", output);
            Assert.Empty(processor.Requests);

            // The same object, switched to a cash benefit, goes through and carries the cash back
            // amount.
            sale.EbtType = XWebEbtType.CashBenefit;
            Assert.Equal("5.00", ProcessApproved(sale, processor)["CashBackAmount"]);
        }

        [Fact]
        public void ChipReturnSendsItsReceiptDataWithTheDedicatedFileName()
        {
            var processor = new RecordingProcessor();
            var chipReturn = Credentials(new CreditReturnEmvCa(processor) { Amount = "5.00", DeviceEncryptedData = "DEVICEBLOB07" });
            // The dedicated file name set on EmvData must come through unchanged as its own
            // request field.
            chipReturn.EmvData.EMVDedicatedFileName = "A0000000031010";
            chipReturn.EmvData.CAKeyVersion = "3";

            Assert.Equal("A0000000031010", ProcessApproved(chipReturn, processor)["EMVDedicatedFileName"]);
        }

        [Fact]
        public void IiasAuthNeedsValidHealthcareAmounts()
        {
            var processor = new RecordingProcessor();
            // An IIAS auth with a negative authorized amount is refused without a send; a valid
            // amount is then sent as IIASAuthorizedAmount.
            var auth = Credentials(new CreditAuthUs(processor) { Amount = "8.00", DeviceEncryptedData = "DEVICEBLOB08", IiasTransaction = true, IiasAuthorizedAmount = "-1" });
            Assert.False(auth.Process(out var output));
            Assert.Equal("Invalid FSA Authorized Amount", output);
            Assert.Empty(processor.Requests);

            auth.IiasAuthorizedAmount = "8.00";
            Assert.Equal("8.00", ProcessApproved(auth, processor)["IIASAuthorizedAmount"]);
        }

        [Fact]
        public void CloudLogMasksTheSensitiveFieldsOfARequest()
        {
            var processor = new RecordingProcessor();
            var sale = Credentials(new CreditSaleUs(processor) { Amount = "12.34", DeviceEncryptedData = "DEVICEBLOB06" });
            Assert.True(sale.Process(out _));
            var request = processor.Requests[0];

            // CloudLogger writes under the common application data folder. Whether that folder
            // existed beforehand is noted so cleanup removes only a folder this test created.
            var logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "XLCloud");
            var existed = Directory.Exists(logFolder);
            var log = new CloudLogger();
            try
            {
                // The level is set to Status so the LogStatus call below is written and
                // ClientResponse is filled.
                log.CurrentLevel = LoggingLevel.Status;
                log.LogStatus(request);

                // The logged text is parsed with the same Fields helper. Masked fields become a
                // run of X as long as the original value, and the other fields stay readable.
                var fields = Fields(log.ClientResponse);
                Assert.Equal(new string('X', "AUTHKEY-SECRET-1".Length), fields["AuthKey"]);
                Assert.Equal(new string('X', "DEVICEBLOB06".Length), fields["DeviceEncryptedData"]);
                Assert.Equal("12.34", fields["Amount"]);
                Assert.Equal("800000001234", fields["XWebID"]);
                Assert.DoesNotContain("AUTHKEY-SECRET-1", log.ClientResponse);
            }
            finally
            {
                // The logger is closed before its folder may be deleted, whether or not the
                // asserts passed.
                log.Close();
                if (!existed && Directory.Exists(logFolder))
                    Directory.Delete(logFolder, true);
            }
        }
    }
}
