/*
 * Extends a phrase definition with two extra strings, a group text and a description. Every other
 * constructor argument goes unchanged to the base PhraseDefinition, and the two extras are stored
 * as read-only properties.
 */
using DocumentFormat.OpenXml.Wordprocessing;

namespace PrivaVia.OpenXml.Merge
{
    public class AnnotatedPhraseDefinition: PhraseDefinition
    {
        public string GroupText { get; }
        public string Description { get; }

        public AnnotatedPhraseDefinition(string name, 
            string xmlSnippet, 
            PhraseDependencies dependencies, 
            Paragraph firstParagraph, 
            ParagraphProperties firstParagraphProperties,
            string groupText, string description) : base(name, xmlSnippet, dependencies, firstParagraph, firstParagraphProperties) 
        {
            GroupText = groupText;
            Description = description;
        }

    }
}
