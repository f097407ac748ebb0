/*
 * Sub-item arguments for a unit, with flags for inboxes, users and sub-units.
 */
namespace PrivaVia.Product.F2.Common.DistributionList.Args;
public class DistributionListUnitArgs : DistributionListSubItemBaseArgs
{
    public bool UnitInboxesIncluded { get; set; }
    public bool UsersIncluded { get; set; }
    public bool SubUnitsIncluded { get; set; }
}
