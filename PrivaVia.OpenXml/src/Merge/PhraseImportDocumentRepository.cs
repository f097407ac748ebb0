/*
 * Reads an import document once and splits it into named phrases, each with "Groups" and
 * "Description" annotations taken from the paragraphs above it. The same pass clears the document
 * body and stores the result as a shell. That shell keeps the package's other parts, such as
 * styles, numbering and images. GetPhraseDefinitionDocument reuses the shell to build a standalone
 * document for a single phrase. It then prunes the images and numbering definitions that the new
 * body does not reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Packaging;
using PrivaVia.FileHandling;

namespace PrivaVia.OpenXml.Merge
{
    public class PhraseImportDocumentRepository
    {
        static readonly Log.ILog logger = Log.LogManager.GetLogger(typeof(PhraseImportDocumentRepository));
        static Regex relIdRegex = new Regex(@"r:id=""(?<id>.*?)""");
        /// <summary>
        /// Shared starting point for every generated phrase document, so each one begins with the
        /// same styles, numbering and parts.
        /// </summary>
        readonly byte[] strippedImportDocumentContent;
        /// <summary>
        /// Keyed by phrase name, with case-insensitive comparison under the invariant culture.
        /// </summary>
        readonly Dictionary<string, AnnotatedPhraseDefinition> phrases;

        public List<AnnotatedPhraseDefinition> Phrases
        {
            // Builds a new list on each call, so adding or removing entries in it leaves the
            // repository's dictionary unchanged.
            get { return new List<AnnotatedPhraseDefinition>(phrases.Values); }
        }

        public PhraseImportDocumentRepository(byte[] importDocumentContent)
        {
            logger.Info("Collecting phrases from file");

            using (MemoryStream input = new MemoryStream())
            {
                // The bytes are written into an expandable MemoryStream so the package can be
                // modified and saved back into it.
                input.Write(importDocumentContent, 0, importDocumentContent.Length);

                using (WordprocessingDocument document = WordprocessingDocumentUtility.OpenAndRewriteHyperlinks(input))
                {
                    MainDocumentPart mainDocumentPart = document.MainDocumentPart;
                    // Normalization runs before collection, so the collector works on the
                    // normalized field text.
                    new DollarFieldNormalizer().NormalizeDollarFields(mainDocumentPart);
                    // An empty image-part map is passed here, whereas SinglePhraseArchiveEngine
                    // passes the document's image parts.
                    PhraseCollector collector = new PhraseCollector(new Dictionary<string, ImagePart>());
                    phrases = ParsePhrasesFromImportDocument(mainDocumentPart, collector);
                    // The body is cleared only after parsing, because parsing reads it. ToArray
                    // runs after the document is disposed, so the saved package is complete in the
                    // stream.
                    mainDocumentPart.Document.Body.RemoveAllChildren();
                    mainDocumentPart.Document.Save();
                }

                strippedImportDocumentContent = input.ToArray();
            }

            logger.Info(string.Format("Found {0} phrases", phrases.Count));
        }

        /// <summary>
        /// If two definitions have names that differ only by case, the one enumerated later
        /// overwrites the earlier one in the result.
        /// </summary>
        Dictionary<string, AnnotatedPhraseDefinition> ParsePhrasesFromImportDocument(MainDocumentPart mainDocumentPart, PhraseCollector phraseCollector)
        {
            var phraseDefinitions = phraseCollector.CollectPhrases(mainDocumentPart);
            var importPhrases = new Dictionary<string, AnnotatedPhraseDefinition>(StringComparer.InvariantCultureIgnoreCase);

            foreach (var defn in phraseDefinitions.Values)
            {
                importPhrases[defn.Name] = ParseAnnotations(defn);
            }

            return importPhrases;
        }

        AnnotatedPhraseDefinition ParseAnnotations(PhraseDefinition phrase)
        {
            string groups = ParseStringAnnotation(phrase.FirstParagraph, "Groups");
            string description = ParseStringAnnotation(phrase.FirstParagraph, "Description");

            return new AnnotatedPhraseDefinition(phrase.Name, phrase.XmlSnippet, phrase.Dependencies, phrase.FirstParagraph, phrase.FirstParagraphProperties, groups, description);
        }

        /// <summary>
        /// Walks backwards through the paragraphs before the phrase's first paragraph and stops at
        /// any paragraph containing "$start_&lt;". The nearest paragraph whose text starts with the
        /// annotation name plus ":" wins. Its text is rebuilt from the Text and Break children of
        /// its runs, with each Break becoming a newline, and the prefix is then cut off and the
        /// result trimmed. For example, "Groups: Finance" gives "Finance". A null paragraph, or no
        /// match, yields an empty string.
        /// </summary>
        string ParseStringAnnotation(Paragraph firstParagraph, string annotationId)
        {
            string annotationName = annotationId + ":";
            if (firstParagraph == null)
                return string.Empty;
            Paragraph prev = firstParagraph;
            while ((prev = prev.PreviousSibling<Paragraph>()) != null)
            {
                string txt = prev.InnerText;
                if (txt.Contains("$start_<"))
                    break;

                if (txt.StartsWith(annotationName))
                {
                    StringBuilder b = new StringBuilder();
                    foreach (var run in prev.Elements<Run>())
                    {
                        foreach (var child in run.Elements())
                        {
                            if (child is Text)
                                b.Append(((Text)child).Text);
                            else if (child is DocumentFormat.OpenXml.Wordprocessing.Break)
                                b.Append(System.Environment.NewLine);
                        }
                    }

                    return b.ToString().Substring(annotationName.Length).Trim();
                }
            }

            return string.Empty;
        }


        /// <summary>
        /// Appends a placeholder paragraph containing the text "XXX" to the empty shell and saves.
        /// It then rewrites the main part's raw XML, replacing the placeholder with the phrase's
        /// XML snippet. Finally it prunes images and numbering definitions that the new body no
        /// longer references.
        /// </summary>
        public byte[] GetPhraseDefinitionDocument(PhraseDefinition phrase)
        {
            logger.Debug("Producing phrase-definition document for phrase " + phrase.Name);

            using (MemoryStream input = new MemoryStream())
            {
                input.Write(strippedImportDocumentContent, 0, strippedImportDocumentContent.Length);

                using (WordprocessingDocument document = WordprocessingDocument.Open(input, true))
                {
                    MainDocumentPart mainDocumentPart = document.MainDocumentPart;
                    Paragraph paragraph = new Paragraph();
                    if (phrase.FirstParagraphProperties != null)
                    {
                        // A clone is appended, which leaves the phrase's own properties node
                        // untouched.
                        paragraph.Append(phrase.FirstParagraphProperties.CloneNode(true));
                    }

                    paragraph.Append(new Run(new Text("XXX")));
                    mainDocumentPart.Document.Body.Append(paragraph);
                    // The save must come first, so that the placeholder exists in the part stream
                    // read below.
                    mainDocumentPart.Document.Save();


                    string xml = null;
                    using (StreamReader sr = new StreamReader(mainDocumentPart.GetStream()))
                    {
                        xml = sr.ReadToEnd();
                    }

                    xml = xml.Replace("XXX", phrase.XmlSnippet);
                    // FileMode.Create truncates the part, so the new XML fully replaces the old
                    // content.
                    using (StreamWriter sw = new StreamWriter(mainDocumentPart.GetStream(FileMode.Create)))
                    {
                        sw.Write(xml);
                    }

                    mainDocumentPart.PreserveSpaceInTextElements();
                    mainDocumentPart.Document.Save();

                    // Pruning runs last so it sees the final body that includes the inserted
                    // snippet.
                    RemoveUnreferencedImages(mainDocumentPart);
                    RemoveUnusedNumberings(mainDocumentPart);
                }
                
                return input.ToArray();
            }
        }

        /// <summary>
        /// For each image relationship id, the method scans every body element for an attribute
        /// with prefix "r" and that value, such as r:embed="rId7". If no element has one, the part
        /// is deleted. The body descendants are re-enumerated for each image, so the cost grows
        /// with the number of images times the number of elements.
        /// </summary>
        void RemoveUnreferencedImages(MainDocumentPart mainDocumentPart)
        {
            logger.Debug("Removing unsed images from phrase definition document");

            Dictionary<string, ImagePart> imageParts = mainDocumentPart.GetImageParts();

            foreach (string imageId in imageParts.Keys)
            {
                var descendants = mainDocumentPart.Document.Body.Descendants();
                if (!descendants.Any(e => e.HasAttributes && e.GetAttributes().Any(a => a.Prefix == "r" && a.Value == imageId)))
                    mainDocumentPart.DeletePart(imageId);
            }
        }

        /// <summary>
        /// Keeps only the numbering that is reachable. It first collects the numId values used in
        /// the body and in the style definitions and removes every num instance whose id is not in
        /// that set. Only then does it collect the abstractNumId values of the remaining instances
        /// and remove the other abstract definitions. For example, if the body uses numId 3 only,
        /// and nums 3 and 4 point to abstract definitions 1 and 2, num 4 is removed first and
        /// abstract definition 2 after it.
        /// </summary>
        void RemoveUnusedNumberings(MainDocumentPart mainDocumentPart)
        {
            logger.Debug("Removing unsed numbering-formats from the phrase-definition document");
            if (mainDocumentPart.NumberingDefinitionsPart == null || mainDocumentPart.NumberingDefinitionsPart.Numbering == null)
                return;

            var numbering = mainDocumentPart.NumberingDefinitionsPart.Numbering;
            numbering.RemoveAllChildren<NumberingIdMacAtCleanup>();

            // When there is no styles part, the fallback is an empty sequence, so only the ids
            // used in the document are counted.
            var numberingIds = mainDocumentPart.Document.Descendants<NumberingId>()
                .Concat(mainDocumentPart.StyleDefinitionsPart?.Styles?.Descendants<NumberingId>() ?? Enumerable.Empty<NumberingId>())
                .Select(n => n.Val.Value).ToHashSet();

            var unusedNumberingInstances = numbering.Descendants<NumberingInstance>()
                .Where(n => n.NumberID != null && !numberingIds.Contains(n.NumberID.Value)).ToList();

            logger.Debug($"Found {unusedNumberingInstances.Count} unused NumberingInstance-elements");
            unusedNumberingInstances.ForEach(n => n.Remove());

            var abstractNumIds = numbering.Descendants<AbstractNumId>()
                .Select(a => a.Val.Value).ToHashSet();

            var unusedAbstractNums = numbering.Descendants<AbstractNum>()
                .Where(a => a.AbstractNumberId != null && !abstractNumIds.Contains(a.AbstractNumberId.Value)).ToList();

            logger.Debug($"Found {unusedAbstractNums.Count} unused AbstractNum-elements");
            unusedAbstractNums.ForEach(a => a.Remove());
        }
    }

}
