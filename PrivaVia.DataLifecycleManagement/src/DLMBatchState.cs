using System;

namespace PrivaVia.DataLifecycleManagement
{
    /// <summary>
    /// These types are used to determine the current state of the DLM archive operation.
    /// </summary>
    public enum DLMBatchStateType
    {
        /// <summary>
        /// Values are persisted as their integer position, so members must only be appended at the
        /// end; inserting one would shift every stored state.
        /// </summary>
        Initial,
        ExtractSelected,
        CopyContentStarted,
        CopyContentCompleted,
        BackupCompleted,
        PurgeDocumentContentFromMasterCompleted,
        PurgeTransformedDocumentFromMasterCompleted,
        /// <summary>
        /// ReadActiveBatchState treats every row whose state differs from this value as active, so
        /// a batch stays open until it reaches Completed.
        /// </summary>
        Completed
    }

    /// <summary>
    /// This codelements represents the state of the DLM archive operation.
    /// 
    /// A database table is used to store this data more persistently.
    /// </summary>
    [PrivaVia.Database.Generic.Relation("DLMBatchState")]
    public class DLMBatchState : Product.F2.Common.GenericBase
    {    
        /// <summary>
        /// System generated unique identifier per DLM batch
        /// </summary>
        [PrivaVia.Database.Generic.Mapping(PrivaVia.Database.Generic.Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public int Id { get; set; }
 
        /// <summary>
        /// Timestamp used to mark when the batch was extracted. 
        /// This timestamp is also used to restrict the selection of documents based on the createdate on node table. 
        /// </summary>
        public DateTime Created { get; set; }
        
        /// <summary>
        /// Current state of the DLM batch.
        /// </summary>
        public DLMBatchStateType State { get; set; }
        
        /// <summary>
        /// Storage for the id of the last registrered DocumentContent row
        /// This is required when performing an Insert into the Backup table to ensure we copy the corrent records over.
        /// </summary>
        public int? LastDocumentContentId { get; set; }
        
        /// <summary>
        /// Storage for the id of the last registrered TransformedDocument row
        /// This is required when performing an Insert into the Backup table to ensure we copy the corrent records over.
        /// </summary>
        public int? LastTransformeddocumentId { get; set; }
 
        /// <summary>
        /// This column holds the original selection implemented on the TransformedDocs and DocumentContent tables.
        /// This is required to ensure we have the same selection being performed when executing the copy and purge steps.
        /// </summary>
        public string BatchSelectionCodition { get; set; }
    }
}
