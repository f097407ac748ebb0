/*
 * Contract of 41 ToViewModel overloads, one per party property DTO type, each returning void, so
 * any view model built lives in the implementing builder. C# picks the overload from the
 * argument's compile-time type, so a DTO held under a less specific type matches none of them
 * without a cast or a call made from inside the DTO itself.
 */
using PrivaVia.Product.F2.Common.PartyProperties.FieldDTOs;

namespace PrivaVia.Product.F2.Common.PartyProperties.Interfaces {
    public interface IPartyPropertiesFieldVMBuilder {
        /// <summary>
        /// Every implementing class must provide all overloads, so a new field DTO type means a new
        /// overload here and in each builder.
        /// </summary>
        void ToViewModel(PartyPropertyNameFieldDTO dto);
        void ToViewModel(PartyPropertyInitialsFieldDTO dto);
        void ToViewModel(PartyPropertyAddress1FieldDTO dto);
        void ToViewModel(PartyPropertyPostalCodeFieldDTO dto);
        void ToViewModel(PartyPropertyEmailFieldDTO dto);
        void ToViewModel(PartyPropertyReadOnlyTextFieldDTO dto);
        void ToViewModel(PartyPropertyCPRCVRFieldDTO dto);
        void ToViewModel(PartyPropertyCVRPFieldDTO dto);
        void ToViewModel(PartyPropertyPartySynchronizationKeyFieldDTO dto);
        void ToViewModel(PartyPropertyReplacedByFieldDTO dto);
        void ToViewModel(PartyPropertyOrganizationTypeObjectFieldDTO dto);
        void ToViewModel(PartyPropertyLocationFieldDTO dto);
        void ToViewModel(PartyPropertyPartyNumberFieldDTO dto);
        void ToViewModel(PartyPropertyAccessRestrictedToUnitFieldDTO dto);
        void ToViewModel(PartyPropertyMobilePhoneFieldDTO dto);
        void ToViewModel(PartyPropertyPhoneFieldDTO dto);
        void ToViewModel(PartyPropertyPrivatePhoneFieldDTO dto);
        void ToViewModel(PartyPropertyWebFieldDTO dto);
        void ToViewModel(PartyPropertyLocalNumberFieldDTO dto);
        void ToViewModel(PartyPropertyTelefaxFieldDTO dto);
        void ToViewModel(PartyPropertyContactPersonFieldDTO dto);
        void ToViewModel(PartyPropertyPostageGroupFieldDTO dto);
        void ToViewModel(PartyPropertyAddress2FieldDTO dto);
        void ToViewModel(PartyPropertyCityFieldDTO dto);
        void ToViewModel(PartyPropertyCountryCodeFieldDTO dto);
        void ToViewModel(PartyPropertyDomainOwnerFieldDTO dto);
        void ToViewModel(PartyPropertyNoUnreadSyncFieldDTO dto);
        void ToViewModel(PartyPropertyAlwaysUseMailboxFieldDTO dto);
        void ToViewModel(PartyPropertyCheckEmailFieldDTO dto);
        void ToViewModel(PartyPropertyAccessLimitedFieldDTO dto);
        void ToViewModel(PartyPropertyMailServerAddressFieldDTO dto);
        void ToViewModel(PartyPropertyMailServerAccountIdFieldDTO dto);
        void ToViewModel(PartyPropertyOrganizationSynchronizationKeyFieldDTO dto);
        void ToViewModel(PartyPropertyUserCprFieldDTO dto);
        void ToViewModel(PartyPropertyUsernameFieldDTO dto);
        void ToViewModel(PartyPropertyJobTitleFieldDTO dto);
        /// <summary>
        /// Two overloads take warning DTOs rather than field DTOs: the protected address warning
        /// here and the access limited warning below.
        /// </summary>
        void ToViewModel(PartyPropertyProtectedAddressWarningDTO dto);
        void ToViewModel(PartyPropertyAccessLimitedWarningDTO dto);
        void ToViewModel(PartyPropertyExternalInfoEmailFieldDTO dto);
        /// <summary>
        /// Takes the custom field DTO, while the others each name one specific property.
        /// </summary>
        void ToViewModel(PartyPropertyCustomFieldDTO dto);
        void ToViewModel(PartyPropertyActiveStatusFieldDTO dto);
    }
}
