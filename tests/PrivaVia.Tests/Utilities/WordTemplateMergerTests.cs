/*
 * Merges Word templates built in a temporary folder with hashtables of values through
 * WordTemplateMerger. Each test checks the merged text, its validity under the Open XML validator,
 * and the merger's report of used, postponed and failed fields. The settings provider is reset in
 * the constructor, and the class belongs to the 'AppSettingsProvider' collection.
 */
using System.Collections;
using System.Collections.Specialized;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using PrivaVia.OpenXml;
using PrivaVia.OpenXml.Merge;
using PrivaVia.Utility;
using Xunit;

namespace PrivaVia.Tests.Utilities
{
    [Collection("AppSettingsProvider")]
    public class WordTemplateMergerTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "merge-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// Starting every test from empty settings keeps one test's values from reaching the merger
        /// in another.
        /// </summary>
        public WordTemplateMergerTests() => AppSettingsProvider.Initialize(new NameValueCollection());

        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>A docx whose body holds one paragraph per text, each split over runs as Word does.</summary>
        string MakeTemplate(Func<OpenXmlElement[]> body)
        {
            var path = Path.Combine(dir, "template.docx");
            using (var doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
            {
                doc.AddMainDocumentPart().Document = new Document(new Body(body()));
            }
            return path;
        }

        /// <summary>
        /// Each argument becomes its own run with preserved spaces, so a field can be split across
        /// runs as Word splits it.
        /// </summary>
        static Paragraph P(params string[] runs) => new Paragraph(runs.Select(r => new Run(new Text(r) { Space = SpaceProcessingModeValues.Preserve })));

        /// <summary>
        /// Joins the paragraph texts with '|' so the assertions can see paragraph boundaries.
        /// </summary>
        static string BodyText(string path)
        {
            using (var doc = WordprocessingDocument.Open(path, false))
                return string.Join("|", doc.MainDocumentPart.Document.Body.Descendants<Paragraph>().Select(p => p.InnerText));
        }

        [Fact]
        public void Merge_fills_dollar_fields_split_over_runs_with_the_values()
        {
            // '$name' and '$,' sit in separate runs. The second paragraph ends in a literal '<&
            // co>' that is no field and must survive as text.
            var template = MakeTemplate(() => new OpenXmlElement[] { P("Dear $name", "$,"), P("Case $dossier_title$ <& co>") });
            var output = Path.Combine(dir, "out.docx");

            // The newline in the value is dropped, giving 'AnnaHansen'. The ampersand in 'A & B'
            // ends up as plain text, and the validator check confirms the document is still well
            // formed.
            var result = new WordTemplateMerger(null).Merge(template, output, new Hashtable { { "name", "Anna\nHansen" }, { "dossier_title", "A & B" } });

            Assert.Equal("Dear AnnaHansen,|Case A & B <& co>", BodyText(output));
            Assert.False(new OpenXMLValidator().ValidateWordDocument(output).HasErrors);
            Assert.Empty(result.ErrorMessages);
            Assert.Equal(new[] { "dossier_title", "name" }, result.FieldsUsed.OrderBy(f => f));
        }

        [Fact]
        public void Merge_repeats_list_rows_formats_dates_postpones_prefixes_and_reports_unknown_fields()
        {
            // The table row reads list item fields, one of them with a date format. The paragraph
            // mixes a prefixed field, an unknown field, and two date-formatted fields, one of
            // which holds a string.
            var template = MakeTemplate(() => new OpenXmlElement[]
            {
                new Table(new TableProperties(), new TableGrid(new GridColumn(), new GridColumn()), new TableRow(new TableCell(P("$[parties].Name$")), new TableCell(P("$[parties].Born.date(yyyy-MM-dd)$")))),
                P("$party_email$ $missing$ $when.date(yyyy)$ $title.date(yyyy)$"),
            });
            var output = Path.Combine(dir, "out.docx");
            // The item keys are lower case while the template writes 'Name' and 'Born'. The
            // expected rows show the lookup ignores case for list item fields.
            var data = new Hashtable
            {
                { "parties", new List<Hashtable> { new Hashtable { { "name", "Anna" }, { "born", new DateTime(1980, 1, 2) } }, new Hashtable { { "name", "Bo" }, { "born", new DateTime(1990, 3, 4) } } } },
                { "when", new DateTime(2024, 5, 6) },
                { "title", "x" },
            };

            // The fourth argument is true and 'party_' is given as a prefix. '$party_email$'
            // therefore stays in the text and is listed in FieldsPostponed.
            var result = new WordTemplateMerger(null).Merge(template, output, data, true, new List<string> { "party_" });

            using (var doc = WordprocessingDocument.Open(output, false))
            {
                var rows = doc.MainDocumentPart.Document.Body.Descendants<TableRow>().Select(r => string.Join(";", r.Descendants<TableCell>().Select(c => c.InnerText)));
                // The single template row is repeated once per list item, in list order.
                Assert.Equal(new[] { "Anna;1980-01-02", "Bo;1990-03-04" }, rows);
            }
            Assert.False(new OpenXMLValidator().ValidateWordDocument(output).HasErrors);
            var last = BodyText(output).Split('|').Last();
            // '$missing$' stays as written and the date field formats to its year. The string
            // formatted as a date becomes '***'. The two failures give one error message each, in
            // template order.
            Assert.StartsWith("$party_email$ $missing$ 2024 *** ", last);
            Assert.Equal(new[] { "party_email" }, result.FieldsPostponed);
            Assert.Equal(2, result.ErrorMessages.Count);
            Assert.Contains("missing", result.ErrorMessages[0]);
            Assert.Contains("title", result.ErrorMessages[1]);
        }
    }
}
