namespace CalraNix.Common.Models.ManifestFiles
{
    /// <summary>
    /// Names the download of a package uses: its manifest file, and the message a notice of it
    /// carries when the phone home response gave none.
    /// </summary>
    internal static class Constants
    {
        internal const string Manifest = "Manifest." + Common.Constants.FileExtension;

        internal const string NothingFoundNotificationMessage = "A new update is ready to install.";
    }
}
