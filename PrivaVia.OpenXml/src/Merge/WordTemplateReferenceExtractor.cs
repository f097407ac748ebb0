/*
 * Lists the phrase references and dollar fields a Word template uses, without real merge data. It
 * loads the template into memory and runs the same normalizer and replacers as a merge, but with
 * an empty field dictionary and a phrase engine whose phrases are all an empty document, so the
 * replacers only record what they find. The changed document is never saved, so the template file
 * is left as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace PrivaVia.OpenXml.Merge
{
    public class WordTemplateReferenceExtractor
    {
        private static readonly Log.ILog logger = Log.LogManager.GetLogger(typeof(WordTemplateReferenceExtractor));

        private DollarFieldNormalizer normalizer;
        /// <summary>
        /// Phrase engine backed by DummyPhraseProvider, built once and shared by every
        /// GetReferences call.
        /// </summary>
        private IPhraseEngine dummyPhraseEngine;

        public WordTemplateReferenceExtractor()
        {
            normalizer = new DollarFieldNormalizer();
            dummyPhraseEngine = new MultiPhraseFileEngine(new DummyPhraseProvider());
        }

        public bool IsFileTypeSupported(string extension)
        {
            return WordTemplateMerger.IsFileTypeSupported(extension);
        }

        public TemplateReferences GetReferences(String documentTemplateFile)
        {
            logger.Debug("Extracting information on phrases and mergefields from file " + documentTemplateFile);

            WordTemplateMerger.AssertFileTypeIsSupported(documentTemplateFile);

            // Read file into memory, to avoid being locked on disk

            byte[] wordsrc = FileHandling.Streams.ReadToByteArray(documentTemplateFile, FileShare.ReadWrite);
            // Reading the bytes first means the template file is not held open while it is parsed.
            return GetReferences(wordsrc);
        }

        public TemplateReferences GetReferences(byte[] content)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                memoryStream.Write(content, 0, content.Length);

                using (WordprocessingDocument wordDocument = memoryStream.OpenAndRewriteHyperlinks() )
                {
                    return GetReferences(wordDocument);
                }
            }
        }

        private TemplateReferences GetReferences(WordprocessingDocument wordDocument)
        {
            // A new replacer pair for each call keeps the used-name sets of one template out of
            // the next, while the normalizer and engine are shared.
            DollarFieldReplacer fieldReplacer = new DollarFieldReplacer(new Dictionary<string, string>(), false, null, null, null);
            PhraseReplacer phraseReplacer = new PhraseReplacer(dummyPhraseEngine, null);

            foreach (OpenXmlPart part in wordDocument.GetDocumentParts())
            {
                normalizer.NormalizeDollarFields(part);
                // Passes true for replaceSignatures, unlike Merge's default of false.
                phraseReplacer.ReplacePhrasesInDOM(part, true);
                fieldReplacer.ExpandListMergeFields(part);
                fieldReplacer.ReplaceDollarFields(part);
            }
            return new TemplateReferences(phraseReplacer.PhrasesUsed, fieldReplacer.FieldsUsed);
        }


        /// <summary>
        /// We don't know the actual phrases used, but can create dummy ones to populate PhraseReplacer.PhrasesUsed correctly.
        /// </summary>
        private class DummyPhraseProvider : IPhraseContentProvider
        {
            private byte[] dummyDocumentContent;

            /// <summary>
            /// The empty document is built once, and every phrase name gets this same byte array.
            /// </summary>
            public DummyPhraseProvider()
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (WordprocessingDocument doc = WordprocessingDocument.Create(ms, WordprocessingDocumentType.Document))
                    {
                        doc.AddMainDocumentPart();
                        Document document = new Document(new Body());
                        doc.MainDocumentPart.Document = document;
                    }
                    dummyDocumentContent = ms.ToArray();
                }
            }

            public byte[] GetPhraseDefinitionContent(string phraseName)
            {
                return dummyDocumentContent;
            }

            /// <summary>
            /// The content is fixed, so these hooks have no setup or cleanup to do.
            /// </summary>
            public void BeforeReplacingPhrases()
            { }

            public void AfterReplacingPhrases()
            { }
        }
    }
}
