/*
 * Result holding a list's contents as entries of three kinds, each with a name and e-mail address.
 * Entries are equal when Name and EMailAddress match, whatever their subclass, and the hash and
 * identifier come from the same two fields. A person and a unit with identical name and address
 * therefore count as one item.
 */
using System.Xml.Serialization;
namespace PrivaVia.Product.F2.Common.DistributionList.DTOs;
public class DistributionListShowContentsDTO
{
    public List<DistributionListShowContentsItemBaseDTO> Contents { get; set; }
}

[XmlInclude(typeof(DistributionListShowContentsDistributionListDTO))]
[XmlInclude(typeof(DistributionListShowContentsPersonDTO))]
[XmlInclude(typeof(DistributionListShowContentsUnitDTO))]
//Abstract base class (DTO)
public abstract class DistributionListShowContentsItemBaseDTO : ICollectionViewItemIdentifier
{
    public string Name { get; set; }
    public string EMailAddress { get; set; }

    public override bool Equals(object? obj)
    {
        return obj is DistributionListShowContentsItemBaseDTO item
            && item.Name == Name
            && item.EMailAddress == EMailAddress;
    }

    public override int GetHashCode()
    {
        return $"{nameof(DistributionListShowContentsItemBaseDTO)}-{Name}-{EMailAddress}".GetHashCode();
    }

    public int GetIdentifier()
    {
        return $"{nameof(DistributionListShowContentsItemBaseDTO)}-{Name}-{EMailAddress}".GetHashCode();
    }

    public bool AreEqual(ICollectionViewItemIdentifier obj)
    {
        return Equals(obj);
    }
}
