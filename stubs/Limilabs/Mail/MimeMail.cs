// A small replacement for Limilabs Mail.dll, written from the project's calls: IMail over a MimeKit message.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Limilabs.Mail.Headers;
using Limilabs.Mail.MIME;
using MimeKit;
using MimeKit.Cryptography;

namespace Limilabs.Mail
{
	internal sealed class MimeMail : IMail
	{
		internal readonly MimeMessage Message;
		IList<MimeData> attachments;

		internal MimeMail(MimeMessage message)
		{
			Message = message;
		}

		public NameValueCollection Headers
		{
			get
			{
				var headers = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
				foreach (var header in Message.Headers)
					headers.Add(header.Field, header.Value);
				return headers;
			}
		}

		static IList<MailAddress> Convert(InternetAddressList list) => list.Select(MailAddress.From).ToList();

		public IList<MailAddress> To => Convert(Message.To);
		public IList<MailAddress> Cc => Convert(Message.Cc);
		public IList<MailAddress> Bcc => Convert(Message.Bcc);
		public IList<MailAddress> ReplyTo => Convert(Message.ReplyTo);
		public IList<MailBox> From => Message.From.Mailboxes.Select(m => (MailBox)MailAddress.From(m)).ToList();
		public MailBox Sender => (Message.Sender ?? Message.From.Mailboxes.FirstOrDefault()) is MailboxAddress sender ? (MailBox)MailAddress.From(sender) : null;
		public string MessageID => Message.MessageId;
		public string InReplyTo => Message.InReplyTo;
		public IList<string> References => Message.References.ToList();
		public DateTime? Date => Message.Headers.Contains(HeaderId.Date) ? Message.Date.LocalDateTime : (DateTime?)null;
		public string Subject => Message.Subject;
		public string XTnef2MimeMessageClass => Message.Headers["X-Tnef2Mime-MessageClass"];
		public string Text => Message.TextBody;
		public string Html => Message.HtmlBody;
		public bool IsHtml => Html != null;

		public IList<MimeData> Attachments
		{
			get
			{
				if (attachments == null)
					attachments = Message.BodyParts
						.Where(e => !(e is TextPart text && !text.IsAttachment && text.FileName == null))
						.Select(e => (MimeData)MimeBase.FromEntity(e)).ToList();
				return attachments;
			}
		}

		public MimeDocument Document => new MimeDocument(MimeBase.FromEntity(Message.Body));

		public bool IsSigned => Message.Body is MultipartSigned || NeedsSignedExtraction;

		public bool NeedsSignedExtraction => Message.Body is ApplicationPkcs7Mime pkcs7 && pkcs7.SecureMimeType == SecureMimeType.SignedData;

		public string GetBodyAsText() => Text ?? HtmlToText(Html) ?? "";

		public string GetBodyAsHtml() => Html ?? "<html><body>" + WebUtility.HtmlEncode(Text ?? "").Replace("\r\n", "\n").Replace("\n", "<br />") + "</body></html>";

		/// <summary>The mail that an opaque signature wraps, under this mail's headers.</summary>
		public IMail ExtractSigned()
		{
			if (!NeedsSignedExtraction)
				return this;
			using (var context = new TemporarySecureMimeContext())
			{
				((ApplicationPkcs7Mime)Message.Body).Verify(context, out var entity);
				var message = MimeMessage.Load(new MemoryStream(RenderEml()));
				message.Body = entity;
				return new MimeMail(message);
			}
		}

		public MailBuilder ToBuilder() => new MailBuilder(this);

		public void Render(Stream stream) => Message.WriteTo(stream);

		public byte[] RenderEml()
		{
			using (var stream = new MemoryStream())
			{
				Render(stream);
				return stream.ToArray();
			}
		}

		public void Save(string filePath) => Message.WriteTo(filePath);

		internal static string HtmlToText(string html)
		{
			if (html == null)
				return null;
			var text = Regex.Replace(html, @"<(script|style)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			text = Regex.Replace(text, @"<br\s*/?>|</p\s*>|</div\s*>|</tr\s*>", "\r\n", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, @"<[^>]*>", "");
			return WebUtility.HtmlDecode(text).Trim();
		}
	}
}
