/*
 * Finds $phrase:name$ (or $frase:name$) markers in document XML, and optionally $signature:name$
 * markers, and replaces each with the XML snippet of a phrase definition that a subclass supplies
 * through TryGetPhraseDefinition. Lookup tries name%variant for each variant key in order, then
 * falls back to the bare name. Each found snippet gets its wp:docPr ids renumbered from a
 * per-instance counter. Each replace call gathers its own set of used phrase names, error messages
 * and image dependencies, and afterwards adds the images to the target part under their
 * relationship ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PrivaVia.Log;
using PrivaVia.Utility;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;

namespace PrivaVia.OpenXml.Merge
{
    public abstract class BasePhraseEngine
    {

        /// <summary>
        /// Localizer used to build the "Unknown phrase" error text.
        /// </summary>
        protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        // NOTE: result of this method will never be null
        public PhraseRepositoryLookupResult GetPhraseDefinition(
            string phraseName,
            IEnumerable<string> phraseVariantKeys)
        {
            PhraseDefinition phraseDefinition = null;
            string phraseUsed = null;
            bool phraseVariantMatched = false;
            // A name that already contains '%' is taken as an explicit variant name, so the
            // variant keys are skipped and only the exact name is tried below.
            if (!phraseName.Contains('%'))
            {
                // A null key list counts as empty. With name Intro and keys [nl, en], this tries
                // Intro%nl and then Intro%en; the first hit wins and becomes VariantUsed.
                foreach (var phraseVariantKey in phraseVariantKeys ?? Enumerable.Empty<string>())
                {
                    var fullPhraseName = GetFullPhraseName(phraseName, phraseVariantKey);
                    phraseDefinition = TryGetPhraseDefinition(fullPhraseName);
                    if (phraseDefinition != null)
                    {
                        phraseUsed = fullPhraseName;
                        phraseVariantMatched = true;
                        break;
                    }
                }
            }
            // Falls back to the bare name; if that also fails, phraseUsed stays null.
            if (!phraseVariantMatched)
            {
                phraseDefinition = TryGetPhraseDefinition(phraseName);
                if (phraseDefinition != null)
                {
                    phraseUsed = phraseName;
                }
            }
            // Patching passes null through, so Found below is false exactly when no lookup
            // succeeded.
            phraseDefinition = PatchPhraseDefinitionBeforeInserting(phraseDefinition);
            return new PhraseRepositoryLookupResult
                   {
                       Found = phraseDefinition != null,
                       PhraseDefinition = phraseDefinition,
                       VariantUsed = phraseUsed
                   };

        }

        protected abstract PhraseDefinition TryGetPhraseDefinition(string phraseName);

        private string GetFullPhraseName(string phraseName, string variant)
        {
            return $"{phraseName}%{variant}";
        }

        /// <summary>
        /// Rewrites the part's XML text in place, then reloads the root element so the in-memory
        /// DOM reflects that text before images are added and the part is saved.
        /// </summary>
        public ReplacePhrasesResult ReplacePhrasesInDOM(OpenXmlPart documentPart, IEnumerable<string> phraseVariantKeys, bool replaceSignatures)
        {
            var phrasesUsed = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
            var errors = new List<string>();
            var dependencies = new PhraseDependencies();
            string modifiedXml = null;
            documentPart.ModifyPart(text =>
                                       {
                                           modifiedXml = ReplacePhrases(text, phraseVariantKeys, replaceSignatures, phrasesUsed, errors, dependencies);
                                           return modifiedXml;
                                       }
            );
            // must reload the document XML so that the modified document is not overwritten when saved
            documentPart.RootElement.Reload();

            AddPhraseDependencies(documentPart, dependencies);

            documentPart.RootElement.Save();

            return new ReplacePhrasesResult(phrasesUsed, errors, modifiedXml);
        }


        /// <summary>
        /// Unlike ReplacePhrasesInDOM, this leaves the part's XML alone and only adds the image
        /// dependencies to it; the caller must use the returned XML.
        /// </summary>
        public ReplacePhrasesResult ReplacePhrasesInXml(string xml, OpenXmlPart containingDocumentPart, IEnumerable<string> phraseVariantKeys, bool replaceSignatures)
        {
            var phrasesUsed = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
            var errors = new List<string>();
            var dependencies = new PhraseDependencies();
            var modifiedXml = ReplacePhrases(xml, phraseVariantKeys, replaceSignatures, phrasesUsed, errors, dependencies);
            AddPhraseDependencies(containingDocumentPart, dependencies);
            return new ReplacePhrasesResult(phrasesUsed, errors, modifiedXml);
        }


        private string ReplacePhrases(string xml,
            IEnumerable<string> phraseVariantKeys,
            bool replaceSignatures,
            HashSet<string> phrasesUsed,
            List<string> errors,
            PhraseDependencies dependencies)
        {
            // Phrases are replaced first, and the signature pass runs on that output, so signature
            // markers inside inserted phrase snippets are replaced too. Inside the lambda,
            // modifiedXml still holds the phrase-pass output while Replace scans it, so match
            // indexes line up with originalInput.
            var modifiedXml = PhraseRegex.Replace(xml, m => ReplacePhrase(m, xml, phraseVariantKeys, phrasesUsed, errors, dependencies));
            if (replaceSignatures)
            {
                modifiedXml = SignatureRegex.Replace(modifiedXml,
                                                     m => ReplacePhrase(m, modifiedXml, phraseVariantKeys, phrasesUsed, errors, dependencies)
                    );
            }
            return modifiedXml;
        }

        /// <summary>
        /// The group captures lazily up to the next '$' and drops leading whitespace after the
        /// colon, so "$Phrase: Intro$" captures "Intro". Matching is case-insensitive.
        /// </summary>
        public static Regex PhraseRegex = new Regex(@"\$(?:phrase|frase)\:\s*(.+?)\$", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        public static Regex SignatureRegex = new Regex(@"\$signature\:\s*(.+?)\$", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        private string ReplacePhrase(Match m,
            string originalInput,
            IEnumerable<string> phraseVariantKeys,
            HashSet<string> phrasesUsed,
            List<string> errors,
            PhraseDependencies dependencies)
        {
            // check if the match has been preceded by a " (this can happen within a tooltip so we should ignore this one)
            var idx = m.Groups[0].Index;
            // A match directly after a double quote is replaced by an empty string, which removes
            // the marker from the output rather than leaving it.
            if (idx > 0 && idx < originalInput.Length)
            {
                if (originalInput[idx - 1] == '\"')
                {
                    return string.Empty;
                }
            }

            // "Intro::check" splits into phraseName "Intro" and checkText "check" at the first
            // "::".
            var phraseName = m.Groups[1].Value;
            string checkText = null;
            if (phraseName.Contains("::"))
            {
                checkText = phraseName.Substring(phraseName.IndexOf("::") + 2);
                phraseName = phraseName.Substring(0, phraseName.IndexOf("::"));
            }

            PhraseRepositoryLookupResult res = GetPhraseDefinition(phraseName, phraseVariantKeys);
            if (res.Found)
            {
                //Add data from lookup result
                phrasesUsed.Add(res.VariantUsed);
                dependencies.Add(res.PhraseDefinition.Dependencies);
                return res.PhraseDefinition.XmlSnippet;
            }

            // phrase not found
            if (!string.IsNullOrWhiteSpace(checkText))
            {
                // remove phrasename and syntax defining check (to avoid breaking up the document)
                return (m.Groups[0].Value).Replace(phraseName + "::", "");
            }
            // For "$phrase:Foo$" the merge text is "phrase:Foo". The error is added to the list
            // and is also written into the document, prefixed with "***".
            var merge = m.Groups[0].Value.Trim('$');
            var error = WordTemplateMerger.GetErrorMessage(merge, _( "Unknown phrase '{0}'.", phraseName));
            errors.Add(error);
            return "*** " + error;
        }


        /// <summary>
        /// Adds an image only when no existing part has its relationship id, so an image shared by
        /// several phrases, or seen again on a later call, is added once.
        /// </summary>
        protected virtual void AddPhraseDependencies(OpenXmlPart documentPart, PhraseDependencies dependencies)
        {
            // ideally we would save the main part and all its parts, but this causes problems when using the 'Replace ...'-feature.
            // so images and other parts must be added here
            foreach (var idImagePair in dependencies.Images)
            {
                string id = idImagePair.Key;
                var image = idImagePair.Value;
                if (!documentPart.Parts.Any(p => p.RelationshipId == id))
                    documentPart.AddPart(image, id);
            }
        }

        /// <summary>
        /// Never reset, so ids keep rising across every snippet and call handled by this engine
        /// instance.
        /// </summary>
        private int nextGeneratedDocPrId = 100000;

        /// <summary>
        /// Builds a new definition with the renumbered XML; the definition passed in is not
        /// modified here.
        /// </summary>
        protected PhraseDefinition PatchPhraseDefinitionBeforeInserting(PhraseDefinition phraseDefinition)
        {
            if (phraseDefinition == null) return null;

            var xml = docPrRegex.Replace(phraseDefinition.XmlSnippet, GenerateNewDocPrId);

            return new PhraseDefinition(phraseDefinition.Name, xml, phraseDefinition.Dependencies, phraseDefinition.FirstParagraph, phraseDefinition.FirstParagraphProperties);
        }
        /// <summary>
        /// Matches only a docPr element whose id is written exactly in this form as its first
        /// attribute.
        /// </summary>
        static Regex docPrRegex = new Regex("<wp:docPr id=\"([0-9]+?)\"");

        /// <summary>
        /// Each docPr match gets the next counter value. Two images in one snippet become 100000
        /// and 100001, and the next snippet continues from 100002.
        /// </summary>
        private string GenerateNewDocPrId(Match m)
        {
            var id = nextGeneratedDocPrId++;
            return $"<wp:docPr id=\"{id}\"";
        }

    }
}
