/*
 * Contract for reading and saving party properties: four getters load an existing registry party
 * of a given kind from args, three return empty properties for a new party, and the save and
 * create calls return the resulting EsdhParty. All getters wrap the DTO in Surely.
 */
using PrivaVia.Functional;
using PrivaVia.F2;
using PrivaVia.Product.F2.Common.PartyProperties.Args;

namespace PrivaVia.Product.F2.Common.PartyProperties.Interfaces {
    public interface IPartyPropertiesService {
        Surely<PartyPropertiesDTO> GetRegistryExternalPartyProperties(GetRegistryExternalPartyPropertiesArgs args);
        Surely<PartyPropertiesDTO> GetRegistryOrganizationProperties(GetRegistryOrganizationPropertiesArgs args);
        Surely<PartyPropertiesDTO> GetRegistryUserProperties(GetRegistryUserPropertiesArgs args);
        Surely<PartyPropertiesDTO> GetRegistryAccessGroupProperties(GetRegistryAccessGroupPropertiesArgs args);
        /// <summary>
        /// Empty variants are declared for external parties, organizations and users, but not for
        /// access groups.
        /// </summary>
        Surely<PartyPropertiesDTO> GetEmptyExternalPartyProperties();
        Surely<PartyPropertiesDTO> GetEmptyOrganizationProperties();
        Surely<PartyPropertiesDTO> GetEmptyUserProperties();
        EsdhParty SaveExternalPartyProperties(SaveRegistryPartyPropertiesArgs args);
        EsdhParty SaveUserProperties(SaveUserPropertiesArgs args);
        EsdhParty CreateRegistryExternalParty(CreatePartyArgs args);
        UpdateExternalPartyFromCPRAndGetPartyPropertiesDTO UpdateExternalPartyFromCPRAndGetPartyProperties(UpdateExternalPartyFromCPRAndGetPartyPropertiesArgs args);
        bool CanUserEditParty(int partyDocId);
    }
}
