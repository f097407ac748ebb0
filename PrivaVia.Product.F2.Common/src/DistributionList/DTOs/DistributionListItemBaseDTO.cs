/*
 * Base of all distribution list items, both whole lists and their sub-items. Here Equals compares
 * DocId only, while the hash and GetIdentifier are built from a type-name prefix plus DocId.
 * AreEqual forwards to Equals, so collection views match items exactly as Equals does. Subclasses
 * override these members to add their own fields.
 */
using System.Xml.Serialization;
namespace PrivaVia.Product.F2.Common.DistributionList.DTOs;
[XmlInclude(typeof(DistributionListDTONew))]
[XmlInclude(typeof(DistributionListSubItemBaseDTO))]
public abstract class DistributionListItemBaseDTO : ICollectionViewItemIdentifier
{
    public string Name { get; set; }
    public int DocId { get; set; }

    protected DistributionListItemBaseDTO()
    {

    }

    protected DistributionListItemBaseDTO(string name, int docId)
    {
        Name = name;
        DocId = docId;
    }
    public override bool Equals(object? obj)
    {
        return obj is DistributionListItemBaseDTO item && item.DocId == DocId;
    }

    public override int GetHashCode()
    {
        return $"{nameof(DistributionListItemBaseDTO)}-{DocId}".GetHashCode();
    }
    public virtual int GetIdentifier()
    {
        return $"{nameof(DistributionListItemBaseDTO)}-{DocId}".GetHashCode();
    }

    public bool AreEqual(ICollectionViewItemIdentifier obj)
    {
        return Equals(obj);
    }
}
