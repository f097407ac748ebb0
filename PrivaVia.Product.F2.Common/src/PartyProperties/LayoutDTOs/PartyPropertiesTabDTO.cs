/*
 * Standard properties tab with an optional picture and field sections; loading a party cascades
 * from tab to each section to each field.
 */
using PrivaVia.Product.F2.Common.PartyProperties.Interfaces;
using PrivaVia.Utility;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.PartyProperties.LayoutDTOs;

public class PartyPropertiesTabDTO : PartyPropertiesTabDTOBase
{
    public PartyPropertiesPictureDTOBase PartyPictureDTO { get; set; }
    public List<PartyPropertiesSectionDTO> Sections { get; set; }
    /// <summary>
    /// Null when no picture is set, as well as when the picture leaves IsEditable unset.
    /// </summary>
    public override bool? IsPartyPictureEditable => PartyPictureDTO?.IsEditable;

    public override void ToViewModel(IPartyPropertiesTabVMBuilder builder) => builder.ToViewModel(this);
    
    /// <summary>
    /// Replaces the base's empty load; Sections must not be null.
    /// </summary>
    public override void LoadValues(EsdhParty party) => Sections.ForEach(section => section.LoadValues(party));
}
