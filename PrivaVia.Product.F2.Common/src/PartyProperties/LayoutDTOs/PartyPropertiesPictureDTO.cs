/*
 * Picture data for a party, identified by its initials when present and by its name otherwise.
 */
using PrivaVia.Product.F2.Common.PartyProperties.Interfaces;
using PrivaVia.Utility.StringExtensions;

namespace PrivaVia.Product.F2.Common.PartyProperties.LayoutDTOs;

public class PartyPropertiesPictureDTO : PartyPropertiesPictureDTOBase
{
    public string PartyName { get; set; }
    public string PartyInitials { get; set; }
    /// <summary>
    /// Falls back to PartyName whenever HasValue reports no initials.
    /// </summary>
    public string PartyIdentifier => PartyInitials.HasValue() ? PartyInitials : PartyName;
    public override void PickApply(IApplyPartyPictureDTO applier) => applier.ApplyPartyPictureDTO(this);
}
