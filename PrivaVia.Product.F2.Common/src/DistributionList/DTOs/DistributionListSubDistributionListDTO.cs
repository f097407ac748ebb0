/*
 * Content item for a nested list, with its privacy flag and synchronization key.
 */
namespace PrivaVia.Product.F2.Common.DistributionList.DTOs;
public class DistributionListSubDistributionListDTO : DistributionListSubItemBaseDTO
{
    public bool IsPrivate { get; set; }
    public string SynchronizationKey { get; set; }
}
