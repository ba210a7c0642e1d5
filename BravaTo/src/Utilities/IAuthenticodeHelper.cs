namespace BravaTo.Utilities
{
    /// <summary>
    /// Whether a file carries a valid Authenticode signature.
    /// </summary>
    internal interface IAuthenticodeHelper
    {
        bool CheckFileForAuthenticode(string filename);
    }
}
