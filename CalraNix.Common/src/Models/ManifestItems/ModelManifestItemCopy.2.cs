using System;
using System.IO;
using System.Linq;
using CalraNix.Common.Helper;
using CalraNix.Common.Interfaces.Utilities;
using CalraNix.Common.Utilities;

namespace CalraNix.Common.Models.ManifestItems
{
    /// <summary>
    /// Model for a copy manifest event
    /// </summary>
    public class ModelManifestItemCopy : ModelManifestItemBase
    {
        /// <summary>
        /// Storage for <see cref="IoType"/>.
        /// </summary>
        private IoType _ioType;

        /// <summary>
        /// Storage for <see cref="OriginalLocation"/>.
        /// </summary>
        private string _originalLocation;

        /// <summary>
        /// Storage for <see cref="DestinationLocation"/>.
        /// </summary>
        private string _destinationLocation;

        /// <summary>
        /// Dependency injection for utilities functions.
        /// </summary>
        private readonly IUtilities _utilities;

        #region PublicProperties

        /// <summary>
        /// Defines if the original item was a file or directory.
        /// </summary>
        public IoType IoType
        {
            get => _ioType;

            set
            {
                if (value == _ioType) return;
                _ioType = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Original location of the file or directory.
        /// </summary>
        public string OriginalLocation
        {
            get => _originalLocation;

            set
            {
                if (value == _originalLocation) return;
                _originalLocation = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Destination location for the file or directory.
        /// </summary>
        public string DestinationLocation
        {
            get => _destinationLocation;

            set
            {
                if (value == _destinationLocation) return;
                _destinationLocation = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public ModelManifestItemCopy() : this(new Utilities.Utilities()){}

        /// <summary>
        /// Default constructor with a supplied utilities implementation.
        /// </summary>
        public ModelManifestItemCopy(IUtilities utilities)
        {
            _utilities = utilities;
            OperationType = OperationType.Copy;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Tests if the item is valid for packaging.
        /// </summary>
        /// <param name="message">Containing any error messages found.</param>
        public override bool ValidateItem(out string message)
        {
            if (!base.ValidateItem(out message))
                return false;

            if (string.IsNullOrWhiteSpace(OriginalLocation))
            {
                message = "The original location is not set.";
                return false;
            }

            if (!_utilities.ValidateFileDirectory(IoType, OriginalLocation))
            {
                message = "The original location is not a valid file or directory.";
                return false;
            }

            if (string.IsNullOrWhiteSpace(DestinationLocation))
            {
                message = "The destination location is not set.";
                return false;
            }

            if (!_utilities.ValidateFilePath(DestinationLocation))
            {
                message = "The destination location is not a valid path.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Packages the necessary file(s) to the supplied target folder.
        /// </summary>
        /// <param name="tempPath">Path to a temporary working directory.</param>
        public override bool Package(string tempPath)
        {
            
            try
            {
                switch (true)
                {
                    case bool _ when !ValidateItem(out string _):
                        return false;
                    case bool _ when IoType == IoType.Directory && !Directory.Exists(OriginalLocation):
                        return false;
                    case bool _ when IoType == IoType.File && !File.Exists(OriginalLocation):
                        return false;
                    case bool _ when IoType == IoType.File:
                        File.Copy(OriginalLocation, Path.Combine(tempPath, Path.GetFileName(OriginalLocation)));
                        break;
                    case bool _ when IoType == IoType.Directory:
                        _utilities.DirectoryCopy(OriginalLocation, tempPath, true);
                        break;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Copies the packaged file or directory from the install directory to the destination location.
        /// </summary>
        /// <param name="message">String containing any error message that were found.</param>
        /// <param name="mainPath">Sting containing the location to the main directory of the install directory.</param>
        public override bool RunOperation(out string message, string mainPath)
        {
            try
            {
                message = "";
                var fileName = OriginalLocation.Split(Path.DirectorySeparatorChar).Last();
                string target;
                switch (true)
                {
                    case bool _ when fileName != null:
                            target = Path.Combine(mainPath, fileName);
                        break;
                    default:
                        message = "";
                        return false;
                }

                switch (IoType)
                {
                    case IoType.Directory when !Directory.Exists(target):
                        message = Resources.Resources.Error_CouldNotFindSpecifiedSourceDirectory;
                        return false;
                    case IoType.File when !File.Exists(target):
                        message = Resources.Resources.Error_CouldNotFindSpecifiedSourceFile;
                        return false;
                }
                
                var destFileName = _utilities.ResolveDynamicPath(DestinationLocation);

                switch (IoType)
                {
                    case IoType.File:
                        if (!_utilities.GenerateRecursivePath(destFileName))
                        {
                            message = Resources.Resources.Error_PathCouldNotBeGenerated;
                            return false;
                        }
                        File.Copy(target, Path.Combine(destFileName, fileName), true);
                        break;
                    case IoType.Directory:
                        _utilities.DirectoryCopy(target, destFileName, true);
                        break;
                }

                return true;
            }
            catch (Exception)
            {
                message = Resources.Resources.Error_PackagingItem;
                return false;
            }
        }
        #endregion
    }
}
