namespace BravaTo.Utilities
{
    /// <summary>
    /// Unpacks a cabinet file into a folder; false when it can't.
    /// </summary>
    internal interface ICabFileHelper
    {
        bool UnPack(string filePath, string destinationFolder);
    }
}
