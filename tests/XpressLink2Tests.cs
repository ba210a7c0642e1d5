/*
 * Drives the XpressLink2 layer the way an integrator does: a request string of /NAME:value pairs
 * goes to XLEmv.Execute, which fills an out string with an XML reply, and the tests read RESULT,
 * RESULTMSG and data elements from its root. A RESULT of "0" marks success, while 100, 101 and 102
 * are the failures checked here. Pin pad tests first call VirtualPinPad, which writes
 * DeviceResponses.xml under the environment's Dir and then injects a new VirtualDevice. Other
 * tests call the parameter parser, the format check and the logger's masking directly.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Common.Utilities.Settings;
using VelraLio.Hardware.PinPad;
using VelraLio.Hardware.PinPad.Devices.Virtual;
using VelraLio.XpressLink2;
using VelraLio.XpressLink2.Helper;
using Xunit;

namespace RCM.Tests
{
    /// <summary>
    /// XpressLink2 requests as an integrator sends them, through XLEmv.Execute. The pin pad is
    /// the product's VirtualDevice, answering from DeviceResponses.xml in the common application
    /// folder the environment sets up.
    /// </summary>
    public class XpressLink2Tests : PinPadTestEnvironment
    {
        /// <summary>
        /// Each call uses a new XLEmv and ignores its return value. The reply must parse as XML, so
        /// a non-XML reply throws and fails the test.
        /// </summary>
        private static XElement Execute(string request)
        {
            string response;
            new XLEmv().Execute(request, out response);
            return XDocument.Parse(response).Root;
        }

        /// <summary>Opens the VirtualDevice on a response file granting Init, Close and these features.</summary>
        private void VirtualPinPad(string features, string responses)
        {
            // Init and Close are always granted and come first. With features "Swipe" the list
            // holds three Feature elements: Init, Close and Swipe.
            var feature = "<Feature FeatureName=\"Init\" Support=\"True\" /><Feature FeatureName=\"Close\" Support=\"True\" />";
            // Names are split on single spaces, so "A B" grants two features. An empty string
            // still adds one Feature with an empty name.
            foreach (var name in features.Split(' '))
                feature += "<Feature FeatureName=\"" + name + "\" Support=\"True\" />";
            // The whole file is rewritten on each call. The extra responses come after the fixed
            // SupportsFeature, Init and Close responses inside the root element.
            File.WriteAllText(Path.Combine(Dir, "XpressLink2", "PinPadDevice", "VirtualDevice", "DeviceResponses.xml"),
                "<DeviceResponses><Response MethodName=\"SupportsFeature\" Sequence=\"All\"><ResponseCode>Success</ResponseCode>"
                + "<MethodSpecificData><FeatureList>" + feature + "</FeatureList></MethodSpecificData></Response>"
                + "<Response MethodName=\"Init\" Sequence=\"All\"><ResponseCode>Success</ResponseCode></Response>"
                + "<Response MethodName=\"Close\" Sequence=\"All\"><ResponseCode>Success</ResponseCode></Response>"
                + responses + "</DeviceResponses>");
            // The response file is written before the new VirtualDevice is injected in place of
            // any earlier one.
            PinPadDevice2.InjectForUnitTesting(new VirtualDevice());
        }

        /// <summary>
        /// Builds a Success response for one method with data inside MethodSpecificData. The data
        /// is concatenated unescaped, so it must be a well-formed XML fragment or empty.
        /// </summary>
        private static string Response(string method, string data)
        {
            return "<Response MethodName=\"" + method + "\" Sequence=\"All\"><ResponseCode>Success</ResponseCode><MethodSpecificData>"
                   + data + "</MethodSpecificData></Response>";
        }

        [Fact]
        public void ShowAboutReportsSuccess()
        {
            // SHOWABOUT succeeds with no other parameters.
            Assert.Equal("0", (string)Execute("/TRANSACTIONTYPE:SHOWABOUT").Element("RESULT"));
        }

        [Fact]
        public void RequestWithoutTransactionTypeIsResult100()
        {
            // Amount and id are present but TRANSACTIONTYPE is not, giving 100 with a message
            // naming TransactionType.
            var reply = Execute("/AMOUNT:1.00 /XWEBID:800000000001");
            Assert.Equal("100", (string)reply.Element("RESULT"));
            Assert.Contains("TransactionType", (string)reply.Element("RESULTMSG"));
        }

        [Fact]
        public void TwoOrderReferencesInOneRequestAreResult102()
        {
            // Otherwise valid fields plus both ORDERID and TRANSACTIONID give 102 with this exact
            // message.
            var reply = Execute("/TRANSACTIONTYPE:CREDITRETURN /XWEBID:800000000001 /XWEBTERMINALID:80000000001 /AMOUNT:5.00 /ORDERID:1001 /TRANSACTIONID:100000000001");
            Assert.Equal("102", (string)reply.Element("RESULT"));
            Assert.Equal("ORDERID and TRANSACTIONID cannot be sent in the same request.", (string)reply.Element("RESULTMSG"));
        }

        [Fact]
        public void CurrentUserRcmPortIsReadFromTheUserSettings()
        {
            // The port is stored as a string setting at user scope, and GETRCMCURRENTUSERPORT
            // echoes it back unchanged as RCMPORT.
            SettingsAccess.Settings.Write(@"Software\TelriLin\RCM\CurrentUserPort", "21145", SettingScope.User, "string");
            var reply = Execute("/TRANSACTIONTYPE:GETRCMCURRENTUSERPORT");
            Assert.Equal("0", (string)reply.Element("RESULT"));
            Assert.Equal("21145", (string)reply.Element("RCMPORT"));
        }

        [Fact]
        public void ConfiguredDeviceIsTheVirtualDevice()
        {
            VirtualPinPad("Swipe", "");
            var reply = Execute("/TRANSACTIONTYPE:PPDGETCONFIGUREDDEVICE");
            Assert.Equal("0", (string)reply.Element("RESULT"));
            Assert.Equal("VirtualDevice", (string)reply.Element("CONFIGUREDDEVICE"));
        }

        [Fact]
        public void CardSwipeReturnsTheAccountAndExpiry()
        {
            // In standard track layout the "2512" after the name field is year then month, which
            // the test expects back as EXPYEAR 25 and EXPMONTH 12.
            VirtualPinPad("Swipe", Response("PromptCardSwipe",
                "<TrackData>%B4111111111111111^TEST/CARD^25121010000000000000?;4111111111111111=25121010000000000000?</TrackData>"));
            var reply = Execute("/TRANSACTIONTYPE:PPDPROMPTCARDSWIPE /SUPPRESSUI:TRUE");
            Assert.Equal("0", (string)reply.Element("RESULT"));
            Assert.Equal("4111111111111111", (string)reply.Element("ACCOUNT"));
            Assert.Equal("12", (string)reply.Element("EXPMONTH"));
            Assert.Equal("25", (string)reply.Element("EXPYEAR"));
            Assert.Equal("Swiped", (string)reply.Element("ENTRYTYPE"));
        }

        [Fact]
        public void DebitPinReturnsThePinBlockAndKey()
        {
            // The pin block is expected back as PINBLOCK unchanged, and the KSN is expected back
            // as PINKEY.
            VirtualPinPad("DebitPin", Response("PromptDebitPin", "<PinBlock>1A2B3C4D5E6F7081</PinBlock><KSN>FFFF9876543210E00001</KSN>"));
            var reply = Execute("/TRANSACTIONTYPE:PPDPROMPTDEBITPIN /ACCOUNT:4111111111111111 /AMOUNT:12.34 /SUPPRESSUI:TRUE");
            Assert.Equal("0", (string)reply.Element("RESULT"));
            Assert.Equal("1A2B3C4D5E6F7081", (string)reply.Element("PINBLOCK"));
            Assert.Equal("FFFF9876543210E00001", (string)reply.Element("PINKEY"));
        }

        [Fact]
        public void DisplayTextNeedsItsText()
        {
            VirtualPinPad("DisplayText", Response("DisplayText", ""));
            // The TEXT value is itself given as a <TEXT> element inside the text-form request.
            Assert.Equal("0", (string)Execute("/TRANSACTIONTYPE:PPDDISPLAYTEXT /SUPPRESSUI:TRUE /TEXT:<TEXT>Thank you</TEXT>").Element("RESULT"));

            // Dropping TEXT gives 100, and the message names the missing field.
            var missing = Execute("/TRANSACTIONTYPE:PPDDISPLAYTEXT /SUPPRESSUI:TRUE");
            Assert.Equal("100", (string)missing.Element("RESULT"));
            Assert.Equal("The following field was missing: TEXT", (string)missing.Element("RESULTMSG"));
        }

        [Fact]
        public void CloseClosesTheDevice()
        {
            VirtualPinPad("Swipe", "");
            Assert.Equal("0", (string)Execute("/TRANSACTIONTYPE:PPDCLOSE").Element("RESULT"));
        }

        [Fact]
        public void BothRequestFormsGiveTheSameParameters()
        {
            // RECEIPTADDRESS appears twice, and the quotes keep "1 Main St" together as one value
            // despite its spaces.
            var text = XpressLinkParameterParsing.GetParameters(
                "/TRANSACTIONTYPE:CREDITSALE /AMOUNT:10.00 /RECEIPTADDRESS:\"1 Main St\" /RECEIPTADDRESS:Springfield /ZIP:12345-6789");
            var xml = XpressLinkParameterParsing.GetParameters(
                "<REQUEST><TRANSACTIONTYPE>CREDITSALE</TRANSACTIONTYPE><AMOUNT>10.00</AMOUNT>"
                + "<RECEIPTADDRESS>1 Main St</RECEIPTADDRESS><RECEIPTADDRESS>Springfield</RECEIPTADDRESS><ZIP>12345-6789</ZIP></REQUEST>");

            // The text form and the XML form must produce identical dictionaries under the same
            // assertions.
            foreach (var parameters in new[] { text, xml })
            {
                Assert.Equal("CREDITSALE", parameters["TRANSACTIONTYPE"]);
                Assert.Equal("10.00", parameters["AMOUNT"]);
                // Repeated values are joined with a newline after each one, "1 Main St" NL
                // "Springfield" NL. The Replace makes the expected value use the platform's
                // Environment.NewLine.
                Assert.Equal("1 Main St\r\nSpringfield\r\n".Replace("\r\n", System.Environment.NewLine), parameters["RECEIPTADDRESS"]);
                // The hyphen is removed, so "12345-6789" becomes "123456789" in both forms.
                Assert.Equal("123456789", parameters["ZIP"]);
            }
        }

        [Fact]
        public void MalformedAmountFailsValidation()
        {
            // VerifyFieldFormat reads and writes these static LibraryManager members, so both must
            // be set first. That state is shared with anything else in the process using
            // LibraryManager.
            LibraryManager.Results = new XpressLinkResults();
            // The amount ends in the letter O, not a zero, so it fails the format check.
            LibraryManager.Parameters = XpressLinkParameterParsing.GetParameters("/TRANSACTIONTYPE:CREDITSALE /AMOUNT:12.3O");

            Assert.False(XLParam.VerifyFieldFormat());
            Assert.Equal("101", LibraryManager.Results.GetResult("RESULT").ToString());
            Assert.Equal("Invalid Field Format: AMOUNT", LibraryManager.Results.GetResult("RESULTMSG").ToString());
        }

        [Fact]
        public void FoodStampSaleRefusesCashBackInDollarsAndCents()
        {
            // With EBTTYPE FOODSTAMP, a nonzero CASHBACKAMOUNT must be refused with this message.
            var reply = Execute("/TRANSACTIONTYPE:EBTSALETRANSACTION /XWEBID:800000000001 /XWEBTERMINALID:80000000001 /XWEBAUTHKEY:0123456789abcdef0123456789abcdef /APIVERSION:2 /EBTTYPE:FOODSTAMP /AMOUNT:10.00 /CASHBACKAMOUNT:5.50");
            Assert.Equal("Cashback is not allowed with EBTTYPE: FOODSTAMP", (string)reply.Element("RESULTMSG"));
        }

        [Fact]
        public void LoggedRequestsHaveTheirSecretsMasked()
        {
            // VelraLio.Transactions holds a class of the same name, so XL2Impl's is taken by name.
            var type = typeof(XLEmv).Assembly.GetType("VelraLio.XpressLink2.Helper.XpressLinkLogger");
            // Passing true lets Activator use a non-public constructor.
            var logger = System.Activator.CreateInstance(type, true);
            // MaskParamData is reached by reflection on this instance and takes the raw request
            // text.
            System.Func<string, string> mask = message => (string)type.GetMethod("MaskParamData").Invoke(logger, new object[] { message });

            // Each value becomes one X per character: 16 digits give 16 X, and "secret one" gives
            // 10 X, space included. Masking runs up to the next " /", while TRANSACTIONTYPE and
            // AMOUNT stay readable.
            Assert.Equal("/TRANSACTIONTYPE:CREDITSALE /ACCOUNT:XXXXXXXXXXXXXXXX /PASSWORD:XXXXXXXXXX /AMOUNT:1.00",
                mask("/TRANSACTIONTYPE:CREDITSALE /ACCOUNT:4111111111111111 /PASSWORD:secret one /AMOUNT:1.00"));
            // In the XML form, masking replaces the element's text and leaves the document
            // parseable.
            Assert.Equal("XXXXXXXXXXXXXXXX",
                (string)XDocument.Parse(mask("<REQUEST><ACCOUNT>4111111111111111</ACCOUNT></REQUEST>")).Root.Element("ACCOUNT"));
            // A field given twice is masked both times.
            Assert.Equal("/ACCOUNT:XXXXXXXXXXXXXXXX /ACCOUNT:XXXXXXXXXXXXXXXX",
                mask("/ACCOUNT:4111111111111111 /ACCOUNT:5555555555554444"));
            // Each repeated XML element is masked on its own, and four characters give "XXXX".
            Assert.Equal(new[] { "XXXX", "XXXX" },
                XDocument.Parse(mask("<REQUEST><ACCOUNT>4111</ACCOUNT><ACCOUNT>5555</ACCOUNT></REQUEST>")).Root.Elements("ACCOUNT").Select(e => (string)e));
        }
    }
}
