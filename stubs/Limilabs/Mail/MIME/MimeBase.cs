// A small replacement for Limilabs Mail.dll, written from the project's calls: the MIME tree of a mail, read from MimeKit's entities.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Limilabs.Mail.Headers;
using MimeKit;
using ContentType = Limilabs.Mail.Headers.ContentType;

namespace Limilabs.Mail.MIME
{
	public abstract class MimeBase
	{
		internal string ContentTypeName;

		public ContentType ContentType { get; set; }

		public ContentTypeHeader ContentTypeHeader => new ContentTypeHeader(ContentType, ContentTypeName);

		internal static MimeBase FromEntity(MimeEntity entity)
		{
			var contentType = new ContentType(entity.ContentType.MediaType, entity.ContentType.MediaSubtype);
			switch (entity)
			{
				case Multipart multipart:
					return new MimeMultipart(multipart.Select(FromEntity)) { ContentType = contentType, ContentTypeName = entity.ContentType.Name };
				case MessagePart messagePart:
					using (var stream = new MemoryStream())
					{
						messagePart.Message.WriteTo(stream);
						return new MimeData { Data = stream.ToArray(), ContentType = contentType, FileName = messagePart.ContentDisposition?.FileName ?? entity.ContentType.Name, ContentId = entity.ContentId, ContentTypeName = entity.ContentType.Name };
					}
				default:
					var part = (MimePart)entity;
					var data = part is TextPart textPart ? new MimeText { Text = textPart.Text } : new MimeData();
					using (var stream = new MemoryStream())
					{
						part.Content?.DecodeTo(stream);
						data.Data = stream.ToArray();
					}
					data.ContentType = contentType;
					data.ContentTypeName = entity.ContentType.Name;
					data.FileName = part.FileName;
					data.ContentId = part.ContentId;
					data.IsInline = part.ContentDisposition?.Disposition == ContentDisposition.Inline;
					return data;
			}
		}
	}

	public class MimeMultipart : MimeBase
	{
		internal MimeMultipart(IEnumerable<MimeBase> parts)
		{
			Parts = parts.ToList();
		}

		public IList<MimeBase> Parts { get; }
	}

	/// <summary>A leaf part with its decoded content.</summary>
	public class MimeData : MimeBase
	{
		internal bool IsInline;

		internal MimeData()
		{
			ContentType = ContentType.ApplicationOctetStream;
		}

		public byte[] Data { get; set; } = new byte[0];
		public string FileName { get; set; }
		public string ContentId { get; set; }

		/// <summary>The file name without path or characters a file system refuses; "attachment.dat" for a part without one.</summary>
		public string SafeFileName
		{
			get
			{
				if (string.IsNullOrWhiteSpace(FileName))
					return "attachment.dat";
				var name = FileName.Replace('\\', '/');
				name = name.Substring(name.LastIndexOf('/') + 1);
				foreach (var c in Path.GetInvalidFileNameChars())
					name = name.Replace(c, '_');
				return name;
			}
		}

		public void Save(string filePath) => File.WriteAllBytes(filePath, Data);

		internal MimeEntity ToEntity()
		{
			var disposition = new ContentDisposition(IsInline ? ContentDisposition.Inline : ContentDisposition.Attachment) { FileName = FileName };
			if (ContentType == ContentType.MessageRfc822)
				return new MessagePart { Message = MimeMessage.Load(new MemoryStream(Data)), ContentDisposition = disposition, ContentId = ContentId };
			return new MimePart(ContentType.MimeType, ContentType.MimeSubtype)
			{
				Content = new MimeContent(new MemoryStream(Data)),
				ContentDisposition = disposition,
				ContentTransferEncoding = ContentEncoding.Base64,
				FileName = FileName,
				ContentId = ContentId,
			};
		}
	}

	public class MimeText : MimeData
	{
		public string Text { get; set; }
	}

	public class MimeFactory
	{
		public MimeData CreateMimeData() => new MimeData();
	}

	public class MimeDocument
	{
		internal MimeDocument(MimeBase root)
		{
			Root = root;
		}

		public MimeBase Root { get; }
	}
}
