using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.IdentityReferences;

public class ExportIdentityReferencesArgs
{
    /// <summary>Null or empty exports every reference.</summary>
    public List<IdentityReferenceIdentifier> IdentityReferences { get; set; }
}
