/*
 * Manages a SQL Server backed queue of documents waiting for PDF conversion, along with the tables
 * that hold conversion results. Entries are added by QueueDocument or QueueMissing and read by
 * GetQueue or GetNextEntry, which first purge entries that have reached the attempt limit.
 * AssumeFailure marks an entry before work starts, so a crash still counts as an attempt and the
 * retry is postponed through GetNextAttempt. Finished PDFs are written to TransformedDocs by
 * InsertTransformedDoc or InsertAsCopy, and RemoveFromQueue then drops the entry and its error
 * record. Intermediate results are parked in PdfPartialState under an MD5 key; while such a row
 * exists, the document is hidden from normal queue reads and can only be fetched by that key and
 * consumed by TryDequeuePartialTransformation.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using PrivaVia.Database;
using System.Data.SqlClient;
using PrivaVia.Utility;
using PrivaVia.PdfGenerator.Common.Domain;
using PrivaVia.StringUtility;
using PrivaVia.Utility.StringExtensions;
using Transformation = PrivaVia.PdfGenerator.Common.Domain.Transform;
using Microsoft.SqlServer.Server;
using PrivaVia.Log;
using PrivaVia.DataLifecycleManagement;

namespace PrivaVia.PdfGenerator.Server
{
  /// <summary>
  /// Every member is static and keeps no state of its own; each call works through a DBHandler that
  /// is either passed in or created for that call.
  /// </summary>
  public class PdfQueueHandler
  {
    /// <summary>
    /// Retry delays are read from configuration as whole seconds, so "900,3600" becomes 15 minutes
    /// and 1 hour. GetNextAttempt indexes this array by attempt count and falls back to the last
    /// element.
    /// </summary>
    public static readonly AppSetting<int[], TimeSpan[]> RetryWaitTimes = new AppSetting<int[], TimeSpan[]>("PdfGeneratorService.RetryWaitTimes", intVals => intVals.Select(v => TimeSpan.FromSeconds(v)).ToArray(), new[] {TimeSpan.FromMinutes(15), TimeSpan.FromHours(1), TimeSpan.FromHours(12), TimeSpan.FromDays(1)}, trim: AppSetting.TrimSetting.EnableTrim);
    /// <summary>
    /// Attempt limit. PurgeQueueCore deletes entries whose stored NumOfAttempts has reached it, and
    /// PdfFailed logs an error when an entry's in-memory count reaches it.
    /// </summary>
    public static readonly AppSetting<int> NumberOfAttempts = new AppSetting<int>("PdfGeneratorService.NumberOfAttempts", 3, trim: AppSetting.TrimSetting.EnableTrim);

    private static readonly ILog logger = LogManager.GetLogger(typeof (PdfQueueHandler));

    /// <summary>
    /// Name of the table or view joined as Documents in GetQueue. It defaults to Documents and is
    /// spliced into the SQL text rather than passed as a parameter.
    /// </summary>
    private static string DocumentsView => ConfigurationManager.AppSettings.Get("DocumentsView", "Documents");

    /// <summary>
    /// A null priority is stored as 0. GetQueue reads lower priority values first.
    /// </summary>
    public static void QueueDocument(long docId, int? priority, bool forceNewtransformation = false)
    {
      logger.InfoFormat("Creating PdfQueue record. docId: {0}", docId.ToString());

      string sql;
      var dbHandler = new DBHandler();
      // A forced request always inserts a new row, even when the document is already queued, so
      // one document can then have several entries.
      if (forceNewtransformation)
      {
        sql = @"
          INSERT INTO PdfQueue (DocumentId, NumOfAttempts, NextAttempt, Priority, ForceNewtransformation)
          VALUES (@documentId, 0, NULL, @priority, @ForceNewtransformation)";
      }
      else
      {

        // The SELECT with HAVING COUNT(*)=0 produces exactly one row when the document has no
        // queue entry and no row otherwise. A second normal request for an already queued document
        // therefore inserts nothing.
        sql = @"INSERT INTO PdfQueue(DocumentId, NumOfAttempts, NextAttempt, Priority, ForceNewtransformation)
                        (SELECT @documentId, 0, NULL, @priority, @ForceNewtransformation
                           FROM PdfQueue
                           WHERE documentId=@documentId HAVING COUNT(*)=0)";
      }

      var sqlCommand = dbHandler.BuildCommand(sql);
      sqlCommand.Parameters.AddWithValue("@documentId", docId);
      sqlCommand.Parameters.AddWithValue("@priority", priority ?? 0);
      sqlCommand.Parameters.AddWithValue("@ForceNewtransformation", forceNewtransformation);

      dbHandler.ExecuteNonQuery(sqlCommand);
    }

    public static void QueueMissing(DBHandler dbHandler)
    {
      // Queues, at priority 0, each non-deleted document that meets three conditions: its
      // ContentDisposition is missing or does not contain "inline", it has neither an AutoPdf nor
      // a ManualPdf row in TransformedDocs, and it is not already in PdfQueue.
      var sql = @"INSERT INTO PdfQueue(DocumentId, NumOfAttempts, NextAttempt, Priority)
                          SELECT documentid, 0, NULL, 0
                          FROM Documents
                          WHERE  (ContentDisposition is null or ContentDisposition not like '%inline%') and 
                                  documentid NOT IN (SELECT documentid FROM TransformedDocs WHERE transformation =" 
                                + ((int) Transformation.AutoPdf).ToString() + " or transformation = " + ((int) Transformation.ManualPdf).ToString() + @")
                          AND documentid NOT IN (SELECT documentid FROM PdfQueue)
                          AND Deleted IS NULL";

      dbHandler.ExecuteNonQuery(sql); //timeout can occur when potentially many rows are matched in source table
    }

    /// <summary>
    /// Returns null when nothing is due. ignoredDocIds lets a caller skip documents it is already
    /// handling.
    /// </summary>
    public static PdfQueueEntry GetNextEntry(DBHandler dbHandler, IEnumerable<long> ignoredDocIds = null)
    {
      // Passing maxEntries 1 and no partial-state list selects the default mode: the single due
      // entry with the lowest priority, then the earliest NextAttempt.
      var entries = GetQueue(dbHandler, 1, null, ignoredDocIds);
      if (entries.Length == 0)
        return null;
      return entries[0];
    }

    public static PdfQueueEntry[] GetQueue(DBHandler dbHandler, int maxEntries, IEnumerable<string> searchForPartialStates, IEnumerable<long> ignoredDocIds = null)
    {
      // This clause and the @ignoredDocIds parameter further down are added under the same
      // condition, so the SQL refers to that table parameter only when it is actually supplied.
      var ignoredDocumentClause = "";
      if (ignoredDocIds != null && ignoredDocIds.Any())
      {
        ignoredDocumentClause = " AND PdfQueue.documentId NOT IN (SELECT * FROM @ignoredDocIds) ";
      }

      // Runs before the read so that exhausted entries are not returned. Deadlock and timeout
      // errors from the purge are swallowed, so the read still proceeds.
      PurgeQueue(dbHandler);
      // In default mode (searchForPartialStates null), the query returns due entries, meaning
      // NextAttempt is null or past, for documents with no PdfPartialState on any of their queue
      // entries. These are ordered by Priority, then NextAttempt (NULLs first in SQL Server
      // ascending order), then Id. In search mode, NextAttempt is ignored and only entries whose
      // partial-state MD5 is in the list are returned, ordered by Priority then Id. Each
      // TransformedDocs subquery yields a BIT 1 or NULL.
      var sql = $@" 
SELECT TOP (@maxEntries)
  PdfQueue.*,
  Documents.FileExtension,
  Documents.Title documentName,
  Documents.Deleted documentDeleted,
  Documents.NodeId,
  (SELECT CAST(1 AS BIT) FROM TransformedDocs where documentid=pdfqueue.documentid and transformation={(int) Transformation.AutoPdf}) autoPdfExist,
  (SELECT CAST(1 AS BIT) from TransformedDocs where documentid=pdfqueue.documentid and transformation={(int) Transformation.ManualPdf}) manualPdfExist,
  PdfPartialState.PartialState,
  PdfConverterError.ErrorMessage
FROM PdfQueue
INNER JOIN {DocumentsView} as Documents
  on Documents.documentId=PdfQueue.documentId
LEFT OUTER JOIN PdfConverterError
  on PdfQueue.documentId = PdfConverterError.documentId
LEFT OUTER JOIN PdfPartialState on PdfPartialState.PdfQueueId = PdfQueue.id  
where {(searchForPartialStates == null ? @"(NextAttempt IS NULL OR GETDATE() >= NextAttempt) AND
      not exists (select 1 from pdfQueue PdfEntryForSameDoc 
                           join PdfPartialState on PdfEntryForSameDoc.id = pdfQueueId 
                    where PdfEntryForSameDoc.Documentid = pdfQueue.Documentid)" : @"EXISTS (SELECT 1 FROM @searchForPartialStates sfps WHERE PdfPartialState.PartialState = sfps.Md5)")}{ignoredDocumentClause}
order by 
  Priority asc, {(searchForPartialStates != null ? @"PdfQueue.Id ASC" : "NextAttempt ASC, PdfQueue.Id ASC")}";
      DataSet result = null;
      // Runs under snapshot isolation, so the read sees a consistent committed view from row
      // versions instead of waiting on writers' locks.
      dbHandler.ExecuteInTransaction(() =>
                                     {
                                       var queueSelectCommand = dbHandler.BuildCommand(sql);
                                       queueSelectCommand.Parameters.Add("@maxEntries", SqlDbType.Int).Value = maxEntries;
                                       if (searchForPartialStates != null)
                                       {
                                         // Each MD5 string becomes one CHAR(32) row of the
                                         // dbo.MD5List table-valued parameter, which the query
                                         // matches against PdfPartialState.PartialState.
                                         var sqlDataRecords = new List<SqlDataRecord>();
                                         var sqlMetaData = new SqlMetaData("Md5", SqlDbType.Char, 32);
                                         foreach (var searchForPartialState in searchForPartialStates)
                                         {
                                           var rec = new SqlDataRecord(sqlMetaData);
                                           rec.SetValues(searchForPartialState);
                                           sqlDataRecords.Add(rec);
                                         }

                                         queueSelectCommand.Parameters.Add(new SqlParameter("@searchForPartialStates", SqlDbType.Structured) {TypeName = "dbo.MD5List", Value = sqlDataRecords});
                                       }

                                       if (ignoredDocIds != null && ignoredDocIds.Any())
                                       {
                                         // Ignored ids are sent the same way, as BIGINT rows of
                                         // dbo.IdList. The list was already checked as non-empty
                                         // above.
                                         var sqlDataRecords = new List<SqlDataRecord>();
                                         var sqlMetaData = new SqlMetaData("Id", SqlDbType.BigInt);

                                         foreach (var ignoredDocId in ignoredDocIds)
                                         {
                                           var rec = new SqlDataRecord(sqlMetaData);
                                           rec.SetValues(ignoredDocId);
                                           sqlDataRecords.Add(rec);
                                         }

                                         queueSelectCommand.Parameters.Add(new SqlParameter("@ignoredDocIds", SqlDbType.Structured) { TypeName = "dbo.IdList", Value = sqlDataRecords });
                                       }
                                       result = dbHandler.SqlQuery(queueSelectCommand);
                                     }, false, IsolationLevel.Snapshot);

      // The order of the returned array follows the SQL ORDER BY.
      var queueResultTable = result.Tables[0];

      var ret = new PdfQueueEntry[queueResultTable.Rows.Count];

      for (var i = 0; i < queueResultTable.Rows.Count; i++)
      {
        var row = queueResultTable.Rows[i];

        // NodeId, Title, FileExtension, numOfAttempts and priority are cast directly, so they must
        // be non-NULL in the database. Nullable columns are checked against DBNull first: NULL BIT
        // results become false, and a missing error message becomes an empty string.
        var newEntry = new PdfQueueEntry((long) row["id"],
                                         (long) row["documentId"],
                                         (long) row["NodeId"],
                                         (string) row["documentName"],
                                         (string) row["fileextension"],
                                         (int) row["numOfAttempts"],
                                         row["nextAttempt"] == DBNull.Value ? null : (DateTime?) row["nextAttempt"],
                                         row["ErrorMessage"] as string ?? string.Empty,
                                         (int) row["priority"],
                                         (bool) (row["autoPdfExist"] == DBNull.Value ? false : row["autoPdfExist"]),
                                         (bool) (row["manualPdfExist"] == DBNull.Value ? false : row["manualPdfExist"]),
                                         null,
                                         (bool) (row["forceNewTransformation"] == DBNull.Value ? false : row["forceNewTransformation"]),
                                         documentDeleted: row["documentDeleted"] != DBNull.Value,
                                         partialState: row["partialState"] == DBNull.Value ? null : (string) row["partialState"]);
        // Existing PDF bytes are loaded only when a PDF of either kind exists, which costs one
        // extra query per such row.
        if (newEntry.AutoPdfExist || newEntry.ManualPdfExist)
        {
          newEntry.PdfContent = GetPdfContent(newEntry.DocId, dbHandler);
        }
        ret[i] = newEntry;
      }

      return ret;
    }

    /// <summary>
    /// Claims the partial state that matches both entry.Id and entry.PartialState. The DELETE ...
    /// OUTPUT removes the row and captures its content in one statement, so once committed no other
    /// worker can fetch it again. If no row matched, it returns null and extension stays null.
    /// </summary>
    public static byte[] TryDequeuePartialTransformation(DBHandler dbHandler, PdfQueueEntry entry, out string extension)
    {
      extension = null;
      string extRet = null;
      byte[] ret = null;

      DataSet result = null;
      dbHandler.ExecuteInTransaction(() =>
                                     {
                                       var sql = @"
          DECLARE @content TABLE (content VARBINARY(MAX), ConverterSource VARCHAR(255))
          DELETE PdfPartialState
            OUTPUT DELETED.Content, DELETED.ConverterSource INTO @content
            WHERE PdfQueueId = @PdfQueueId AND PartialState = @partialState;
          UPDATE PdfQueue  WITH (UPDLOCK, HOLDLOCK) SET [NextAttempt] = @nextAttempt WHERE Id = @PdfQueueId;
          SELECT * FROM @content
        ";
                                       var sqlCommand = dbHandler.BuildCommand(sql);
                                       sqlCommand.Parameters.Add("@partialState", SqlDbType.Char, 32).Value = entry.PartialState;
                                       sqlCommand.Parameters.Add("@documentId", SqlDbType.BigInt).Value = entry.DocId;
                                       sqlCommand.Parameters.Add("@PdfQueueId", SqlDbType.BigInt).Value = entry.Id;

                                       // GetNextAttempt(1) gives now plus the first configured
                                       // delay, which is 15 minutes with default settings. The
                                       // update lock on the queue row lasts until this transaction
                                       // ends.
                                       sqlCommand.Parameters.Add("@nextAttempt", SqlDbType.DateTime2).Value = GetNextAttempt(1); // to prevent other machines from processing the same queue entry

                                       result = dbHandler.SqlQuery(sqlCommand);

                                       var table = result.Tables[0];
                                       if (table.Rows.Count > 0)
                                       {
                                         var row = table.Rows[0];
                                         ret = (byte[]) row["Content"];
                                         // The extension is the second colon-separated segment of
                                         // ConverterSource, so "conv:.docx" gives ".docx". A value
                                         // without any colon throws IndexOutOfRangeException.
                                         extRet = ((string) row["ConverterSource"]).Split(':')[1];
                                       }
                                     }, false, IsolationLevel.ReadCommitted);
      // Out parameters cannot be captured inside a lambda, which is why the value travels through
      // extRet and is assigned only here.
      extension = extRet;
      return ret;
    }

    /// <summary>
    /// Reads the document's content through a table-valued function chosen by
    /// DLMStateHandler.GetIsDLMInstalled. It returns null when there is no row or the value is not
    /// a byte array.
    /// </summary>
    public static byte[] GetDocContent(long documentId, DBHandler dbHandler)
    {
      logger.DebugFormat("Get document content for docId: {0}", documentId);

      var contentFunc = DLMStateHandler.GetIsDLMInstalled()
        ? "GetDocumentContentDLM"
        : "GetDocumentContent";
      var sql = @"
SELECT TOP 1 Content
FROM dbo."+ contentFunc+ "( @documentId)\r\n";
      var sqlCommand = dbHandler.BuildCommand(sql);
      sqlCommand.Parameters.Add("@documentId", SqlDbType.BigInt).Value = documentId;

      return dbHandler.ExecuteScalar(sqlCommand) as byte[]; // null if not found
    }

    /// <summary>
    /// Both PDF kinds are queried and unioned. Ordering by transformation value descending returns
    /// the kind with the higher enum value when both exist.
    /// </summary>
    private static byte[] GetPdfContent(long documentId, DBHandler dbHandler)
    {
      var pdfFunct = DLMStateHandler.GetIsDLMInstalled()
        ? "GetTransformedDocContentDLM"
        : "GetTransformedDocContent";
        
      var sql =$@"
select top 1 Content 
from
(
select content,  @autoPdf transformation from dbo.{pdfFunct}( @DocumentId,  @autoPdf)
union all
select content,  @manualPdf transformation from dbo.{pdfFunct}( @DocumentId,  @manualPdf)
) c
order by transformation desc
";
      var sqlCommand = dbHandler.BuildCommand(sql);
      sqlCommand.Parameters.AddWithValue("@documentId", documentId);
      sqlCommand.Parameters.AddWithValue("@autoPdf", (int) Transformation.AutoPdf);
      sqlCommand.Parameters.AddWithValue("@manualPdf", (int) Transformation.ManualPdf);

      return dbHandler.ExecuteScalar(sqlCommand) as byte[]; // null if not found
    }

    /// <summary>
    /// Cleanup is best-effort. Deadlocks and timeouts are logged and dropped, but any other
    /// exception still reaches GetQueue's caller.
    /// </summary>
    private static void PurgeQueue(DBHandler dbHandler)
    {
      try
      {
        PurgeQueueCore(dbHandler);
      }
      catch (Exception ex) when (DBHandler.IsDeadlockException(ex) || DBHandler.IsTimeoutExpiredException(ex))
      {
        logger.Warn("Timeout or deadlock during cleanup ignored", ex);
      }
    }

    private static void PurgeQueueCore(DBHandler dbHandler)
    {
      int affectedRows = 0;
      dbHandler.ExecuteInTransaction(() =>
                                     {
                                       // DEADLOCK_PRIORITY -10 makes this session the preferred
                                       // victim if it deadlocks with queue workers. READPAST skips
                                       // rows that other transactions hold locked, so those
                                       // exhausted entries wait for a later purge.
                                       var command = dbHandler.BuildCommand(@"
          SET DEADLOCK_PRIORITY -10;
          DELETE FROM PdfQueue  WITH (ROWLOCK, UPDLOCK, READPAST) WHERE Id IN (SELECT id FROM pdfQueue WHERE numOfAttempts >= @max);
          SELECT @@ROWCOUNT;");

                                       command.Parameters.AddWithValue("@max", NumberOfAttempts.Value);
                                       try
                                       {
                                         affectedRows = (int) dbHandler.ExecuteScalar(command);
                                       }
                                       finally
                                       {
                                         // The deadlock priority setting lasts for the whole
                                         // session, so it is reset whether or not the delete
                                         // succeeded.
                                         dbHandler.ExecuteNonQuery("SET DEADLOCK_PRIORITY 0;");
                                       }
                                     });
      if (affectedRows > 0)
        logger.DebugFormat("Deleted {0} entry/entries from queue exceeding max number of attempts", affectedRows);
    }

    /// <summary>
    /// True when any queue entry of the document has at least one PdfPartialState row.
    /// </summary>
    public static bool IsDocumentPartiallyTransformed(DBHandler dbHandler, long docId)
    {
      var sql = @"SELECT TOP 1 1 FROM PdfPartialState WHERE PdfQueueId in (select id from pdfQueue where DocumentId= @docId)";
      var sqlCommand = dbHandler.BuildCommand(sql);
      sqlCommand.Parameters.Add("@docId", SqlDbType.BigInt).Value = docId;
      return 0 < dbHandler.SqlQuery(sqlCommand).Tables[0].Rows.Count;
    }

    public static long[] GetDocumentIdsNotHavingPartialState(DBHandler dbHandler, List<long> documentIds)
    {
      // An empty list returns at once, without sending a query.
      if (documentIds.Count == 0)
        return new long[0];

      // Returns each input id for which no queue entry of that document has a partial state. Ids
      // with no queue entry at all are returned as well.
      var sql = @"
        SELECT Id FROM @documentIds di
        WHERE NOT EXISTS (
          SELECT 1 FROM PdfPartialState 
          WHERE PdfQueueId in (select id from pdfqueue where DocumentId=di.id))";
      var sqlCommand = dbHandler.BuildCommand(sql);

      var sqlDataRecords = new List<SqlDataRecord>();
      var sqlMetaData = new SqlMetaData("Id", SqlDbType.BigInt);
      foreach (var documentId in documentIds)
      {
        var rec = new SqlDataRecord(sqlMetaData);
        rec.SetValues(documentId);
        sqlDataRecords.Add(rec);
      }
      sqlCommand.Parameters.Add(new SqlParameter("@documentIds", SqlDbType.Structured) {TypeName = "dbo.IdList", Value = sqlDataRecords});
      var queueResultTable = dbHandler.SqlQuery(sqlCommand).Tables[0];

      var ret = new long[queueResultTable.Rows.Count];

      for (var i = 0; i < queueResultTable.Rows.Count; i++)
      {
        var row = queueResultTable.Rows[i];
        ret[i] = (long) row["Id"];
      }

      return ret;
    }

    /// <summary>
    /// HOLDLOCK keeps the update lock until the caller's transaction ends, so another session
    /// locking or changing the same entry has to wait. Outside a transaction, the lock ends with
    /// the statement. The selected rows are discarded.
    /// </summary>
    public static void LockQueueEntry(DBHandler dbHandler, PdfQueueEntry entry)
    {
      logger.DebugFormat("About to select pdfentry with docId: {0} FOR UPDATE", entry.DocId);

      var sql = @"SELECT * FROM PdfQueue WITH (UPDLOCK, HOLDLOCK) WHERE id=@id";
      var sqlCommand = dbHandler.BuildCommand(sql);
      sqlCommand.Parameters.AddWithValue("@id", entry.Id);
      dbHandler.SqlQuery(sqlCommand);
    }

    /// <summary>
    /// Removes only this entry by Id, then clears the document's error record. The error record is
    /// keyed by document, not by entry, so it is removed even if other entries for the document
    /// remain.
    /// </summary>
    public static void RemoveFromQueue(DBHandler dbHandler, PdfQueueEntry entry)
    {
      logger.DebugFormat("About to remove entry with docId: {0}", entry.DocId);

      var sql = @"DELETE FROM PdfQueue WHERE id=@id";
      var sqlCommand = dbHandler.BuildCommand(sql);
      sqlCommand.Parameters.AddWithValue("@id", entry.Id);
      dbHandler.ExecuteNonQuery(sqlCommand);

      new PdfConverterErrorHandler().DeleteEntry(entry.DocId);
    }
    
    /// <summary>
    /// Removes every entry for the document, including forced duplicates, and uses its own
    /// DBHandler rather than a caller's.
    /// </summary>
    public static void RemoveDocFromQueue(long documentId)
    {
      logger.DebugFormat("About to remove all entries for documentId: {0}", documentId);

      var sql = @"DELETE FROM PdfQueue WHERE documentId=@documentId";
      var dbHandler = new DBHandler();
      var sqlCommand = dbHandler.BuildCommand(sql);
      sqlCommand.Parameters.AddWithValue("@documentId", documentId);
      dbHandler.ExecuteNonQuery(sqlCommand);

      new PdfConverterErrorHandler().DeleteEntry(documentId);
    }
    
    /// <summary>
    /// Stores the incremented attempt count and a later NextAttempt before the result is known. If
    /// the process dies mid-conversion, the entry already counts as tried and is skipped until the
    /// delay passes.
    /// </summary>
    public static void AssumeFailure(DBHandler db, PdfQueueEntry entry)
    {
      logger.DebugFormat("Marking document as failed in case we crash hard, documentId: {0}", entry.DocId);

      var sql = @"
update PdfQueue set
  NumOfAttempts = @numOfAttempts,
  NextAttempt = @nextAttempt
where 
  id = @id
";
      // For example, NumOfAttempts 0 stores 1, with NextAttempt now plus 15 minutes under default
      // settings. From 1 it stores 2, which with a limit of 3 is the last attempt and waits one
      // day.
      var numOfAttempts = entry.NumOfAttempts + 1;
      var nextAttempt = GetNextAttempt(numOfAttempts);
      var sqlCommand = db.BuildCommand(sql);
      sqlCommand.Parameters.AddWithValue("@numOfAttempts", numOfAttempts);
      sqlCommand.Parameters.AddWithValue("@nextAttempt", nextAttempt);
      sqlCommand.Parameters.AddWithValue("@id", entry.Id);

      db.ExecuteNonQuery(sqlCommand);

      var errEntry = new PdfConverterError();
      errEntry.DocumentId = entry.DocId;
      errEntry.ErrorMessage = "Assumed failure - currently converting, or we crashed hard.";
      errEntry.ErrorTime = DateTime.Now;
      new PdfConverterErrorHandler().CreateOrUpdateEntry(errEntry);

    }

    /// <summary>
    /// Increments only the in-memory count and records the error text. The count stored in the
    /// database is the one AssumeFailure wrote.
    /// </summary>
    public static void PdfFailed(DBHandler dbHandler, PdfQueueEntry entry)
    {
      logger.DebugFormat("Recording failure for docId: {0}", entry.DocId);

      entry.NumOfAttempts++;
      SavePdfConverterError(entry);

      // With the default limit of 3, reaching 3 here triggers the error log. The row itself is
      // deleted by PurgeQueueCore once its stored count reaches the limit.
      if (entry.NumOfAttempts >= NumberOfAttempts)
        logger.Error("Producing pdf for docId: " + entry.DocId + " has failed too many times, giving up. Info on the error can be found in the databasetable PdfConverterError. Details: " + entry.LatestErrorMessage);
    }

    private static void SavePdfConverterError(PdfQueueEntry entry)
    {
      var errEntry = new PdfConverterError();
      errEntry.DocumentId = entry.DocId;
      errEntry.ErrorMessage = entry.LatestErrorMessage.Truncate(4000, "...");
      errEntry.ErrorTime = DateTime.Now;

      new PdfConverterErrorHandler().CreateOrUpdateEntry(errEntry);
    }

    /// <summary>
    /// Returns now for a previousAttemptCount of 0. For a count n of 1 or more it adds
    /// RetryWaitTimes[n-1], but both the last allowed attempt (limit minus one) and counts past the
    /// array length use the final delay. With defaults (limit 3; delays 15m, 1h, 12h, 1d), 1 gives
    /// 15 minutes, 2 gives 1 day, 3 gives 12 hours, 4 gives 1 day and 5 gives 1 day. Any count
    /// above zero needs at least one configured delay.
    /// </summary>
    public static DateTime GetNextAttempt(int previousAttemptCount)
    {
      var lastAttempt = previousAttemptCount == NumberOfAttempts - 1;
      TimeSpan timeSpan;
      var wtVals = RetryWaitTimes.Value;
      if (lastAttempt || previousAttemptCount > wtVals.Length)
        timeSpan = wtVals[wtVals.Length - 1];
      else if (previousAttemptCount >= 1)
        timeSpan = wtVals[previousAttemptCount - 1];
      else
        timeSpan = TimeSpan.Zero;
      // Uses local time. GetQueue compares the stored value against the database server's
      // GETDATE().
      return DateTime.Now + timeSpan;
    }

    /// <summary>
    /// Both short overloads pass a null converterSource, so the check in the DBHandler overload
    /// rejects AutoPdf with ArgumentException. They work only for other transformations.
    /// </summary>
    public static bool InsertTransformedDoc(long docId, byte[] content, Transformation transformation, bool usePdfSharpToGetPageNumbers)
    {
      return InsertTransformedDoc(docId, content, transformation, null, true, null, usePdfSharpToGetPageNumbers, null);
    }
    
    public static bool InsertTransformedDoc(long docId, byte[] content, Transformation transformation, System.Text.Encoding encoding, bool usePdfSharpToGetPageNumbers)
    {
      return InsertTransformedDoc(docId, content, transformation, null, true, null, usePdfSharpToGetPageNumbers, encoding);
    }

    public static bool InsertTransformedDoc(long docId, byte[] content, Transformation transformation, int? pages, bool primaryConverterUsed, string converterSource, bool usePdfSharpToGetPageNumbers, System.Text.Encoding encoding = null)
    {
      var dbHandler = new DBHandler();
      dbHandler.Open();
      return InsertTransformedDoc(dbHandler, docId, content, transformation, pages, primaryConverterUsed, converterSource, usePdfSharpToGetPageNumbers, encoding);
    }

    public static bool InsertTransformedDoc(DBHandler dbHandler, long docId, byte[] content, Transformation transformation, int? pages, bool primaryConverterUsed, string converterSource, bool usePdfSharpToGetPageNumbers, System.Text.Encoding encoding = null)
    {
      // AutoPdf must name its converter. ManualPdf and other transformations accept null.
      if (transformation == Transformation.AutoPdf && converterSource==null)
        throw new ArgumentException("converterSource must be specified for AutoPdf");
      return InsertTransformedDocInternal(dbHandler, docId, content, transformation, pages, primaryConverterUsed, converterSource, encoding, usePdfSharpToGetPageNumbers);
    }
    
    /// <param name="pages">Only used for pdf transformations. If null, we'll try to figure it out ourselves</param>
    private static bool InsertTransformedDocInternal(DBHandler dbHandler, long docId, byte[] content, Transformation transformation, int? pages, bool primaryConverterUsed, string converterSource, System.Text.Encoding encoding, bool usePdfSharpToGetPageNumbers)
    {
      logger.InfoFormat("Inserting transformed document: docId={0}, transformation={1}", docId.ToString(), transformation);

      // For AutoPdf, a given page count is kept and a missing one is computed. For ManualPdf the
      // count is always computed and the argument is ignored. Other transformations keep pages as
      // passed. A counter result of -1 is stored as NULL.
      if ((pages == null && transformation == Transformation.AutoPdf) || transformation == Transformation.ManualPdf)
      {
        pages = GetPageCount(content, usePdfSharpToGetPageNumbers);
        if (pages == -1)
          pages = null;
      }

      string deleteSql = "";
      // For either PDF kind, both AutoPdf and ManualPdf rows are deleted, so the new PDF replaces
      // whichever PDF the document had. Other transformations replace only their own row.
      if ( transformation == Transformation.ManualPdf || transformation == Transformation.AutoPdf)
        deleteSql = @"DELETE FROM [dbo].[TransformedDocs] WHERE [DocumentId]=@documentID and [Transformation] in(@transformation1, @transformation2)";
      else
        deleteSql = @"DELETE FROM [dbo].[TransformedDocs] WHERE [DocumentId]=@documentID and [Transformation] = @transformation";

      var deleteCommand = dbHandler.BuildCommand(deleteSql);
      deleteCommand.Parameters.AddWithValue("@documentID", docId);
      if (transformation == Transformation.ManualPdf || transformation == Transformation.AutoPdf )
      {
        deleteCommand.Parameters.AddWithValue("@transformation1", Transformation.ManualPdf);
        deleteCommand.Parameters.AddWithValue("@transformation2", Transformation.AutoPdf);
      }
      else
        deleteCommand.Parameters.AddWithValue("@transformation", transformation);
      dbHandler.ExecuteNonQuery(deleteCommand);


      // The MD5 hash of the stored bytes is saved alongside them in the Md5 column.
      var md5 = MD5.CalculateByteArrayHash(content);

      var sql = @"INSERT INTO [dbo].[TransformedDocs] (
            [DocumentId],
            [Transformation],
            [Content],
            [ContentSize],
            [PageCount],
            [PrimaryConverter],
            [Convertersource],
            [ConversionTime],
            [Encoding],
            [Md5]
          ) VALUES (
            @documentId,
            @transformation,
            @Content,
            @ContentSize,
            @pageCount,
            @primaryApp,
            @converterSource,
            GetDate(),
            @encoding,
            @md5
          )";

      var sqlCommand = dbHandler.BuildCommand(sql);

      sqlCommand.Parameters.Add("@documentId", SqlDbType.BigInt).Value = docId;
      sqlCommand.Parameters.Add("@transformation", SqlDbType.Int).Value = (int) transformation;
      sqlCommand.Parameters.AddWithValue("@Content", content);
      sqlCommand.Parameters.Add("@ContentSize", SqlDbType.BigInt).Value = content.Length;
      sqlCommand.Parameters.Add("@md5", SqlDbType.VarChar, 50).Value = md5;
      sqlCommand.Parameters.Add("@pageCount", SqlDbType.Int).Value = pages ?? (object) DBNull.Value;
      sqlCommand.Parameters.Add("@encoding", SqlDbType.VarChar, 50).Value = encoding?.WebName ?? (object) DBNull.Value;
      sqlCommand.Parameters.Add("@primaryApp", SqlDbType.Bit).Value = primaryConverterUsed;
      sqlCommand.Parameters.Add("@converterSource", SqlDbType.VarChar, 255).Value = converterSource ?? (object) DBNull.Value;
      // The timeout is raised to 300 seconds for this insert only. The delete above runs with the
      // handler's default.
      sqlCommand.CommandTimeout = 300;
      dbHandler.ExecuteNonQuery(sqlCommand);

      // Always returns true; failures surface as exceptions.
      return true;
    }

    /// <summary>
    /// Picks the PdfSharp or the iText page counter. The caller treats a result of -1 as unknown.
    /// </summary>
    private static int GetPageCount(byte[] content, bool usePdfSharpToGetPageNumbers)
    {
      if(usePdfSharpToGetPageNumbers)
        return PdfSharp.Utility.GetNumberOfPagesWithErrorHandling(content);

      return iText.Base.Utility.GetNumberOfPages(content);
    }

    /// <summary>
    /// Parks intermediate content for a queue entry under a partialState key. While the row exists,
    /// the document's entries are hidden from GetQueue's default mode and can only be reached by a
    /// search for that key and by TryDequeuePartialTransformation. Returns true; failures throw.
    /// </summary>
    public static bool InsertPartialState(DBHandler dbHandler, PdfQueueEntry entry, byte[] content, string converterSource, string partialState)
    {
      logger.InfoFormat("Inserting PartialState document: docId={0}", entry.DocId.ToString());

      var sql = @"INSERT INTO [dbo].[PdfPartialState ] (
              [PdfQueueId],
              [ConverterSource],
              [Content],
              [PartialState]
          ) VALUES (
            @pdfQueueId,
            @converterSource,
            @Content,
            @partialState
          )";

      var sqlCommand = dbHandler.BuildCommand(sql);

      sqlCommand.Parameters.Add("@PdfQueueId", SqlDbType.BigInt).Value = entry.Id;
      sqlCommand.Parameters.Add("@converterSource", SqlDbType.VarChar, 255).Value = converterSource ?? (object) DBNull.Value;
      sqlCommand.Parameters.AddWithValue("@Content", content);
      sqlCommand.Parameters.Add("@partialState", SqlDbType.Char, 32).Value = partialState ?? (object) DBNull.Value;
      dbHandler.ExecuteNonQuery(sqlCommand);

      return true;
    }

    /// <summary>
    /// Reuses an existing AutoPdf from another non-deleted document that has the same file
    /// extension and MD5 as docId. It copies that PDF's bytes, page count, converter source and
    /// primary-converter flag into a new AutoPdf row for docId. It returns false, with content
    /// null, when no such copy with non-null content exists.
    /// </summary>
    public static bool InsertAsCopy(DBHandler dbHandler, long docId, out byte[] content, bool usePdfSharpToGetPageNumbers)
    {
      logger.DebugFormat("Looking for existing AutoPdf for docId: {0}", docId);

      var contentFunc = DLMStateHandler.GetIsDLMInstalled()
                          ? "GetTransformedDocContentDLM"
                          : "GetTransformedDocContent";
      content = null;
      // TOP 1 has no ORDER BY, so when several matching documents qualify, any one of them may be
      // copied.
      var sql = $@"
select
  top 1  
  tdc.content,
  t.contentsize,
  t.PageCount,
  t.ConverterSource,
  t.PrimaryConverter
from TransformedDocs as t 
    CROSS APPLY (select content from dbo.{contentFunc}( t.DocumentId, t.Transformation) ) TDC  
where 
  t.transformation = {(int) Transformation.AutoPdf} and
  t. documentid in (select d1.documentId 
                   from documents d1 
                   join Documents d2 on d1.fileExtension=d2.fileExtension and d1.md5=d2.md5 and d1.deleted is null
                     where d2.DocumentId=@documentId and d1.DocumentId != @documentId)
and tdc.content is not null           
";
      var sqlCommand = dbHandler.BuildCommand(sql);
      sqlCommand.Parameters.AddWithValue("@documentId", docId);

      var dataTable = dbHandler.SqlQuery(sqlCommand).Tables[0];

      if (dataTable.Rows.Count > 0)
      {
        var row = dataTable.Rows[0];
        content = (byte[]) row["content"];
        // A NULL PageCount leaves pages null, so the internal insert recomputes the count from the
        // content.
        var pages = row["PageCount"] != DBNull.Value ? (int?) row["PageCount"] : null;
        var converterSource = row["ConverterSource"] == DBNull.Value ? null : (string) row["ConverterSource"];
        var primaryConverterUsed = row["PrimaryConverter"] != DBNull.Value && (bool) row["PrimaryConverter"];

        // Calls the internal method directly, so a source row with a NULL ConverterSource is
        // copied without the AutoPdf converterSource check.
        InsertTransformedDocInternal(dbHandler, docId, content, Transformation.AutoPdf, pages, primaryConverterUsed, converterSource, null, usePdfSharpToGetPageNumbers);

        return true;
      }
      return false;
    }

    /// <summary>
    /// Matches case-insensitively on an extension that includes the leading dot. ".jpeg" and
    /// extensions without a dot return false, and null throws.
    /// </summary>
    public static bool IsSupportedImagePreviewFormat(string fileextension)
    {
      switch (fileextension.ToLower())
      {
        case ".jpg":
        case ".tif":
        case ".tiff":
        case ".png":
        case ".bmp":
        case ".gif":
          return true;
      }
      return false;
    }

    public static int GetQueueCount()
    {
      DBHandler dbHandler = new DBHandler();
      // NOLOCK reads without waiting on locks, so the count may include rows from uncommitted
      // transactions.
      return (int) dbHandler.ExecuteScalar("select count(*) from PdfQueue WITH (NOLOCK)");
    }
  }
}
