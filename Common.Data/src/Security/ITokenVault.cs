using Common.Utilities.Security.Data;

namespace Common.Data.Security
{
    /// <summary>
    /// The store of the service tokens (API keys, secrets, public keys) of the installed token set:
    /// the version of the set and the token of a kind for an environment. RefreshAllTokens reloads
    /// them after a new token set has been merged into Settings.xdb.
    /// </summary>
    internal interface ITokenVault
    {
        int GetTokenSetVersion();

        SensitiveString GetToken(TokenType tokenType, TokenEnvironment tokenEnvironment);

        void RefreshAllTokens();
    }

    /// <summary>
    /// Kind of a token in the vault.
    /// </summary>
    internal enum TokenType
    {
        ServiceAccountKey,
        ApigeeKey,
        ApigeeSecret,
        PublicKey
    }

    /// <summary>
    /// Environment (and use) a token is for.
    /// </summary>
    internal enum TokenEnvironment
    {
        WebDev,
        WebQA,
        WebPilot,
        WebProd,
        PinPadModelUpdatePQA1,
        PinPadModelUpdatePQA2,
        PinPadModelUpdateQA,
        PinPadModelUpdateTest,
        PinPadModelUpdateProd,
        PackageSignatureVerifyPQA1,
        PackageSignatureVerifyPQA2,
        PackageSignatureVerifyQA,
        PackageSignatureVerifyTEST,
        PackageSignatureVerify,
        MetadataSignatureVerifyPQA1,
        MetadataSignatureVerifyPQA2,
        MetadataSignatureVerifyQA,
        MetadataSignatureVerifyTEST,
        MetadataSignatureVerify
    }
}
