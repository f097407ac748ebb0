/*
 * Resolves an external-party reference DTO by searching its party number among external parties
 * for the given user and attaching the result to the DTO.
 */
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Product.F2.Common;
using static PrivaVia.Product.F2.Common.EsdhPartySearchArguments;
using PrivaVia.Product.F2.Common.IdentityReferences;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    public class IdentityReferenceExternalPartyFetcher : IIdentityReferenceFetcher
    {
        /// <summary>
        /// Looks up the party as an organization. Party becomes null when nothing is found.
        /// </summary>
        public void FetchIdentityReference(IdentityReferenceDTO reference, EsdhUserInfo uinf)
        {
            IdentityReferenceExternalPartyDTO ep = reference as IdentityReferenceExternalPartyDTO;
            // Other DTO kinds pass through unchanged, so any reference DTO can be handed to this
            // fetcher.
            if (ep == null) return;
            // The parent argument is null, and unlike the access group fetcher no privilege or
            // membership test follows.
            ep.Party = EsdhPartyService.GetNullablePartyFromSearchIdWithParent(ep.GetPartyNumber(), null, ResultObjectType.ExternalParties, uinf);
        }
    }
}
