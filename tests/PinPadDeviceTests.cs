/*
 * Tests that drive PinPadDevice2 and its setup screens against the product's VirtualDevice, which
 * answers each call from an XML response file that every test writes into a fresh temporary
 * folder. The abstract base creates that folder, binds the install folder setting and a headless
 * status UI in the container, runs the DeviceAccessor static constructor and preloads the
 * dependency graphs, so all of this is in place before any test body runs. Each test calls Device,
 * which writes the response file and then injects a new VirtualDevice. Tests that replace
 * process-wide state (device interactions, message boxes, the setup model, the settings
 * repository) put it back in a finally block. Dispose closes the latest device before the base
 * rebinds registry settings and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using Common.Utilities.CommonImplementations;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.PhoneHome;
using Common.Utilities.IocClasses;
using Common.Utilities.Security.Data;
using Common.Utilities.Security.Data.EMV;
using Common.Utilities.Settings;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad;
using VelraLio.Hardware.PinPad.Classes;
using VelraLio.Hardware.PinPad.Devices;
using VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Rba;
using VelraLio.Hardware.PinPad.Devices.Virtual;
using VelraLio.Hardware.PinPad.Emv;
using VelraLio.Hardware.PinPad.Emv.Us;
using VelraLio.Hardware.PinPad.Models;
using VelraLio.Hardware.PinPad.UI.InterfaceImplementations;
using VelraLio.Hardware.PinPad.UI.Interfaces;
using Xunit;

// The pin pad tests, like the Common.Data ones, point the process-wide common application folder at
// their own folder: test classes must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RCM.Tests
{
    /// <summary>
    /// What the pin pad code needs around it here: the common application folder pointed at a
    /// fresh temporary folder holding the XpressLink2 folder an install has (through the
    /// "EEPCInstallFolderSettings" settings the folder is looked up with, bound to this folder for
    /// the test), and, as no display is at hand, a headless status window (IUiFactory) bound in
    /// the container before the device accessor builds its helpers.
    /// </summary>
    public abstract class PinPadTestEnvironment : IDisposable
    {
        /// <summary>
        /// The settings name the install folder is looked up under; the constructor binds the test
        /// folder to it and Dispose binds RegistrySettings back under the same name.
        /// </summary>
        private const string InstallFolderSettings = "EEPCInstallFolderSettings";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder and each
        /// folder is deleted by that test's Dispose.
        /// </summary>
        protected readonly string Dir;

        protected PinPadTestEnvironment()
        {
            // The "N" format gives 32 hex digits with no hyphens, so the folder name is a plain
            // PinPadTests prefix followed by those digits.
            Dir = Path.Combine(Path.GetTempPath(), "PinPadTests" + Guid.NewGuid().ToString("N"));
            // CreateDirectory makes every missing parent too, so this one call creates Dir,
            // XpressLink2, PinPadDevice and VirtualDevice, the folder ResponsesFile writes into.
            Directory.CreateDirectory(Path.Combine(Dir, "XpressLink2", "PinPadDevice", "VirtualDevice"));
            // From here on, a lookup under InstallFolderSettings gets an InstallFolder that
            // answers Dir for every name.
            Container.BindDirect<ISettings>(new InstallFolder(Dir), InstallFolderSettings);
            // This binding has to come before the class constructor below runs, because the
            // accessor's helpers are built there and must get the headless factory.
            Container.Bind<IUiFactory, HeadlessUi>();
            // The accessor builds its helpers (the CA key file among them) once per process; this
            // makes that happen here, not on a device's receive timer while a test is ending.
            RuntimeHelpers.RunClassConstructor(typeof(DeviceAccessor).TypeHandle);
            // The container runs an assembly's graph when the assembly loads. Under Mono a thread can
            // use an assembly that another thread (a test's, or a host's worker) has loaded but not
            // yet announced, so a test could run before these graphs did; they are run here, and a
            // second run binds nothing.
            global::XL2Impl.DependencyGraph.Load();
            global::Common.Data.DependencyGraph.Load();
            global::LansaTia.DependencyGraph.Load();
        }

        /// <summary>A port of 127.0.0.1 that nothing listens on, for a service the test starts.</summary>
        internal static int FreePort()
        {
            // Port 0 makes the operating system choose an unused loopback port; the chosen number
            // is read from LocalEndpoint once the listener has started.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopping the listener releases the port so the service the test starts can bind to
            // it.
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Starts a program with its output (and, when asked, its errors) read: a .exe through mono under
        /// Mono, a tool as it is. A program left running is not asked for its errors, which nothing reads.
        /// </summary>
        internal static Process Start(string file, string arguments, string folder = "", bool readErrors = false)
        {
            // Type.GetType("Mono.Runtime") is non-null only under Mono. For example,
            // Start("tool.exe", "-a") under Mono runs mono with the arguments "\"tool.exe\" -a",
            // while under .NET, or for a file that does not end in .exe, the file is started
            // directly.
            var mono = Type.GetType("Mono.Runtime") != null && file.EndsWith(".exe");
            // Redirecting output requires UseShellExecute to be false. Standard error is
            // redirected only when readErrors is set, so a caller that leaves a program running
            // never gets an error stream it would have to drain.
            return Process.Start(new ProcessStartInfo(mono ? "mono" : file, mono ? "\"" + file + "\" " + arguments : arguments)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = readErrors, WorkingDirectory = folder
            });
        }

        /// <summary>Runs a program to its exit, which must be 0, and hands back its output.</summary>
        internal static string Run(string file, string arguments, string folder = "")
        {
            // readErrors is true here, so both streams can be read below.
            using (var process = Start(file, arguments, folder, true))
            {
                // Output and errors are joined in that order, so the failure message and the value
                // returned both show standard output first.
                var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                // On a non-zero exit the assertion message contains the command line and
                // everything the program printed.
                Assert.True(process.ExitCode == 0, file + " " + arguments + ": " + output);
                return output;
            }
        }

        /// <summary>The updater service's incoming queue, read as the service reads it.</summary>
        internal static MessagingUtilities ServiceQueue()
        {
            return new MessagingUtilities(CalraNix.Common.Constants.MessageQueueIncoming, MessageFormater.Default, new MessageQueueImp(), false);
        }

        /// <summary>The sending side of the tray's queue, as the installer service binds it.</summary>
        internal static MessagingUtilities TrayQueue()
        {
            return new MessagingUtilities(CalraNix.Common.Constants.MessageQueueOutgoing, MessageFormater.Text, new MessageQueueImp());
        }

        public virtual void Dispose()
        {
            // Putting the registry-backed singleton back under the install folder name means code
            // running after the test no longer resolves the deleted folder.
            Container.Bind<ISettings, RegistrySettings>(IocBindingType.Singleton, InstallFolderSettings);
            // Deleting recursively removes the response file, signature captures and slide folders
            // that tests create under Dir.
            Directory.Delete(Dir, true);
        }

        /// <summary>The install folder setting, answering with the test's folder.</summary>
        private class InstallFolder : ISettings
        {
            private readonly string _dir;

            public InstallFolder(string dir)
            {
                _dir = dir;
            }

            /// <summary>
            /// Name and scope are ignored, so every setting read through this binding answers the
            /// test folder. Writes and deletes are refused by returning false.
            /// </summary>
            public string Read(string name, SettingScope scope = SettingScope.Machine) { return _dir; }
            public bool Write(string name, string value, SettingScope scope = SettingScope.Machine, string type = "string") { return false; }
            public bool Delete(string name, SettingScope scope) { return false; }
        }

        /// <summary>The status window, headless: no screen is ever shown when status UI is suppressed.</summary>
        private class HeadlessUi : IUiFactory
        {
            /// <summary>
            /// Of all these factory methods, only ReturnPinPadStatus returns an object; every other
            /// window the code asks for comes back null.
            /// </summary>
            public IPinPadDebitOrCredit ReturnPinPadDebitOrCredit() { return null; }
            public IPinPadDeviceUpdate ReturnPinPadDeviceUpdate() { return null; }
            public IPinPadLoadForms ReturnPinPadLoadForms() { return null; }
            public IPinPadPleaseWait ReturnPinPadPleaseWait() { return null; }
            public IPinPadSetup ReturnPinPadSetup() { return null; }
            public IPinPadSlideShowSetup ReturnPinPadSlideShowSetup() { return null; }
            public IPinPadStatus ReturnPinPadStatus() { return new HeadlessStatus(); }
            public IDeviceFormsHelper DeviceFormsHelper() { return null; }
            public IPinPadDeviceBtOutOfRange ReturnPinPadBtOutOfRange() { return null; }
            public IPinPadUpdateSchedule ReturnPinPadUpdateSchedule() { return null; }
        }

        private class HeadlessStatus : IPinPadStatus
        {
            /// <summary>
            /// Any attempt to actually show a status screen throws, so a test path that reaches the
            /// status window while UI is meant to be suppressed fails loudly instead of drawing.
            /// </summary>
            public ResponseCodes ShowScreen(Features operation) { throw new InvalidOperationException("status UI is suppressed"); }
            public void SetUiSupression(bool suppressUi) { }
            public void UpdatePcSignature(string signatureFile) { }
            public void DisableCancel() { }
            public void EnableCancel() { }
            public void SetClosing() { }
            public void Dispose() { }
        }
    }

    /// <summary>Records the message boxes the code shows instead of showing them, and gives Answer.</summary>
    internal class MessageBoxes : ICrossPlatformUtilities
    {
        /// <summary>
        /// Shown and Captions are filled together, so a message and its caption share the same
        /// index.
        /// </summary>
        public readonly List<string> Shown = new List<string>();
        public readonly List<string> Captions = new List<string>();
        /// <summary>
        /// This one answer is returned for every box, so a test that sets Yes accepts every
        /// question the code asks.
        /// </summary>
        public CrossPlatformDialogResults Answer = CrossPlatformDialogResults.Ok;

        public CrossPlatformDialogResults GenerateMessageBox(string message, string caption, CrossPlatformMessageBoxIcon icon = CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons buttons = CrossPlatformMessageBoxButtons.Ok)
        {
            Shown.Add(message);
            Captions.Add(caption);
            return Answer;
        }

        /// <summary>
        /// Reports no device ports at all.
        /// </summary>
        public Dictionary<string, string> GetCrossPlatformDevicePort() { return new Dictionary<string, string>(); }

        /// <summary>
        /// The file dialog always cancels and hands back a null file name.
        /// </summary>
        public CrossPlatformDialogResults ShowOpenFileDialog(out string fileName, string fileFormat)
        {
            fileName = null;
            return CrossPlatformDialogResults.Cancel;
        }
    }

    /// <summary>
    /// PinPadDevice2 driven as XpressLink2 drives it (status UI suppressed), on the product's
    /// VirtualDevice, which answers from DeviceResponses.xml in the common application folder. The
    /// device is handed in through PinPadDevice2.InjectForUnitTesting, so no process-wide
    /// debug-secure mode is needed.
    /// </summary>
    public class PinPadDeviceTests : PinPadTestEnvironment
    {
        /// <summary>
        /// Track 1 begins with %B and track 2 with ;, and after the = in track 2 the expiry is
        /// YYMM. So 2512 gives the expiry year 25 and month 12 that the swipe test asserts.
        /// </summary>
        private const string Track = "%B4111111111111111^TEST/CARD^25121010000000000000?;4111111111111111=25121010000000000000?";
        /// <summary>
        /// Holds the device from the latest Device call so Dispose can close it.
        /// </summary>
        private PinPadDevice2 _ppd;

        private string ResponsesFile
        {
            // Lies in the VirtualDevice folder the base constructor creates.
            get { return Path.Combine(Dir, "XpressLink2", "PinPadDevice", "VirtualDevice", "DeviceResponses.xml"); }
        }

        public override void Dispose()
        {
            // The null check covers tests that never call Device. Closing happens before
            // base.Dispose deletes the folder that holds the response file.
            _ppd?.Close();
            base.Dispose();
        }

        /// <summary>Writes the response file, then opens PinPadDevice2 on a fresh VirtualDevice.</summary>
        private PinPadDevice2 Device(string features, string responses, string init = "Success")
        {
            // Every file answers SupportsFeature, Init and Close with Sequence All. Init answers
            // with the init argument, so passing "DeviceInitError" makes opening the device fail.
            // The caller's responses are appended after these three.
            File.WriteAllText(ResponsesFile,
                "<DeviceResponses><Response MethodName=\"SupportsFeature\" Sequence=\"All\"><ResponseCode>Success</ResponseCode>"
                + "<MethodSpecificData><FeatureList>" + features + "</FeatureList></MethodSpecificData></Response>"
                + "<Response MethodName=\"Init\" Sequence=\"All\"><ResponseCode>" + init + "</ResponseCode></Response>"
                + "<Response MethodName=\"Close\" Sequence=\"All\"><ResponseCode>Success</ResponseCode></Response>"
                + responses + "</DeviceResponses>");
            // Both suppression flags are set as XpressLink2 sets them; the status-window test
            // turns them off again.
            _ppd = new PinPadDevice2 { SuppressStatusUi = true, SuppressUiPrompts = true };
            // The device is injected only after the response file for this call has been written.
            PinPadDevice2.InjectForUnitTesting(new VirtualDevice());
            return _ppd;
        }

        private static string Supported(params string[] features)
        {
            // Init and Close are always listed as supported. Supported("Swipe"), for instance,
            // yields three Feature elements, and Supported() yields only the first two.
            var sb = new StringBuilder("<Feature FeatureName=\"Init\" Support=\"True\" /><Feature FeatureName=\"Close\" Support=\"True\" />");
            foreach (var feature in features)
                sb.Append("<Feature FeatureName=\"" + feature + "\" Support=\"True\" />");
            return sb.ToString();
        }

        private static string Response(string method, string data)
        {
            // The response code is always Success, and data is placed unchanged inside
            // MethodSpecificData; an empty string gives an empty element.
            return "<Response MethodName=\"" + method + "\" Sequence=\"All\"><ResponseCode>Success</ResponseCode><MethodSpecificData>"
                   + data + "</MethodSpecificData></Response>";
        }

        [Fact]
        public void SecureCardSwipeReturnsTheCardDataOfTheResponseFileEncryptedWithTheCallersKey()
        {
            // Only the public part of this 1024-bit key is exported; its modulus, as hex, is the
            // caller's key the card data is encrypted with.
            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                var ppd = Device(Supported("Swipe"), Response("PromptCardSwipe", "<TrackData>" + Track + "</TrackData>"));
                var modulus = StringUtilities.GetHexString(rsa.ExportParameters(false).Modulus);

                SecureCardData card;
                Assert.Equal(ResponseCodes.Success, ppd.PromptSecureCardSwipe(new SecureCardData(modulus), out card));

                Assert.Equal(CardEntryMethods.Swiped, card.CardEntryMethod);
                Assert.Equal("4111111111111111", SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.CcNumber, card).ToString());
                Assert.Equal("12", SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.ExpMonth, card).ToString());
                Assert.Equal("25", SecureCardDataInternalValueUtility.GetValue(InternalDataTypeToReturn.ExpYear, card).ToString());
                // Decrypt with false uses PKCS#1 v1.5 padding, so this succeeds only if the card
                // data was encrypted under that padding with the exported modulus.
                var clear = Encoding.UTF8.GetString(rsa.Decrypt(StringUtilities.GetBytesFromHexString(card.EncryptedCardData), false));
                Assert.StartsWith("<Track>", clear);
                // The decrypted text carries the track 2 number and expiry, here
                // 4111111111111111=2512.
                Assert.Contains("4111111111111111=2512", clear);

                // A copy of the card carries its entry method and encrypted data.
                var copy = (SecureCardData)card.Clone();
                Assert.Equal(CardEntryMethods.Swiped, copy.CardEntryMethod);
                Assert.Equal(card.EncryptedCardData, copy.EncryptedCardData);
            }
        }

        [Fact]
        public void DebitPinPromptReturnsThePinBlockAndKeySerialNumber()
        {
            var ppd = Device(Supported("DebitPin"),
                Response("PromptDebitPin", "<PinBlock>1A2B3C4D5E6F7081</PinBlock><KSN>FFFF9876543210E00001</KSN>"));

            string pinBlock, ksn;
            // The card number and the amount are both passed as strings.
            Assert.Equal(ResponseCodes.Success, ppd.PromptDebitPin("4111111111111111", "12.34", out pinBlock, out ksn));
            Assert.Equal("1A2B3C4D5E6F7081", pinBlock);
            Assert.Equal("FFFF9876543210E00001", ksn);
        }

        [Fact]
        public void EmvFinishUpdatesTheCardTheStartRead()
        {
            var ppd = Device(Supported("Emv", "EmvStartTransaction", "EmvCompleteTransaction", "CountryUs"),
                Response("EmvStartTransaction", "<EmvStart><CardEntryMethod>ProximityReader</CardEntryMethod><CountryCode>840</CountryCode>"
                    + "<TrackData>;4111111111111111=25121010000000000000?</TrackData><VirtualEmvData>"
                    + "<EMVApplicationCryptogram>0102030405060708</EMVApplicationCryptogram>"
                    + "<EMVTerminalVerificationResults>0000008000</EMVTerminalVerificationResults>"
                    + "<PinVerified>true</PinVerified></VirtualEmvData></EmvStart>")
                + Response("EMVFinishTransaction", "<EmvFinish><VirtualEmvData><EMVResponseCode>3030</EMVResponseCode>"
                    + "<EMVTerminalVerificationResults>0000008001</EMVTerminalVerificationResults></VirtualEmvData></EmvFinish>"));

            EmvCardData started;
            var parameters = new UsEmvParameters { Amount = 1234, TransactionType = TransactionTypes.CreditPurchase };
            // The start response lists ProximityReader as the entry method and carries its EMV
            // values inside VirtualEmvData, from which the tags asserted below are taken.
            Assert.Equal(ResponseCodes.Success, ppd.EmvStartTransaction(parameters, out started));
            Assert.IsType<UsEmvCardData>(started);
            Assert.Equal(CardEntryMethods.ProximityReader, started.CardEntryMethod);
            // The hex 0102030405060708 from the response becomes the eight bytes 1 through 8.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, started.Tags[EmvTags.ApplicationCryptogram]);
            Assert.True(((UsEmvCardData)started).PinEntrySuccessful);

            EmvCardResponse finished;
            var processorResponse = new EmvProcessorResponse { Decision = HostDecision.Approved, TransactionType = TransactionTypes.CreditPurchase };
            Assert.Equal(ResponseCodes.Success, ppd.EmvFinishTransaction(processorResponse, out finished));
            // The finish response's 3030 becomes the bytes 0x30 0x30, and its verification results
            // 0000008001 replace the start's 0000008000, giving {0,0,0,0x80,1}. The cryptogram is
            // missing from the finish response yet still present, so the final card data holds the
            // start's tags with the finish's values laid over them.
            Assert.Equal(new byte[] { 0x30, 0x30 }, finished.FinalCardData.Tags[EmvTags.AuthorisationResponseCode]);
            Assert.Equal(new byte[] { 0, 0, 0, 0x80, 1 }, finished.FinalCardData.Tags[EmvTags.TerminalVerificationResults]);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, finished.FinalCardData.Tags[EmvTags.ApplicationCryptogram]);

            // A card read by chip, which brings no EMV data at start, is kept for the finish too.
            ppd = Device(Supported("Emv", "EmvStartTransaction", "EmvCompleteTransaction", "CountryUs"),
                Response("EmvStartTransaction", "<EmvStart><CardEntryMethod>ChipReader</CardEntryMethod><CountryCode>840</CountryCode>"
                    + "<TrackData>;4111111111111111=25121010000000000000?</TrackData></EmvStart>")
                + Response("EMVFinishTransaction", "<EmvFinish><VirtualEmvData><EMVResponseCode>3030</EMVResponseCode></VirtualEmvData></EmvFinish>"));
            // Here the start response has no VirtualEmvData, so the started card holds no tags
            // from the device, yet the finish still succeeds and carries the 3030 response code.
            Assert.Equal(ResponseCodes.Success, ppd.EmvStartTransaction(parameters, out started));
            Assert.Equal(ResponseCodes.Success, ppd.EmvFinishTransaction(processorResponse, out finished));
            Assert.Equal(new byte[] { 0x30, 0x30 }, finished.FinalCardData.Tags[EmvTags.AuthorisationResponseCode]);
        }

        [Fact]
        public void SignatureCapturedAsBitmapIsReturnedAsPngInBase64()
        {
            // The capture file sits directly in Dir; the PNG the device code writes appears beside
            // it under the same name.
            var capture = Path.Combine(Dir, "Signature_1.bmp");
            // A 40 by 20 white image with a black horizontal line at y = 10, running from x = 5 to
            // x = 35.
            using (var bitmap = new Bitmap(40, 20))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.White);
                    graphics.DrawLine(Pens.Black, 5, 10, 35, 10);
                }
                bitmap.Save(capture, ImageFormat.Bmp);
            }
            var ppd = Device(Supported("Signature"), Response("PromptSignature", "<FileName>" + capture + "</FileName>"));

            string fileName, base64;
            // A PNG returned as Base64 is asked for; the false argument is passed as XpressLink2
            // would pass it here.
            Assert.Equal(ResponseCodes.Success, ppd.PromptSignatureEx("Sign", false, SignatureFileFormat.Png, ReturnSignatureFormat.Base64, out fileName, out base64));

            // Base64 alone blanks the path; the PNG written beside the capture is what is returned.
            Assert.Equal("", fileName);
            // ChangeExtension turns Signature_1.bmp into Signature_1.png.
            Assert.True(File.Exists(Path.ChangeExtension(capture, ".png")));
            using (var png = new Bitmap(new MemoryStream(Convert.FromBase64String(base64))))
            {
                Assert.Equal(ImageFormat.Png, png.RawFormat);
                Assert.Equal(new Size(40, 20), png.Size);
                // Pixel (20, 10) lies on the drawn line and must stay dark, while (20, 3) lies in
                // the white area. This shows the image was converted rather than left blank.
                Assert.True(png.GetPixel(20, 10).GetBrightness() < 0.5f);
                Assert.True(png.GetPixel(20, 3).GetBrightness() > 0.5f);
            }
        }

        [Fact]
        public void FeatureQueryAnswersFromTheResponseFile()
        {
            // Signature is listed with Support False and Emv is not listed at all; both must read
            // as unsupported. No method responses are given.
            var ppd = Device(Supported("Swipe") + "<Feature FeatureName=\"Signature\" Support=\"False\" />", "");

            bool swipe, signature, emv;
            Assert.Equal(ResponseCodes.Success, ppd.SupportsFeature(Features.Swipe, out swipe));
            Assert.Equal(ResponseCodes.Success, ppd.SupportsFeature(Features.Signature, out signature));
            // An unsupported feature still gives Success as the query's result, with false in the
            // out value.
            Assert.Equal(ResponseCodes.Success, ppd.SupportsFeature(Features.Emv, out emv));
            Assert.True(swipe);
            Assert.False(signature);
            Assert.False(emv);

            string pinBlock, ksn;
            // DebitPin is not in the feature list, so the prompt is refused with
            // NotSupportedByDevice before any PromptDebitPin response would be needed.
            Assert.Equal(ResponseCodes.NotSupportedByDevice, ppd.PromptDebitPin("4111111111111111", "1.00", out pinBlock, out ksn));
        }

        [Fact]
        public void DebitOrCreditPromptWithTheStatusWindowShownReturnsTheDevicesAnswer()
        {
            var ppd = Device(Supported("PromptDebitCredit"), Response("PromptDebitOrCredit", "<Selection>Debit</Selection>"));
            // The headless interactions are saved so the finally block can restore them for the
            // tests that follow.
            var headless = DeviceAccessor.DeviceInteractions;
            // A real UiFactory replaces the headless one, so a status window is actually created
            // for this prompt.
            DeviceAccessor.DeviceInteractions = new DeviceInteractions(new UiFactory());
            try
            {
                // Both flags are turned off after Device has set them, so the prompt runs with the
                // status window shown.
                ppd.SuppressStatusUi = false;
                ppd.SuppressUiPrompts = false;

                // The status window closes itself when the device answers; that close is no user cancel.
                CardTypes cardType;
                Assert.Equal(ResponseCodes.Success, ppd.PromptDebitOrCredit(out cardType));
                Assert.Equal(CardTypes.Debit, cardType);
            }
            finally
            {
                DeviceAccessor.DeviceInteractions = headless;
            }
        }

        [Fact]
        public void SlideShowSetupListsTheModelsSlidesAndRenumbersTheRestAfterADelete()
        {
            // The slide folder is named after the device model, under PinPadDevice in the install
            // folder. It holds AD1.JPG and AD2.JPG, whose contents let the renumbering be checked.
            var slides = Path.Combine(Dir, "XpressLink2", "PinPadDevice", "Ingenico iSC480 (US EMV)", "Slides");
            Directory.CreateDirectory(slides);
            File.WriteAllText(Path.Combine(slides, "AD1.JPG"), "first");
            File.WriteAllText(Path.Combine(slides, "AD2.JPG"), "second");
            // The setup model belongs to the static DeviceAccessor and is shared by every test, so
            // its Ppd and SlideShowSetup are saved here and restored in finally.
            var model = DeviceAccessor.DeviceSetup.SetupModel;
            var ppd = model.Ppd;
            var slideShow = model.SlideShowSetup;
            // As PinPadDevice2.SlideShowSetup sets them up before it opens the window.
            model.Ppd = new RbaIsc480UsEmv();
            model.SlideShowSetup = new ModelDeviceSlideShowSetup();
            // Every message box is answered Yes, so any confirmation the delete asks for goes
            // ahead.
            CrossPlatformUtilities.InjectForUnitTesting(new MessageBoxes { Answer = CrossPlatformDialogResults.Yes });
            try
            {
                var setup = new DeviceSlideShowSetup(null);
                setup.GetDeviceSettings();
                setup.LocateCurrentImages();
                // The names are sorted, so the test does not depend on the order in which they are
                // listed.
                Assert.Equal(new[] { "AD1.JPG", "AD2.JPG" }, model.SlideShowSetup.ImageList.OrderBy(name => name));

                Assert.True(setup.DeleteSlide("AD1.JPG"));
                // After AD1.JPG is deleted, AD2.JPG is renamed to AD1.JPG, leaving one file whose
                // content is "second".
                Assert.Equal(new[] { "AD1.JPG" }, Directory.GetFiles(slides).Select(Path.GetFileName));
                Assert.Equal("second", File.ReadAllText(Path.Combine(slides, "AD1.JPG")));
            }
            finally
            {
                // Passing null puts back the utilities used outside tests.
                CrossPlatformUtilities.InjectForUnitTesting(null);
                model.Ppd = ppd;
                model.SlideShowSetup = slideShow;
            }
        }

        /// <summary>Settings kept in memory, read and written by name as the registry keeps them.</summary>
        private class MemorySettings : ISettings
        {
            private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
            /// <summary>
            /// Reading a name that was never written gives null.
            /// </summary>
            public string Read(string name, SettingScope scope = SettingScope.Machine) { string value; return _values.TryGetValue(name, out value) ? value : null; }
            public bool Write(string name, string value, SettingScope scope = SettingScope.Machine, string type = "string") { _values[name] = value; return true; }
            /// <summary>
            /// Delete returns false for a name that is not stored.
            /// </summary>
            public bool Delete(string name, SettingScope scope) { return _values.Remove(name); }
        }

        [Fact]
        public void SetupStepsThatFailOnTheDeviceKeepTheStoredDevice()
        {
            // The setting name under which the configured device model is stored.
            const string ConfiguredDevice = @"SOFTWARE\PIN Pad Device\Pin Pad";
            // Opening fails because Init answers DeviceInitError; the setup code works through the
            // injected VirtualDevice, not through this PinPadDevice2.
            Device(Supported(), "", init: "DeviceInitError");
            var stored = new MemorySettings();
            stored.Write(ConfiguredDevice, "Ingenico iSC480");
            var repository = PinPadDevice2.DeviceSettingRepository;
            // Storage over the in-memory settings means setup saves land in stored rather than in
            // the registry; the original repository is restored in finally.
            PinPadDevice2.DeviceSettingRepository = new VelraLio.Hardware.PinPad.Helper.DeviceSettingStorage(stored);
            var model = DeviceAccessor.DeviceSetup.SetupModel;
            var ppd = model.Ppd;
            var originalName = model.OriginalDeviceName;
            model.Ppd = new VirtualDevice();
            model.OriginalDeviceName = "Ingenico iSC480";
            var messages = new MessageBoxes { Answer = CrossPlatformDialogResults.Yes };
            CrossPlatformUtilities.InjectForUnitTesting(messages);
            try
            {
                // The device test fails at Init, and the stored model name must still be the
                // original one.
                DeviceAccessor.DeviceSetup.RunTest();
                Assert.Equal("Ingenico iSC480", stored.Read(ConfiguredDevice));

                // A fresh response file and VirtualDevice, again failing at Init, are needed
                // before LoadSettings opens the device.
                Device(Supported(), "", init: "DeviceInitError");
                DeviceAccessor.DeviceSetup.LoadSettings();
                Assert.Equal("Ingenico iSC480", stored.Read(ConfiguredDevice));
                // Exactly two boxes with this text are expected: one from RunTest and one from
                // LoadSettings.
                Assert.Equal(2, messages.Shown.Count(message => message == "Unable to initialize device"));

                // The virtual pin pad sets no Canadian language, so accepting it fails after the save.
                Device(Supported("LanguageSelection"), Response("ValidateDevice", ""));
                // The model gets a new VirtualDevice that reads the response file just written,
                // which has ValidateDevice and LanguageSelection.
                model.Ppd = new VirtualDevice();
                Assert.False(DeviceAccessor.DeviceSetup.AcceptClose());
                // Even though AcceptClose returns false, the stored name still reads the original
                // model.
                Assert.Equal("Ingenico iSC480", stored.Read(ConfiguredDevice));
            }
            finally
            {
                CrossPlatformUtilities.InjectForUnitTesting(null);
                PinPadDevice2.DeviceSettingRepository = repository;
                model.Ppd = ppd;
                model.OriginalDeviceName = originalName;
            }
        }

        [Fact]
        public void OperationOnADeviceThatFailsToOpenReturnsTheInitResult()
        {
            // A PromptDebitPin response exists, but Init fails, so it is never reached.
            var ppd = Device(Supported("DebitPin"),
                Response("PromptDebitPin", "<PinBlock>1A2B3C4D5E6F7081</PinBlock><KSN>FFFF9876543210E00001</KSN>"),
                init: "DeviceInitError");

            string pinBlock, ksn;
            // The Init result is returned as the prompt's result.
            Assert.Equal(ResponseCodes.DeviceInitError, ppd.PromptDebitPin("4111111111111111", "12.34", out pinBlock, out ksn));
            // The pin block out value is set to an empty string, not left null.
            Assert.Equal("", pinBlock);
        }
    }
}
