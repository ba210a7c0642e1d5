using System;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Common.Data.Security.JWT
{
    /// <summary>
    /// A platform token is a JWT (header.payload.signature, base64url): its payload's claims
    /// XWEBID, XWEBTERMINALID and ORGID (any letter case, named as the request parameters) give the
    /// credentials. The signature is not checked: the values only name the account a version
    /// report is for. A token that can't be read, or a claim it lacks, leaves the value as it was.
    /// </summary>
    internal class PlatformToken : IPlatformToken
    {
        public void GetCredentialsFromPlatformToken(string token, ref string xWebId, ref string xWebTerminalId, ref string orgId)
        {
            var parts = token?.Split('.');
            if (parts == null || parts.Length != 3)
            {
                return;
            }

            JObject claims;
            try
            {
                var payload = parts[1].Replace('-', '+').Replace('_', '/');
                claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '='))));
            }
            catch (Exception)
            {
                return;
            }

            xWebId = Claim(claims, "XWEBID") ?? xWebId;
            xWebTerminalId = Claim(claims, "XWEBTERMINALID") ?? xWebTerminalId;
            orgId = Claim(claims, "ORGID") ?? orgId;
        }

        private static string Claim(JObject claims, string name)
        {
            return claims.GetValue(name, StringComparison.OrdinalIgnoreCase)?.ToString();
        }
    }
}
