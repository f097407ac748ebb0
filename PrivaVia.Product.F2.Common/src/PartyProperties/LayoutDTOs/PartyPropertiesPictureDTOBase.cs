using PrivaVia.Product.F2.Common.PartyProperties.Interfaces;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.PartyProperties.LayoutDTOs;

/// <summary>
/// XmlInclude lists the derived types the serializer may write. BlankPartyPictureDTO is listed
/// here.
/// </summary>
[XmlInclude(typeof(PartyPropertiesPictureDTO))]
[XmlInclude(typeof(BlankPartyPictureDTO))]
public abstract class PartyPropertiesPictureDTOBase
{
    /// <summary>
    ///     Type of party the picture is for
    /// </summary>
    public string PartyType { get; set; }
    
    /// <summary>
    ///     Job Role of party
    /// </summary>
    public string JobRole { get; set; }

    /// <summary>
    /// Null means editability is not specified.
    /// </summary>
    public bool? IsEditable { get; set; }

    public abstract void PickApply(IApplyPartyPictureDTO applier);
}
