// A small replacement for Limilabs Mail.dll, written from the project's calls: builds mails, and reads EML, with MimeKit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Limilabs.Mail.Headers;
using Limilabs.Mail.MIME;
using MimeKit;
using ContentType = Limilabs.Mail.Headers.ContentType;

namespace Limilabs.Mail
{
	public class MailBuilder
	{
		readonly MimeMessage template;
		readonly List<MimeData> attachments = new List<MimeData>();

		public MailBuilder()
		{
		}

		/// <summary>An editable copy of a mail; headers that the builder has no property for are kept.</summary>
		internal MailBuilder(MimeMail mail)
		{
			template = mail.Message;
			foreach (var a in mail.To) To.Add(a);
			foreach (var a in mail.Cc) Cc.Add(a);
			foreach (var a in mail.Bcc) Bcc.Add(a);
			foreach (var a in mail.ReplyTo) ReplyTo.Add(a);
			foreach (var a in mail.From) From.Add(a);
			foreach (var r in mail.References) References.Add(r);
			Sender = mail.Sender;
			Subject = mail.Subject;
			Date = mail.Date;
			MessageID = mail.MessageID;
			InReplyTo = mail.InReplyTo;
			Text = mail.Text;
			Html = mail.Html;
			attachments.AddRange(mail.Attachments);
		}

		public MimeConfiguration MimeConfiguration { get; } = new MimeConfiguration();
		public IList<MailAddress> To { get; } = new List<MailAddress>();
		public IList<MailAddress> Cc { get; } = new List<MailAddress>();
		public IList<MailAddress> Bcc { get; } = new List<MailAddress>();
		public IList<MailAddress> ReplyTo { get; } = new List<MailAddress>();
		public IList<MailBox> From { get; } = new List<MailBox>();
		public MailBox Sender { get; set; }
		public string Subject { get; set; }
		public DateTime? Date { get; set; }
		public string MessageID { get; set; }
		public string InReplyTo { get; set; }
		public IList<string> References { get; } = new List<string>();
		public string Text { get; set; }
		public string Html { get; set; }
		/// <summary>With no text set, the text part is made from the html.</summary>
		public bool CreatePlainTextAutomatically { get; set; } = true;

		public MimeData AddAttachment(MimeData data)
		{
			attachments.Add(data);
			return data;
		}

		public IMail CreateFromEml(byte[] eml) => Read(MimeMessage.Load(new MemoryStream(eml)));

		public IMail CreateFromEmlFile(string filePath) => Read(MimeMessage.Load(filePath));

		IMail Read(MimeMessage message)
		{
			IMail mail = new MimeMail(message);
			if (MimeConfiguration.SMIMEConfiguration.ExtractSignedAutomatically && mail.NeedsSignedExtraction)
				mail = mail.ExtractSigned();
			return mail;
		}

		public IMail Create()
		{
			var message = new MimeMessage();
			message.Headers.Clear();
			if (template != null)
				foreach (var header in template.Headers.Where(h => !h.Field.StartsWith("Content-", StringComparison.OrdinalIgnoreCase) && h.Id != HeaderId.MimeVersion))
					message.Headers.Add(header.Clone());

			Fill(message.To, To);
			Fill(message.Cc, Cc);
			Fill(message.Bcc, Bcc);
			Fill(message.ReplyTo, ReplyTo);
			Fill(message.From, From);
			message.Sender = (MailboxAddress)Sender?.ToInternetAddress();
			Set(message, HeaderId.Subject, Subject, v => message.Subject = v);
			Set(message, HeaderId.MessageId, MessageID, v => message.MessageId = v);
			Set(message, HeaderId.InReplyTo, InReplyTo, v => message.InReplyTo = v);
			if (Date.HasValue)
				message.Date = Date.Value;
			else
				message.Headers.Remove(HeaderId.Date);
			message.References.Clear();
			foreach (var reference in References)
				message.References.Add(reference);

			var html = string.IsNullOrEmpty(Html) ? null : Html;
			var body = new BodyBuilder { HtmlBody = html, TextBody = Text ?? (CreatePlainTextAutomatically ? MimeMail.HtmlToText(html) : null) };
			foreach (var attachment in attachments)
			{
				if (attachment.IsInline && attachment.ContentId != null)
					body.LinkedResources.Add(attachment.ToEntity());
				else
					body.Attachments.Add(attachment.ToEntity());
			}
			message.Body = body.ToMessageBody();
			return new MimeMail(message);
		}

		static void Fill<T>(InternetAddressList list, IEnumerable<T> addresses) where T : MailAddress
		{
			list.Clear();
			list.AddRange(addresses.Select(a => a.ToInternetAddress()));
		}

		static void Set(MimeMessage message, HeaderId id, string value, Action<string> set)
		{
			if (value == null)
				message.Headers.Remove(id);
			else
				set(value);
		}
	}

	public class MailFactory
	{
		/// <summary>The mail that a part holds: a TNEF part converted to MIME, else the part's data read as EML.</summary>
		public IMail CreateMail(MimeData data)
		{
			if (data.ContentType == ContentType.ApplicationMsTnef || data.ContentType == ContentType.ApplicationVndMsTnef)
				return new MimeMail(new MimeKit.Tnef.TnefPart { Content = new MimeContent(new MemoryStream(data.Data)) }.ConvertToMessage());
			return new MimeMail(MimeMessage.Load(new MemoryStream(data.Data)));
		}
	}
}
