/*
 * Shared fields for create and update requests. XmlInclude lets XmlSerializer handle both
 * subclasses through this base, and Content holds polymorphic sub-items.
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.DistributionList.Args;

//Shared "base" arguments
[XmlInclude(typeof(CreateDistributionListArgsNew))]
[XmlInclude(typeof(UpdateDistributionListArgsNew))]
public abstract class DistributionListBaseArgsNew
{
    //Generic props
    public string Name { get; set; }
    public List<DistributionListSubItemBaseArgs> Content { get; set; }
    public bool IsPrivate { get; set; }
}
