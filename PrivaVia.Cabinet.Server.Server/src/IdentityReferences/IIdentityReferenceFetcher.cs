/*
 * Contract that fetches the identity reference described by a DTO on behalf of a user.
 */
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.IdentityReferences;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    public interface IIdentityReferenceFetcher
    {
        void FetchIdentityReference(IdentityReferenceDTO dto, EsdhUserInfo uinf);
    }
}
