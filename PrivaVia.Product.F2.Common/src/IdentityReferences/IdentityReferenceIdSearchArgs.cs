/*
 * Asks for the identity references of one kind, picked by a list of ids.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.IdentityReferences;

public class IdentityReferenceIdSearchArgs
{
    public IdentityReferenceItemType Key { get; set; }
    public List<int> IdentityReferencesIds { get; set; }
}
