/*
 * Sets up the library's shared services the first time they are needed. The first use of any
 * Accessor member runs its static constructor. That constructor calls DependencyGraph.Load, which
 * fills the Ioc container and reports this assembly's build flag and version to the
 * IBuildFlagTracker. It then creates the updater database, the XML helper and the
 * installed-applications objects, which Accessor serves through plain static properties. Constants
 * holds queue, table, column and setting names, plus settings-database and download paths that its
 * static constructor builds under the machine-wide application-data folder.
 */
namespace CalraNix.Common {
    
    
    /// <summary>
    /// Holds process-wide instances in static fields. A setter replaces the instance that every
    /// later reader gets.
    /// </summary>
    internal static class Accessor {
        
        private static CalraNix.Common.Interfaces.Classes.IUpdaterDatabase _updaterDatabase;
        
        private static global::Common.Utilities.Utilities.IXmlUtilities _xmlUtilities;
        
        private static CalraNix.Common.Classes.InstalledApplications _installedApplications;
        
        /// <summary>
        /// The static constructor does not set this map from string to int, so it reads null until
        /// a caller assigns it.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, int> _instanceTypes;
        
        internal static CalraNix.Common.Interfaces.Classes.IUpdaterDatabase UpdaterDatabase {
            get {
                return Accessor._updaterDatabase;
            }
            set {
                Accessor._updaterDatabase = value;
            }
        }
        
        internal static global::Common.Utilities.Utilities.IXmlUtilities XmlUtilities {
            get {
                return Accessor._xmlUtilities;
            }
            set {
                Accessor._xmlUtilities = value;
            }
        }
        
        internal static CalraNix.Common.Classes.InstalledApplications InstalledApplications {
            get {
                return Accessor._installedApplications;
            }
            set {
                Accessor._installedApplications = value;
            }
        }
        
        internal static System.Collections.Generic.Dictionary<string, int> InstanceTypes {
            get {
                return Accessor._instanceTypes;
            }
            set {
                Accessor._instanceTypes = value;
            }
        }
        
        /// <summary>
        /// Runs once, before the first access to any Accessor member. Load comes first, so the
        /// container bindings exist before the three objects below are created.
        /// </summary>
        static Accessor() {
            DependencyGraph.Load();
            // The settings file is regenerated as empty only in debug-secure mode, and this
            // happens before the updater database object is built.
            if (global::Common.Utilities.Settings.Mode.isDebugSecure) {
                CalraNix.Common.Implementations.Settings.CalraNixSettings.GenerateEmptyFile();
            }
            Accessor.UpdaterDatabase = new CalraNix.Common.Classes.UpdaterDatabase();
            Accessor.XmlUtilities = new global::Common.Utilities.Utilities.XmlUtilities();
            Accessor.InstalledApplications = new CalraNix.Common.Classes.InstalledApplications();
        }
    }
    
    internal static class DependencyGraph {
        
        /// <summary>
        /// Registers the container bindings, then reports the assembly's short name and build flag
        /// to the IBuildFlagTracker. It then reports the same name and flag again with the
        /// four-part version and an optional metadata value, so RegisterBuildFlag always runs
        /// before RegisterVersionInfo.
        /// </summary>
        public static void Load() {
            global::Common.Utilities.Settings.BuildFlags buildFlags;
            string text3;
            string text2 = null;

            // Runs before the container is asked for IBuildFlagTracker below, so that lookup sees
            // the bindings made there and by the base library's Load.
            DependencyGraph.RegisterDependencies();
            string text1;
            text1 = global::System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            // The assembly's configuration string is parsed as a BuildFlags name. TryParse without
            // ignoreCase is case-sensitive, so a string that matches no member exactly, such as
            // one differing only in letter case, falls back to GeneralRelease. A numeric string is
            // taken as the underlying enum value.
            if ((global::System.Enum.TryParse(((global::System.Reflection.AssemblyConfigurationAttribute)(global::System.Attribute.GetCustomAttribute(global::System.Reflection.Assembly.GetExecutingAssembly(), typeof(global::System.Reflection.AssemblyConfigurationAttribute), false))).Configuration, out buildFlags) == false)) {
                buildFlags = global::Common.Utilities.Settings.BuildFlags.GeneralRelease;
            }

            global::Common.Utilities.Ioc.Container.Get<global::Common.Utilities.CommonInterfaces.IBuildFlagTracker>().RegisterBuildFlag(text1, buildFlags);
            global::System.Reflection.Assembly executingAssembly = global::System.Reflection.Assembly.GetExecutingAssembly();
            if ((executingAssembly != null)) {
                global::System.Collections.Generic.IEnumerable<global::System.Reflection.AssemblyMetadataAttribute> customAttributes = global::System.Reflection.CustomAttributeExtensions.GetCustomAttributes<global::System.Reflection.AssemblyMetadataAttribute>(executingAssembly);
                if ((customAttributes != null)) {
                    // Takes the first metadata attribute whose key equals the name returned by
                    // PhoneHomeSystemService.b. If none matches, text2 stays null and null is
                    // passed to RegisterVersionInfo as the extra value.
                    global::System.Reflection.AssemblyMetadataAttribute assemblyMetadataAttribute = global::System.Linq.Enumerable.FirstOrDefault<global::System.Reflection.AssemblyMetadataAttribute>(customAttributes, (global::System.Reflection.AssemblyMetadataAttribute attribute) => (attribute.Key == global::CalraNix.Common.Implementations.PhoneHomeSystems.PhoneHomeSystemService.b("", 10)));
                    if ((assemblyMetadataAttribute != null)) {
                        text2 = assemblyMetadataAttribute.Value;
                    }
                }
            }

            text3 = text2;
            string text4;
            text4 = global::System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
            global::Common.Utilities.Ioc.Container.Get<global::Common.Utilities.CommonInterfaces.IBuildFlagTracker>().RegisterVersionInfo(text1, buildFlags, text4, text3);
        }

        /// <summary>
        /// Each binding is guarded by an IsNotBound or IsBoundByName check. A registration already
        /// in the container is kept, and a second call binds nothing new. num is the single
        /// argument given to PhoneHomeSystemService.b for every generated name in this method.
        /// </summary>
        private static void RegisterDependencies() {
            int num = 3;
            global::Common.Utilities.PhoneHome.IMessagingUtilities messagingUtilities;
            global::Common.Utilities.PhoneHome.IMessagingUtilities messagingUtilities2;

            // The base library's graph loads first, so its bindings are already present when the
            // guarded checks below run and take precedence over this library's defaults.
            global::Common.Utilities.DependencyGraph.Load();
            if (global::Common.Utilities.Ioc.Container.IsNotBound<global::CalraNix.Common.Interfaces.Utilities.IFileDownloader>()) {
                global::Common.Utilities.Ioc.Container.Bind<global::CalraNix.Common.Interfaces.Utilities.IFileDownloader, global::CalraNix.Common.Implementations.FileDownloaders.SftpFileDownloader>();
            }
            if (global::Common.Utilities.Ioc.Container.IsNotBound<global::CalraNix.Common.Interfaces.Utilities.ISftpUtilities>()) {
                global::Common.Utilities.Ioc.Container.Bind<global::CalraNix.Common.Interfaces.Utilities.ISftpUtilities, global::CalraNix.Common.Utilities.SftpUtilities>();
            }
            if (global::Common.Utilities.Ioc.Container.IsNotBound<global::CalraNix.Common.Interfaces.Utilities.IUtilities>()) {
                // IUtilities, the three named loggers and ITelemetry are bound with
                // IocBindingType.Prevent. The other interfaces use the default binding type.
                global::Common.Utilities.Ioc.Container.Bind<global::CalraNix.Common.Interfaces.Utilities.IUtilities, global::CalraNix.Common.Utilities.Utilities>(global::Common.Utilities.IocClasses.IocBindingType.Prevent);
            }
            // The three ILogger bindings all map to OEULogger and differ only by name. This one is
            // named from PhoneHomeSystemService.b, and the next two use literal names.
            if (global::Common.Utilities.Ioc.Container.IsNotBoundByName<global::Common.Utilities.Logging.ILogger>(global::CalraNix.Common.Implementations.PhoneHomeSystems.PhoneHomeSystemService.b("", num))) {
                global::Common.Utilities.Ioc.Container.Bind<global::Common.Utilities.Logging.ILogger, global::CalraNix.Common.Classes.OEULogger>(global::Common.Utilities.IocClasses.IocBindingType.Prevent, global::CalraNix.Common.Implementations.PhoneHomeSystems.PhoneHomeSystemService.b("", num));
            }
            // Utilities takes its logger under this name, and a process helper.
            if (global::Common.Utilities.Ioc.Container.IsNotBoundByName<global::Common.Utilities.Logging.ILogger>("PhoneHomeService.log")) {
                global::Common.Utilities.Ioc.Container.Bind<global::Common.Utilities.Logging.ILogger, global::CalraNix.Common.Classes.OEULogger>(global::Common.Utilities.IocClasses.IocBindingType.Prevent, "PhoneHomeService.log");
            }
            // Telemetry takes its logger under this name, and a RestClient built with its "baseUrl" (as LansaTia's and
            // BravaTo's API clients are too).
            if (global::Common.Utilities.Ioc.Container.IsNotBoundByName<global::Common.Utilities.Logging.ILogger>("CalraNix_Telemetry")) {
                global::Common.Utilities.Ioc.Container.Bind<global::Common.Utilities.Logging.ILogger, global::CalraNix.Common.Classes.OEULogger>(global::Common.Utilities.IocClasses.IocBindingType.Prevent, "CalraNix_Telemetry");
            }
            if (global::Common.Utilities.Ioc.Container.IsNotBound<global::RestSharp.IRestClient>()) {
                global::Common.Utilities.Ioc.Container.Bind<global::RestSharp.IRestClient, global::RestSharp.RestClient>();
            }
            if (global::Common.Utilities.Ioc.Container.IsNotBound<global::Common.Utilities.CommonInterfaces.IProcessHelper>()) {
                global::Common.Utilities.Ioc.Container.Bind<global::Common.Utilities.CommonInterfaces.IProcessHelper, global::Common.Utilities.Utilities.ProcessUtilities>();
            }
            if (global::Common.Utilities.Ioc.Container.IsNotBound<global::CalraNix.Common.Interfaces.ITelemetry>()) {
                global::Common.Utilities.Ioc.Container.Bind<global::CalraNix.Common.Interfaces.ITelemetry, global::CalraNix.Common.Implementations.Telemetry.Telemetry>(global::Common.Utilities.IocClasses.IocBindingType.Prevent);
            }
            // Unlike the type bindings, this registers a ready-made instance. A MessagingUtilities
            // is built with the generated name, the Default formatter, a new MessageQueueImp and
            // false, then bound directly under that same name.
            if (!global::Common.Utilities.Ioc.Container.IsBoundByName<global::Common.Utilities.PhoneHome.IMessagingUtilities>(global::CalraNix.Common.Implementations.PhoneHomeSystems.PhoneHomeSystemService.b("", num))) {
                messagingUtilities2 = new global::Common.Utilities.PhoneHome.MessagingUtilities(global::CalraNix.Common.Implementations.PhoneHomeSystems.PhoneHomeSystemService.b("", num), global::Common.Utilities.PhoneHome.MessageFormater.Default, new global::Common.Utilities.CommonImplementations.MessageQueueImp(), false);
                global::Common.Utilities.Ioc.Container.BindDirect<global::Common.Utilities.PhoneHome.IMessagingUtilities>(messagingUtilities2, global::CalraNix.Common.Implementations.PhoneHomeSystems.PhoneHomeSystemService.b("", num));
            }
            if (!global::Common.Utilities.Ioc.Container.IsBoundByName<global::Common.Utilities.PhoneHome.IMessagingUtilities>(global::CalraNix.Common.Implementations.PhoneHomeSystems.PhoneHomeSystemService.b("", num))) {
                messagingUtilities = new global::Common.Utilities.PhoneHome.MessagingUtilities(global::CalraNix.Common.Implementations.PhoneHomeSystems.PhoneHomeSystemService.b("", num), global::Common.Utilities.PhoneHome.MessageFormater.Prs, new global::Common.Utilities.CommonImplementations.MessageQueueImp(), false);
                global::Common.Utilities.Ioc.Container.BindDirect<global::Common.Utilities.PhoneHome.IMessagingUtilities>(messagingUtilities, global::CalraNix.Common.Implementations.PhoneHomeSystems.PhoneHomeSystemService.b("", num));
            }
            if (global::Common.Utilities.Ioc.Container.IsNotBound<global::Common.Utilities.Telemetry.ITelemetryHandler>()) {
                global::Common.Utilities.Ioc.Container.Bind<global::Common.Utilities.Telemetry.ITelemetryHandler, global::Common.Utilities.Telemetry.TelemetryHandler>();
            }
            if (global::Common.Utilities.Ioc.Container.IsNotBound<global::CalraNix.Common.Interfaces.Utilities.IChecksumGenerator>()) {
                global::Common.Utilities.Ioc.Container.Bind<global::CalraNix.Common.Interfaces.Utilities.IChecksumGenerator, global::CalraNix.Common.Utilities.ChecksumGenerator>();
            }
            if (global::Common.Utilities.Ioc.Container.IsNotBound<global::Common.Utilities.IEncryptionUtilities>()) {
                global::Common.Utilities.Ioc.Container.Bind<global::Common.Utilities.IEncryptionUtilities, global::Common.Utilities.Utilities.EncryptionUtilities>();
            }
            if (global::Common.Utilities.Ioc.Container.IsNotBound<global::CalraNix.Common.EzUpdate.IEzUpdateHelper>()) {
                global::Common.Utilities.Ioc.Container.Bind<global::CalraNix.Common.EzUpdate.IEzUpdateHelper, global::CalraNix.Common.EzUpdate.EzUpdateHelper>();
            }
        }
    }

    /// Public Constants
    public static class Constants {
        
        public static readonly string SettingsDatabaseLocation;
        
        public const string MessageQueueIncoming = "CalraNixService";
        
        public const string MessageQueueOutgoing = "CalraNix";
        
        public const string MessageQueueInstall = "OeuInstallQueue";
        
        public const string CalraNixApplicationName = "CalraNix";
        
        public const string TokenSetName = "XpressLink2APIGEE";
        
        public const string CalraNixApplicationFolderName = "TelriLin Updater";
        
        public const string FileExtension = "mxml";
        
        public const string FileTypeFilter = "Manifest Definition Files (*.mxml | *.mxml";
        
        /// <summary>
        /// DownloadsMainPath, DownloadedPackages and DecompressedPackages start as bare names in
        /// the static constructor. They are then rewritten as full paths, with the last two nested
        /// inside the first.
        /// </summary>
        internal static readonly string DownloadsMainPath;
        
        internal static readonly string DownloadedPackages;
        
        internal static readonly string DecompressedPackages;
        
        internal const string AesPassphrase = "AES_PASSPHRASE_PLACEHOLDER";
        
        public const string MsmqServiceName = "MSMQ";
        
        public const string CalraNixServiceName = "CalraNix";
        
        internal const string SettingsDatabaseName = "CalraNixSettings.xdb";
        
        internal const string RowId = "rowid";
        
        internal const string SettingsTableName = "Settings";
        
        internal const string SettingsLastPhoneHome = "LastPhoneHome";
        
        internal const string InstanceTypesTableName = "InstanceTypes";
        
        internal const string InstanceTypesInstanceType = "InstanceType";
        
        internal const string InstanceTypesInstanceId = "InstanceId";
        
        internal const string ApplicationTable = "InstalledApplications";
        
        internal const string WhatsPhoningHome = "WhatsPhoningHome";
        
        internal const string Id1 = "Id1";
        
        internal const string Id2 = "Id2";
        
        internal const string Id3 = "Id3";
        
        internal const string Id4 = "Id4";
        
        internal const string Version = "Version";
        
        internal const string OsVersion = "OsVersion";
        
        internal const string SecureTranCount = "SecureTranCount";
        
        internal const string LastSecureTranDts = "LastSecureTranDts";
        
        internal const string OiTranCount = "OiTranCount";
        
        internal const string LastOiTranDts = "LastOiTranDts";
        
        internal const string InstallType = "InstallType";
        
        internal const string Email = "Email";
        
        internal const string XWebConvConstraints = "XWebConvConstraints";
        
        internal const string Guid = "Guid";
        
        internal const string DotNetFrameworks = "DotNetFrameworks";
        
        internal const string LastPhoneHome = "LastPhoneHome";
        
        internal const string ManualPhoneHome = "ManualPhoneHome";
        
        internal const string MessageTable = "MessageLog";
        
        internal const string MessageId = "MessageId";
        
        internal const string MessageType = "MessageType";
        
        internal const string MessageProduct = "MessageProduct";
        
        internal const string MessageContent = "MessageContent";
        
        internal const string MessagePath = "MessagePath";
        
        internal const string MessageReceived = "MessageReceived";
        
        internal const string MessageNextTry = "MessageNextTry";
        
        internal const string MessageAcknowledged = "MessageAcknowledged";
        
        internal const string PostponesAllowed = "PostponesAllowed";
        
        internal const string NumberOfTimesPostponed = "NumberOfTimesPostponed";
        
        internal const int DefaultPostPonesAllowed = 25;
        
        internal const string PhoneHomeServiceUrl = "PhoneHomeServiceUrl";
        
        internal const string PhoneHomeServiceFileLocation = "PhoneHomeServiceFileLocation";
        
        internal const string PhoneHomeServiceFileUserName = "PhoneHomeServiceFileUserName";
        
        internal const string PhoneHomeServiceFilePassword = "PhoneHomeServiceFilePassword";
        
        internal const string RetryInterval = "RetryInterval";
        
        internal const string LoggerApi = "LoggerAPI";
        
        internal const string FingerPrintGUID = "FingerPrintGUID";

        internal const string OperatingSystem = "OperatingSystem";

        internal const string XmlCommentString = "CalraNix Machine Finger Print File";

        internal const string MachineInfo = "MachineInfo";

        internal const string OEUMachineInfoFileName = "OEUMI.CFG";
        
        /// <summary>
        /// Static readonly fields may be reassigned inside the static constructor. That is why each
        /// download field is first set to a name and later overwritten with a path built from that
        /// name.
        /// </summary>
        static Constants() {
            Constants.DownloadsMainPath = global::CalraNix.Common.Implementations.PhoneHomeSystems.PhoneHomeSystemService.b("", 2);
            Constants.DownloadedPackages = global::CalraNix.Common.Implementations.PhoneHomeSystems.PhoneHomeSystemService.b("", 2);
            Constants.DecompressedPackages = global::CalraNix.Common.Implementations.PhoneHomeSystems.PhoneHomeSystemService.b("", 2);
            // Joins the machine-wide application-data folder with two names from
            // PhoneHomeSystemService.b. With folder A and names X and Y, the result is A\X\Y on
            // Windows.
            Constants.SettingsDatabaseLocation = global::System.IO.Path.Combine(global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.CommonApplicationData), global::CalraNix.Common.Implementations.PhoneHomeSystems.PhoneHomeSystemService.b("", 2), global::CalraNix.Common.Implementations.PhoneHomeSystems.PhoneHomeSystemService.b("", 2));
            // If the combined path has no directory part, the constructor stops here. The settings
            // path keeps the value just built, but the three download fields keep their bare names
            // instead of becoming full paths.
            if ((string.IsNullOrWhiteSpace(global::System.IO.Path.GetDirectoryName(Constants.SettingsDatabaseLocation)) == true)) {
                return;
            }
            // Roots the download folder. With application-data folder A, generated folder name X
            // and earlier value D, DownloadsMainPath becomes A\X\D. Path.Combine discards earlier
            // parts when a later argument is rooted, so a rooted D would be kept as it is.
            Constants.DownloadsMainPath = global::System.IO.Path.Combine(global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.CommonApplicationData), global::CalraNix.Common.Implementations.PhoneHomeSystems.PhoneHomeSystemService.b("", 2), Constants.DownloadsMainPath);
            // Both package folders nest inside DownloadsMainPath: with names P and Q they become
            // A\X\D\P and A\X\D\Q. This must follow the line above so it uses the rooted value.
            Constants.DownloadedPackages = global::System.IO.Path.Combine(Constants.DownloadsMainPath, Constants.DownloadedPackages);
            Constants.DecompressedPackages = global::System.IO.Path.Combine(Constants.DownloadsMainPath, Constants.DecompressedPackages);
        }
        
        /// <summary>
        /// Minutes between message retries: 1 in debug-secure mode, otherwise 20. The mode flag is
        /// read on every get, so a change to it shows on the next read.
        /// </summary>
        internal static int MessageRetryMinutes {
            get {
                if (global::Common.Utilities.Settings.Mode.isDebugSecure) {
                    return 1;
                }
                return 20;
            }
        }
    }
}
