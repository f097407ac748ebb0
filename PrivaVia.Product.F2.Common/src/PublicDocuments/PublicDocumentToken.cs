/*
 * Issues and reads JWTs carrying a PublicDocumentHeader, with issuer and audience fixed to the two
 * private constants. GenerateToken and ReadToken each build a disposable key from the UTF-8 bytes
 * of the key string, so both must receive the same string. A header from ReadToken can then be
 * passed to VerifyToken.
 */
using PrivaVia.JWT;
using PrivaVia.Security;
using PrivaVia.Utility;
using System;
using System.Text;

namespace PrivaVia.Product.F2.Common.PublicDocuments
{
	public class PublicDocumentToken
	{
		private const string Issuer = "F2"; 
		private const string Audience = "ExternalF2WebApi";

		public const string HeaderName = "Authorization";
		/// <summary>
		/// Ends in a space, so the token follows the prefix directly.
		/// </summary>
		public const string Bearer = "Bearer ";

		public static string GenerateToken(PublicDocumentHeader header, string userName, TimeSpan validTimeSpan, string keyString)
		{
			IBasicJwtPayload payload = JwtUtility.GenerateBasicPayload(Issuer, userName, Audience, validTimeSpan, header);
			using (CryptoKey key = new (CryptoKeyType.Aes128_SHA256, Encoding.UTF8.GetBytes(keyString)))
			{
				return JwtUtility.GenerateToken(payload, key);
			}
		}

		public static PublicDocumentHeader ReadToken(string token, string keyString)
		{
			using (CryptoKey key = new (CryptoKeyType.Aes128_SHA256, Encoding.UTF8.GetBytes(keyString)))
			{
				return JwtUtility.ReadToken<PublicDocumentHeader>(token, key);
			}
		}

		public static void VerifyToken(IBasicJwtPayload header, Action<string> errorHandler)
		{
			JwtUtility.VerifyToken(header, Issuer, null, Audience, (msg) => { errorHandler(msg); });
		}
	}
}
