using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using CalraNix.Common.Models.Utility;
using CalraNix.Common.Properties;
using Common.Data.Security;
using Common.PhoneHomeService.Implementations.Models.Request.Base;
using Common.Utilities;
using Common.Utilities.Ioc;
using Common.Utilities.PhoneHome;
using Common.Utilities.PhoneHome.Models;
using Common.Utilities.Utilities;
using LansaTia.MeetInCloud;
using LansaTia.PhoneHome;
using LansaTia.PhoneHomeService;
using Microsoft.Win32;
using Newtonsoft.Json;
using VelraLio.Updater;
using VelraLio.Updater.Utility;
using VelraLio.XpressLink2;
using Xunit;

namespace RCM.Tests
{
    /// <summary>
    /// The phone home jobs against the phone home service stand-in (stubs/PhoneHome), which keeps
    /// what it is given and sent through Common.PhoneHomeService's data layer in a SQLite file: LansaTia's token-set refresh
    /// and version report, VelraLio.Updater's legacy report, Common.PhoneHomeService's report-in and update check.
    /// </summary>
    public class PhoneHomeTests : PinPadTestEnvironment
    {
        /// <summary>
        /// These registry locations sit under the local machine hive; Dispose deletes the named
        /// values beneath them after each test.
        /// </summary>
        private const string FeatureKey = @"SOFTWARE\TelriLin\FeatureSet";
        private const string RedirectKey = @"SOFTWARE\TelriLin\RcmInstallerPhoneHome";
        private const string LegacyKey = @"Software\PhoneHome";
        private const string RcmKey = @"SOFTWARE\TelriLin\RCM";

        private readonly string _work;
        private readonly string _files;
        private readonly string _db;
        private readonly string _url;
        private readonly Process _standIn;

        public PhoneHomeTests()
        {
            _work = Path.Combine(Dir, "standin");
            _files = Path.Combine(_work, "files");
            _db = Path.Combine(_work, "PhoneHome.db");
            Directory.CreateDirectory(_files);
            var port = FreePort();
            _url = "http://127.0.0.1:" + port + "/";
            _standIn = Start(StandInExe, StandInArguments("serve", port.ToString(), _files), _work, true);
            // The first output line is read synchronously as a readiness signal; a missing line,
            // or one without listening, means startup failed, and the error output goes into the
            // exception.
            var started = _standIn.StandardOutput.ReadLine();
            if (started == null || !started.Contains("listening"))
            {
                throw new InvalidOperationException("The phone home stand-in did not start: " + started + _standIn.StandardError.ReadToEnd());
            }
            _standIn.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
        }

        public override void Dispose()
        {
            // The process is killed and waited for, so it has exited before the registry cleanup
            // and the base Dispose run.
            _standIn.Kill();
            _standIn.WaitForExit();
            _standIn.Dispose();
            CrossPlatformUtilities.InjectForUnitTesting(null);
            // Each entry is a key path and a value name joined by a pipe. The null-conditional
            // call skips a missing key and passing false skips a missing value, so values a test
            // never set cause no error.
            foreach (var value in new[] { FeatureKey + "|RedirectRcmInstallerPhoneHome", RedirectKey + "|PhoneHomeServiceUrl", RedirectKey + "|TokenSetUrl",
                LegacyKey + "|PhoneHomeSite", LegacyKey + "|DownloadSite", RcmKey + "|MitCDeviceID", RcmKey + "|MitCSerialNumber" })
            {
                Registry.LocalMachine.OpenSubKey(value.Split('|')[0], true)?.DeleteValue(value.Split('|')[1], false);
            }
            base.Dispose();
        }

        /// <summary>
        /// The executable path comes from an assembly metadata attribute keyed PhoneHomeStandIn,
        /// and Single throws if that attribute is absent or repeated.
        /// </summary>
        private static string StandInExe => typeof(PhoneHomeTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "PhoneHomeStandIn").Value;

        /// <summary>
        /// Each argument is quoted and the database option is appended, so every command shares one
        /// database: serve, 8080 and a folder become "serve" "8080" "folder" "--db" "database
        /// path".
        /// </summary>
        private string StandInArguments(params string[] arguments) => string.Join(" ", arguments.Concat(new[] { "--db", _db }).Select(a => "\"" + a + "\""));

        /// <summary>Runs one of the stand-in's commands to its end.</summary>
        private void Command(params string[] arguments) => Run(StandInExe, StandInArguments(arguments), _work);

        /// <summary>Gives the stand-in an update (Common.PhoneHomeService's ModelUpdateInfo fields) through its import command.</summary>
        private void Offer(int instanceType, string id1, string currentVersion, string updateVersion, string fileUrl, string batch)
        {
            // The import file is rewritten on every call, so each Offer imports a single update,
            // with UpdateTypeId 2 and zero Id2 to Id4 fixed for all offers.
            var import = Path.Combine(_work, "import.json");
            File.WriteAllText(import, JsonConvert.SerializeObject(new
            {
                Updates = new[]
                {
                    new { InstanceTypeId = instanceType, UpdateTypeId = 2, Batch = batch, Id1 = id1, Id2 = "0", Id3 = "0", Id4 = "0", InstanceId = "", CurrentVersion = currentVersion, UpdateVersion = updateVersion, FileUrl = fileUrl, Message = "update " + updateVersion }
                }
            }));
            Command("import", import);
        }

        /// <summary>The stand-in's database, read directly: the rows of a query, columns joined by '|'.</summary>
        private List<string> Stored(string sql)
        {
            // Each row's values are turned to strings and joined by '|', so the columns 24,
            // YOUR_ID1 and 0.0.0 read back as 24|YOUR_ID1|0.0.0.
            var rows = new List<string>();
            using (var connection = new SQLiteConnection("Data Source=" + _db))
            {
                connection.Open();
                using (var reader = new SQLiteCommand(sql, connection).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetValue(i).ToString())));
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// Token names and values go into the KVP table hex-encoded.
        /// </summary>
        private static string Hex(string text) => StringUtilities.ConvertStringToHexString(text);

        /// <summary>A settings database holding KVP rows as the token vault reads them.</summary>
        internal static void WriteTokenSet(string file, params KeyValuePair<string, string>[] tokens)
        {
            using (var connection = new SQLiteConnection("Data Source=" + file))
            {
                connection.Open();
                // The table is created only when absent, so writing into an existing settings file
                // adds rows beside the ones already there.
                new SQLiteCommand("create table if not exists KVP(ID varchar(50), Value text)", connection).ExecuteNonQuery();
                foreach (var token in tokens)
                {
                    var insert = new SQLiteCommand("insert into KVP(ID, Value) values (@id, @value)", connection);
                    insert.Parameters.AddWithValue("@id", Hex(token.Key));
                    insert.Parameters.AddWithValue("@value", Hex(token.Value));
                    insert.ExecuteNonQuery();
                }
            }
        }

        internal static KeyValuePair<string, string> Token(string name, string value) => new KeyValuePair<string, string>(name, value);

        private string SettingsXdb => Path.Combine(Dir, "XpressLink2", "Settings.xdb");

        private void RedirectTokenSetRefresh()
        {
            Registry.LocalMachine.CreateSubKey(FeatureKey).SetValue("RedirectRcmInstallerPhoneHome", "1");
            var redirect = Registry.LocalMachine.CreateSubKey(RedirectKey);
            redirect.SetValue("PhoneHomeServiceUrl", _url + "PhoneHomeService/ServicePhoneHome.svc");
            redirect.SetValue("TokenSetUrl", _url + "update/TokenPackages/");
        }

        [Fact]
        public void TokenSetRefreshMergesTheOfferedTokenSetAndTheVaultAnswersFromIt()
        {
            RedirectTokenSetRefresh();
            var messages = new MessageBoxes();
            CrossPlatformUtilities.InjectForUnitTesting(messages);
            var package = Path.Combine(_work, "NewSettings.xdb");
            // The package is a separate settings database holding version 7 and one key token,
            // zipped into the served folder under the name NewSettings.xdb.
            WriteTokenSet(package, Token("TokenSetVersion", "7"), Token("ApigeeKey.PinPadModelUpdateProd", "key-of-set-7"));
            using (var zip = ZipFile.Open(Path.Combine(_files, "tokens7.zip"), ZipArchiveMode.Create))
            {
                zip.CreateEntryFromFile(package, "NewSettings.xdb");
            }
            // The request LansaTia sends is fixed: instance type 24, Id1 YOUR_ID1, version 0.0.0.
            Offer(24, "YOUR_ID1", "0.0.0", "7", "tokens7.zip", "tokens");
            // The process's vault, made by an earlier test, loads (and makes) this folder's token table.
            Container.Get<ITokenVault>().RefreshAllTokens();

            Container.Get<IRcmTokenSetRetrieval>().ObtainNewTokenSetFromPhs();

            Assert.Empty(messages.Shown);
            var vault = Container.Get<ITokenVault>();
            Assert.Equal(7, vault.GetTokenSetVersion());
            Assert.Equal("key-of-set-7", vault.GetToken(TokenType.ApigeeKey, TokenEnvironment.PinPadModelUpdateProd).ToString());
            // The package held no secret token, so the merged vault has none either.
            Assert.Null(vault.GetToken(TokenType.ApigeeSecret, TokenEnvironment.PinPadModelUpdateProd));
            // The service stored the report-in it answered.
            Assert.Equal(new[] { "24|YOUR_ID1|0.0.0" }, Stored("select InstanceTypeId, Id1, InstanceVersion from tblPhoneHomeData"));

            // An offer whose file the download site lacks: nothing is merged and the user is told.
            Offer(24, "YOUR_ID1", "0.0.0", "8", "tokens8.zip", "tokens");
            Container.Get<IRcmTokenSetRetrieval>().ObtainNewTokenSetFromPhs();

            Assert.Equal("RCM was unable to obtain a new token set. Please retry", Assert.Single(messages.Shown));
            // Reloading from the settings file shows the stored version is still 7, not only the
            // cached one.
            vault.RefreshAllTokens();
            Assert.Equal(7, vault.GetTokenSetVersion());
        }

        [Fact]
        public void VersionReportSendsFourReportsWithTheRequestsCredentialsToTheUpdaterQueue()
        {
            // Emptying the service queue first leaves only this test's reports to read.
            var service = ServiceQueue();
            service.GetMessages(int.MaxValue);
            // This writes version 5 into the install folder's settings file and reloads the vault,
            // and the token-set report's version of 5 checked below comes from it.
            WriteTokenSet(SettingsXdb, Token("TokenSetVersion", "5"));
            Container.Get<ITokenVault>().RefreshAllTokens();
            var rcm = Registry.LocalMachine.CreateSubKey(RcmKey);
            rcm.SetValue("MitCDeviceID", "DEV-1");
            rcm.SetValue("MitCSerialNumber", "SN-1");

            // Every report's Id1 and Id2 are expected to match the request line's /XWEBID and
            // /XWEBTERMINALID values.
            Container.Get<IRcmPhoneHomeToOeu>().HandlePhoneHome("/TRANSACTIONTYPE:CREDITSALE /XWEBID:800000001234 /XWEBTERMINALID:80001");

            // ToDictionary throws on a repeated product, so passing the key check also shows each
            // of the four products was reported once.
            var reports = service.GetMessages(10).Cast<ModelMessageReportingIn>().ToDictionary(m => m.MessageProduct, Report);
            Assert.Equal(new[] { "RCM", "XpressLink2APIGEE", "RcmMitCSerialNumber", "RcmMitCDeviceID" }, reports.Keys);
            Assert.All(reports.Values, r => Assert.Equal("800000001234|80001", r.Id1 + "|" + r.Id2));
            Assert.Equal("5", reports["XpressLink2APIGEE"].ProductVersion);
            // Each registry value becomes the version of its own report: SN-1 for the serial
            // number report and DEV-1 for the device id report.
            Assert.Equal("SN-1", reports["RcmMitCSerialNumber"].ProductVersion);
            Assert.Equal("DEV-1", reports["RcmMitCDeviceID"].ProductVersion);
        }

        [Fact]
        public void VersionReportTakesMissingCredentialsFromThePlatformTokenAndSendsNothingWithoutThem()
        {
            var service = ServiceQueue();
            service.GetMessages(int.MaxValue);
            // The JSON is turned into base64url, with padding dropped, + replaced by - and /
            // replaced by _, which is the encoding a JSON Web Token uses for its parts.
            var payload = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("{\"xWebId\":\"800000005678\",\"XWebTerminalId\":\"80002\",\"orgId\":\"ORG\"}")).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            var reporter = Container.Get<IRcmPhoneHomeToOeu>();

            // The line has an id but no terminal id, and both reports carry the token's ids,
            // 800000005678 and 80002, rather than the line's 800000001234.
            reporter.HandlePhoneHome("/XWEBID:800000001234 /AUTHTOKENVALUE:eyVqpOsfThAhe94oPb2." + payload + ".");
            // This value cannot be read as a token, and the test expects no report from it.
            reporter.HandlePhoneHome("/XWEBID:800000001234 /AUTHTOKENVALUE:not-a-token");

            // No MIT-C registration here: only the two version reports, both from the token.
            var reports = service.GetMessages(10).Cast<ModelMessageReportingIn>().Select(Report).ToList();
            Assert.Equal(2, reports.Count);
            Assert.All(reports, r => Assert.Equal("800000005678|80002", r.Id1 + "|" + r.Id2));
        }

        /// <summary>
        /// The payload is decrypted with the updater key and read as phone home data, so reports
        /// can be compared field by field.
        /// </summary>
        private static ModelPhoneHomeData Report(ModelMessageReportingIn message)
        {
            using (var encryption = new EncryptionUtilities())
            {
                return new XmlUtilities().DeseralizeXmlToModel<ModelPhoneHomeData>(encryption.DecryptStringAes256(message.Payload, Resources.UpdaterGuid, out _));
            }
        }

        [Fact]
        public void LegacyReportIsStoredAndAListedCriticalUpgradeIsDownloadedAndItsUpdaterStarted()
        {
            var legacy = Registry.LocalMachine.CreateSubKey(LegacyKey);
            legacy.SetValue("PhoneHomeSite", _url + "upgrade/Upgrader.aspx");
            legacy.SetValue("DownloadSite", _url + "update/");
            var folder = Path.Combine(Dir, "XpressLink2");
            // ReportHome reports the version of the assembly that calls it.
            var version = typeof(PhoneHomeTests).Assembly.GetName().Version.ToString();

            new PhoneHome().ReportHome(SupportedApps.XpressLink2, "T100");

            // The stored row holds instance type 9, the terminal id as Id1 and the test assembly's
            // version, and with no update offered yet no PhoneHome.cfg is written.
            Assert.Equal(new[] { "9|T100|" + version }, Stored("select InstanceTypeId, Id1, InstanceVersion from tblPhoneHomeData"));
            Assert.False(File.Exists(Path.Combine(folder, "PhoneHome.cfg")));

            var manifest = Path.Combine(_work, "UpdateManifest.xml");
            Assert.True(UpdateXmlHelper.WriteToXml(new UpdateManifest { UpdateVersionConfig = true, VersionInfoUpgrade = "9.1.0.0", VersionInfoCurrent = version }, manifest));
            // The zip carries the updater: here a program of the test's own that records its argument.
            File.WriteAllText(Path.Combine(_work, "Updater.cs"), "class U { static void Main(string[] a) { System.IO.File.WriteAllText(System.AppDomain.CurrentDomain.BaseDirectory + \"argument.txt\", string.Join(\"|\", a)); } }");
            // mcs compiles the small program into the work folder so it can be zipped as the
            // updater the client starts.
            Run("mcs", "-out:UpdaterProcessSimple.exe Updater.cs", _work);
            using (var zip = ZipFile.Open(Path.Combine(_files, "xl2update.zip"), ZipArchiveMode.Create))
            {
                zip.CreateEntryFromFile(manifest, "UpdateManifest.xml");
                zip.CreateEntryFromFile(manifest, "UpdaterLib.dll");
                zip.CreateEntryFromFile(manifest, "Common.Utilities.dll");
                zip.CreateEntryFromFile(Path.Combine(_work, "UpdaterProcessSimple.exe"), "UpdaterProcessSimple.exe");
            }
            // The list of files may have spaces after its separators.
            File.WriteAllText(Path.Combine(_files, "readme.txt"), "9.1");
            Offer(9, "T100", version, "9.1.0.0", "readme.txt; xl2update.zip", "legacy");
            // It reports once a day: the record of today's report goes.
            File.Delete(Path.Combine(folder, "VersionInfo.dat"));
            string reply;

            // A request with a terminal id reports, downloads the update and starts its updater.
            new XLEmv().Execute("/TRANSACTIONTYPE:GETRCMCURRENTUSERPORT /XWEBTERMINALID:T100", out reply);

            Assert.Contains("A critical update is currently running", reply);
            var updateFolder = Path.Combine(folder, "9.1.0.0");
            var zipPath = Path.Combine(updateFolder, "xl2update.zip");
            // PhoneHome.cfg is expected to hold the state, the downloaded zip and the folder it
            // was extracted into, one per line.
            Assert.Equal(new[] { "Started", zipPath, updateFolder }, File.ReadAllLines(Path.Combine(folder, "PhoneHome.cfg")));
            Assert.True(File.Exists(Path.Combine(updateFolder, "UpdaterLib.dll")));
            var argument = Path.Combine(updateFolder, "argument.txt");
            // The updater runs in its own process, so the test polls up to 100 times at 100 ms,
            // about ten seconds, for the file it writes.
            for (var wait = 0; wait < 100 && !File.Exists(argument); wait++)
            {
                System.Threading.Thread.Sleep(100);
            }
            // The updater writes into its own base directory, so finding the file in the update
            // folder shows it was extracted and started there, with the zip path as its argument.
            Assert.Equal(zipPath, File.ReadAllText(argument));
            // VersionInfo.cfg now names the upgrade version.
            Assert.Equal(new[] { "9.1.0.0" }, File.ReadAllLines(Path.Combine(folder, "VersionInfo.cfg")));

            // While it runs, requests with a terminal id are held.
            new XLEmv().Execute("/TRANSACTIONTYPE:GETRCMCURRENTUSERPORT /XWEBTERMINALID:T100", out reply);
            Assert.Contains("A critical update is currently running", reply);
        }

        [Fact]
        public void ServiceStoresTheReportInOffersTheMatchingUpdateUntilItsBatchIsRemoved()
        {
            var request = new ModelRequest();
            // The instance carries Id2 and an instance id so that the stored row can be checked
            // for both.
            request.Instances.Add(new ModelInstance { InstanceType = 18, Id1 = "T7", Id2 = "X", InstanceInformation = new ModelInstanceInformation { InstanceVersion = "1.0", InstanceId = "{G}" } });
            Offer(18, "T7", "1.0", "1.1", "rcm11.zip", "B1");
            // A second update, for another terminal in its own batch, which the T7 request must
            // not receive and which removing B1 must leave in place.
            Offer(18, "T8", "1.0", "1.1", "rcm11.zip", "B2");
            var client = new ServicePhoneHomeClient(new BasicHttpBinding(), new EndpointAddress(_url + "PhoneHomeService/ServicePhoneHome.svc"));

            var offered = JsonConvert.DeserializeObject<RcmPhoneHomeResponseModel>(client.PhoneHome(request.GetJsonString())).Responses.Single();
            var second = JsonConvert.DeserializeObject<RcmPhoneHomeResponseModel>(client.PhoneHome(request.GetJsonString())).Responses.Single();
            Command("remove", "batch", "B1");
            var afterRemove = JsonConvert.DeserializeObject<RcmPhoneHomeResponseModel>(client.PhoneHome(request.GetJsonString())).Responses.Single();

            Assert.Equal(PhoneHomeResponseStatus.CriticalUpgrade, offered.ResponseStatus);
            Assert.Equal("rcm11.zip|1.1|T7", offered.FileUrl + "|" + offered.UpdateVersion + "|" + offered.Id1);
            // Asking again before anything changes offers the same stored update, as the equal
            // UpdateId shows.
            Assert.Equal(offered.UpdateId, second.UpdateId);
            // Once batch B1 is removed, nothing matches T7, so the status is No.
            Assert.Equal(PhoneHomeResponseStatus.No, afterRemove.ResponseStatus);
            // One stored report-in, updated on each call; the other batch's update stays.
            var stored = Assert.Single(Stored("select Id1, Id2, InstanceId, FirstPhoneHome <= LastPhonedHome from tblPhoneHomeData"));
            // The last column is a comparison, which SQLite returns as 1 when true, so the row
            // shows the first report time is not later than the last.
            Assert.Equal("T7|X|{G}|1", stored);
            Assert.Equal(new[] { "T8|B2" }, Stored("select Id1, Batch from tblUpdateInfo"));
        }
    }
}
