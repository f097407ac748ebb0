/*
 * Turns the different login inputs into a verified, active EsdhUserInfo or an
 * AccessDeniedException. Inputs are an RSA-encrypted or plain password, a Windows network name, or
 * an SSO token. Password logins go either to the remote authenticate service or to a local lookup,
 * depending on the UseAuthentificationService setting. The SSO paths first turn the input into a
 * user name and normalise it with AuthenticationUtility. Every path ends in an EmployeeHandler
 * lookup plus an active-user check. Failures are logged and mapped to AccessDeniedException, so
 * callers get no detail about why a login was refused.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using log4net;
using PrivaVia.Authenticate.Client;
using PrivaVia.JWT;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Caching;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Server.DomainEvents;
using PrivaVia.Security;
using PrivaVia.Utility;
using PrivaVia.Windows.Caching;
using PrivaVia.Database;
using PrivaVia.OpenID;
using PrivaVia.F2.Authentication.Server;

namespace PrivaVia.Cabinet.Server.Server
{
	public class AuthenticationHandler
    {
		private static readonly ILog logger = LogManager.GetLogger(typeof(AuthenticationHandler));
		/// <summary>
		/// One key pair shared by the whole process. Clients must encrypt passwords with the key
		/// returned by GetPublicKey from this same process, because a new process generates a
		/// different pair.
		/// </summary>
		private static RSACryptoServiceProvider RSAProvider = new RSACryptoServiceProvider();

        /// <summary>
        /// Resolved from the container once, when the type initialises. The public setter lets
        /// another implementation be swapped in before the JWT path runs.
        /// </summary>
        public static IIdentityProviderService IdentityProviderService { get; set; } = DependencyContainer.Container.Resolve<IIdentityProviderService>();

        /// <summary>
        /// Expression-bodied, so the setting is converted again on each access rather than stored
        /// once.
        /// </summary>
        protected static string AuthenticationServerUrl => AuthenticationAppSettings.AuthenticationServerUrl;

        public static string GetPublicKey()
        {
            // Passing false leaves out the private parameters, so only the public modulus and
            // exponent are exported for clients to encrypt with.
            return RSAProvider.ToXmlString(false);
        }

        /// <summary>
        /// Does the necessary authentication of a user. Typically used for login with username +  password.
        /// </summary>
        public static EsdhUserInfo Authenticate(string userName, string password, string userIP, bool isEncryptedPassword = true)
        {
            logger.Debug("Authenticating " + userName);

            string unencryptedPassword;

            try
            {
                // A caller that already has a plain password passes isEncryptedPassword false,
                // which skips RSA decryption.
                if (isEncryptedPassword)
                    unencryptedPassword = PrivaVia.Utility.RSA.Decrypt(password, RSAProvider);
                else
                    unencryptedPassword = password;
            }
            catch (CryptographicException)
            {
                // A malformed ciphertext, or one encrypted with another process's public key, ends
                // up here and is reported as a normal login failure.
                logger.Debug("Error decrypting password");
                throw new AccessDeniedException("Error decrypting password");
            }

            // When the setting is true, the remote service checks the password. Otherwise only the
            // local user lookup and active checks in AuthenticatePlaintext run.
            if (AuthenticationAppSettings.UseAuthentificationService)
            {
                PrivaVia.Authenticate.Client.F2AuthenticateService.UserInfo userInfo;
                try
                {
                    var authClient = new AuthenticateClient(AuthenticationServerUrl);
                    logger.DebugFormat("Authenticating using authenticate service at {0}, userIP = {1}, userName = {2}", authClient.Url, userIP, userName);
                    // The caller's IP is passed along with the credentials to the remote service.
                    userInfo = authClient.Authenticate(userIP, userName, unencryptedPassword);
                    logger.DebugFormat("Accepting password login for {0} verified by F2AuthentificationService", userInfo.UserName);
                }
                catch (Exception e)
                {
                    // Every exception, whether wrong credentials or a communication error, becomes
                    // the same AccessDeniedException. The original exception only reaches the log.
                    logger.Warn($"Exception! Typically because of unknown user/password combination: {userName}", e);
                    throw new AccessDeniedException();
                }

                // Uses the user name returned by the service rather than the one supplied. The
                // user must also exist and be active locally before the login counts.
                var esdhUserInfo = GetActiveEsdhUserInfoOrThrow(userInfo.UserName);
                // Raised only after both the remote check and the local check have passed.
                PrivaVia.Utility.DomainEvents.Raise(new UserLoggedInDomainEvent(esdhUserInfo));

                return esdhUserInfo;
            }
            else
            {
                return AuthenticatePlaintext(userName, unencryptedPassword);
            }
        }

        /// <summary>
        /// Grabs the current authenticated Windows-user and authenticates with that user.
        /// </summary>
        public static EsdhUserInfo AuthenticateSSO(string NetworkUsername)
        {
            // Unlike Authenticate, this path raises no UserLoggedInDomainEvent.
            string DomainUser = AuthenticationUtility.VerifyUserDomainNameForSSO(NetworkUsername);
            var esdhUserInfo = GetActiveEsdhUserInfoOrThrow(DomainUser);
            return esdhUserInfo;

        }

        /// <summary>
        /// sends an SSO token from e.g. Google login to the auth-service, which will retrieve a user email from the token
        /// if the token is valid. We the check the DB whether a user with this email address exists and authenticate this user. 
        /// </summary>
        /// <param name="SSOToken"></param>
        /// <returns></returns>
        public static EsdhUserInfo AuthenticateWithSSOToken(string SSOToken)
        {
            ///1 determine how to get the user from the token. This is controlled by AppSettings.TokenType (SelfsignedJWT vs HttpCall/SOAP).
            string NetworkUsername = null;
            // With Guid tokens the remote service resolves the token to a user name, so the token
            // itself is not examined here.
            if (CommonAuthenticationAppSettings.TokenType == CommonAuthenticationAppSettings.AuthenticationTokenType.Guid)
            {
                var authClient = new AuthenticateClient(AuthenticationServerUrl);
                try
                {
                    NetworkUsername = authClient.GetUserFromSSOToken(SSOToken);
                }
                catch (FaultException e)
                {
                    logger.Debug("Failed to get user from SSO token", e);
                    throw new AccessDeniedException();
                }
            }
            else if (CommonAuthenticationAppSettings.TokenType == CommonAuthenticationAppSettings.AuthenticationTokenType.JWT)
            {
                try
                {
                    var identityProvider = IdentityProviderService.GetDefaultIdentityProvider();

                    // The verification key is chosen from the token and the default identity
                    // provider. Private keys are not needed to verify, and the key is disposed
                    // once the token has been read.
                    using (var key = JwtCryptoKeyLoader.LoadKey(SSOToken, identityProvider, requirePrivateKeys: false))
                    {
                        var decodedPayload = JwtUtility.ReadToken<IDToken>(SSOToken, key);

                        // Checks the issuer and the client id against the configured provider. On
                        // failure the callback throws AccessDeniedException, which the catch below
                        // logs and rethrows unchanged.
                        JwtUtility.VerifyToken(decodedPayload, identityProvider.Issuer, null, identityProvider.ClientId, (msg) =>
                        {
                            throw new AccessDeniedException(msg, false, false);
                        });

                        // The token's sub claim becomes the network user name, which is then
                        // normalised like a Windows SSO name.
                        NetworkUsername = decodedPayload.sub;
                    }
                }
                catch (Exception ex)
                {
                    logger.Warn("Failed to decode SSO JWT response from authenticate-service: " + ex.Message);
                    // A bare throw keeps the original exception type and stack trace for the
                    // caller.
                    throw;
                }
            }
            else
                throw new NotImplementedException($"Unknown token type configured '{CommonAuthenticationAppSettings.TokenType.Value}'.");

            // Both token types converge here, so the domain-name rules and active checks are the
            // same for each.
            string DomainUser = AuthenticationUtility.VerifyUserDomainNameForSSO(NetworkUsername);
            var esdhUserInfo = GetActiveEsdhUserInfoOrThrow(DomainUser);
            return esdhUserInfo;
        }

        /// <summary>
        /// Shared by the remote-password and SSO paths. A database error, an unknown user and an
        /// inactive user all produce the same AccessDeniedException, so callers cannot tell them
        /// apart.
        /// </summary>
        public static EsdhUserInfo GetActiveEsdhUserInfoOrThrow(string userName)
        {
            EsdhUserInfo userinfo;
            try
            {
                // A null result means no such user. An SqlException is treated as a failed login
                // rather than a server error.
                userinfo = EmployeeHandler.GetUserInfo(userName); 
            }
            catch (SqlException e)
            {
                logger.DebugFormat("SqlException: {0}", e.Message);
                throw new AccessDeniedException();
            }

            if (userinfo == null)
            {
                logger.DebugFormat("User {0} does not exist in system", userName);
                throw new AccessDeniedException();
            }

            // Checks activity by StaffId only. Unlike CheckUserIsActive, it does not require any
            // memberships.
            if (!UserHandler.IsUserActive(userinfo.StaffId))
            {
                logger.DebugFormat("User {0} is not an active user in the system", userName);
                throw new AccessDeniedException();
            }

            logger.DebugFormat("{0}({1}) found", userinfo.Username, userinfo.StaffId);
            return userinfo;
        }

        /// <summary>
        /// Authenticate with plaintext (unencrypted) password.
        /// </summary>
        /// <param name="fullUserName">Username including domain.</param>
        /// <param name="plaintextPassword">The password in plain text. NOT hashed or encrypted.</param>
        private static EsdhUserInfo AuthenticatePlaintext(string fullUserName, string plaintextPassword)
        {
            string userName = fullUserName;
            EsdhUserInfo userinfo;
            try
            {
                // Same lookup and error mapping as GetActiveEsdhUserInfoOrThrow, but followed by
                // the stricter membership-based check.
                userinfo = EmployeeHandler.GetUserInfo(userName);
            }
            catch (SqlException e)
            {
                logger.DebugFormat("SqlException: {0}", e.Message);
                throw new AccessDeniedException();
            }

            if (userinfo == null)
            {
                logger.DebugFormat("User {0} does not exist in system", userName);
                throw new AccessDeniedException();
            }
            logger.DebugFormat("{0}({1}) found", userinfo.Username, userinfo.StaffId);

            // Throws unless the user has at least one membership and is active, so the event below
            // is reached only by users who pass both conditions.
            CheckUserIsActive(userinfo);

            logger.Debug("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
            logger.DebugFormat("Accepting password login for {0} without checking...", userinfo.Login);
            logger.Debug("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");

            PrivaVia.Utility.DomainEvents.Raise(new UserLoggedInDomainEvent(userinfo));

            return userinfo;
        }

        public static void CheckUserIsActive(EsdhUserInfo userinfo)
        {
            // If Memberships is null, the lifted comparison yields false, and so does an empty
            // list (0 > 0). In both cases the && short-circuits, IsUserActive is never called, and
            // the user is refused. With one membership, the result depends only on IsUserActive.
            bool activeUser = userinfo.Memberships?.Count > 0 && UserHandler.IsUserActive(userinfo.StaffId);

            if (!activeUser)
            {
                logger.DebugFormat("User {0} is not active in the system", userinfo.Username);
                throw new AccessDeniedException();
            }
        }
	}
}
