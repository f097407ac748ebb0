namespace PrivaVia.Product.F2.Common.DistributionList.DTOs;
//Extended DTO for user
public class DistributionListShowContentsPersonDTO : DistributionListShowContentsItemBaseDTO
{
}
