/*
 * Adapts a Limilabs mail, either a parsed IMail or a MailBuilder, to the ICMMail interface. Reads
 * come from MailBuilder when one exists, otherwise from HeaderMail or Mail. Edits first ensure a
 * builder exists via CreateCopyIfIMail, so from then on IsDirty is true and reads and writes go
 * through that builder. Mails made by CreateFromImap carry a store, folder and UID, and mark-read,
 * move and delete act on the server by that UID. In weak-content mode only a header-only message
 * stays strongly held, while the full message, raw EML and attachment list sit behind weak
 * references and are reparsed or fetched by UID when collected.
 */
using PrivaVia.CMail;
using Limilabs.Mail.MIME;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using Limilabs.Mail.Headers;
using static PrivaVia.CMail.LimilabsProvider.LimilabsMail;
using PrivaVia.Utility;
using Limilabs.Mail.MSG;

namespace PrivaVia.CMail.LimilabsProvider
{
	internal class LimilabsMail : ICMMail
	{
		/// <summary>
		/// Holds the full parsed message, or in weak-content mode a message rebuilt from the header
		/// block only.
		/// </summary>
		Limilabs.Mail.IMail _mail;
		/// <summary>
		/// Weak handle to the full message in weak-content mode; the Mail getter reparses
		/// OriginalEml when it is empty or collected.
		/// </summary>
		WeakReference<Limilabs.Mail.IMail> weakMail;

		public Limilabs.Mail.IMail HeaderMail => _mail;
		public Limilabs.Mail.IMail Mail
		{
			get
			{
				// Outside weak-content mode _mail is the full message and is returned as is.
				if(!weakContent)
					return _mail;

				Limilabs.Mail.IMail ret = null;
				// The null-conditional with ?? false covers a weak reference that was never made,
				// as after CreateFromImap without content.
				if(weakMail?.TryGetTarget(out ret) ?? false)
					return ret;

				//no strong references, load from original eml
				ret = new Limilabs.Mail.MailBuilder().CreateFromEml(OriginalEml);
				weakMail = new WeakReference<Limilabs.Mail.IMail>(ret);
				return ret;
			}
		}

		AddressesClass to, cc, bcc, replyTo;
		SingleAddressWrapper sender;
		MultiToSingleAddressWrapper sentOnBehalfOf;

		/// <summary>
		/// Null until the first edit; once set it replaces the parsed mail as the source for reads,
		/// and IsDirty turns true.
		/// </summary>
		public Limilabs.Mail.MailBuilder MailBuilder
		{
			get;
			private set;
		}
		/// <summary>
		/// IMAP UID in the current Folder; when null, MarkRead does nothing, UnRead and Delete give
		/// false and Move throws.
		/// </summary>
		public long? ImapUid
		{
			get;
			private set;
		}

		/// <summary>
		/// Set by CreateFromImap without content or by SetWeakContent and not cleared anywhere in
		/// this class; switches Mail, OriginalEml and Attachments to weak-reference lookups.
		/// </summary>
		bool weakContent;
		byte[] _originalEml;
		WeakReference<byte[]> weakOriginalEml;

		public byte[] OriginalEml
		{
			get
			{
				// Outside weak-content mode this is the eml handed to CreateFromImap, or null for
				// mails built from an IMail or MailBuilder.
				if (!weakContent)
					return _originalEml;

				//already have original eml
				byte[] ret = null;
				if (weakOriginalEml?.TryGetTarget(out ret) ?? false)
					return ret;

				//force imap folder to select
				((IMAPFolder)Folder).SelectAndGetStatus();

				// IMAP UIDs are only meaningful in the selected folder, hence the select above;
				// the bytes are held weakly, so after collection they are fetched again.
				ret = Store.ImapSession.GetMessageByUID(ImapUid.Value);
				weakOriginalEml = new WeakReference<byte[]>(ret);

				return ret;
			}
		}

		/// <summary>
		/// SHA-1 of the rendered message, computed once by MailUniqueId for mails without a
		/// Message-ID and reused afterwards.
		/// </summary>
		String cachedSha1 = null;

		/// <summary>
		/// Keys compare case-insensitively, so Content-Type and content-type are one entry.
		/// </summary>
		private Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

		public LimilabsMail(Limilabs.Mail.IMail mail)
		{
			_mail = mail;
			Initialize();
		}
		public LimilabsMail(Limilabs.Mail.MailBuilder mb)
		{
			MailBuilder = mb;
			_mail = MailBuilder.Create();
			Initialize();
		}
		void Initialize()
		{
			// Headers are captured once here, from HeaderMail as it is at construction.
			LoadHeaders();

			//instantiate address wrappers
			//want delegates because header mail can be replaced with a new one if IMail
			replyTo = new AddressesClass(this, () => MailBuilder != null ? MailBuilder.ReplyTo : HeaderMail.ReplyTo);
			to = new AddressesClass(this, () => MailBuilder != null ? MailBuilder.To : HeaderMail.To);
			cc = new AddressesClass(this, () => MailBuilder != null ? MailBuilder.Cc : HeaderMail.Cc);
			bcc = new AddressesClass(this, () => MailBuilder != null ? MailBuilder.Bcc : HeaderMail.Bcc);
			// Setting the sender first converts the parsed mail into a builder, then writes the
			// builder's Sender.
			sender = new SingleAddressWrapper(GetSender, mb =>
			{
				CreateCopyIfIMail();
				MailBuilder.Sender = mb;
			});
			sentOnBehalfOf = new MultiToSingleAddressWrapper(this, () => MailBuilder != null ? MailBuilder.From : HeaderMail.From);
		}

		MailBox GetSender()
		{
			// With a builder and no explicit sender, the first From address stands in. With no
			// From entries there is no sender.
			return MailBuilder != null ? 
				MailBuilder.Sender ?? MailBuilder.From?.FirstOrDefault() :
					HeaderMail.Sender;
		}
		/// <summary>
		/// One mailbox inside an address-list header, remembering the list that holds it and the
		/// chain of groups above it, so edits can find and replace that entry.
		/// </summary>
		class MailBoxWrapper : ICMAddress
		{
			Func<IList<MailAddress>> getAddressList;
			/// <summary>
			/// True when made before any builder existed, meaning container points into the parsed
			/// mail's list rather than the builder's.
			/// </summary>
			bool isFromIMail;
			/// <summary>
			/// Groups from the top-level list down to container; empty for a mailbox at top level.
			/// </summary>
			MailGroup[] path;
			IList<MailAddress> container;
			LimilabsMail owner;
			public MailBox Address
			{
				get;
				private set;
			}
			public MailBoxWrapper(LimilabsMail owner, Func<IList<MailAddress>> getAddressList, bool isFromIMail, MailGroup[] path, IList<MailAddress> container, MailBox address)
			{
				this.getAddressList = getAddressList;
				this.isFromIMail = isFromIMail;
				this.path = path;
				this.container = container;
				this.owner = owner;
				Address = address;
			}
			public string SMTPAddress
			{
				get
				{
					return Address.Address;
				}
				set
				{
					// Setting the same value is a no-op and keeps the entry in place; a real
					// change goes through Replace.
					if (value == Address.Address)
						return;
					Replace(value, Address.Name);
				}
			}
			public string Name
			{
				get
				{
					return Address.Name;
				}
				set
				{
					if (value == Address.Name)
						return;
					Replace(Address.Address, value);
				}
			}
			static IEnumerable<MailBox> GetMailBoxes(IList<MailAddress> addresses)
			{
				foreach (var ma in addresses)
				{
					foreach (var mbox in ma.GetMailboxes())
						yield return mbox;
				}
			}
			public bool Remove()
			{
				// The parsed mail's list is not edited: a builder copy is made and the same list
				// is located inside it by the group path.
				if(isFromIMail)
				{
					owner.CreateCopyIfIMail();
					container = GetContainer();
					isFromIMail = false;
				}


				if (container != null)
				{
					// Only the first entry with equal name and address is removed, so of two
					// identical mailboxes the earlier one goes.
					var ind = GetIndex();
					if (ind >= 0)
						container.RemoveAt(ind);
					return ind >= 0;
				}
				else
					return false;
			}
			/// <summary>
			/// Only plain MailBox entries are compared, by name and address; groups are passed over
			/// and -1 means not found.
			/// </summary>
			int GetIndex()
			{
				for (int i = 0; i < container.Count; ++i)
				{
					var tmp = container[i] as MailBox;
					if (tmp != null && tmp.Name == Address.Name && tmp.Address == Address.Address)
						return i;
				}

				return -1;
			}

			/// <summary>
			/// Works as remove-then-append, so an edited mailbox moves to the end of its list: To
			/// [a, b] after renaming a becomes [b, a'].
			/// </summary>
			private void Replace(string address, string name)
			{
				Remove();

				// Falls back to the header's top-level list when no container is known.
				if(container == null)
					container = getAddressList();

				Address = new MailBox(address, name);
				container.Add(Address);
			}
			private IList<MailAddress> GetContainer()
			{
				// Walks the group path from the builder's top-level list, matching each group by
				// its rendered text rather than by reference.
				var crnt = getAddressList();
				foreach (var mgOrg in path)
				{
					var sel = crnt.OfType<Limilabs.Mail.Headers.MailGroup>().
						First(mg => mg.Render() == mgOrg.Render());
					if (sel == null)
						return null;
					crnt = sel.Addresses;
				}

				return crnt;
			}
			public void Dispose()
			{

			}
		}

		/// <summary>
		/// Turns the current full message into a builder on the first edit; later calls do nothing.
		/// In weak-content mode reading Mail may reparse or fetch the message.
		/// </summary>
		void CreateCopyIfIMail()
		{
			if (MailBuilder == null)
			{
				MailBuilder = this.Mail.ToBuilder();
			}
		}

		/// <summary>
		/// Exposes one address-list header as ICMAddress wrappers, including mailboxes nested
		/// inside groups.
		/// </summary>
		class AddressesClass : ICMAddresses
		{
			Func<IList<MailAddress>> getAddressList;
			LimilabsMail owner;
			public AddressesClass(LimilabsMail owner, Func<IList<MailAddress>> getAddressList)
			{
				this.owner = owner;
				this.getAddressList = getAddressList;
			}
			public ICMAddress Add(string smtpAddress, string name = null)
			{
				// The copy must come first so getAddressList returns the builder's list, not the
				// parsed mail's.
				owner.CreateCopyIfIMail();
				var mbox = new MailBox(smtpAddress, name);
				var addrList = getAddressList();
				addrList.Add(mbox);
				return new MailBoxWrapper(owner, getAddressList, false, new MailGroup[0], addrList, mbox);
			}
			public bool Remove(ICMAddress address)
			{
				// Only wrappers made by this class can be removed; any other ICMAddress gives
				// false.
				if (!(address is MailBoxWrapper))
					return false;

				return ((MailBoxWrapper)address).Remove();
			}

			/// <summary>
			/// Depth-first walk: each group extends the path by one level, so a mailbox in
			/// top-level group G is yielded with path [G].
			/// </summary>
			public IEnumerable<ICMAddress> Iterator(MailGroup[] path, IList<MailAddress> container)
			{
				foreach (var ma in container)
				{
					if (ma is MailGroup)
					{
						var mg = (MailGroup)ma;
						var newPath = new MailGroup[path.Length + 1];
						Array.Copy(path, newPath, path.Length);
						newPath[path.Length] = mg;
						foreach (var cmAddr in Iterator(newPath, mg.Addresses))
							yield return cmAddr;
					}
					else
					{
						foreach (var mbox in ma.GetMailboxes())
						{
							// Whether a builder exists is read as each wrapper is made, so
							// wrappers from before the first edit still refer to the parsed mail.
							yield return new MailBoxWrapper(owner, getAddressList, owner.MailBuilder == null, path, container, mbox);
						}
					}
				}
			}

			public IEnumerable<ICMAddress> GetEnumerable()
			{
				return Iterator(new MailGroup[0], getAddressList());
			}
			public IEnumerator<ICMAddress> GetEnumerator()
			{
				return GetEnumerable().GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerable().GetEnumerator();
			}

			public void Dispose()
			{

			}
		}
		/// <summary>
		/// Wraps the single Sender mailbox through a getter and setter; changing one part writes a
		/// new MailBox that keeps the other part.
		/// </summary>
		class SingleAddressWrapper : ICMAddress
		{
			Func<MailBox> get;
			Action<MailBox> set;

			public SingleAddressWrapper(Func<MailBox> get, Action<MailBox> set)
			{
				this.get = get;
				this.set = set;
			}

			public string SMTPAddress
			{
				get
				{
					return get()?.Address;
				}
				set
				{
					set(new MailBox(value, Name));
				}
			}

			public string Name 
			{
				get
				{
					return get()?.Name;
				}
				set
				{
					set(new MailBox(SMTPAddress, value));
				}
			}

			public void Dispose()
			{
				
			}
		}

		/// <summary>
		/// Presents the From list as one address: reads use its first entry and give null for an
		/// empty list.
		/// </summary>
		class MultiToSingleAddressWrapper : ICMAddress
		{
			LimilabsMail owner;
			Func<IList<MailBox>> get;

			public MultiToSingleAddressWrapper(LimilabsMail owner, Func<IList<MailBox>> get)
			{
				this.owner = owner;
				this.get = get;
			}

			public string SMTPAddress
			{
				get
				{
					var list = get();
					return list.Count > 0 ? list[0].Address : null;
				}
				set
				{
					owner.CreateCopyIfIMail();
					var list = get();
					// Name is read before Clear, since clearing would lose it; From [a, b] then
					// becomes one entry with the new address and a's name.
					var name = Name;
					list.Clear();
					list.Add(new MailBox(value, name));
				}
			}

			public string Name
			{
				get
				{
					var list = get();
					return list.Count > 0 ? list[0].Name : null;
				}
				set
				{
					owner.CreateCopyIfIMail();
					var list = get();
					// Same pattern as the address setter: every From entry after the first is
					// dropped.
					var address = SMTPAddress;
					list.Clear();
					list.Add(new MailBox(address, value));
				}
			}

			public void Dispose()
			{
				
			}
		}

		class AttachmentsClass : ICMAttachments
		{
			List<LimilabsAttachment> attachments;
			public AttachmentsClass(List<LimilabsAttachment> attachments)
			{
				this.attachments = attachments;
			}
			public IEnumerator<ICMAttachment> GetEnumerator()
			{
				return attachments.GetEnumerator();
			}
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return attachments.GetEnumerator();
			}

			public void Dispose()
			{
				
			}

			public void LoadAllAttachments()
			{
				
			}
		}
		private AttachmentsClass attachmentsCls = null;
		private WeakReference<AttachmentsClass> weakAttachments = null;
		/// <summary>
		/// Builds the list from the full message, which in weak-content mode can mean a parse or a
		/// server fetch.
		/// </summary>
		private AttachmentsClass LoadAttachments()
		{
			if (Mail == null)
				_mail = MailBuilder.Create();

			var attachments = new List<LimilabsAttachment>();
			foreach (var att in Mail.Attachments)
			{
				// Parts with no data are left out.
				if (att.Data.Length == 0)
				{
					continue;
				}


				// Unnamed text/html or text/plain parts are skipped; with a file name they count
				// as attachments.
				if ((att.ContentType == ContentType.TextHtml || att.ContentType == ContentType.TextPlain) &&
						att.FileName == null)
				{
					continue;
				}

				attachments.Add(new LimilabsAttachment(att, this));
			}

			var ret = new AttachmentsClass(attachments);
			// In weak-content mode the list is held weakly so it can be rebuilt; otherwise it is
			// cached for the Attachments getter.
			if (weakContent)
				weakAttachments = new WeakReference<AttachmentsClass>(ret);
			else
				attachmentsCls = new AttachmentsClass(attachments);

			return ret;
		}
		public bool IsSigned
		{
			get
			{
				return Mail?.IsSigned ?? false;
			}
		}

		/// <summary>
		/// Reads lines until the first empty line or end of stream and rejoins them with CRLF,
		/// giving the header block without the blank separator; Latin-1 maps each byte to one char,
		/// so re-encoding with Latin-1 restores the bytes.
		/// </summary>
		static string GetHeaderPartFromEml(Stream stream)
		{
			using (var sr = new StreamReader(stream, Encoding.GetEncoding("latin1")))
			{
				var headerEml = new StringBuilder();
				while (true)
				{
					var line = sr.ReadLine();
					if (string.IsNullOrEmpty(line))
					{
						break;
					}

					headerEml.Append(line);
					headerEml.Append("\r\n");
				}

				return headerEml.ToString();
			}
		}
		public string TransportMessageHeaders
		{
			get
			{
				using (var stream = new MemoryStream())
				{
					// Renders a whole message and cuts out its headers; with a builder the headers
					// reflect pending edits.
					if (this.MailBuilder == null && OriginalEml != null)
					{
						var mail = new Limilabs.Mail.MailBuilder().CreateFromEml(OriginalEml);
						mail.Render(stream);
					}
					else if (this.MailBuilder != null)
						MailBuilder.Create().Render(stream);
					else
						Mail.Render(stream);

					stream.Position = 0;
					return GetHeaderPartFromEml(stream);
				}
			}
		}


		/// <summary>
		/// Without a UID there is nothing on the server to flag, so the call returns quietly.
		/// </summary>
		public void MarkRead(bool isRead, bool suppressReceipt = false)
		{
			if (!ImapUid.HasValue)
				return;

			if (isRead)
				Store.ImapSession.MarkMessageSeenByUID(ImapUid.Value);
			else
				Store.ImapSession.MarkMessageUnseenByUID(ImapUid.Value);
		}

		public bool UnRead
		{
			get
			{
				if (!ImapUid.HasValue)
					return false;

				// Asks the server for flags on every read; the mail counts as unread when the Seen
				// flag is absent.
				return !Store.ImapSession.GetFlagsByUID(ImapUid.Value).Contains(Limilabs.Client.IMAP.Flag.Seen);
			}
		}

		public bool IsDirty => MailBuilder != null;

		public void Save()
		{
			if (Mail != null && !IsDirty)
				return;

			throw new NotImplementedException();
		}

		public ICMMail Move(ICMFolder dstFolder)
		{
			if (!ImapUid.HasValue)
				throw new InvalidOperationException("Mail does not belong to an IMAP mailbox");

			// A server-side move needs the destination to be a folder of this same IMAP store.
			if (!(dstFolder is IMAPFolder) || ((IMAPFolder)dstFolder).Store != Store)
				throw new ArgumentException("Destination folder must belong to same store as mail", "dstFolder");

			var destFlr = ((IMAPFolder)dstFolder);
			long? destUid;
			// Uses the library folder object when the destination has one, otherwise its full
			// name.
			if (destFlr.Folder != null)
				destUid = Store.ImapSession.MoveByUID(ImapUid.Value, destFlr.Folder);
			else
				destUid = Store.ImapSession.MoveByUID(ImapUid.Value, destFlr.FullName);

			// When the server reports no new UID, folder and UID stay unchanged and null is
			// returned.
			if (!destUid.HasValue)
				return null;

			// On success the same object is updated in place to point at the message in the
			// destination folder.
			Folder = dstFolder;
			ImapUid = destUid;

			return this;

		}

		public bool InternalCanSaveAsFormat(string format)
		{
			var pf = format.ToLowerInvariant();
			// Matching is case-insensitive, so .EML and MESSAGE/RFC822 also pass.
			if (pf == ".eml" || pf == "message/rfc822")
			{
				return true;
			}
			return false;
		}

		public bool InternalSaveAsFormat(string filePath, string format)
		{
			if (!InternalCanSaveAsFormat(format))
				return false;

			// Raw bytes, when available, are written unchanged; in weak-content mode reading them
			// can fetch from the server.
			if (OriginalEml != null)
			{
				String enc = null;
				Encoding encoding = null;
				headers.TryGetValue("content-transfer-encoding", out enc);
				if (enc != null && (enc.Equals("8BIT", StringComparison.InvariantCultureIgnoreCase) || enc.Equals("BINARY", StringComparison.InvariantCultureIgnoreCase)))
				{
					String t;
					headers.TryGetValue("content-type", out t);
					// Get the charset
					var ind = t.LastIndexOf("charset=", StringComparison.InvariantCultureIgnoreCase);
					string tmp = null;
					if (ind != -1)
						tmp = t.Substring(ind + 8);

					try
					{
						if (tmp != null)
							encoding = Encoding.GetEncoding(tmp);
					}
					catch (Exception)
					{
					}
				}
				File.WriteAllBytes(filePath, OriginalEml);
			}
			else
			{
				// Without raw bytes, a pending builder is rendered so edits are saved, otherwise
				// the parsed mail.
				var mm = MailBuilder != null ? MailBuilder.Create() : Mail;
				mm.Save(filePath);
			}


			return true;
		}

		public ICMFolder Folder
		{
			get;
			private set;
		}

		public void Dispose()
		{
		}

		public string StoreSearchKey
		{
			get
			{
				return null;
			}
		}

		public bool Delete()
		{
			if (!ImapUid.HasValue)
				return false;

			//Deletes message from current folder

			Store.ImapSession.DeleteMessageByUID(ImapUid.Value);
			return true;
		}

		public string BestFileFormat
		{
			get
			{
				return "message/rfc822";
			}
		}

		public string BestFileFormatExtension
		{
			get
			{
				return ".eml";
			}
		}

		internal static LimilabsMail Create(Limilabs.Mail.MailBuilder mb)
		{
			if (mb == null)
				return null;

			return new LimilabsMail(mb);
		}
		internal static LimilabsMail Create(Limilabs.Mail.IMail iMail)
		{
			if (iMail == null)
				return null;

			return new LimilabsMail(iMail);
		}
		/// <summary>
		/// Attaches store, folder and UID to a parsed IMAP message; with hasContent the eml is kept
		/// strongly, otherwise weak-content mode starts with nothing cached, so the first
		/// OriginalEml read fetches it.
		/// </summary>
		internal static ICMMail CreateFromImap(IMAPFolder folder, Limilabs.Mail.IMail imail, byte[] eml, long uid, bool hasContent)
		{
			var ret = LimilabsMail.Create(imail);
			ret.Store = folder.Store;
			ret.Folder = folder;
			ret.ImapUid = uid;
			ret.ListUniqueId = folder.Store.UniqueIdFromSessionUniqueId(uid.ToString());
			if (hasContent)
				ret._originalEml = eml;
			else
				ret.weakContent = true;

			CMailMail.SetMailBody(ret, imail);

			return ret;
		}
		/// <summary>
		/// Switches a loaded, unedited mail to weak-content mode so its body and raw bytes can be
		/// collected; edited mails and mails already in that mode are left alone.
		/// </summary>
		internal void SetWeakContent()
		{
			if (IsDirty || weakContent)
				return;

			if(_mail != null)
			{
				//make copy of only the header part of mail
				string headerEml;
				if (_originalEml != null)
					headerEml = GetHeaderPartFromEml(new MemoryStream(_originalEml));
				else
					headerEml = TransportMessageHeaders;

				var headerBytes = Encoding.GetEncoding("latin1").GetBytes(headerEml);


				//hold strong reference to mail as long as the original eml remains intact
				weakMail = new WeakReference<Limilabs.Mail.IMail>(_mail);
				//re-create mail that holds header part of eml as its eml
				_mail = new Limilabs.Mail.MailBuilder().CreateFromEml(headerBytes);
			}
			// The raw bytes move to a weak reference; OriginalEml fetches them by UID once
			// collected.
			if(_originalEml != null)
			{
				weakOriginalEml = new WeakReference<byte[]>(_originalEml);
				_originalEml = null;
			}
			weakContent = true;
		}

		public IMAPStore Store
		{
			get;
			private set;
		}

		ICMStore ICMMail.Store
		{
			get
			{
				return Store;
			}
		}

		/// <summary>
		/// Clears and refills from HeaderMail; ContainsKey guards against names differing only in
		/// case, keeping the first.
		/// </summary>
		void LoadHeaders()
		{
			headers.Clear();
			foreach (var v in HeaderMail.Headers.AllKeys)
			{
				if (!headers.ContainsKey(v))
					headers.Add(v, HeaderMail.Headers[v]);
			}
		}
		public CMailMessageId[] MessageIds
		{
			get
			{
				var msgId = MailBuilder != null ? MailBuilder.MessageID : HeaderMail.MessageID;
				// The library's Message-ID is wrapped in angle brackets, so abc becomes <abc>; a
				// blank one gives null.
				var msgIdNorm = string.IsNullOrWhiteSpace(msgId) ? null : "<" + msgId + ">";

				return CMailUtils.GetMessageIdsHelper(headers, msgIdNorm, null, null).ToArray();
			}
		}

		public CMailMessageId[] ParentMessageIds
		{
			get
			{
				var reply = MailBuilder != null ? MailBuilder.InReplyTo : HeaderMail.InReplyTo;
				var reply2 = !string.IsNullOrWhiteSpace(reply) ? "<" + reply + ">" : null;
				// Each reference is bracketed and they are joined by spaces: [a, b] becomes <a>
				// <b>.
				var refs = string.Join(" ", (MailBuilder != null ? MailBuilder.References : HeaderMail.References).Select(r => "<" + r + ">"));

				return CMailUtils.GetParentMessageIdsHelper(headers, reply2, refs, null, null).ToArray();
			}
		}

		public CMailMessageId[][] ConversationPaths
		{
			get
			{
				var reply = MailBuilder != null ? MailBuilder.InReplyTo : HeaderMail.InReplyTo;
				var reply2 = !string.IsNullOrWhiteSpace(reply) ? "<" + reply + ">" : null;
				IList<string> refList = (IList<string>)(MailBuilder != null ? MailBuilder.References : HeaderMail.References);

				var refs = string.Join(" ", refList.Select(r => "<" + r + ">"));

				return CMailUtils.GetConversationPathsHelper(headers, reply2, refs, null, null).ToArray();
			}
		}

		public string MailUniqueId
		{
			get
			{
				var msgId = MailBuilder != null ? MailBuilder.MessageID : HeaderMail.MessageID;
				// With a store the id is MailboxAddress/FolderID/UID/suffix, the suffix being the
				// bracketed Message-ID or else the SHA-1; UID 42 and Message-ID abc end in
				// /42/<abc>. Without a store it is the bracketed Message-ID or null.
				if (Store != null)
				{
					var msgIdNorm = string.IsNullOrWhiteSpace(msgId) ? null : "<" + msgId + ">";
					if (msgIdNorm == null)
					{
						if (cachedSha1 == null)
						{
							// Rendering needs the full message, which in weak-content mode may be
							// fetched from the server.
							cachedSha1 = Utility.SHA1.CalculateSHA1String(this.Mail.RenderEml());
						}

						return $"{Store.MailboxAddress}/{Folder.ID}/{ImapUid}/{cachedSha1}";
					}

					return $"{Store.MailboxAddress}/{Folder.ID}/{ImapUid}/{msgIdNorm}";
				}
				else
					return string.IsNullOrWhiteSpace(msgId) ? null : "<" + msgId + ">";
			}
		}

		public string ListUniqueId
		{
			get;
			set;
		}

		public string SessionUniqueId => ImapUid?.ToString();

		public string MailTypeId => HeaderMail.XTnef2MimeMessageClass;

		/// <summary>
		/// Edited mails use the builder's date when set; otherwise SentOn and ReceivedTime both
		/// come from the same Date header.
		/// </summary>
		public DateTime? SentOn => MailBuilder?.Date ?? HeaderMail.Date;
		public DateTime? ReceivedTime => HeaderMail?.Date;

		public ICMAddresses To => to;

		public ICMAddresses Cc => cc;

		public ICMAddresses Bcc
		{
			get
			{
				return bcc;
			}
		}

		public ICMAddresses ReplyTo => replyTo;

		public ICMAddress Sender => sender;

		public ICMAddress SentOnBehalfOf => sentOnBehalfOf;

		public string Subject
		{
			get 
			{
				return MailBuilder?.Subject ?? HeaderMail.Subject;
			}
			set
			{
				CreateCopyIfIMail();
				MailBuilder.Subject = value;
			}
		}

		public string PlainTextBody 
		{
			get
			{
				return MailBuilder != null ? MailBuilder.Text : Mail.GetBodyAsText();
			}
			set
			{
				CreateCopyIfIMail();
				MailBuilder.Text = value;
			}
		}

		public string HtmlBody
		{
			get
			{
				return MailBuilder != null ? MailBuilder.Html : Mail.Html;
			}
			set
			{
				CreateCopyIfIMail();
				MailBuilder.Html = value;
			}
		}

		public bool IsHtml
		{
			get
			{
				return MailBuilder != null ? !string.IsNullOrEmpty(MailBuilder.Html) : Mail.IsHtml;
			}
			set
			{
				CreateCopyIfIMail();
				// Turning HTML on with no HTML body generates one from the current content;
				// turning it off empties the HTML so the getter reports false.
				if (value && string.IsNullOrEmpty(MailBuilder.Html))
					MailBuilder.Html = MailBuilder.Create().GetBodyAsHtml();
				else if (!value && !string.IsNullOrEmpty(MailBuilder.Html))
					MailBuilder.Html = "";
			}
		}

		public ICMAttachments Attachments
		{
			get
			{
				//only use assigned attachments if not retrieving data from imap server
				//if content is read, assume that attachments are either already loaded or
				//synchronized with the content
				if (!weakContent && attachmentsCls != null)
					return attachmentsCls;

				//otherwise try to load from weak ref
				AttachmentsClass cls = null;
				if (weakContent && (weakAttachments?.TryGetTarget(out cls) ?? false))
					return cls;

				//if still nothing we need to reload from content
				return LoadAttachments();
			}
		}
	}
}
