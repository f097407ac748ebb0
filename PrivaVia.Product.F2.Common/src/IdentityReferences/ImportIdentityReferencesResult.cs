/*
 * Collects the outcome of an import. It has four lists of reference texts or error entries, each
 * starting empty rather than null so entries can be added at once, and the resulting references,
 * which start null.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.IdentityReferences;

public class ImportIdentityReferencesResult
{
    public List<string> ImportedReferences { get; set; } = new List<string>();
    public List<string> ReferencesThatExists { get; set; } = new List<string>();
    public List<IdentityReferenceTypeChangedObject> ReferencesWithDifferentType { get; set; } = new List<IdentityReferenceTypeChangedObject>();
    public List<IdentityReferenceErrorObject> ReferenceErrors { get; set; } = new List<IdentityReferenceErrorObject>();
    public IdentityReferencesDTO IdentityReferences { get; set; }
}
