/*
 * Reads and maintains organization types, the rows that classify organizations with flags such as
 * authority, team, external, private and decentral. Each call gets a fresh GenericHandler and runs
 * a filtered query. The single-type getters use ReadSingleNullable, and the Get...TypeName
 * wrappers throw when a getter yields null. GetOrganizationTypesAllowedBelow chooses which child
 * types may sit under a parent type, narrowing to decentral types for users who can edit only from
 * a superior unit. Adding and deleting need the memberships administrator privilege, and deleting
 * also refuses restricted and in-use types.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Database.Generic;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ErrorHandling;
using PrivaVia.Product.F2.Common.Members;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using System.Linq;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Members
{
    public class OrganizationTypeHandler
    {
        static private readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        private static GenericHandler<OrganizationTypeObject> GetHandler()
        {
            return new GenericHandler<OrganizationTypeObject>();
        }

        public static List<OrganizationTypeObject> GetOrganizationTypes()
        {
            // Returns internal types only, with restricted types first and each group sorted by
            // title.
            return GetHandler().Read("isExternal = 0 ", null, -1, "isRestricted DESC, title", null, null, false);
        }

        public static OrganizationTypeObject GetOrganizationType(string organizationTypeName)
        {
            return GetHandler().ReadSingleNullable("Name = @param1", organizationTypeName);
        }

        public static OrganizationTypeObject GetDistributionListOrgType()
        {
            return GetHandler().ReadSingleNullable("isContactGroup = 1");
        }

        public static OrganizationTypeObject GetAuthorityOrgType()
        {
            return GetHandler().ReadSingleNullable("isAuthority = 1");
        }

        public static OrganizationTypeObject GetTeamOrgType()
        {
            return GetHandler().ReadSingleNullable("isTeam = 1");
        }

        public static OrganizationTypeObject GetAccessGroupOrgType()
        {
            return GetHandler().ReadSingleNullable("isAccessGroup = 1");
        }

        public static OrganizationTypeObject GetExternalPartyOrgType()
        {
            return GetHandler().ReadSingleNullable("isExternal = 1 and isPrivate = 0");
        }

        public static OrganizationTypeObject GetExternalPrivatePartyOrgType()
        {
            return GetHandler().ReadSingleNullable("isExternal = 1 and isPrivate = 1");
        }

        public static OrganizationTypeObject GetDecentralPartyOrgType() => GetHandler().ReadSingleNullable("isDecentral = 1");

        /// <summary>
        /// The Get...TypeName methods share this: a missing type raises ApplicationException with
        /// the given message instead of returning null.
        /// </summary>
        private static string GetTypeNameOrThrow(Func<OrganizationTypeObject> getter, string notFoundMessage)
        {
            var type = getter();

            if (type == null)
                throw new ApplicationException(notFoundMessage);

            return type.Name;
        }

        public static string GetDistributionListTypeName()
        {
            return GetTypeNameOrThrow(GetDistributionListOrgType, "OrganizationType for distribution lists not found");
        }

        public static string GetAuthorityTypeName()
        {
            return GetTypeNameOrThrow(GetAuthorityOrgType, "OrganizationType for authorities not found");
        }

        public static string GetTeamTypeName()
        {
            return GetTypeNameOrThrow(GetTeamOrgType, "OrganizationType for teams not found");
        }

        public static string GetAccessGroupTypeName()
        {
            return GetTypeNameOrThrow(GetAccessGroupOrgType, "OrganizationType for securitygroups not found");
        }

        public static string GetExternalPartyTypeName()
        {
            return GetTypeNameOrThrow(GetExternalPartyOrgType, "OrganizationType for external parties not found");
        }

        public static string GetExternalPrivatePartyTypeName()
        {
            return GetTypeNameOrThrow(GetExternalPrivatePartyOrgType, "OrganizationType for private external parties not found");
        }

        public static string GetDecentralPartyTypeName() => GetTypeNameOrThrow(GetDecentralPartyOrgType, "OrganizationType for decentral units not found");

        public static List<OrganizationTypeObject> GetOrganizationTypesAllowedBelow(string parentOrgType, EsdhUserInfo uinf, bool forOperationalUnit = false, int parentDocId = 0)
        {
            var handler = GetHandler();
            var parameterList = new Dictionary<string, object> { { "@orgTypeName", parentOrgType } };
            // Looks up the parent type by name. If several rows match, only the first one is used
            // below.
            var r = handler.Read("name = @orgTypeName", parameterList);

            // An unknown parent type, or an external type that is not private, throws an
            // ArgumentException with no message.
            if (r == null || r.Count == 0)
                throw new ArgumentException();

            if (r[0].IsExternal && ! r[0].IsPrivate)
                throw new ArgumentException();

            // The decentral filter applies only when all of these hold: parentDocId is positive,
            // the user cannot edit the parent, the user holds PartyEditor at a superior level, and
            // the user lacks UnitAdministrator there. With the default parentDocId of 0 the first
            // test fails, the filter stays empty, and every query below runs unrestricted.
            var filter = parentDocId > 0 && !EsdhPartyHandler.CanEdit(parentDocId, uinf) 
                && new RolePrivilegeHandler(uinf).HasUserPrivilegeAtSuperiorOrgLevel(parentDocId, PrivilegeTypeType.PartyEditor)
                && !new RolePrivilegeHandler(uinf).HasUserPrivilegeAtSuperiorOrgLevel(parentDocId, PrivilegeTypeType.UnitAdministrator)
                ? " and isDecentral = 1" : "";

            // The order of checks decides the result. A top-level parent allows only authority
            // types, even when forOperationalUnit is set. Otherwise, with forOperationalUnit,
            // operational non-authority types come back sorted by title. In every other case the
            // result is non-top, non-authority, internal types, with restricted ones first.
            if (r[0].IsTopOrganizationType)
                return handler.Read("isAuthority = 1" + filter);
            if (forOperationalUnit)
                return handler.Read("isAuthority = 0 and (isOperational = 1)" + filter, null, -1, "title");
            return handler.Read("IsTopOrganizationType = 0 and isAuthority = 0 and isExternal = 0" + filter, null, -1, "isRestricted DESC, title");
        }

        public static bool AddOrganizationType(string typeName, EsdhUserInfo uinf)
        {
            // The type name also serves as the title.
            return AddOrganizationType(typeName, typeName, uinf);
        }

        /// <summary>
        /// disableTrustCodeCheck skips the privilege check completely. If a type with the same name
        /// exists, the method returns false and changes nothing. A new type is always created
        /// unrestricted and operational.
        /// </summary>
        public static bool AddOrganizationType(string typeName, string title, EsdhUserInfo uinf,
            bool disableTrustCodeCheck = false)
        {

            if (!disableTrustCodeCheck && !uinf.HasUserPrivilege(PrivilegeTypeType.MembershipsAdministrator))
                throw new MissingPrivilegeException(PrivilegeTypeType.MembershipsAdministrator);

            var typeHandler = GetHandler();

            if (typeHandler.Read("name = @param1", typeName).Count > 0)
                return false;

            var orgType = new OrganizationTypeObject
                          {
                              Name = typeName,
                              Title = title,
                              IsRestricted = false,
                              IsOperational = true
                          };

            typeHandler.Create(orgType);
            return true;
        }

        public static bool DeleteOrganizationType(OrganizationTypeObject type, EsdhUserInfo uinf)
        {
            if (!uinf.HasUserPrivilege(PrivilegeTypeType.MembershipsAdministrator))
                throw new MissingPrivilegeException(PrivilegeTypeType.MembershipsAdministrator);

            var typeHandler = GetHandler();

            // The name is captured before the re-read because type may become null, and the
            // messages below still need it. A null argument shows as the localized Unknown.
            var nameCopy = type == null ? _("Unknown") : type.Name;

            // Re-reads the stored row so the checks below use the current database flags, not
            // those of the passed object.
            type = typeHandler.Read(type, true, true);

            if(type == null)
                throw new ArgumentException(_("Organization type {0} already deleted", nameCopy)); //The organization type you are trying to delete has already been deleted.

            if (type.IsRestricted)
                throw new ArgumentException(_("'{0}' is a system-organization type and cannot be deleted", nameCopy)); //This is a system-organization type: it cannot be deleted.

            var dbh = new DBHandler();
            // If it is in use, do not delete.
            var isInUse = (bool)dbh.ExecuteScalar(@"
      select cast(case when exists (
      select 1 from organizationdetails where organizationdetails.organizationtype = @param1
      ) then 1 else 0 end as bit)", type.Name);

            if (isInUse)
                throw new ArgumentException(_("Organization type '{0}' is in use and cannot be deleted.", nameCopy)); //The organization type {0} is in use and can not be deleted

            typeHandler.Delete(type);
            return true;
        }
    }
}
