/*
 * Declares the database-backed settings for signing in through an AD FS service. Each one is built
 * by a single private factory, so all of them share the same privilege level, the ADFS group and
 * the client-setting flag, and differ only in key, default and help text. The authentication
 * service below reads Resource, CertificateThumbprint and TokenLifetimeTolerance while checking a
 * token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database;
using PrivaVia.DBAppSettings;
using PrivaVia.Logging;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.ADFS
{
	public class ADFSAppSettings
	{
		/// <summary>
		/// Fixes the installer privilege, the ADFS group and the client-setting flag for every
		/// entry, so a new setting declared through this helper gets the same group and access
		/// rules as the rest.
		/// </summary>
		private static DBAppSetting<T> ADFSDBAppSetting<T>(string appSettingKey, T defaultValue, string description)
		{
			return new DBAppSetting<T>(
				appSettingKey, defaultValue, description,
				DBAppSettingPrivileges.PrivaViaInstaller, DBAppSettingGroupEnum.ADFS, DBAppSettingFlagEnum.ClientSetting);
		}

		public static readonly DBAppSetting<bool> ADFSLoginEnabled = ADFSDBAppSetting("ADFSLoginEnabled", false,
			"Enables login via the AD FS service specified in the AD FS configurations." + Environment.NewLine + Environment.NewLine +
			"Please note that enabling this setting disables the normal way to log in. This means that only users which exist in both the AD and F2 can log in.");

		public static readonly DBAppSetting<string> Authority = ADFSDBAppSetting("Authority", (string)null,
			"The URL of the AD FS service, e.g. https://FederationServiceName/adfs");

		/// <summary>
		/// Compared character for character with the token's aud claim. For example, a configured
		/// value ending in a slash does not match a claim without it, and the token is rejected.
		/// </summary>
		public static readonly DBAppSetting<string> Resource = ADFSDBAppSetting("Resource", (string)null,
			"The deployment URL of the F2-Service, e.g. https://F2HostName/F2Service/CabinetServices.asmx " + Environment.NewLine + Environment.NewLine +
			"Must match the relying party trust identifier for F2 - Service specified in the AD FS service.");

		public static readonly DBAppSetting<string> DesktopClientID = ADFSDBAppSetting("DesktopClientID", "f2-desktop-client",
			"The OAuth2 client identifier, e.g. f2-desktop-client" + Environment.NewLine + Environment.NewLine +
			"Must match the configured client ID for the F2 Desktop client in AD FS.");

		/// <summary>
		/// The Uri constructor parses this default when the class is first initialized, so the
		/// literal must stay an absolute URI.
		/// </summary>
		public static readonly DBAppSetting<Uri> DesktopRedirectURI = ADFSDBAppSetting("DesktopRedirectURI", new Uri("http://f2-desktop-client-redirect/"),
			"The OAuth2 redirect URI, e.g. http://f2-desktop-client-redirect/ " + Environment.NewLine + Environment.NewLine +
			"Must match the configured redirect URI for the F2 Desktop client in AD FS. Must be an absolute URI.");

		/// <summary>
		/// May be entered with spaces or other separators, because GetCertificateKey strips every
		/// non-hex character before the store lookup.
		/// </summary>
		public static readonly DBAppSetting<string> CertificateThumbprint = ADFSDBAppSetting("CertificateThumbprint", (string)null,
			"The thumbprint for the AD FS public key certificate used to validate that the access token received from AD FS was indeed signed by AD FS. Consists of 40 hexadecimal characters, e.g. ca 41 1d b0 80 8d cd 62 20 69 0a 23 e2 01 2f a2 5e dd 3f e3" + Environment.NewLine + Environment.NewLine +
			"Copy the thumbprint from the certificate details and paste it here. Don't forget to install the certificate in the 'Personal' certificate store on the F2 server.");

		/// <summary>
		/// Added to the token's expiry before comparing with the current time. With the 5-minute
		/// default, a token that expired at 10:00 is still accepted at 10:04 and rejected from just
		/// after 10:05.
		/// </summary>
		public static readonly DBAppSetting<TimeSpan> TokenLifetimeTolerance = ADFSDBAppSetting("TokenLifetimeTolerance", TimeSpan.FromMinutes(5),
			"When the access token is received from the AD FS service, it has a lifetime which is defined by AD FS. This setting defines how far past the expiration time that F2 will tolerate the token to be, before it is rejected. This is used to account for any differences in clock time between the AD FS server and F2 server." + Environment.NewLine + Environment.NewLine +
			"The recommended value is between 0 and 5 minutes.");
	}
}
