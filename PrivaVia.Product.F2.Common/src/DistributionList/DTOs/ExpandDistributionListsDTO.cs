/*
 * Batch expansion result whose list starts empty rather than null.
 */
namespace PrivaVia.Product.F2.Common.DistributionList.DTOs;
public class ExpandDistributionListsDTO
{
    public List<ExpandDistributionListDTO> ExpandedDistributionLists { get; set; } = new List<ExpandDistributionListDTO>();
}
