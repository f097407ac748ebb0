/*
 * Base of the items inside a distribution list, adding the DocId of the list that holds them.
 * Equals requires matching DocId, Name and parent id, while the hash and identifier use only DocId
 * and parent id. Equal items thus share a hash, and renaming an item keeps its identifier.
 * XmlInclude names each concrete content kind for XmlSerializer.
 */
using System.Xml.Serialization;
namespace PrivaVia.Product.F2.Common.DistributionList.DTOs;
[XmlInclude(typeof(DistributionListExternalPartyDTO))]
[XmlInclude(typeof(DistributionListPrivatePartyDTO))]
[XmlInclude(typeof(DistributionListSubDistributionListDTO))]
[XmlInclude(typeof(DistributionListUnitDTO))]
[XmlInclude(typeof(DistributionListUserDTO))]
public abstract class DistributionListSubItemBaseDTO : DistributionListItemBaseDTO
{
    public int ParentDistributionListDocId { get; set; }

    protected DistributionListSubItemBaseDTO()
    {

    }
    protected DistributionListSubItemBaseDTO(string name, int docId, int parentDistributionListDocId) : base(name, docId)
    {
        ParentDistributionListDocId = parentDistributionListDocId;
    }

    public override bool Equals(object? obj)
    {
        return obj is DistributionListSubItemBaseDTO item && item.DocId == DocId && item.Name == Name && item.ParentDistributionListDocId == ParentDistributionListDocId;
    }

    public override int GetHashCode()
    {
        return $"{nameof(DistributionListSubItemBaseDTO)}-{DocId}-{ParentDistributionListDocId}".GetHashCode();
    }

    public override int GetIdentifier()
    {
        return $"{nameof(DistributionListSubItemBaseDTO)}-{DocId}-{ParentDistributionListDocId}".GetHashCode();
    }
}
