using PrivaVia.CMail;

namespace PrivaVia.CMail.LimilabsProvider
{
	/// <summary>
	/// Loads .eml files or bytes as ICMMail, and builds a new Limilabs mail from any ICMMail by
	/// copying its fields.
	/// </summary>
	public class EMLProvider : ICMFileProvider
	{
		public PrivaVia.CMail.ICMMail LoadFromFile(string filePath, PrivaVia.CMail.ICMSession session = null)
		{
			var mail = ExtractMail(filePath);
			return LimilabsMail.Create(mail);
		}

		public PrivaVia.CMail.ICMMail LoadFromBytes(byte[] data, PrivaVia.CMail.ICMSession session = null)
		{
			var mail = ExtractMail(data);
			return LimilabsMail.Create(mail);
		}

		private Limilabs.Mail.IMail ExtractMail(string filePath)
		{
			var builder = new Limilabs.Mail.MailBuilder
			{
				// We don't want Mail.dll to automatically extract any valid (valid?) S/MIME attachments
				// as it will mess with our (advanced) S/MIME handling (for example, find extra attachments).

				// Mail.dll will still "popoff" the main (the actual signed) attachment (if it is valid S/MIME).
				MimeConfiguration = { SMIMEConfiguration = { ExtractSignedAutomatically = false } }
			};
			// Both load paths send the parsed mail through MSGProvider.ResolveSignedMail, so file
			// and byte input get the same handling.
			var mail = builder.CreateFromEmlFile(filePath);
			return MSGProvider.ResolveSignedMail(mail);
		}

		private Limilabs.Mail.IMail ExtractMail(byte[] data)
		{
			var builder = new Limilabs.Mail.MailBuilder
			{
				// We don't want Mail.dll to automatically extract any valid (valid?) S/MIME attachments
				// as it will mess with our (advanced) S/MIME handling (for example, find extra attachments).

				// Mail.dll will still "popoff" the main (the actual signed) attachment (if it is valid S/MIME).
				MimeConfiguration = { SMIMEConfiguration = { ExtractSignedAutomatically = false } }
			};
			var mail = builder.CreateFromEml(data);
			return MSGProvider.ResolveSignedMail(mail);
		}

		/// <summary>
		/// Every address list, sender and attachment taken from the source is disposed once it has
		/// been copied.
		/// </summary>
		public PrivaVia.CMail.ICMMail CopyFrom(PrivaVia.CMail.ICMMail mail)
		{
			var builder = new Limilabs.Mail.MailBuilder();

			CopyAddresses(mail.Bcc, builder.Bcc);
			CopyAddresses(mail.Cc, builder.Cc);
			CopyAddresses(mail.To, builder.To);
			CopyAddresses(mail.ReplyTo, builder.ReplyTo);

			// Sender and SentOnBehalfOf are copied only when they have a non-blank SMTP address.
			// SentOnBehalfOf becomes the From entry.
			using (var sender = mail.Sender)
				if (!string.IsNullOrWhiteSpace(sender?.SMTPAddress))
					builder.Sender = new Limilabs.Mail.Headers.MailBox(sender.SMTPAddress, sender.Name);

			using (var sob = mail.SentOnBehalfOf)
				if (!string.IsNullOrWhiteSpace(sob?.SMTPAddress))
					builder.From.Add(new Limilabs.Mail.Headers.MailBox(sob.SMTPAddress, sob.Name));

			// The plain text is set from the source below, so none is generated from the HTML.
			builder.CreatePlainTextAutomatically = false;

			// Falls back to the received time when the sent time is null.
			builder.Date = mail.SentOn ?? mail.ReceivedTime;
			builder.Text = mail.PlainTextBody;
			if (mail.IsHtml)
				builder.Html = mail.HtmlBody;

			// Only the first message id is kept.
			var messageIds = mail.MessageIds;
			if (messageIds != null && messageIds.Length > 0)
				builder.MessageID = messageIds[0].MessageId;

			var conversationPaths = mail.ConversationPaths;
			if (conversationPaths != null && conversationPaths.Length > 0)
			{
				// InReplyTo takes the last id of the first non-empty path, with angle brackets
				// trimmed: "<a@b>" becomes "a@b".
				foreach (var path in conversationPaths)
				{
					if (path != null && path.Length > 0)
					{
						builder.InReplyTo = path[path.Length - 1].MessageId.Trim('<', '>');
						break;
					}
				}
			}

			using (var attachments = mail.Attachments)
				foreach (PrivaVia.CMail.ICMAttachment attachment in attachments)
					using (attachment)
					{
						var mimeData = new Limilabs.Mail.MIME.MimeFactory().CreateMimeData();
						mimeData.Data = CMailAttachment.GetData(attachment);
						mimeData.ContentType = Limilabs.Mail.Headers.ContentType.Parse(attachment.ContentType);
						mimeData.FileName = attachment.DisplayName;

						builder.AddAttachment(mimeData);
					}

			return LimilabsMail.Create(builder);
		}

		/// <summary>
		/// Adds only entries with a non-blank SMTP address. Disposes the source list and each
		/// entry.
		/// </summary>
		private void CopyAddresses(ICMAddresses srcAddresses, System.Collections.Generic.IList<Limilabs.Mail.Headers.MailAddress> dstAddresses)
		{
			using (srcAddresses)
				foreach (var srcAddress in srcAddresses)
					using (srcAddress)
					{
						if (!string.IsNullOrWhiteSpace(srcAddress?.SMTPAddress))
							dstAddresses.Add(new Limilabs.Mail.Headers.MailBox(srcAddress.SMTPAddress, srcAddress.Name));
					}
		}

		public string FileExtension => ".eml";

		public string MimeType => "message/rfc822";
	}
}
