namespace PrivaVia.F2.Authentication.Server.Ldap;

/// <summary>
/// An enum identifying the type/style of username used for authentication.
/// </summary>
public enum UsernameStyle : int
{
    /// <summary>
    /// SAM style username format; username should contain no @ and will be 
    /// inserted against Bind path authority segment (after LDAP:// in username uri).
    /// </summary>
    Sam = 0,

    /// <summary>
    /// LOCAL_UPN style username format; username can contain an @ and will only use the value
    /// that follows the @ when building the uri; will be inserted against Bind path authority
    /// segment (after LDAP:// in username uri).
    /// </summary>
    LocalUpn = 1,

    /// <summary>
    /// FULL_UPN style username format; username should contain an @ and will only use the value
    /// as is for username in bind process; the authority part of username will be used to 
    /// determine the domain and bind is done against the username as is.
    /// </summary>
    FullUpn = 2,

    /// <summary>
    /// DISTINGUISHED_NAME style username format; username does not need to contain an @ and will only 
    /// use the value as is for username in bind process; the username will be parsed according
    /// to the DN Format string (dnFormat) specified where each element in array will be the value
    /// of the YYYY place holder in the dn format; the authority part of username will be
    /// used to determine the domain and bind is done against the username as is.
    /// </summary>
    DistinguishedName = 3,
}
