/*
 * Each live test writes a Dovecot configuration into a fresh temporary folder, starts the server
 * on a free local port, and works through the CMail IMAP provider. In finally, it stops the server
 * and deletes both the folder and its mail folder. StartMailServer must run first, since the logon
 * and StopMailServer use the config path, port and folder it returns. The last test only parses an
 * endpoint string and starts no server.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using PrivaVia.CMail;
using PrivaVia.CMail.LimilabsProvider;
using Xunit;

namespace PrivaVia.Tests.Mail
{
    /// <summary>
    /// Reads a mailbox from a Dovecot IMAP server (Debian's dovecot-imapd, which .ci/run installs)
    /// that the test starts on 127.0.0.1 with its own settings and a mail put in with doveadm, and stops again.
    /// </summary>
    public class ImapTests
    {
        static void Run(string program, string args, string input = "")
        {
            // Shell execution is turned off because .NET requires that for redirected input.
            using (var process = Process.Start(new ProcessStartInfo(program, args) { UseShellExecute = false, RedirectStandardInput = true }))
            {
                process.StandardInput.Write(input);
                // Closing standard input tells the program its input has ended, before the wait
                // begins.
                process.StandardInput.Close();
                process.WaitForExit();
            }
        }

        /// <summary>Starts the server on a free port with its own settings; gives its settings file, port and folder.</summary>
        static string StartMailServer(out int port, out string dir)
        {
            // Binding to port 0 lets the system pick a free port. The listener is then stopped so
            // the server can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Dovecot runs neither its login nor its mail processes as root.
            bool root = Environment.UserName == "root";
            string user = root ? "dovecot" : Environment.UserName;
            dir = Path.Combine(Path.GetTempPath(), "imap-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var config = Path.Combine(dir, "dovecot.conf");
            // A static passdb accepts the password 'secret' for any user. Mail goes into a maildir
            // per user in a sibling '-mail' folder outside dir, which StopMailServer therefore
            // deletes separately.
            File.WriteAllText(config, $@"protocols = imap
listen = 127.0.0.1
base_dir = {dir}/run
state_dir = {dir}/run
log_path = {dir}/log
ssl = no
disable_plaintext_auth = no
default_login_user = {(root ? "dovenull" : user)}
default_internal_user = {user}
default_internal_group = {user}
first_valid_uid = 1
mail_location = maildir:{dir}-mail/%u
passdb {{
  driver = static
  args = password=secret
}}
userdb {{
  driver = static
  args = uid={user} gid={user} home={dir}-mail/%u
}}
service imap-login {{
  inet_listener imap {{
    port = {port}
  }}
}}
");
            Run("dovecot", $"-c {config}");
            return config;
        }

        static void StopMailServer(string config, string dir)
        {
            // The stop command uses the same config, so it reaches this instance's base_dir.
            Run("dovecot", $"-c {config} stop");
            Directory.Delete(dir, true);
            Directory.Delete(dir + "-mail", true);
        }

        [Fact]
        public void A_mailbox_is_read_over_imap_into_the_mail_model()
        {
            var config = StartMailServer(out int port, out string dir);
            try
            {
                // doveadm save stores the message read from standard input in the user's mailbox.
                // Its subject is a UTF-8 encoded word that the provider has to decode.
                Run("doveadm", $"-c {config} save -u bo",
                    "From: Anne Ager <anne@example.org>\r\nTo: bo@example.org\r\nSubject: =?UTF-8?B?TcO4ZGUgb20gw6ZibGVy?=\r\n\r\nSe bilaget.\r\n");
                // The provider is registered under the name IMAP so that the next line can fetch
                // it by that name.
                CMailProviders.RegisterTransportProvider("IMAP", new IMAPProvider());

                using (var session = CMailProviders.GetTransportProvider("IMAP").LogOn("bo", "secret", "127.0.0.1:" + port))
                using (var store = session.GetMailbox("bo@example.org"))
                {
                    var inbox = store.GetInbox();
                    Assert.Equal(1, inbox.Mails.Count);
                    // IsMailFailed answers false for every mail, so none is skipped as failed.
                    var mail = Assert.Single(inbox.Mails.GetItems(new SearchArgs { Count = 10, IsMailFailed = (id, uid, subject, mailbox) => false }));
                    Assert.Equal("Møde om æbler", mail.Subject);
                    Assert.Equal("Se bilaget.", mail.PlainTextBody.Trim());
                    // The unique id combines the mailbox address with 1, the number of the only
                    // message.
                    Assert.Equal("<bo@example.org/1>", mail.ListUniqueId);
                }
            }
            finally
            {
                StopMailServer(config, dir);
            }
        }

        [Fact]
        public void A_folder_made_in_a_session_is_found_again_in_that_session()
        {
            var config = StartMailServer(out int port, out string dir);
            try
            {
                using (var session = new IMAPProvider().LogOn("bo", "secret", "127.0.0.1:" + port))
                using (var store = session.GetMailbox("bo@example.org"))
                {
                    // EnsureFolder creates the folder, and a lookup by its id and name then finds
                    // it within the same open session.
                    Assert.NotNull(store.EnsureFolder("Arkiv"));
                    Assert.Equal("Arkiv", store.GetFolderById("Arkiv", "Arkiv")?.Name);
                }
            }
            finally
            {
                StopMailServer(config, dir);
            }
        }

        [Fact]
        public void An_endpoint_that_ends_in_trace_names_its_host_and_port()
        {
            // No server runs for this test, yet LogOn is expected to return a session for this
            // endpoint. The trailing word trace is split off from the host and port.
            var session = (IMAPSession)new IMAPProvider().LogOn("bo", "secret", "imap.example.org:1143 trace");

            Assert.Equal("imap.example.org", session.ConnectionConfig.ServerAddress);
            Assert.Equal(1143, session.ConnectionConfig.ServerPort);
            Assert.True(session.ConnectionConfig.Trace);
        }
    }
}
