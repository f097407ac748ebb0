/*
 * Holds lower-case string keys that name party-properties fields, plus three fixed lists of keys
 * to skip in the NodeParty user, external-party and organization cases. The lists are built from
 * the same constants, so changing a key's string changes what is skipped too.
 */
using System.Collections.ObjectModel;

namespace PrivaVia.Product.F2.Common.PartyProperties.Specifications;

public static class PartyPropertiesFieldNames
{
    public const string Username = "username";
    public const string LimitedUserAccess = "accesslimited";
    public const string MailServerAccount = "mailserveraccount";
    public const string MailServerAddress = "mailserveraddress";
    public const string FetchEmail = "fetchemail";
    public const string ReceiveEmailExternally = "receiveemailexternally";
    public const string ReplacedBy = "replacedby";
    /// <summary>
    /// Holds the same string as AccessRestrictedToOrganization below, so either constant names the
    /// same field.
    /// </summary>
    public const string AccessRestrictedToUnit = "accessrestrictedtoorganization";
    public const string AccessRestrictedToUnitWarning = "accessrestrictedtoorganizationwarning";

    public const string Name = "name";
    public const string Email = "email";
    public const string Location = "location";
    public const string DomainOwner = "domainowner";
    public const string CvrCpr = "cvrcpr";
    public const string Cvr_P = "cvr_p";
    public const string PartyNumber = "partynumber";
    public const string SynchronizationKey = "synchronizationkey";
    public const string Phone = "phone";
    public const string PrivatePhone = "privatephone";
    public const string MobilePhone = "mobilephone";
    public const string Web = "web";
    public const string LocalNumber = "localnumber";
    public const string Telefax = "telefax";
    public const string ContactPerson = "contactperson";
    public const string PostageGroup = "postagegroup";
    public const string Address1 = "address1";
    public const string Address2 = "address2";
    public const string PostalCode = "postalcode";
    public const string City = "city";
    public const string CountryCode = "countrycode";
    public const string ProtectedAddress = "protectedaddress";
    public const string Initials = "initials";
    public const string JobTitle = "jobtitle";
    public const string ShowUnreadCountForOrganizationInbox = "showunreadcountfororganizationinbox";
    public const string ExternalInfoEmail = "externalinfoemail";
    public const string ActiveStatus = "activestatus";

    /// <summary>
    /// These two repeat the strings of the Unit-named constants above, e.g. both warning keys are
    /// accessrestrictedtoorganizationwarning, so they are interchangeable.
    /// </summary>
    public const string AccessRestrictedToOrganizationWarning = "accessrestrictedtoorganizationwarning";
    public const string AccessRestrictedToOrganization = "accessrestrictedtoorganization";
    public const string OrganizationType = "organizationtype";

    /// <summary>
    /// ReadOnlyCollection wraps the array, so callers cannot add or remove keys, and static
    /// readonly keeps the field from being reassigned.
    /// </summary>
    public static readonly ReadOnlyCollection<string> IgnoredFieldsForNodePartyUser =
        new(new[]
        {
            Username,
            LimitedUserAccess,
            MailServerAccount,
            MailServerAddress,
            FetchEmail,
            ReceiveEmailExternally
        });

    /// <summary>
    /// Built from the Unit-named constants; since their strings match the Organization-named ones,
    /// a lookup by either spelling finds them.
    /// </summary>
    public static readonly ReadOnlyCollection<string> IgnoredFieldsForNodePartyExternalParty =
        new(new[]
        {
            ReplacedBy,
            AccessRestrictedToUnit,
            AccessRestrictedToUnitWarning
        });

    /// <summary>
    /// Only the location key is skipped for organizations.
    /// </summary>
    public static readonly ReadOnlyCollection<string> IgnoredFieldsForNodePartyOrganizations =
        new(new[]
        {
            Location
        });
}
