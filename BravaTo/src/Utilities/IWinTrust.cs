namespace BravaTo.Utilities
{
    /// <summary>
    /// The Authenticode check of a file's embedded signature.
    /// </summary>
    internal interface IWinTrust
    {
        bool VerifyEmbeddedSignature(string filename);
    }
}
