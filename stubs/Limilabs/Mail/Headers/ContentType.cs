// A small replacement for Limilabs Mail.dll, written from the project's calls: a MIME type, compared without regard to case.
using System;

namespace Limilabs.Mail.Headers
{
	public sealed class ContentType : IEquatable<ContentType>
	{
		public static readonly ContentType TextPlain = new ContentType("text", "plain");
		public static readonly ContentType TextHtml = new ContentType("text", "html");
		public static readonly ContentType ApplicationMsTnef = new ContentType("application", "ms-tnef");
		public static readonly ContentType ApplicationVndMsTnef = new ContentType("application", "vnd.ms-tnef");
		internal static readonly ContentType ApplicationOctetStream = new ContentType("application", "octet-stream");
		internal static readonly ContentType MessageRfc822 = new ContentType("message", "rfc822");

		public ContentType(string mimeType, string mimeSubtype)
		{
			MimeType = mimeType;
			MimeSubtype = mimeSubtype;
		}

		public string MimeType { get; }
		public string MimeSubtype { get; }

		/// <summary>Reads "type/subtype", leaving out any parameters after ';'.</summary>
		public static ContentType Parse(string value)
		{
			var mediaType = (value ?? "").Split(';')[0].Trim();
			var slash = mediaType.IndexOf('/');
			if (slash <= 0 || slash == mediaType.Length - 1)
				throw new FormatException($"Invalid content type '{value}'");
			return new ContentType(mediaType.Substring(0, slash), mediaType.Substring(slash + 1));
		}

		public override string ToString() => MimeType + "/" + MimeSubtype;

		public bool Equals(ContentType other) => other is object && string.Equals(ToString(), other.ToString(), StringComparison.OrdinalIgnoreCase);
		public override bool Equals(object obj) => Equals(obj as ContentType);
		public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());
		public static bool operator ==(ContentType a, ContentType b) => a is null ? b is null : a.Equals(b);
		public static bool operator !=(ContentType a, ContentType b) => !(a == b);
	}

	/// <summary>The Content-Type header of a part: its type and its name parameter.</summary>
	public class ContentTypeHeader
	{
		public ContentTypeHeader(ContentType contentType, string name)
		{
			ContentType = contentType;
			Name = name;
		}

		public ContentType ContentType { get; }
		public string Name { get; }
	}
}
