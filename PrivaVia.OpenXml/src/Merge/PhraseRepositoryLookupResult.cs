/*
 * Mutable carrier for the outcome of one phrase lookup: whether a phrase was found, its
 * definition, and the variant that was used.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Packaging;
using PrivaVia.FileHandling;

namespace PrivaVia.OpenXml.Merge
{
    public class PhraseRepositoryLookupResult
    {
        public bool Found { get; set; }
        public PhraseDefinition PhraseDefinition { get; set; }
        public string VariantUsed { get; set; }

        public PhraseRepositoryLookupResult() {}
    }
}
