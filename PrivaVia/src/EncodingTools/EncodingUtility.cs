using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PrivaVia.EncodingTools
{
	/// <summary>
	/// Finds the encoding of text and HTML content (byte order mark, declared charset, valid
	/// UTF-8, else the system code page) and mends text that was decoded with the wrong one.
	/// </summary>
	public static class EncodingUtility
	{
		private static readonly Regex CharsetRegex = new Regex(@"(<meta\b[^>]*?\bcharset\s*=\s*[""']?)([\w.:-]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		private static readonly UTF8Encoding StrictUtf8 = new UTF8Encoding(false, true);
		private static readonly Encoding[] BomEncodings = { new UTF32Encoding(false, true), new UTF32Encoding(true, true), Encoding.UTF8, Encoding.Unicode, Encoding.BigEndianUnicode };

		/// <summary>
		/// Windows-1252 characters of the bytes 0x80-0x9F; the five bytes it leaves undefined keep
		/// their C1 character.
		/// </summary>
		private const string Windows1252C1 = "\u20AC\u0081\u201A\u0192\u201E\u2026\u2020\u2021\u02C6\u2030\u0160\u2039\u0152\u008D\u017D\u008F\u0090\u2018\u2019\u201C\u201D\u2022\u2013\u2014\u02DC\u2122\u0161\u203A\u0153\u009D\u017E\u0178";

		/// <summary>
		/// A lead byte of a UTF-8 sequence followed by continuation bytes, as they read when UTF-8
		/// is decoded as Windows-1252 or Latin-1.
		/// </summary>
		private static readonly Regex MisreadUtf8Regex = new Regex("[\u00C2-\u00F4][\u0080-\u00BF" + Windows1252C1 + "]+", RegexOptions.Compiled);

		public static Encoding TryResolveEncoding(byte[] content)
		{
			return ResolveEncoding(content, true);
		}

		/// <summary>
		/// Decodes the content in its resolved encoding, without a byte order mark. The charset an
		/// HTML document declares counts only when resolveHtmlCharset is set.
		/// </summary>
		public static string GetString(byte[] content, bool resolveHtmlCharset = true)
		{
			return Decode(content, ResolveEncoding(content, resolveHtmlCharset));
		}

		/// <summary>
		/// The charset that the HTML declares, or null (Encoding.Default with fallbackToDefault) when
		/// it declares none or one that is unknown.
		/// </summary>
		public static Encoding ResolveEncoding(string html, bool fallbackToDefault)
		{
			return GetDeclaredEncoding(html) ?? (fallbackToDefault ? Encoding.Default : null);
		}

		/// <summary>
		/// Windows-1252 when it holds every character of the text, else UTF-8.
		/// </summary>
		public static Encoding ResolveOutputEncoding(string text)
		{
			var windows1252 = Encoding.GetEncoding(1252, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);
			try
			{
				windows1252.GetBytes(text ?? "");
				return Encoding.GetEncoding(1252);
			}
			catch (EncoderFallbackException)
			{
				return Encoding.UTF8;
			}
		}

		/// <summary>
		/// Changes the charset the HTML declares to the given encoding; HTML that declares none is
		/// returned as it is.
		/// </summary>
		public static string ConvertHTMLEncoding(string html, Encoding encoding)
		{
			if (string.IsNullOrEmpty(html))
				return html;
			return CharsetRegex.Replace(html, m => m.Groups[1].Value + encoding.WebName);
		}

		public static byte[] GetBytesForUTF8WithBOM(string text)
		{
			return Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(text ?? "")).ToArray();
		}

		/// <summary>
		/// Decodes HTML bytes in their resolved encoding. declaredEncoding is the charset the HTML
		/// names (null if none), fileEncoding the encoding used.
		/// </summary>
		public static string DecodeHtmlWithUnknownEncoding(byte[] content, out Encoding declaredEncoding, out Encoding fileEncoding)
		{
			fileEncoding = ResolveEncoding(content, true);
			string html = Decode(content, fileEncoding);
			declaredEncoding = GetDeclaredEncoding(html);
			return html;
		}

		/// <summary>
		/// Replaces the C1 control characters (U+0080-U+009F) by the Windows-1252 characters of the
		/// same bytes, e.g. U+0096 by an en dash.
		/// </summary>
		public static string MapC1ToWindows1252(string text)
		{
			if (string.IsNullOrEmpty(text))
				return text;
			var sb = new StringBuilder(text);
			for (int i = 0; i < sb.Length; i++)
			{
				if (sb[i] >= '\u0080' && sb[i] <= '\u009F')
					sb[i] = Windows1252C1[sb[i] - 0x80];
			}
			return sb.ToString();
		}

		/// <summary>
		/// Mends UTF-8 that was decoded as Windows-1252 or Latin-1: "Ã¦" becomes "æ". Sequences that
		/// are not valid UTF-8 are left as they are.
		/// </summary>
		public static string FixUtf8DecodingProblems(string text)
		{
			if (string.IsNullOrEmpty(text))
				return text;
			return MisreadUtf8Regex.Replace(text, m =>
			{
				var bytes = m.Value.Select(c => c <= '\u00FF' ? (byte)c : (byte)(0x80 + Windows1252C1.IndexOf(c))).ToArray();
				try
				{
					return StrictUtf8.GetString(bytes);
				}
				catch (DecoderFallbackException)
				{
					return m.Value;
				}
			});
		}

		/// <summary>
		/// Mends misread UTF-8, then maps the C1 characters that are left to Windows-1252.
		/// </summary>
		public static string FixEncodingProblems(string text)
		{
			return MapC1ToWindows1252(FixUtf8DecodingProblems(text));
		}

		private static Encoding ResolveEncoding(byte[] content, bool resolveHtmlCharset)
		{
			var bomEncoding = BomEncodings.FirstOrDefault(e => HasPreamble(content, e));
			if (bomEncoding != null)
				return bomEncoding;

			if (resolveHtmlCharset)
			{
				var declared = GetDeclaredEncoding(Encoding.ASCII.GetString(content, 0, Math.Min(content.Length, 4096)));
				if (declared != null)
					return declared;
			}

			try
			{
				StrictUtf8.GetString(content);
				return Encoding.UTF8;
			}
			catch (DecoderFallbackException)
			{
				return Encoding.Default;
			}
		}

		private static string Decode(byte[] content, Encoding encoding)
		{
			int preambleLength = HasPreamble(content, encoding) ? encoding.GetPreamble().Length : 0;
			return encoding.GetString(content, preambleLength, content.Length - preambleLength);
		}

		private static bool HasPreamble(byte[] content, Encoding encoding)
		{
			var preamble = encoding.GetPreamble();
			return preamble.Length > 0 && content.Length >= preamble.Length && preamble.SequenceEqual(content.Take(preamble.Length));
		}

		private static Encoding GetDeclaredEncoding(string html)
		{
			var match = CharsetRegex.Match(html ?? "");
			if (!match.Success)
				return null;
			try
			{
				return Encoding.GetEncoding(match.Groups[2].Value);
			}
			catch (ArgumentException)
			{
				return null;
			}
		}
	}
}
