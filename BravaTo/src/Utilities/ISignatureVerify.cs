namespace BravaTo.Utilities
{
    using global::BravaTo.Models;

    /// <summary>
    /// The signature checks of a package: its descriptor, its content hash list and its Signature.dat.
    /// </summary>
    internal interface ISignatureVerify
    {
        bool VerifyMetaDataSignature(InstallerPackageDetails metaData);

        bool VerifyPackageContentSignature(InstallerPackageDetails metaData, string computedHashes);

        bool VerifyContentSignatureMatchesDatFile(InstallerPackageDetails metaData, byte[] signatureBytes);
    }
}
