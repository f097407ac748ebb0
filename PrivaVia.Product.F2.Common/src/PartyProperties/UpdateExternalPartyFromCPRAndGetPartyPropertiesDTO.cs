/*
 * Bundles the party properties for an external party with the CPR data that came with its update,
 * so both can be returned together.
 */
using PrivaVia.Product.F2.Common.CPR;

namespace PrivaVia.Product.F2.Common.PartyProperties;

public class UpdateExternalPartyFromCPRAndGetPartyPropertiesDTO
{
    public PartyPropertiesDTO PartyProperties { get; set; }
    public GetDataFromCPRDTO DataFromCPR { get; set; }
}
