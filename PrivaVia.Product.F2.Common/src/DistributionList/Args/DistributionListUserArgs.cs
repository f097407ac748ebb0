/*
 * Sub-item arguments for a user; the inherited DocId is its only field.
 */
namespace PrivaVia.Product.F2.Common.DistributionList.Args;
public class DistributionListUserArgs : DistributionListSubItemBaseArgs
{
}
