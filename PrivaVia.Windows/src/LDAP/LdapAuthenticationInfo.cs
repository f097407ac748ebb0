using System.Net;
using System.DirectoryServices;
using System.Security;

namespace PrivaVia.Windows.LDAP
{
    /// <summary>
    /// Contains the information needed to authenticate when accessing <see cref="ActiveDirectory"/> via the ADSI provider.
    /// </summary>
    public class LdapAuthenticationInfo
    {
        /// <summary>
        /// Gets or Sets the network credentials to be used when authenticating
        /// </summary>
        public NetworkCredential Credential { get; set; }

        /// <summary>
        /// Gets or Sets a value indicating the type of authentication to use.
        /// </summary>
        public AuthenticationTypes AuthenticationTypes { get; set; }

        /// <summary>
        /// Gets the username used to authenticate
        /// </summary>
        public string Username
        {
            get
            {
                // All three getters return null when no Credential is set.
                return Credential?.UserName;
            }
        }
        /// <summary>
        /// Gets the password used to authenticate
        /// </summary>
        public string Password
        {
            get
            {
                return Credential?.Password;
            }
        }

        /// <summary>
        /// Gets the password used to authenticate as a SecureString
        /// </summary>
        public SecureString SecurePassword
        {
            get
            {
                return Credential?.SecurePassword;
            }
        }

        /// <summary>
        /// Creates an empty <see cref="LdapAuthenticationInfo"/> with default values.
        /// </summary>
        public LdapAuthenticationInfo()
        {
        }

        /// <summary>
        /// Creates an <see cref="LdapAuthenticationInfo"/> with the specified <see cref="Username"/> and <see cref="Password"/>
        /// </summary>
        public LdapAuthenticationInfo(string username, string password, AuthenticationTypes authenticationTypes = AuthenticationTypes.Secure)
        {
            // Defaults to Secure authentication when no type is given.
            Credential = new NetworkCredential(username, password);
            AuthenticationTypes = authenticationTypes;
        }

        /// <summary>
        /// Creates an <see cref="LdapAuthenticationInfo"/> with the specified <see cref="NetworkCredential"/>
        /// </summary>
        public LdapAuthenticationInfo(NetworkCredential credential, AuthenticationTypes authenticationTypes = AuthenticationTypes.Secure)
        {
            Credential = credential;
            AuthenticationTypes = authenticationTypes;
        }

        /// <summary>
        /// Creates an <see cref="LdapAuthenticationInfo"/> with the specified <see cref="AuthenticationTypes"/>
        /// </summary>
        /// <param name="authenticationTypes"></param>
        public LdapAuthenticationInfo(AuthenticationTypes authenticationTypes)
        {
            // Leaves Credential null, so Username, Password and SecurePassword all return null.
            AuthenticationTypes = authenticationTypes;
        }
    }
}
