/*
 * Carries out the IUtilities jobs for the phone home service side. It probes fixed folders for the
 * tray executable and the shared DLL, checks and builds paths, and copies folder trees. It also
 * probes the phone home address, checks a DLL's version, and starts an update executor after
 * verifying its checksum. Each decision is written as switch (true) with case guards, so the first
 * guard that holds wins and the order of the cases sets the priority. The collaborators come from
 * Container in the constructor and nothing else is stored. ExecuteUpdate checks the message folder
 * and both checksums, then relies on ValidExecutor before anything is launched.
 */
using Common.Utilities;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Ioc;
using Common.Utilities.Logging;
using Common.Utilities.PhoneHome.Models;
using Common.Utilities.Security.Data;
using CalraNix.Common.Helper;
using CalraNix.Common.Interfaces.Utilities;
using CalraNix.Common.Models;
using CalraNix.Common.Properties;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;

namespace CalraNix.Common.Utilities
{
    internal class Utilities : IUtilities
    {
        private readonly IFile _file;
        private readonly IDirectory _directory;
        private readonly IPath _path;
        private readonly IProcessHelper _processHelper;
        private readonly ILogger _logger;
        private readonly IChecksumGenerator _checksumGenerator;
        private readonly IEncryptionUtilities _encryptionUtilities;

        public Utilities()
        {
            _logger = Container.Get<ILogger>("PhoneHomeService.log");
            _file = Container.Get<IFile>();
            _directory = Container.Get<IDirectory>();
            _path = Container.Get<IPath>();
            _processHelper = Container.Get<IProcessHelper>();
            _checksumGenerator = Container.Get<IChecksumGenerator>();
            _encryptionUtilities = Container.Get<IEncryptionUtilities>();
        }

        /// <summary>
        /// A blank manifestPath shows the dialog set for .xml files on the desktop and returns the
        /// chosen name, or null on cancel. The dialog is disposed either way. A non-blank path is
        /// returned unchanged, and the dialog is neither shown nor disposed.
        /// </summary>
        public string GetFileSavePath(string manifestPath, ISaveFileDialog saveFileDialog)
        {
            string savePath = null;

            switch (true)
            {
                case true when string.IsNullOrWhiteSpace(manifestPath):
                    saveFileDialog.AddExtension = true;
                    saveFileDialog.DefaultExt = ".xml";
                    saveFileDialog.Filter = "XML Files (*.xml)|*.xml";
                    saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    savePath = saveFileDialog.ShowDialog() == DialogResult.OK ? saveFileDialog.FileName : null;
                    saveFileDialog.Dispose();
                    break;
                default:
                    savePath = manifestPath;
                    break;
            }

            return savePath;
        }

        public string GetTrayApplicationPath()
        {
            // CalraNixTray.exe is probed in three places in this order: Program Files (x86), the
            // root of C:, then common application data. The first existing file wins, and null
            // with a warning means none exists.
            var x86Path = _path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "CalraNixTray", "CalraNixTray.exe");
            var rootPath = _path.Combine(@"C:\", "CalraNixTray", "CalraNixTray.exe");
            var programDataPath = _path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CalraNixTray", "CalraNixTray.exe");
            switch (true)
            {
                case true when _file.Exists(x86Path):
                    _logger.Log((SensitiveString)("Resolved path of CalraNixTray.exe: " + x86Path), LoggingLevel.Debug);
                    return x86Path;
                case true when _file.Exists(rootPath):
                    _logger.Log((SensitiveString)("Resolved path of CalraNixTray.exe: " + rootPath), LoggingLevel.Debug);
                    return rootPath;
                case true when _file.Exists(programDataPath):
                    _logger.Log((SensitiveString)("Resolved path of CalraNixTray.exe: " + programDataPath), LoggingLevel.Debug);
                    return programDataPath;
                default:
                    _logger.Log((SensitiveString)"Could not resolve the proper path to CalraNixTray.exe", LoggingLevel.Warning);
                    return null;
            }
        }

        public string GetCommonDllPath()
        {
            // This is the same first-match probe for Common.dll under one shared subfolder of
            // Program Files (x86), Program Files and common application data. In a 32-bit process
            // ProgramFiles also resolves to the x86 folder, so the first two probes can name the
            // same path.
            var x86Path = _path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "TelnoVex Technologies\\CalraNix", "Common.dll");
            var programPath = _path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "TelnoVex Technologies\\CalraNix", "Common.dll");
            var programDataPath = _path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TelnoVex Technologies\\CalraNix", "Common.dll");
            switch (true)
            {
                case true when _file.Exists(x86Path):
                    _logger.Log((SensitiveString)("Resolved path of Common.dll: " + x86Path), LoggingLevel.Debug);
                    return x86Path;
                case true when _file.Exists(programPath):
                    _logger.Log((SensitiveString)("Resolved path of Common.dll: " + programPath), LoggingLevel.Debug);
                    return programPath;
                case true when _file.Exists(programDataPath):
                    _logger.Log((SensitiveString)("Resolved path of Common.dll: " + programDataPath), LoggingLevel.Debug);
                    return programDataPath;
                default:
                    _logger.Log((SensitiveString)"Could not resolve path of Common.dll", LoggingLevel.Warning);
                    return null;
            }
        }

        public bool ValidateFileDirectory(IoType? type, string path)
        {
            // Null is rejected first. Directory and File map to the matching existence check, and
            // any other IoType value is invalid.
            switch (true)
            {
                case true when type is null:
                    return false;
                case true when type == IoType.Directory:
                    return _directory.Exists(path);
                case true when type == IoType.File:
                    return _file.Exists(path);
                default:
                    return false;
            }
        }

        public bool ValidateFilePath(string path)
        {
            switch (true)
            {
                case true when string.IsNullOrWhiteSpace(path):
                    return false;
            }

            // Empty entries are dropped, so a path made only of backslashes has no segments and is
            // accepted.
            var splitPath = path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);

            // Invalid path characters are checked across the whole string first. Invalid file-name
            // characters are then checked in the last segment only, so a drive segment like C:
            // never meets the file-name rules.
            switch (true)
            {
                case true when splitPath.Length == 0:
                    return true;
                case true when path.IndexOfAny(_path.GetInvalidPathChars()) >= 0:
                    return false;
                case true when splitPath[splitPath.Length - 1].IndexOfAny(_path.GetInvalidFileNameChars()) >= 0:
                    return false;
                default:
                    return true;
            }
        }

        public void DirectoryCopy(string source, string destination, bool duplicateStructure)
        {
            DirectoryInfo dir = new DirectoryInfo(source);

            // A missing source returns at once, and the destination is not created.
            if (!dir.Exists)
                return;

            // Get the subdirectories for the specified directory.
            DirectoryInfo[] dirs = dir.GetDirectories();

            switch (true)
            {
                // If the destination directory doesn't exist, create it.       
                case true when (!_directory.Exists(destination)):
                {
                    _directory.CreateDirectory(destination);
                    break;
                }
            }

            // With duplicateStructure, files land in destination plus the source folder's name
            // instead of in destination itself.
            switch (true)
            {
                // If they choose to duplicate structure, copy the whole structure   
                case true when (duplicateStructure == true):
                {
                    _directory.CreateDirectory(_path.Combine(destination, dir.Name));
                    destination = _path.Combine(destination, dir.Name);
                    break;
                }
            }

            // Get the files in the directory and copy them to the new location.      
            FileInfo[] files = dir.GetFiles();
            for (int i = 0; i < files.Length; i++)
            {
                FileInfo file = files[i];
                string temppath = _path.Combine(destination, file.Name);
                // The overwrite flag is true, so existing target files are replaced.
                _file.Copy(file.FullName, temppath, true);
            }

            // Copy the subdirectories to the new location.
            for (int i = 0; i < dirs.Length; i++)
            {
                // Each subfolder recurses into destination plus the subfolder's name with
                // duplicateStructure false, so nesting comes from the path passed down rather than
                // the flag. Example: C:\s holding f and a\g, copied to D:\d with false, gives
                // D:\d\f and D:\d\a\g.
                DirectoryInfo dirInfo = dirs[i];
                string temppath = _path.Combine(destination, dirInfo.Name);
                DirectoryCopy(dirInfo.FullName, temppath, false);
            }
        }

        public string ResolveDynamicPath(string path)
        {
            // Empty segments are dropped, so leading or doubled backslashes do not survive the
            // rejoin. An empty path has no first segment and throws on the [0] lookup.
            var splitPath = path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries)
                .ToList();
            var possibleDynamic = splitPath[0];

            switch (true)
            {
                // The first segment is matched case-insensitively against every SpecialFolder name
                // and, on a match, replaced by that folder's path. For example,
                // ProgramFiles\App\x.exe becomes the Program Files path followed by \App\x.exe.
                // Drive letters and other names are left as they are.
                case true when Enum.GetValues(typeof(Environment.SpecialFolder)).OfType<Environment.SpecialFolder>().ToList().Any(e => string.Equals(e.ToString(), possibleDynamic, StringComparison.CurrentCultureIgnoreCase)):
                    var resolvedFolder = (Environment.SpecialFolder)Enum.Parse(typeof(Environment.SpecialFolder), possibleDynamic, true);
                    splitPath[0] = Environment.GetFolderPath(resolvedFolder);
                    break;
            }

            return string.Join(@"\", splitPath);
        }

        public bool GenerateRecursivePath(string path)
        {
            switch (true)
            {
                case true when string.IsNullOrWhiteSpace(path):
                    return false;
            }

            var splitPath = path.Split(new[] { _path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries)
                .ToList();

            // Blank or separator-only input returns false. A first segment with a colon is widened
            // to the path root, so C: from C:\a\b becomes C:\, and the build starts at the drive
            // root instead of that drive's current folder.
            switch (true)
            {
                case true when splitPath.Count == 0:
                    return false;
                case true when splitPath[0].Contains(":"):
                    splitPath[0] = _path.GetPathRoot(path);
                    break;
            }

            var currentPath = "";

            // Each growing prefix is created if missing: C:\, then C:\a, then C:\a\b. The last
            // segment also becomes a folder, and a path with no drive is built relative to the
            // current folder.
            foreach (var subPath in splitPath)
            {
                currentPath = _path.Combine(currentPath, subPath);

                switch (true)
                {
                    case true when !_directory.Exists(currentPath):
                        _directory.CreateDirectory(currentPath);
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Only a 200 answer counts as up. Redirects are not followed, so a 3xx answer reads as
        /// down. Error statuses that make GetResponse throw are caught like any other exception and
        /// give false.
        /// </summary>
        public bool IsPhoneHomeServiceUp()
        {
            var valid = true;
            try
            {
                var phRequest = (HttpWebRequest)WebRequest.Create(PropertyHelper.PhoneHomeServiceAddress());
                phRequest.AllowAutoRedirect = false;
                var phResponse = (HttpWebResponse)phRequest.GetResponse();

                switch (true)
                {
                    case true when phResponse.StatusCode != HttpStatusCode.OK:
                        valid = false;
                        break;
                }

                phResponse.Close();
            }
            catch
            {
                valid = false;
            }

            return valid;
        }

        public void ExecuteUpdate(ModelMessageNotification message)
        {
            string untrustedPath = null;
            string untrustedFile = null;

            _logger.Log((SensitiveString)"Executing update from received message", LoggingLevel.Debug);

            // There is a single route. message.Path must exist and hold an UnTrustedClient folder
            // with CalraNixUnTrustedClient.exe, and both checksums must be non-empty. Each failed
            // precondition logs a warning and returns without starting anything.
            switch (true)
            {
                case true when !_directory.Exists(message.Path):
                    _logger.Log((SensitiveString)"Could not resolve path to unstrusted client", LoggingLevel.Warning);
                    return;
                case true when !_directory.Exists(_path.Combine(message.Path, "UnTrustedClient")):
                    _logger.Log((SensitiveString)"No path to unstrusted client defined", LoggingLevel.Warning);
                    return;
            }

            untrustedPath = _path.Combine(message.Path, "UnTrustedClient");
            untrustedFile = _path.Combine(untrustedPath, "CalraNixUnTrustedClient.exe");

            switch (true)
            {
                case true when (!_file.Exists(untrustedFile)):
                    _logger.Log((SensitiveString)"Executor does not exist", LoggingLevel.Warning);
                    return;
                case true when string.IsNullOrEmpty(message.ExecutorChecksum):
                    _logger.Log((SensitiveString)"No executor checksum defined", LoggingLevel.Warning);
                    return;
                case true when string.IsNullOrEmpty(message.PackageChecksum):
                    _logger.Log((SensitiveString)"No package checksum defined", LoggingLevel.Warning);
                    return;
            }

            try
            {
                // The executor is opened with FileShare.Read and held across both the checksum
                // check and the launch. The stream itself is not read. An invalid executor just
                // breaks out, because ValidExecutor has already logged the mismatch.
                using (var fs = _file.Open(untrustedFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    switch (true)
                    {
                        case true when !ValidExecutor(message.ExecutorChecksum, untrustedFile):
                            break;
                        default:
                        {
                            // The package checksum is decrypted with Resources.UpdaterGuid as the
                            // pass phrase, the same one ValidExecutor uses. The result is passed
                            // on after a pipe, so MessageId 42 with decrypted text K gives the
                            // arguments 42|K.
                            var phraseForward = _encryptionUtilities.DecryptStringWithPassPhraseAes256(message.PackageChecksum, Resources.UpdaterGuid, out _);
                            var startInfo = new ProcessStartInfo
                            {
                                WorkingDirectory = untrustedPath,
                                FileName = "CalraNixUnTrustedClient.exe",
                                Arguments = message.MessageId + "|" + phraseForward,
                                WindowStyle = ProcessWindowStyle.Normal,
                                CreateNoWindow = false,
                                UseShellExecute = true
                            };
                            _processHelper.StartNewProcess(startInfo);
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions from opening, verifying, decrypting or starting the process are
                // logged as warnings and not rethrown. The precondition checks above sit outside
                // this try.
                _logger.Log((SensitiveString)("The process failed: " + e.Message), LoggingLevel.Warning);
            }
        }

        /* Returns whether a given executor is valid when individually compared to its checksum
        */

        private bool ValidExecutor(string execSher, string path)
        {
            // The submitted hash is decrypted and then compared to the generator's SHA-256 of the
            // file with ordinal, case-sensitive Equals. Both must use the same hex format, and any
            // difference rejects the executor.
            var submittedExecSher = _encryptionUtilities.DecryptStringWithPassPhraseAes256(execSher, Resources.UpdaterGuid, out _);

            switch (true)
            {
                case true when (!_checksumGenerator.GenerateSha256ForFile(path).Equals(submittedExecSher)):
                    _logger.Log((SensitiveString)"Received executor shasum did not match given executor!", LoggingLevel.Warning);
                    return false;
                default:
                    _logger.Log((SensitiveString)"Received Executor had valid checksum", LoggingLevel.Debug);
                    return true;
            }
        }

        public bool ServiceSupportsDatabaseReset(string pathToDll)
        {
            var minVersion = new Version(1, 0, 7, 1);
            Version version = null;
            switch (true)
            {
                case true when !Version.TryParse(GetVersionInfoForFile(pathToDll), out version):
                    _logger.Log((SensitiveString)"Phonehome doesn't support database resets via messages, please update to 1.0.7.0-beta or greater.", LoggingLevel.Message);
                    return false;
                case true when (version < minVersion):
                    _logger.Log((SensitiveString)"Phonehome doesn't support database resets via messages, please update to 1.0.7.0-beta or greater.", LoggingLevel.Message);
                    return false;
            }

            _logger.Log((SensitiveString)"Phonehome supports database resets via messages.", LoggingLevel.Debug);
            return true;
        }

        public virtual string GetVersionInfoForFile(string fileName)
        {
            switch (true)
            {
                // A missing file yields an empty string, so the caller's TryParse simply fails.
                // Otherwise the FileVersion text is read from the version resource and returned.
                // The method is virtual, so a derived class can supply the version instead.
                case true when !_file.Exists(fileName):
                    _logger.Log((SensitiveString)"Unable to check x bit of targeted file dll", LoggingLevel.Message);
                    return string.Empty;
            }

            _logger.Log((SensitiveString)("Checking x bit of file " + fileName + " to get version via fileVersion: " + FileVersionInfo.GetVersionInfo(fileName).FileVersion), LoggingLevel.Debug);
            return FileVersionInfo.GetVersionInfo(fileName).FileVersion;
        }
    }
}
