/*
 * Target of an access expansion: the responsible unit, or all.
 */
namespace PrivaVia.Product.F2.Common.CaseHelpAdm.DTOs.Features
{
    public enum ExpandAccessTypeValue
    {
        TheResponsibleUnit,

        All
    }
}
