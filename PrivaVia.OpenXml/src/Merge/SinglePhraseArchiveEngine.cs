/*
 * Loads one .docx that holds many phrases into memory and serves their definitions by name to the
 * base engine. Construction validates the path, reads the file into a stream, and parses it.
 * Parsing renumbers bookmark, image, numbering and style ids, normalizes fields, prepares the
 * part, and collects the phrases. The renumbered numbering and styles are kept so that
 * BeforeReplacingPhrases can copy them into a target document. Dispose closes the in-memory
 * document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using PrivaVia.FileHandling;

namespace PrivaVia.OpenXml.Merge
{
    public class SinglePhraseArchiveEngine : BasePhraseEngine, IPhraseEngine, IDisposable
    {
        static readonly Log.ILog logger = Log.LogManager.GetLogger(typeof(SinglePhraseArchiveEngine));

        WordprocessingDocument phraseDocument;
        Dictionary<string, PhraseDefinition> phrases;
        Numbering phraseDocumentNumbering;
        Styles phraseDocumentStyles;

        /// <summary>
        /// These counters are passed by ref to the renumbering methods, which advance them as ids
        /// are assigned.
        /// </summary>
        int nextBookmarkId = 100000;
        int nextNumberingId = 100000;
        int nextStyleId = 10000;
      
        public SinglePhraseArchiveEngine(string phraseFile)
        {
            logger.DebugFormat("Constructing phrase-repository from file {0}", phraseFile);
            ValidateFile(phraseFile);
            LoadPhraseDocument(phraseFile);
            ParsePhraseDocument();
            logger.DebugFormat("Phrase-repository ready");
        }

        /// <summary>
        /// Returns null when no phrase with that name exists.
        /// </summary>
        protected override PhraseDefinition TryGetPhraseDefinition(string phraseName)
        {
            PhraseDefinition pd;
            phrases.TryGetValue(phraseName, out pd);
            return pd;
        }


        public void BeforeReplacingPhrases(MainDocumentPart targetDocument)
        {
            targetDocument.AddNumberingFormats(phraseDocumentNumbering, "privaViaGeneratedId1");
            AddStyles(targetDocument);
        }

        public void AfterReplacingPhrases(MainDocumentPart targetDocument) { }

        void LoadPhraseDocument(string phraseFile)
        {
            logger.Debug("Reading contents of phrase-file");
            var phraseFileContent = Streams.ReadToByteArray(phraseFile, FileShare.ReadWrite);
            // The stream is not disposed here because the opened document keeps reading from it.
            // It is released through Dispose.
            MemoryStream stream = new MemoryStream();
            stream.Write(phraseFileContent, 0, phraseFileContent.Length);
            OpenSettings open = new OpenSettings();
            // With AutoSave off, closing the document does not write the renumbered DOM back into
            // the stream.
            open.AutoSave = false;
            this.phraseDocument = WordprocessingDocumentUtility.OpenAndRewriteHyperlinks(stream, open);
        }

        void ParsePhraseDocument()
        {
            logger.Debug("Parsing content of phrase-document using OpenXml SDK");
            MainDocumentPart mainDocumentPart = phraseDocument.MainDocumentPart;
            mainDocumentPart.RemoveGoBackBookmarks();
            mainDocumentPart.RenumberBookmarks(ref nextBookmarkId);
            // The image parts are gathered after ChangeImageIds, so their keys reflect the new
            // ids. Collection runs last, after the save and normalization, so the phrases capture
            // the final ids.
            mainDocumentPart.ChangeImageIds();

            var imageParts = mainDocumentPart.GetImageParts();
            phraseDocumentNumbering = mainDocumentPart.ChangeNumberingIds(ref nextNumberingId);
            phraseDocumentStyles = mainDocumentPart.ChangeStyleIds(ref nextStyleId);

            mainDocumentPart.Document.Save();

            new DollarFieldNormalizer().NormalizeDollarFields(mainDocumentPart);
            WordTemplateMerger.PreparePartForPhraseInsertion(mainDocumentPart);

            PhraseCollector collector = new PhraseCollector(imageParts);
            this.phrases = collector.CollectPhrases(mainDocumentPart);
        }

        /// <summary>
        /// The extension check is exact and case-sensitive, so "Phrases.DOCX" is rejected.
        /// </summary>
        void ValidateFile(string phraseFile)
        {
            FileInfo fi = new FileInfo(phraseFile);
            if (!fi.Exists)
            {
                string message = string.Format("Phrase file not found: {0}", phraseFile);
                throw new ArgumentException(message);
            }

            if (fi.Extension != ".docx")
            {
                string message = string.Format("Phrase-file must be a docx file: {0}", phraseFile);
                throw new ArgumentException(message);
            }
        }

        /// <summary>
        /// Creates an empty styles part in the target if it has none. It then appends a clone of
        /// each phrase style that the target lacks, so existing target styles always win.
        /// </summary>
        private void AddStyles(MainDocumentPart targetDocumentPart)
        {
            if (phraseDocumentStyles != null)
            {
                if (targetDocumentPart.StyleDefinitionsPart == null)
                {
                    StyleDefinitionsPart stylesPart = targetDocumentPart.AddNewPart<StyleDefinitionsPart>();
                   Styles stylesStyles = new Styles();
                    stylesStyles.Save(stylesPart);
                }

                foreach (Style st in phraseDocumentStyles.OfType<Style>())
                {
                    if (!StyleExists(targetDocumentPart, st))
                    {
                        var s = (Style)st.Clone();
                        targetDocumentPart.StyleDefinitionsPart.Styles.Append(s);
                    }
                }
            }
        }

        private bool StyleExists(MainDocumentPart targetDocument, Style style)
        {
            var s = targetDocument.StyleDefinitionsPart.Styles;
            // A match needs both the same id and the same type, so a paragraph style and a
            // character style sharing an id are both kept.
            return s.Elements<Style>().Any(item => item.StyleId.Value == style.StyleId.Value && item.Type.Value == style.Type.Value);
        }

        public void Dispose()
        {
            if (phraseDocument != null)
            {
                phraseDocument.Close();
                phraseDocument.Dispose();
            }
        }
    }
}
