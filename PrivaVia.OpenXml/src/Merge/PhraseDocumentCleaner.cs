using System.IO;
using System.Linq;
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Packaging;
using PrivaVia.FileHandling;

namespace PrivaVia.OpenXml.Merge
{
    public class PhraseDocumentCleaner
    {
        /// <summary>
        /// Removes things like headers and footers from files that
        /// are used for phrase-definitions. Headers and footers are
        /// not expected in phrase-files, and can cause issues when
        /// users copy and paste content in the Word editor.
        /// </summary>
        public byte[] CleanPhraseDefinitionBeforeSaving(byte[] content)
        {
            // The content is copied into a growable stream because the document is opened for
            // editing and rewritten in place.
            using (MemoryStream input = new MemoryStream())
            {
                input.Write(content, 0, content.Length);
                using (WordprocessingDocument document = WordprocessingDocumentUtility.OpenAndRewriteHyperlinks(input))
                {
                    MainDocumentPart main = document.MainDocumentPart;
                    // With no main document part there is nothing to strip, so the input is
                    // returned unchanged.
                    if (main == null)
                        return content;

                    if (main.HeaderParts != null)
                    {
                        // The header and footer reference elements are removed as well as the
                        // parts, since the references would otherwise point at relationship ids
                        // that no longer exist.
                        main.DeleteParts(main.HeaderParts);
                        main.Document.Descendants<HeaderReference>().ToList().ForEach(reference => reference.Remove());
                    }

                    if (main.FooterParts != null)
                    {
                        main.DeleteParts(main.FooterParts);
                        main.Document.Descendants<FooterReference>().ToList().ForEach(reference => reference.Remove());
                    }
                }

                // Read after the document is disposed so the changes have been flushed into the
                // stream.
                return input.ToArray();
            }
        }
    }

}
