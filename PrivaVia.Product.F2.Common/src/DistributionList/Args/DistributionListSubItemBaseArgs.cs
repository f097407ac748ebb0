/*
 * Base of the content items in a create or update request. Each concrete kind must appear in
 * XmlInclude for XmlSerializer to handle it.
 */
using System.Xml.Serialization;
namespace PrivaVia.Product.F2.Common.DistributionList.Args;
[XmlInclude(typeof(DistributionListUserArgs))]
[XmlInclude(typeof(DistributionListExternalPartyArgs))]
[XmlInclude(typeof(DistributionListPrivatePartyArgs))]
[XmlInclude(typeof(DistributionListUnitArgs))]
[XmlInclude(typeof(DistributionListSubDistributionListArgs))]
public abstract class DistributionListSubItemBaseArgs
{
    public int DocId { get; set; }
}
