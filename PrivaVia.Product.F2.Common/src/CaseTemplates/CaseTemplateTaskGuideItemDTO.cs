using PrivaVia.Product.F2.Common.EnumType;

namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    /// <summary>
    /// Template item for a task guide plus the plan, action code and keyword attached to it.
    /// </summary>
    public class CaseTemplateTaskGuideItemDTO : CaseTemplateItemDTO
    {
        /// <summary>
        /// The key of the task guide
        /// </summary>
        public string SelectedTaskGuideKey { get; set; }

        /// <summary>
        /// The job plan which is being attached to the task guide
        /// </summary>
        public EnumTypeItemInfo AttachedJournalPlan { get; set; }

        /// <summary>
        /// The action code which is being attached to the task guide
        /// </summary>
        public EnumTypeItemInfo AttachedActionCode { get; set; }

        /// <summary>
        /// The keyword which is being attached to the task guide
        /// </summary>
        public EnumTypeItemInfo AttachedKeyword { get; set; }
    }
}
