/*
 * Implemented by targets that accept a party picture, with a separate method for the blank picture
 * DTO.
 */
using PrivaVia.Product.F2.Common.PartyProperties.LayoutDTOs;

namespace PrivaVia.Product.F2.Common.PartyProperties.Interfaces {
    public interface IApplyPartyPictureDTO {
        void ApplyPartyPictureDTO(PartyPropertiesPictureDTO dto);
        void ApplyBlankPartyPictureDTO(BlankPartyPictureDTO dto);
    }
}
