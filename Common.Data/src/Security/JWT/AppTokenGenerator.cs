using System;
using JWT.Algorithms;
using JWT.Builder;

namespace Common.Data.Security.JWT
{
    /// <summary>
    /// An app token is a JWT signed with HMAC-SHA256 under the secret: its issuer is the API key,
    /// and it is good for five minutes from its issue (each request makes a new one). The JWT
    /// package does the encoding and signing.
    /// </summary>
    internal class AppTokenGenerator : IAppTokenGenerator
    {
        public string GenerateAppToken(string key, byte[] secret)
        {
            var now = DateTimeOffset.UtcNow;
            return JwtBuilder.Create()
                .WithAlgorithm(new HMACSHA256Algorithm())
                .WithSecret(secret)
                .AddClaim(ClaimName.Issuer, key)
                .AddClaim(ClaimName.IssuedAt, now.ToUnixTimeSeconds())
                .AddClaim(ClaimName.ExpirationTime, now.AddMinutes(5).ToUnixTimeSeconds())
                .AddClaim(ClaimName.JwtId, Guid.NewGuid().ToString())
                .Encode();
        }
    }
}
