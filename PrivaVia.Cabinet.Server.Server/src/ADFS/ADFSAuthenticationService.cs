/*
 * Turns an AD FS access token into a user name. The token is first decoded with the RSA public key
 * of a certificate found by the configured thumbprint. The decoded claims are then checked for
 * audience and expiry, and finally the user-name claim is returned. Each check that fails logs its
 * message with the current stack trace and throws a ValidationException carrying the same message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using PrivaVia.Collections.Dictionary;
using PrivaVia.ErrorHandling;
using PrivaVia.Security;
using PrivaVia.Utility;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.ADFS
{
	public class ADFSAuthenticationService
	{
		private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
		private static readonly ILog Logger = LogManager.GetLogger(typeof(ADFSAuthenticationService));

		/// <summary>
		/// Checks that the security token is issued by ADFS, and then extracts the username from the token. Throws exception if any of this fails.
		/// </summary>
		public string VerifyTokenAndExtractUsername(string accessToken)
		{
			// Decoding with the certificate key comes first, so the claim checks only ever see a
			// payload that decoding accepted.
			var decodedAccessToken = DecodeAccessToken(accessToken);

			return ValidateClaimsAndExtractUsername(decodedAccessToken);
		}

		private Dictionary<string, object> DecodeAccessToken(string accessToken)
		{
			var key = GetCertificateKey();

			// Jose.JWT.Decode uses the key to verify the token and deserializes its payload into a
			// map of claim name to value. Failures here surface as the library's own exceptions,
			// not as ValidationException.
			var decodedPayload = Jose.JWT.Decode<Dictionary<string, object>>(accessToken, key);

			// The whole payload, including the user-name claim, goes to the debug log.
			Logger.Debug("ADFS access token payload =" + decodedPayload.ToDebugString());

			return decodedPayload;
		}

		private object GetCertificateKey()
		{
			// Removes every character outside 0-9, a-f and A-F, so a thumbprint pasted as "ca 41
			// 1d" becomes "ca411d" before the lookup.
			var thumbprint = Regex.Replace(ADFSAppSettings.CertificateThumbprint, "[^0-9a-fA-F]", string.Empty);

			try
			{
				// Searches the local machine's Personal store (StoreName.My). Any failure in the
				// lookup or in getting the key is rewrapped below with a message naming the
				// thumbprint setting's key.
				var certificate = CertificateManager.GetCertificateByThumbprint(StoreName.My, StoreLocation.LocalMachine, thumbprint, false, true);

				return certificate.GetRSAPublicKey();
			}
			catch (Exception e)
			{
				var message = "Error when finding ADFS certificate by thumbprint. Ensure the configuration '" + ADFSAppSettings.CertificateThumbprint.AppSettingKey + "' matches the thumbprint of the certificate on the F2 server.";
				Logger.Error(message + Environment.NewLine + new System.Diagnostics.StackTrace(), e);
				throw new ValidationException(message, e);
			}
		}

		/// <summary>
		/// Runs the checks in a fixed order: audience, then expiry, then user name. The first
		/// failure throws, so the later checks do not run.
		/// </summary>
		public string ValidateClaimsAndExtractUsername(IReadOnlyDictionary<string, object> payload)
		{
			ValidateAudClaim(payload);
			ValidateExpClaim(payload);

			return ExtractUsername(payload);
		}

		private void ValidateAudClaim(IReadOnlyDictionary<string, object> payload)
		{
			if (!payload.ContainsKey("aud"))
			{
				var message = BuildErrorMessageForMissingStandardClaim("aud");
				Logger.Error(message + Environment.NewLine + new System.Diagnostics.StackTrace());
				throw new ValidationException(message);
			}

			// An exact, case-sensitive string comparison against the Resource setting, with the
			// claim value taken through ToString.
			if (payload["aud"].ToString() != ADFSAppSettings.Resource)
			{
				var errorMessage = $"An unexpected error occurred: We are not the intended recipient of the ADFS access token. Outgoing Claim Type 'aud' is '{payload["aud"]}', but it must be '{ADFSAppSettings.Resource}' to match the config '{ADFSAppSettings.Resource.AppSettingKey}'.";
				Logger.Error(errorMessage + Environment.NewLine + new System.Diagnostics.StackTrace());
				throw new ValidationException(errorMessage);
			}
		}

		private void ValidateExpClaim(IReadOnlyDictionary<string, object> payload)
		{
			if (!payload.ContainsKey("exp"))
			{
				var message = BuildErrorMessageForMissingStandardClaim("exp");
				Logger.Error(message + Environment.NewLine + new System.Diagnostics.StackTrace());
				throw new ValidationException(message);
			}

			long expireTimeUnixTimestamp;
			// Going through ToString and then Int64.TryParse accepts the claim whether it was
			// decoded as a number or as digit text. A value such as "1.5e9", or one with a decimal
			// point, fails here and throws.
			if (!Int64.TryParse(payload["exp"].ToString(), out expireTimeUnixTimestamp))
			{
				var message = BuildErrorMessageForStandardClaimFailedParsing("exp", payload["exp"].ToString(), "long");
				Logger.Error(message + Environment.NewLine + new System.Diagnostics.StackTrace());
				throw new ValidationException(message);
			}

			var tokenUtcExpiration = expireTimeUnixTimestamp.ToLocalTime();
			var expirationWithToleranceApplied = tokenUtcExpiration.Add(ADFSAppSettings.TokenLifetimeTolerance);

			// Because the comparison is strictly less-than, a token whose expiry plus tolerance
			// equals the current time is still accepted.
			if (expirationWithToleranceApplied < DateTime.Now)
			{
				var message = $"The ADFS access token has expired. Consider increasing the timespan of the config '{ADFSAppSettings.TokenLifetimeTolerance.AppSettingKey}'. This validation fails when the following is true: 'exp' claim + {ADFSAppSettings.TokenLifetimeTolerance.AppSettingKey} < DateTime.Now <=> {tokenUtcExpiration} + {ADFSAppSettings.TokenLifetimeTolerance} < {DateTime.Now} <=> {expirationWithToleranceApplied} < {DateTime.Now}";
				Logger.Error(message + Environment.NewLine + new System.Diagnostics.StackTrace());
				throw new ValidationException(message);
			}
		}
		private string ExtractUsername(IReadOnlyDictionary<string, object> payload)
		{
			if (!payload.ContainsKey("F2Username"))
			{
				var message = "Could not find 'F2Username' in the ADFS access token. Ensure that the attribute to be used as F2 username (default: SAM-Account-Name) is mapped to Outgoing Claim Type 'F2Username' in the Claim Rules for F2-Service in the customer's ADFS service. Note that 'F2Username' is case sensitive.";
				Logger.Error(message + Environment.NewLine + new System.Diagnostics.StackTrace());
				throw new ValidationException(message);
			}

			// The value is returned via ToString with no trimming or empty check, so an empty
			// claim yields an empty user name.
			return payload["F2Username"].ToString();
		}

		/// <summary>
		/// Shared by the presence checks for the aud and exp claims.
		/// </summary>
		private static string BuildErrorMessageForMissingStandardClaim(string outgoingClaimType)
		{
			return
				$"Could not find {outgoingClaimType} in the ADFS access token.";
		}

		/// <summary>
		/// Used when exp is present but does not parse as an integer.
		/// </summary>
		private static string BuildErrorMessageForStandardClaimFailedParsing(string outgoingClaimType, string value, string expectedType)
		{
			return $"Could not parse Outgoing Claim Type '{outgoingClaimType}' = '{value}' to {expectedType}. Ensure that there are no transform rules which map to this Outgoing Claim Type.";
		}
	}
}
