/*
 * Sets up the current-user identifiers for a rules environment in two steps. DeclareIdentifiers
 * registers the names and types, and AddIdentityFields later pushes values for the same names
 * through a caller-supplied assigner. The user data comes from the ICurrentUserService resolved
 * from the dependency container. Role memberships become a list of dictionaries whose keys match
 * the properties of Builtin_F2UserRoleRecordType. GetCustomTypeNames reports the role list type
 * only when F2User_Roles is among the referenced identifiers.
 */
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using System.Linq;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public static class IdentityEnviromentFactory
    {
        public static void DeclareIdentifiers(IIdentifierDeclarations declarations)
        {
            declarations.DeclareProperty("F2User_Identity", "string");
            declarations.DeclareProperty("F2User_Login", "string");
            declarations.DeclareProperty("F2User_OnBehalfOf", "string");
            declarations.DeclareProperty("F2User_Title", "string");

            // The role record and list types are declared only when the list type is not yet
            // known, so a second DeclareIdentifiers call on the same declarations does not declare
            // them again.
            if (!declarations.IsListType("Builtin_F2UserRoleListType"))
            {
                var properties = new List<Property>() {
                    new Property("Code", declarations.ParseTypeName("int", "property 'Code' in 'Builtin_F2UserRoleRecordType'")),
                    new Property("Name", declarations.ParseTypeName("string", "property 'Name' in 'Builtin_F2UserRoleRecordType'")),
                    new Property("OrganizationNo", declarations.ParseTypeName("int", "property 'OrganizationNo' in 'Builtin_F2UserRoleRecordType'"))
                };
                var typeF2UserRoleRecordType = new RecordType("Builtin_F2UserRoleRecordType", properties);
                declarations.DeclareRecordType(typeF2UserRoleRecordType);
                declarations.DeclareListType(new ListType("Builtin_F2UserRoleListType", typeF2UserRoleRecordType));
            }
            declarations.DeclareProperty("F2User_Roles", "Builtin_F2UserRoleListType");
        }

        public static void AddIdentityFields(System.Action<string, object> assigner)
        {
            var currentUserInfo = DependencyContainer.Container.Resolve<ICurrentUserService>().Context.CurrentUserInfo;

            assigner("F2User_Identity", currentUserInfo.Login);
            // When impersonating, F2User_Login holds LogOnUserLogin, while F2User_Identity and
            // F2User_OnBehalfOf hold Login. Otherwise identity and login are both Login and
            // OnBehalfOf is null.
            assigner("F2User_Login", currentUserInfo.IsImpersonating ? currentUserInfo.LogOnUserLogin : currentUserInfo.Login);
            if (currentUserInfo.IsImpersonating)
                assigner("F2User_OnBehalfOf", currentUserInfo.Login);
            else
                assigner("F2User_OnBehalfOf", null);
            assigner("F2User_Title", currentUserInfo.UserDescription);

            var userRoles = GetUserRoles(currentUserInfo);
            assigner("F2User_Roles", userRoles);
        }

        private static List<IReadOnlyDictionary<string, object>> GetUserRoles(EsdhUserInfo usr)
        {
            var result = new List<IReadOnlyDictionary<string, object>>();
            // Null memberships give an empty list rather than null, so F2User_Roles always
            // receives a list.
            if (usr.Memberships == null)
                return result;
            foreach (var member in usr.Memberships)
            {
                // These keys must match the property names declared on
                // Builtin_F2UserRoleRecordType.
                result.Add(new Dictionary<string, object>() {
                    { "Code", member.TrustCode },
                    { "Name", member.TrustName },
                    { "OrganizationNo", member.OrganizationDocSearchId }
                });
            }
            return result;
        }

        public static IEnumerable<string> GetCustomTypeNames(HashSet<IdentifierReference> identifiers)
        {
            const string F2User_Roles_Identifier = "F2User_Roles";
            if (identifiers.Contains(F2User_Roles_Identifier))
                yield return "Builtin_F2UserRoleListType";
        }
    }
}
