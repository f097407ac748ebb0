/*
 * Defines request arguments for reading a party's registry properties: one base type carries the
 * party's document id, and empty subtypes for access groups, external parties, organizations and
 * users differ from it only by type.
 */
using PrivaVia.F2.UIRules;

namespace PrivaVia.Product.F2.Common.PartyProperties.Args
{
    public class GetRegistryAccessGroupPropertiesArgs : GetRegistryPartyPropertiesArgs
    { }

    public class GetRegistryExternalPartyPropertiesArgs : GetRegistryPartyPropertiesArgs
    { }

    public class GetRegistryOrganizationPropertiesArgs : GetRegistryPartyPropertiesArgs
    { }
    public class GetRegistryPartyPropertiesArgs
    {
        public int PartyDocId { get; set; }
    }
    public class GetRegistryUserPropertiesArgs : GetRegistryPartyPropertiesArgs
    {

    }
}
