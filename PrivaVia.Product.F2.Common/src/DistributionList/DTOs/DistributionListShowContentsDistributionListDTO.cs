namespace PrivaVia.Product.F2.Common.DistributionList.DTOs;
//Extended DTO for distributionList
public class DistributionListShowContentsDistributionListDTO : DistributionListShowContentsItemBaseDTO
{
}
