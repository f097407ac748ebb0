/*
 * An immutable record of one phrase: its name, the raw WordprocessingML between its markers, the
 * parts it depends on, and its first paragraph with that paragraph's properties, either of which
 * may be null.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace PrivaVia.OpenXml.Merge
{
    public class PhraseDefinition
    {
		public string Name { get; }
		public string XmlSnippet { get; }
		public PhraseDependencies Dependencies { get; }
		public Paragraph FirstParagraph { get; }
		public ParagraphProperties FirstParagraphProperties { get; }

		public PhraseDefinition(string name, string xmlSnippet, PhraseDependencies dependencies, Paragraph firstParagraph, ParagraphProperties firstParagraphProperties)
		{
			Name = name;
			XmlSnippet = xmlSnippet;
			Dependencies = dependencies;
			FirstParagraph = firstParagraph;
			FirstParagraphProperties = firstParagraphProperties;
		}
	}
}
