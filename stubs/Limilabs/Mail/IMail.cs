// A small replacement for Limilabs Mail.dll, written from the project's calls: a read-only mail.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using Limilabs.Mail.Headers;
using Limilabs.Mail.MIME;

namespace Limilabs.Mail
{
	public interface IMail
	{
		NameValueCollection Headers { get; }
		IList<MailAddress> To { get; }
		IList<MailAddress> Cc { get; }
		IList<MailAddress> Bcc { get; }
		IList<MailAddress> ReplyTo { get; }
		IList<MailBox> From { get; }
		MailBox Sender { get; }
		/// <summary>Message-ID without angle brackets.</summary>
		string MessageID { get; }
		string InReplyTo { get; }
		IList<string> References { get; }
		DateTime? Date { get; }
		string Subject { get; }
		string XTnef2MimeMessageClass { get; }
		string Text { get; }
		string Html { get; }
		bool IsHtml { get; }
		/// <summary>Every leaf part that is no body text: attachments, inline images, other text parts.</summary>
		IList<MimeData> Attachments { get; }
		MimeDocument Document { get; }
		bool IsSigned { get; }
		bool NeedsSignedExtraction { get; }

		string GetBodyAsText();
		string GetBodyAsHtml();
		IMail ExtractSigned();
		MailBuilder ToBuilder();
		void Render(Stream stream);
		byte[] RenderEml();
		void Save(string filePath);
	}
}
