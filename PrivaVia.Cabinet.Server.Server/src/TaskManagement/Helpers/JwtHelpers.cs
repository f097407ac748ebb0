/*
 * Builds a self-service JWT: fixed issuer and audience, the given URL, a two-minute span, and a
 * key loaded from the self-service secret setting and disposed once the token exists.
 */
using PrivaVia.JWT;
using PrivaVia.Security;
using System;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers
{
	public static class JwtHelpers
	{
		public static string BuildSelfServiceTaskAuthorizationJWT(string url)
		{
			string secret = TaskManagementAppSettings.SelfServiceAuthorizationSecret;

			var issuer = "http://privavia.com/taskguide/self-service/";
			var audience = "http://privavia.com/self-service/";

			var payload = JwtUtility.GenerateBasicPayload(issuer, url, audience, TimeSpan.FromMinutes(2));

			using (ICryptoKey key = CryptoKeyLoader.LoadKey(secret))
			{
				var token = JwtUtility.GenerateToken(payload, key);
				return token;
			}
		}
	}
}
