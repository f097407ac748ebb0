/*
 * Holds the connection settings, the error-handling policy and the OAuth2 token cache for one
 * log-on, and opens IMAPStore mailboxes on demand. Calls into the IMAP library throughout the
 * provider go through the nested handler's Wrap. Wrap retries transient failures and then either
 * throws, logs or stays silent according to ErrorMode. Opened stores are tracked only by weak
 * references, so LogOff disposes just those still alive.
 */
using log4net;

namespace PrivaVia.CMail.LimilabsProvider
{
	using FolderInfo = Limilabs.Client.IMAP.FolderInfo;

    internal class IMAPSession : ICMSession
	{
		internal global::Ramone.OAuth2.OAuth2AccessTokenResponse OAuth2Token;
		internal System.DateTime OAuth2TokenExpiryTime;

		/// <summary>
		/// Under impersonation a token is fetched for targetUser on every call and never cached;
		/// otherwise the shared token is reused until one minute before it expires.
		/// </summary>
		public string GetOAuth2AccessToken(string targetUser)
		{
			if (ConnectionConfig.OAuth2UseImpersonation)
				return GetOAuth2Token(targetUser).access_token;

			if (OAuth2Token != null && System.DateTime.Now < OAuth2TokenExpiryTime - System.TimeSpan.FromMinutes(1))
				return OAuth2Token.access_token;

			OAuth2Token = GetOAuth2Token(null);
			// Without expires_in the expiry is set to now, so the next call fetches a new token.
			if (OAuth2Token.expires_in != null)
				OAuth2TokenExpiryTime = System.DateTime.Now + System.TimeSpan.FromSeconds(OAuth2Token.expires_in.Value);
			else
				OAuth2TokenExpiryTime = System.DateTime.Now;
			return OAuth2Token.access_token;
		}

		global::Ramone.OAuth2.OAuth2AccessTokenResponse GetOAuth2Token(string targetUser)
		{
			// The key file is opened with the configured secret, and its RSA key signs an RS256
			// JWT assertion whose issuer is the service account and whose subject is the
			// impersonated user, or none.
			var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(ConnectionConfig.OAuth2PrivateKeyFile, ConnectionConfig.OAuth2PrivateKeyFileSecret, System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.Exportable);
			var session = global::Ramone.RamoneConfiguration.NewSession();
			global::Ramone.OAuth2.OAuth2Extensions.OAuth2_Configure(session, new global::Ramone.OAuth2.OAuth2Settings { ClientAuthenticationMethod = global::Ramone.OAuth2.OAuth2Settings.DefaultClientAuthenticationMethods.RequestBody, TokenEndpoint = new System.Uri(ConnectionConfig.OAuth2TokenEndpoint) });
			using (var rsa = System.Security.Cryptography.X509Certificates.RSACertificateExtensions.GetRSAPrivateKey(cert))
			{
				global::Ramone.Utility.JsonWebToken.AssertionArgs aa = new global::Ramone.Utility.JsonWebToken.AssertionArgs
				{
					Audience = ConnectionConfig.OAuth2TokenEndpoint,
					Issuer = ConnectionConfig.OAuth2ServiceAccountId,
					Scope = ConnectionConfig.OAuth2Scope,
					Subject = targetUser,
				};
				return global::Ramone.OAuth2.OAuth2Extensions.OAuth2_GetAccessTokenFromJWT(session, Jose.JwsAlgorithm.RS256, rsa, aa, true);
			}
		}

		public IMAPConnectionConfig ConnectionConfig { get; private set; }

		public IMAPSession(IMAPConnectionConfig connectionConfig)
		{
			if (connectionConfig.Trace)
			{
				Limilabs.Mail.Log.Enabled = true;
				System.Diagnostics.Trace.Listeners.Add(new IMAPLogTraceListener());
				System.Diagnostics.Trace.AutoFlush = true;
			}

			// EH exists before the retry settings are copied, and both session fields are still 0
			// here. So the handler's defaults of 10000 ms and 2 retries are replaced by 0 and 0
			// until a caller sets RetryDelay or RetryCount.
			ErrorMode = CMailErrorMode.Log;
			EH = new IMAPSessionEH(this);
			EH.RetryDelay = RetryDelay;
			EH.RetryCount = RetryCount;
			ConnectionConfig = connectionConfig;
		}

		public bool IsConnectionOpen()
		{
			return true;
		}

		public CMailErrorMode ErrorMode { get; set; }
		private int _retryDelay = 0;
		public int RetryDelay {
			get { return _retryDelay; }
			// Setters push the value into the handler, which is what Wrap actually reads.
			set { _retryDelay = value; EH.RetryDelay = value; }
		}

		private int _retryCount = 0;
		public int RetryCount {
			get { return _retryCount; }
			set { _retryCount = value; EH.RetryCount = value; }
		}

		public bool LogErrorsAsWarningsAfterOneError { get { return EH.LogAsWarningAfterOneError; } set { EH.LogAsWarningAfterOneError = value; } }

		System.Collections.Generic.List<System.WeakReference> openStores = new System.Collections.Generic.List<System.WeakReference>(); 
		public ICMStore GetMailbox(string mailbox, MailImportArgs mailImportArgs = null)
		{
			// Drops references to stores already collected, so the list doesn't grow with every
			// call.
			openStores.RemoveAll(wr => !wr.IsAlive);

			// On failure without the Exception mode, this returns null.
			return EH.Wrap(logger, "Failed logging into mailbox " + mailbox, () =>
			{
				var store = new IMAPStore(this, mailbox, mailImportArgs);
				store.Connect();
				openStores.Add(new System.WeakReference(store));
				return store;
			});
		}

		public void LogOff()
		{
			// Stores already collected are skipped; the list itself is left as is.
			foreach (var wr in openStores)
			{
				var store = wr.Target as IMAPStore;
				if (store != null)
					store.Dispose();
			}
		}

		public bool LoggedOn { get { return true; } }

		public void Dispose()
		{
			LogOff();
		}

		internal IMAPSessionEH EH { get; private set; }

		static readonly ILog logger = LogManager.GetLogger(typeof(IMAPSession));

		internal class IMAPSessionEH
		{
			IMAPSession Session;
			private bool ErrorsLoged = false;

			public bool LogAsWarningAfterOneError { get; set; }

            public int RetryDelay = 10000;
			public int RetryCount = 2;

            internal IMAPSessionEH(IMAPSession session)
			{
				Session = session;
				LogAsWarningAfterOneError = false;
			}

			/// <summary>
			/// With neither flag set, the error is dropped silently. In log mode the first error
			/// goes out at Error level; when LogAsWarningAfterOneError is on, every later one goes
			/// out at Warn.
			/// </summary>
			internal void Error(log4net.ILog logger, string message, System.Exception exception = null)
			{
				// Exception wins when both flags are set.
				if (Session.ErrorMode.HasFlag(CMailErrorMode.Exception))
				{
					throw new CMailUnexpectedException(message, exception);
				}
				else if (Session.ErrorMode.HasFlag(CMailErrorMode.Log))
				{
					if (LogAsWarningAfterOneError && ErrorsLoged)
                    {
						logger.Logger.Log(typeof(IMAPSessionEH), log4net.Core.Level.Warn, message, exception);
					}
					else
                    {
						logger.Logger.Log(typeof(IMAPSessionEH), log4net.Core.Level.Error, message, exception);
						ErrorsLoged = true;
					}
				}
			}

			internal void Wrap(log4net.ILog logger, string message, System.Action action)
			{
				Wrap<object>(logger, message, () =>
				{
					action();
					return null;
				});
			}

			internal T Wrap<T>(log4net.ILog logger, string message, System.Func<T> action, T @default = default(T))
			{
                int tries = 0;

                while (true)
                {
                    try
					{
						return action();
					}
					catch (System.Exception e)
					{
						if (tries >= RetryCount || !ShouldRetryException(e))
						{
							Error(logger, message, e);
							return @default;
						}
						else
						{
							logger.Warn($"{message}: Got '{e.Message}', trying again in {RetryDelay * (tries + 1)} ms.");
							System.Threading.Thread.Sleep(RetryDelay * (tries + 1));
							++tries;
                        }
					}
				}
            }

			/// <summary>
			/// Retries only for the IMAP response codes INUSE or UNAVAILABLE, taken from the first
			/// bracketed part of the server message, e.g. "NO [INUSE] busy" gives INUSE; any
			/// exception while parsing means no retry.
			/// </summary>
			private bool ShouldRetryImapException(Limilabs.Client.IMAP.ImapResponseException e)
            {
				try
				{
					var msg = e.Response.Message;
					if (msg != null)
                    {
						int open = msg.IndexOf('[');
						int close = msg.IndexOf(']');
						if (open >= 0 && close > 0)
                        {
							var reason = msg.Substring(open + 1, close - (open + 1));
							if ((reason == "INUSE") || (reason == "UNAVAILABLE"))
								return true;
                        }
                    }
					return false;
				}
				catch
                {
					return false;
                }
            }

			private bool ShouldRetryException(System.Exception e)
			{
				// IMAP responses are checked first so their own rule decides.
				if (e is Limilabs.Client.IMAP.ImapResponseException imapServerEx)
                {
					return ShouldRetryImapException(imapServerEx);
				}
				else if (e is Limilabs.Client.ServerException || e is System.Security.Authentication.AuthenticationException)
				{
					if (e is Limilabs.Client.ServerException)
					{
						var socketEx = e.InnerException as System.Net.Sockets.SocketException;
						// Server errors caused by a host-not-found socket error are not retried;
						// all other server and authentication errors are.
						if (socketEx != null && socketEx.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound)
							return false;
					}
					return true;
				}
				return false;
			}
		}
	}
}
