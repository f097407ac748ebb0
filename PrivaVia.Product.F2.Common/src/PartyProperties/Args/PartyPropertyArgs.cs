/*
 * Models each editable party property as a small serializable argument object. Each argument holds
 * a value, returns a lowercase field key from GetFieldName, and copies that value onto the
 * matching EsdhParty property in SetPropertyOn. Text and boolean arguments share a Value property
 * through two abstract bases, while a few types carry a nullable int, a DateTime or a string
 * directly. The XmlInclude list on the abstract base lets XmlSerializer handle base-typed
 * arguments that hold any listed subtype. Some types throw from one of the two methods, so callers
 * must know which arguments can be named and which can be applied.
 */
using PrivaVia.F2;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.PartyProperties.Args
{
    /// <summary>
    /// Has a field key, but SetPropertyOn throws NotSupportedException, so this argument can be
    /// named but never applied to an EsdhParty through this type.
    /// </summary>
    public class PartyPropertyAccessLimitedArg : PartyPropertyBoolFieldArg
    {
        public override string GetFieldName() => "accesslimited";
        public override void SetPropertyOn(EsdhParty party) { throw new NotSupportedException(); }
    }
    /// <summary>
    /// Derives from the base directly because its value is a nullable int; a null
    /// AccessRestrictedToUnitId is written to the party as null.
    /// </summary>
    public class PartyPropertyAccessRestrictedToUnitArg : PartyPropertyArgBase
    {
        public int? AccessRestrictedToUnitId { get; set; }
        /// <summary>
        /// The key names an organization while the property it sets is AccessRestrictedToUnitId, so
        /// a lookup by key must use this exact string.
        /// </summary>
        public override string GetFieldName() => "accessrestrictedtoorganization";
        public override void SetPropertyOn(EsdhParty party) { party.AccessRestrictedToUnitId = AccessRestrictedToUnitId; }
    }
    public class PartyPropertyAddress1Arg : PartyPropertyTextFieldArg
    {
        public override string GetFieldName() => "address1";
        public override void SetPropertyOn(EsdhParty party) => party.Address1 = Value;
    }
    public class PartyPropertyAddress2Arg : PartyPropertyTextFieldArg
    {
        public override string GetFieldName() => "address2";
        public override void SetPropertyOn(EsdhParty party) => party.Address2 = Value;
    }
    public class PartyPropertyAlwaysUseMailboxArg : PartyPropertyBoolFieldArg
    {
        /// <summary>
        /// The key 'receiveemailexternally' is the one that maps to AlwaysUseMailBox, so the key
        /// and the property name do not match.
        /// </summary>
        public override string GetFieldName() => "receiveemailexternally";
        public override void SetPropertyOn(EsdhParty party) => party.AlwaysUseMailBox = Value;
    }
    // Every subtype that may appear where a PartyPropertyArgBase is declared must be listed here;
    // XmlSerializer only recognizes derived types it is told about and throws when it meets an
    // unlisted one.
    [XmlInclude(typeof(PartyPropertyAccessLimitedArg))]
    [XmlInclude(typeof(PartyPropertyAddress1Arg))]
    [XmlInclude(typeof(PartyPropertyAddress2Arg))]
    [XmlInclude(typeof(PartyPropertyAlwaysUseMailboxArg))]
    [XmlInclude(typeof(PartyPropertyCheckEmailArg))]
    [XmlInclude(typeof(PartyPropertyCityArg))]
    [XmlInclude(typeof(PartyPropertyContactPersonArg))]
    [XmlInclude(typeof(PartyPropertyCountryCodeArg))]
    [XmlInclude(typeof(PartyPropertyCPRCVRArg))]
    [XmlInclude(typeof(PartyPropertyCVRPArg))]
    [XmlInclude(typeof(PartyPropertyDomainOwnerArg))]
    [XmlInclude(typeof(PartyPropertyEmailArg))]
    [XmlInclude(typeof(PartyPropertyExternalInfoEmailArg))]
    [XmlInclude(typeof(PartyPropertyHasProtectedAddressArg))]
    [XmlInclude(typeof(PartyPropertyInitialsArg))]
    [XmlInclude(typeof(PartyPropertyJobTitleArg))]
    [XmlInclude(typeof(PartyPropertyLastUpdatedFromCprArg))]
    [XmlInclude(typeof(PartyPropertyLocalNumberArg))]
    [XmlInclude(typeof(PartyPropertyMailServerAccountIdArg))]
    [XmlInclude(typeof(PartyPropertyMailServerAddressArg))]
    [XmlInclude(typeof(PartyPropertyMobilePhoneArg))]
    [XmlInclude(typeof(PartyPropertyNameArg))]
    [XmlInclude(typeof(PartyPropertyNoUnreadSyncArg))]
    [XmlInclude(typeof(PartyPropertyObjectFieldArg))]
    [XmlInclude(typeof(PartyPropertyOrganizationSynchronizationKeyArg))]
    [XmlInclude(typeof(PartyPropertyOrganizationTypeObjectArg))]
    [XmlInclude(typeof(PartyPropertyPartySynchronizationKeyArg))]
    [XmlInclude(typeof(PartyPropertyPhoneArg))]
    [XmlInclude(typeof(PartyPropertyPrivatePhoneArg))]
    [XmlInclude(typeof(PartyPropertyPostageGroupArg))]
    [XmlInclude(typeof(PartyPropertyPostalCodeArg))]
    [XmlInclude(typeof(PartyPropertyReplacedByArg))]
    [XmlInclude(typeof(PartyPropertyTelefaxArg))]
    [XmlInclude(typeof(PartyPropertyUserCprArg))]
    [XmlInclude(typeof(PartyPropertyUsernameArg))]
    [XmlInclude(typeof(PartyPropertyWebArg))]
    [XmlInclude(typeof(PartyPropertyCustomFieldArg))]
    [XmlInclude(typeof(PartyPropertyAccessRestrictedToUnitArg))]
    public abstract class PartyPropertyArgBase
    {
        // Assigns this argument's value to the matching EsdhParty property; subtypes that cannot
        // be applied throw NotSupportedException or InvalidOperationException instead.
        public abstract void SetPropertyOn(EsdhParty party);
        // Returns the lowercase key that identifies the field. Two subtypes share 'cvrcpr' and two
        // share 'synchronizationkey', so a key does not pick out a single type, and several
        // subtypes throw InvalidOperationException here.
        public abstract string GetFieldName();
    }
    public abstract class PartyPropertyBoolFieldArg : PartyPropertyArgBase
    {
        /// <summary>
        /// Defaults to false, so an argument created or deserialized without a value applies false
        /// to the party.
        /// </summary>
        public bool Value { get; set; }
    }
    public abstract class PartyPropertyTextFieldArg : PartyPropertyArgBase
    {
        /// <summary>
        /// May be null; subtypes assign it to the party unchanged, with no trimming or validation.
        /// </summary>
        public string Value { get; set; }
    }

    public class PartyPropertyCheckEmailArg : PartyPropertyBoolFieldArg
    {
        /// <summary>
        /// The key 'fetchemail' maps to CheckMailBox.
        /// </summary>
        public override string GetFieldName() => "fetchemail";

        public override void SetPropertyOn(EsdhParty party) => party.CheckMailBox = Value;
    }
    public class PartyPropertyCityArg : PartyPropertyTextFieldArg
    {
        public override string GetFieldName() => "city";
        public override void SetPropertyOn(EsdhParty party) => party.City = Value;
    }
    public class PartyPropertyContactPersonArg : PartyPropertyTextFieldArg
    {
        public override string GetFieldName() => "contactperson";
        public override void SetPropertyOn(EsdhParty party) => party.ContactPerson = Value;
    }
    public class PartyPropertyCountryCodeArg : PartyPropertyTextFieldArg
    {
        public override string GetFieldName() => "countrycode";
        public override void SetPropertyOn(EsdhParty party) => party.CountryCode = Value;
    }
    public class PartyPropertyCPRCVRArg : PartyPropertyTextFieldArg
    {
        /// <summary>
        /// Shares the 'cvrcpr' key and the CVRCPR property with PartyPropertyUserCprArg, so
        /// whichever of the two is applied last decides the stored value.
        /// </summary>
        public override string GetFieldName() => "cvrcpr";
        public override void SetPropertyOn(EsdhParty party) => party.CVRCPR = Value;
    }
    /// <summary>
    /// A plain key/value pair that does not inherit PartyPropertyArgBase, so it has neither
    /// GetFieldName nor SetPropertyOn.
    /// </summary>
    public class PartyPropertyCustomFieldArg
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
    public class PartyPropertyCVRPArg : PartyPropertyTextFieldArg
    {
        public override string GetFieldName() => "cvr_p";
        public override void SetPropertyOn(EsdhParty party) => party.CVR_P = Value;

    }
    public class PartyPropertyDomainOwnerArg : PartyPropertyBoolFieldArg
    {
        /// <summary>
        /// The key 'domainowner' maps to EmailDomainMatching.
        /// </summary>
        public override string GetFieldName() => "domainowner";
        public override void SetPropertyOn(EsdhParty party) => party.EmailDomainMatching = Value;
    }
    public class PartyPropertyEmailArg : PartyPropertyTextFieldArg
    {
        public override string GetFieldName() => "email";
        public override void SetPropertyOn(EsdhParty party) => party.EMail = Value;
    }
    public class PartyPropertyExternalInfoEmailArg : PartyPropertyTextFieldArg
    {
        public override string GetFieldName() => "externalinfoemail";
        public override void SetPropertyOn(EsdhParty party) => party.ExternalInfoEmailAddress = Value;
    }
    public class PartyPropertyHasProtectedAddressArg : PartyPropertyBoolFieldArg
    {
        /// <summary>
        /// This type can be applied to a party but never looked up by key: asking for its field
        /// name throws InvalidOperationException, so code that lists field names must skip it.
        /// </summary>
        public override string GetFieldName() => throw new InvalidOperationException("The 'protected address' advisory cannot be manually specified and correspondingly doesn't have a field name.");
        public override void SetPropertyOn(EsdhParty party) => party.ProtectedAddress = Value;
    }
    public class PartyPropertyInitialsArg : PartyPropertyTextFieldArg
    {
        public override string GetFieldName() => "initials";
        public override void SetPropertyOn(EsdhParty party) => party.Initials = Value;
    }
    public class PartyPropertyJobTitleArg : PartyPropertyTextFieldArg
    {
        public override string GetFieldName() => "jobtitle";
        public override void SetPropertyOn(EsdhParty party) => party.JobTitle = Value;
    }
    public class PartyPropertyLastUpdatedFromCprArg : PartyPropertyArgBase
    {
        /// <summary>
        /// Nullable, so applying an argument with no value writes null to LastUpdatedFromCPR; like
        /// the protected-address argument, it can be applied but not named.
        /// </summary>
        public DateTime? Value { get; set; }

        public override string GetFieldName() => throw new InvalidOperationException("'Last updated from CPR' cannot be manually specified as a field and correspondingly doesn't have a field name.");
        public override void SetPropertyOn(EsdhParty party) => party.LastUpdatedFromCPR = Value;
    }
    public class PartyPropertyLocalNumberArg : PartyPropertyTextFieldArg
    {
        public override string GetFieldName() => "localnumber";
        /// <summary>
        /// The key 'localnumber' sets the party's Local property.
        /// </summary>
        public override void SetPropertyOn(EsdhParty party) => party.Local = Value;
    }
    public class PartyPropertyMailServerAccountIdArg : PartyPropertyTextFieldArg
    {
        public override string GetFieldName() => "mailserveraccount";
        public override void SetPropertyOn(EsdhParty party) => party.MailServerAccountId = Value;
    }
    public class PartyPropertyMailServerAddressArg : PartyPropertyTextFieldArg
    {
        public override string GetFieldName() => "mailserveraddress";
        public override void SetPropertyOn(EsdhParty party) => party.MailServerAddress = Value;
    }
    public class PartyPropertyMobilePhoneArg : PartyPropertyTextFieldArg
    {
        public override string GetFieldName() => "mobilephone";
        public override void SetPropertyOn(EsdhParty party) => party.MobilePhone = Value;
    }
    public class PartyPropertyNameArg : PartyPropertyTextFieldArg
    {
        public override string GetFieldName() => "name";
        public override void SetPropertyOn(EsdhParty party) => party.Name = Value;
    }
    public class PartyPropertyNoUnreadSyncArg : PartyPropertyBoolFieldArg
    {
        /// <summary>
        /// The key 'showunreadcountfororganizationinbox' writes Value to NoUnreadSync as given.
        /// </summary>
        public override string GetFieldName() => "showunreadcountfororganizationinbox";
        public override void SetPropertyOn(EsdhParty party) => party.NoUnreadSync = Value;
    }
    /// <summary>
    /// Both methods throw InvalidOperationException, so an instance of exactly this type can be
    /// serialized but can be neither named nor applied.
    /// </summary>
    public class PartyPropertyObjectFieldArg : PartyPropertyArgBase
    {
        public override string GetFieldName() => throw new InvalidOperationException("PartyPropertyObjectFieldArg is a placeholder object which cannot be manually specified and correspondingly doesn't have a field name");
        public override void SetPropertyOn(EsdhParty party) => throw new InvalidOperationException("Attempted to use class in an argGetter that was not overridden by a derived class");
    }
    public class PartyPropertyOrganizationSynchronizationKeyArg : PartyPropertyTextFieldArg
    {
        /// <summary>
        /// Uses the same 'synchronizationkey' key and SynchronizationKey property as
        /// PartyPropertyPartySynchronizationKeyArg; the two differ only by type.
        /// </summary>
        public override string GetFieldName() => "synchronizationkey";
        public override void SetPropertyOn(EsdhParty party) => party.SynchronizationKey = Value;
    }
    /// <summary>
    /// Derives from the base directly rather than from the text base, so Value is its own string
    /// property; null is written to OrganizationType as given.
    /// </summary>
    public class PartyPropertyOrganizationTypeObjectArg : PartyPropertyArgBase
    {
        public string Value { get; set; }
        public override string GetFieldName() => "organizationtype";
        public override void SetPropertyOn(EsdhParty party)
        {
            party.OrganizationType = Value;
        }
    }
    public class PartyPropertyPartySynchronizationKeyArg : PartyPropertyTextFieldArg
    {
        public override string GetFieldName() => "synchronizationkey";
        public override void SetPropertyOn(EsdhParty party) => party.SynchronizationKey = Value;
    }
    public class PartyPropertyPhoneArg : PartyPropertyTextFieldArg
    {
        public override string GetFieldName() => "phone";
        public override void SetPropertyOn(EsdhParty party) => party.Phone = Value;
    }
    public class PartyPropertyPrivatePhoneArg : PartyPropertyTextFieldArg
    {
        public override string GetFieldName() => "privatephone";
        public override void SetPropertyOn(EsdhParty party) => party.PrivatePhone = Value;
    }
    public class PartyPropertyPostageGroupArg : PartyPropertyTextFieldArg
    {
        public override string GetFieldName() => "postagegroup";
        public override void SetPropertyOn(EsdhParty party) => party.PostageGroup = Value;
    }
    public class PartyPropertyPostalCodeArg : PartyPropertyTextFieldArg
    {
        public override string GetFieldName() => "postalcode";
        public override void SetPropertyOn(EsdhParty party) => party.PostalCode = Value;
    }
    /// <summary>
    /// The doc id of the party that replaces this one; null clears it.
    /// </summary>
    public class PartyPropertyReplacedByArg : PartyPropertyArgBase
    {
        public int? Value { get; set; }
        public override string GetFieldName() => "replacedby";
        public override void SetPropertyOn(EsdhParty party) => party.DocReplacedByDocId = Value;
    }
    public class PartyPropertyTelefaxArg : PartyPropertyTextFieldArg
    {
        public override string GetFieldName() => "telefax";
        public override void SetPropertyOn(EsdhParty party) => party.Telefax = Value;
    }
    /// <summary>
    /// A user's cpr number is kept in the party's CVRCPR, like the cvrcpr field.
    /// </summary>
    public class PartyPropertyUserCprArg : PartyPropertyTextFieldArg
    {
        public override string GetFieldName() => "cvrcpr";
        public override void SetPropertyOn(EsdhParty party) => party.CVRCPR = Value;
    }
    /// <summary>
    /// The username is the employee's login, saved by the service apart from the party, so applying
    /// it to a party throws NotSupportedException.
    /// </summary>
    public class PartyPropertyUsernameArg : PartyPropertyTextFieldArg
    {
        public override string GetFieldName() => "username";
        public override void SetPropertyOn(EsdhParty party) { throw new NotSupportedException(); }
    }
    public class PartyPropertyWebArg : PartyPropertyTextFieldArg
    {
        public override string GetFieldName() => "web";
        /// <summary>
        /// Like the other text arguments, writes Value without validation, so an empty string and
        /// null are both assigned as given.
        /// </summary>
        public override void SetPropertyOn(EsdhParty party) => party.Web = Value;
    }
}
