/*
 * Exercises MessageHandler on the tray and service queues that PinPadTestEnvironment returns, and
 * AutoUpdatesConfigController against the registry. Each queue test first drains both queues,
 * sends notifications on the tray queue, and lets RepliesAfterPolling run a handler until a reply
 * appears on the service queue. The update-execution test swaps the container's IProcessHelper for
 * a recorder and binds ProcessUtilities again afterwards. The schedule test deletes the
 * installer-service key before and after it runs, so each run starts from the defaults.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CalraNix.Classes;
using CalraNix.Common.Properties;
using CalraNix.Common.Utilities;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.PhoneHome;
using Common.Utilities.PhoneHome.Models;
using Common.Utilities.Utilities;
using Microsoft.Win32;
using Xunit;

namespace RCM.Tests
{
    /// <summary>
    /// The tray program's (CalraNix) plain C# parts under Mono: MessageHandler on the queues its
    /// DependencyGraph binds (the MSMQ stand-in), and the auto-update settings in the registry.
    /// </summary>
    public class CalraNixTests
    {
        /// <summary>
        /// Key under HKEY_LOCAL_MACHINE that both the controller's save and AssertStored use; the
        /// schedule test deletes its whole tree.
        /// </summary>
        private const string InstallerServiceKey = @"SOFTWARE\TelriLin\Updater\InstallerService";

        /// <summary>
        /// Runs the handler's 5-second poll until the service queue holds a reply, and hands back
        /// what it holds then.
        /// </summary>
        private static List<ModelMessageBase> RepliesAfterPolling(MessagingUtilities service)
        {
            // A new handler for each call; the finally stops its polling even when a GetMessages
            // call throws.
            var handler = new MessageHandler();
            handler.StartListening();
            try
            {
                // Up to 20 seconds, four of the handler's poll periods, for the first reply; on
                // timeout the empty list is returned and the caller's Assert.Single fails.
                var deadline = DateTime.Now.AddSeconds(20);
                var replies = new List<ModelMessageBase>();
                while (replies.Count == 0 && DateTime.Now < deadline)
                {
                    Thread.Sleep(200);
                    replies.AddRange(service.GetMessages(5));
                }
                // Half a second more and one more read, so a second reply sent just after the
                // first is also collected and Assert.Single can catch it.
                Thread.Sleep(500);
                replies.AddRange(service.GetMessages(5));
                return replies;
            }
            finally
            {
                handler.StopListenting();
            }
        }

        [Fact]
        public void DownloadRequestIsAnsweredOnTheServiceQueueAndAMessageOfAnotherTypeIsDropped()
        {
            var tray = PinPadTestEnvironment.TrayQueue();
            var service = PinPadTestEnvironment.ServiceQueue();
            // Draining both queues first leaves only what these sends cause to assert on.
            tray.GetMessages(int.MaxValue);
            service.GetMessages(int.MaxValue);

            // m1 is not a download request: the handler must take it off the queue and answer
            // nothing, which Assert.Single and the empty tray queue at the end check.
            tray.SendMessage(new ModelMessageNotification { MessageId = "m1", MessageType = MessageType.UpdateFailure, MessageContent = "failed" });
            tray.SendMessage(new ModelMessageNotification
            {
                MessageId = "m2", MessageType = MessageType.DownloadReq, Path = @"C:\Packages\m2", MessageContent = "Package ready", MessageProduct = "XpressLink2"
            });

            // The single reply must be a ReportingIn of type DownloadRequest that echoes m2's id,
            // path, content and product.
            var reply = Assert.IsType<ModelMessageReportingIn>(Assert.Single(RepliesAfterPolling(service)));
            Assert.Equal(ReportingInType.DownloadRequest, reply.ReportingInType);
            Assert.Equal("m2", reply.MessageId);
            Assert.Equal(@"C:\Packages\m2", reply.Path);
            Assert.Equal("Package ready", reply.MessageContent);
            Assert.Equal("XpressLink2", reply.MessageProduct);
            // Both notifications were consumed; neither went back on the tray queue.
            Assert.Empty(tray.GetMessages(5));
        }

        /// <summary>
        /// Records each ProcessStartInfo and starts nothing, returning null as the process; the
        /// other members do nothing, so no exit or sleep happens during the test.
        /// </summary>
        private class ProcessRecorder : IProcessHelper
        {
            public readonly List<ProcessStartInfo> Started = new List<ProcessStartInfo>();
            public IProcess StartNewProcess(ProcessStartInfo startInfo) { Started.Add(startInfo); return null; }
            public void EnvironmentExit(int resultCode) { }
            public void ThreadSleep(int milliseconds) { }
            public bool IsProcessElevated() { return false; }
        }

        [Fact]
        public void UpdateExecutionStartsTheCheckedExecutorOnlyWhenItsPackageFolderExists()
        {
            // A unique temp folder with an UnTrustedClient subfolder holding a small file named
            // after the executor; the executor checksum below is built from that file's SHA-256.
            var package = Path.Combine(Path.GetTempPath(), "CalraNixTests" + Guid.NewGuid().ToString("N"));
            var executorFolder = Path.Combine(package, "UnTrustedClient");
            Directory.CreateDirectory(executorFolder);
            File.WriteAllText(Path.Combine(executorFolder, "CalraNixUnTrustedClient.exe"), "executor");
            var recorder = new ProcessRecorder();
            Container.BindDirect<IProcessHelper>(recorder, null);
            try
            {
                string executorChecksum, packageChecksum;
                using (var encryption = new EncryptionUtilities())
                {
                    // Both checksums are AES-256 encrypted with Resources.UpdaterGuid as
                    // passphrase: the executor's from the file hash, the package's from a plain
                    // string that reappears decrypted in the start arguments.
                    executorChecksum = encryption.EncryptStringWithPassPhraseAes256(
                        new ChecksumGenerator().GenerateSha256ForFile(Path.Combine(executorFolder, "CalraNixUnTrustedClient.exe")), Resources.UpdaterGuid, out _);
                    packageChecksum = encryption.EncryptStringWithPassPhraseAes256("package-checksum", Resources.UpdaterGuid, out _);
                }
                var tray = PinPadTestEnvironment.TrayQueue();
                var service = PinPadTestEnvironment.ServiceQueue();
                tray.GetMessages(int.MaxValue);
                service.GetMessages(int.MaxValue);
                // m3 names a folder that does not exist, so it must get no acknowledgment and
                // start no process.
                tray.SendMessage(new ModelMessageNotification
                {
                    MessageId = "m3", MessageType = MessageType.UpdateExecution, Path = Path.Combine(package, "missing"),
                    ExecutorChecksum = executorChecksum, PackageChecksum = packageChecksum
                });
                tray.SendMessage(new ModelMessageNotification
                {
                    MessageId = "m4", MessageType = MessageType.UpdateExecution, Path = package,
                    ExecutorChecksum = executorChecksum, PackageChecksum = packageChecksum
                });

                var acknowledgment = Assert.IsType<ModelMessageReportingIn>(Assert.Single(RepliesAfterPolling(service)));
                Assert.Equal(ReportingInType.AcknowledgmentRequest, acknowledgment.ReportingInType);
                Assert.Equal("m4", acknowledgment.MessageId);
                // Exactly one start, for m4: the executor run in its folder, its arguments being
                // the message id and the decrypted package checksum joined by '|', here
                // m4|package-checksum.
                var start = Assert.Single(recorder.Started);
                Assert.Equal("CalraNixUnTrustedClient.exe", start.FileName);
                Assert.Equal(executorFolder, start.WorkingDirectory);
                Assert.Equal("m4|package-checksum", start.Arguments);
            }
            finally
            {
                // Rebinds ProcessUtilities so later tests that resolve IProcessHelper get it and
                // not this recorder.
                Container.Bind<IProcessHelper, ProcessUtilities>();
                Directory.Delete(package, true);
            }
        }

        /// <summary>
        /// The seven day names comma-joined without spaces, the form in which the days are stored.
        /// </summary>
        private const string AllDays = "Monday,Tuesday,Wednesday,Thursday,Friday,Saturday,Sunday";

        /// <summary>
        /// The schedule as the installer service reads it from the registry (times parsed: the
        /// format is the bound time helper's).
        /// </summary>
        private static void AssertStored(string startTime, string endTime, string whenToInstall, string days)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(InstallerServiceKey))
            {
                // Times are compared by time of day after DateTime.Parse, so any stored format it
                // accepts passes; all four values are in one array so a failure shows them
                // together.
                Assert.Equal(new object[] { TimeSpan.Parse(startTime), TimeSpan.Parse(endTime), whenToInstall, days },
                    new[] { DateTime.Parse((string)key.GetValue("StartTime")).TimeOfDay, DateTime.Parse((string)key.GetValue("EndTime")).TimeOfDay,
                        key.GetValue("WhenToInstall"), key.GetValue("DaysToInstall") });
            }
        }

        [Fact]
        public void AutoUpdateScheduleReadsItsDefaultsAndIsSavedWhereTheInstallerServiceReadsIt()
        {
            // false: no error when the key is absent, as on a fresh machine.
            Registry.LocalMachine.DeleteSubKeyTree(InstallerServiceKey, false);
            try
            {
                var controller = new AutoUpdatesConfigController();
                // With no key the controller reads defaults: 02:00 and 05:00 today in the short
                // time format, Undefined, and all seven days.
                Assert.Equal(DateTime.Today.AddHours(2).ToShortTimeString(), controller.StartTime);
                Assert.Equal(DateTime.Today.AddHours(5).ToShortTimeString(), controller.EndTime);
                Assert.Equal("Undefined", controller.WhenToInstall);
                Assert.Equal(AllDays, controller.DaysToInstall);

                controller.StartTime = "01:30";
                controller.EndTime = "04:15";
                controller.WhenToInstall = "Weekly";
                controller.DaysToInstall = "Monday, Friday";
                Assert.True(controller.SaveDataToRegistry());
                // Monday, Friday is stored as Monday,Friday: the space after each comma is
                // dropped.
                AssertStored("01:30:00", "04:15:00", "Weekly", "Monday,Friday");

                // Blank or unknown values are saved as the defaults.
                controller.StartTime = "";
                // Each value falls back on save: the times to 02:00 and 05:00, the unknown
                // Sometimes to Daily (not the Undefined read when nothing is stored), and the
                // blank days to all seven.
                controller.EndTime = "later";
                controller.WhenToInstall = "Sometimes";
                controller.DaysToInstall = "";
                Assert.True(controller.SaveDataToRegistry());
                AssertStored("02:00:00", "05:00:00", "Daily", AllDays);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(InstallerServiceKey, false);
            }
        }
    }
}
