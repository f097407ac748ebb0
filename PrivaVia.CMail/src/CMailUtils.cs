/*
 * Header parsing and message-id extraction shared by transports, plus temp-path and address
 * helpers. Raw RFC 822 header text is unfolded into a case-insensitive dictionary. Each id helper
 * then reads headers through a getter function that wraps that dictionary. An explicitly passed
 * header value always wins over the getter, and a null getter means no header lookup. The id
 * helpers extract angle-bracketed ids from Message-ID, In-Reply-To and References.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;

namespace PrivaVia.CMail
{
	public static class CMailUtils
	{
		// Helpers to get Message-Ids and Conversation-Paths accross transports
		public static Dictionary<string, string> GetRfc822Headers(string headers)
		{
			// Case-insensitive keys let "message-id" find "Message-ID". A repeated header name
			// keeps only its last value.
			var d = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
			List<string> lineParts = null;
			string headerName = null;
			using (var reader = new StringReader(headers))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					if (lineParts != null)
					{
						// An empty line, or one not starting with space or tab, ends the current
						// header. That same line then falls through to be tried as a new header.
						if (line.Length == 0 || line[0] != ' ' && line[0] != '\t')
						{
							// Save last Rfc822 Header and start processing new one
							d[headerName] = String.Join(" ", lineParts);
							lineParts = null;
						}
						else
						{
							// Folded lines are trimmed and later joined with single spaces, so
							// "Subject: Hello" followed by " world" gives "Hello world".
							var linePart = line.Trim();
							if (linePart != "")
								lineParts.Add(linePart);
							continue;
						}
					}

					// A line that is not a folded continuation of the current header is tried as
					// a new "Name: value" header, starting it under the text before the colon.
					var split = line.Split(new[] { ':' }, 2);
					if (split.Length != 2)
						continue;

					// Lines without a colon are skipped. Splitting at the first colon keeps colons
					// inside the value, e.g. "Date: 10:00" yields the value "10:00".
					headerName = split[0].Trim();
					lineParts = new List<string>();

					var valueAtLine = split[1].Trim();
					if (valueAtLine != "")
						lineParts.Add(valueAtLine);
				}
			}
			// Save last Rfc822 Header
			if (lineParts != null)
				d[headerName] = String.Join(" ", lineParts);
			return d;
		}

		private static Func<string, string> GetHeaderGetter(IDictionary<string, string> dictionary)
		{
			// A null dictionary gives a null getter, which the helpers treat as having no header
			// source.
			if (dictionary == null)
				return null;
			return (key) =>
			{
				dictionary.TryGetValue(key, out var value);
				return value;
			};
		}

		public static List<CMailMessageId> GetMessageIdsHelper(string rfc822Headers, string rfc822MessageId = null, string conversationIndex = null, string threadIndexHeader = null)
			=> GetMessageIdsHelper(rfc822Headers != null ? GetRfc822Headers(rfc822Headers) : null, rfc822MessageId, conversationIndex, threadIndexHeader);
		public static List<CMailMessageId> GetMessageIdsHelper(IDictionary<string, string> rfc822Headers, string rfc822MessageId = null, string conversationIndex = null, string threadIndexHeader = null)
			=> GetMessageIdsHelper(GetHeaderGetter(rfc822Headers), rfc822MessageId, conversationIndex, threadIndexHeader);
		public static List<CMailMessageId> GetMessageIdsHelper(Func<string, string> getHeader = null, string rfc822MessageId = null, string conversationIndex = null, string threadIndexHeader = null)
		{
			var messageIds = new List<CMailMessageId>();
			// The Message-ID header is read only when no id was passed in.
			if (rfc822MessageId == null && getHeader != null) rfc822MessageId = getHeader("Message-ID");
			// Splits on spaces, CR, tab, VT and FF, then keeps only tokens that both start with
			// "<" and end with ">".
			if (rfc822MessageId != null)
				messageIds.AddRange(rfc822MessageId.Split(WhiteSpace, StringSplitOptions.RemoveEmptyEntries).Where(mi => mi.StartsWith("<") && mi.EndsWith(">")).Select(mi => new CMailMessageId(mi)));
			return messageIds;
		}

		public static List<CMailMessageId> GetParentMessageIdsHelper(string rfc822Headers, string inReplyToHeader = null, string referencesHeader = null, string conversationIndex = null, string threadIndexHeader = null)
			=> GetParentMessageIdsHelper(rfc822Headers != null ? GetRfc822Headers(rfc822Headers) : null, inReplyToHeader, referencesHeader, conversationIndex, threadIndexHeader);
		public static List<CMailMessageId> GetParentMessageIdsHelper(IDictionary<string, string> rfc822Headers, string inReplyToHeader = null, string referencesHeader = null, string conversationIndex = null, string threadIndexHeader = null)
			=> GetParentMessageIdsHelper(GetHeaderGetter(rfc822Headers), inReplyToHeader, referencesHeader, conversationIndex, threadIndexHeader);
		public static List<CMailMessageId> GetParentMessageIdsHelper(Func<string, string> getHeader = null, string inReplyToHeader = null, string referencesHeader = null, string conversationIndex = null, string threadIndexHeader = null)
		{
			var messageIds = new List<CMailMessageId>();
			var parentMessageIds = GetParentMessageIdsFromInReplyTo(inReplyToHeader, getHeader);
			// Parents come from In-Reply-To. Only when it holds no ids does the last References id
			// stand in as the single parent.
			if (parentMessageIds.Length > 0)
				messageIds.AddRange(parentMessageIds.Select(mi => new CMailMessageId(mi)));
			else
			{
				// For example, References "<a> <b>" with no In-Reply-To gives one parent, "<b>".
				var conversationPath = GetConversationPathFromReferences(referencesHeader, getHeader);
				if (conversationPath.Length > 0)
					messageIds.Add(new CMailMessageId(conversationPath[conversationPath.Length - 1]));
			}
			return messageIds;
		}

		public static List<CMailMessageId[]> GetConversationPathsHelper(string rfc822Headers, string inReplyToHeader = null, string referencesHeader = null, string conversationIndex = null, string threadIndexHeader = null)
			=> GetConversationPathsHelper(rfc822Headers != null ? GetRfc822Headers(rfc822Headers) : null, inReplyToHeader, referencesHeader, conversationIndex, threadIndexHeader);
		public static List<CMailMessageId[]> GetConversationPathsHelper(Dictionary<string, string> dictionary, string inReplyToHeader = null, string referencesHeader = null, string conversationIndex = null, string threadIndexHeader = null)
			=> GetConversationPathsHelper(GetHeaderGetter(dictionary), inReplyToHeader, referencesHeader, conversationIndex, threadIndexHeader);
		public static List<CMailMessageId[]> GetConversationPathsHelper(Func<string, string> getHeader = null, string inReplyToHeader = null, string referencesHeader = null, string conversationIndex = null, string threadIndexHeader = null)
		{
			var conversationPaths = new List<CMailMessageId[]>();
			// The path starts with the References ids, oldest first as they appear.
			var conversationPath = GetConversationPathFromReferences(referencesHeader, getHeader);
			var messageIds = new List<CMailMessageId>();
			messageIds.AddRange(conversationPath.Select(mi => new CMailMessageId(mi)));
			var parentMessageIds = GetParentMessageIdsFromInReplyTo(inReplyToHeader, getHeader);
			// The first In-Reply-To id is appended unless the last References id is already among
			// the In-Reply-To ids. For example, References "<a> <b>" with In-Reply-To "<c>" gives
			// [<a>,<b>,<c>], while In-Reply-To "<b>" gives [<a>,<b>].
			if (parentMessageIds.Length > 0
				&& (conversationPath.Length == 0 || !parentMessageIds.Contains(conversationPath[conversationPath.Length - 1])))
				messageIds.Add(new CMailMessageId(parentMessageIds[0]));
			// The result holds at most one path, and it is empty when neither header yields an id.
			if (messageIds.Count > 0)
				conversationPaths.Add(messageIds.ToArray());
			return conversationPaths;
		}

		private static readonly char[] WhiteSpace = new[] { ' ', '\r', '\t', '\v', '\f' };
		/// <summary>
		/// Matches a whole header made only of "&lt;...&gt;" ids separated by commas and
		/// whitespace. Each id is captured under "msgId".
		/// </summary>
		private static readonly Regex messageIdsRegex = new Regex(@"^((,| |\r|\n|\t|\x0B|\x0C)*(?<msgId><[^>]*>))*(,| |\r|\n|\t|\x0B|\x0C)*$", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);

		private static string[] ParseMessageIdsHeader(string header)
		{
			if (string.IsNullOrWhiteSpace(header))
				return new string[0];

			var match = messageIdsRegex.Match(header);

			// If the header has any other text, the match fails and no captures exist. For
			// example, "<a@x>, <b@y>" gives two ids, while "junk <a@x>" gives none.
			return match.Groups["msgId"].Captures.Cast<Capture>().Select(c => c.Value).ToArray();
		}

		private static string[] GetParentMessageIdsFromInReplyTo(string inReplyToHeader, Func<string, string> getHeader)
		{
			// The header getter is used only when no In-Reply-To value was passed in.
			if (inReplyToHeader == null && getHeader != null)
				inReplyToHeader = getHeader("In-Reply-To");

			return ParseMessageIdsHeader(inReplyToHeader);
		}

		private static string[] GetConversationPathFromReferences(string referencesHeader, Func<string, string> getHeader)
		{
			if (referencesHeader == null && getHeader != null)
				referencesHeader = getHeader("References");

			return ParseMessageIdsHeader(referencesHeader);
		}

		internal static string GetTempDir()
		{
			string tempDirFromConfig = null;
			try
			{
				// A configured "tmpdir" is created if missing. Any exception from config access or
				// directory creation falls back to the system temp path.
				tempDirFromConfig = ConfigurationManager.AppSettings["tmpdir"];
				if (tempDirFromConfig != null && !Directory.Exists(tempDirFromConfig))
					Directory.CreateDirectory(tempDirFromConfig);
			}
			catch (Exception)
			{
				tempDirFromConfig = null;
			}
			if (tempDirFromConfig is null) tempDirFromConfig = Path.GetTempPath();
			return tempDirFromConfig;
		}

		public static string GetTempFileName(string inputFileName = null)
		{
			string name;
			string tempDir = CMailUtils.GetTempDir();
			string tempName = Path.GetRandomFileName();
			// Only the extension of the input name is kept, e.g. "report.pdf" gives a random name
			// ending in ".pdf". A blank input gives no extension.
			string extension = string.IsNullOrWhiteSpace(inputFileName) ? null : Path.GetExtension(inputFileName);
			if (!string.IsNullOrEmpty(extension))
				name = Path.Combine(tempDir, tempName + extension);
			else
				name = Path.Combine(tempDir, tempName);
			return name;
		}

		internal static string GetFileExtension(string format)
		{
			// Resolves a format name or MIME type to the registered provider's file extension, or
			// null when none is registered.
			var fileExt = CMailProviders.GetFileProvider(format);
			if (fileExt == null)
				return null;
			return fileExt.FileExtension;
		}

		public static string TrimAddressesOfSourroundingCharacters(string address, char c)
		{
			if (string.IsNullOrEmpty(address)) return address;

			string ret = address.Trim();
			// Only a trimmed address wrapped in `c` at both ends is changed: "'a@b'" becomes
			// "a@b", and a lone "'" becomes empty. Any other address comes back as given,
			// untrimmed.
			if (!string.IsNullOrEmpty(ret) && ret.StartsWith(c.ToString()) && ret.EndsWith(c.ToString())) return ret.Trim(c);
			return address;
		}
	}
}
