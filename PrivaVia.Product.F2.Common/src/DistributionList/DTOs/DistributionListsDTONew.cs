/*
 * Result wrapper carrying a list of distribution lists.
 */
namespace PrivaVia.Product.F2.Common.DistributionList.DTOs;
//DTO
public class DistributionListsDTONew
{
    public List<DistributionListDTONew> DistributionLists { get; set; }
}
