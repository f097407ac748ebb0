/*
 * Fills a Word template with merge data by copying the file into memory, editing every document
 * part and writing the result to a new file. Merge builds an optional PhraseReplacer and
 * DollarFieldReplacer from the enabled feature flags. MergeDocument then walks each part in a
 * fixed order: normalize dollar fields, move section breaks and split phrase references into their
 * own runs, expand list fields, replace phrases, expand list fields again and replace the
 * remaining dollar fields. The replacers collect used names and error messages along the way, and
 * Merge returns these as a MergeResult.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;
using PrivaVia.FileHandling;
using PrivaVia.ErrorHandling;
using System.Text.RegularExpressions;
using PrivaVia.Utility;

namespace PrivaVia.OpenXml.Merge
{
    public class WordTemplateMerger
    {
        /// <summary>
        /// Localization function used by GetErrorMessage to build the error prefix.
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Matching ignores case, so ".DOCX" is accepted as well as ".docx".
        /// </summary>
        public static HashSet<string> supportedFileTypes = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase) { ".docx", ".dotx", ".docm", ".dotm" };
        /// <summary>
        /// Merge data key whose value, if it is an IEnumerable&lt;string&gt;, supplies the phrase
        /// variant codes.
        /// </summary>
        public const string PhraseVariantKey = "#PhraseVariantKeys";

        public IPhraseEngine PhraseEngine { get; set; }
        public string IntFormat { get; set; }
        public string DecimalFormat { get; set; }
        public string DoubleFormat { get; set; }

        public WordTemplateMerger(IPhraseEngine phraseEngine)
        {
            PhraseEngine = phraseEngine;
        }

        /// <summary>
        /// With None, normalization, run splitting and space preservation still run, but neither
        /// replacer is created.
        /// </summary>
        [Flags]
        public enum MergeFeatures
        {
            None = 0,
            DollarFields = 1,
            Phrases = 2,
            All = DollarFields | Phrases
        }

        public static bool IsFileTypeSupported(string extension)
        {
            // Null, empty or whitespace extensions are rejected before the set lookup.
            if (string.IsNullOrWhiteSpace(extension))
                return false;
            return supportedFileTypes.Contains(extension);
        }

        public static void AssertFileTypeIsSupported(string templateFile)
        {
            // Path.GetExtension keeps the leading dot, so "report.DOCX" gives ".docx", which
            // matches the set entries.
            string extension = Path.GetExtension(templateFile).ToLower();
            if (!IsFileTypeSupported(extension))
            {
                string msg = "The file type of the template ('{0}') is not supported. The following file types are supported: {1}";
                throw new ValidationException(string.Format(msg, extension, string.Join(", ", supportedFileTypes)));
            }
        }

        public static SortedSet<string> ExtractVariantsFromMergeData(IDictionary mergeData)
        {
            SortedSet<string> result = new SortedSet<string>();
            // A missing key, or a value of another type, gives an empty set. Blank entries are
            // skipped, the rest are trimmed, and the SortedSet orders them and drops duplicates,
            // so [" b", "a", "", "b"] becomes {a, b}.
            if( mergeData.Contains(PhraseVariantKey) )
            {
                IEnumerable<string> variants = mergeData[PhraseVariantKey] as IEnumerable<string>;
                if( variants != null )
                {
                    foreach (string s in variants)
                    {
                        if (!string.IsNullOrWhiteSpace(s))
                            result.Add(s.Trim());
                    }
                }
            }
            return result;
        }

        public MergeResult Merge(String inputFile, String outputFile, IDictionary mergeData, bool postponeFieldsStartingWithPrefix = false, List<string> fieldNamePrefixes = null, MergeFeatures enabledFeatures = MergeFeatures.All, bool replaceSignatures = false )
        {
            // The check throws a ValidationException before any file is read.
            AssertFileTypeIsSupported(inputFile);

            DollarFieldNormalizer normalizer = new DollarFieldNormalizer(); // this is always needed, because returned merge fields may not be normalized

            // Either replacer is null when its feature is off; MergeDocument and the result use ?.
            // so the missing step is just skipped.
            PhraseReplacer phraseReplacer = GetPhraseReplacer(enabledFeatures, mergeData);
            DollarFieldReplacer fieldReplacer = GetFieldReplacer(mergeData, postponeFieldsStartingWithPrefix, phraseReplacer, fieldNamePrefixes, enabledFeatures);

            // Read input file into memstream
            byte[] wordsrc = Streams.ReadToByteArray(inputFile, FileShare.ReadWrite);
            // All edits happen on this in-memory copy, and only outputFile is written to disk.
            using (MemoryStream memoryStream = new MemoryStream())
            {
                memoryStream.Write(wordsrc, 0, wordsrc.Length);

                // Update memory stream / memory copy of the word document
                using (WordprocessingDocument wordDocument = memoryStream.OpenAndRewriteHyperlinks())
                {
                    // The document is disposed before the stream is copied, which flushes the
                    // changed parts into memoryStream.
                    MergeDocument(wordDocument, normalizer, fieldReplacer, phraseReplacer, replaceSignatures);
                }

                // Save (updated) memory copy on disk
                using (FileStream fileStream = new FileStream(outputFile, FileMode.Create))
                {
                    // FileMode.Create overwrites an existing output file.
                    memoryStream.WriteTo(fileStream);
                }
            }

            // PhrasesUsed falls back to an empty set when phrases are off, while the used and
            // postponed field lists are null when dollar fields are off.
            return new MergeResult(phraseReplacer?.PhrasesUsed ?? new HashSet<string>(), fieldReplacer?.FieldsUsed, fieldReplacer?.FieldsPostponed, CollectErrors(fieldReplacer, phraseReplacer));
        }

        private void MergeDocument(WordprocessingDocument wordDocument, DollarFieldNormalizer normalizer, DollarFieldReplacer fieldReplacer, PhraseReplacer phraseReplacer, bool replaceSignatures )
        {
            // Called once for the main document part before any part is processed;
            // AfterReplacingPhrases is called once after all parts.
            phraseReplacer?.BeforeReplacingPhrases(wordDocument.MainDocumentPart);

            foreach (OpenXmlPart part in wordDocument.GetDocumentParts())
            {
                normalizer.NormalizeDollarFields(part);

                PreparePartForPhraseInsertion(part);

                // List merge fields are expanded twice, before and after phrase replacement, so
                // list fields that exist only after phrases are inserted are expanded as well.
                fieldReplacer?.ExpandListMergeFields(part);

                phraseReplacer?.ReplacePhrasesInDOM(part, replaceSignatures);

                fieldReplacer?.ExpandListMergeFields(part);

                // Plain dollar fields are replaced last, after both list expansions.
                fieldReplacer?.ReplaceDollarFields(part);

                // needed for footers and headers:
                part.PreserveSpaceInTextElements();
            }

            phraseReplacer?.AfterReplacingPhrases(wordDocument.MainDocumentPart);
        }

        private PhraseReplacer GetPhraseReplacer(MergeFeatures enabledFeatures, IDictionary mergeData)
        {
            // Phrases need both the flag and a PhraseEngine; with no engine the phrase step stays
            // off even when it is requested.
            if (enabledFeatures.HasFlag(MergeFeatures.Phrases) && PhraseEngine != null)
            {
                SortedSet<string> variantCodes = ExtractVariantsFromMergeData(mergeData);
                return new PhraseReplacer(PhraseEngine, variantCodes);
            }
            return null;
        }

        private DollarFieldReplacer GetFieldReplacer(IDictionary mergeData, bool postponeFieldsStartingWithPrefix, PhraseReplacer phraseReplacer, List<String> fieldNamePrefixes, MergeFeatures enabledFeatures)
        {
            if (!enabledFeatures.HasFlag(MergeFeatures.DollarFields))
                return null;
            // IntFormat, DecimalFormat and DoubleFormat are read when Merge runs, so changing them
            // affects only later merges.
            return new DollarFieldReplacer(mergeData, postponeFieldsStartingWithPrefix, fieldNamePrefixes, phraseReplacer, new MergeFieldFormatStrings(IntFormat, DecimalFormat, DoubleFormat) );
        }

        private List<string> CollectErrors(DollarFieldReplacer fieldReplacer, PhraseReplacer phraseReplacer)
        {
            // Field replacer errors come first, then phrase replacer errors.
            List<string> result = new List<string>();
            if (fieldReplacer != null)
                result.AddRange(fieldReplacer.ErrorMessages);
            if( phraseReplacer != null)
                result.AddRange(phraseReplacer.ErrorMessages);
            return result;
        }

        /// <summary>
        /// Both steps must finish before ReplacePhrasesInDOM, which MergeDocument ensures by
        /// calling this earlier for each part; saving the root element writes the changed tree back
        /// into the part.
        /// </summary>
        public static void PreparePartForPhraseInsertion(OpenXmlPart documentPart)
        {
            // Crucial for conditional 'include-section-if-contains-phrase' feature
            InsertExtraParagraphsBeforeSectionBreaks(documentPart);
            // Crucial for conditional conditional feature, because there must be exactly one phrase-reference per Run element.
            IsolatePhraseReferencesInRuns(documentPart);
            // Save changed document
            documentPart.RootElement.Save();
        }

        /// <summary>
        /// Insert extra paragraphs before sectionbreaks. Otherwise the previousParagraph is not recognized by MatchPhrase (included in DocumentFormat.OpenXml 2.7.0 and higher)
        /// </summary>
        private static void InsertExtraParagraphsBeforeSectionBreaks(OpenXmlPart documentPart)
        {
            // Candidates are collected first and changed in a second loop, so the tree is not
            // altered while Descendants is being enumerated.
            List<Paragraph> paragraphsContainingPhrase = new List<Paragraph>();
            foreach (Paragraph p in documentPart.RootElement.Descendants<Paragraph>().Where(p => p.ParagraphProperties != null && p.ParagraphProperties.SectionProperties != null))
            {
                if (p.Descendants<Text>().Any(t => BasePhraseEngine.PhraseRegex.IsMatch(t.Text)))
                {
                    paragraphsContainingPhrase.Add(p);
                }
            }

            // move sectionProperties to new paragraph (inserted AFTER the original paragraph)
            foreach (Paragraph p in paragraphsContainingPhrase)
            {
                // The section properties are deep-cloned onto a new empty paragraph placed right
                // after p and then removed from p, so the section break follows the phrase
                // paragraph instead of sitting inside it.
                SectionProperties sectionProperties = p.ParagraphProperties.SectionProperties.CloneNode(true) as SectionProperties;

                // Insert clone of current paragraph
                Paragraph clone = new Paragraph();
                clone.ParagraphProperties = new ParagraphProperties();
                clone.ParagraphProperties.SectionProperties = sectionProperties;

                p.InsertAfterSelf(clone);

                p.ParagraphProperties.SectionProperties = null;
            }
        }

        // New in v2.7.0 - replacing Paragraph inside a Run caused Exception (Source: PhraseReplacer.ReplaceRunByPhrase).
        /// <summary>
        /// Creates exactly one Run around a PhraseReference ('Single' Word element per Run * PhraseReference * 'Single' Word element per Run).
        /// This is necessary for conditional include-section feature ('/ISIC', described in PhraseReplacer.ReplacePhrasesInDOM()).
        /// </summary>
        private static void IsolatePhraseReferencesInRuns(OpenXmlPart documentPart)
        {
            foreach (Text t in documentPart.RootElement.Descendants<Text>())
            {
                // Only the first phrase match in each Text element is isolated.
                Match m = BasePhraseEngine.PhraseRegex.Match(t.Text);
                if (m.Success)
                {
                    Run oldRun = t.Parent as Run;
                    if (oldRun == null)
                    {
                        // A match whose Text is not directly inside a Run ends the whole loop,
                        // leaving later Text elements in this part unchanged.
                        break;
                    }

                    
                    // If the match starts at index 4 with length 6 in a 15-character text,
                    // characters 0-3 go to runBefore, 4-9 stay in t and 10-14 go to runAfter. When
                    // the match is the whole text, the run is already isolated and is left alone.
                    if (m.Length != t.Text.Length) // Phraseref must be splitted to individual runs
                    {
                        string textBefore = t.Text.Substring(0, m.Index); // Moved to NEW Run 1
                        string textAfter = t.Text.Substring(m.Index + m.Length); // Moved to NEW Run 2

                        // Run with only PhraseReference text
                        t.Text = t.Text.Substring(m.Index, m.Length);

                        Run runBefore = GetRunWithProperties(oldRun);

                        // Add all before-elements in this run
                        Stack<OpenXmlElement> elementsReversed = new Stack<OpenXmlElement>();
                        // Siblings before t are moved into runBefore until the RunProperties
                        // element is reached; they are collected from nearest to farthest, so the
                        // stack restores their document order.
                        OpenXmlElement e = t.PreviousSibling();
                        while (e != null)
                        {
                            if (e is RunProperties)
                                break;

                            elementsReversed.Push(e.CloneNode(true));
                            e.Remove();
                            e = t.PreviousSibling();
                        }

                        runBefore.Append(elementsReversed);
                        // The text before the match comes after the moved siblings, which keeps
                        // the original order.
                        AppendText(runBefore, textBefore);

                        Run runAfter = GetRunWithProperties(oldRun);
                        AppendText(runAfter, textAfter);

                        // Every sibling after t moves into runAfter, behind the trailing text.
                        e = t.NextSibling();
                        while(e!=null)
                        {
                            runAfter.AppendChild(e.CloneNode(true));
                            e.Remove();
                            e = t.NextSibling();
                        }

                        // Replace PhraseRef Text-element with Run with seperate PhraseRef-Text-element
                        oldRun.InsertBeforeSelf(runBefore);
                        // With runBefore already inserted, oldRun now holds only its properties
                        // and t, and sits between runBefore and runAfter.
                        oldRun.InsertAfterSelf(runAfter);
                    }

                }
            }

        }

        /// <summary>
        /// The new run gets a deep copy of the source's RunProperties, so each piece keeps the
        /// formatting without sharing nodes.
        /// </summary>
        private static Run GetRunWithProperties(Run source)
        {
            Run result = new Run();
            if (source.RunProperties != null)
            {
                result.RunProperties = source.RunProperties.CloneNode(true) as RunProperties;
            }
            return result;
        }

        private static void AppendText(Run run, string text)
        {
            // Preserving space keeps spaces at the split point, so a before-text of "Dear " keeps
            // its final space.
            Text newText = new Text(text) { Space = SpaceProcessingModeValues.Preserve };
            run.Append(new OpenXmlElement[] { newText });
        }

        internal static string GetErrorMessage(string expression, string localizedErrorMsg)
        {
            // Expression "x" with message "m" gives the localized "Error in expression 'x'"
            // followed by ": m".
            return _("Error in expression '{0}'", expression) + ": " + localizedErrorMsg;
        }
    }
}
