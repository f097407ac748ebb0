/*
 * Resolves the access group behind an access-group reference DTO for one user, filling in Party
 * only when that user may see the group.
 */
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Product.F2.Common;
using static PrivaVia.Product.F2.Common.EsdhPartySearchArguments;
using PrivaVia.Product.F2.Common.IdentityReferences;
using static PrivaVia.Product.F2.Common.RolePrivilege;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    public class IdentityReferenceAccessGroupFetcher : IIdentityReferenceFetcher
    {
        public void FetchIdentityReference(IdentityReferenceDTO reference, EsdhUserInfo uinf)
        {
            IdentityReferenceAccessGroupDTO idRefAccGrp = reference as IdentityReferenceAccessGroupDTO;
            // DTOs of other reference kinds are left untouched.
            if (idRefAccGrp == null) return;
            // The lookup itself skips access checks, so the test below decides visibility; when no
            // group is found, neither Party nor MissingAccess is set.
            EsdhParty party = EsdhPartyService.GetNullableAccessGroupWithoutAccessCheck(idRefAccGrp.GetPartyNumber(), ResultObjectType.AccessGroups, uinf);
            if (party != null)
            {
                // Security group administrators see any group found; other users must be part of
                // the group's access restriction, or MissingAccess is set instead of Party.
                if (RolePrivilegeHandler.HasPrivilege(uinf, PrivilegeTypeType.SecurityGroupAdministrator)
                    || AccessHandler.IsUserPartOfAccessRestriction(uinf.StaffId, new System.Collections.Generic.List<EsdhParty>() { party }))
                {
                    idRefAccGrp.Party = party;
                }
                else
                {
                    idRefAccGrp.MissingAccess = true;
                }
            }
        }
    }
}
