/*
 * Public contract that groups helper operations for finding save paths and application files,
 * validating, creating and copying paths, and checking the phone-home service. It also covers
 * getting an IFileDownloader, running an update for a message notification and reading a file's
 * version info.
 */
using Common.Utilities.CommonInterfaces;
using Common.Utilities.PhoneHome.Models;
using CalraNix.Common.Helper;


namespace CalraNix.Common.Interfaces.Utilities
{
    public interface IUtilities
    {
        string GetFileSavePath(string manifestPath, ISaveFileDialog saveFileDialog);
        string GetTrayApplicationPath();
        string GetCommonDllPath();
        /// <summary>
        /// The type is nullable, so a call can be made without saying whether the path is a
        /// directory or a file.
        /// </summary>
        bool ValidateFileDirectory(IoType? type, string path);
        bool ValidateFilePath(string path);
        void DirectoryCopy(string source, string destination, bool duplicateStructure);
        string ResolveDynamicPath(string path);
        bool GenerateRecursivePath(string path);
        bool IsPhoneHomeServiceUp();
        IFileDownloader GetFileDownloader(string downloadPath);
        void ExecuteUpdate(ModelMessageNotification message);
        bool ServiceSupportsDatabaseReset(string pathToDll);
        string GetVersionInfoForFile(string fileName);
    }
}
