namespace Common.Data.Security.JWT
{
    /// <summary>
    /// The bearer token an application sends to the package API: a JWT made from its API key and
    /// signed with its secret.
    /// </summary>
    internal interface IAppTokenGenerator
    {
        string GenerateAppToken(string key, byte[] secret);
    }
}
