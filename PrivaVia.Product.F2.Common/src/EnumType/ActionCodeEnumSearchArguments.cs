namespace PrivaVia.Product.F2.Common.EnumType
{
    /// <summary>
    /// Extends EnumTypeSearchArguments with properties relevant for finding action codes
    /// </summary>
    public class ActionCodeEnumSearchArguments : EnumSearchArguments
    {
        /// <summary>
        /// Set (from client) if should be limited to action codes that satisfy requirements by selected journal plan
        /// </summary>
        public bool LimitToRequirementsBySelectedJournalPlan { get; set; }

        /// <summary>
        /// Should contain a chosen journal plan enumtype id - will be used as base for action code search in context
        /// </summary>
        public int? SelectedJournalPlan { get; set; }
        
        /// <summary>
        /// The result for each journal plan matching the <see cref="LimitToRequirementsBySelectedJournalPlan"/> will 
        /// contain the ParentPath of entries (journal plan, journal plan group, parent.. to provide context)
        /// </summary>
        public bool IncludeParentPath { get; set; }

        /// <summary>
        /// TypeId is preset to the action code type. A caller can still overwrite it afterwards.
        /// </summary>
        public ActionCodeEnumSearchArguments() {
            this.TypeId = EnumTypeConstants.ActionCodeEnumTypeId;
        }

        /// <summary>
        /// The three extra filters are appended, so searches that differ only in them get distinct
        /// codes and are not Equal.
        /// </summary>
        public override string GetUniqueCode()
        {
            return $"{base.GetUniqueCode()}-{LimitToRequirementsBySelectedJournalPlan}-{SelectedJournalPlan}-{IncludeParentPath}";
        }

    }
}
