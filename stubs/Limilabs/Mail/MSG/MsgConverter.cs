// A small replacement for Limilabs Mail.dll, written from the project's calls: Outlook .msg files read with MsgReader into a mail.
using System;
using System.IO;
using Limilabs.Mail.Headers;
using Limilabs.Mail.MIME;
using MsgReader.Outlook;

namespace Limilabs.Mail.MSG
{
	public class Msg2IMailConfiguration
	{
		public SMIMEConfiguration SMIMEConfiguration { get; } = new SMIMEConfiguration();
	}

	public class MsgConverter : IDisposable
	{
		readonly Storage.Message message;

		public MsgConverter(Stream stream)
		{
			message = new Storage.Message(stream, FileAccess.Read, true);
		}

		public IMail CreateMessage(Msg2IMailConfiguration configuration)
		{
			var mail = Convert(message).Create();
			if (configuration.SMIMEConfiguration.ExtractSignedAutomatically && mail.NeedsSignedExtraction)
				mail = mail.ExtractSigned();
			return mail;
		}

		static MailBuilder Convert(Storage.Message msg)
		{
			var builder = new MailBuilder { CreatePlainTextAutomatically = false };
			builder.Subject = msg.Subject;
			builder.Date = msg.SentOn?.LocalDateTime;
			builder.MessageID = msg.Headers?.MessageId?.Trim('<', '>');
			builder.Text = msg.BodyText;
			builder.Html = msg.BodyHtml;
			if (!string.IsNullOrEmpty(msg.Sender?.Email))
				builder.From.Add(new MailBox(msg.Sender.Email, msg.Sender.DisplayName));
			foreach (var recipient in msg.Recipients)
			{
				var list = recipient.Type == RecipientType.Cc ? builder.Cc : recipient.Type == RecipientType.Bcc ? builder.Bcc : builder.To;
				list.Add(new MailBox(recipient.Email, recipient.DisplayName));
			}
			foreach (var item in msg.Attachments)
			{
				var data = new MimeFactory().CreateMimeData();
				if (item is Storage.Attachment attachment)
				{
					data.Data = attachment.Data;
					data.FileName = attachment.FileName;
					data.ContentId = attachment.ContentId;
					data.IsInline = attachment.IsInline;
					data.ContentType = ContentType.Parse(attachment.MimeType ?? MimeKit.MimeTypes.GetMimeType(attachment.FileName ?? ""));
				}
				else if (item is Storage.Message embedded)
				{
					using (var stream = new MemoryStream())
					{
						Convert(embedded).Create().Render(stream);
						data.Data = stream.ToArray();
					}
					data.FileName = (embedded.Subject ?? "message") + ".eml";
					data.ContentType = ContentType.MessageRfc822;
				}
				else
					continue;
				builder.AddAttachment(data);
			}
			return builder;
		}

		public void Dispose() => message.Dispose();
	}
}
