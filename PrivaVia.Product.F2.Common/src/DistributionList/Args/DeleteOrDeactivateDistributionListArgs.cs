/*
 * Identifies by DocId the distribution list to delete or deactivate.
 */
using PrivaVia.Product.F2.Common.DistributionList.DTOs;
namespace PrivaVia.Product.F2.Common.DistributionList.Args;
public class DeleteOrDeactivateDistributionListArgs
{
    public int DocId { get; set; }
}
