/*
 * Content item for a private party, with a flag for its sub-parties.
 */
namespace PrivaVia.Product.F2.Common.DistributionList.DTOs;
public class DistributionListPrivatePartyDTO : DistributionListSubItemBaseDTO
{
    public bool IncludeSubParties { get; set; }
}
