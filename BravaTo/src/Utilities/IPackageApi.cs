namespace BravaTo.Utilities
{
    using System;

    using global::BravaTo.Models;

    /// <summary>
    /// The package API: a package's descriptor, and the download of its file to a temp file.
    /// </summary>
    internal interface IPackageApi
    {
        InstallerPackageDetails GetPackageMetaData(string packageId);

        string DownloadPackage(Uri downloadUri);
    }
}
