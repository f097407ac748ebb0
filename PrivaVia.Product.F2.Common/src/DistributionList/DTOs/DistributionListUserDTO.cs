/*
 * Content item for a user; it adds nothing to the shared base fields.
 */
namespace PrivaVia.Product.F2.Common.DistributionList.DTOs;
public class DistributionListUserDTO : DistributionListSubItemBaseDTO
{
}
