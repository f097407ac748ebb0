/*
 * Tab holding CPR value pairs; it has no party picture, so its editability is null, and it keeps
 * the base's empty LoadValues.
 */
using PrivaVia.Product.F2.Common.PartyProperties.Interfaces;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.PartyProperties.LayoutDTOs;

public class PartyPropertiesCprTabDTO : PartyPropertiesTabDTOBase
{
    public List<CprFieldTuple> CprFields { get; set; }
    public override bool? IsPartyPictureEditable => null;

    public override void ToViewModel(IPartyPropertiesTabVMBuilder builder) => builder.ToViewModel(this);
}
