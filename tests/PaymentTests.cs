/*
 * Runs payment jobs end to end: PaymentFixture starts GatewayStandIn.exe as a separate process and
 * creates a second application domain in which DebugSecureDomain switches settings and runs XLEmv.
 * PaymentTests sends each job into that domain as one request string of /NAME:value parts. Before
 * every request the domain rewrites the VirtualDevice's response file and injects a new device, so
 * each job sees only the card features and method answers it was given. Replies come back as XML
 * whose RESULT, HOSTRESPONSECODE, amounts and ids the tests check. The gateway process keeps state
 * across requests, so later jobs name transactions, aliases, batches and terminals that earlier
 * ones created.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Common.Utilities.Settings;
using VelraLio.Hardware.PinPad;
using VelraLio.Hardware.PinPad.Devices.Virtual;
using VelraLio.XpressLink2;
using Xunit;

namespace RCM.Tests
{
    /// <summary>
    /// The gateway stand-in (stubs/Gateway) running on a free port of 127.0.0.1, and a second
    /// application domain in debug-secure mode in which XLEmv runs. Mode reads the debug mode once
    /// per application domain, and the other tests need it off, so the payment jobs get a domain of
    /// their own: the machine value is set for that one read and put back at once. In that domain
    /// the user settings point EgwProcessor at the stand-in (TestMode Custom, CustomURL), and the
    /// pin pad is the VirtualDevice. The stand-in hands out a CA key file of version CaKeyVersion.
    /// </summary>
    public sealed class PaymentFixture : IDisposable
    {
        /// <summary>
        /// The gateway process is started with --user UserId:Password:XWebId; XWebId and AuthKey
        /// also go into every request, and UserId and Password into the user query.
        /// </summary>
        public const string XWebId = "800000001234";
        public const string AuthKey = "AuthKey0123456789AuthKey01234567";
        public const string UserId = "clerk1";
        public const string Password = "Secret1!";
        /// <summary>
        /// Written into the CA key file's header line as GP_CAKey 21.
        /// </summary>
        public const string CaKeyVersion = "21";

        private readonly Process _gateway;
        /// <summary>
        /// GetTempFileName already creates the empty file; the constructor fills it and Dispose
        /// deletes it.
        /// </summary>
        private readonly string _caKeys = Path.GetTempFileName();
        private readonly AppDomain _domain;
        /// <summary>
        /// A proxy: calls on it run in the debug-secure domain.
        /// </summary>
        internal readonly DebugSecureDomain Domain;

        public PaymentFixture()
        {
            var port = PinPadTestEnvironment.FreePort();

            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GatewayStandIn.exe");
            File.WriteAllText(_caKeys, "GP_CAKey " + CaKeyVersion + "\r\nA000000003,92,311230,C1D2E3F4A5B6C7D8E9F0A1B2C3D4E5F6,03,9F8E7D6C5B4A39281706F5E4D3C2B1A098877665\r\n");
            // With port 50000 the arguments read 50000 --user clerk1:Secret1!:800000001234
            // --cakeys followed by the quoted temp path, quoted so a space in it stays one
            // argument.
            var arguments = port + " --user " + UserId + ":" + Password + ":" + XWebId + " --cakeys \"" + _caKeys + "\"";
            _gateway = PinPadTestEnvironment.Start(exe, arguments);
            // The first output line must mention listening; null means the process closed its
            // output, as on exit, before saying so.
            var started = _gateway.StandardOutput.ReadLine();
            if (started == null || !started.Contains("listening"))
            {
                throw new InvalidOperationException("The gateway stand-in did not start: " + started);
            }
            // The remaining output is read and discarded in the background, not awaited, so the
            // process never blocks on a full output pipe.
            _gateway.StandardOutput.BaseStream.CopyToAsync(Stream.Null);

            // The same setup information as this domain, so the new domain loads the test assembly
            // from the same base directory.
            _domain = AppDomain.CreateDomain("DebugSecure", null, AppDomain.CurrentDomain.SetupInformation);
            Domain = Create<DebugSecureDomain>();
            Domain.Start("http://127.0.0.1:" + port + "/");
        }

        /// <summary>An object of the test assembly made in the debug-secure domain.</summary>
        internal T Create<T>()
        {
            // CreateInstanceAndUnwrap loads T's assembly in the other domain and calls its
            // parameterless constructor; for a MarshalByRefObject such as DebugSecureDomain the
            // result is a proxy.
            return (T)_domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }

        public void Dispose()
        {
            // Stop runs first, restoring the user settings and disposing the pin pad folder in the
            // other domain; then the gateway process is killed and waited for before its handle
            // and the key file go.
            Domain.Stop();
            _gateway.Kill();
            _gateway.WaitForExit();
            _gateway.Dispose();
            File.Delete(_caKeys);
        }
    }

    /// <summary>The debug-secure application domain: its settings, its pin pad and XLEmv.</summary>
    public class DebugSecureDomain : MarshalByRefObject
    {
        /// <summary>
        /// User-scope settings that point EgwProcessor at the gateway process; Start saves their
        /// old values and Stop puts them back.
        /// </summary>
        private const string TestMode = @"Software\XLCloud\TestMode";
        private const string CustomUrl = @"Software\XLCloud\CustomURL";
        private PinPadFolder _environment;
        private string _testMode;
        private string _customUrl;

        /// <summary>
        /// A null lease keeps this object reachable for as long as the fixture holds the proxy;
        /// with the default remoting lease it could be disconnected while the tests run.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Start(string customUrl)
        {
            // The previous machine value: null means the setting was absent, and the finally then
            // deletes it rather than writing null.
            var machine = new RegistrySettings();
            var debugMode = machine.Read(Mode.DebugModeSetting, SettingScope.Machine);
            machine.Write(Mode.DebugModeSetting, "DebugSecure", SettingScope.Machine);
            try
            {
                // The only read of Mode in this domain happens while the machine value is
                // DebugSecure; the old value is put back even when the read throws.
                ReadDebugMode();
            }
            finally
            {
                if (debugMode == null)
                {
                    machine.Delete(Mode.DebugModeSetting, SettingScope.Machine);
                }
                else
                {
                    machine.Write(Mode.DebugModeSetting, debugMode, SettingScope.Machine);
                }
            }
            // The old user values are kept so Stop can restore or delete them.
            _testMode = SettingsAccess.Settings.Read(TestMode, SettingScope.User);
            _customUrl = SettingsAccess.Settings.Read(CustomUrl, SettingScope.User);
            SettingsAccess.Settings.Write(TestMode, "Custom", SettingScope.User);
            SettingsAccess.Settings.Write(CustomUrl, customUrl, SettingScope.User);
            // Its Folder is where Respond writes DeviceResponses.xml.
            _environment = new PinPadFolder();
        }

        /// <summary>
        /// Mode is read here, not in Start: Mono may run Mode's initializer when it compiles a
        /// method that reads it, which for Start would be before the value is set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ReadDebugMode()
        {
            // False means Mode was initialised before Start wrote the machine value, so nothing in
            // this domain would run in debug-secure mode.
            if (!Mode.isDebugSecure)
            {
                throw new InvalidOperationException("The debug mode was read before it could be set.");
            }
        }

        public void Stop()
        {
            Restore(TestMode, _testMode);
            Restore(CustomUrl, _customUrl);
            _environment.Dispose();
        }

        /// <summary>Opens the VirtualDevice on these features and method responses, then runs the request through XLEmv.</summary>
        public string Execute(string features, string responses, string request)
        {
            // The device is replaced before every request, so no answers carry over from the
            // previous job.
            Respond(features, responses);
            string reply;
            // XLEmv hands its XML reply back through the out parameter; the return value is not
            // used.
            new XLEmv().Execute(request, out reply);
            return reply;
        }

        /// <summary>Writes the response file and opens a new VirtualDevice on it.</summary>
        public void Respond(string features, string responses)
        {
            // Init and Close are always listed; each space-separated name adds one Feature, so
            // Swipe DebitPin adds two and an empty string adds none.
            var feature = "<Feature FeatureName=\"Init\" Support=\"True\" /><Feature FeatureName=\"Close\" Support=\"True\" />";
            foreach (var name in features.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                feature += "<Feature FeatureName=\"" + name + "\" Support=\"True\" />";
            }
            // SupportsFeature returns the list, Init and Close succeed on every call (Sequence
            // All), and the caller's responses follow these.
            File.WriteAllText(Path.Combine(_environment.Folder, "XpressLink2", "PinPadDevice", "VirtualDevice", "DeviceResponses.xml"),
                "<DeviceResponses><Response MethodName=\"SupportsFeature\" Sequence=\"All\"><ResponseCode>Success</ResponseCode>"
                + "<MethodSpecificData><FeatureList>" + feature + "</FeatureList></MethodSpecificData></Response>"
                + "<Response MethodName=\"Init\" Sequence=\"All\"><ResponseCode>Success</ResponseCode></Response>"
                + "<Response MethodName=\"Close\" Sequence=\"All\"><ResponseCode>Success</ResponseCode></Response>"
                + responses + "</DeviceResponses>");
            // A new VirtualDevice each time, injected for XLEmv to use.
            PinPadDevice2.InjectForUnitTesting(new VirtualDevice());
        }

        /// <summary>
        /// A null value means the setting was absent before Start, so it is deleted rather than
        /// written.
        /// </summary>
        private static void Restore(string name, string value)
        {
            if (value == null)
            {
                SettingsAccess.Settings.Delete(name, SettingScope.User);
            }
            else
            {
                SettingsAccess.Settings.Write(name, value, SettingScope.User);
            }
        }

        private class PinPadFolder : PinPadTestEnvironment
        {
            /// <summary>
            /// Exposes the base class's Dir, from which Respond builds the device file path.
            /// </summary>
            public string Folder
            {
                get { return Dir; }
            }
        }
    }

    /// <summary>
    /// The payment jobs through XLEmv.Execute, on the VirtualDevice and the gateway stand-in: the
    /// card is read from the swipe the device answers with, encrypted with the key the stand-in
    /// hands out, and processed there.
    /// </summary>
    public class PaymentTests : IClassFixture<PaymentFixture>
    {
        /// <summary>
        /// The two tracks differ only in the account number's last digit, 1 here and 2 in
        /// BadNumber, which makes BadNumber fail the Luhn check.
        /// </summary>
        private const string Visa = "%B4111111111111111^TEST/CARD^30121010000000000000?;4111111111111111=30121010000000000000?";
        private const string BadNumber = "%B4111111111111112^TEST/CARD^30121010000000000000?;4111111111111112=30121010000000000000?";
        private readonly PaymentFixture _fixture;

        public PaymentTests(PaymentFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Appends the account, terminal, auth key and /SUPPRESSUI:TRUE to every request; with the
        /// default features and responses the device supports only Init and Close and answers
        /// nothing else.
        /// </summary>
        private XElement Execute(string request, string features = "", string responses = "", string terminal = "80000000001")
        {
            var reply = _fixture.Domain.Execute(features, responses, request + " /XWEBID:" + PaymentFixture.XWebId
                + " /XWEBTERMINALID:" + terminal + " /XWEBAUTHKEY:" + PaymentFixture.AuthKey + " /SUPPRESSUI:TRUE");
            return XDocument.Parse(reply).Root;
        }

        /// <summary>
        /// The device's answer to PromptCardSwipe: success with this track.
        /// </summary>
        private static string Swipe(string track)
        {
            return "<Response MethodName=\"PromptCardSwipe\" Sequence=\"All\"><ResponseCode>Success</ResponseCode>"
                   + "<MethodSpecificData><TrackData>" + track + "</TrackData></MethodSpecificData></Response>";
        }

        /// <summary>
        /// A credit sale on a swiped card; the terminal parameter lets a test keep its sales in a
        /// batch of their own.
        /// </summary>
        private XElement Sale(string amount, string track = Visa, string terminal = "80000000001")
        {
            return Execute("/TRANSACTIONTYPE:CREDITSALE /AMOUNT:" + amount, "Swipe", Swipe(track), terminal);
        }

        [Fact]
        public void ApprovedSaleIsVoidedByItsTransactionId()
        {
            var sale = Sale("12.34");
            // RESULT 0 with host code 000 is an approval; the transaction id must be twelve
            // digits.
            Assert.Equal("0", (string)sale.Element("RESULT"));
            Assert.Equal("000", (string)sale.Element("HOSTRESPONSECODE"));
            Assert.Equal("12.34", (string)sale.Element("APPROVEDAMOUNT"));
            var id = (string)sale.Element("TRANSACTIONID");
            Assert.Matches("^[0-9]{12}$", id);

            // The void names the sale by its id and gets an id of its own.
            var voided = Execute("/TRANSACTIONTYPE:CREDITVOID /TRANSACTIONID:" + id, "Swipe", Swipe(Visa));
            Assert.Equal("0", (string)voided.Element("RESULT"));
            Assert.NotEqual(id, (string)voided.Element("TRANSACTIONID"));
        }

        [Fact]
        public void UpdateOfAnApprovedSaleNamesItByItsTransactionId()
        {
            var id = (string)Sale("7.00").Element("TRANSACTIONID");

            // An update keeps the sale's id and changes the approved amount, here from 7.00 to
            // 8.00.
            var updated = Execute("/TRANSACTIONTYPE:CREDITUPDATE /AMOUNT:8.00 /TRANSACTIONID:" + id, "Swipe", Swipe(Visa));
            Assert.Equal("0", (string)updated.Element("RESULT"));
            Assert.Equal(id, (string)updated.Element("TRANSACTIONID"));
            Assert.Equal("8.00", (string)updated.Element("APPROVEDAMOUNT"));
        }

        [Fact]
        public void SaleWithACardNumberFailingTheLuhnCheckIsDeclined()
        {
            var sale = Sale("5.00", BadNumber);
            // RESULT 12 with host code 001 is the decline for the bad number.
            Assert.Equal("12", (string)sale.Element("RESULT"));
            Assert.Equal("001", (string)sale.Element("HOSTRESPONSECODE"));
        }

        [Fact]
        public void ReturnAndVoidOfAnUnknownTransactionFail()
        {
            // Given no features and no swipe, the return runs without a card; the id 999999999999
            // names no transaction, so the host code is 808.
            var returned = Execute("/TRANSACTIONTYPE:CREDITRETURN /AMOUNT:1.00 /TRANSACTIONID:999999999999");
            Assert.NotEqual("0", (string)returned.Element("RESULT"));
            Assert.Equal("808", (string)returned.Element("HOSTRESPONSECODE"));

            // The void is given a swipe and fails with the same 808.
            var voided = Execute("/TRANSACTIONTYPE:CREDITVOID /TRANSACTIONID:999999999999", "Swipe", Swipe(Visa));
            Assert.NotEqual("0", (string)voided.Element("RESULT"));
            Assert.Equal("808", (string)voided.Element("HOSTRESPONSECODE"));
        }

        [Fact]
        public void BatchInquiryTotalsTheSalesBeforeItAndSettleClosesTheBatch()
        {
            // The US handler reads a card before a gateway request unless the type is one it lists
            // as card-less: the inquiry reads one, the settle none (the pin pad here can't swipe).
            const string terminal = "80000000002";
            // Terminal 80000000002 is used by no other test here, so the batch holds only these
            // two sales: 10.00 + 2.50 = 12.50.
            Assert.Equal("0", (string)Sale("10.00", Visa, terminal).Element("RESULT"));
            Assert.Equal("0", (string)Sale("2.50", Visa, terminal).Element("RESULT"));

            var inquiry = Execute("/TRANSACTIONTYPE:BATCHINQUIRY", "Swipe", Swipe(Visa), terminal);
            Assert.Equal("0", (string)inquiry.Element("RESULT"));
            Assert.Equal("12.50", (string)inquiry.Element("BATCHAMOUNT"));

            // Settle gets no features and no swipe, since it reads no card.
            var settled = Execute("/TRANSACTIONTYPE:BATCHSETTLE", "", "", terminal);
            Assert.Equal("0", (string)settled.Element("RESULT"));
            Assert.Equal("12.50", (string)settled.Element("BATCHAMOUNT"));
            // After settling, the batch is empty and an inquiry totals 0.00.
            Assert.Equal("0.00", (string)Execute("/TRANSACTIONTYPE:BATCHINQUIRY", "Swipe", Swipe(Visa), terminal).Element("BATCHAMOUNT"));
        }

        [Fact]
        public void OfflineHealthAuditCarriesItsStatusAndGetsAReceiptBuiltHere()
        {
            // The status and its detail travel as request parts alongside the merchant email
            // address.
            var audit = Execute("/TRANSACTIONTYPE:OFFLINEHEALTHAUDIT /OFFLINESTATUS:Online /OFFLINESTATUSDETAIL:Connected"
                + " /MERCHANTEMAILADDRESS:shop@example.com", "Swipe", Swipe(Visa));
            Assert.Equal("0", (string)audit.Element("RESULT"));
            // The gateway sends no receipt for an audit: the one in the reply is XpressLink2's own.
            Assert.Contains("APPROVED", (string)audit.Element("RECEIPTTEXT"));
        }

        [Fact]
        public void CreatedAliasIsFoundByLookup()
        {
            // The alias created for the swiped card must be non-empty and is then found by looking
            // up that same alias.
            var created = Execute("/TRANSACTIONTYPE:ALIASCREATE", "Swipe", Swipe(Visa));
            Assert.Equal("0", (string)created.Element("RESULT"));
            var alias = (string)created.Element("ALIAS");
            Assert.False(string.IsNullOrEmpty(alias));

            var found = Execute("/TRANSACTIONTYPE:ALIASLOOKUP /ALIAS:" + alias, "Swipe", Swipe(Visa));
            Assert.Equal("0", (string)found.Element("RESULT"));
            Assert.Equal(alias, (string)found.Element("ALIAS"));
        }

        [Fact]
        public void CheckSaleIsApproved()
        {
            // A check sale reads no card: the account and routing numbers come in the request, and
            // a PPD entry for 25.00 is approved for that amount.
            var sale = Execute("/TRANSACTIONTYPE:CHECKSALE /AMOUNT:25.00 /ACCOUNTNUMBER:123456789 /ROUTINGNUMBER:021000021 /ENTRYCLASS:PPD");
            Assert.Equal("0", (string)sale.Element("RESULT"));
            Assert.Equal("25.00", (string)sale.Element("APPROVEDAMOUNT"));

            // A sale taken over the phone is one of the sale's entry classes.
            var phoned = Execute("/TRANSACTIONTYPE:CHECKSALE /AMOUNT:5.00 /ACCOUNTNUMBER:123456789 /ROUTINGNUMBER:021000021 /ENTRYCLASS:TEL /NAMEONACCOUNT:Pat");
            // The TEL entry class also carries the name on the account.
            Assert.Equal("0", (string)phoned.Element("RESULT"));
        }

        [Fact]
        public void DebitSaleCarriesThePinBlock()
        {
            // The device supports Swipe and DebitPin and, after the swipe, answers PromptDebitPin
            // with a PinBlock and KSN.
            var sale = Execute("/TRANSACTIONTYPE:DEBITSALE /AMOUNT:20.00", "Swipe DebitPin", Swipe(Visa)
                + "<Response MethodName=\"PromptDebitPin\" Sequence=\"All\"><ResponseCode>Success</ResponseCode><MethodSpecificData>"
                + "<PinBlock>1A2B3C4D5E6F7081</PinBlock><KSN>FFFF9876543210E00001</KSN></MethodSpecificData></Response>");
            Assert.Equal("0", (string)sale.Element("RESULT"));
            Assert.Equal("20.00", (string)sale.Element("APPROVEDAMOUNT"));
        }

        [Fact]
        public void QueryUserListsTheTerminalsTheGatewaySaw()
        {
            // The sale makes terminal 80000000001 known to the gateway before the user query lists
            // it as TERMINALID1.
            Assert.Equal("0", (string)Sale("1.00").Element("RESULT"));

            // Queries with the credentials the gateway process was started with; the reply must
            // name the same XWebId.
            var user = Execute("/TRANSACTIONTYPE:XWEBQUERYUSER /USERID:" + PaymentFixture.UserId + " /PASSWORD:" + PaymentFixture.Password);
            Assert.Equal("0", (string)user.Element("RESULT"));
            Assert.Equal(PaymentFixture.XWebId, (string)user.Element("XWEBID"));
            Assert.Equal("80000000001", (string)user.Element("TERMINALID1"));
        }
    }
}
