/*
 * Provides the updater side's IUtilities helpers. They find installed files by probing fixed
 * folders, check and build paths, and copy folder trees. They also probe the phone home service,
 * choose a downloader, and launch the update that a ModelMessageNotification describes. All file,
 * folder and process calls go through the collaborators resolved from Container in the
 * constructor, and nothing else is stored, so the methods do not depend on each other's call
 * order. ExecuteUpdate is the main flow: it checks marker files in the message folder and picks
 * one of three launch routes. For the verified route it uses CheckChecksum and the encryption
 * helper before it starts a process.
 */
using System.Xml;
using CalraNix.Common.Helper;
using CalraNix.Common.Implementations.FileDownloaders;

namespace CalraNix.Common.Utilities
{
    #region usings

    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Diagnostics;
    using System.Collections.Generic;
    using Interfaces.Utilities;
    using global::Common.Utilities;
    using global::Common.Utilities.Ioc;
    using global::Common.Utilities.CommonInterfaces;
    using global::Common.Utilities.Logging;
    using global::Common.Utilities.Security.Data;
    using Implementations;
    using Common.Logging;
    using global::Common.Utilities.PhoneHome.Models;
    using System.Windows.Forms;

    #endregion

    internal class Utilities : IUtilities
    {
        /// <summary>
        /// Each collaborator is resolved once in the constructor and never reassigned. Most file
        /// and folder work goes through them, but DirectoryCopy lists folders with DirectoryInfo,
        /// ExecuteUpdate uses DirectoryInfo and the static Path.Combine, and GetVersionInfoForFile
        /// reads FileVersionInfo directly.
        /// </summary>
        private readonly IFile _file;
        private readonly IDirectory _directory;
        private readonly IPath _path;
        private readonly IProcessHelper _processHelper;
        private readonly ILogger _logger;
        private readonly IChecksumGenerator _checksumGenerator;
        private readonly IEncryptionUtilities _encryptionUtilities;

        #region Constructor

        public Utilities()
        {
            _logger = Container.Get<ILogger>(Logger.UtilitiesLogFile);
            _file = Container.Get<IFile>();
            _directory = Container.Get<IDirectory>();
            _path = Container.Get<IPath>();
            _processHelper = Container.Get<IProcessHelper>();
            _checksumGenerator = Container.Get<IChecksumGenerator>();
            _encryptionUtilities = Container.Get<IEncryptionUtilities>();
        }

        #endregion

        #region Paths

        /// <summary>
        /// A non-blank manifestPath is returned unchanged, and the dialog is neither shown nor
        /// disposed, so the caller still owns it in that case. A blank one shows the dialog preset
        /// for .tron files on the desktop. The dialog is disposed on both OK and cancel, and cancel
        /// returns null.
        /// </summary>
        public string GetFileSavePath(string manifestPath, ISaveFileDialog saveFileDialog)
        {
            string saveFilePath;
            if (string.IsNullOrWhiteSpace(manifestPath))
            {
                saveFileDialog.AddExtension = true;
                saveFileDialog.DefaultExt = ".tron";
                saveFileDialog.Filter = @"Text Files (*.tron)|*.tron";
                saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                if (saveFileDialog.ShowDialog() != DialogResult.OK)
                {
                    saveFileDialog.Dispose();
                    return null;
                }
                saveFilePath = saveFileDialog.FileName;
                saveFileDialog.Dispose();
            }
            else
            {
                saveFilePath = manifestPath;
            }

            return saveFilePath;
        }

        /// <summary>
        /// Gets the full path to the tray application
        /// </summary>
        /// <returns>Full path to the tray application</returns>
        public string GetTrayApplicationPath()
        {
            // Three install locations are probed in a fixed order: the x86 Program Files folder,
            // the X64ProgramFilesPath constant, then common application data. The first existing
            // file wins even if a later one also exists, and null with an error log means none was
            // found.
            var x86ProgramFiles = _path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                Constants.ProductName,
                Constants.ServiceTrayApplication);
            var x64ProgramFiles = _path.Combine(Constants.X64ProgramFilesPath,
                Constants.ProductName,
                Constants.ServiceTrayApplication);
            var commonApplicationData = _path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                Constants.ProductName, 
                Constants.ServiceTrayApplication);
            if (_file.Exists(x86ProgramFiles))
            {
                _logger.Log($@"{Constants.LocatedTrayLogDescription}{x86ProgramFiles}");
                return x86ProgramFiles;
            }
            if (_file.Exists(x64ProgramFiles))
            {
                _logger.Log($@"{Constants.LocatedTrayLogDescription}{x64ProgramFiles}");
                return x64ProgramFiles;
            }
            if (_file.Exists(commonApplicationData))
            {
                _logger.Log($@"{Constants.LocatedTrayLogDescription}{commonApplicationData}");
                return commonApplicationData;
            }
            _logger.Log(Constants.TrayNotFoundLogDescription, LoggingLevel.Error);
            return null;
        }

        /// <summary>
        /// Gets the full path to the tray services included DLL
        /// </summary>
        /// <returns>Full path to the tray services included DLL</returns>
        public string GetCommonDllPath()
        {
            // This is the same three-location, first-match probe for the CommonSharedFile
            // constant. It reuses the tray log constants, so the log lines alone do not tell this
            // lookup apart from GetTrayApplicationPath.
            var x86ProgramFiles = _path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                Constants.ProductName,
                Constants.CommonSharedFile); 
                var x64ProgramFiles = _path.Combine(Constants.X64ProgramFilesPath,
                Constants.ProductName,
                Constants.CommonSharedFile);
            var commonApplicationData = _path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                Constants.ProductName,
                Constants.CommonSharedFile);
            if (_file.Exists(x86ProgramFiles))
            {
                _logger.Log($@"{Constants.LocatedTrayLogDescription}{x86ProgramFiles}");
                return x86ProgramFiles;
            }
            if (_file.Exists(x64ProgramFiles))
            {
                _logger.Log($@"{Constants.LocatedTrayLogDescription}{x64ProgramFiles}");
                return x64ProgramFiles;
            }
            if (_file.Exists(commonApplicationData))
            {
                _logger.Log($@"{Constants.LocatedTrayLogDescription}{commonApplicationData}");
                return commonApplicationData;
            }
            _logger.Log(Constants.TrayNotFoundLogDescription, LoggingLevel.Error);
            return null;
        }

        #endregion

        #region Validation

        /// <summary>
        /// A null type is invalid rather than guessed. File uses the file check, Folder uses the
        /// directory check, and any other IoType value returns false, so a path that exists as the
        /// other kind fails.
        /// </summary>
        public bool ValidateFileDirectory(IoType? type, string path)
        {
            if (!type.HasValue)
            {
                return false;
            }
            switch(type.Value)
            {
                case IoType.File:
                    return _file.Exists(path);
                case IoType.Folder:
                    return _directory.Exists(path);
                default:
                    return false;
            }
        }

        public bool ValidateFilePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }
            // Empty entries are dropped, so a path made only of backslashes splits to nothing and
            // is accepted as valid. Only the last segment is tested against file-name characters,
            // which keeps a drive segment like C:, whose colon is not allowed in file names, from
            // failing. Earlier segments face only the whole-path check below, so C:\dir\a*b fails
            // but C:\a*b\c is not rejected by the file-name test.
            var splitPath = path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (splitPath.Length == 0)
            {
                return true;
            }
            if (splitPath[splitPath.Length - 1].IndexOfAny(_path.GetInvalidFileNameChars()) >= 0)
            {
                return false;
            }
            if (path.IndexOfAny(_path.GetInvalidPathChars()) >= 0)
            {
                return false;
            }
            return true;
        }

        #endregion

        #region File/Folder Modification

        /// <summary>
        /// Directory copy function. Copies a source directory and all of its files to a destination directory.
        /// (a deep copy function)
        /// </summary>
        /// <param name="source">
        /// The 'to copy' directory
        /// </param>
        /// <param name="destination">
        /// The destination directory where the contents of the source will be copied
        /// </param>
        /// <param name="duplicateStructure">
        /// Determines if you want to replicate the source directory structure.
        ///     If true, the copy command will include the source directory's structure in the copy.
        ///     if false, it will only copy the source file's contents to the destination directory.
        /// </param>
        public void DirectoryCopy(string source, string destination, bool duplicateStructure)
        {
            // get the directory info of the source and all of its folders
            var sourceDirectory = new DirectoryInfo(source);
            // A missing source is a silent no-op. Subfolders are listed before the destination is
            // created, so a destination newly created inside the source is not in that list.
            if (!sourceDirectory.Exists) return;
            var directories = sourceDirectory.GetDirectories();
            if (!_directory.Exists(destination))
            {
                _directory.CreateDirectory(destination);
            }
            // With duplicateStructure the copy goes into a folder named after the source under
            // destination. destination is rebound to that folder for both the files and the
            // recursion below.
            if (duplicateStructure)
            {
                _directory.CreateDirectory(_path.Combine(destination, sourceDirectory.Name));
                destination = _path.Combine(destination, sourceDirectory.Name);
            }
            var files = sourceDirectory.GetFiles();
            for (var i = 0; i < files.Length; i++)
            {
                var file = files[i];
                var tempPath = _path.Combine(destination, file.Name);
                // The overwrite flag is true, so existing files at the target are replaced.
                _file.Copy(file.FullName, tempPath, true);
            }
            for (var j = 0; j < directories.Length; j++)
            {
                var diSubDir = directories[j];
                // Each subfolder recurses with duplicateStructure true, which recreates that
                // subfolder under the current destination. Example: copying C:\s (file f,
                // subfolder a with file g) to D:\d with false gives D:\d\f and D:\d\a\g. With true
                // it gives D:\d\s\f and D:\d\s\a\g.
                DirectoryCopy(diSubDir.FullName, destination, true);
            }
        }
        
        /// <summary>
        /// Resolve the path if its first segment names a special folder.
        /// </summary>
        /// <param name="path">The path starting with a special folder name</param>
        /// <returns></returns>
        public string ResolveDynamicPath(string path)
        {
            // Splitting drops empty segments, so leading and doubled backslashes are lost when the
            // path is rejoined: \\server\share comes back as server\share. An empty path leaves no
            // first segment, and the [0] lookup throws.
            var splittedPath = path.Split(new[] {@"\"}, StringSplitOptions.RemoveEmptyEntries).ToList();
            var possibleDynamic = splittedPath[0];

            // The first segment is compared case-insensitively with every
            // Environment.SpecialFolder name. On a match it is parsed with ignoreCase and replaced
            // by that folder's path, so desktop\notes\a.txt becomes the user's desktop path
            // followed by \notes\a.txt. A segment that matches no name, such as a drive letter,
            // stays as it is.
            if (new List<Environment.SpecialFolder>((Environment.SpecialFolder[]) Enum.GetValues(typeof(Environment.SpecialFolder))).Any(e => string.Equals(e.ToString(), possibleDynamic, StringComparison.CurrentCultureIgnoreCase)))
            {
                var specialFolder = (Environment.SpecialFolder) Enum.Parse(typeof(Environment.SpecialFolder), possibleDynamic, true);
                splittedPath[0] = Environment.GetFolderPath(specialFolder);
            }

            return string.Join(@"\", splittedPath);
        }

        /// <summary>
        /// This method takes a filepath and creates a directory structure to the given filepath.
        /// </summary>
        /// <param name="path">Full Path</param>
        /// <returns></returns>
        public bool GenerateRecursivePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return false;

            // Every segment, the last one included, is created as a folder, so a path that ends in
            // a file name produces a folder of that name. A blank path or one made only of
            // separators returns false without creating anything.
            var directory = path.Split(new[] { _path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (directory.Count == 0) return false;

            var bindString = "";

            // A first segment with a colon is replaced by the full root from GetPathRoot, so C:
            // from C:\a\b becomes C:\. Combining a bare C: would give a drive-relative path
            // resolved against that drive's current folder.
            if (directory[0].Contains(":"))
            {
                directory[0] = _path.GetPathRoot(path);
            }

            // Tracing C:\a\b: the loop builds C:\, then C:\a, then C:\a\b, and creates each one
            // that is missing. A path with no drive is built relative to the current folder, and
            // the split drops a leading separator, so \a\b is treated as a\b.
            foreach (var folder in directory)
            {
                bindString = _path.Combine(bindString, folder);
                if (_directory.Exists(bindString)) continue;
                _directory.CreateDirectory(bindString);
            }

            // False is returned only for blank or separator-only input. Otherwise the result is
            // true, or an exception from the folder calls propagates, since nothing here catches.
            return true;
        }

        #endregion

        #region Phone Home

        public bool IsPhoneHomeServiceUp()
        {
            var isUp = true;
            try
            {
                // Only a direct 200 answer counts as up. Redirects are not followed, so a 3xx
                // answer reads as down. The error statuses that make GetResponse throw land in the
                // catch along with any other exception, such as a malformed address, and also give
                // false.
                var webRequest = (HttpWebRequest) WebRequest.Create(PropertyHelper.PhoneHomeServiceAddress());
                webRequest.AllowAutoRedirect = false;
                var webResponse = (HttpWebResponse) webRequest.GetResponse();
                if (webResponse.StatusCode != HttpStatusCode.OK)
                {
                    isUp = false;
                }
                webResponse.Close();
            }
            catch
            {
                isUp = false;
            }
            return isUp;
        }

        public IFileDownloader GetFileDownloader(string downloadPath)
        {
            // The choice is an ordinal, case-sensitive substring test against the legacy file
            // location. Any path that lacks it gets an SFTP downloader on port 22 with the
            // configured phone home credentials, and only paths that contain it use the legacy
            // downloader. A null downloadPath throws here.
            if (!downloadPath.Contains(PropertyHelper.PhoneHomeFileLocation()))
            {
                return new SftpFileDownloader(PropertyHelper.PhoneHomeServiceFileUsername(), PropertyHelper.PhoneHomeServiceFilePassword(), 22);
            }
            return new LegacyFileDownloader();
        }

        #endregion
        
        #region Update

        /// <summary>
        /// Executes an update from a message
        /// </summary>
        /// <param name="message">Model message from the phone home</param>
        public void ExecuteUpdate(ModelMessageNotification message)
        {
            // Three routes are tried in order, and only the first whose marker file exists in
            // message.Path runs: the update package with its templates executor, then the legacy
            // updater, then the download-ready file. Every route ends in a return, so at most one
            // process is started per call.
            _logger.Log(Constants.ExecuteUpdateLogDescription);

            if (_file.Exists(_path.Combine(message.Path, Constants.UpdatePackageFileName)))
            {
                // Once the package file exists, a missing templates folder, executor or either
                // checksum stops the update with an error log. The later routes are not tried as a
                // fallback.
                if (!_directory.Exists(_path.Combine(message.Path, Constants.TemplatesFolderName)))
                {
                    _logger.Log(Constants.TemplatesFolderNotFoundLogDescription, LoggingLevel.Error);
                    return;
                }

                var templatesFolderPath = _path.Combine(message.Path, Constants.TemplatesFolderName);
                var executorPath = _path.Combine(templatesFolderPath, Constants.UpdateManifesterFileName);

                if (!_file.Exists(executorPath))
                {
                    _logger.Log(Constants.ExecutorNotFoundLogDescription, LoggingLevel.Error);
                    return;
                }
                if (string.IsNullOrEmpty(message.ExecutorChecksum))
                {
                    _logger.Log(Constants.ExecutorChecksumNotFound, LoggingLevel.Error);
                    return;
                }
                if (string.IsNullOrEmpty(message.PackageChecksum))
                {
                    _logger.Log(Constants.PackageChecksumNotFound, LoggingLevel.Error);
                    return;
                }

                try
                {
                    // The executor is opened with FileShare.Read and held across both the hash
                    // check and the launch. The stream itself is never read here.
                    using (var fileStreamOutput = _file.Open(executorPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // A mismatch returns without a further log here, because CheckChecksum has
                        // already logged it.
                        if (!CheckChecksum(message.ExecutorChecksum, executorPath))
                        {
                            return;
                        }
                        string @string = default(string);
                        // The package checksum is decrypted with the UpdateManifesterFileName
                        // constant as the pass phrase, the same one CheckChecksum uses. The out
                        // value is not used.
                        string aes256DecryptedString = _encryptionUtilities.DecryptStringWithPassPhraseAes256(message.PackageChecksum, Constants.UpdateManifesterFileName, out @string);
                        // The argument string is MessageId, the manifester file name and the
                        // decrypted text concatenated with nothing between them.
                        ProcessStartInfo processStartInfo = new ProcessStartInfo()
                        {
                            WorkingDirectory = templatesFolderPath,
                            FileName = Constants.UpdateManifesterFileName,
                            Arguments = message.MessageId + Constants.UpdateManifesterFileName + aes256DecryptedString,
                            WindowStyle = ProcessWindowStyle.Normal,
                            CreateNoWindow = false,
                            UseShellExecute = true
                        };

                        _processHelper.StartNewProcess(processStartInfo);
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from opening, verifying, decrypting or starting are logged and
                    // swallowed, and the method returns without trying the other routes.
                    _logger.Log(Constants.ExecuteUpdateFailedLogDescription + e.Message, LoggingLevel.Error);
                }
                return;
            }

            _logger.Log(Constants.UpdatePackageNotFoundLogDescription, LoggingLevel.Warning);

            // The legacy route checks no checksums. It starts CalraNix.exe in message.Path with
            // the folder quoted after --manifestpath and a fixed --pid 1, for example
            // --manifestpath "C:\Updates\Pkg1" --pid 1.
            if (_file.Exists(_path.Combine(message.Path, Constants.LegacyUpdaterFileName)))
            {
                _logger.Log(Constants.NoExecutorChecksumLogDescription);

                ProcessStartInfo processStartInfoManifester = new ProcessStartInfo()
                {
                    WorkingDirectory = message.Path,
                    FileName = "CalraNix.exe",
                    Arguments = @"--manifestpath """ + message.Path + @""" --pid 1",
                    WindowStyle = ProcessWindowStyle.Normal,
                    CreateNoWindow = false,
                    UseShellExecute = true
                };

                _logger.Log(Constants.StartingUpdaterLogDescription);
                _processHelper.StartNewProcess(processStartInfoManifester);
                return;
            }

            // This is the last route: without the download-ready file, nothing is started and an
            // error is logged.
            if (!_file.Exists(_path.Combine(message.Path, Constants.DownloadReadyTextFileName)))
            {
                _logger.Log(Constants.UpdateFileNotFoundLogDescription, LoggingLevel.Error);
                return;
            }

            _logger.Log(Constants.ReadingDownloadReadyLogDescription);
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            // XmlResolver is null, so loading does not fetch external DTDs or entities. Only the
            // first element with the DownloadReadyKey tag is read, and its text decides both the
            // updater and the window style.
            xmlDocument.LoadXml(_file.ReadAllText(Path.Combine(message.Path, Constants.DownloadReadyTextFileName)));
            var element = xmlDocument.GetElementsByTagName(Constants.DownloadReadyKey)[0];
            string status = element.InnerText;

            // The upper-cased status is checked against the two keys independently. Matching the
            // ready key picks ReadyUpdaterFileName and anything else picks DefaultUpdaterFileName.
            // Only the silent key hides the window, and it also sets CreateNoWindow to true.
            var updaterFileName = status.ToUpper() == Constants.DownloadReadyKeyReady
                ? Constants.ReadyUpdaterFileName
                : Constants.DefaultUpdaterFileName;
            var runHidden = status.ToUpper() == Constants.DownloadReadyKeySilent;
            ProcessWindowStyle windowStyle;
            if (runHidden)
            {
                windowStyle = ProcessWindowStyle.Hidden;
                _logger.Log(Constants.HiddenUpdateLogDescription);
            }
            else
            {
                windowStyle = ProcessWindowStyle.Normal;
                _logger.Log(Constants.VisibleUpdateLogDescription);
            }

            // The manifest name is the last folder of message.Path; for example, C:\Updates\Pkg1
            // gives Pkg1. That name is used for the manifest file in the templates manifest folder
            // and for the folder under common application data.
            var manifestName = new DirectoryInfo(message.Path).Name;

            #region Folder Path

            var templatesFolder = _path.Combine(message.Path, Constants.TemplatesFolderName);

            #endregion

            #region File Path

            // GetFullPath makes the source absolute, so the path handed to the updater does not
            // depend on the updater's working folder, message.Path.
            var updateManifesterPath = _path.GetFullPath(_path.Combine(templatesFolder, Constants.ManifestFolderName, manifestName + Constants.ManifestFileExtension));
            var updateManifesterDestination = _path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Constants.ProductName, manifestName);

            #endregion

            // The per-manifest folder under common application data is created if missing, so the
            // copy below has a target.
            if (!_directory.Exists(updateManifesterDestination))
            {
                _logger.Log(Constants.CreatingManifestFolderLogDescription + updateManifesterDestination);
                _directory.CreateDirectory(updateManifesterDestination);
            }

            // The copy overwrites any earlier one. The updater argument below still names the
            // templates path, not this copy.
            _file.Copy(updateManifesterPath, _path.Combine(updateManifesterDestination, manifestName + Constants.ManifestFileExtension), true);
            ProcessStartInfo processStartInfoUpdater = new ProcessStartInfo()
            {
                WorkingDirectory = message.Path,
                FileName = updaterFileName,
                Arguments = Constants.ManifestPathArgument + updateManifesterPath + Constants.ManifestPathArgumentEnd,
                WindowStyle = windowStyle,
                CreateNoWindow = runHidden,
                UseShellExecute = true
            };
            _logger.Log(Constants.StartingUpdaterLogDescription);
            _processHelper.StartNewProcess(processStartInfoUpdater);
        }

        /// <summary>
        /// The expected hash is decrypted with the UpdateManifesterFileName pass phrase and
        /// compared with string Equals to the SHA-256 the generator returns for the file. Equals is
        /// ordinal and case-sensitive, so the hex format on both sides must match exactly.
        /// </summary>
        private bool CheckChecksum(string givenChecksum, string updateManifesterPath)
        {
            var decryptedChecksum = _encryptionUtilities.DecryptStringWithPassPhraseAes256(givenChecksum, Constants.UpdateManifesterFileName, out var unusedChecksum);

            if (!_checksumGenerator.GenerateSha256ForFile(updateManifesterPath).Equals(decryptedChecksum))
            {
                _logger.Log(Constants.ChecksumMismatchLogDescription, LoggingLevel.Error);
                return false;
            }
            _logger.Log(Constants.ChecksumMatchLogDescription);
            return true;
        }

        #endregion

        public bool ServiceSupportsDatabaseReset(string pathToDll)
        {
            Version validVersion;
            Version currentVersion = new Version(1, 0, 7, 1);
            if (!Version.TryParse(GetVersionInfoForFile(pathToDll), out validVersion))
            {
                _logger.Log(Constants.ServiceVersionCheckLogDescription, LoggingLevel.Warning);
                return false;
            }
            if (validVersion >= currentVersion)
            {
                _logger.Log(Constants.ServiceVersionCheckLogDescription, LoggingLevel.Message);
                return true;
            }
            _logger.Log(Constants.ServiceVersionCheckLogDescription, LoggingLevel.Warning);
            return false;
        }

        /// <summary>
        /// The result is the FileVersion string from the file's version resource, which can be null
        /// when the file has none, and null also fails the caller's TryParse. The method is
        /// virtual, so a derived class can supply a version without reading a file.
        /// </summary>
        public virtual string GetVersionInfoForFile(string fileName)
        {
            if (!_file.Exists(fileName))
            {
                _logger.Log(Constants.ServiceCommonDllMissingLogLogDescription, LoggingLevel.Warning);
                return string.Empty;
            }
            _logger.Log(Constants.ServiceVersion + fileName + Constants.ServiceVersion + FileVersionInfo.GetVersionInfo(fileName).FileVersion);
            return FileVersionInfo.GetVersionInfo(fileName).FileVersion;
        }


    }
}
