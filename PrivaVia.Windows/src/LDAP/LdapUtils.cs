#region Using directives

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.DirectoryServices;
using System.Linq;
using System.Text;

using PrivaVia.ErrorHandling;

#endregion

namespace PrivaVia.Windows.LDAP
{
	/// <summary>
	/// Provides convenience methods for retrieving LDAP objects
	/// </summary>
	public static class LdapUtils
	{
		/// <summary>
		/// The LDAP query string to search for a authenticating username among valid user entries
		/// </summary>
		public const string DefaultUserSearchFilter = "(&(sAMAccountType=805306368)(!(userAccountControl:1.2.840.113556.1.4.803:=2)))";

		#region Search

		/// <summary>
		/// Searches the LDAP tree for the user object with the given sAMAccountName
		/// </summary>
		/// <param name="searchRoot">The search root.</param>
		/// <param name="authInfo">Credentials to use to authenticate to the LDAP server</param>
		/// <param name="username">The username to search for</param>
		/// <param name="searchProperty">Whether to use the sAMAccountName or User Principal Name when searching for the username</param>
		/// <param name="propertiesToLoad">The properties to load.</param>
		/// <param name="searchFilter">The LDAP search filter to include in the search criteria. Include the wrapping parentheses. Acceptable to leave null, in which case the default search filter
		/// specific to Active Directory will be used. NOTE - this instance will be expressed relative to sAMAccountType=805306368 and !(userAccountControl:1.2.840.113556.1.4.803:=2), so these don't
		/// need to be included in your search filter</param>
		/// <returns>
		/// The SearchResult of the query, which may be null if no matches found.
		/// </returns>
		public static SearchResult SearchUser(string searchRoot, LdapAuthenticationInfo authInfo, 
			UsernameSearchProperty searchProperty, string username, string[] propertiesToLoad = null, string searchFilter = DefaultUserSearchFilter)
		{
			var e = new DirectoryEntry(searchRoot, authInfo.Username, authInfo.Password, authInfo.AuthenticationTypes);

			return SearchUser(e, authInfo, searchProperty, username, propertiesToLoad, searchFilter);
		}

		/// <summary>
		/// Searches the LDAP tree for the user object with the given sAMAccountName
		/// </summary>
		/// <param name="searchRoot">The search root.</param>
		/// <param name="authInfo">Credentials to use to authenticate to the LDAP server</param>
		/// <param name="username">The username to search for</param>
		/// <param name="searchProperty">Whether to use the sAMAccountName or User Principal Name when searching for the username</param>
		/// <param name="propertiesToLoad">The properties to load.</param>
		/// <param name="searchFilter">The LDAP search filter to include in the search criteria. Include the wrapping parentheses. Acceptable to leave null, in which case the default search filter
		/// specific to Active Directory will be used. NOTE - this instance will be expressed relative to sAMAccountType=805306368 and !(userAccountControl:1.2.840.113556.1.4.803:=2), so these don't
		/// need to be included in your search filter</param>
		/// <returns>
		/// The SearchResult of the query, which may be null if no matches found.
		/// </returns>
		public static SearchResult SearchUser(DirectoryEntry searchRoot, LdapAuthenticationInfo authInfo, 
			UsernameSearchProperty searchProperty, string username, string[] propertiesToLoad = null, string searchFilter = LdapUtils.DefaultUserSearchFilter)
		{
			return SearchUser(searchRoot, searchProperty, new SearchParameters() { AuthInfo = authInfo, Username = username, 
				PropertiesToLoad = propertiesToLoad, SearchFilter = searchFilter });
		}

		/// <summary>
		/// This is a struct, so the fallback can change Username on its own copy without changing
		/// the caller's value.
		/// </summary>
		private struct SearchParameters
		{
			public LdapAuthenticationInfo AuthInfo;
			public string Username;
			public string[] PropertiesToLoad;
			public string SearchFilter;
		}

		private static SearchResult SearchUser(DirectoryEntry searchRoot, UsernameSearchProperty searchProperty, SearchParameters sp)
		{
			// Searching by SamAccountName is the common case and quick to search. Otherwise we search by UserPrincipalName, which is a bit more expensive.
			if (searchProperty == UsernameSearchProperty.SamAccountName)
			{
				return SearchUserCore(UsernameSearchProperty.SamAccountName, searchRoot, sp);
			}
			else
			{
				// The root path is parsed here because the fallback may need to derive a different
				// search base from it.
				var searchRootPath = LdapPath.Parse(searchRoot.Path);

				SearchResult retval = null;

				// 1. Try finding the user by UserPrincipalName. This first entails specifying the
				// search root as the location of the request and all child nodes.
				retval = SearchUserCore(UsernameSearchProperty.UserPrincipalName, searchRoot, sp);

				// 1a. It's possible that the user is not specific enough in
				// their search pattern. We will try more degenerate pattern which searches by
				// sAMAccountName instead.
				if (retval == null)
					retval = SearchUserBySamDomainFallback(searchRootPath, sp);

				// This is null only when neither the principal-name search nor the derived
				// sAMAccountName search found a match.
				return retval;
			}
		}

		/// <summary>
		/// Searches for user by treating the suffix portion of an email-like login as a set of domain parts from which to derive a search base, treating the prefix as the sAMAccountName,
		/// and performing a search by sAMAccountName within that search base.
		/// </summary>
		/// <param name="basePath">The LdapPath for the original search root. Should be transformed into a sub-path of the resulting search base if feasible.</param>
		/// <param name="sp">The search parameters, which will be modified to specify the proper username for sAMAccountName search.</param>
		/// <returns>
		/// The SearchResult of the query, or null if no match was found or there does not appear to be any featues suggesting an email-like login.
		/// </returns>
		private static SearchResult SearchUserBySamDomainFallback(LdapPath basePath, SearchParameters sp)
		{
			int atPos = sp.Username.LastIndexOf('@');
			if (atPos < 0)
				return null;

			var username = sp.Username.Substring(0, atPos);
			var domainSuffix = sp.Username.Substring(atPos + 1);

			// Take a shot at deriving a search base from the domain suffix so we can try again in sam-based mode
			string[] domainParts = domainSuffix.Split('.');

			LdapPath searchRootPath;

			// Update the LDAP path
			if (basePath.DistinguishedName?.IsRootDSE == true)
				/* no root DN from which to access subdomain; assume exact match to domain suffix */
				return null;
			
			// Copying the base path keeps its server and other settings; only the DN is replaced
			// below.
			searchRootPath = new LdapPath(basePath);
			if (basePath.DistinguishedName is DistinguishedName rootDN)
			{
				// If the DN does not consist of solely DC= parts, we aren't prepared to manipulate the DN.
				//  Check to see if the DC= suffix matches our domain suffix; if not, it might be a false positive.
				if (rootDN.Parts.Any(p => !p.AttributeType.Equals("DC", StringComparison.OrdinalIgnoreCase)))
				{
					// Collects the trailing DC= values in reverse order, so
					// "OU=Staff,DC=corp,DC=example" gives "example","corp". These must equal the
					// reversed login domain parts exactly, or the search is abandoned.
					var rootDomainSuffix = rootDN.Parts.AsEnumerable().Reverse().TakeWhile(p => p.AttributeType.Equals("DC", StringComparison.OrdinalIgnoreCase)).Select(p => p.Value);
					if (!rootDomainSuffix.SequenceEqual(domainParts.AsEnumerable().Reverse(), StringComparer.OrdinalIgnoreCase))
						// It is not a suffix-based match, so the search filter probably has meaning we don't understand
						return null;
				}
				else
				{
					// Restrict down to a search base based on the domain suffix.
					var rootDomainParts = rootDN.Parts.Select(p => p.Value).ToArray();

					// An all-DC root such as DC=corp,DC=example needs a login domain with at least
					// as many parts, or it cannot lie under that root.
					if (domainParts.Length < rootDomainParts.Length)
						/* too short to be a valid sub-domain */
						return null;

					// Compares from the right, so "sales.corp.example" matches the root
					// "corp.example", and the search base becomes DC=sales,DC=corp,DC=example.
					for (int i = 0; i < rootDomainParts.Length; i++)
					{
						if (!domainParts[domainParts.Length - 1 - i].Equals(rootDomainParts[rootDomainParts.Length - 1 - i], StringComparison.OrdinalIgnoreCase))
							return null;
					}

					// The new base is built only from the login domain, so it can be a child
					// domain below the original root.
					searchRootPath.DistinguishedName = new DistinguishedName(domainParts.Select(dp => new RelativeDistinguishedName("DC", dp)).ToArray());
				}
			}
			else
			{
				// With no DN in the base path, the login domain alone gives the search base, e.g.
				// "corp.example" gives DC=corp,DC=example.
				searchRootPath.DistinguishedName = new DistinguishedName(domainParts
					.Select(dp => new RelativeDistinguishedName("DC", dp)).ToArray());
			}

			// This entry uses the same credentials and authentication types as the original search
			// root.
			var searchRoot = new DirectoryEntry(searchRootPath.ToString(),
				sp.AuthInfo.Username, sp.AuthInfo.Password, sp.AuthInfo.AuthenticationTypes);

			// Restructure the query to only look for the prefix as the sAMAccountName
			sp.Username = username;

			return SearchUserCore(UsernameSearchProperty.SamAccountName, searchRoot, sp);
		}

		private static SearchResult SearchUserCore(UsernameSearchProperty searchProperty, DirectoryEntry searchRoot, SearchParameters sp)
		{
			string usernameCondition;

			switch (searchProperty)
			{
				case UsernameSearchProperty.SamAccountName:
					// The username is escaped so that characters such as '*' or ')' are matched as
					// literal text and cannot change the filter.
					usernameCondition = string.Format("(sAMAccountName={0})", EscapeLdapSearchFilter(sp.Username));
					break;

				case UsernameSearchProperty.UserPrincipalName:
					usernameCondition = string.Format("(userPrincipalName={0})", EscapeLdapSearchFilter(sp.Username));
					break;

				default:
					throw new InvalidEnumArgumentException("searchProperty", (int)searchProperty, typeof(UsernameSearchProperty));
			}

			// All parts are joined with AND. The default user conditions always apply; a null
			// SearchFilter adds nothing beyond them and the username condition.
			string filter = string.Format("(&{0}{1}{2})", DefaultUserSearchFilter, sp.SearchFilter, usernameCondition);

			// Create a new searcher for the query.
			var searcher = new DirectorySearcher(searchRoot, filter, sp.PropertiesToLoad);

			// We'll accept two results from the search because if two results are returned, we want to detect
			// and throw a duplicate value exception
			searcher.SizeLimit = 2;

			// Execute the search.
			using (SearchResultCollection users = searcher.FindAll())
			{
				// Check if there were multiple matches.
				if (users.Count > 1)
				{
					// A size limit of 2 is enough to detect ambiguity, so this count never goes above
					// 2.
					throw new MultipleMatchesException(string.Format("Found multiple users matching {0}", sp.Username));
				}

				// Check if there were no matches.
				if (users.Count == 0)
				{
					return null;
				}
				else
				{
					// Return the single result that was returned from the search.
					return users[0];
				}
			}
		}

		#endregion

		#region Escaping and Formatting

		/// <summary>
		/// Escape the supplied LDAP query. 
		/// </summary>
		/// <param name="searchFilter">The LDAP query to escape</param>
		/// <returns>The escaped query</returns>
		/// <remarks>
		/// This code follows the RFC documentation to escape these characters: ( ) \ * /
		/// </remarks>
		public static string EscapeLdapSearchFilter(string searchFilter)
		{
			// Create a string builder for building up the escape sequence.
			var outputBuilder = new StringBuilder();

			// Iterate over each character in the search filter.
			for (int i = 0; i < searchFilter.Length; i++)
			{
				// Get the character.
				char character = searchFilter[i];

				// Switch on the character to determine if it needs escaping.
				switch (character)
				{
					// These are the known characters to escape.
					case '(':
					case ')':
					case '\\':
					case '*':
					case '/':
					case '\0':
						// Each special character becomes a backslash followed by two hex digits,
						// e.g. '*' becomes \2a and NUL becomes \00.
						outputBuilder.AppendFormat("\\{0:x2}", (int)character);
						break;
					// Not an escape character.
					default:
						outputBuilder.Append(character);
						break;
				}
			}

			// Return the escaped output.
			return outputBuilder.ToString();
		}

		/// <summary>
		/// Escape the supplied value for inclusion in an RDN (e.g.  value for CN in CN=Joe+SN=Doe).
		/// 
		/// Currently does not add whitespace to the encoded string, but may be benign to allow RDN attribute=value encoding to be prettier.
		/// </summary>
		/// <param name="rdnValue">The input RDN.</param>
		/// <returns></returns>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Pointless warning--literally checked")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Text.StringBuilder.Append(System.Char)", Justification = "This is reviewed and non-localized.")]
		public static string EscapeRDNValue(string rdnValue)
		{
			// Create a string builder for building up the escape sequence.
			var outputBuilder = new StringBuilder();

			// Get the UTF8 encoding of the string
			var utf8Value = Encoding.UTF8.GetBytes(rdnValue);

			// Iterate over each byte
			for (int position = 0; position < utf8Value.Length; position++)
			{
				// Each UTF-8 byte is handled as a char, so every byte of a non-ASCII character
				// falls into the default case and is hex-escaped on its own.
				byte nextByte = utf8Value[position];
				char nextChar = (char)nextByte;

				switch (nextChar)
				{
					// A space is escaped only at the first or last byte; interior spaces are
					// copied through unchanged.
					case ' ':
						// Escape a space if own first or last char
						if (position > 0 && position < utf8Value.Length - 1)
							goto default;

						goto case '"';
					case '#':
						// Escape a pound if first char
						if (position == 0)
							goto case '"';

						goto default;

					case '"':
					case '+':
					case ',':
					case ';':
					case '<':
					case '>':
					case '\\':
						outputBuilder.Append('\\');
						outputBuilder.Append(nextChar);
						continue;

					default:
						// Control bytes and every byte from 0x7F up, which includes all multi-byte
						// UTF-8 bytes, are written as \xx hex.
						if (nextByte <= 0x1F || nextByte >= 0x7F)
							goto case '=';
						break;

					// '/' and '=' are always written in hex form, e.g. '=' becomes \3d, rather
					// than with a backslash-char escape.
					case '/':
					case '=':
						outputBuilder.AppendFormat("\\{0:x2}", nextByte);
						continue;
				}

				outputBuilder.Append(nextChar);
			}

			// Return the escaped output
			return outputBuilder.ToString();
		}
		#endregion

		public enum UsernameSearchProperty
		{
			SamAccountName,
			UserPrincipalName
		}
	}
}
