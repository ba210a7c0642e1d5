namespace Common.Data.Security.JWT
{
    /// <summary>
    /// Reads the gateway (EGW) credentials a platform token (a request's AUTHTOKENVALUE) carries.
    /// </summary>
    internal interface IPlatformToken
    {
        void GetCredentialsFromPlatformToken(string token, ref string xWebId, ref string xWebTerminalId, ref string orgId);
    }
}
