/*
 * Runs the settings, CA key, update scheduling and transaction recorder stores against real SQLite
 * files in a throwaway folder. The constructor saves the machine-scope install-directory setting,
 * makes a new temporary folder with an XpressLink2 subfolder and points the setting at it, so each
 * store opened in a test creates its files there. Dispose puts the old value back, or deletes the
 * setting when there was none, and removes the folder. xUnit builds a new instance for each test,
 * so every test starts with empty databases. The scheduling test also changes user-scope settings,
 * which Restore puts back in a finally block.
 */
using System;
using System.IO;
using Common.Data.Utilities;
using Common.Data.Utilities.CaKeyFileHelper;
using Common.Data.Utilities.DeviceUpdateRequest;
using Common.Data.Virtualization;
using Common.Utilities.Settings;
using Xunit;

namespace RCM.Tests
{
    /// <summary>
    /// The Common.Data stores on their SQLite files. Each test points the EdgeExpress install
    /// folder (HKLM Software\TelriLin\EEPCInstallDirectory) at a fresh temporary folder holding
    /// the XpressLink2 folder an install has.
    /// </summary>
    public class CommonDataTests : IDisposable
    {
        /// <summary>
        /// Registry path of the machine-scope value that names the install folder; the Settings.xdb
        /// and ConsolidatedRecorder.xdb checks show the stores placing their files under it.
        /// </summary>
        private const string InstallDirSetting = @"Software\TelriLin\EEPCInstallDirectory";
        private readonly RegistrySettings _registry = new RegistrySettings();
        /// <summary>
        /// Value found before the test, or null when the setting did not exist; Dispose uses the
        /// null to choose Delete over Write.
        /// </summary>
        private readonly string _oldInstallDir;
        private readonly string _dir;

        public CommonDataTests()
        {
            _oldInstallDir = _registry.Read(InstallDirSetting, SettingScope.Machine);
            // A GUID in "N" form (32 hex digits, no dashes) makes the folder name unique, so
            // parallel or leftover runs never share databases.
            _dir = Path.Combine(Path.GetTempPath(), "CommonDataTests" + Guid.NewGuid().ToString("N"));
            // The subfolder must exist before a store opens its file in it; the setting itself
            // points at _dir, not at this subfolder.
            Directory.CreateDirectory(Path.Combine(_dir, "XpressLink2"));
            // Written only after the folder exists, so any store constructed from here on sees the
            // new folder.
            _registry.Write(InstallDirSetting, _dir, SettingScope.Machine);
        }

        public void Dispose()
        {
            // Deleting when there was no earlier value keeps the machine free of a setting the
            // test made.
            if (_oldInstallDir == null)
                _registry.Delete(InstallDirSetting, SettingScope.Machine);
            else
                _registry.Write(InstallDirSetting, _oldInstallDir, SettingScope.Machine);
            // The recursive delete also removes nested folders, such as the recorder's
            // PinPadDevice path.
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void XpressLinkSettingsCreatesSettingsDbAndKeepsSettingAndCanadianDebitKey()
        {
            // Constructing the settings object is enough to create Settings.xdb, as the next
            // assert checks.
            var settings = new XpressLinkSettings();

            Assert.True(File.Exists(Path.Combine(_dir, "XpressLink2", "Settings.xdb")));
            // Saving the same name twice must succeed and overwrite: the load returns the second
            // value "QUICK_CHIP", not the first.
            Assert.True(settings.SaveSetting(XLSettingName.MerchantTypeIndicator, "EMV"));
            Assert.True(settings.SaveSetting(XLSettingName.MerchantTypeIndicator, "QUICK_CHIP"));
            Assert.Equal("QUICK_CHIP", settings.LoadSetting(XLSettingName.MerchantTypeIndicator));
            // A setting that was never saved loads as null.
            Assert.Null(settings.LoadSetting(XLSettingName.AllowKeyedFallback));

            // The key is stored per terminal ID: "TID1" reads it back, while "TID2", never set,
            // makes GetPinKey return false.
            Assert.True(settings.SetPinKey("0123456789ABCDEF", "TID1"));
            string pinKey;
            Assert.True(settings.GetPinKey(out pinKey, "TID1"));
            Assert.Equal("0123456789ABCDEF", pinKey);
            Assert.False(settings.GetPinKey(out pinKey, "TID2"));
        }

        [Fact]
        public void CaKeyFileStoresAndReadsCaKeys()
        {
            // CaKeyFile is disposable, so the using block releases it before Dispose deletes the
            // folder.
            using (var caKeyFile = new CaKeyFile())
            {
                // On an empty database the version reads as "Unknown".
                Assert.Equal("Unknown", caKeyFile.GetCurrentCaKeyFileVersion());
                // Three CSV rows: two complete six-field rows and a third with only three fields.
                // The save still succeeds, and the count of 2 below shows that the short row is
                // left out.
                Assert.True(caKeyFile.SaveCaKeyCsvData("2024.1",
                    "A000000277,08,20301231,B61645ED,03,1F2E3D\r\nA000000277,09,20301231,C2AF0D36,03,4A5B6C\r\nA000000277,0A,incomplete\r\n"));

                string version;
                // Keys come back grouped by the first CSV field and then by the second, so
                // keys[first][second] reaches one row. The fourth field returns as Modulus and the
                // sixth as Hash.
                var keys = caKeyFile.ReadFromDb(out version);
                Assert.Equal("2024.1", version);
                Assert.Equal(2, keys["A000000277"].Count);
                Assert.Equal("C2AF0D36", keys["A000000277"]["09"].Modulus);
                Assert.Equal("4A5B6C", keys["A000000277"]["09"].Hash);
            }
        }

        [Fact]
        public void CaKeyFileKeepsItsKeysWhenTheCsvHasOneRow()
        {
            using (var caKeyFile = new CaKeyFile())
            {
                // The last row here has no trailing line break and is still stored, giving two
                // keys.
                Assert.True(caKeyFile.SaveCaKeyCsvData("2024.1", "A000000277,08,20301231,B61645ED,03,1F2E3D\r\nA000000277,09,20301231,C2AF0D36,03,4A5B6C"));
                // A CSV with a single row is refused (false). The store keeps the earlier version
                // "2024.1" and its two keys instead of replacing them.
                Assert.False(caKeyFile.SaveCaKeyCsvData("2024.2", "A000000277,0A,20301231,D9FD6ED7,03,7D8E9F"));

                string version;
                Assert.Equal(2, caKeyFile.ReadFromDb(out version)["A000000277"].Count);
                Assert.Equal("2024.1", version);
            }
        }

        [Fact]
        public void UpdateRequestUtilitiesReportsAScheduledCaKeyUpdateDueOnceItsTimeHasCome()
        {
            var utilities = new UpdateRequestUtilities();
            // Setting names are the XpressLinkSettings path plus the setting name. ScheduleUpdate
            // changes these two user-scope values outside the temporary folder, so the test saves
            // them first.
            var loadTime = XpressLinkSettings.SettingPath + XLSettingName.CaKeyFileLoadTime;
            var postponeCount = XpressLinkSettings.SettingPath + XLSettingName.CaKeyFileLoadPostponeCount;
            var oldLoadTime = SettingsAccess.Settings.Read(loadTime, SettingScope.User);
            var oldPostponeCount = SettingsAccess.Settings.Read(postponeCount, SettingScope.User);
            try
            {
                // An hour ahead: the update exists but is not due yet.
                utilities.ScheduleUpdate(UpdateType.CaKeyFile, DateTime.Now.AddHours(1));
                Assert.True(utilities.ScheduledUpdateExists(UpdateType.CaKeyFile));
                Assert.False(utilities.ShouldRunUpdateNow(UpdateType.CaKeyFile));

                // Rescheduling to a minute in the past makes it due, and the overload without a
                // type names CaKeyFile as the update to run.
                utilities.ScheduleUpdate(UpdateType.CaKeyFile, DateTime.Now.AddMinutes(-1));
                Assert.Equal(UpdateType.CaKeyFile, utilities.ShouldRunUpdateNow());

                // Unscheduling clears the entry; afterwards the postpone count for this type reads
                // 5.
                utilities.UnScheduleUpdate(UpdateType.CaKeyFile);
                Assert.False(utilities.ScheduledUpdateExists(UpdateType.CaKeyFile));
                Assert.Equal(5, utilities.PostponeCount(UpdateType.CaKeyFile));
            }
            finally
            {
                // Restored in finally, so a failing assert still leaves the user settings as they
                // were found.
                Restore(loadTime, oldLoadTime);
                Restore(postponeCount, oldPostponeCount);
            }
        }

        [Fact]
        public void VirtualRecorderWritesTheRequestResponsePairWithItsGatewayTraffic()
        {
            // Logger is a shared instance. StartNewRecord begins a record, the four log calls fill
            // it, and CaptureCurrentRecord writes it to the database.
            var recorder = VirtualRecorder.Logger;
            recorder.StartNewRecord();
            // The apostrophe in the note checks that the text is stored and read back unchanged.
            recorder.LogEdgeExpressRequest("<REQUEST><TRANSACTIONTYPE>CREDITSALE</TRANSACTIONTYPE><NOTE>O'Brien</NOTE></REQUEST>");
            recorder.LogEdgeGatewayRequest("SpecVersion=XWeb3.6&TransactionType=CreditSaleTransaction");
            recorder.LogEdgeGatewayResponse("ResponseCode=000&ResponseDescription=Approval");
            recorder.LogEdgeExpressResponse("<RESULT>0</RESULT><RESULTMSG>APPROVED</RESULTMSG>");
            recorder.CaptureCurrentRecord();

            // Opens the file the capture wrote, under XpressLink2\PinPadDevice\VirtualDevice in
            // the install folder.
            var db = new SimpleSqlite(Path.Combine(_dir, "XpressLink2", "PinPadDevice", "VirtualDevice", "ConsolidatedRecorder.xdb"));
            try
            {
                // Exactly one TransactionData row is expected: the second Fetch returns false.
                db.PrepareAndExecute("select ID, EdgeExpressRequest, EdgeExpressResponse from TransactionData");
                Assert.True(db.Fetch());
                var id = db.GetString("ID");
                Assert.Equal("<REQUEST><TRANSACTIONTYPE>CREDITSALE</TRANSACTIONTYPE><NOTE>O'Brien</NOTE></REQUEST>", db.GetString("EdgeExpressRequest"));
                Assert.Equal("<RESULT>0</RESULT><RESULTMSG>APPROVED</RESULTMSG>", db.GetString("EdgeExpressResponse"));
                Assert.False(db.Fetch());

                // Gateway traffic goes to a separate table. Its TransID links it to the
                // transaction row's ID, and the single request/response pair has sequence number
                // 1.
                db.PrepareAndExecute("select TransID, SequenceNumber, EgwRequest, EgwResponse from GatewayData");
                Assert.True(db.Fetch());
                Assert.Equal(id, db.GetString("TransID"));
                Assert.Equal(1, db.GetInt32("SequenceNumber"));
                Assert.Equal("ResponseCode=000&ResponseDescription=Approval", db.GetString("EgwResponse"));
            }
            finally
            {
                // Closed in finally so the file is released even when an assert fails, before
                // Dispose deletes the folder.
                db.Close();
            }
        }

        /// <summary>
        /// A null old value means the setting did not exist, so it is deleted; otherwise the value
        /// is written back as a string.
        /// </summary>
        private static void Restore(string name, string oldValue)
        {
            if (oldValue == null)
                SettingsAccess.Settings.Delete(name, SettingScope.User);
            else
                SettingsAccess.Settings.Write(name, oldValue, SettingScope.User, "string");
        }
    }
}
