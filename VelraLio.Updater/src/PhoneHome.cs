/*
 * Reports this install to a phone-home server at most once a day and, when the server says an
 * upgrade is required, downloads the listed files and stages them for a separate updater.
 * ReportHome picks the server and download addresses, with non-empty machine settings overriding
 * the built-in ones. It then skips the run if the named mutex already exists, and checks
 * VersionInfo.dat, which holds the last contact time and up to 20 terminal IDs. A worker thread
 * posts one XML record per known ID while the caller waits for it. A staged zip leaves
 * PhoneHome.cfg and VersionInfo.cfg in the app's data folder.
 */
using System.Threading;
using Common.Utilities.Logging;
using Common.Utilities.Settings;
using Common.Utilities.Utilities;
using CalraNix.Common.Interfaces;
using CalraNix.Common.Models.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace VelraLio.Updater
{
    internal class PhoneHome
    {
        #region Constants

        /// <summary>
        /// Ends the ID list in VersionInfo.dat; ReportedToday stops reading IDs when it meets this
        /// line.
        /// </summary>
        private const string SectionDelimiter = "------";

        #endregion

        #region Private Members

        /// <summary>
        /// Static, so it is shared by every PhoneHome instance; IsAlreadyRunning sets it, and
        /// ReportHome or td_RunThreadCompleted closes it on the normal exit paths.
        /// </summary>
        private static Mutex _mutex;
        /// <summary>
        /// Terminal IDs to report: the caller's ID first, then those merged from VersionInfo.dat,
        /// where each merged ID is cut to 100 characters and adds stop once the list holds 20.
        /// </summary>
        private List<string> _knownIDs;
        /// <summary>
        /// Last contact time read from VersionInfo.dat; it is written back unchanged when no server
        /// was contacted, so the file keeps the time of the last real report.
        /// </summary>
        private DateTime _lastRunTime;
        private BackgroundWorker _bgw;
        /// <summary>
        /// Filled from the server response in IsUpdateRequired, along with the file list, download
        /// base and message below: the target version, a semicolon-separated file list and the
        /// download base address.
        /// </summary>
        private string _upgradeVersion;
        private string _upgradeFilename;
        private string _upgradeUrl;
        private string _upgradeMessage;
        private SupportedApps _app;
        private string _currentVersion;
        private string _xwebId;
        private string _phoneHomeUrl;
        private string _phoneHomeFileLocation;
        private const string ProductionPhoneHomeUrl = "https://phonehome.example/upgrade/Upgrader.aspx";
        private const string ProductionPhoneHomeFileLocation = "http://downloads.example/update/"; // requires trailing "/"
        private const string ProductionNewPhoneHomeUrl = "https://updater.example/PhoneHomeService/ServicePhoneHome.svc";

        #endregion

        #region Properties

        /// <summary>
        /// Per-app record of the last contact and known IDs, found under the folder GetDir returns.
        /// </summary>
        private string FileName { get { return Path.Combine(GetDir(), "VersionInfo.dat"); } }

        #endregion

        #region Public Methods

        /// <summary>
        /// Stores the XWeb ID in a field, then runs the normal report.
        /// </summary>
        public void ReportHome(SupportedApps app, string terminalId, String xWebId)
        {
            _xwebId = xWebId;
            ReportHome(app, terminalId);
        }

        /// <summary>
        /// Any exception, whether from settings, the version file or the network, is swallowed, so
        /// the caller never sees a failure. The call blocks until the worker thread is done.
        /// </summary>
        public void ReportHome(SupportedApps app, string terminalId)
        {
            try
            {
                // Get the PhoneHome Url. If the value is null, use the ProductionPhoneHomeUrl
                _phoneHomeUrl = ProductionPhoneHomeUrl;
                _phoneHomeFileLocation = ProductionPhoneHomeFileLocation;
                // A setting replaces the built-in address only when it is non-empty; an empty or
                // missing value keeps the production default.
                var urlSetting = SettingsAccess.Settings.Read("Software\\PhoneHome\\PhoneHomeSite", SettingScope.Machine);
                if (!String.IsNullOrEmpty(urlSetting))
                    _phoneHomeUrl = urlSetting;
                var downloadSiteSetting = SettingsAccess.Settings.Read("Software\\PhoneHome\\DownloadSite", SettingScope.Machine);
                if (!String.IsNullOrEmpty(downloadSiteSetting))
                    _phoneHomeFileLocation = downloadSiteSetting;

                _app = app;
                // Takes the version of the assembly that called ReportHome, not this one; a pin
                // pad install takes its version from UpdatePath.xml instead.
                _currentVersion = Assembly.GetCallingAssembly().GetName().Version.ToString();
                if (app == SupportedApps.PinPadDevice)
                {
                    _currentVersion = GetPpdVersion();
                }
                
                // Rebuilt on each call, so the IDs come only from this caller and from
                // VersionInfo.dat.
                _knownIDs = new List<string> { terminalId };
                // Check if PhoneHome is running and current instance is not first one
                if (IsAlreadyRunning())
                {
                    // Another handle to the mutex is open, so this call reports nothing and just
                    // closes the handle it created.
                    _mutex.Close();
                    return;
                }
                // Already reported today: the file is rewritten with the old time, which adds this
                // caller's terminal ID for the next day's report, and no server is contacted.
                if (ReportedToday())
                {
                    WriteToFile(false);
                    _mutex.Close();
                    return;
                }

                // The work runs on its own thread, but Join makes the call synchronous; the
                // completion handler is then called directly to close the mutex.
                var thread = new Thread(() => td_DoWork(this, null));
                thread.Start();
                thread.Join();
                this.td_RunThreadCompleted(this, null);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        /// <summary>
        /// Writes one error-level message to the updater's daily-wrapping PhoneHome log, opening
        /// and closing the logger on each call.
        /// </summary>
        private void LogPhoneHomeError(string message)
        {
            var genLog = new GenericLogger {CurrentLevel = LoggingLevel.Error};
            genLog.Open(Common.Utilities.Utilities.AppUtilities.GetAppName(Common.Utilities.Utilities.SupportedApps.Updater), "PhoneHome", LogWrapFrequency.Daily);
            genLog.LogMessage(message);
            genLog.Close();
        }

        #region Private Methods

        /// <summary>
        /// Returns the current app's data folder with a trailing separator; backslashes in the app
        /// name become the platform separator, so a name "A\B" gives A/B on a '/' platform.
        /// </summary>
        private string GetDir()
        {
            return Path.Combine(Common.Utilities.Utilities.CrossPlatformUtilities.GetCommonApplicationFolder(), GetAppName().Replace('\\', Path.DirectorySeparatorChar)) + Path.DirectorySeparatorChar;
        }

        private string GetPpdFile() 
        {
            return Path.Combine(Common.Utilities.Utilities.CrossPlatformUtilities.GetCommonApplicationFolder(), "XpressLink2", "PinPadDevice", "UpdatePath.xml");
        }

        /// <summary>
        /// Reads the second line of UpdatePath.xml and returns the text between its first and
        /// second colon, so "Version:2.1.0" gives 2.1.0, and an empty value gives 1.0.1. The file
        /// needs at least two lines with a colon on the second; otherwise the exception ends
        /// ReportHome.
        /// </summary>
        private string GetPpdVersion()
        {
            var urlFile = File.ReadAllLines(GetPpdFile());
            var version = urlFile[1].Split(':');
            if (String.IsNullOrEmpty(version[1]))
            {
                return "1.0.1";
            }
            return version[1];
        }

        /// <summary>
        /// Maps the four supported apps to their folder names; any other value gives "Unknown", so
        /// that app's data goes under an Unknown folder.
        /// </summary>
        private string GetAppName()
        {
            if (_app == SupportedApps.XpressLink2)
                return AppUtilities.GetAppName(SupportedApps.XpressLink2);
            if (_app == SupportedApps.Updater)
                return AppUtilities.GetAppName(SupportedApps.Updater);
            if (_app == SupportedApps.Auro)
                return AppUtilities.GetAppName(SupportedApps.Auro);
            if (_app == SupportedApps.PinPadDevice)
                return AppUtilities.GetAppName(SupportedApps.PinPadDevice).Replace('\\', CrossPlatformUtilities.GetCrossPlatformPathSlitterCharacter());
            return "Unknown";
        }

        /// <summary>
        /// Creates the named mutex and asks to own it. If this call created it, ownership is
        /// released at once, leaving the open handle as the only marker, and false is returned. If
        /// the mutex already existed, another handle is open and true is returned. Either way the
        /// handle stays in _mutex until it is closed.
        /// </summary>
        private static bool IsAlreadyRunning()
        {
            bool tryResult;
            _mutex = new Mutex(true, "446B4F8D-837B-4927-B8AA-984E3DDA2465", out tryResult);
            if (tryResult)
                _mutex.ReleaseMutex();
            return !tryResult;
        }

        /// <summary>
        /// Worker body: asks the server, and downloads only when an upgrade is flagged for a
        /// version other than the one running.
        /// </summary>
        private void td_DoWork(object sender, DoWorkEventArgs e)
        {
            if (IsUpdateRequired())
            {
                if (_currentVersion == _upgradeVersion) return;
                PerformUpdate();
            }
        }

        /// <summary>
        /// Downloads each listed file and stages any zip for the external updater. Pin pad
        /// downloads overwrite UpdatePath.xml instead of going into a version folder. All errors
        /// are swallowed, so a failed download leaves in place whatever was already written.
        /// </summary>
        private void PerformUpdate()
        {
            try
            {
                var client = new WebClient();
                var newVersionInfo = string.Empty;
                var updatedVersionInfo = string.Empty;
                var shouldUpdateVersionConfig = true;

                if(_app != SupportedApps.PinPadDevice) {
                    var versionDirectory = Path.Combine(GetDir(), _upgradeVersion);

                    if (!Directory.Exists(versionDirectory)) {
                        Directory.CreateDirectory(versionDirectory);
                    }
                }

                // Names are split on ';' and trimmed when used in paths, so "a.zip; b.dat" gives
                // a.zip and b.dat under <dir>/<version>/. Each file is fetched from the download
                // base plus its name.
                var filesToDownload = _upgradeFilename.Split(";".ToCharArray());
                foreach (var filename in filesToDownload)
                {
                    if (File.Exists(Path.Combine(GetDir(), _upgradeVersion, filename.Trim())))
                        File.Delete(Path.Combine(GetDir(), _upgradeVersion, filename.Trim()));

#pragma warning disable 618
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
#pragma warning restore 618

                    if (_app == SupportedApps.PinPadDevice)
                    {
                        client.DownloadFile(_upgradeUrl + filename.Trim(), GetPpdFile());
                    } else
                    {
                        var zipPath = Path.Combine(GetDir(), _upgradeVersion, filename.Trim());
                        client.DownloadFile(_upgradeUrl + filename.Trim(), zipPath);
                    }
                    // The zip test uses the untrimmed name in lower case, and the file it loads is
                    // the one saved under the version folder.
                    if (filename.ToLower().EndsWith(".zip"))
                    {
                        var updateExtractionFolder = Path.Combine(GetDir(), _upgradeVersion);
                        var updateFilename = Path.Combine(updateExtractionFolder, filename.Trim());
                        var updateHelper = new UpdateHelper();
                        // PhoneHome.cfg is written only when the manifest loads and the updater
                        // files extract. It holds NotStarted, the zip path and the extraction
                        // folder, one per line. A later zip in the list replaces it and the
                        // version values.
                        if (updateHelper.LoadUpdateFile(updateFilename) && updateHelper.ExtractUpdaterFromZip(updateExtractionFolder))
                        {
                            // Setup the PhoneHome.cfg file
                            if (File.Exists(Path.Combine(GetDir(), "PhoneHome.cfg")))
                                File.Delete(Path.Combine(GetDir(), "PhoneHome.cfg"));

                            File.WriteAllLines(Path.Combine(GetDir(), "PhoneHome.cfg"), new[] { "NotStarted", updateFilename, updateExtractionFolder });

                            newVersionInfo = updateHelper.VersionInfoUpgrade;
                            updatedVersionInfo = updateHelper.VersionInfoCurrent;
                            shouldUpdateVersionConfig = updateHelper.UpdateVersionConfig;
                        }
                    }
                }

                // VersionInfo.cfg holds the upgrade version, then the current version. It is
                // skipped only when the last staged manifest set UpdateVersionConfig to false.
                if (shouldUpdateVersionConfig)
                {
                    // Setup the VersionInfo.cfg file
                    using (var outputFile = new StreamWriter(Path.Combine(GetDir(), "VersionInfo.cfg"), false))
                    {
                        //VersionInfoCurrent in Update manifests are not working.
                        //For now parse it from somewhere else
                        //Also handle VersionInfoUpgrade when it is null for that same reason
                        if (String.IsNullOrEmpty(updatedVersionInfo)) {
                            updatedVersionInfo = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                        }

                        if (String.IsNullOrEmpty(newVersionInfo)) {
                            newVersionInfo = _upgradeVersion;
                        }

                        outputFile.WriteLine(newVersionInfo);
                        outputFile.WriteLine(updatedVersionInfo);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Closes this process's mutex handle; once no handle is left, the next IsAlreadyRunning
        /// creates the mutex afresh.
        /// </summary>
        private void td_RunThreadCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _mutex.Close();
        }

        /// <summary>
        /// Returns true only when VersionInfo.dat exists and its first line parses to today's date.
        /// It also merges the stored IDs into _knownIDs up to the delimiter, skipping duplicates. A
        /// missing or unparsable file gives false, so the server is contacted.
        /// </summary>
        private bool ReportedToday()
        {
            if (!File.Exists(FileName))
            {
                return false;
            }
            try
            {
                using (var inputFile = new StreamReader(FileName))
                {
                    bool inPlace = false;
                    string s = inputFile.ReadLine();
                    _lastRunTime = DateTime.Parse(s);
                    if (_lastRunTime.Date == DateTime.Today)
                        inPlace = true;
                    while ((s = inputFile.ReadLine()) != null)
                    {
                        if (s == SectionDelimiter) break;
                        s = s.Trim();
                        if (s.Length > 100)
                            s = s.Substring(0, 100);
                        if (!_knownIDs.Contains(s) && _knownIDs.Count < 20)
                            _knownIDs.Add(s);
                    }
                    return inPlace;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends one record per known ID to the newer service through PhoneHomeOSX, turning each
        /// XML record into a model first. It stamps VersionInfo.dat after the send and swallows all
        /// errors.
        /// </summary>
        private void  phoneHomeRcm()
    {
            try
            {
                var phMd = new List<ModelPhoneHomeData>();
                foreach (string id in _knownIDs)
                {
                    string xcinfo = GetPhoneHomeData(id);
                    // Parse the xcinfo
                    ModelPhoneHomeData md = _xmlUtilities.DeseralizeXmlToModel<ModelPhoneHomeData>(xcinfo);
                    phMd.Add(md);
                }
                using (
                    var phoneHomeSvc = new PhoneHomeOSX(_phoneHomeUrl)
                    {
                        ClientIp = GetClientIPAddress()
                    }
                )
                {
                    phoneHomeSvc.SendPhoneHomeToEndPoint(phMd);
                    WriteToFile(true);
                }
            }
            catch (Exception)
            {
            }
    }

        /// <summary>
        /// Returns the last IPv4 address listed for this host name, or an empty string when there
        /// is none or the lookup fails.
        /// </summary>
        public static string GetClientIPAddress()
        {
            string ret = "";

            try
            {
                var ipHostEntry = Dns.GetHostEntry(Dns.GetHostName());
                var addressList = ipHostEntry.AddressList;
                foreach (IPAddress xip in addressList)
                {
                    if (xip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        ret = xip.ToString();
                    }
                }
            }
            catch (Exception)
            {
                return ret;
            }

            return ret;
        }

        /// <summary>
        /// Posts one XML record per known ID and returns true if any response sets upgradeRequired
        /// to C. With several IDs, the last flagging response sets the upgrade fields.
        /// VersionInfo.dat is stamped with the current time only when every request succeeds, so
        /// after a failure the next run is not counted as reported today.
        /// </summary>
        private bool IsUpdateRequired()
        {
            var updateRequired = false;
            try
            {
                foreach (string id in _knownIDs)
                {
#pragma warning disable 618
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
#pragma warning restore 618
                    var webRequest = (HttpWebRequest)WebRequest.Create(_phoneHomeUrl);
                    webRequest.KeepAlive = false;
                    webRequest.Method = "POST";
                    webRequest.ContentType = "text/xml";
                    webRequest.Timeout = 10000; //10 seconds
                    var data = GetPhoneHomeData(id);
                    // The body is encoded with the platform default encoding, and ContentLength is
                    // set to its byte count before the request stream is opened.
                    var ms = new MemoryStream(Encoding.Default.GetBytes(data));
                    webRequest.ContentLength = ms.Length;
                    var requestStream = webRequest.GetRequestStream();
                    ms.WriteTo(requestStream);
                    requestStream.Close();
                    ms.Close();
                    var httpWebResponse = (HttpWebResponse)webRequest.GetResponse();
                    // The XmlResolver is cleared so that loading the response does not fetch
                    // external resources.
                    var doc = new XmlDocument { XmlResolver = null };
                    var stream = httpWebResponse.GetResponseStream();
                    var reader = new StreamReader(stream);
                    var str = reader.ReadToEnd();
                    // Closed, so the connection goes back to the site's limit of two before the
                    // download (or the pin pad's report after this one) needs one.
                    httpWebResponse.Close();
                    doc.LoadXml(str);
                    var updateRequiredNodeList = doc.GetElementsByTagName("upgradeRequired");
                    // When an upgrade is flagged, the upgradeVersion, upgradeFilename and
                    // upgradeMessage elements must all be present; otherwise the exception ends
                    // the check without stamping the file.
                    if (updateRequiredNodeList.Count != 0 && updateRequiredNodeList[0].InnerText == "C")
                    {
                        _upgradeVersion = doc.GetElementsByTagName("upgradeVersion")[0].InnerText;
                        _upgradeFilename = doc.GetElementsByTagName("upgradeFilename")[0].InnerText;
                        _upgradeMessage = doc.GetElementsByTagName("upgradeMessage")[0].InnerText;
                        _upgradeUrl = _phoneHomeFileLocation;
                        updateRequired = true;
                    }
                }
                WriteToFile(true);
            }
            catch (Exception)
            {
            }
            return updateRequired;
        }

        /// <summary>
        /// Rewrites VersionInfo.dat with the current time if the server was reached, or else the
        /// previous contact time, followed by each known ID and the delimiter. Write errors are
        /// ignored.
        /// </summary>
        private void WriteToFile(bool contactedServer)
        {
            try
            {
                using (var outputFile = new StreamWriter(FileName))
                {
                    if (contactedServer)
                        outputFile.WriteLine(DateTime.Now);
                    else
                        outputFile.WriteLine(_lastRunTime);
                    foreach (string id in _knownIDs)
                    {
                        outputFile.WriteLine(id);
                    }
                    outputFile.WriteLine(SectionDelimiter);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Windows call that fills an HwProfile structure; GetGuid uses its profile GUID in each
        /// record.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool GetCurrentHwProfile(IntPtr fProfile);

        [StructLayout(LayoutKind.Sequential)]
        class HwProfile
        {
            public int dwDockInfo;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 39)]//GUID_LENGTH
            public string szHwProfileGuid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]//MAX_PROFILE_LEN
            public string szHwProfileName;
        }

        /// <summary>
        /// Cached profile GUID; it stays empty until GetCurrentHwProfile succeeds.
        /// </summary>
        private string _systemGuid = "";

        private IXmlUtilities _xmlUtilities = new XmlUtilities();

        /// <summary>
        /// Builds the XML record for one terminal: processor is the app's enum value and id1 is the
        /// terminal ID, while id2 and id3 are empty. The record also carries the running version,
        /// the OS string and the profile GUID.
        /// </summary>
        private string GetPhoneHomeData(string terminalId)
        {
            var xc =
                $"<?xml version=\"1.0\"?><velralioInfo version=\"1\"><processor>{(int)_app}</processor><id1>{terminalId}</id1><id2></id2><id3></id3><xcVersion>{GetXcVersion()}</xcVersion><osVersion>{GetOsVersion()}</osVersion><guid>{GetGuid()}</guid></velralioInfo>";

            return xc;
        }

        private string GetOsVersion()
        {
            return Environment.OSVersion.ToString();
        }

        private string GetXcVersion()
        {
            return _currentVersion;
        }

        /// <summary>
        /// Marshals an empty HwProfile into a 123-byte unmanaged buffer: 4 bytes for the int plus
        /// 39 and 80 single-byte characters under the default ANSI layout. GetCurrentHwProfile
        /// fills it and the GUID is read back. On failure an empty string is returned and the call
        /// is tried again next time.
        /// </summary>
        private string GetGuid()
        {
            if (_systemGuid != "") return _systemGuid;
            var buf = Marshal.AllocHGlobal(123);
            var hwp = new HwProfile();
            Marshal.StructureToPtr(hwp, buf, false);
            if (GetCurrentHwProfile(buf))
            {
                Marshal.PtrToStructure(buf, hwp);
                _systemGuid = hwp.szHwProfileGuid;
            }
            return _systemGuid;
        }

        #endregion
    }
}
