/*
 * Has the same fields as F2Information.PartyAndOrganization: a party number and an optional
 * organization.
 */
namespace F2ExtensionGenerator.Base.Specification
{
    public class F2InformationParty
    {
        public int PartyNumber { get; set; }
        public int? OrganizationPartyNumber { get; set; }
    }
}
