using System.Linq;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;
namespace PrivaVia.DataLifecycleManagement
{
    public class DLMTransformedDocumentBatchHandler : NotificationReceiver
    {
        private GenericHandler<DLMTransformedDocumentBatch> genericHandler;

        public DLMTransformedDocumentBatchHandler()
        {
            this.genericHandler = new GenericHandler<DLMTransformedDocumentBatch>();
        }

        /// <summary>
        /// Only transformation 2 rows are selected; a TransformedDocs row is kept when any document
        /// with the same DocumentId matches condition or sits under a parent node whose type is not
        /// 14 or 25.
        /// </summary>
        public int CreateBatchFromDocumentSelection(int dlmBatchStateId, string condition)
        {
            int count = 0;

            // the sql statement below allows for the addition of records related to a given DLM Batch of documents related to the query execution
            var sql = $@"insert into DLMTransformedDocumentBatch (DLMBatchStateId, TransformedDocumentId, Copied, purged)
           SELECT {dlmBatchStateId}, TransformedDocs.Id, 0, 0
             FROM TransformedDocs
             WHERE Transformation=2
               and not exists (select 1 from dbo.documents where DocumentId=TransformedDocs.DocumentId 
                                                             and (({condition})
                                                                   or exists (select 1 from node parentnode 
                                                                       where not nodetype in (14,25) 
                                                                         and id=(select parentid from node where id=documents.NodeId))))";
            // setup variables 
            var sqlStoreProcedure = new DBHandler();
            var sqlCommand = sqlStoreProcedure.BuildCommand(sql);
            
            // execute the SQL command against the database
            count = sqlStoreProcedure.ExecuteNonQuery(sqlCommand);

            return count;
        }

        /// <summary>
        /// Takes the most recently added row for this id; if none exists nothing is updated.
        /// </summary>
        public void SetTransformedDocumentCopied(int TransformedDocumentId)
        {
            var dLMTransformedDocumentBatch = GetLatestBatch(TransformedDocumentId);
            if (dLMTransformedDocumentBatch == null)
                return;
            dLMTransformedDocumentBatch.Copied = true;
            this.genericHandler.Update(dLMTransformedDocumentBatch);
        }

        /// <summary>
        /// Same lookup as SetTransformedDocumentCopied: the most recently added row for this id,
        /// and nothing is updated when none exists.
        /// </summary>
        public void SetTransformedDocumentPurged(int TransformedDocumentId)
        {
            var dLMTransformedDocumentBatch = GetLatestBatch(TransformedDocumentId);
            if (dLMTransformedDocumentBatch == null)
                return;
            dLMTransformedDocumentBatch.Purged = true;
            this.genericHandler.Update(dLMTransformedDocumentBatch);
        }

        /// <summary>
        /// The most recently added batch row for this id, or null when there is none.
        /// </summary>
        private DLMTransformedDocumentBatch GetLatestBatch(int TransformedDocumentId)
        {
            return this.genericHandler.Read($"TransformedDocumentId=@param1", TransformedDocumentId).OrderByDescending(b => b.Id).FirstOrDefault();
        }
    }

    [Relation("DLMTransformedDocumentBatch")]
    internal class DLMTransformedDocumentBatch : Product.F2.Common.GenericBase
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)] public int Id { get; set; }
        public int DLMBatchStateId { get; set; }
        public int TransformedDocumentId { get; set; }
        public bool Copied { get; set; }
        public bool Purged { get; set; }
    }
}
