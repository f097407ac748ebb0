/*
 * Content item for an external party, with a flag for its sub-parties.
 */
namespace PrivaVia.Product.F2.Common.DistributionList.DTOs;
public class DistributionListExternalPartyDTO : DistributionListSubItemBaseDTO
{
    public bool IncludeSubParties { get; set; }
}
