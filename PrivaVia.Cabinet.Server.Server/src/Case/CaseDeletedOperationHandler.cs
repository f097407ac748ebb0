using PrivaVia.Database.Generic;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.Case
{
    /// <summary>
    /// Represents an operation that deletes stuff from a case
    /// </summary>
    [Relation("CaseDeletedOperation")]
    public class CaseDeletedOperation
    {
        /// <summary>
        /// Unique identifier
        /// </summary>
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        /// <summary>
        /// If we have a reason it is stored here
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// Which case does it belong to 
        /// </summary>
        public long CaseNodeId { get; set; }

        /// <summary>
        /// When is it restored, if it is
        /// </summary>
        public System.DateTime? Restored { get; set; }
    }

    /// <summary>
    /// Provides standard CRUD operations for CaseDeletedOperation
    /// </summary>
    public class CaseDeletedOperationHandler
    {
        private GenericHandler<CaseDeletedOperation> Handler;

        /// <summary>
        /// Constructor
        /// </summary>
        public CaseDeletedOperationHandler()
        {
            Handler = new GenericHandler<CaseDeletedOperation>();
        }

        /// <summary>
        /// Creates an entry to mark an operation
        /// </summary>
        /// <param name="operation">The operation</param>
        public void CreateEntry(CaseDeletedOperation operation)
        {
            // Fails with an argument exception on null before anything is written.
            Condition.Requires(operation).IsNotNull();
            Handler.Create(operation);
        }

        /// <summary>
        /// Method for loading the last element from a query
        /// </summary>
        /// <param name="caseNodeId">Case node id</param>
        /// <returns>Latest element</returns>
        public CaseDeletedOperation GetLatestFromCaseNodeId(long caseNodeId)
        {
            // Only the newest operation for the case is considered; if that one is already
            // restored, nothing is returned even when older unrestored operations exist.
            var all = Handler.ReadFromRawSql("SELECT * FROM CaseDeletedOperation WHERE Id = (SELECT MAX(Id) FROM CaseDeletedOperation WHERE CaseNodeId = @caseNodeId) AND Restored IS NULL", new { caseNodeId });
            // Null covers both a case with no operations and a case whose latest operation is
            // restored.
            if (all.Count != 1)
                return null;

            return all[0];
        }
    }
}
