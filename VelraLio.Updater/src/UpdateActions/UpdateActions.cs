/*
 * Defines file-system and process steps that an updater reads as XML and runs one after another,
 * each through its own DoAction. Most steps can resolve their paths under the machine-wide
 * CommonApplicationData folder or use them as given. Zip extraction checks that each entry's
 * resolved path stays inside the destination folder. Failures generally surface as exceptions to
 * the caller, though a failed process start is ignored.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Xml.Serialization;
using Common.Utilities;

namespace VelraLio.Updater.UpdateActions
{
    /// <summary>
    /// The XmlInclude attributes let XmlSerializer read and write a field typed as UpdateAction by
    /// recording which concrete subclass each element is.
    /// </summary>
    [XmlInclude(typeof(CopyFileAction))]
    [XmlInclude(typeof(CreateFolderAction))]
    [XmlInclude(typeof(CopyFolderContentsAction))]
    [XmlInclude(typeof(DeleteFileAction))]
    [XmlInclude(typeof(DeleteFolderAction))]
    [XmlInclude(typeof(DownloadFileAction))]
    [XmlInclude(typeof(ExtractAllFilesAction))]
    [XmlInclude(typeof(ExtractFileAction))]
    [XmlInclude(typeof(RunProcessAction))]
    [XmlInclude(typeof(StopProcessAction))]
    public abstract class UpdateAction
    {
        /// <summary>
        /// Runs the step at once and returns no status, so a caller learns of failure only through
        /// an exception.
        /// </summary>
        public abstract void DoAction();
    }

    /// <summary>
    /// Stops a program by name, for example before its files are replaced.
    /// </summary>
    public class StopProcessAction : UpdateAction
    {
        public string ProcessName { get; set; }

        public override void DoAction()
        {
            // GetProcessesByName matches the bare process name without an extension, so "Tool"
            // matches Tool.exe; an empty result means nothing is killed.
            Process[] processes = Process.GetProcessesByName(ProcessName);
            foreach (Process runningProcess in processes)
            {
                // Kill does not wait for the process to exit, so a later step may still find its
                // files in use.
                runningProcess.Kill();
            }
        }
    }

    public class RunProcessAction : UpdateAction
    {
        public string ProcessName { get; set; }
        public string ProcessArguments { get; set; }
        /// <summary>
        /// When true, ProcessName is joined onto the CommonApplicationData path; Path.Combine
        /// returns the second part unchanged if it is already rooted.
        /// </summary>
        public bool PathRelativeToCommonAppDataFolder { get; set; }

        public override void DoAction()
        {
            string fileName;
            if (PathRelativeToCommonAppDataFolder)
            {
                fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ProcessName);
            }
            else
            {
                fileName = ProcessName;
            }
            ProcessStartInfo processInfo = new ProcessStartInfo(fileName, ProcessArguments);
            try
            {
                // Any exception from starting the process is swallowed, so a missing executable
                // makes this step a silent no-op.
                Process.Start(processInfo);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Extracts one named entry from a zip, creating its target folders as needed.
    /// </summary>
    public class ExtractFileAction : UpdateAction
    {
        public string SourceZip { get; set; }
        public string FileName { get; set; }
        public string DestinationFolder { get; set; }
        public bool PathRelativeToCommonAppDataFolder { get; set; }
        public bool OverWriteExistingFile { get; set; }

        public override void DoAction()
        {
            string sourceZipPath;
            string destinationFolderPath;

            if (PathRelativeToCommonAppDataFolder)
            {
                sourceZipPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SourceZip);
                destinationFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DestinationFolder);
            }
            else
            {
                sourceZipPath = SourceZip;
                destinationFolderPath = DestinationFolder;
            }
            using (ZipArchive archive = ZipFile.OpenRead(sourceZipPath))
            {
                // GetEntry needs the entry's exact stored name, with forward slashes such as
                // "bin/app.dll"; if it is absent the step ends without error.
                ZipArchiveEntry fileEntry = archive.GetEntry(FileName);
                if (fileEntry == null)
                {
                    return;
                }

                // The entry's full stored path is kept, so "bin/app.dll" lands in a bin subfolder
                // of the destination rather than directly in it.
                string destinationPath = GetEntryDestinationPath(destinationFolderPath, fileEntry.FullName);
                string destinationFullDirectoryPath = Path.GetDirectoryName(destinationPath);
                // GetDirectoryName returns null only for a root path, which this step refuses to
                // write to.
                if (destinationFullDirectoryPath == null)
                {
                    throw new NullReferenceException();
                }
                if (!Directory.Exists(destinationFullDirectoryPath)) Directory.CreateDirectory(destinationFullDirectoryPath);
                // If the file exists and OverWriteExistingFile is false, ExtractToFile throws an
                // IOException.
                fileEntry.ExtractToFile(destinationPath, OverWriteExistingFile);
            }
        }

        /// <summary>
        /// Turns an entry name into a full path under the destination and rejects names that would
        /// escape it.
        /// </summary>
        private static string GetEntryDestinationPath(string destinationFolderPath, string entryName)
        {
            string baseFullPath = Path.GetFullPath(string.IsNullOrEmpty(destinationFolderPath) ? "." : destinationFolderPath);
            // The trailing separator stops a sibling from passing the prefix check: with base
            // "C:\Data\", the path "C:\Data2\x" no longer starts with the base.
            if (!baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString())) baseFullPath += Path.DirectorySeparatorChar;
            string destinationPath = Path.GetFullPath(Path.Combine(baseFullPath, entryName));
            // For base "C:\Data\" and entry "../x.txt", GetFullPath yields "C:\x.txt", which fails
            // this case-insensitive prefix test and throws.
            if (!destinationPath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Zip entry '" + entryName + "' lies outside the destination folder.");
            }
            return destinationPath;
        }
    }

    /// <summary>
    /// With Recursive false, Directory.Delete throws if the folder is not empty; a folder that does
    /// not exist is skipped.
    /// </summary>
    public class DeleteFolderAction : UpdateAction
    {
        public string FolderName { get; set; }
        public bool Recursive { get; set; }
        public bool PathRelativeToCommonAppDataFolder { get; set; }

        public override void DoAction()
        {
            string fullFolderName;
            if (PathRelativeToCommonAppDataFolder)
            {
                fullFolderName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), FolderName);
            }
            else
            {
                fullFolderName = FolderName;
            }
            if (Directory.Exists(fullFolderName))
            {
                Directory.Delete(fullFolderName, Recursive);
            }
        }
    }
    /// <summary>
    /// A missing file is skipped, so repeating this step does no harm.
    /// </summary>
    public class DeleteFileAction : UpdateAction
    {
        public string FileName { get; set; }
        public bool PathRelativeToCommonAppDataFolder { get; set; }

        public override void DoAction()
        {
            string fullFileName;
            if (PathRelativeToCommonAppDataFolder)
            {
                fullFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), FileName);
            }
            else
            {
                fullFileName = FileName;
            }
            if (File.Exists(fullFileName))
            {
                File.Delete(fullFileName);
            }
        }
    }
    /// <summary>
    /// Extracts every entry of a zip under one destination folder; an exception partway through
    /// leaves the entries already written in place.
    /// </summary>
    public class ExtractAllFilesAction : UpdateAction
    {
        public string SourceZip { get; set; }
        public string DestinationFolder { get; set; }
        public bool PathRelativeToCommonAppDataFolder { get; set; }
        public bool OverWriteExistingFile { get; set; }

        public override void DoAction()
        {
            string sourceZipPath;
            string destinationFolderPath;
            if (PathRelativeToCommonAppDataFolder)
            {
                sourceZipPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SourceZip);
                destinationFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DestinationFolder);
            }
            else
            {
                sourceZipPath = SourceZip;
                destinationFolderPath = DestinationFolder;
            }
            // An empty destination makes CreateDirectory throw here, even though the path helper
            // would map it to the current directory.
            if (!Directory.Exists(destinationFolderPath)) Directory.CreateDirectory(destinationFolderPath);
            using (ZipArchive archive = ZipFile.OpenRead(sourceZipPath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // Zip directory entries end in "/" and carry no data, so they only create
                    // folders.
                    if (entry.FullName.EndsWith("/"))
                    {
                        string directoryNameWithPath = GetEntryDestinationPath(destinationFolderPath, entry.FullName);
                        if (!Directory.Exists(directoryNameWithPath)) Directory.CreateDirectory(directoryNameWithPath);
                    }
                    else
                    {
                        // A file entry may come before its folder entry or have none, so its
                        // parent folder is created here too.
                        string destinationPath = GetEntryDestinationPath(destinationFolderPath, entry.FullName);
                        string destinationFullDirectoryPath = Path.GetDirectoryName(destinationPath);
                        if (destinationFullDirectoryPath == null)
                        {
                            throw new NullReferenceException();
                        }
                        if (!Directory.Exists(destinationFullDirectoryPath)) Directory.CreateDirectory(destinationFullDirectoryPath);
                        // With OverWriteExistingFile false, the first existing file throws and
                        // stops the loop.
                        entry.ExtractToFile(destinationPath, OverWriteExistingFile);
                    }
                }
            }
        }

        /// <summary>
        /// Same path check as ExtractFileAction's helper; a change to one should be made to both.
        /// </summary>
        private static string GetEntryDestinationPath(string destinationFolderPath, string entryName)
        {
            string baseFullPath = Path.GetFullPath(string.IsNullOrEmpty(destinationFolderPath) ? "." : destinationFolderPath);
            if (!baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString())) baseFullPath += Path.DirectorySeparatorChar;
            string destinationPath = Path.GetFullPath(Path.Combine(baseFullPath, entryName));
            if (!destinationPath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Zip entry '" + entryName + "' lies outside the destination folder.");
            }
            return destinationPath;
        }
    }

    /// <summary>
    /// Downloads a URL to a local file path, resolved under CommonApplicationData when the flag is
    /// set.
    /// </summary>
    public class DownloadFileAction : UpdateAction
    {
        public string Source { get; set; }
        public string Destination { get; set; }
        public bool PathRelativeToCommonAppDataFolder { get; set; }
        public bool OverWriteExistingFile { get; set; }

        public override void DoAction()
        {
            string filePath;
            if (PathRelativeToCommonAppDataFolder)
            {
                filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Destination);
            }
            else
            {
                filePath = Destination;
            }
            WebClient client = new WebClient();
            // DownloadFile blocks until the transfer ends and throws a WebException on network or
            // HTTP errors.
            client.DownloadFile(Source, filePath);
        }
    }
}
