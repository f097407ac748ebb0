/*
 * Wraps a list of identity references of any DTO subclass. The parameterless constructor leaves
 * the list null, and the other constructor keeps the list it is given without copying it.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.IdentityReferences;

public class IdentityReferencesDTO
{
    public List<IdentityReferenceDTO> IdentityReferences { get; set; }

    public IdentityReferencesDTO()
    {
    }

    public IdentityReferencesDTO(List<IdentityReferenceDTO> identityReferences)
    {
        IdentityReferences = identityReferences;
    }
}
