/*
 * Resolves the distribution list behind a distribution-list reference DTO for one user and stores
 * it on the DTO.
 */
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Product.F2.Common;
using static PrivaVia.Product.F2.Common.EsdhPartySearchArguments;
using PrivaVia.Product.F2.Common.IdentityReferences;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    public class IdentityReferenceDistributionListFetcher : IIdentityReferenceFetcher
    {
        public void FetchIdentityReference(IdentityReferenceDTO reference, EsdhUserInfo uinf)
        {
            IdentityReferenceDistributionListDTO dis = reference as IdentityReferenceDistributionListDTO;
            if (dis == null) return;
            // The lookup uses the DTO's party number with no parent, limited to distribution
            // lists, and its result is assigned as is, null included.
            dis.Party = EsdhPartyService.GetNullablePartyFromSearchIdWithParent(dis.GetPartyNumber(), null, ResultObjectType.DistributionLists, uinf);
        }
    }
}
