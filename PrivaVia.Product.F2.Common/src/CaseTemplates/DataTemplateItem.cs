/*
 * Declares template data items as an enum with implicit int values assigned from zero in member
 * order.
 */
namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public enum DataTemplateItem
    {
        /// <summary>
        /// Members are positional, so append only.
        /// </summary>
        Responsible,
        ActionCodes,
        DisposalCodes,
        JournalPlans,
        Keywords,
        SupplementaryParties,
        AccessRestrictions,
        Deadline,
        ProgressCodes,
        CaseParties,
        TaskGuide,
        Title,
        AttachedUnit,
        /// <summary>
        /// Last member, so its implicit value is 13 (Responsible is 0).
        /// </summary>
        CreateAndAddNote,
    }
}
