/*
 * Update step that creates a folder, either at FolderName as a full path or under the common
 * application folder.
 */
using System.IO;
using Common.Utilities.Utilities;

namespace VelraLio.Updater.UpdateActions
{
    public class CreateFolderAction : UpdateAction
    {
        private string _folderName;


        /// <summary>
        /// FullPath wins when both flags are set, and with neither set the step throws
        /// ArgumentException. Creating a folder that already exists is not an error.
        /// </summary>
        public override void DoAction()
        {
            if (FullPath)
            {
                Directory.CreateDirectory(FolderName);
                return;
            }
            if (PathRelativeToCommonAppDataFolder)
            {
                Directory.CreateDirectory(Path.Combine(CrossPlatformUtilities.GetCommonApplicationFolder(), FolderName));
                return;
            }
            throw new System.ArgumentException();
        }

        public bool FullPath { get; set; }

        public string FolderName
        {
            get { return _folderName; }
            set { _folderName = value; }
        }

        public bool PathRelativeToCommonAppDataFolder { get; set; }
    }
}
