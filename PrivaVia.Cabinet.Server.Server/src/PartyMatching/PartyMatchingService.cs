/*
 * Gathers existing-party matches for a batch of incoming parties and chooses where new parties
 * should be placed. For each incoming party it looks up matches by CPR/CVR or by email, and adds a
 * domain match when the dossier is not private. It then picks a location: the party behind
 * LocationSearchId when one is found, otherwise a default. The default falls back to the private
 * external organization, which is created if none is found.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.PartyMatching;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Cabinet.Server.Server.Party;

namespace PrivaVia.Cabinet.Server.Server.PartyMatching
{
    public class PartyMatchingService
    {
        private ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
        private EsdhUserInfo CurrentUserInfo => CurrentUserService.Context.CurrentUserInfo;

        public PartyMatchingDTO GetPartyMatchingDTO(GetPartyMatchingDTOArgs args)
        {
            var items = GetPartyMatchingItems(args).ToList();
            var defaultLocation = GetDefaultExternalPartyLocation(args.DossierIsPrivate);
            var locationOnParty = args.LocationSearchId.HasValue
                ? EsdhPartyHandler.GetNullablePartyFromSearchId(args.LocationSearchId.Value, CurrentUserInfo)
                : null;
            var location = locationOnParty ?? defaultLocation;
            return new PartyMatchingDTO(items, location);
        }

        private IEnumerable<PartyMatchingItemDTO> GetPartyMatchingItems(GetPartyMatchingDTOArgs args)
        {
            // Stays null for private dossiers, so their items carry no domain match.
            List<EsdhParty> domainMatches = null;
            if (!args.DossierIsPrivate)
                domainMatches = EsdhPartyHandler.GetDomainMatches(args.Parties, CurrentUserInfo);

            return args.Parties.Select((party, i) =>
            {
                var match = args.WithCpr ?
                    EsdhPartyHandler.GetPartiesFromCVRCPR(party.CVRCPR, party.CVR_P, CurrentUserInfo) :
                    EsdhPartyHandler.GetPartiesFromEmail(party.EMail, null, true, false, CurrentUserInfo);

                // Pairs results by index, so GetDomainMatches must return one entry per party, in
                // the same order as args.Parties.
                return new PartyMatchingItemDTO(party, match, domainMatches?[i]);
            });
        }

        private EsdhParty GetDefaultExternalPartyLocation(bool dossierIsPrivate)
        {
            if (dossierIsPrivate)
                return GetOrCreatePrivatePartyTopNode();

            // The configured default location is used only when
            // GetOrganizationAsEsdhPartyIfCanEdit returns it for the current user; otherwise the
            // private node is used.
            var defaultParty = EsdhPartyHandler.GetOrganizationAsEsdhPartyIfCanEdit(PartyAppSettings.DefaultExternalPartyLocationId, CurrentUserInfo);
            return defaultParty ?? GetOrCreatePrivatePartyTopNode();
        }

        private EsdhParty GetOrCreatePrivatePartyTopNode()
        {
            var privatePartyLocation = EsdhPartyHandler.GetPrivateExternalOrganization(CurrentUserInfo);
            return privatePartyLocation ?? EsdhOrganization.CreatePrivateExternalOrganization(CurrentUserInfo);
        }
    }
}
