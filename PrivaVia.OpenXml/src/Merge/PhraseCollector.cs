/*
 * Scans the raw XML text of a document for phrases written between start and end tags and builds a
 * PhraseDefinition for each distinct name. The regex works on the escaped XML, while the start
 * paragraph is found by searching the decoded text of Text elements. Images used by a phrase are
 * matched against the image parts given to the constructor.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PrivaVia.OpenXml.Merge
{
	/// <summary>
	/// Finds phrases in Word Documents.
	/// </summary>
	public class PhraseCollector
	{
		private Dictionary<string, ImagePart> phraseDocumentImageParts;

		public PhraseCollector(Dictionary<string, ImagePart> phraseDocumentImageParts)
		{
			this.phraseDocumentImageParts = phraseDocumentImageParts;
		}

		/// <summary>
		/// Runs on XML text, so the angle brackets appear escaped.
		/// "$start_&amp;lt;Greeting&amp;gt;$Hello$end_&amp;lt;Greeting&amp;gt;$" gives name
		/// "Greeting" and definition "Hello". The lazy definition stops at the first end tag, whose
		/// name is not checked against the start tag's name.
		/// </summary>
		private Regex phraseRegex = new Regex(@"\$start_&lt;(?<name>[\w%-]+?)&gt;\$(?<definition>.*?)\$end_&lt;.+?&gt;\$", RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.IgnoreCase);

		/// <summary>
		/// Extracts the phrases that are contained in this phrase document part.
		/// </summary>
		/// <param name="mainDocumentPart"></param>
		/// <returns></returns>
		public Dictionary<string, PhraseDefinition> CollectPhrases(MainDocumentPart mainDocumentPart)
		{
			Dictionary<string, PhraseDefinition> phraseDocumentParts = new Dictionary<string, PhraseDefinition>(StringComparer.CurrentCultureIgnoreCase);
			
			string wholeFile = mainDocumentPart.GetContentText();
			var textElements = mainDocumentPart.Document.Descendants<Text>().Where(t => t.Text != null).ToList();

			var matches = phraseRegex.Matches(wholeFile);
			foreach (Match match in matches)
			{
				string phraseName = match.Groups["name"].Value;
				string xmlSnippet = match.Groups["definition"].Value;
				// Names compare case-insensitively, so the first definition of a name wins.
				if (!phraseDocumentParts.ContainsKey(phraseName)) // in case a phrase is defined several times within the same document
				{
					var dependencies = GetPhraseDependencies(xmlSnippet);
					var firstParagraphProperties = FindFirstParagraphProperties(phraseName, textElements);
					phraseDocumentParts[phraseName] = new PhraseDefinition(phraseName, xmlSnippet, dependencies, firstParagraphProperties.Item1, firstParagraphProperties.Item2);
				}
			}
			return phraseDocumentParts;
		}

		private PhraseDependencies GetPhraseDependencies(string xmlSnippet)
		{
			var dependencies = new PhraseDependencies();
			// add all images that are included in this phrase definition
			foreach (var imagePart in phraseDocumentImageParts)
			{
				string imagePartId = imagePart.Key;
				if (xmlSnippet.Contains(string.Format("r:embed=\"{0}\"", imagePartId)))
					dependencies.AddImage(imagePartId, imagePart.Value);
			}
			return dependencies;
		}

		private Tuple<Paragraph, ParagraphProperties> FindFirstParagraphProperties(string phraseName, List<Text> textElements)
		{
			// Text.Text holds decoded text, so the start tag is searched with real angle brackets;
			// if the tag is split across several Text elements, paragraph and properties both come
			// back null.
			string startTag = "$start_<" + phraseName + ">$";
			Text text = textElements.FirstOrDefault(t => t.Text.IndexOf(startTag, StringComparison.InvariantCultureIgnoreCase) >= 0);
			Paragraph paragraph = text?.Ancestors<Paragraph>().FirstOrDefault();
			var paragraphProperties = paragraph?.GetFirstChild<ParagraphProperties>();
			return Tuple.Create(paragraph, paragraphProperties);
		}
	}
}
