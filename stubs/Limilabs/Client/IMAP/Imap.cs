// A small replacement for Limilabs Mail.dll, written from the project's calls: an IMAP client handing on to MailKit's ImapClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Limilabs.Client.IMAP.Responses;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;

namespace Limilabs.Client.IMAP
{
	public class Imap : IDisposable
	{
		readonly LineLogger protocol = new LineLogger();
		readonly ImapClient client;
		IMailFolder current;

		public Imap()
		{
			client = new ImapClient(protocol);
		}

		/// <summary>The selected folder, or null before any Select.</summary>
		public FolderStatus CurrentFolder => current == null ? null : new FolderStatus(current.FullName, current.Count);

		public void Connect(string host, int port) => Call(() => client.Connect(host, port, SecureSocketOptions.None));
		public void ConnectSSL(string host, int port) => Call(() => client.Connect(host, port, SecureSocketOptions.SslOnConnect));

		public void UseBestLogin(string user, string password) => Call(() => client.Authenticate(user, password));
		public void LoginCRAM(string user, string password) => Call(() => client.Authenticate(new SaslMechanismCramMd5(user, password)));
		public void LoginPLAIN(string user, string password) => Call(() => client.Authenticate(new SaslMechanismPlain(user, password)));
		public void LoginOAUTH2(string user, string accessToken) => Call(() => client.Authenticate(new SaslMechanismOAuth2(user, accessToken)));
		public void LoginOAUTH(string xoauthKey) => Call(() => client.Authenticate(new XOAuth(xoauthKey)));

		public List<FolderInfo> GetFolders(SubFolders subFolders)
		{
			return Call(() =>
			{
				var top = client.GetFolder(client.PersonalNamespaces[0]).GetSubfolders();
				var all = new List<IMailFolder>(top);
				if (subFolders == SubFolders.One)
					foreach (var folder in top)
						all.AddRange(folder.GetSubfolders());
				return all.Select(f => new FolderInfo(f)).ToList();
			});
		}

		/// <summary>The children of the folder that reference names, given with a separator at its end ("INBOX/").</summary>
		public List<FolderInfo> GetFolders(string reference, SubFolders subFolders)
		{
			return Call(() => client.GetFolder(reference.Substring(0, reference.Length - 1)).GetSubfolders().Select(f => new FolderInfo(f)).ToList());
		}

		public void CreateFolder(string name)
		{
			Call(() =>
			{
				var root = client.GetFolder(client.PersonalNamespaces[0]);
				var split = name.LastIndexOf(root.DirectorySeparator);
				var parent = split < 0 ? root : client.GetFolder(name.Substring(0, split));
				parent.Create(name.Substring(split + 1), true);
			});
		}

		public void Select(FolderInfo folder) => Select(folder.Folder);
		public void Select(string name) => Select(Call(() => client.GetFolder(name)));

		void Select(IMailFolder folder)
		{
			Call(() => folder.Open(FolderAccess.ReadWrite));
			current = folder;
		}

		public List<long> Search(ICriterion criterion) => Call(() => current.Search(criterion.Query).Select(u => (long)u.Id).ToList());

		public byte[] GetMessageByUID(long uid)
		{
			return Call(() =>
			{
				using (var stream = new MemoryStream())
				{
					current.GetMessage(Uid(uid)).WriteTo(stream);
					return stream.ToArray();
				}
			});
		}

		/// <summary>The header block, ended by the empty line.</summary>
		public byte[] GetHeadersByUID(long uid)
		{
			return Call(() =>
			{
				using (var stream = new MemoryStream())
				{
					current.GetHeaders(Uid(uid)).WriteTo(stream);
					stream.Write(new byte[] { 13, 10 }, 0, 2);
					return stream.ToArray();
				}
			});
		}

		public void MarkMessageSeenByUID(long uid) => Call(() => current.AddFlags(Uid(uid), MessageFlags.Seen, true));
		public void MarkMessageUnseenByUID(long uid) => Call(() => current.RemoveFlags(Uid(uid), MessageFlags.Seen, true));

		public List<Flag> GetFlagsByUID(long uid)
		{
			return Call(() => Flag.From(current.Fetch(new[] { Uid(uid) }, MessageSummaryItems.Flags).Select(s => s.Flags ?? MessageFlags.None).FirstOrDefault()));
		}

		/// <summary>The UID in the destination folder, or null when the server does not tell it.</summary>
		public long? MoveByUID(long uid, FolderInfo folder) => Call(() => (long?)current.MoveTo(Uid(uid), folder.Folder)?.Id);
		public long? MoveByUID(long uid, string folderName) => Call(() => (long?)current.MoveTo(Uid(uid), client.GetFolder(folderName))?.Id);

		public void DeleteMessageByUID(long uid)
		{
			Call(() =>
			{
				current.AddFlags(Uid(uid), MessageFlags.Deleted, true);
				if ((client.Capabilities & ImapCapabilities.UidPlus) != 0)
					current.Expunge(new[] { Uid(uid) });
				else
					current.Expunge();
			});
		}

		/// <summary>Closes the selected folder (expunging deleted messages when asked) and logs out.</summary>
		public void Close(bool expunge)
		{
			Call(() =>
			{
				if (current != null && current.IsOpen)
					current.Close(expunge);
				if (client.IsConnected)
					client.Disconnect(true);
			});
		}

		public void Dispose() => client.Dispose();

		static UniqueId Uid(long uid) => new UniqueId((uint)uid);

		void Call(Action action) => Call<object>(() => { action(); return null; });

		/// <summary>Gives MailKit's errors the forms that callers tell apart: the server's NO or BAD as ImapResponseException, the rest as ServerException.</summary>
		T Call<T>(Func<T> func)
		{
			try
			{
				return func();
			}
			catch (ImapCommandException e)
			{
				throw new ImapResponseException(new ImapResponse(protocol.LastStatusText ?? e.ResponseText), e);
			}
			catch (AuthenticationException e)
			{
				throw new ImapResponseException(new ImapResponse(protocol.LastStatusText ?? e.Message), e);
			}
			catch (Exception e) when (e is IOException || e is System.Net.Sockets.SocketException || e is ProtocolException || e is SslHandshakeException)
			{
				throw new ServerException(e.Message, e);
			}
		}

		/// <summary>Keeps the text of the server's last tagged answer, and writes each line to Log while it is enabled.</summary>
		sealed class LineLogger : IProtocolLogger
		{
			public IAuthenticationSecretDetector AuthenticationSecretDetector { get; set; }
			public string LastStatusText;

			public void LogConnect(Uri uri) => Log("Connect " + uri);
			public void LogClient(byte[] buffer, int offset, int count)
			{
				LastStatusText = null;
				Log("C: " + Encoding.UTF8.GetString(buffer, offset, count).TrimEnd());
			}

			public void LogServer(byte[] buffer, int offset, int count)
			{
				var text = Encoding.UTF8.GetString(buffer, offset, count);
				Log("S: " + text.TrimEnd());
				foreach (var line in text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
				{
					var parts = line.Split(new[] { ' ' }, 3);
					if (parts.Length == 3 && parts[0] != "*" && parts[0] != "+" && (parts[1] == "NO" || parts[1] == "BAD"))
						LastStatusText = parts[2];
				}
			}

			static void Log(string message) => Limilabs.Mail.Log.WriteLine(message);

			public void Dispose()
			{
			}
		}

		/// <summary>SASL XOAUTH: the signed key is the whole first response.</summary>
		sealed class XOAuth : SaslMechanism
		{
			readonly string key;

			public XOAuth(string key)
				: base(new NetworkCredential())
			{
				this.key = key;
			}

			public override string MechanismName => "XOAUTH";
			public override bool SupportsInitialResponse => true;

			protected override byte[] Challenge(byte[] token, int startIndex, int length, CancellationToken cancellationToken)
			{
				IsAuthenticated = true;
				return Encoding.ASCII.GetBytes(key);
			}
		}
	}
}
