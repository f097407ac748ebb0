/*
 * Sub-item arguments for a private party, with a flag for its sub-parties.
 */
namespace PrivaVia.Product.F2.Common.DistributionList.Args;
public class DistributionListPrivatePartyArgs : DistributionListSubItemBaseArgs
{
    public bool IncludeSubParties { get; set; }
}
