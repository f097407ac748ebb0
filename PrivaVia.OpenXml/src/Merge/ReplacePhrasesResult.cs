/*
 * Result of one replacement pass: the phrases used, the errors, and the modified XML. The
 * constructor stores the given references as they are, without copying or checking them.
 */
using System.Collections.Generic;

namespace PrivaVia.OpenXml.Merge
{
    public class ReplacePhrasesResult
    {
        public HashSet<string> PhrasesUsed { get; }
        public List<string> ErrorMessages { get; }
        public string ModifiedXml { get; }
        public ReplacePhrasesResult(HashSet<string> phrasesUsed, List<string> errors, string modifiedXml)
        {
            PhrasesUsed = phrasesUsed;
            ErrorMessages = errors;
            ModifiedXml = modifiedXml;
        }
    }
}
