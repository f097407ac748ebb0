/*
 * Builds small Word documents in memory and checks two document operations. The first checks that
 * rewriting hyperlinks leaves a picture's click link pointing at an existing relationship. The
 * second checks that a phrase cut out between start and end markers brings along the numbering its
 * paragraph style refers to.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using PrivaVia.OpenXml;
using PrivaVia.OpenXml.Merge;
using Xunit;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;

namespace PrivaVia.Tests.Utilities
{
    public class PhraseDocumentTests
    {
        /// <summary>
        /// Disposing the document inside the using writes the package into the stream. The stream
        /// is then rewound so callers read it from the start.
        /// </summary>
        static MemoryStream Docx(Action<MainDocumentPart> fill)
        {
            var stream = new MemoryStream();
            using (var doc = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
            {
                var main = doc.AddMainDocumentPart();
                main.Document = new Document(new Body());
                fill(main);
            }
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Builds a paragraph with one run; the style id is set only when a style is given.
        /// </summary>
        static Paragraph P(string text, string style = null) =>
            new Paragraph(style == null ? null : new ParagraphProperties(new ParagraphStyleId { Val = style }), new Run(new Text(text)));

        [Fact]
        public void A_picture_link_keeps_its_relationship_when_the_hyperlinks_are_rewritten()
        {
            using var stream = Docx(main =>
            {
                var link = main.AddHyperlinkRelationship(new Uri("https://example.org/"), true);
                // The picture's DocProperties carries a HyperlinkOnClick whose Id names the
                // external relationship added just above.
                main.Document.Body.Append(new Paragraph(new Run(new DocumentFormat.OpenXml.Wordprocessing.Drawing(new DW.Inline(
                    new DW.DocProperties(new A.HyperlinkOnClick { Id = link.Id }) { Id = 1U, Name = "Picture" })))));
            });
            using var doc = stream.OpenAndRewriteHyperlinks();

            // The Id is read as it stands after rewriting, and the test requires a hyperlink
            // relationship with that same Id.
            var id = doc.MainDocumentPart.Document.Descendants<A.HyperlinkOnClick>().Single().Id.Value;
            Assert.Contains(doc.MainDocumentPart.HyperlinkRelationships, r => r.Id == id);
        }

        [Fact]
        public void A_phrase_keeps_the_list_numbering_that_its_paragraph_style_names()
        {
            using var stream = Docx(main =>
            {
                // The style 'List' refers to numbering instance 1, which refers to abstract
                // numbering 0. The styled paragraph itself carries no numbering properties.
                main.AddNewPart<StyleDefinitionsPart>().Styles = new Styles(new Style(new StyleName { Val = "List" },
                    new StyleParagraphProperties(new NumberingProperties(new NumberingId { Val = 1 }))) { Type = StyleValues.Paragraph, StyleId = "List" });
                main.AddNewPart<NumberingDefinitionsPart>().Numbering = new Numbering(
                    new AbstractNum(new Level(new NumberingFormat { Val = NumberFormatValues.Decimal }) { LevelIndex = 0 }) { AbstractNumberId = 0 },
                    new NumberingInstance(new AbstractNumId { Val = 0 }) { NumberID = 1 });
                // The marker paragraphs enclose the styled paragraph, and the test expects the
                // repository to find exactly one phrase.
                main.Document.Body.Append(P("$start_<list>$"), P("first item", "List"), P("$end_<list>$"));
            });
            var repository = new PhraseImportDocumentRepository(stream.ToArray());

            using var phrase = new MemoryStream(repository.GetPhraseDefinitionDocument(repository.Phrases.Single()));
            using var doc = WordprocessingDocument.Open(phrase, false);

            var numbering = doc.MainDocumentPart.NumberingDefinitionsPart.Numbering;
            // The phrase document keeps instance id 1 and a single abstract numbering, so the
            // style's reference still resolves.
            Assert.Equal(1, numbering.Elements<NumberingInstance>().Single().NumberID.Value);
            Assert.Single(numbering.Elements<AbstractNum>());
        }
    }
}
