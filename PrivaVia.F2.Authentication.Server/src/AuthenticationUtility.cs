/*
 * Authenticates a user against an LDAP directory and checks domain-qualified names for single
 * sign-on, using settings read from LdapAppSettings and CommonAuthenticationAppSettings. The
 * public overload tries each configured domain in turn and delegates to the private overload. The
 * private overload builds bind and search names for the configured username style, binds with the
 * user's password, and can look up a mapping attribute that becomes the returned user name.
 * VerifyUserDomainNameForSSO splits a network name into domain and user and checks the domain
 * against the required list. Every failure surfaces as AccessDeniedException.
 */
using System;
using System.Collections;
using System.Linq;

using System.Runtime.InteropServices;
using System.DirectoryServices;

using System.Net;
using PrivaVia.F2.Authentication.Server.Ldap;
using PrivaVia.ErrorHandling;
using PrivaVia.Windows.LDAP;
using PrivaVia.StringUtility;
using PrivaVia.Log;
using PrivaVia.Utility;
using System.Text.RegularExpressions;
using PrivaVia.Utility.StringExtensions;

namespace PrivaVia.F2.Authentication.Server
{
    public static class AuthenticationUtility
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(AuthenticationUtility));
        /// <summary>
        /// Its numeric values are cast directly to LdapUtils.UsernameSearchProperty when searching,
        /// so the order of Sam and Upn must match the order in that enum.
        /// </summary>
        private enum SearchProperty
        {
            Sam = 0,
            Upn,
        }

        /// <summary>
        /// Splits at the first backslash, because the domain cannot contain one: "CORP\jdoe" gives
        /// domain "CORP" and username "jdoe".
        /// </summary>
        private static readonly Regex samDomainPattern = new Regex(@"^(?<domain>[^\\]+)\\(?<username>.+)$");
        private static readonly Regex upnDomainPattern = new Regex(@"^(?<username>.+)@(?<domain>[^\\]+)$");


        /// <summary>
        /// Returns on the first domain whose bind succeeds. An AccessDeniedException moves on to
        /// the next domain, and any other exception ends the loop at once. If every domain fails,
        /// the last denial is rethrown.
        /// </summary>
        public static void ADAuthenticateUser(string[] domains, string userName, string plaintextPassword, out string f2UserName)
        {
            AccessDeniedException lastEx = null;
            foreach (var domain in domains)
            {
                try
                {
                    ADAuthenticateUser(domain, userName, plaintextPassword, out f2UserName);
                }
                catch (AccessDeniedException ex)
                {
                    lastEx = ex;
                    continue;
                }
                return;
            }

            // With an empty domain list the loop never runs, so no exception is recorded and an
            // explicit denial is raised instead.
            if (lastEx == null)
                throw new AccessDeniedException("ADAuthenticateUser neither threw an exception nor logged in a user. Maybe required domain is empty?");
            
            throw lastEx;
        }

        /// <summary>
        /// With no format string configured, the raw user name is used as the bind DN. Otherwise
        /// the format string is merged with a token table holding the user name under "UserName",
        /// and null values become empty strings.
        /// </summary>
        private static string TranslateUsernameToDistinguishedName(string userName)
        {
            if (string.IsNullOrEmpty(LdapAppSettings.UsernameStyleDNFormatString))
                return userName;

            var tokens = new Hashtable();
            tokens.Add("UserName", userName);

            return TextMerge.Merge(LdapAppSettings.UsernameStyleDNFormatString, tokens, new TextMergeSettings { NullValuesAsEmptyString = true });
        }

        private static void ADAuthenticateUser(string domain, string userName, string plaintextPassword, out string f2UserName)
        {
            string bindUserName;
            string searchUserName;

            // For domain "CORP" and user "jdoe": Sam binds as "CORP\jdoe" and searches for "jdoe".
            // LocalUpn uses "jdoe@CORP" for both. FullUpn uses the input as given.
            // DistinguishedName binds with the merged DN and searches with "jdoe".
            switch (LdapAppSettings.UsernameStyle.Value)
            {
                case UsernameStyle.Sam:
                    bindUserName = $@"{domain}\{userName}";
                    searchUserName = userName;
                    break;
                case UsernameStyle.LocalUpn:
                    searchUserName = bindUserName = $"{userName}@{domain}";
                    break;
                case UsernameStyle.FullUpn:
                    searchUserName = bindUserName = userName;
                    break;
                case UsernameStyle.DistinguishedName:
                    bindUserName = TranslateUsernameToDistinguishedName(userName);
                    searchUserName = userName;
                    break;
                default:
                    throw new NotSupportedException($"Unsupported UsernameStyle: {LdapAppSettings.UsernameStyle.Value}");
            }

            // An empty password would be accepted by the directory as an unauthenticated bind.
            if (string.IsNullOrEmpty(plaintextPassword))
                throw new AccessDeniedException();

            // Reading NativeObject forces the actual bind. Until then, constructing the entry only
            // stores the path and credentials.
            using (var principalContext = new DirectoryEntry(LdapAppSettings.BindPath, bindUserName, plaintextPassword, LdapAppSettings.AuthenticationTypes.Value))
            {
                try
                {
                    // this will throw COMException: unknown user name or bad password
                    var nativeObject = principalContext.NativeObject;
                }
                catch (COMException e)
                {
                    logger.Debug($"COMException for {userName} while binding to {LdapAppSettings.BindPath} with {bindUserName} using AuthenticationTypes {LdapAppSettings.AuthenticationTypes}", e);
                    throw new AccessDeniedException();
                }

                // Now lookup user in AD

                // Either take the username and be done with it or lookup required attribute from username
                if (string.IsNullOrEmpty(LdapAppSettings.UserMappingProperty.Value))
                {
                    f2UserName = userName;
                }
                else
                {
                    // The distinguished-name style returns here, so the search below only runs for
                    // the Sam, LocalUpn and FullUpn styles.
                    if (LdapAppSettings.UsernameStyle.Value == UsernameStyle.DistinguishedName)
                    {
                        logger.Warn($"Ignoring value in {LdapAppSettings.UserMappingProperty.AppSettingKey} - user mapping is not supported when using {LdapAppSettings.UsernameStyle.AppSettingKey}={UsernameStyle.DistinguishedName}");
                        f2UserName = userName;
                        return;
                    }

                    // Make sure to search with proper credentials
                    NetworkCredential networkCredential;
                    // A configured service account performs the lookup. Without one, the lookup
                    // reuses the credentials that just bound successfully.
                    if (!string.IsNullOrWhiteSpace(LdapAppSettings.UserMappingAuthUser.Value))
                        networkCredential = new NetworkCredential(LdapAppSettings.UserMappingAuthUser, LdapAppSettings.UserMappingAuthPassword);
                    else
                        networkCredential = new NetworkCredential(bindUserName, plaintextPassword);

                    SearchResult userResult;
                    try
                    {
                        // Sam style searches by SAM account name and the other styles search by
                        // UPN. Only the mapping property is requested, and the configured filter
                        // is passed along.
                        userResult = LdapUtils.SearchUser(principalContext, new LdapAuthenticationInfo(networkCredential, (LdapAppSettings.AuthenticationTypes.Value)), (LdapAppSettings.UsernameStyle.Value == UsernameStyle.Sam ? (LdapUtils.UsernameSearchProperty)SearchProperty.Sam : (LdapUtils.UsernameSearchProperty)SearchProperty.Upn), searchUserName, new[] { LdapAppSettings.UserMappingProperty.Value }, LdapAppSettings.UserMappingFilter);
                    }
                    catch (MultipleMatchesException e)
                    {
                        logger.Error("Found multiple matching users", e);
                        throw new AccessDeniedException();
                    }

                    if (userResult == null)
                    {
                        logger.DebugFormat("Details about user {0} could not be found.", userName);
                        throw new AccessDeniedException();
                    }

                    // Takes the first string value of the mapping property. A missing property, or
                    // one with no string values, leaves null and leads to a denial.
                    f2UserName = userResult.Properties[LdapAppSettings.UserMappingProperty.Value]?.OfType<string>().FirstOrDefault();
                    if (f2UserName == null)
                    {
                        logger.ErrorFormat("Failed looking up property {0} for {1}.", LdapAppSettings.UserMappingProperty.Value, userName);
                        throw new AccessDeniedException();
                    }
                }
            }
        }




        public static string VerifyUserDomainNameForSSO(string networkUsername)
        {
            logger.Debug("Testing "+ networkUsername);

            // Make sure we support both username formats "DOMAIN\user" and "user@DOMAIN".

            var pattern = (LdapAppSettings.UsernameStyle.Value == UsernameStyle.Sam ? samDomainPattern : upnDomainPattern);

            var match = pattern.Match(networkUsername);
            if (!match.Success)
                throw new AccessDeniedException("User " + networkUsername + " is not a valid domain user", localizeMsg: true, showMessageOnClient: false);

            var requiredDomains = CommonAuthenticationAppSettings.RequiredDomain.Value;

            var matchedDomain = match.Groups["domain"].Value;

            bool isValidDomain;
            if (LdapAppSettings.UsernameStyle.Value == UsernameStyle.FullUpn)
            {
                isValidDomain = requiredDomains.Any(d => string.IsNullOrWhiteSpace(d) || matchedDomain.Equals(d, StringComparison.InvariantCultureIgnoreCase) || matchedDomain.EndsWith("." + d, StringComparison.InvariantCultureIgnoreCase));
            }
            else
            {
                isValidDomain = requiredDomains.Any(d => matchedDomain.Equals(d, StringComparison.InvariantCultureIgnoreCase));
            }

            if (!isValidDomain)
                throw new AccessDeniedException("User " + networkUsername + " is not member of domain(s) " + string.Join(",", requiredDomains), localizeMsg: true, showMessageOnClient: false);

            return match.Groups["username"].Value;
        }
    }


    public static class CommonAuthenticationAppSettings
    {
        public enum AuthenticationTokenType
        {
            Guid = 0,
            JWT = 1,
        }

        /// <summary>
        /// A list of domains, with each value trimmed. The same list drives the SSO domain check
        /// above.
        /// </summary>
        public static readonly AppSetting<string[]> RequiredDomain = new AppSetting<string[]>("RequiredDomain", trim: Utility.AppSetting.TrimSetting.EnableTrim);
        /// <summary>
        /// Defaults to Guid when the setting is absent.
        /// </summary>
        public static readonly AppSetting<AuthenticationTokenType> TokenType = new AppSetting<AuthenticationTokenType>("AuthenticationTokenType", AuthenticationTokenType.Guid, false, null, Utility.AppSetting.TrimSetting.EnableTrim);
    }
}
