/*
 * Keeps a detached, serializable snapshot of a mail message that can be read as header metadata
 * and passed around as an ICMMail. The copy constructor pulls recipients, sender, subject, dates,
 * HTML body and attachment file names from a live mail and stores recipients as single
 * name-and-address strings. The body is held either as text or as zipped bytes; the compress
 * methods switch between the two, and the ICMMail body accessors unzip on demand. Through ICMMail,
 * recipient lists are exposed via wrapper classes that edit the underlying string lists in place.
 * Store-related members return null, false or do nothing, since the snapshot is bound to no mail
 * store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using log4net;
using PrivaVia.CMail;
using PrivaVia.StringUtility;
using PrivaVia.Zip;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    [Serializable]
    public class SimpleEmail : IHtmlMailHeaderMetadata, ICMMail
    {
        /// <summary>
        /// Holds attachment file names only; ICMMail.Attachments ignores it and returns an empty
        /// set.
        /// </summary>
        private List<string> _attachments = new List<string>();

        private List<string> _to;
        private List<string> _cc;
        private List<string> _bcc;
        private List<string> _replyTo;
        private string _from;
        private string _fromName;
        private string _sentOnBehalfOfEmailAddress;
        private string _sentOnBehalfOfName;
        private string _subject;
        private string _transportMessageHeaders;

        private DateTime? _date;
        private DateTime? _recievedDate;
        private string _bodyText;
        private bool _isHtml;
        private byte[] _zippedBodyText;
        /// <summary>
        /// When true the body lives in _zippedBodyText and _bodyText has been cleared.
        /// </summary>
        bool _isZipped = false;
        private static readonly ILog logger = LogManager.GetLogger(typeof(SimpleEmail));
        /// <summary>
        /// The same format is used to build recipient strings and to find them again in
        /// AddressesClass.Remove, so an entry only matches if it was produced with this format.
        /// </summary>
        private const string nameAddressFormat = "{1} ({0})";

		new private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        private CMailMessageId[] _messageIds;
        public CMailMessageId[] MessageIds
        {
            // Without an explicitly set value, the ids are parsed from the transport headers again
            // on every read and a new array is returned each time.
            get => _messageIds ?? CMailUtils.GetMessageIdsHelper(_transportMessageHeaders).ToArray();
            set => _messageIds = value;
        }

        private CMailMessageId[] _parentMessageIds;
        public CMailMessageId[] ParentMessageIds
        {
            get => _parentMessageIds ?? CMailUtils.GetParentMessageIdsHelper(_transportMessageHeaders).ToArray();
            set => _parentMessageIds = value;
        }

        private CMailMessageId[][] _conversationPaths;
        public CMailMessageId[][] ConversationPaths
        {
            get => _conversationPaths ?? CMailUtils.GetConversationPathsHelper(_transportMessageHeaders).ToArray();
            set => _conversationPaths = value;
        }
		public SimpleEmail()
		{
		}

        /// <summary>
        /// The sender, SentOnBehalfOf, the attachment collection and each attachment are disposed
        /// right after use, so only plain strings are kept from them. Missing sent or received
        /// times fall back to the current local time, and the body is always taken as HTML.
        /// Addresses have surrounding single quotes trimmed.
        /// </summary>
        public SimpleEmail(ICMMail copyFrom)
		{
			this.To = CMailMail.GetToList(copyFrom, nameAddressFormat);
			this.Cc = CMailMail.GetCcList(copyFrom, nameAddressFormat);
			this.Bcc = CMailMail.GetBccList(copyFrom, nameAddressFormat);
			this.ReplyTo = CMailMail.GetReplyToList(copyFrom, nameAddressFormat);
			using (var sender = copyFrom.Sender)
			{
				this.From = CMailUtils.TrimAddressesOfSourroundingCharacters(sender.SMTPAddress, '\'');
				this.FromName = sender.Name;
			}
			using (var sentOnBehalfOf = copyFrom.SentOnBehalfOf)
			{
				this.SentOnBehalfOfEmailAddress = CMailUtils.TrimAddressesOfSourroundingCharacters(sentOnBehalfOf.SMTPAddress, '\'');
				this.SentOnBehalfOfName = sentOnBehalfOf.Name;
			}
			this.Subject = copyFrom.Subject;
			this.TransportMessageHeaders = copyFrom.TransportMessageHeaders;
			this.Date = copyFrom.SentOn ?? DateTime.Now;
			this.RecievedDate = copyFrom.ReceivedTime ?? DateTime.Now;
			this.BodyText = CMailMail.GetHtmlBodyText(copyFrom);
            this.MessageIds = copyFrom.MessageIds;
            this.ParentMessageIds = copyFrom.ParentMessageIds;
            this.ConversationPaths = copyFrom.ConversationPaths;
			this.IsHtml = true;
			using (var attachments = copyFrom.Attachments)
			{
				foreach (var attachment in attachments)
				{
					using (attachment)
					{
						_attachments.Add(attachment.FileName);
					}
				}
			}
		}

        public List<string> To
        {
            get { return _to; }
            set { _to = value; }
        }

        public List<string> Cc
        {
            get { return _cc; }
            set { _cc = value; }
        }

        public List<string> Bcc
        {
            get { return _bcc; }
            set { _bcc = value; }
        }

        public List<string> ReplyTo
        {
            get { return _replyTo; }
            set { _replyTo = value; }
        }

        public string From
        {
            // Control characters are stripped on every read; the raw value stays in the field and
            // is what the ICMMail sender closures read and write.
            get { return _from.StripControlCharacters(); }
            set { _from = value; }
        }

        public string FromName
        {
            get { return _fromName.StripControlCharacters(); }
            set { _fromName = value; }
        }

        public string SentOnBehalfOfEmailAddress
        {
            get { return _sentOnBehalfOfEmailAddress.StripControlCharacters(); }
            set { _sentOnBehalfOfEmailAddress = value; }
        }

        public string SentOnBehalfOfName
        {
            get { return _sentOnBehalfOfName.StripControlCharacters(); }
            set { _sentOnBehalfOfName = value; }
        }

        public string Subject
        {
            get { return _subject.StripControlCharacters(); }
            set { _subject = value; }
        }

		/// <summary>
		/// Same as Subject, control characters already removed.
		/// </summary>
		public string OriginalSubject => Subject;

        public string TransportMessageHeaders
        {
            get { return _transportMessageHeaders; }
            set { _transportMessageHeaders = value; }
        }

        public DateTime? Date
        {
            get { return _date; }
            set { _date = value; }
        }

        public DateTime? RecievedDate
        {
            get { return _recievedDate; }
            set { _recievedDate = value; }
        }

        public string BodyText
        {
            get { return _bodyText; }
            set { _bodyText = value; }
        }

        public bool IsHtml
        {
            get { return _isHtml; }
            set { _isHtml = value; }
        }
        public byte[] ZippedBodyText
        {
            get { return _zippedBodyText; }
            set { _zippedBodyText = value; }
        }
        public bool IsZipped
        {
            get { return _isZipped; }
            set { _isZipped = value; }
        }

        public void AddAttachment(string fileName)
        {
            _attachments.Add(fileName);
        }

        public override string ToString()
        {
            return Subject;
        }
        public static string GetEmailFromRecieverString(string reciever)
        {
            string email;
            if (reciever.Contains("("))
                email = reciever.Substring(0, reciever.IndexOf('(')).Trim();
            else
                email = reciever;
            return email.StripControlCharacters();
        }

        public static string GetNameFromRecieverString(string reciever)
        {
            string name;
            if (reciever.Contains("("))
                name = reciever.Substring(reciever.IndexOf('(') + 1).Replace(')', ' ').Trim();
            else
                name = "";
            return name.StripControlCharacters();
        }

        /// <summary>
        /// Does nothing if already zipped. BodyText is read before it is nulled, so the compressed
        /// bytes hold the full text.
        /// </summary>
        public void CompressBodyText()
        {
            if (IsZipped)
                return;
            this.ZippedBodyText = ZipFileUtils.CompressStringBuffered(this.BodyText);
            IsZipped = true;
            this.BodyText = null;
        }

        /// <summary>
        /// Null or empty zipped bytes are treated as a missing body: the text becomes null and the
        /// zipped state is reset instead of decompressing.
        /// </summary>
        public void DecompressBodyText()
        {
            if (!IsZipped)
                return;

            if (this.ZippedBodyText == null || this.ZippedBodyText.Length == 0)
            {
                this.BodyText = null;
                this.ZippedBodyText = null;
                IsZipped = false;
                return;
            }

            this.BodyText = ZipFileUtils.DecompressStringBuffered(this.ZippedBodyText);
            this.ZippedBodyText = null;
            IsZipped = false;
        }

        IEnumerable<string> IHtmlMailHeaderMetadata.To
        {
            get { return this.To; }
        }

        IEnumerable<string> IHtmlMailHeaderMetadata.Cc
        {
            get { return this.Cc; }
        }

        /// <summary>
        /// Exposes the sent date under the name the header metadata interface expects.
        /// </summary>
        public DateTime? Sent
        {
            get { return this.Date; }
        }

        public IEnumerable<string> Attachments
        {
            get { return this._attachments; }
        }

        #region ICMMail members
        ICMStore ICMMail.Store
        {
            get { return null; }
        }
        string ICMMail.MailUniqueId
        {
            get { return null; }
        }
        string ICMMail.ListUniqueId 
        { 
            get { return null; }
        }
		string ICMMail.SessionUniqueId { get { return null; } }
		string ICMMail.MailTypeId { get { return null; } }

        /// <summary>
        /// SentOn reports the stored date, but ReceivedTime returns null even when RecievedDate
        /// holds a value.
        /// </summary>
        DateTime? ICMMail.SentOn
        {
            get { return this._date; }
        }
        DateTime? ICMMail.ReceivedTime
        {
            get { return null; }
        }
        /// <summary>
        /// Each call wraps the same backing list, so Add and Remove on the result change _to
        /// directly.
        /// </summary>
        ICMAddresses ICMMail.To
        {
            get { return new AddressesClass(_to); }
        }
        ICMAddresses ICMMail.Cc
        {
            get { return new AddressesClass(_cc); }
        }
        ICMAddresses ICMMail.Bcc
        {
            get { return new AddressesClass(_bcc); }
        }
        ICMAddresses ICMMail.ReplyTo
        {
            get { return new AddressesClass(_replyTo); }
        }

        /// <summary>
        /// The closures read and write the raw fields, bypassing the control-character stripping in
        /// the public getters.
        /// </summary>
        ICMAddress ICMMail.Sender
        {
            get { return new SingleAddressClass(() => _fromName, () => _from, s => _fromName = s, s => _from = s); }
        }
        ICMAddress ICMMail.SentOnBehalfOf
        {
            get { return new SingleAddressClass(() => _sentOnBehalfOfName, () => _sentOnBehalfOfEmailAddress, s => _sentOnBehalfOfName = s, s => _sentOnBehalfOfEmailAddress = s); }
        }
        /// <summary>
        /// Returns null while the body is HTML; a zipped body is unzipped in place on first read,
        /// which changes the object's state. The setter switches to plain text only for a non-null
        /// value, and discards any zipped copy.
        /// </summary>
        string ICMMail.PlainTextBody
        {
            get
            {
                if (IsHtml)
                    return null;
                if (_isZipped)
                    DecompressBodyText();
                return _bodyText;
            }
            set
            {
                if (value != null)
                    IsHtml = false;
                this._zippedBodyText = null;
                this._isZipped = false;
                this._bodyText = value;
            }
        }
        /// <summary>
        /// Mirrors PlainTextBody: returns null unless the body is HTML, and a non-null value marks
        /// it HTML.
        /// </summary>
        string ICMMail.HtmlBody
        {
            get
            {
                if (!IsHtml)
                    return null;
                if (_isZipped)
                    DecompressBodyText();
                return _bodyText;
            }
            set
            {
                if (value != null)
                    IsHtml = true;
                this._zippedBodyText = null;
                this._isZipped = false;
                this._bodyText = value;
            }
        }
        ICMAttachments ICMMail.Attachments
        {
            get { return new EmptyAttachments(); }
        }
        bool ICMMail.IsSigned
        {
            get { return false; }
        }
        void ICMMail.MarkRead(bool isRead, bool suppressReceipt)
        {
            
        }
        bool ICMMail.UnRead
        {
            get { return false; }
        }
        void ICMMail.Save()
        {
        }
        ICMMail ICMMail.Move(ICMFolder dstFolder)
        {
            return null;
        }
        bool ICMMail.InternalCanSaveAsFormat(string format)
        {
            return false;
        }
        bool ICMMail.InternalSaveAsFormat(string filePath, string format)
        {
            return false;
        }
        bool ICMMail.Delete()
        {
            return false;
        }
        string ICMMail.StoreSearchKey
        {
            get { return null; }
        }
        string ICMMail.BestFileFormat
        {
            get { return "message/rfc822"; }
        }
        string ICMMail.BestFileFormatExtension
        {
            get { return ".msg"; }
        }
        #endregion

        #region IDisposable members
        void IDisposable.Dispose()
        {
        }
        #endregion

		#region helper classes
		/// <summary>
		/// A view of one recipient string in an AddressesClass list. Setting the address or name
		/// first removes the current formatted entry, then appends the re-formatted one at the end,
		/// so an edited recipient moves to the end of the list. Remove has to run before the field
		/// changes, since it rebuilds the string from the current name and address; if nothing is
		/// removed, the new value is dropped.
		/// </summary>
		private class AddressClass : ICMAddress
		{
			public AddressesClass addresses;
			private string name;
			private string email;

			public AddressClass(AddressesClass addresses, string name, string email)
			{
				this.addresses = addresses;
				this.name = name;
				this.email = email;
			}

			public string SMTPAddress
			{
				get { return email; }
				set
				{
                    if (!addresses.Remove(this))
                        return;
					email = value;
					var addr = CMailAddress.GetNameAddress(this, nameAddressFormat);
					addresses.addressList.Add(addr);
				}
			}

			public string Name
			{
				get { return name; }
				set
				{
                    if (!addresses.Remove(this))
                        return;
					name = value;
					var addr = CMailAddress.GetNameAddress(this, nameAddressFormat);
					addresses.addressList.Add(addr);
				}
			}

			public void Dispose()
			{
			}
		}

		private class AddressesClass : ICMAddresses
		{
			public List<string> addressList;

			public AddressesClass(List<string> addressList)
			{
				this.addressList = addressList;
			}

			/// <summary>
			/// Appends the formatted string and returns a view bound to this list, so later edits
			/// through it update the same entry.
			/// </summary>
			public ICMAddress Add(string smtpAddress, string name = null)
			{
				var addr = new AddressClass(this, name: name, email: smtpAddress);
				this.addressList.Add(CMailAddress.GetNameAddress(addr, nameAddressFormat));
				return addr;
			}

			/// <summary>
			/// Tries the formatted string first and then the bare address, so entries stored as a
			/// plain address can also be removed; only the first match of either form goes.
			/// </summary>
			public bool Remove(ICMAddress address)
			{
				return this.addressList.Remove(CMailAddress.GetNameAddress(address, nameAddressFormat)) ||
					this.addressList.Remove(address.SMTPAddress);
			}

			/// <summary>
			/// Rebuilds a name and address from a stored string with the same parsing helpers the
			/// class exposes.
			/// </summary>
			private AddressClass CreateAddress(string addr)
			{
				return new AddressClass(this, name: GetNameFromRecieverString(addr), email: GetEmailFromRecieverString(addr));
			}

			/// <summary>
			/// Lazy: each enumeration creates fresh AddressClass objects from the current list
			/// contents.
			/// </summary>
			private IEnumerable<ICMAddress> GetEnumerable()
			{
				return this.addressList.Select(addr => CreateAddress(addr));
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
		/// Reads and writes through delegates, so the sender and on-behalf-of views act directly on
		/// SimpleEmail's fields and need no list.
		/// </summary>
		private class SingleAddressClass : ICMAddress
		{
			private Func<string> getName;
			private Func<string> getEmail;
			private Action<string> setName;
			private Action<string> setEmail;

			public SingleAddressClass(Func<string> getName, Func<string> getEmail, Action<string> setName, Action<string> setEmail)
			{
				this.getName = getName;
				this.getEmail = getEmail;
				this.setName = setName;
				this.setEmail = setEmail;
			}

			public string SMTPAddress
			{
				get { return this.getEmail(); }
				set { this.setEmail(value); }
			}

			public string Name
			{
				get { return this.getName(); }
				set { this.setName(value); }
			}

			public void Dispose()
			{
			}
		}

		/// <summary>
		/// Always yields no attachments; LoadAllAttachments has nothing to load.
		/// </summary>
		private class EmptyAttachments : ICMAttachments
		{

			public IEnumerator<ICMAttachment> GetEnumerator()
			{
				return Enumerable.Empty<ICMAttachment>().GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return Enumerable.Empty<ICMAttachment>().GetEnumerator();
			}

			public void Dispose()
			{
			}

            public void LoadAllAttachments()
            {
            }
        }
		#endregion
	}
}
