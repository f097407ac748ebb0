/*
 * Exposes the current user's info, user and organization ids, and a privilege check.
 */
namespace PrivaVia.Product.F2.Common.CurrentUser
{
	public interface ICurrentUserInformation
	{
		EsdhUserInfo CurrentUserInfo { get; }
		int CurrentUserId { get; }
		int CurrentOrganizationId { get; }

		bool HasPrivilege(RolePrivilege.PrivilegeTypeType privilegeType);
	}
}
