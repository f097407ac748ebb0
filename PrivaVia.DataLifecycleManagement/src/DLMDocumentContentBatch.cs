/*
 * One row per DocumentContent id selected into a DLM batch, tied to its batch by DLMBatchStateId,
 * recording copy and purge progress.
 */
using PrivaVia.Database.Generic;
namespace PrivaVia.DataLifecycleManagement
{
    [Relation("DLMDocumentContentBatch")]
    public class DLMDocumentContentBatch : Product.F2.Common.GenericBase
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)] public int Id { get; set; }
        public int DLMBatchStateId { get; set; }
        public int DocumentContentId { get; set; }
        /// <summary>
        /// Both flags start false on insert; each is later set true only on the newest row for that
        /// content id.
        /// </summary>
        public bool Copied { get; set; }
        public bool Purged { get; set; }
    }
}
