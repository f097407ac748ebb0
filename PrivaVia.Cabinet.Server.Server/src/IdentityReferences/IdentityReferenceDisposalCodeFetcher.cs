/*
 * Fills in the Item of a disposal-code reference DTO by searching the disposal-code enum items for
 * the DTO's external id.
 */
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.EnumType;
using PrivaVia.Product.F2.Common.IdentityReferences;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    public class IdentityReferenceDisposalCodeFetcher : IIdentityReferenceFetcher
    {
        public void FetchIdentityReference(IdentityReferenceDTO reference, EsdhUserInfo uinf)
        {
            IdentityReferenceDisposalCodeDTO idRefAbbr = reference as IdentityReferenceDisposalCodeDTO;
            // DTOs of other reference kinds are ignored.
            if (idRefAbbr == null) return;
            EnumSearchArguments enumArgs = new EnumSearchArguments()
            {
                TypeId = AutoCompleterEnumTypeId.DisposalCode.ToString(),
                ExternalId = idRefAbbr.ExternalId
            };
            // Item becomes the first search result, or null when the search returns nothing.
            idRefAbbr.Item = new EnumTypeItemsHandler().SearchOrderByRankThenTitle(enumArgs, 1).FirstOrDefault();
        }
    }
}
