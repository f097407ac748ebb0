/*
 * When a responsible is set: only when blank, or whenever it is not the user.
 */
namespace PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs.Features
{
    public enum SetResponsibleMode
    {
        WhenBlankSetUser,

        WhenBlankSetUsersUnit,

        WhenNotUserSetUser,
    }
}
