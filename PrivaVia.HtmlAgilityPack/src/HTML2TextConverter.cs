using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using HtmlAgilityPack;

namespace PrivaVia.HtmlAgilityPack
{
	/// <summary>
	/// Converts markup to plain text. Text whose parent tag is in the skip set is dropped, and tag
	/// names there match regardless of case.
	/// </summary>
	public class HTML2TextConverter
	{
		public string FromFile (string htmlfile)
		{
			using (var strWriter = new StringWriter ()) {
				if (ConvertDocTo (new FileInfo(htmlfile), strWriter))
					return strWriter.ToString ();
			}
			// Null means the conversion reported failure. It is not an empty document.
			return null;
		}
		public string FromString (string html)
		{
			using (var strWriter = new StringWriter ()) {
				if (ConvertDocTo (html, strWriter))
					return strWriter.ToString ();
			}
			return null;
		}
		public bool FromFile(string htmlfile, string outputfile, Encoding encoding = null)
		{
			// The output file is overwritten, not appended to. Encoding.Default is used when no
			// encoding is given.
			using (var outputStream = new StreamWriter (outputfile, false, encoding ?? Encoding.Default)) {
				return ConvertDocTo (new FileInfo (htmlfile), outputStream);
			}
		}
		/// <summary>
		/// Add new content of html tag to skip.
		/// </summary>
		/// <returns>true if the value was added, false otherwise</returns>
		public bool AddSkipTag(string skipTag) {
			return SkipTags.Add(skipTag);
		}
		/// <summary>
		/// Remove existing content of html tag to skip.
		/// </summary>
		/// <returns>true if the value was removed, false otherwise</returns>
		public bool RemoveSkipTag(string skipTag) {
			return SkipTags.Remove(skipTag);
		}
		public IEnumerable<string> GetSkipTags() {
			return SkipTags;
		}
		public void ClearSkipTags() {
			SkipTags.Clear();
		}

		HashSet<String> SkipTags;
		
		/// <summary>
		/// HTML2Text constructor
		/// </summary>
		public HTML2TextConverter() {
			// These defaults are matched ignoring case, so "SCRIPT" is skipped too.
			SkipTags = new HashSet<String> (new String[]{ "javascript","script","style","vbscript" }, StringComparer.InvariantCultureIgnoreCase);
		}

		private bool ConvertDocTo (FileInfo htmlfile, TextWriter writer)
		{
			var doc = new HtmlDocument ();
			doc.Load (htmlfile.FullName);
			return WriteTextAndFlush (doc, writer);
		}
		private bool ConvertDocTo (string html, TextWriter writer)
		{
			var doc = new HtmlDocument ();
			doc.LoadHtml (html);
			return WriteTextAndFlush (doc, writer);
		}

		/// <summary>
		/// Any exception from conversion or flushing becomes false, which the public methods turn
		/// into null.
		/// </summary>
		private bool WriteTextAndFlush (HtmlDocument doc, TextWriter writer)
		{
			try {
				ConvertTo (doc.DocumentNode, writer);
				writer.Flush ();
				return true;
			} catch {
				return false;				
			}
		}
		/// <summary>
		/// Converts the content of the specified node.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="outText">The text writer.</param>
		private void ConvertContentTo (HtmlNode node, TextWriter outText)
		{
			foreach (HtmlNode subnode in node.ChildNodes) {
				ConvertTo (subnode, outText);
			}
		}
		
		/// <summary>
		/// Each node catches its own exceptions, so a failing node writes nothing and its siblings
		/// are still converted.
		/// </summary>
		private void ConvertTo (HtmlNode node, TextWriter outText)
		{
			try {
				switch (node.NodeType) {
				case HtmlNodeType.Comment:
					break;
				case HtmlNodeType.Document:
					ConvertContentTo (node, outText);
					break;
				case HtmlNodeType.Text:
					// script and style must not be output
					string parentName = node.ParentNode.Name;
					// Only the direct parent's name is checked.
					if (SkipTags.Contains(parentName)) {
						break;
					}
					// get text
					string html = ((HtmlTextNode)node).Text;
					// is it in fact a special closing node output as text?
					if (HtmlNode.IsOverlappedClosingElement (html))
						break;
		
					// check the text is meaningful and not a bunch of whitespaces
					if (html.Trim().Length > 0) {
						// Whitespace-only text is dropped. Written text keeps its surrounding
						// whitespace.
						outText.Write (HtmlEntity.DeEntitize (html));
					}
					break;
				case HtmlNodeType.Element:
					// The separator is written before the children, so a "p" line break comes
					// ahead of the paragraph text.
					switch (node.Name) {
					case "p":
						// treat paragraphs as crlf
						outText.Write("\r\n");
						break;
					case "br":
					case "ul":
					case "li":
					case "div":
					case "form":
					case "ol":
					case "object":
					case "field":
					case "fieldset":
					case "td":
							outText.Write (" ");
						break;
					case "hr":
					case "span":
					case "blockquote":
					case "tr":
						// treat row elements as crlf
						outText.Write("\r\n");
						break;
					}
					if (node.HasChildNodes) {
						ConvertContentTo (node, outText);
					}
					break;
				}
			} catch {
				// dont care
			}
		}
	}
}
