/*
 * Logger subclass that writes XpressLink2 log entries with sensitive field values hidden. Log
 * opens the logger under the XpressLink2 app name, writes the message through the base class after
 * MaskSensitiveData, and closes it again. In secure debug mode, Log first gets the debug log path
 * from an implementation assembly, which it loads by reflection from the versioned install folder
 * that FolderName resolves. MaskParamData masks the fields in _maskFields as XML elements when the
 * message parses as XML, and as "/NAME:value" text tokens otherwise.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Common.Utilities.Logging;
using Common.Utilities.Settings;
using Common.Utilities.Utilities;
using Environment = System.Environment;

// ReSharper disable All
namespace VelraLio.XpressLink2.Helper
{
    /// <summary>
    /// A wrapper for the base logger, specific to XpressLink2
    /// </summary>
    internal class XpressLinkLogger : GenericLogger
    {
        /// <summary>
        /// Field names whose values get masked. The text scan matches them in any case, but the XML
        /// path matches element names only exactly as written here.
        /// </summary>
        List<string> _maskFields = new List<string>()
        {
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
        /// <summary>
        /// Return the registry install folder, fall back to drive C if registry is missing.
        /// </summary>
        public static string FolderName
        {
            get
            {
                string folderName = string.Empty;
                try
                {
                    // The 64-bit registry view is tried first and the 32-bit view only when it
                    // yields nothing. The ?. turns a missing key into null, and any exception
                    // falls back to the common application data folder.
                    folderName = (string)RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                                                             .OpenSubKey(@"SOFTWARE\TelriLin")?.GetValue("EEPCInstallDirectory");
                        
                    if (string.IsNullOrEmpty(folderName))
                    {
                        folderName = (string)RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                                                                 .OpenSubKey(@"SOFTWARE\TelriLin")?.GetValue("EEPCInstallDirectory");

                        if (string.IsNullOrEmpty(folderName))
                            folderName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    }
                }
                catch (Exception)
                {
                    folderName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                }
                

                folderName += @"\XpressLink2\";

                // Delete Not Require Version.
                var isDeleted = false;
                string currentName = string.Empty;
                // VersionInfo.cfg must exist here, because opening it is outside the try block.
                // Its first line names the current version subfolder, and its second line names an
                // older folder to remove.
                using (var sr = new StreamReader(folderName + "VersionInfo.cfg"))
                {
                    var line = sr.ReadLine();

                    if (line != null)
                        currentName = line.Trim();

                    var deleteVersion = sr.ReadLine();
                    string deleteFolder = deleteVersion;

                    if (!string.IsNullOrEmpty(deleteVersion) && Directory.Exists(folderName + deleteFolder))
                    {
                        isDeleted = true;
                        foreach (var f in Directory.GetFiles(folderName + deleteFolder, "*", SearchOption.AllDirectories))
                        {
                            File.Delete(f);
                        }
                        Directory.Delete(folderName + deleteFolder, true);
                    }
                }

                if (isDeleted)
                {
                    // Rewriting the file with only the first line drops the delete entry, so the
                    // removal happens once.
                    using (var sw = new StreamWriter(folderName + "VersionInfo.cfg"))
                    {
                        sw.WriteLine(currentName);
                    }
                }

                // For a base folder D:\App and a first line Current, the result is
                // D:\App\XpressLink2\Current\.
                folderName = folderName + currentName + @"\";
                return folderName;
            }            
        }

        /// <summary>
        /// Loads XL2Impl.dll from the versioned folder on every call, creates the implementation
        /// type with its parameterless constructor, and returns the untyped result of its
        /// parameterless GetDebugXL2LogFilePath.
        /// </summary>
        public object GetDebugXL2LogFilePathByLateBound()
        {
            Assembly library = Assembly.LoadFrom(FolderName + "XL2Impl.dll");
            Type type = library.GetType("VelraLio.XpressLink2.XL2Implementation");
            object instance = library.CreateInstance(type.FullName);
            return type.GetMethod("GetDebugXL2LogFilePath").Invoke(instance, null);
        }

        /// <summary>
        /// Returns true only when the base logger reports success. Any exception during path
        /// lookup, opening or writing is swallowed, the logger is closed and false is returned.
        /// </summary>
        protected override bool Log(string message, LoggingLevel messageLevel)
        {
            // Set up what will be returned.
            var logged = false;
            try
            {
                // In secure debug mode the log path is set before opening, so the entry goes to
                // the debug file named by the implementation assembly.
                if (Mode.isDebugSecure)
                {
                    string path = GetDebugXL2LogFilePathByLateBound().ToString();
                    SetDebugXl2LogPath(path);
                }

                // Open the logger.
                Open(AppUtilities.GetAppName(SupportedApps.XpressLink2), LogWrapFrequency.Never);

                logged = base.Log(MaskSensitiveData(message), messageLevel);

                // Close the logger
                Close();

            }
            catch (Exception)
            {
                // Close the logger
                Close();
            }


            // Done.
            return logged;
        }

        /// <summary>
        /// In secure debug mode the message comes back unmasked. Otherwise XML that parses is
        /// masked element by element, and anything else falls back to the text scan.
        /// </summary>
        public string MaskParamData(string message)
        {
            XDocument document;
            if (!Mode.isDebugSecure)
            {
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

        private string MaskSensitiveFields(string message)
        {
            foreach (var field in _maskFields)
            {
                message = MaskSensitiveFields(message, field);
            }
            return message;
        }
        /// <summary>
        /// Finds each "/FIELD:" with an uppercase ordinal search over the unchanged message and
        /// writes X characters into a copy. Masking starts just past the colon (index plus field
        /// length plus 2) and runs to CR, LF, a space followed by '/', or the end. For
        /// "/PASSWORD:ab c /USERID:u" it gives "/PASSWORD:XXXX /USERID:u".
        /// </summary>
        private string MaskSensitiveFields(string message,string field)
        {
            var chars = new StringBuilder(message);
            // Every occurrence of each field is masked.
            var searchFrom = 0;
            while (message.ToUpper().IndexOf("/" + field.ToUpper() + ":", searchFrom, StringComparison.Ordinal) > -1)
            {
                searchFrom = message.ToUpper().IndexOf("/" + field.ToUpper() + ":", searchFrom, StringComparison.Ordinal) + field.Length + 2;
                for (var i = searchFrom; i < message.Length; i++)
                {
                    if (message[i] == '\r' || message[i] == '\n' || (message[i] == ' ' && message.Length > i + 1 && message[i + 1] == '/'))
                    {
                        break;
                    }
                    chars[i] = 'X';
                }
            }
            return chars.ToString();
        }
        /// <summary>
        /// Checks only direct children of the root, replacing each match's content with as many X
        /// characters as its text had.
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
    }
}
