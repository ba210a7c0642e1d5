namespace BravaTo.Utilities
{
    /// <summary>
    /// The PEM public keys that check package content and descriptor signatures.
    /// </summary>
    internal interface IRsaPublicKeyHelper
    {
        string GetPackageSignaturePublicKey();

        string GetMetaDataSignaturePublicKey();
    }
}
