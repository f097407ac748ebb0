/*
 * Wraps a Limilabs Imap client for one mailbox. Connect opens a plain or SSL connection from the
 * session's connection config, logs in with the configured authentication method and caches the
 * folder list. GetInbox, EnsureFolder, GetFolderById and GetByName search that cache by
 * case-insensitive name and wrap each hit in an IMAPFolder. Add creates a folder on the server and
 * refreshes the cache. Connect has to run before the other members, because ImapSession and the
 * folder cache stay null until then.
 */
namespace PrivaVia.CMail.LimilabsProvider
{
    using Limilabs.Client.Authentication;
    using Limilabs.Client.IMAP;
    using System;
    using System.Collections.Generic;

    using System.Linq;
    using System.Web;

    internal class IMAPStore : ICMStore, IDisposable
    {
        public IMAPSession Session { get; private set; }
        public Imap ImapSession { get; private set; }
        ICMSession ICMStore.Session { get { return Session; } }
        public string MailboxAddress { get; private set; }

        /// <summary>
        /// Returns null while no folder is selected on the IMAP connection.
        /// </summary>
        public string SelectedFolder
        {
            get
            {
                return ImapSession.CurrentFolder != null ? ImapSession.CurrentFolder.Name : null;
            }
        }

        /// <summary>
        /// Folder listing taken with SubFolders.One; it is null until Connect runs, so lookups need
        /// a connected store.
        /// </summary>
        private List<FolderInfo> OneLevelDownFolders { get; set; }
        internal MailImportArgs MailImportArgs { get; set; }
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(IMAPFolders));

        public IMAPStore(IMAPSession session, string mailboxAddress, MailImportArgs mailImportArgs)
        {
            this.MailImportArgs = mailImportArgs;
            // A null argument is replaced with defaults, so GetInbox can read InboxNames without a
            // null check.
            if (this.MailImportArgs == null) this.MailImportArgs = new MailImportArgs();
            Session = session;
            MailboxAddress = mailboxAddress;
        }

        public void Connect()
        {
            ImapSession = new Imap();
            if (Session.ConnectionConfig.UseSSL)
                ImapSession.ConnectSSL(Session.ConnectionConfig.ServerAddress, (int)Session.ConnectionConfig.ServerPort);
            else
                ImapSession.Connect(Session.ConnectionConfig.ServerAddress, (int)Session.ConnectionConfig.ServerPort);

            switch (Session.ConnectionConfig.AuthenticationMethod)
            {
                case IMAPAuthenticationMethod.BestMethod:
                    ImapSession.UseBestLogin(Session.ConnectionConfig.User, Session.ConnectionConfig.Password);
                    break;

                case IMAPAuthenticationMethod.Cram:
                    ImapSession.LoginCRAM(Session.ConnectionConfig.User, Session.ConnectionConfig.Password);
                    break;

                case IMAPAuthenticationMethod.PlainText:
                    ImapSession.LoginPLAIN(Session.ConnectionConfig.User, Session.ConnectionConfig.Password);
                    break;

                case IMAPAuthenticationMethod.OAuth:
                    var url = string.Format(Session.ConnectionConfig.OAuthUrlTemplate, this.MailboxAddress, HttpUtility.UrlEncode(MailboxAddress));
                    // Builds an OAuth 1.0 request signed with HMAC-SHA1 from the consumer key and
                    // secret, and turns it into the XOAUTH string that LoginOAUTH sends.
                    var xoauthString = Limilabs.Client.Authentication.OAuth.ForUrl(url)
                        .Consumer(Session.ConnectionConfig.OAuthConsumerKey, Session.ConnectionConfig.OAuthConsumerSecret)
                        .SignatureMethod(SignatureType.HMACSHA1)
                        .Sign()
                        .GetXOAuthKey();
                    ImapSession.LoginOAUTH(xoauthString);
                    break;

                case IMAPAuthenticationMethod.OAuth2:
                    OAuth2Authenticate();
                    break;

                default:
                    throw new NotImplementedException();
            }
            // Only the top level and one level below are cached; the list is read at Connect and
            // read again after Add creates a folder.
            OneLevelDownFolders = ImapSession.GetFolders(SubFolders.One);
        }

        private void OAuth2Authenticate()
        {
            // The access token comes from the session for this mailbox address, and that same
            // address is the login user.
            ImapSession.LoginOAUTH2(this.MailboxAddress, this.Session.GetOAuth2AccessToken(this.MailboxAddress));
        }

        public ICMFolder GetInbox()
        {
            IMAPFolder folder = null;
            // Each configured inbox name is tried in order, and the first one found in the cache
            // is flagged IsInbox. If none matches, the fallback is a folder named "INBOX" with '/'
            // as its separator; it is not flagged as inbox and not checked against the server.
            foreach (var inboxName in this.MailImportArgs.InboxNames)
            {
                folder = GetByName(inboxName);
                if (folder != null)
                {
                    folder.IsInbox = true;
                    return folder;
                }
            }
            return new IMAPFolder(this, null, "INBOX", '/');
        }

        public void Dispose()
        {
            // The connection is closed before the client is disposed.
            ImapSession.Close(false);
            ImapSession.Dispose();
        }

        public ICMMail GetByStoreSearchKey(string storeSearchKey)
        {
            return null;
        }

        public CMailOutOfOffice GetOutOfOffice()
        {
            throw new NotImplementedException();
        }

        public void SetOutOfOffice(CMailOutOfOffice outOfOffice)
        {
            throw new NotImplementedException();
        }

        public ICMFolder EnsureFolder(string folderName)
        {
            // Returns an existing folder from the cache and otherwise creates one on the server,
            // so calling it twice with the same name creates the folder only once.
            ICMFolder folder = GetByName(folderName);
            if (folder == null) folder = Add(folderName);
            return folder;
        }

        private IMAPFolder GetByName(string folderName)
        {
            // The match ignores case, so "inbox" finds a server folder named "INBOX".
            FolderInfo folder = OneLevelDownFolders.FirstOrDefault(f => string.Equals(f.Name, folderName, StringComparison.InvariantCultureIgnoreCase));
            if (folder != null) return new IMAPFolder(this, null, folder);
            return null;
        }

        public ICMFolder Add(string folderName)
        {
            // The create, cache refresh and log entry run inside Session.EH.Wrap, which receives
            // the logger and a failure message naming the folder.
            return Session.EH.Wrap<IMAPFolder>(logger, "Failed creating folder " + folderName, () =>
            {
                this.ImapSession.CreateFolder(folderName);
                // Reloading the cache lets later GetByName and EnsureFolder calls see the new
                // folder.
                OneLevelDownFolders = this.ImapSession.GetFolders(SubFolders.One);
                logger.InfoFormat("Create folder: '{0}' for mailbox: '{1}'", folderName, this.MailboxAddress);
                // The new folder takes its separator character from the inbox, so it is '/' when
                // GetInbox uses its fallback.
                return new IMAPFolder(this, null, folderName, ((IMAPFolder)GetInbox()).SeparatorCharacter);
            }, null);
        }

        public ICMFolder GetFolderById(string folderId, string name)
        {
            // folderId is matched against folder names the same way GetByName matches them.
            FolderInfo folder = OneLevelDownFolders.FirstOrDefault(f => string.Equals(f.Name, folderId, StringComparison.InvariantCultureIgnoreCase));
            if (folder != null) return new IMAPFolder(this, null, folder);
            return null;
        }

        public string MoveBySessionUniqueId(string sessionUID, ICMFolder destFolder)
        {
            // sessionUID has to be a decimal number, because long.Parse throws on any other text.
            var uid = long.Parse(sessionUID);
            long? movedUid;
            var folder = ((IMAPFolder)destFolder);
            // A folder built from the server listing is passed as its FolderInfo. One built from a
            // name alone, such as the INBOX fallback or a folder from Add, is passed by its
            // FullName.
            if (folder.Folder != null)
                movedUid = this.ImapSession.MoveByUID(uid, folder.Folder);
            else
                movedUid = this.ImapSession.MoveByUID(uid, folder.FullName);
            // Returns the destination UID as text, or null when the server reports none.
            return movedUid.HasValue ? movedUid.Value.ToString() : null;
        }

        public string UniqueIdFromSessionUniqueId(string sessionUID)
        {
            return String.Format("<{0}/{1}>", this.MailboxAddress, sessionUID);
        }
    }
}
