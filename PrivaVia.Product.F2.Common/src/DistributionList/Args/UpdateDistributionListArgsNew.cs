/*
 * Update arguments: the shared base fields plus the DocId of the target list.
 */
namespace PrivaVia.Product.F2.Common.DistributionList.Args;

public class UpdateDistributionListArgsNew : DistributionListBaseArgsNew
{
    public int DocId { get; set; }
}
