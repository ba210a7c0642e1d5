/*
 * Declares assorted updater helpers for paths, directory copying and the updater's own files and
 * service. The path helpers resolve, validate and create paths, and other members locate the tray
 * application and the Common DLL. The rest check whether the phone-home service is up, run an
 * update from a message notification, and read file version info.
 */
using Common.Utilities.PhoneHome.Models;
using Common.Utilities.CommonInterfaces;
using CalraNix.Common.Helper;

namespace CalraNix.Common.Interfaces.Utilities {
    internal interface IUtilities {
        string GetFileSavePath(string manifestPath, ISaveFileDialog saveFileDialog);

        string GetTrayApplicationPath();

        string GetCommonDllPath();

        /// <summary>
        /// The IoType argument is nullable, so a caller may leave the entry kind unspecified.
        /// </summary>
        bool ValidateFileDirectory(IoType? type, string path);

        bool ValidateFilePath(string path);
        void DirectoryCopy(string source, string destination, bool duplicateStructure);
        string ResolveDynamicPath(string path);

        bool GenerateRecursivePath(string path);

        bool IsPhoneHomeServiceUp();

        void ExecuteUpdate(ModelMessageNotification message);

        bool ServiceSupportsDatabaseReset(string pathToDll);
        string GetVersionInfoForFile(string fileName);
    }
}
