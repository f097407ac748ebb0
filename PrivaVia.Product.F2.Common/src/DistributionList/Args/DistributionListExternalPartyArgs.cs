/*
 * Sub-item arguments for an external party, with a flag for its sub-parties.
 */
namespace PrivaVia.Product.F2.Common.DistributionList.Args;
public class DistributionListExternalPartyArgs : DistributionListSubItemBaseArgs
{
    public bool IncludeSubParties { get; set; }
}
