/*
 * Copies a file or directory as one manifest step: the original location is checked, staged into a
 * temp folder by Package, and later copied from a main folder to the resolved destination by
 * RunOperation. Both copy methods branch on IoType, and RunOperation looks for the staged entry by
 * the last path segment of OriginalLocation. Failures are reported as false, plus a resource
 * message where the signature has one, instead of exceptions.
 */
using System;
using System.IO;
using System.Linq;
using CalraNix.Common.Helper;
using CalraNix.Common.Interfaces.Utilities;
using CalraNix.Common.Utilities;

namespace CalraNix.Common.Models.ManifestItems
{
    public class ModelManifestItemCopy : ModelManifestItemBase
    {
        private IoType _ioType;
        private string _originalLocation;
        private string _destinationLocation;
        private readonly IUtilities _utilities;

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

        /// <summary>
        /// The public constructor uses the default Utilities; the internal one lets a different
        /// IUtilities be supplied.
        /// </summary>
        public ModelManifestItemCopy() : this(new Utilities.Utilities()) { }

        internal ModelManifestItemCopy(IUtilities utilities)
        {
            _utilities = utilities;
            OperationType = OperationType.Copy;
        }

        /// <summary>
        /// Checks run cheapest first: blank fields, then destination path syntax, then whether the
        /// original exists as the kind IoType names; base validation runs only when all of these
        /// pass.
        /// </summary>
        public override bool ValidateItem(out string message)
        {
            if (string.IsNullOrWhiteSpace(OriginalLocation))
            {
                message = Properties.Resources.ErrorFieldValidationOriginalLocation;
                return false;
            }
            if (string.IsNullOrWhiteSpace(DestinationLocation))
            {
                message = Properties.Resources.ErrorFieldValidationDestinationLocation;
                return false;
            }

            if (!_utilities.ValidateFilePath(DestinationLocation))
            {
                message = Properties.Resources.ErrorFieldValidationDestinationLocation;
                return false;
            }
            if (!_utilities.ValidateFileDirectory(IoType, OriginalLocation))
            {
                message = Properties.Resources.ErrorFieldValidationOriginalLocation;
                return false;
            }

            return base.ValidateItem(out message);
        }
        public override bool Package(string tempPath)
        {
            try
            {
                // Reuses full validation and discards its message, so an invalid item simply
                // yields false.
                if (!ValidateItem(out _)) return false;

                IoType packageType = IoType;

                switch (packageType)
                {
                    // Other IoType values match no case and fall through to return true without
                    // copying anything.
                    case IoType.File:
                        if (!File.Exists(OriginalLocation)) return false;
                        // No overwrite flag, so a same-named file already in tempPath throws and
                        // the catch turns it into false; "C:\data\a.txt" with tempPath "T" lands
                        // at "T\a.txt".
                        File.Copy(OriginalLocation, Path.Combine(tempPath, Path.GetFileName(OriginalLocation)));
                        break;
                    case IoType.Directory:
                        if (!Directory.Exists(OriginalLocation)) return false;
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
        public override bool RunOperation(out string message, string mainPath)
        {
            try
            {
                message = "";
                // "C:\data\a.txt" gives "a.txt"; a trailing separator gives an empty segment, so
                // sourcePath becomes mainPath itself.
                var sourceSub = OriginalLocation.Split(Path.DirectorySeparatorChar).Last();
                var sourcePath = Path.Combine(mainPath, sourceSub);
                var ioType = IoType;
                // Existence is checked before anything is written, so a missing staged entry
                // leaves the destination untouched.
                switch (ioType) {
                    case IoType.Directory:
                        if (!Directory.Exists(sourcePath))
                        {
                            message = Properties.Resources.ErrorMessageFailedToFindFile;
                            return false;
                        }
                        break;
                    case IoType.File:
                        if (!File.Exists(sourcePath))
                        {
                            message = Properties.Resources.ErrorMessageFailedToFindFile;
                            return false;
                        }
                        break;
                    default:
                        break;
                }
                var destinationPath = _utilities.ResolveDynamicPath(DestinationLocation);
                ioType = IoType;
                switch (ioType) {
                    case IoType.Directory:
                        _utilities.DirectoryCopy(sourcePath, destinationPath, true);
                        break;
                    case IoType.File:
                        // For files the destination is treated as a folder; the copy goes ahead
                        // only if GenerateRecursivePath reports success.
                        if (!_utilities.GenerateRecursivePath(destinationPath))
                        {
                            message = Properties.Resources.ErrorMessageFailedToFindFile;
                            return false;
                        }
                        // Overwrite is true here, so an existing file at the destination is
                        // replaced.
                        File.Copy(sourcePath, Path.Combine(destinationPath,sourceSub),true);
                        break;
                    default:
                        break;
                }
                return true;
            }
            catch (Exception)
            {
                message = Properties.Resources.ErrorMessageFailedToFindFile;
                return false;
            }
        }
    }
}
