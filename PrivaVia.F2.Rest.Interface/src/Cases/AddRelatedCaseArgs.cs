namespace PrivaVia.F2.Rest.Interface.Cases
{
    /// <summary>
    /// Used to add an existing case as a related case to some case.
    /// </summary>
    public class AddRelatedCaseArgs
    {
        /// <summary>
        /// Id of the existing case to relate, and a RelationType string, presumably one of the
        /// CaseRelationItem constants.
        /// </summary>
        public long CaseId { get; set; }
        public string RelationType { get; set; }
    }
}
