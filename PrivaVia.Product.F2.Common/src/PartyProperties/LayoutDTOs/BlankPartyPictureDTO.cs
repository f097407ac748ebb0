/*
 * Picture entry with no party data, which sends the applier to its blank-picture handler.
 */
using PrivaVia.Product.F2.Common.PartyProperties.Interfaces;

namespace PrivaVia.Product.F2.Common.PartyProperties.LayoutDTOs
{
    public class BlankPartyPictureDTO : PartyPropertiesPictureDTOBase
    {
        public override void PickApply(IApplyPartyPictureDTO applier) => applier.ApplyBlankPartyPictureDTO(this);
    }
}
