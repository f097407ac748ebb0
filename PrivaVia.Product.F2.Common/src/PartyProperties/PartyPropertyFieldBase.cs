/*
 * Root of every party-properties field. Each field fills itself from an EsdhParty through
 * LoadValues and passes itself to a view-model builder through ToViewModel, where each subclass's
 * call picks the builder overload for its own type. Sections call LoadValues on all their fields,
 * so one party load on a tab reaches every field beneath it. The XmlInclude list lets the XML
 * serializer write and read fields held through this base type, as sections do.
 */
using PrivaVia.Product.F2.Common.PartyProperties.FieldDTOs;
using PrivaVia.Product.F2.Common.PartyProperties.Interfaces;
using PrivaVia.Product.F2.Common.PartyProperties.Specifications;
using PrivaVia.Utility;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.PartyProperties;

// XmlSerializer rejects a derived type it has not been told about when writing through a
// base-typed member, so a new field DTO needs an entry here.
[XmlInclude(typeof(PartyPropertyAddress1FieldDTO))]
[XmlInclude(typeof(PartyPropertyBoolFieldDTO))]
[XmlInclude(typeof(PartyPropertyCPRCVRFieldDTO))]
[XmlInclude(typeof(PartyPropertyCVRPFieldDTO))]
[XmlInclude(typeof(PartyPropertyInitialsFieldDTO))]
[XmlInclude(typeof(PartyPropertyNameFieldDTO))]
[XmlInclude(typeof(PartyPropertyOrganizationTypeObjectFieldDTO))]
[XmlInclude(typeof(PartyPropertyPostalCodeFieldDTO))]
[XmlInclude(typeof(PartyPropertyReadOnlyTextFieldDTO))]
[XmlInclude(typeof(PartyPropertyReplacedByFieldDTO))]
[XmlInclude(typeof(PartyPropertyPartySynchronizationKeyFieldDTO))]
[XmlInclude(typeof(PartyPropertyTextFieldDTO))]
[XmlInclude(typeof(PartyPropertyPartyNumberFieldDTO))]
[XmlInclude(typeof(PartyPropertyEmailFieldDTO))]
[XmlInclude(typeof(PartyPropertyLocationFieldDTO))]
[XmlInclude(typeof(PartyPropertyAccessRestrictedToUnitFieldDTO))]
[XmlInclude(typeof(PartyPropertyMobilePhoneFieldDTO))]
[XmlInclude(typeof(PartyPropertyPhoneFieldDTO))]
[XmlInclude(typeof(PartyPropertyPrivatePhoneFieldDTO))]
[XmlInclude(typeof(PartyPropertyWebFieldDTO))]
[XmlInclude(typeof(PartyPropertyLocalNumberFieldDTO))]
[XmlInclude(typeof(PartyPropertyTelefaxFieldDTO))]
[XmlInclude(typeof(PartyPropertyContactPersonFieldDTO))]
[XmlInclude(typeof(PartyPropertyPostageGroupFieldDTO))]
[XmlInclude(typeof(PartyPropertyAddress2FieldDTO))]
[XmlInclude(typeof(PartyPropertyCityFieldDTO))]
[XmlInclude(typeof(PartyPropertyCountryCodeFieldDTO))]
[XmlInclude(typeof(PartyPropertyProtectedAddressWarningDTO))]
[XmlInclude(typeof(PartyPropertyInitialsFieldDTO))]
[XmlInclude(typeof(PartyPropertyJobTitleFieldDTO))]
[XmlInclude(typeof(PartyPropertyMailServerAccountIdFieldDTO))]
[XmlInclude(typeof(PartyPropertyMailServerAddressFieldDTO))]
[XmlInclude(typeof(PartyPropertyCheckEmailFieldDTO))]
[XmlInclude(typeof(PartyPropertyAlwaysUseMailboxFieldDTO))]
[XmlInclude(typeof(PartyPropertyAccessLimitedFieldDTO))]
[XmlInclude(typeof(PartyPropertyUsernameFieldDTO))]
[XmlInclude(typeof(PartyPropertyUserCprFieldDTO))]
[XmlInclude(typeof(PartyPropertyOrganizationTypeObjectFieldDTO))]
[XmlInclude(typeof(PartyPropertyNoUnreadSyncFieldDTO))]
[XmlInclude(typeof(PartyPropertyExternalInfoEmailFieldDTO))]
[XmlInclude(typeof(PartyPropertyCustomFieldDTO))]
[XmlInclude(typeof(PartyPropertyDomainOwnerFieldDTO))]
[XmlInclude(typeof(PartyPropertyOrganizationSynchronizationKeyFieldDTO))]
[XmlInclude(typeof(PartyPropertyAccessLimitedWarningDTO))]
[XmlInclude(typeof(PartyPropertyActiveStatusFieldDTO))]
public abstract class PartyPropertyFieldBase
{
    // Named _ so subclasses can call _("key") to translate, as the active-status field does; the
    // delegate is static, bound once to the default file localizer and shared by all fields.
    protected static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

    /// <summary>
    ///     Loads the values from EsdhParty into the field
    /// </summary>
    /// <param name="party">Party to load data from</param>
    public abstract void LoadValues(EsdhParty party);

    // Each subclass calls builder.ToViewModel(this), so overload resolution happens against its
    // concrete type rather than this base.
    public abstract void ToViewModel(IPartyPropertiesFieldVMBuilder builder);

    // Nullable, so a field can carry true, false or no editability setting at all.
    public bool? IsEditable { get; set; }
}
