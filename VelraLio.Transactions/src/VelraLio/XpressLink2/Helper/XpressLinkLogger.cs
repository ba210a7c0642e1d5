/*
 * Logs XpressLink2 messages through GenericLogger and locates the versioned install folder. Each
 * Log call opens the app's log, writes the message after MaskSensitiveData, and closes it again.
 * In secure debug mode it first gets a log path from XL2Impl.dll, loaded at run time.
 * MaskParamData masks the fields in _maskFields, either by XML element or by /FIELD: value in
 * parameter text. FolderName reads the install directory from the registry, then reads
 * VersionInfo.cfg there and may delete a folder named on its second line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Common.Utilities.Logging;
using Common.Utilities.Settings;
using Common.Utilities.Utilities;
using Microsoft.Win32;

namespace VelraLio.XpressLink2.Helper
{
    internal class XpressLinkLogger : GenericLogger
    {
        /// <summary>
        /// Tries the 64-bit registry view first, then the 32-bit view. It falls back to the common
        /// application data folder when both views are empty or any registry step throws.
        /// </summary>
        public static string FolderName
        {
            get
            {
                var installDir = string.Empty;
                try
                {
                    var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    var subkey = key.OpenSubKey(@"SOFTWARE\TelriLin");
                    var val = subkey?.GetValue("EEPCInstallDirectory");

                    installDir = (string)val;

                    //if nothing is found in the 64-bit registry view, then try the 32-bit view.
                    if (string.IsNullOrEmpty(installDir))
                    {
                        key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                        subkey = key.OpenSubKey(@"SOFTWARE\TelriLin");
                        val = subkey?.GetValue("EEPCInstallDirectory");
                        installDir = (string) val;
                        if (string.IsNullOrEmpty(installDir))
                            installDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                    }
                }
                catch (System.Exception)
                {
                    installDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                }

                // From here on nothing is caught. A missing VersionInfo.cfg, or a failed delete,
                // passes its exception to the caller.
                installDir += @"\XpressLink2\";
                var cleanupPerformed = false;
                string currentVersionFolderName = string.Empty;
                using (var sr = new StreamReader(installDir + "VersionInfo.cfg"))
                {
                    // Line one names the current version folder, which becomes the last segment of
                    // the returned path. Line two, when present and an existing folder, is deleted
                    // with everything in it.
                    var currver = sr.ReadLine();

                    if (currver != null)
                        currentVersionFolderName = currver.Trim();
                    var currentVersionString = sr.ReadLine();
                    var currentVersionString2 = currentVersionString;

                    if (!string.IsNullOrEmpty(currentVersionString) && Directory.Exists(installDir + currentVersionString2))
                    {
                        cleanupPerformed = true;

                        foreach (var file in Directory.GetFiles(installDir + currentVersionString2, "*", SearchOption.AllDirectories))
                        {
                            File.Delete(file);
                        }

                        Directory.Delete(installDir + currentVersionString2, true);
                    }
                }

                // After a deletion the file is rewritten with only line one. The second name is
                // then gone, so later reads do no cleanup.
                if (cleanupPerformed)
                {
                    using (var sw = new StreamWriter(installDir + "VersionInfo.cfg"))
                    {
                        sw.WriteLine(currentVersionFolderName);
                    }
                }

                // Example: install directory D and first line V give D\XpressLink2\V\.
                installDir = installDir + currentVersionFolderName + @"\";
                return installDir;
            }
        }

        /// <summary>
        /// Loads XL2Impl.dll from the calling assembly's directory and creates
        /// VelraLio.XpressLink2.XL2Implementation with its parameterless constructor. It returns
        /// whatever that class's GetDebugXL2LogFilePath returns when called with no arguments.
        /// </summary>
        public object GetDebugXL2LogFilePathByLateBound()
        {
            // CodeBase is a URI, so its path is unescaped before the directory is taken from it.
            var uri = new System.UriBuilder(Assembly.GetCallingAssembly().CodeBase);
            var debugAssembly = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(System.Uri.UnescapeDataString(uri.Path)), "XL2Impl.dll"));
            var somethingType = debugAssembly.GetType("VelraLio.XpressLink2.XL2Implementation");
            var instsance = debugAssembly.CreateInstance(somethingType.FullName);
            return somethingType.GetMethod("GetDebugXL2LogFilePath").Invoke(instsance, null);
        }

        /// <summary>
        /// Returns base.Log's result, or false if any step throws. The log is closed on both paths,
        /// and the debug path is set before Open so the write goes to it.
        /// </summary>
        protected override bool Log(string message, LoggingLevel messageLevel)
        {
            var ret = false;
            try
            {
                if (Mode.isDebugSecure)
                {
                    var newlogpath =
                        GetDebugXL2LogFilePathByLateBound().ToString();

                    SetDebugXl2LogPath(newlogpath);
                }

                Open(AppUtilities.GetAppName(SupportedApps.XpressLink2));
               
                ret = base.Log(MaskSensitiveData(message), messageLevel);
                Close();
            }
            catch (System.Exception)
            {
                Close();
            }

            return ret;
        }


        /// <summary>
        /// Masks only outside secure debug mode; in that mode message comes back untouched. Text
        /// that parses as XML is masked by element and returned as XDocument.ToString() output.
        /// Anything else goes through the slash-parameter masker.
        /// </summary>
        public string MaskParamData(string message)
        {
            if(!Mode.isDebugSecure)
            {
                XDocument document;
                try
                {
                    document = XDocument.Parse(message);
                    message = MaskSensitiveFields(document);
                }
                catch
                {
                    document = null;
                    message = MaskSensitiveFields(message);
                }
            }
            return message;
        }

        /// <summary>
        /// Runs the per-field masker once for each name in _maskFields, feeding each result into
        /// the next.
        /// </summary>
        private string MaskSensitiveFields(string message)
        {
            foreach (var field in _maskFields)
            {
                message = MaskSensitiveFields(message, field);
            }
            return message;
        }

        /// <summary>
        /// Masks the value after each case-insensitive "/FIELD:", up to a line break or a " /"
        /// that starts the next parameter. Example: for PASSWORD, "/PASSWORD:abc /USERID:x" becomes
        /// "/PASSWORD:XXX /USERID:x". Later occurrences of the same field are masked alike.
        /// </summary>
        private string MaskSensitiveFields(string message, string field)
        {
            var sb = new StringBuilder(message);

            var pos = -1;

            // Matches are found in an upper-cased copy, and the positions found are used as
            // indexes into message and sb.
            pos = (message.ToUpper()).IndexOf(("/" + field.ToUpper() + ":"), StringComparison.Ordinal);
            
            while (pos > -1)
            {
                // pos2 is the first character after "/FIELD:", which lies field.Length + 2 past
                // the slash. Example: PASSWORD at pos 0 gives pos2 10.
                var pos2 = pos + field.Length + 2;
                for (var i = pos2; i < message.Length; i++)
                {
                    // A space is masked unless a '/' follows it, so values with inner spaces are
                    // masked whole.
                    if (message[i] == '\r' || message[i] == '\n' ||
                        (message[i] == ' ' && (message.Length > i + 1 && message[i + 1] == '/')))
                        { break; }

                    sb[i] = 'X';
                }
                // The next search starts at pos2, past the key just handled.
                pos = (message.ToUpper()).IndexOf(("/" + field.ToUpper() + ":"), pos2, StringComparison.Ordinal);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Replaces the text of each direct child of the root whose name matches exactly, case
        /// included, with one X per character. Deeper elements and attributes are left as they are.
        /// </summary>
        private string MaskSensitiveFields(XDocument document)
        {
            foreach (var field in _maskFields)
            {
                foreach (var element in document.Root.Elements(field))
                    element.Value = new string('X', element.Value.Length);
            }

            return document.ToString();
        }

        /// <summary>
        /// Both maskers use these names. Slash text is matched without regard to case, but XML
        /// element names must match exactly, so the mixed-case entry only masks that spelling in
        /// XML.
        /// </summary>
        private List<string> _maskFields = new List<string> {
        "XWEBAUTHKEY",
        "DEVICEENCRYPTEDDATA",
        "XWebRsaEncryptedData",
        "APPLICATIONNAME",
        "APPLICATIONPASSWORD",
        "APPLICATIONVERSION",
        "NEWPASSWORD",
        "NEWSECURITYANSWER",
        "NEWSECURITYQUESTIONID",
        "PASSWORD",
        "USERID",
        "SECUREPASSWORD",
        "ACCOUNT",
        "TRACK",
        "EXPMONTH",
        "EXPYEAR",
        "ALIAS"
        };
    }
}
