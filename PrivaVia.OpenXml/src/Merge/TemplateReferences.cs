/*
 * Holds the phrase names and merge field names a template refers to, as sets that compare
 * case-insensitively under the invariant culture. Null inputs become empty sets, and names that
 * differ only by case collapse to one entry.
 */
using System;
using System.IO.Compression;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.FileHandling;

namespace PrivaVia.OpenXml.Merge
{
    public class TemplateReferences
    {
        public HashSet<string> PhraseNames { get; }
        public HashSet<string> MergeFieldNames { get; }

        public TemplateReferences(IEnumerable<string> phraseNames, IEnumerable<string> mergeFieldNames)
        {
            this.PhraseNames = new HashSet<string>(phraseNames ?? Enumerable.Empty<string>(), StringComparer.InvariantCultureIgnoreCase);
            this.MergeFieldNames = new HashSet<string>(mergeFieldNames ?? Enumerable.Empty<string>(), StringComparer.InvariantCultureIgnoreCase);
        }
    }
}
