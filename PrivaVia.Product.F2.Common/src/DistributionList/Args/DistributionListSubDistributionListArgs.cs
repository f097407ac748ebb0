/*
 * Sub-item arguments for a nested distribution list; only the inherited DocId is carried.
 */
namespace PrivaVia.Product.F2.Common.DistributionList.Args;

public class DistributionListSubDistributionListArgs : DistributionListSubItemBaseArgs
{
    public DistributionListSubDistributionListArgs()
    {

    }
}
