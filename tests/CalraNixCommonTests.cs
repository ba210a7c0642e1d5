/*
 * Exercises the common library's install-window scheduling in TimeHelper, manifest item ordering,
 * phone-home data building and sending, and folder checksums. The scheduling tests place now and
 * each window as hour offsets from one Friday at midnight. The phone-home send is caught by a spy
 * queue and decoded the way the receiving side reads it. The checksum test builds a temporary
 * folder and deletes it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using CalraNix.Common.Classes;
using CalraNix.Common.EzUpdate;
using CalraNix.Common.Models.ManifestFiles;
using CalraNix.Common.Models.ManifestItems;
using CalraNix.Common.Models.Utility;
using CalraNix.Common.Properties;
using CalraNix.Common.Utilities;
using Common.Utilities.PhoneHome;
using Common.Utilities.PhoneHome.Models;
using Common.Utilities.Utilities;
using Xunit;

namespace RCM.Tests
{
    public class CalraNixCommonTests
    {
        /// <summary>
        /// A Friday at midnight; the schedule tests' expected weekdays all follow from it.
        /// </summary>
        private static readonly DateTime Friday = new DateTime(2024, 5, 10);
        private readonly TimeHelper _timeHelper = new TimeHelper();

        [Fact]
        public void DailyInstallTimeAfterTheWindowIsTomorrowsStart()
        {
            // Now is 06:00, after the 02:00–05:00 window, so the answer is 02:00 the next day.
            var next = _timeHelper.GetDailyTime(Friday.AddHours(6), Friday.AddHours(2), Friday.AddHours(5));
            Assert.Equal(Friday.AddDays(1).AddHours(2), next);
        }

        [Fact]
        public void DailyInstallTimeInsideTheWindowIsInOneMinute()
        {
            // At 03:00, inside the window, the time returned is a minute from now rather than the
            // window's start.
            var now = Friday.AddHours(3);
            Assert.Equal(now.AddMinutes(1), _timeHelper.GetDailyTime(now, Friday.AddHours(2), Friday.AddHours(5)));
        }

        [Fact]
        public void WeeklyInstallTimeOnADayNotListedIsTheNextListedDaysStart()
        {
            // Three days before Friday is a Tuesday. 03:00 lies within the hours, yet Tuesday is
            // not listed, so the next install is Friday at 02:00.
            var tuesday = Friday.AddDays(-3);
            var next = _timeHelper.GetWeeklyTime(tuesday.AddHours(3), tuesday.AddHours(2), tuesday.AddHours(5),
                new List<DayOfWeek> { DayOfWeek.Monday, DayOfWeek.Friday });
            Assert.Equal(Friday.AddHours(2), next);
        }

        [Fact]
        public void WeeklyInstallTimeAfterTheWindowSkipsToTheNextListedDay()
        {
            // At 06:00 on Friday the window has passed, and Monday, three days on, is the next
            // listed day.
            var next = _timeHelper.GetWeeklyTime(Friday.AddHours(6), Friday.AddHours(2), Friday.AddHours(5),
                new List<DayOfWeek> { DayOfWeek.Monday, DayOfWeek.Friday });
            Assert.Equal(Friday.AddDays(3).AddHours(2), next);
        }

        [Fact]
        public void WindowPastMidnightWaitsForItsStartInItsLastHalfHour()
        {
            // The window runs from 22:00 to 03:00 across midnight. At 02:45, fifteen minutes
            // before its end, the answer is 22:00 the same day rather than a minute later; at
            // 01:00 it is 01:01.
            var start = Friday.AddHours(22);
            var end = Friday.AddHours(3);
            Assert.Equal(start, _timeHelper.GetDailyTime(Friday.AddHours(2).AddMinutes(45), start, end));
            Assert.Equal(Friday.AddHours(1).AddMinutes(1), _timeHelper.GetDailyTime(Friday.AddHours(1), start, end));
        }

        [Fact]
        public void ManifestDefinitionReturnsItsItemsInOrder()
        {
            // The items are listed in descending Order and include two copy items, so the
            // assertions show that GetItems sorts by ascending Order and hands back the same
            // instances.
            var items = new ObservableCollection<ModelManifestItemBase>
            {
                new ModelManifestItemExecute { Order = 3 },
                new ModelManifestItemCopy(null) { Order = 2 },
                new ModelManifestItemDelete { Order = 1 },
                new ModelManifestItemCopy(null) { Order = 0 }
            };

            var manifest = new ModelManifestDefinitionFile(items);

            Assert.Equal(2, manifest.CopyOperations.Count);
            Assert.Equal(new[] { 0, 1, 2, 3 }, manifest.GetItems().Select(i => i.Order));
            Assert.Equal(new[] { items[3], items[2], items[1], items[0] }, manifest.GetItems());
        }

        [Fact]
        public void PhoneHomeHandlerBuildsThePhoneHomeDataFromItsArguments()
        {
            var lastSecure = new DateTime(2024, 1, 2);
            // The four T values land in Id1 to Id4. The OS version is not passed and comes from
            // Environment, and the null last OI transaction time stays null.
            var data = PhoneHomeHandler.GeneratePhoneHomeData("XpressLink2", "T1", "T2", "T3", "T4", "2.1.0.5", 7, lastSecure, 3, null,
                "constraints", "guid", "4.8", true);

            Assert.Equal("XpressLink2", data.WhatsPhoningHome);
            Assert.Equal(new[] { "T1", "T2", "T3", "T4" }, new[] { data.Id1, data.Id2, data.Id3, data.Id4 });
            Assert.Equal("2.1.0.5", data.ProductVersion);
            Assert.Equal(Environment.OSVersion.ToString(), data.OsVersion);
            Assert.Equal(7, data.SecureTranCount);
            Assert.Equal(lastSecure, data.LastSecureTranDts);
            Assert.Equal(3, data.OiTranCount);
            Assert.Null(data.LastOiTranDts);
            Assert.Equal("constraints", data.XWebConvConstraints);
            Assert.Equal("guid", data.Guid);
            Assert.Equal("4.8", data.DotNetFrameworks);
            Assert.True(data.ManualPhoneHome);
        }

        private class QueueSpy : IMessagingUtilities
        {
            /// <summary>
            /// Records every message sent and offers none to read, so a test can inspect exactly
            /// what a handler sent.
            /// </summary>
            public readonly List<ModelMessageBase> Sent = new List<ModelMessageBase>();
            public List<ModelMessageBase> GetMessages(int maximum) => new List<ModelMessageBase>();
            public void SendMessage(ModelMessageBase message) => Sent.Add(message);
            public void SendModelMessageNotificationMessage(ModelMessageNotification message) => Sent.Add(message);
        }

        [Fact]
        public void PhoneHomeRequestCarriesTheDataAsTheServiceReadsIt()
        {
            var queue = new QueueSpy();
            new PhoneHomeHandler(queue).SendPhoneHomeRequest("PinPadDevice", "T1", "", "", "", "1.2.3");

            var request = Assert.IsType<ModelMessageReportingIn>(Assert.Single(queue.Sent));
            Assert.Equal(ReportingInType.PhoneHomeRequest, request.ReportingInType);
            // As UpdaterService.HandleIncomingPhoneHomeRequest reads it.
            string plaintext;
            using (var encryption = new EncryptionUtilities())
            {
                // The payload is AES-256 ciphertext of the phone-home data's XML, decrypted here
                // with Resources.UpdaterGuid; the discarded out value is not needed to read it.
                plaintext = encryption.DecryptStringAes256(request.Payload, Resources.UpdaterGuid, out _);
            }
            var data = new XmlUtilities().DeseralizeXmlToModel<ModelPhoneHomeData>(plaintext);
            Assert.Equal("PinPadDevice", data.WhatsPhoningHome);
            Assert.Equal("T1", data.Id1);
            Assert.Equal("1.2.3", data.ProductVersion);
        }

        [Fact]
        public void ChecksumOfAFolderHashesItsFilesHashesInPathOrder()
        {
            // A Guid suffix keeps each run's folder apart, and the finally block deletes it even
            // when an assertion fails.
            var folder = Path.Combine(Path.GetTempPath(), "ChecksumTests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            try
            {
                // Writing b before a shows that files are taken in path order, not creation order,
                // with the subfolder's file last.
                File.WriteAllText(Path.Combine(folder, "b.txt"), "second");
                File.WriteAllText(Path.Combine(folder, "a.txt"), "first");
                File.WriteAllText(Path.Combine(folder, "sub", "c.txt"), "third");

                string expected;
                using (var sha = SHA256.Create())
                {
                    Func<string, string> hash = text => Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
                    // Each file's hash is the Base64 of SHA-256 over its UTF-8 text, and the
                    // folder hash is the same over the three strings joined in a, b, sub/c order.
                    expected = hash(hash("first") + hash("second") + hash("third"));
                }

                var generator = new ChecksumGenerator();
                Assert.Equal(expected, generator.GenerateSha256ForDirectory(folder));

                // Changing one file's content in the subfolder must change the folder hash.
                File.WriteAllText(Path.Combine(folder, "sub", "c.txt"), "changed");
                Assert.NotEqual(expected, generator.GenerateSha256ForDirectory(folder));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
