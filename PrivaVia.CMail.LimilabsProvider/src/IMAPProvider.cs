/*
 * Turns the endpoint, user name and password strings of a log-on into an IMAPConnectionConfig and
 * opens an IMAPSession with it. The endpoint carries an optional " trace" suffix, an optional port
 * and an optional "ssl:" prefix. The user name carries an optional authentication prefix, and for
 * OAuth2 it also carries a tokenized list of settings and flags.
 */
using PrivaVia.CMail;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PrivaVia.CMail.LimilabsProvider
{
	/// <summary>
	/// Provides access to an IMAP/SMTP mailbox
	/// </summary>
	/// <example>
	/// Endpoint format:
	///     Non-encrypted plaintext connection:  'imap.example.com'
	///     Non-encrypted plaintext connection:  'imap.example.com:143'
	///     Encrypted SSL/TLS connection:        'ssl:imap.example.com'
	///     Encrypted SSL/TLS connection:        'ssl:imap.example.com:993'
	///     Automatically authenticate with best method (default):         'userName'
	///     Force "OAuth2" authentication (currently Google only):         'oauth2:userName'
	///     Force "NTLM" authentication:                                  'ntlm:username@ad.domain.com'
	///     Force "Cram-MD5" authentication:                              'cram:userName'
	///     Force "Plaintext" authentication (only use inside encrypted connection):       'plaintext:userName'
	///     Force "SASL OAuth 1.0" authentication (XOATH):       'oauth:userName GET scope=https://mail.google.com/mail/feed/atom&oauth_timestamp=%tsec&oauth_nonce=%nonce&oauth_consumer_key=%consumerkey&oauth_signature_method=HMAC-SHA256'
	/// </example>
	public class IMAPProvider : ICMTransportProvider
	{
		public ICMSession LogOn(string userName, string password, string endpoint)
		{
			var cfg = new IMAPConnectionConfig();

			if (endpoint.EndsWith(" trace"))
			{
				cfg.Trace = true;
				endpoint = endpoint.Substring(0, endpoint.Length - " trace".Length);
			}

			// Extract :PORT suffix
			int endpointColon = endpoint.LastIndexOf(':');
			ushort endpointPort = 0;
			if (endpointColon != -1)
			{
				// NumberStyles.None rejects signs and spaces, and values over 65535 fail to parse,
				// so "ssl:host" keeps its whole text while "host:993" yields port 993.
				if (ushort.TryParse(endpoint.Substring(endpointColon + 1), NumberStyles.None, CultureInfo.InvariantCulture, out endpointPort))
				{
					endpoint = endpoint.Substring(0, endpointColon);
				}
			}

			// Extract ssl: prefix
			if (endpoint.StartsWith("ssl:", StringComparison.Ordinal))
			{
				cfg.UseSSL = true;
				endpoint = endpoint.Substring(4);
				// With no explicit port, SSL defaults to 993 and plain connections get 143 below;
				// a parsed port of 0 also counts as no port.
				if (endpointPort == 0)
					endpointPort = 993;
			}

			cfg.ServerPort = endpointPort == 0 ? (ushort)143 : endpointPort;
			cfg.ServerAddress = endpoint;

			// Extract auth: prefix
			int firstColon = userName.IndexOf(':');
			var authType = IMAPAuthenticationMethod.BestMethod;
			if (firstColon != -1)
			{
				var amStr = userName.Substring(0, firstColon).Trim();
				if (amStr == "oauth")
					authType = IMAPAuthenticationMethod.OAuth;
				else if (amStr == "oauth2")
					authType = IMAPAuthenticationMethod.OAuth2;
				else if (amStr == "ntlm")
					authType = IMAPAuthenticationMethod.NTLM;
				else if (amStr == "cram")
					authType = IMAPAuthenticationMethod.Cram;
				else if (amStr == "plaintext")
					authType = IMAPAuthenticationMethod.PlainText;
				else if (amStr == "best")
					authType = IMAPAuthenticationMethod.BestMethod;
				else
					throw new ArgumentException(string.Format("Invalid authentication method '{0}'", amStr), "userName");
				// For "ntlm:user@domain" this leaves "user@domain" as the user.
				userName = userName.Substring(firstColon + 1);
			}

			cfg.AuthenticationMethod = authType;

			if (authType == IMAPAuthenticationMethod.OAuth)
            {
				// Splits at the first whitespace only: the first token becomes OAuthUrlTemplate,
				// and the whole rest, inner spaces kept, becomes OAuthConsumerKey.
				var parts = userName.Split(new[] { ' ', '\t', '\r', '\n' }, 2, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length < 2)
					throw new ArgumentException("OAuth needs a url template and key", "userName");
				cfg.OAuthUrlTemplate = parts[0];
                cfg.OAuthConsumerKey = parts[1];
				cfg.OAuthConsumerSecret = password;
            }
			else if (authType == IMAPAuthenticationMethod.OAuth2)
			{
				ParseOAuth2Settings(userName, password, ref cfg);
			}
			else
			{
				cfg.User = userName;
				cfg.Password = password;
			}

			return new IMAPSession(cfg);
		}

		/// <summary>
		/// Expects the service account id, scope, token endpoint and a "file:" key path in that
		/// order, plus optional flags starting with "-". For example, id scope endpoint "file:my
		/// key.p12" -impersonate sets the key file to "my key.p12" and turns impersonation on. The
		/// password unlocks the key file.
		/// </summary>
		private void ParseOAuth2Settings(string userName, string password, ref IMAPConnectionConfig config)
        {
			var parts = ParseOAuth2UserNameParts(userName);
			if (parts.Count < 4)
				throw new ArgumentException("OAuth2 needs service account id, scope, token endpoint and keyfile.", "userName");

			List<string> settings;
			HashSet<string> flags;
			SplitOAuth2UserNameOptions(parts, out settings, out flags);

			config.OAuth2ServiceAccountId = settings[0];
			config.OAuth2Scope = settings[1];
			config.OAuth2TokenEndpoint = settings[2];

			string keySource = settings[3];
			if (!keySource.StartsWith("file:"))
				throw new ArgumentException("Unknown key source.", "userName");
			config.OAuth2PrivateKeyFile = keySource.Substring("file:".Length);
			config.OAuth2PrivateKeyFileSecret = password;

			config.OAuth2UseImpersonation = flags.Contains("impersonate");
		}

		private void SplitOAuth2UserNameOptions(System.Collections.Generic.IList<string> parts, out System.Collections.Generic.List<string> settings, out System.Collections.Generic.HashSet<string> flags)
		{
			settings = new System.Collections.Generic.List<string>();
			flags = new System.Collections.Generic.HashSet<string>();

			// Each part starting with '-' becomes a flag without the dash; the rest keep their
			// order as settings, and settings past the fourth are ignored by the caller.
			foreach (var part in parts)
            {
				if (part.StartsWith("-"))
					flags.Add(part.Substring(1));
				else
					settings.Add(part);
			}
		}

		private System.Collections.Generic.IList<string> ParseOAuth2UserNameParts(string userName)
		{
			bool inQuote = false;
			var parts = new System.Collections.Generic.List<string>();
			var current = new System.Text.StringBuilder();
			// Runs one step past the end, with c null, so the last token is flushed.
			for (int i = 0; i <= userName.Length; i++)
			{
				char? c = null;
				if (i != userName.Length) c = userName[i];

				if (inQuote)
				{
					if (!c.HasValue)
						throw new ArgumentException("Unterminated \"", userName);
					else if (userName[i] == '"')
					{
						// Quoted text is kept verbatim, spaces included, and even "" adds an empty
						// part.
						parts.Add(current.ToString());
						current.Clear();
						inQuote = false;
					}
					else current.Append(c.Value);
				}
				else
				{
					if (!c.HasValue || char.IsWhiteSpace(c.Value) || c == '"')
					{
						// Unquoted tokens are trimmed and dropped when empty; a quote also ends
						// the current token, so a"b c" gives "a" and "b c".
						var newPart = current.ToString().Trim();
						if (newPart != "")
							parts.Add(newPart);
						current.Clear();
						if (c == '"') inQuote = true;
					}
					else current.Append(c.Value);
				}
			}
			return parts;
		}
	}
}
