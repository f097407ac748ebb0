/*
 * Value to set as responsible: the user or the user's unit.
 */
namespace PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs.Features
{
    public enum SetResponsibleValue
    {
        TheUser,

        TheUsersUnit,
    }
}
