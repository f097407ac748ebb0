/*
 * Round-trips a JWT signed with a symmetric key through JwtUtility. The bearer header reads back
 * with the same key, and a different key makes reading throw. A token generated with a negative
 * lifetime still reads, but VerifyToken reports an expiry error for it.
 */
using PrivaVia.JWT;
using PrivaVia.Security;
using Xunit;

namespace PrivaVia.Tests.Web
{
    public class JwtTests
    {
        [Fact]
        public void A_token_is_read_back_with_its_key_and_refused_with_another_or_when_expired()
        {
            var key = CryptoKeyLoader.LoadKey("a secret of thirty-two bytes!!!!");
            var header = JwtUtility.GenerateBearerHeader(JwtUtility.GenerateBasicPayload("issuer", "user", "app", TimeSpan.FromMinutes(5)), key);

            Assert.True(JwtUtility.ReadTokenFromBearerHeader<BasicJwtPayload>(header, key, out var payload));
            Assert.Equal("user", payload.sub);
            string error = null;
            JwtUtility.VerifyToken(payload, "issuer", "user", "app", e => error = e);
            Assert.Null(error);

            // The raw token is everything after the first space of the bearer header.
            var token = header.Substring(header.IndexOf(' ') + 1);
            Assert.ThrowsAny<Exception>(() => JwtUtility.ReadToken(token, CryptoKeyLoader.LoadKey("another secret of 32 bytes!!!!!!")));

            var expired = JwtUtility.ReadToken(JwtUtility.GenerateToken(JwtUtility.GenerateBasicPayload("issuer", "user", "app", TimeSpan.FromMinutes(-1)), key), key);
            JwtUtility.VerifyToken(expired, null, null, null, e => error = e);
            Assert.StartsWith("JWT token has expired", error);
        }
    }
}
