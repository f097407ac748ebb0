using System.Linq;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;
namespace PrivaVia.DataLifecycleManagement
{
    public class DLMDocumentContentBatchHandler : NotificationReceiver
    {
        private GenericHandler<DLMDocumentContentBatch> genericHandler;

        public DLMDocumentContentBatchHandler()
        {
            this.genericHandler = new GenericHandler<DLMDocumentContentBatch>();
        }

        /// <summary>
        /// Condition is spliced verbatim into the SQL, so it must be a valid boolean expression
        /// over dbo.documents; it is kept on the batch so copy and purge reuse the same selection.
        /// </summary>
        public int CreateBatchFromDocumentSelection(int dlmBatchStateId, string condition)
        {
            int count = 0;

            // the sql statement below allows for the addition of records related to a given DLM Batch of documents related to the query execution
            var sql = $@"insert into DLMDocumentContentBatch (DLMBatchStateId, DocumentContentId, Copied, purged)
           SELECT {dlmBatchStateId}, DocumentContent.Id, 0, 0
             FROM DocumentContent
             WHERE not exists (select 1 from dbo.documents where md5=documentcontent.md5 
                                                             and FileExtension=documentContent.FileExtension 
                                                             and( ({condition})
                                                                   or exists (select 1 from node parentnode 
                                                                                where not nodetype in (14,25) 
                                                                                  and id=(select parentid from node where id=documents.NodeId))))";

            // setup variables 
            var sqlStoreProcedure = new DBHandler();
            // Returns the number of rows inserted, that is, the number of content items selected
            // for this batch.
            var sqlCommand = sqlStoreProcedure.BuildCommand(sql);
            
            // execute the SQL command against the database
            count = sqlStoreProcedure.ExecuteNonQuery(sqlCommand);

            return count;
        }
        public void SetDocumentContentCopied(int documentContentId)
        {
            // Takes the most recently added row for this content id, that is the current batch's;
            // if none exists nothing is updated.
            var dLMDocumentContentBatch = this.genericHandler.Read($"DocumentContentId=@param1", documentContentId).OrderByDescending(b => b.Id).FirstOrDefault();
            if (dLMDocumentContentBatch == null)
                return;
            dLMDocumentContentBatch.Copied = true;
            this.genericHandler.Update(dLMDocumentContentBatch);
        }

        public void SetDocumentContentPurged(int documentContentId)
        {
            // Same lookup rule as SetDocumentContentCopied: the most recently added row for the
            // content id, and nothing is updated when none exists.
            var dLMDocumentContentBatch = this.genericHandler.Read($"DocumentContentId = @param1", documentContentId).OrderByDescending(b => b.Id).FirstOrDefault();
            if (dLMDocumentContentBatch == null)
                return;
            dLMDocumentContentBatch.Purged = true;
            this.genericHandler.Update(dLMDocumentContentBatch);
        }
    }
}
