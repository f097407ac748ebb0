/*
 * Turns a selection of phrase definitions into one Word document. ExportPhrases has
 * WriteTemplateForExport build an intermediate docx whose body holds, for each phrase, a heading,
 * a description, a groups line and a marked phrase reference. It then runs WordTemplateMerger over
 * it with a MultiPhraseFileEngine that uses this object as its content provider. That engine pulls
 * each referenced phrase's stored document through GetPhraseDefinitionContent. The allPhrases list
 * is shared state: selection works by id and content lookup by name.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using PrivaVia.Product.F2.Common;
using PrivaVia.Windows.FileHandling;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Collections.Generic;
using System.Linq;
using log4net;
using PrivaVia.Product.F2.Common.Templates;
using PrivaVia.OpenXml.Merge;
using System.IO;
using PrivaVia.OpenXml;
using PrivaVia.Utility;
using PrivaVia.ErrorHandling;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Castle;

namespace PrivaVia.Cabinet.Server.Server.Templates
{
    /// <summary>
    /// Serves as the phrase content source for the merge engine, answering every name lookup from
    /// the same allPhrases list that the export was built from.
    /// </summary>
    internal class PhraseExporter : IPhraseContentProvider
    {
        private readonly PhraseDefinitionListDTO allPhrases;
        private readonly EnumType.EnumTypeItemsHandler enumTypeItemsHandler;
        /// <summary>
        /// Localizes messages shown to the user, such as the empty-selection validation error.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);
        private static readonly ILog logger = LogManager.GetLogger(typeof(PhraseExporter));

        public PhraseExporter(PhraseDefinitionListDTO allPhrases)
        {
            this.allPhrases = allPhrases;

            var currentUser = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            enumTypeItemsHandler = new EnumType.EnumTypeItemsHandler();
        }

        public byte[] ExportPhrases(List<int> phraseIds)
        {
            logger.Info("Exporting phrases");
            // Both temporary files are disposed when the method returns, so the output bytes must
            // be read inside this block.
            using (var intermediateFile = new TemporaryFile(null, ".docx", false))
            using (var outputFile = new TemporaryFile(null, ".docx", false))
            {
                var phraseEngine = new MultiPhraseFileEngine(this);
                phraseEngine.StyleBehaviour = MultiPhraseFileEngine.StyleBehaviourType.KeepStyleIds;

                // generate new template with each phrase being in the template
                WriteTemplateForExport(intermediateFile.FilePath, phraseIds, phraseEngine);

                var merger = new WordTemplateMerger(phraseEngine);
                logger.Debug("Running merge-engine to replace phrase-references with their definition in the export-file.");
                // No key/value pairs are passed, so the merge works only from the phrase
                // references written into the intermediate file.
                var result = merger.Merge(intermediateFile.FilePath, outputFile.FilePath, new Dictionary<string, string>());
                logger.Debug("Done");

                return File.ReadAllBytes(outputFile.FilePath);
            }
        }

        /// <summary>
        /// Write a template which has each phrase from the database in it
        /// </summary>
        /// <param name="outputFile"></param>
        /// <param name="phraseIds"></param>
        private void WriteTemplateForExport(string outputFile, IEnumerable<int> phraseIds, IPhraseEngine phraseEngine)
        {
            logger.Debug("Producing template containing references to all phrases");
            // Order phrases by name to make it easier to find the correct one
            var idsToExport = new HashSet<int>(phraseIds);
            // The HashSet collapses duplicate ids, and ids with no match in allPhrases are
            // dropped. Ordering ignores case, so "alpha" sorts before "Beta".
            var orderedPhrases = allPhrases.Elements.Where(p => idsToExport.Contains(p.Id)).OrderBy(p => p.Name, StringComparer.InvariantCultureIgnoreCase);
            var firstPhrase = orderedPhrases.FirstOrDefault();
            // An empty selection, or one where no id matches, stops the export here, before any
            // document is opened.
            if (firstPhrase == null)
                throw new ValidationException(_("Please select at least one phrase to export."));
            using (var memoryStream = new MemoryStream())
            {
                // The first phrase's stored document is the base, so its styles and settings carry
                // into the export.
                using (var doc = GetEmptyDocumentForExport(memoryStream, firstPhrase.PhraseDocumentId))
                {
                    var body = doc.MainDocumentPart.Document.Body;
                    // The style is created once, before the loop, and every phrase name paragraph
                    // shares it.
                    var phraseDefinitionStyleId = AddPhraseDefinitionStyle(doc);
                    foreach (var phrase in orderedPhrases)
                    {
                        // Add three paragraphs that define the phrase: Name, description and groups.
                        AddParagraphsDefiningPhrase(phrase, body, phraseDefinitionStyleId, phraseEngine);
                    }
                    // Saves the document into memoryStream. The stream is copied to disk only
                    // after the document is disposed, so the package is fully written by then.
                    doc.MainDocumentPart.Document.Save();
                }
                using (var fs = new FileStream(outputFile, FileMode.Create))
                    memoryStream.WriteTo(fs);
            }
        }

        private void AddParagraphsDefiningPhrase(PhraseDefinitionDTO phrase, Body body, string phraseDefinitionStyleId, IPhraseEngine phraseEngine)
        {
            // Groups whose title lookup gives null or empty are left out. For example, ids whose
            // titles are "A", null and "C" produce "A, C".
            var groups = phrase.GroupEnumIds.Select(GetActiveGroupEnumTitle).Where(s => !string.IsNullOrEmpty(s));
            var groupsDescription = string.Join(", ", groups);
            body
                .Append(
                    // Name
                    new Paragraph(
                        new ParagraphProperties(new ParagraphStyleId() { Val = phraseDefinitionStyleId }),
                        new Run(new Text(phrase.Name))),
                    // Description
                    new Paragraph(
                        new ParagraphProperties(new Justification() { Val = JustificationValues.Left }),
                        new Run(GetElementsForDescriptionText(phrase.Description))),
                    // Groups
                    new Paragraph(
                        new ParagraphProperties(new Justification() { Val = JustificationValues.Left }),
                        new Run(new Text("Groups: "), new Text(groupsDescription)))
                );

            // For a phrase named Intro, the single run reads
            // "$start_<Intro>$$phrase:Intro$$end_<Intro>$". The phrase reference between the two
            // marks is what the merge replaces with the stored content.
            string startMark = "$start_<" + phrase.Name + ">$",
                endMark = "$end_<" + phrase.Name + ">$",
                text = "$phrase:" + phrase.Name + "$";
            var p = new Paragraph(
                    new Run(
                        new Text(startMark),
                        new Text(text),
                        new Text(endMark))
                );

            // Get first paragraph-properties from the phrase definition and add them to the paragraph
            var definition = phraseEngine.GetPhraseDefinition(phrase.Name, Enumerable.Empty<string>()).PhraseDefinition;
            var lastParagraphProperties = definition?.FirstParagraphProperties;
            if (lastParagraphProperties != null)
            {
                p.PrependChild(lastParagraphProperties.CloneNode(true));
            }
            body.Append(p);
        }

        /// <summary>
        /// Yields text pieces for a single run. A null description gives only the label, and "a\nb"
        /// gives the label, "a", a Break and "b". The Run constructor consumes this lazy sequence.
        /// </summary>
        private IEnumerable<OpenXmlElement> GetElementsForDescriptionText(string description)
        {
            yield return new Text("Description: ");
            if (description != null)
            {
                // Both Windows and Unix line endings split. StringSplitOptions.None keeps empty
                // lines, so a blank line becomes two breaks in a row.
                var lines = description.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                for (var i = 0; i < lines.Length; i++)
                {
                    yield return new Text(lines[i]);
                    if (i < lines.Length - 1)
                        yield return new Break();
                }
            }
        }

        /// <summary>
        /// Returns an open document over the caller's memoryStream, and the caller must dispose it.
        /// All body content is removed, along with images, hyperlink relationships and numbering,
        /// while styles stay.
        /// </summary>
        private WordprocessingDocument GetEmptyDocumentForExport(MemoryStream memoryStream, long documentId)
        {
            var docBytes = DocHandler.GetDocumentContent(documentId, new DBHandler());
            memoryStream.Write(docBytes, 0, docBytes.Length);

            var wpDocument = WordprocessingDocumentUtility.Open(memoryStream, _ => new Uri("http://empty"), null);
            var mainPart = wpDocument.MainDocumentPart;
            mainPart.Document.Body.RemoveAllChildren();
            if (mainPart.ImageParts.Any())
                mainPart.DeleteParts(mainPart.ImageParts);

            // remove hyperlinks with urls to prevent warnings when reading the exported doc
            mainPart.HyperlinkRelationships.ToList().ForEach(l => mainPart.DeleteReferenceRelationship(l));

            if (mainPart.NumberingDefinitionsPart != null)
                mainPart.DeletePart(mainPart.NumberingDefinitionsPart);

            return wpDocument;
        }
        private string GetActiveGroupEnumTitle(int groupEnumId)
        {
            // A missing item yields null, and the caller filters that out.
            var item = enumTypeItemsHandler.GetItemByIdLocalized(groupEnumId, false);
            return item?.Title;
        }

        /// <summary>
        /// Safe to call more than once. An existing "ParagraphDefinition" style is reused rather
        /// than added twice.
        /// </summary>
        private string AddPhraseDefinitionStyle(WordprocessingDocument doc)
        {
            var styleId = "ParagraphDefinition";
            var styles = doc.MainDocumentPart.StyleDefinitionsPart.Styles;
            var alreadyExists = styles.Elements<Style>().Any(s => s.StyleId == styleId);
            if (alreadyExists)
                return styleId;
            // Bases the new style on the document's default paragraph style, or on "Normal" when
            // no style is marked as default.
            var basicStyle = styles.Elements<Style>().FirstOrDefault(s => s.Default && s.Type == StyleValues.Paragraph)?.StyleId ?? "Normal";//hämtar basic stylen som vi ska baseera på. ex. Normal
            // Outline level 0 makes phrase names top-level headings in navigation. Font size
            // values count half-points, so "32" gives 16 pt.
            var defenitionStyle = new Style(
                    new Name() { Val = styleId },
                    new BasedOn() { Val = basicStyle },
                    new NextParagraphStyle() { Val = basicStyle },//Nästa styllen som ska användas
                    new StyleParagraphProperties(
                        new KeepNext(),
                        new KeepLines(),
                        new SpacingBetweenLines { Before = "240", After = "0" }, // 12 pt space before
                        new OutlineLevel() { Val = 0 }),
                    new StyleRunProperties(
                        new RunFonts() { AsciiTheme = ThemeFontValues.MajorHighAnsi, EastAsiaTheme = ThemeFontValues.MajorEastAsia, HighAnsiTheme = ThemeFontValues.MajorHighAnsi, ComplexScriptTheme = ThemeFontValues.MajorBidi },
                        new Color() { Val = "2E74B5" },//hex
                        new FontSize() { Val = "32" },
                        new FontSizeComplexScript() { Val = "32" })
                )
            { Type = StyleValues.Paragraph, CustomStyle = true, StyleId = styleId };
            doc.MainDocumentPart.StyleDefinitionsPart.Styles.Append(defenitionStyle);
            return styleId;
        }

        /// <summary>
        /// Called back by the merge engine for each referenced name. It returns null for an unknown
        /// name, and otherwise the raw bytes of that phrase's stored document.
        /// </summary>
        public byte[] GetPhraseDefinitionContent(string phraseName)
        {
            var phrase = FindPhrase(phraseName);
            if (phrase == null)
                return null;

            return DocHandler.GetDocumentContent(phrase.PhraseDocumentId, new DBHandler());
        }

        private PhraseDefinitionDTO FindPhrase(string phraseName)
        {
            // Name matching ignores case. If two definitions share a name, the first in list order
            // is returned.
            return allPhrases.Elements.FirstOrDefault(p => p.Name.Equals(phraseName, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Lifecycle hooks required by the provider interface. This exporter needs no setup or
        /// cleanup around replacement.
        /// </summary>
        public void BeforeReplacingPhrases()
        {
            // nothing to do
        }

        public void AfterReplacingPhrases()
        {
            // nothing to do
        }
    }
}
