/*
 * Two ToViewModel overloads, one for the plain tab DTO and one for the CPR tab DTO.
 */
using PrivaVia.Product.F2.Common.PartyProperties.LayoutDTOs;

namespace PrivaVia.Product.F2.Common.PartyProperties.Interfaces {
    public interface IPartyPropertiesTabVMBuilder {
        void ToViewModel(PartyPropertiesTabDTO dto);
        void ToViewModel(PartyPropertiesCprTabDTO dto);
    }
}
