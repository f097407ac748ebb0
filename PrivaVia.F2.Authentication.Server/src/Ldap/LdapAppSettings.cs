using PrivaVia.Utility;
using PrivaVia.Windows.Configuration;
using System.DirectoryServices;

namespace PrivaVia.F2.Authentication.Server.Ldap;

/// <summary>
/// Provides AppSetting values for Ldap authentication.
/// </summary>
public static class LdapAppSettings
{
    /// <summary>
    /// Gets the LDAP bind path.
    /// </summary>
    public static readonly AppSetting<string> BindPath = new AppSetting<string>("LDAP.BindPath", string.Empty);

    /// <summary>
    /// Gets a <see cref="UsernameStyle"/> indicating the username style associated with logins.
    /// </summary>
    public static readonly AppSetting<UsernameStyle> UsernameStyle = new AppSetting<UsernameStyle>("LDAP.UsernameStyle", Ldap.UsernameStyle.Sam);

    /// <summary>
    /// Gets a <see cref="AuthenticationTypes"/> enum indicating the authentication types that
    /// are to be used.
    /// </summary>
    public static readonly AppSetting<AuthenticationTypes> AuthenticationTypes = new AppSetting<AuthenticationTypes>("LDAP.AuthenticationTypes", System.DirectoryServices.AuthenticationTypes.Secure);

    /// <summary>
    /// Gets the user mapping authentication user.
    /// </summary>
    public static readonly AppSetting<string> UserMappingAuthUser = new AppSetting<string>("LDAP.UserMapping.AuthUser", null);

    /// <summary>
    /// Gets the user mapping authentication password.
    /// </summary>
    public static readonly SecurableAppSetting<string> UserMappingAuthPassword = new SecurableAppSetting<string>("LDAP.UserMapping.AuthPassword");

    /// <summary>
    /// Gets the user mapping property.
    /// </summary>
    public static readonly AppSetting<string> UserMappingProperty = new AppSetting<string>("LDAP.UserMapping.Property", null);

    /// <summary>
    /// Gets the user mapping filter.
    /// </summary>
    public static readonly AppSetting<string> UserMappingFilter = new AppSetting<string>("LDAP.UserMapping.Filter", "(&(sAMAccountType=805306368)(!(userAccountControl:1.2.840.113556.1.4.803:=2)))");

    /// <summary>
    /// Gets the username style dn format string.
    /// </summary>
    public static readonly AppSetting<string> UsernameStyleDNFormatString = new AppSetting<string>("LDAP.UsernameStyle.DNFormatString", null);
}
