namespace PrivaVia.Product.F2.Common.DistributionList.DTOs;
//Extended DTO for units
public class DistributionListShowContentsUnitDTO : DistributionListShowContentsItemBaseDTO
{
}
