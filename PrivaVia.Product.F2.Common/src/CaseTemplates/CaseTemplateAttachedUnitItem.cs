/*
 * Holds a unit party together with a flag recording membership in that unit.
 */
namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public class CaseTemplateAttachedUnitItem
    {
        public EsdhParty Unit { get; set; }
        public bool HasMembershipInUnit { get; set; }
    }
}
