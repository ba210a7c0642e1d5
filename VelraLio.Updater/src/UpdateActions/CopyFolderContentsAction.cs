/*
 * Update step that copies a whole folder tree, optionally resolved under the common application
 * folder. It recreates every subfolder under the destination, then copies each file.
 */
using Common.Utilities.Utilities;
using System.IO;
using System.Linq;

namespace VelraLio.Updater.UpdateActions
{
    public class CopyFolderContentsAction : UpdateAction
    {
        private string _sourceFolder;
        private string _destinationFolder;

        /// <summary>
        /// A missing source folder does nothing.
        /// </summary>
        public override void DoAction()
        {
            string sourcePath, destinationPath;

            if (PathRelativeToCommonAppDataFolder)
            {
                sourcePath = Path.Combine(CrossPlatformUtilities.GetCommonApplicationFolder(), SourceFolder);
                destinationPath = Path.Combine(CrossPlatformUtilities.GetCommonApplicationFolder(), DestinationFolder);
            }
            else
            {
                sourcePath = SourceFolder;
                destinationPath = DestinationFolder;
            }

            if (Directory.Exists(sourcePath))
            {
                var directorys = Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories).ToList();
                var files = Directory.GetFiles(sourcePath, "*", SearchOption.AllDirectories).ToList();

                Directory.CreateDirectory(destinationPath);
                foreach (var directory in directorys)
                    Directory.CreateDirectory(directory.Replace(sourcePath, destinationPath));

                foreach (var file in files)
                {
                    var newFile = file.Replace(sourcePath, destinationPath);
                    // With overwrite on, an existing target is deleted first. With it off,
                    // File.Copy throws on an existing target and the remaining files are not
                    // copied.
                    if(OverWriteExistingFile && File.Exists(newFile))
                    {
                        File.Delete(newFile);
                    }
                    File.Copy(file, newFile);
                }
            }
        }

        public string SourceFolder
        {
            get { return _sourceFolder; }
            set { _sourceFolder = value; }
        }

        public string DestinationFolder
        {
            get { return _destinationFolder; }
            set { _destinationFolder = value; }
        }

        public bool PathRelativeToCommonAppDataFolder { get; set; }

        public bool OverWriteExistingFile { get; set; }
    }
}
