using Common.Utilities.Security.Data;

namespace Common.Data.Security
{
    /// <summary>
    /// The store of the service tokens (API keys) of the installed token set: the version of the set
    /// and the token of a kind for an environment.
    /// </summary>
    internal interface ITokenVault
    {
        int GetTokenSetVersion();

        SensitiveString GetToken(TokenType tokenType, TokenEnvironment tokenEnvironment);
    }

    /// <summary>
    /// Kind of a token in the vault.
    /// </summary>
    internal enum TokenType
    {
        ServiceAccountKey
    }

    /// <summary>
    /// Environment a token is for.
    /// </summary>
    internal enum TokenEnvironment
    {
        WebDev,
        WebQA,
        WebPilot,
        WebProd
    }
}
