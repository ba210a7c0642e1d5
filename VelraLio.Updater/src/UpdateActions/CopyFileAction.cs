/*
 * Update step that copies one file; when the flag is set, both paths are taken relative to the
 * common application data folder.
 */
using System;
using System.IO;

namespace VelraLio.Updater.UpdateActions
{
    public class CopyFileAction : UpdateAction
    {
        private string _source;
        private string _destination;

        /// <summary>
        /// A missing source is skipped without error. When the target exists and
        /// OverWriteExistingFile is false, File.Copy throws, which stops the remaining update
        /// steps.
        /// </summary>
        public override void DoAction()
        {
            string sourcePath, destinationPath;

            if (PathRelativeToCommonAppDataFolder)
            {
                // Uses Environment's common application data folder directly, while the other
                // actions use CrossPlatformUtilities.
                sourcePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Source);
                destinationPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Destination);
            }
            else
            {
                sourcePath = Source;
                destinationPath = Destination;
            }

            if (File.Exists(sourcePath))
                File.Copy(sourcePath, destinationPath, OverWriteExistingFile);
        }

        public string Source
        {
            get { return _source; }
            set { _source = value; }
        }

        public string Destination
        {
            get { return _destination; }
            set { _destination = value; }
        }

        public bool PathRelativeToCommonAppDataFolder { get; set; }

        public bool OverWriteExistingFile { get; set; }
    }
}
