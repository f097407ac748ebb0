/*
 * Builds display fields for a party's property form from an EsdhParty. Most concrete field types
 * have a parameterless constructor that sets label, description or message text, with
 * PartyPropertiesUtil.TranslationPostFix appended. A constructor that takes the party chains to it
 * and then calls LoadValues to copy the relevant property. ToViewModel calls the builder's
 * overload for the field's own concrete type, so the builder chooses how each field is rendered.
 * Text fields share Label and Value through PartyPropertyTextFieldDTO, and a few fields take their
 * value from a string the caller passes in rather than from the party.
 */
using PrivaVia.Castle;
using PrivaVia.CMail;
using PrivaVia.F2;
using PrivaVia.F2.UIRules;
using PrivaVia.Product.F2.Common.PartyProperties.Interfaces;
using System.Collections.Generic;
using static Castle.MicroKernel.ModelBuilder.Descriptors.InterceptorDescriptor;

namespace PrivaVia.Product.F2.Common.PartyProperties.FieldDTOs
{
    public class PartyPropertyDomainOwnerFieldDTO : PartyPropertyBoolFieldDTO
    {
        /// <summary>
        /// A bool field that uses Description and Tooltip instead of a Label; the
        /// one-owner-per-domain rule in the tooltip is not checked in this class.
        /// </summary>
        public PartyPropertyDomainOwnerFieldDTO()
        {
            Description = "Domain owner" + PartyPropertiesUtil.TranslationPostFix;
            Tooltip = "If the party owns the email domain, new parties with the same email domain will be grouped under this party in the party registry. Existing parties with the same email domain have to be moved manually. There can only be one owner of an email domain.";
        }
        /// <summary>
        /// Chains to the parameterless constructor, so the description and tooltip are set before
        /// LoadValues copies EmailDomainMatching into Value.
        /// </summary>
        public PartyPropertyDomainOwnerFieldDTO(EsdhParty party) : this()
        {
            LoadValues(party);
        }
        public override void LoadValues(EsdhParty party)
        {
            Value = party.EmailDomainMatching;
        }
        /// <summary>
        /// Passing this from the concrete class lets overload resolution pick the builder method
        /// for this exact field type, which is why every concrete field repeats this one-line
        /// override.
        /// </summary>
        public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
    }
    public class PartyPropertyEmailFieldDTO : PartyPropertyTextFieldDTO
    {
        public PartyPropertyEmailFieldDTO()
        {
            Label = "Email" + PartyPropertiesUtil.TranslationPostFix;
        }

        public PartyPropertyEmailFieldDTO(EsdhParty party) : this()
        {
            LoadValues(party);
        }

        /// <summary>
        /// Reads EMail; a null address leaves Value null.
        /// </summary>
        public override void LoadValues(EsdhParty party) => Value = party.EMail;
        public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
    }
    public class PartyPropertyExternalInfoEmailFieldDTO : PartyPropertyTextFieldDTO
    {
        public PartyPropertyExternalInfoEmailFieldDTO()
        {
            // Carries the same 'Email' label as the main email field, so the two are told apart
            // only by type; its value comes from ExternalInfoEmailAddress.
            Label = "Email" + PartyPropertiesUtil.TranslationPostFix;
        }

        public PartyPropertyExternalInfoEmailFieldDTO(EsdhParty party) : this()
        {
            LoadValues(party);
        }

        public override void LoadValues(EsdhParty party) => Value = party.ExternalInfoEmailAddress;
        public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
    }
    public class PartyPropertyInitialsFieldDTO : PartyPropertyTextFieldDTO
    {
        public PartyPropertyInitialsFieldDTO()
        {
            Label = "Initials" + PartyPropertiesUtil.TranslationPostFix;
        }

        public PartyPropertyInitialsFieldDTO(EsdhParty party) : this()
        {
            LoadValues(party);
        }

        public override void LoadValues(EsdhParty party) => Value = party.Initials;
        public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
    }
    public class PartyPropertyJobTitleFieldDTO : PartyPropertyTextFieldDTO
    {
        public PartyPropertyJobTitleFieldDTO()
        {
            Label = "Title" + PartyPropertiesUtil.TranslationPostFix;
        }

        public PartyPropertyJobTitleFieldDTO(EsdhParty party) : this()
        {
            LoadValues(party);
        }

        public override void LoadValues(EsdhParty party) => Value = party.JobTitle;
        public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
    }
    public class PartyPropertyLocalNumberFieldDTO : PartyPropertyTextFieldDTO
    {
        public PartyPropertyLocalNumberFieldDTO()
        {
            Label = "Local" + PartyPropertiesUtil.TranslationPostFix;
        }

        public PartyPropertyLocalNumberFieldDTO(EsdhParty party) : this()
        {
            LoadValues(party);
        }

        public override void LoadValues(EsdhParty party) => Value = party.Local;
        public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
    }
    /// <summary>
    /// A read-only text field whose value is supplied by the caller rather than read from the
    /// party.
    /// </summary>
    public class PartyPropertyLocationFieldDTO : PartyPropertyReadOnlyTextFieldDTO
    {
        public PartyPropertyLocationFieldDTO()
        {
            // This label keeps a trailing colon, as does the party number label; the other labels
            // have none.
            Label = "Location:" + PartyPropertiesUtil.TranslationPostFix;
        }

        public PartyPropertyLocationFieldDTO(string location) : this()
        {
            Value = location;
        }

        /// <summary>
        /// Empty: the location is not read from the party, so calling LoadValues leaves the
        /// constructor-supplied Value untouched.
        /// </summary>
        public override void LoadValues(EsdhParty party) { }

        public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
    }
    public class PartyPropertyMailServerAccountIdFieldDTO : PartyPropertyTextFieldDTO
    {
        public PartyPropertyMailServerAccountIdFieldDTO()
        {
            Label = "Account" + PartyPropertiesUtil.TranslationPostFix;
        }

        public PartyPropertyMailServerAccountIdFieldDTO(EsdhParty party) : this()
        {
            LoadValues(party);
        }

        public override void LoadValues(EsdhParty party) => Value = party.MailServerAccountId;
        public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
    }
    public class PartyPropertyMailServerAddressFieldDTO : PartyPropertyTextFieldDTO
    {
        public PartyPropertyMailServerAddressFieldDTO()
        {
            Label = "Server" + PartyPropertiesUtil.TranslationPostFix;
        }

        public PartyPropertyMailServerAddressFieldDTO(EsdhParty party) : this()
        {
            LoadValues(party);
        }

        public override void LoadValues(EsdhParty party) => Value = party.MailServerAddress;
        public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
    }
    public class PartyPropertyMobilePhoneFieldDTO : PartyPropertyTextFieldDTO
    {
        public PartyPropertyMobilePhoneFieldDTO()
        {
            Label = "MobilePhone" + PartyPropertiesUtil.TranslationPostFix;
        }
        public PartyPropertyMobilePhoneFieldDTO(EsdhParty party) : this()
        {
            LoadValues(party);
        }

        public override void LoadValues(EsdhParty party) => Value = party.MobilePhone;
        public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
    }
    public class PartyPropertyNameFieldDTO : PartyPropertyTextFieldDTO
    {
        public PartyPropertyNameFieldDTO()
        {
            Label = "Name" + PartyPropertiesUtil.TranslationPostFix;
        }

        public PartyPropertyNameFieldDTO(EsdhParty party) : this()
        {
            LoadValues(party);
        }

        public override void LoadValues(EsdhParty party) => Value = party.Name;
        public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
    }
    public class PartyPropertyNoUnreadSyncFieldDTO : PartyPropertyBoolFieldDTO
    {
        public PartyPropertyNoUnreadSyncFieldDTO()
        {
            // A bool field with a Description instead of a Label; Value mirrors NoUnreadSync
            // directly.
            Description = "Do not show number of unread for units inbox" + PartyPropertiesUtil.TranslationPostFix;
        }
        public PartyPropertyNoUnreadSyncFieldDTO(EsdhParty party) : this()
        {
            LoadValues(party);
        }
        public override void LoadValues(EsdhParty party)
        {
            Value = party.NoUnreadSync;
        }
        public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
    }
    public class PartyPropertyOrganizationSynchronizationKeyFieldDTO : PartyPropertyTextFieldDTO
    {
        public PartyPropertyOrganizationSynchronizationKeyFieldDTO()
        {
            Label = "Key" + PartyPropertiesUtil.TranslationPostFix;
        }
        public PartyPropertyOrganizationSynchronizationKeyFieldDTO(EsdhParty party) : this()
        {
            LoadValues(party);
        }

        public override void LoadValues(EsdhParty party) => Value = party.SynchronizationKey;
        public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
    }
    /// <summary>
    /// Not a text field: it has its own Label, plus a list of choices and the selected choice.
    /// </summary>
    public class PartyPropertyOrganizationTypeObjectFieldDTO : PartyPropertyFieldBase
    {
        public string Label { get; set; }
        public List<string> Values { get; set; }
        public string SelectedValue { get; set; }
        public PartyPropertyOrganizationTypeObjectFieldDTO()
        {
            Label = "OrgType" + PartyPropertiesUtil.TranslationPostFix;
        }
        public PartyPropertyOrganizationTypeObjectFieldDTO(EsdhParty party) : this()
        {
            LoadValues(party);
        }

        public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);

        /// <summary>
        /// Fills the choice list with only the party's current type, so it has exactly one entry.
        /// For OrganizationType 'A' the result is Values ['A'] and SelectedValue 'A', and a null
        /// type gives a one-item list holding null.
        /// </summary>
        public override void LoadValues(EsdhParty party)
        {
            Values = new List<string> { party.OrganizationType };
            SelectedValue = party.OrganizationType;
        }
    }
    public class PartyPropertyPartyNumberFieldDTO : PartyPropertyReadOnlyTextFieldDTO
    {
        public PartyPropertyPartyNumberFieldDTO()
        {
            Label = "Partynumber:" + PartyPropertiesUtil.TranslationPostFix;
        }
        public PartyPropertyPartyNumberFieldDTO(EsdhParty party) : this()
        {
            LoadValues(party);
        }

        /// <summary>
        /// Converts the party's DocSearchId to text with ToString for display in a read-only field.
        /// </summary>
        public override void LoadValues(EsdhParty party) => Value = party.DocSearchId.ToString();
        public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
    }
    public class PartyPropertyPartySynchronizationKeyFieldDTO : PartyPropertyTextFieldDTO
    {
        public PartyPropertyPartySynchronizationKeyFieldDTO()
        {
            // Labelled 'External ID', but it reads the same SynchronizationKey as the organization
            // key field.
            Label = "External ID" + PartyPropertiesUtil.TranslationPostFix;
        }
        public PartyPropertyPartySynchronizationKeyFieldDTO(EsdhParty party) : this()
        {
            LoadValues(party);
        }
        public override void LoadValues(EsdhParty party) => Value = party.SynchronizationKey;
        public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
    }
    public class PartyPropertyPhoneFieldDTO : PartyPropertyTextFieldDTO
    {
        public PartyPropertyPhoneFieldDTO()
        {
            Label = "Phone" + PartyPropertiesUtil.TranslationPostFix;
        }

        public PartyPropertyPhoneFieldDTO(EsdhParty party) : this()
        {
            LoadValues(party);
        }

        public override void LoadValues(EsdhParty party) => Value = party.Phone;
        public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
    }
    public class PartyPropertyPostageGroupFieldDTO : PartyPropertyTextFieldDTO
    {
        public PartyPropertyPostageGroupFieldDTO()
        {
            Label = "Postage Group" + PartyPropertiesUtil.TranslationPostFix;
        }

        public PartyPropertyPostageGroupFieldDTO(EsdhParty party) : this()
        {
            LoadValues(party);
        }

        public override void LoadValues(EsdhParty party) => Value = party.PostageGroup;
        public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
    }
    public class PartyPropertyPostalCodeFieldDTO : PartyPropertyTextFieldDTO
    {
        public PartyPropertyPostalCodeFieldDTO()
        {
            Label = "PostalCode" + PartyPropertiesUtil.TranslationPostFix;
        }

        public PartyPropertyPostalCodeFieldDTO(EsdhParty party) : this()
        {
            LoadValues(party);
        }

        public override void LoadValues(EsdhParty party) => Value = party.PostalCode;
        public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
    }
    public class PartyPropertyPrivatePhoneFieldDTO : PartyPropertyTextFieldDTO
    {
        public PartyPropertyPrivatePhoneFieldDTO()     => Label = "Private phone" + PartyPropertiesUtil.TranslationPostFix;
        /// <summary>
        /// Follows the same pattern in expression-bodied form: the chained constructor sets the
        /// label before LoadValues reads PrivatePhone.
        /// </summary>
        public PartyPropertyPrivatePhoneFieldDTO(EsdhParty party) : this() => LoadValues(party);
        public override void LoadValues(EsdhParty party) => Value = party.PrivatePhone;
        public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
    }
    public class PartyPropertyProtectedAddressWarningDTO : PartyPropertyWarningDTO
    {
        /// <summary>
        /// Only this flag comes from the party. Message is set on every instance whether or not the
        /// party has a protected address, so the builder has to act on HasProtectedAddress.
        /// </summary>
        public bool HasProtectedAddress { get; set; }
        public PartyPropertyProtectedAddressWarningDTO()
        {
            Message = "This party has a protected address" + PartyPropertiesUtil.TranslationPostFix;
        }

        public PartyPropertyProtectedAddressWarningDTO(EsdhParty party) : this()
        {
            LoadValues(party);
        }

        public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
        public override void LoadValues(EsdhParty party)
        {
            HasProtectedAddress = party.ProtectedAddress;
        }
    }
    /// <summary>
    /// Adds no members; a field is read-only only by being of this type, and that type is what the
    /// builder's type-specific overloads receive.
    /// </summary>
    public abstract class PartyPropertyReadOnlyTextFieldDTO : PartyPropertyTextFieldDTO
    {
        protected PartyPropertyReadOnlyTextFieldDTO() { }
    }
    /// <summary>
    /// Holds values from two sources: LoadValues supplies the replacing party's id and this party's
    /// own name, and the caller supplies a display title in Value.
    /// </summary>
    public class PartyPropertyReplacedByFieldDTO : PartyPropertyTextFieldDTO
    {
        public int? ReplacedByDocId { get; set; }
        public string PartyName { get; set; }
        public PartyPropertyReplacedByFieldDTO()
        {
            Label = "ReplacedBy" + PartyPropertiesUtil.TranslationPostFix;
        }

        public PartyPropertyReplacedByFieldDTO(EsdhParty party, string replacedByDisplayTitle) : this()
        {
            LoadValues(party);
            // Set after LoadValues, which does not touch Value; the title is passed in rather than
            // read from the party, so no lookup of the replacing party happens here.
            Value = replacedByDisplayTitle;
        }

        public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);

        public override void LoadValues(EsdhParty party)
        {
            ReplacedByDocId = party.DocReplacedByDocId;
            // PartyName is the current party's own Name, not the name of the party that replaces
            // it.
            PartyName = party.Name;
        }
    }
    public class PartyPropertyTelefaxFieldDTO : PartyPropertyTextFieldDTO
    {
        public PartyPropertyTelefaxFieldDTO()
        {
            Label = "Fax" + PartyPropertiesUtil.TranslationPostFix;
        }

        public PartyPropertyTelefaxFieldDTO(EsdhParty party) : this()
        {
            LoadValues(party);
        }

        public override void LoadValues(EsdhParty party) => Value = party.Telefax;
        public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
    }
    /// <summary>
    /// Base for label-plus-text fields; both properties stay null until a subclass constructor sets
    /// Label and either LoadValues or the caller sets Value.
    /// </summary>
    public abstract class PartyPropertyTextFieldDTO : PartyPropertyFieldBase
    {
        public string Label { get; set; }
        public string Value { get; set; }
        protected PartyPropertyTextFieldDTO() { }
    }
    public class PartyPropertyUserCprFieldDTO : PartyPropertyTextFieldDTO
    {
        public PartyPropertyUserCprFieldDTO()
        {
            Label = "Cpr number" + PartyPropertiesUtil.TranslationPostFix;
        }

        public PartyPropertyUserCprFieldDTO(EsdhParty party) : this()
        {
            LoadValues(party);
        }

        /// <summary>
        /// Reads CVRCPR, the same property that the 'cvrcpr' and user cpr arguments write, so both
        /// fields show one stored value.
        /// </summary>
        public override void LoadValues(EsdhParty party) => Value = party.CVRCPR;
        public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);

    }
    public class PartyPropertyUsernameFieldDTO : PartyPropertyTextFieldDTO
    {
        public PartyPropertyUsernameFieldDTO()
        {
            Label = "Username" + PartyPropertiesUtil.TranslationPostFix;
        }

        /// <summary>
        /// The username comes from the caller rather than from the party.
        /// </summary>
        public PartyPropertyUsernameFieldDTO(string username) : this()
        {
            Value = username;
        }

        /// <summary>
        /// Empty, so reloading from a party leaves the constructor-supplied username in place.
        /// </summary>
        public override void LoadValues(EsdhParty party) { }

        public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
    }
    /// <summary>
    /// Base for messages rather than editable fields; subclasses set Message and add the data that
    /// decides whether the warning applies.
    /// </summary>
    public abstract class PartyPropertyWarningDTO : PartyPropertyFieldBase
    {
        public string Message { get; set; }
        protected PartyPropertyWarningDTO() { }
    }
    public class PartyPropertyWebFieldDTO : PartyPropertyTextFieldDTO
    {
        public PartyPropertyWebFieldDTO()
        {
            Label = "WebAddress" + PartyPropertiesUtil.TranslationPostFix;
        }

        public PartyPropertyWebFieldDTO(EsdhParty party) : this()
        {
            LoadValues(party);
        }

        /// <summary>
        /// Reads Web; like the other text fields, the value is copied as stored, with no
        /// formatting.
        /// </summary>
        public override void LoadValues(EsdhParty party) => Value = party.Web;
        public override void ToViewModel(IPartyPropertiesFieldVMBuilder builder) => builder.ToViewModel(this);
    }
}
