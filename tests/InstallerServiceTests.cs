/*
 * Runs the installer service's classes in-process, with a recorded log and a settable clock,
 * against the real registry and message queues. The constructor loads the service's dependency
 * graph and rebinds the logger and time helper to RecordedLog and Clock. It then clears the
 * schedule key, drains both queues, writes API credentials and two public keys into the token
 * store and refreshes it. Dispose clears the key again, restores the real time helper and drains
 * the tray queue. The tests queue install messages, read computed start times and check descriptor
 * and hash-list signatures made with keys created here. The last test builds signed packages with
 * external tools and installs one through a local package API process; asserts read log lines and
 * tray notices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using BravaTo.Models;
using BravaTo.Utilities;
using CalraNix.Common.EzUpdate;
using Common.Data.Security;
using Common.PhoneHomeService.Helpers;
using Common.Utilities.CommonImplementations;
using Common.Utilities.Ioc;
using Common.Utilities.Logging;
using Common.Utilities.PhoneHome;
using Common.Utilities.PhoneHome.Models;
using Common.Utilities.Security.Data;
using Microsoft.Win32;
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Xunit;
using TimeHelper = BravaTo.Utilities.TimeHelper;

namespace RCM.Tests
{
    /// <summary>
    /// The installer service (BravaTo) as BravaTo.exe joins it (its DependencyGraph, BravaTo's schedule
    /// classes, its log recorded): the install queue to the schedule, the start times, the descriptor
    /// and hash list signatures, and whole installs against the package API stand-in
    /// (stubs/PackageApi), which needs the README's hosts entry and certificate trust.
    /// </summary>
    public class InstallerServiceTests : PinPadTestEnvironment
    {
        /// <summary>
        /// Holds WhenToInstall, DaysToInstall, StartTime and EndTime. It is deleted before and
        /// after each test, so the service sees no schedule unless a test writes one.
        /// </summary>
        private const string ScheduleKey = @"SOFTWARE\TelriLin\Updater\InstallerService";
        /// <summary>
        /// Bound as the time helper, so setting _clock.At moves the service's idea of now.
        /// </summary>
        private readonly Clock _clock = new Clock();
        private readonly RecordedLog _log = new RecordedLog();
        /// <summary>
        /// The queue the service reads install requests from, with messages in XML form.
        /// </summary>
        private readonly MessagingUtilities _installQueue = new MessagingUtilities("OeuInstallQueue", MessageFormater.Xml, new MessageQueueImp());
        private readonly MessagingUtilities _trayQueue = TrayQueue();
        /// <summary>
        /// Two separate RSA key pairs: _metadataKey signs descriptors and _packageKey signs hash
        /// lists. Only their public halves go into the token store.
        /// </summary>
        private readonly AsymmetricCipherKeyPair _metadataKey = NewKey();
        private readonly AsymmetricCipherKeyPair _packageKey = NewKey();

        public InstallerServiceTests()
        {
            // Loads the service's default bindings first, so the Bind calls after it replace the
            // logger, time helper and schedule config reader and writer.
            global::BravaTo.DependencyGraph.Load();
            Container.BindDirect<ILogger>(_log, "LoggerForOEUInstallService");
            Container.BindDirect<ITimeHelper>(_clock, null);
            Container.Bind<IEzUpdateConfigRead, BravaTo.Utilities.EzUpdateConfigRead>();
            Container.Bind<IEzUpdateConfigWrite, BravaTo.Utilities.EzUpdateConfigWrite>();
            // The false argument means no exception when the key is absent.
            Registry.LocalMachine.DeleteSubKeyTree(ScheduleKey, false);
            // Reading up to int.MaxValue messages empties whatever earlier runs left in the
            // queues.
            _installQueue.GetMessages(int.MaxValue);
            _trayQueue.GetMessages(int.MaxValue);
            // The key and secret match the --secret the package API process is started with, and
            // the two PEM public keys serve the metadata and package signature checks.
            // RefreshAllTokens reloads the vault so the verifiers see them.
            PhoneHomeTests.WriteTokenSet(Path.Combine(Dir, "XpressLink2", "Settings.xdb"),
                PhoneHomeTests.Token("ApigeeKey.PinPadModelUpdateTest", "test-key"),
                PhoneHomeTests.Token("ApigeeSecret.PinPadModelUpdateTest", "test-secret"),
                PhoneHomeTests.Token("PublicKey.MetadataSignatureVerifyTEST", Pem(_metadataKey.Public)),
                PhoneHomeTests.Token("PublicKey.PackageSignatureVerifyTEST", Pem(_packageKey.Public)));
            Container.Get<ITokenVault>().RefreshAllTokens();
        }

        public override void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(ScheduleKey, false);
            // Rebinds the real time helper so later tests do not use this instance's clock.
            Container.Bind<ITimeHelper, TimeHelper>();
            _trayQueue.GetMessages(int.MaxValue);
            base.Dispose();
        }

        /// <summary>BravaTo's time helper on a clock the test sets (the real one while unset).</summary>
        private class Clock : TimeHelper
        {
            public DateTime? At;

            /// <summary>
            /// While At is null the real time is used; tests set it to place now before, inside or
            /// after the install window.
            /// </summary>
            public override DateTime Now => At ?? DateTime.Now;
        }

        /// <summary>The service's log, kept in memory.</summary>
        private class RecordedLog : ILogger
        {
            public readonly List<string> Lines = new List<string>();

            public LoggingLevel CurrentLevel { get; set; } = LoggingLevel.DebugDetail;
            /// <summary>
            /// Every overload ends here. Only the text is kept and the level is ignored. The lock
            /// guards Lines because the log can be written on other threads while the test reads
            /// it.
            /// </summary>
            public void Log(string message, LoggingLevel level = LoggingLevel.Message) { lock (Lines) Lines.Add(message); }
            public void Log(SensitiveString message, LoggingLevel level = LoggingLevel.Message) { Log(message.ToString(), level); }
            public bool LogMessage(string message) { Log(message); return true; }
            public bool LogMessage(SensitiveString message) { return LogMessage(message.ToString()); }
            public bool LogError(string message) { Log(message, LoggingLevel.Error); return true; }
            public bool LogError(SensitiveString message) { return LogError(message.ToString()); }
            public bool LogException(Exception ex, bool critical = false) { return LogError(ex.Message); }

            /// <summary>
            /// Matches a whole line exactly, not a substring.
            /// </summary>
            public bool Has(string line) { lock (Lines) return Lines.Contains(line); }
        }

        private static AsymmetricCipherKeyPair NewKey()
        {
            var generator = new RsaKeyPairGenerator();
            // Fresh 2048-bit keys for each test instance.
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            return generator.GenerateKeyPair();
        }

        /// <summary>
        /// Public halves go into the token store as PEM, and the private metadata key is written to
        /// metadata.pem for the package API process.
        /// </summary>
        private static string Pem(object key)
        {
            var text = new StringWriter();
            var writer = new PemWriter(text);
            writer.WriteObject(key);
            writer.Writer.Flush();
            return text.ToString();
        }

        /// <summary>RSA-SHA512 (PKCS#1) of the text, as the package API and the publisher sign.</summary>
        private static byte[] Sign(AsymmetricCipherKeyPair key, string text)
        {
            // The cast to RsaPrivateCrtKeyParameters holds because RsaKeyPairGenerator produces
            // CRT private keys; the UTF-8 bytes of the text are what is signed.
            return DotNetUtilities.ToRSA((Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters)key.Private)
                .SignData(Encoding.UTF8.GetBytes(text), HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1);
        }

        private void Queue(string packageId, string messageId)
        {
            // Every request asks for download and install now; PackageId and MessageId are what
            // the selection compares.
            _installQueue.SendMessage(new ModelEzUpdateMessage { MessageType = MessageType.EzUpdate, PackageId = packageId, MessageId = messageId, InstallType = PhoneHomeResponseStatus.DownloadAndInstallNow });
        }

        private List<string> TrayNotices()
        {
            // Formats each of up to 10 tray messages as "type: content" for whole-string asserts.
            return _trayQueue.GetMessages(10).Cast<ModelMessageNotification>().Select(m => m.MessageType + ": " + m.MessageContent).ToList();
        }

        [Fact]
        public void TheFirstMessageOfEachPackageIsKeptAndTheHighestMessageIdIsScheduledWithATrayNotice()
        {
            // Anytime places the start one minute after the clock's now.
            Registry.LocalMachine.CreateSubKey(ScheduleKey).SetValue("WhenToInstall", "Anytime");
            _clock.At = DateTime.Now.AddHours(1);
            Queue("pkgA", "1");
            Queue("pkgA", "5");
            // A notification on the install queue is not an install request; the test expects it
            // to be logged as "Error in message queue" and skipped.
            _installQueue.SendMessage(new ModelMessageNotification { MessageId = "9", MessageContent = "not an install" });
            Queue("pkgB", "3");
            var handler = Container.Get<IEzUpdateHandler>();

            // Handles the queue once and stops the handler's timer before the asserts.
            handler.CheckForAndHandleMessages();
            ((EzUpdateHandler)handler).StopTimer();

            // pkgA's later message (5) is dropped, so pkgB's 3 beats pkgA's 1; the notification is skipped.
            Assert.True(_log.Has("Selected Package Id : pkgB"), string.Join("\n", _log.Lines));
            Assert.True(_log.Has("Selected Package Message Id : 3"));
            Assert.True(_log.Has("Error in message queue"));
            // Worked example: with the clock at 14:30, the notice names that weekday and "2:31
            // PM".
            var start = _clock.At.Value.AddMinutes(1);
            Assert.Equal(new[] { $"DisplayMessage: An update is available and scheduled to be run on {start.DayOfWeek} at {start:h:mm tt}." }, TrayNotices());
            // The handler has consumed every message, including the dropped and invalid ones.
            Assert.Empty(_installQueue.GetMessages(10));
        }

        [Fact]
        public void TheServiceWritesTheDefaultScheduleAndStartTimesFollowTheWindowAndTheDays()
        {
            var service = Container.Get<IInstallerService>();
            // Starting writes the default schedule because the key was cleared; the service is
            // stopped straight away and only the registry it wrote is checked.
            service.Start();
            ((InstallerService)service).Stop();
            using (var key = Registry.LocalMachine.OpenSubKey(ScheduleKey))
            {
                // Expected defaults: Daily, all seven days, and a window from 02:00 to 05:00
                // today.
                Assert.Equal(new object[] { "Daily", "Monday,Tuesday,Wednesday,Thursday,Friday,Saturday,Sunday", DateTime.Today.AddHours(2), DateTime.Today.AddHours(5) },
                    new object[] { key.GetValue("WhenToInstall"), key.GetValue("DaysToInstall"), DateTime.Parse((string)key.GetValue("StartTime")), DateTime.Parse((string)key.GetValue("EndTime")) });
            }

            var schedule = Container.Get<IEzUpdateConfigWrite>();
            var start = Container.Get<IAutoUpdateCalculateHelper>();
            var today = DateTime.Today;
            // Moves the clock to today plus the given hours and returns that time, so one call
            // both sets the clock and gives the expected value.
            Func<double, DateTime> at = hours => (_clock.At = today.AddHours(hours)).Value;
            // Daily, 02:00-05:00: before the window its start, inside it a minute on, after it tomorrow's start.
            at(1);
            Assert.Equal(today.AddHours(2), start.StartTimeForUpdate);
            // At 03:00, inside the window, the start is 03:01.
            Assert.Equal(at(3).AddMinutes(1), start.StartTimeForUpdate);
            at(6);
            Assert.Equal(today.AddDays(1).AddHours(2), start.StartTimeForUpdate);

            // Weekly on the day after tomorrow only: that day's start.
            schedule.SetWhenToInstall(InstallationOptions.Weekly);
            // Only the day two days from now is allowed, so at 03:00 today the next start is 02:00
            // on that day.
            schedule.SetDaysToInstall(new List<DayOfWeek> { today.AddDays(2).DayOfWeek });
            at(3);
            Assert.Equal(today.AddDays(2).AddHours(2), start.StartTimeForUpdate);

            // A window past midnight (22:00-03:00) starts nothing in its last half hour.
            schedule.SetWhenToInstall(InstallationOptions.Daily);
            schedule.SetStartTime(today.AddHours(22));
            schedule.SetEndTime(today.AddHours(3));
            // At 01:00 the 22:00-03:00 window is open, so the start is 01:01. At 02:45, 15 minutes
            // before the end, the next start is tonight's 22:00.
            Assert.Equal(at(1).AddMinutes(1), start.StartTimeForUpdate);
            at(2.75);
            Assert.Equal(today.AddHours(22), start.StartTimeForUpdate);

            // Anytime: a minute on, whatever the window.
            schedule.SetWhenToInstall(InstallationOptions.Anytime);
            Assert.Equal(at(12).AddMinutes(1), start.StartTimeForUpdate);
        }

        private InstallerPackageDetails Descriptor(string id, byte[] contentSignature = null)
        {
            // Signs details.ToString() with the metadata key, so changing any field that ToString
            // covers makes the stored signature stale. The content signature defaults to the bytes
            // 1, 2, 3.
            var details = new InstallerPackageDetails
            {
                package = new InstallerPackage
                {
                    id = id, name = "Package " + id, product = "XpressLink2", version = "1.0.1", size = 1234, instance_type_id = 24,
                    content_signature = Convert.ToBase64String(contentSignature ?? new byte[] { 1, 2, 3 }), filename = "install.exe",
                    install_command = "NA", uninstall_command = "NA", repair_command = "NA", key_version = "1",
                    href = "https://api.pit.updates.example/deployed_apps/files/" + id + ".cab"
                }
            };
            details.signature = Convert.ToBase64String(Sign(_metadataKey, details.ToString()));
            return details;
        }

        [Fact]
        public void TheDescriptorSignatureIsCheckedWithTheVaultsKeyAndFailsWhenAFieldIsChanged()
        {
            var verify = Container.Get<ISignatureVerify>();
            var descriptor = Descriptor("p1");
            Assert.True(verify.VerifyMetaDataSignature(descriptor));

            // Changing only href after signing makes verification fail, so href is part of the
            // signed text.
            descriptor.package.href = "https://elsewhere.example/p1.cab";
            Assert.False(verify.VerifyMetaDataSignature(descriptor));
        }

        [Fact]
        public void TheHashListNamesEveryFileButTheSignaturesAndItsSignatureFailsWhenAFileChanges()
        {
            var folder = Path.Combine(Dir, "package");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "install.exe"), "installer");
            File.WriteAllText(Path.Combine(folder, "sub", "readme.txt"), "read me");
            // Signature.dat is present to show that the hash list leaves it out.
            File.WriteAllText(Path.Combine(folder, "Signature.dat"), "signature");
            var hashes = Container.Get<IHashHelper>();
            var verify = Container.Get<ISignatureVerify>();

            var list = hashes.CalculateFolderHashes(folder);
            // Lowercase hex MD5 without dashes, the format the list uses.
            var md5 = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("installer"))).Replace("-", "").ToLowerInvariant();
            Assert.StartsWith("[{\"name\":\"install.exe\",\"MD5\":\"" + md5 + "\",\"SHA2\":\"", list);
            // The nested file is named by its path relative to the folder; its backslash is
            // escaped once for JSON and once more for the C# literal.
            Assert.Contains("},{\"name\":\"sub\\\\readme.txt\",", list);
            Assert.DoesNotContain("Signature.dat", list);
            // The signature becomes the descriptor's content signature. The first check verifies
            // it over the list, and the second compares that field with the given bytes.
            var signature = Sign(_packageKey, list);
            var descriptor = Descriptor("p1", signature);
            Assert.True(verify.VerifyPackageContentSignature(descriptor, list));
            Assert.True(verify.VerifyContentSignatureMatchesDatFile(descriptor, signature));

            // One appended character changes the file's hashes, so the recomputed list no longer
            // matches the signature. Bytes other than the signature fail the second check.
            File.AppendAllText(Path.Combine(folder, "sub", "readme.txt"), "!");
            Assert.False(verify.VerifyPackageContentSignature(descriptor, hashes.CalculateFolderHashes(folder)));
            Assert.False(verify.VerifyContentSignatureMatchesDatFile(descriptor, new byte[] { 1, 2, 3 }));
        }

        /// <summary>
        /// A package as its publisher makes it: the installer (a program writing "installed" to the file
        /// its argument names) and Signature.dat, the signed hash list of the files (of the first
        /// package when given: a tampered package), in an Authenticode-signed cabinet; and its
        /// descriptor in the stand-in's folder.
        /// </summary>
        private byte[] Publish(string work, string id, string installCommand, byte[] signatureOf = null)
        {
            var stage = Path.Combine(work, id);
            Directory.CreateDirectory(stage);
            // The installer writes "installed <id>" to the path in its first argument, so the test
            // can tell which package ran.
            File.WriteAllText(Path.Combine(work, id + ".cs"), "class I { static void Main(string[] a) { System.IO.File.WriteAllText(a[0], \"installed " + id + "\"); } }");
            // Tools run in work, so relative names such as sign.crt and sign.key resolve to the
            // files the test made there.
            Run("mcs", "-out:" + id + ".exe " + id + ".cs", work);
            Run("osslsigncode", "sign -certs sign.crt -key sign.key -h sha256 -in " + id + ".exe -out " + id + "/install.exe", work);
            // Without signatureOf, the signature covers the staging folder's hash list, which at
            // this point holds only install.exe. The tampered package reuses the good package's
            // signature over different contents.
            var signature = signatureOf ?? Sign(_packageKey, Container.Get<IHashHelper>().CalculateFolderHashes(stage));
            File.WriteAllBytes(Path.Combine(stage, "Signature.dat"), signature);
            // Packs install.exe and Signature.dat into an unsigned cabinet one level up, in work.
            Run("gcab", "-c ../" + id + ".unsigned.cab install.exe Signature.dat", stage);
            Directory.CreateDirectory(Path.Combine(work, "served", "files"));
            Directory.CreateDirectory(Path.Combine(work, "served", id));
            // The signed cabinet goes to served/files and the descriptor to served/<id>, the
            // folder the package API process is given.
            Run("osslsigncode", "sign -certs sign.crt -key sign.key -h sha256 -in " + id + ".unsigned.cab -out served/files/" + id + ".cab", work);
            // Size is then set to the signed cabinet's real length, and the install command to
            // Base64 of its UTF-8 text. Only the package part is saved as JSON, with no signature
            // field.
            var package = Descriptor(id, signature).package;
            package.size = (int)new FileInfo(Path.Combine(work, "served", "files", id + ".cab")).Length;
            package.install_command = Convert.ToBase64String(Encoding.UTF8.GetBytes(installCommand));
            File.WriteAllText(Path.Combine(work, "served", id, "descriptor.json"), JsonConvert.SerializeObject(package));
            return signature;
        }

        private void WaitForLog(string line)
        {
            // Polls every 200 ms for up to 40 seconds; on timeout the assert prints every log
            // line.
            var deadline = DateTime.Now.AddSeconds(40);
            while (!_log.Has(line) && DateTime.Now < deadline)
            {
                Thread.Sleep(200);
            }
            Assert.True(_log.Has(line), string.Join("\n", _log.Lines));
        }

        [Fact]
        public void ASignedPackageIsFetchedCheckedAndInstalledAndATamperedOneIsRefused()
        {
            var work = Path.Combine(Dir, "publisher");
            Directory.CreateDirectory(work);
            // Makes a self-signed root, then a code-signing certificate issued by it; both last
            // two days.
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.crt -days 2 -subj /CN=TestRoot", work);
            File.WriteAllText(Path.Combine(work, "ext.cnf"), "basicConstraints=CA:FALSE\nextendedKeyUsage=codeSigning\n");
            Run("openssl", "req -newkey rsa:2048 -nodes -keyout sign.key -out sign.csr -subj /CN=TestPublisher", work);
            Run("openssl", "x509 -req -in sign.csr -CA ca.crt -CAkey ca.key -CAcreateserial -out sign.crt -days 2 -extfile ext.cnf", work);
            File.WriteAllText(Path.Combine(work, "metadata.pem"), Pem(_metadataKey.Private));
            // The good package is signed over its own files, while the tampered one carries that
            // same signature over its different files.
            var signature = Publish(work, "good", Path.Combine(work, "good.txt"));
            Publish(work, "tampered", Path.Combine(work, "tampered.txt"), signature);
            Environment.SetEnvironmentVariable("WINTRUST_CAFILE", Path.Combine(work, "ca.crt"));
            Registry.LocalMachine.CreateSubKey(ScheduleKey).SetValue("WhenToInstall", "Anytime");
            // Serves the served folder, using the secret that matches the token store and the
            // metadata private key.
            var standIn = Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PackageApiStandIn.exe"),
                "\"" + Path.Combine(work, "served") + "\" --secret test-secret --signing-key \"" + Path.Combine(work, "metadata.pem") + "\"");
            try
            {
                // The first output line must report listening before anything is queued. The rest
                // is drained in the background so the process never blocks on a full pipe.
                Assert.Contains("listening", standIn.StandardOutput.ReadLine());
                standIn.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
                var handler = Container.Get<IEzUpdateHandler>();

                // Anytime starts a minute on: the clock runs 58 s behind, so the install starts at once.
                _clock.At = DateTime.Now.AddSeconds(-58);
                Queue("good", "1");
                handler.CheckForAndHandleMessages();
                WaitForLog("Run Package - FileName install.exe");
                var installed = Path.Combine(work, "good.txt");
                // Waits up to 10 s (50 × 200 ms) for the installer to write its file.
                for (var i = 0; i < 50 && !File.Exists(installed); i++) Thread.Sleep(200);
                Assert.Equal("installed good", File.ReadAllText(installed));
                var notices = TrayNotices();
                // Two notices: the scheduling one, then the one just before the install begins.
                Assert.Equal(2, notices.Count);
                Assert.StartsWith("DisplayMessage: An update is available and scheduled to be run on ", notices[0]);
                Assert.Equal("DisplayMessage: An update is about to begin. \nTransaction processing may be temporarily unavailable.", notices[1]);

                // Clearing the log means the next wait and checks see only the tampered run.
                _log.Lines.Clear();
                _clock.At = DateTime.Now.AddSeconds(-58);
                Queue("tampered", "2");
                handler.CheckForAndHandleMessages();
                // The tampered cabinet stops at the content signature check: no package run is
                // logged and no file is written.
                WaitForLog("Content Signature verification failed");
                Assert.False(_log.Has("Run Package"));
                Assert.False(File.Exists(Path.Combine(work, "tampered.txt")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("WINTRUST_CAFILE", null);
                // Kill then WaitForExit, so the process has ended before the test returns.
                standIn.Kill();
                standIn.WaitForExit();
            }
        }
    }
}
