/*
 * Wraps an IPhraseEngine and forwards replacement calls to it. Across calls it accumulates the
 * phrase names used, deduplicated case-insensitively, and the error messages, kept in order with
 * duplicates. DOM replacement uses only the global phrase variants. XML replacement combines the
 * variants passed for a list with the global ones. The Before and After hooks just delegate to the
 * engine.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;

namespace PrivaVia.OpenXml.Merge
{
    public class PhraseReplacer
    {
        public IPhraseEngine PhraseEngine { get; private set; }
        public IEnumerable<string> GlobalPhraseVariants { get; private set; }
        public HashSet<string> PhrasesUsed { get; private set; }
        public List<string> ErrorMessages { get; private set; }

        public PhraseReplacer(IPhraseEngine phraseEngine, IEnumerable<string> globalPhraseVariants)
        {
            this.PhraseEngine = phraseEngine;
            this.GlobalPhraseVariants = globalPhraseVariants;
            PhrasesUsed = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
            ErrorMessages = new List<string>();
        }

        public void BeforeReplacingPhrases(MainDocumentPart targetDocument) => PhraseEngine.BeforeReplacingPhrases(targetDocument);
        public void AfterReplacingPhrases(MainDocumentPart targetDocument) => PhraseEngine.AfterReplacingPhrases(targetDocument);

        public void ReplacePhrasesInDOM(OpenXmlPart documentPart, bool replaceSignatures)
        {
            var result = PhraseEngine.ReplacePhrasesInDOM(documentPart, GlobalPhraseVariants, replaceSignatures);
            // UnionWith and AddRange throw on null, so the engine's results must carry non-null
            // collections.
            PhrasesUsed.UnionWith(result.PhrasesUsed);
            ErrorMessages.AddRange(result.ErrorMessages);
        }

        public string ReplacePhrasesInXml(string xml, OpenXmlPart containingDocumentPart, IEnumerable<string> listVariants, bool replaceSignatures)
        {
            var variantsToUse = ResolvePhraseVariants(listVariants);
            var result = PhraseEngine.ReplacePhrasesInXml(xml, containingDocumentPart, variantsToUse, replaceSignatures);
            PhrasesUsed.UnionWith(result.PhrasesUsed);
            ErrorMessages.AddRange(result.ErrorMessages);
            return result.ModifiedXml;
        }
   

        /// <summary>
        /// A null list gives the global variants, which may themselves be null. Null globals give
        /// the list. Otherwise the result is the list followed by any new global variants, with
        /// duplicates removed by default case-sensitive equality, so ["a","b"] with globals
        /// ["b","c"] gives a, b, c.
        /// </summary>
        IEnumerable<string> ResolvePhraseVariants(IEnumerable<string> listVariants)
        {
            if (listVariants == null)
                return GlobalPhraseVariants;

            if (GlobalPhraseVariants == null)
                return listVariants;

            return listVariants.Union(GlobalPhraseVariants);
        }
    }

}
