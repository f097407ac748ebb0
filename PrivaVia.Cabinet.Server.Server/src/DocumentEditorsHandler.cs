/*
 * Keeps a registry of who is editing which document key as rows in the documenteditors table, and
 * uses it as an edit lock. The begin methods insert a row, either one per staff member and key or
 * only when the key has no row at all, and the end and clear methods delete rows. Most insert and
 * delete paths raise a DocumentEditorsUpdatedDomainEvent. Reads go through the two private
 * GetDocumentEditors overloads, which first purge timed-out rows, then hide rows bound to expired
 * sessions and map the rest with ReadFromTable. The verify methods use that read path to throw
 * when the caller lacks the key or someone else holds it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.Locking.DomainEvents;
using PrivaVia.DocumentEditors;
using log4net;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server
{
    public class DocumentEditorsHandler
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(DocumentEditorsHandler));
        /// <summary>
        /// Localizer used to build the conflict message in VerifyDocumentKeyNotOwnedBySomeoneElse.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        
        /// <summary>
        /// Removes session-bound rows older than the configured timeout and returns how many were
        /// deleted. Rows with a null sessionId are kept however old they are. Both
        /// GetDocumentEditors overloads call this first, so reads never return rows past the
        /// timeout.
        /// </summary>
        private static int DeleteOldDocumentEditors()
        {
            logger.Debug("Cleaning up the DocumentEditors table for old entries");

            int documentEditorsHandler;
            // The timeout is in hours and falls back to 12 when the setting is absent or not an
            // integer. For example, "3" gives a threshold of 180 minutes.
            if (ConfigurationManager.AppSettings["documentEditorTimeOut"] == null ||
                !Int32.TryParse(ConfigurationManager.AppSettings["documentEditorTimeOut"],
                    out documentEditorsHandler))
                documentEditorsHandler = 12; // In hours.

            DBHandler dbHandler = new DBHandler();

            // With the default of 12 hours the threshold is 720 minutes. A row started 13 hours
            // ago has a datediff of 780, which is above 720, so it is deleted.
            var sqlDeleteString = @"delete from documenteditors 
      where datediff(minute,starttime,getdate()) > @threshold 
        and sessionId is not null";

            var sqlDeleteCommand = dbHandler.BuildCommand(sqlDeleteString);
            sqlDeleteCommand.Parameters.AddWithValue("@threshold", documentEditorsHandler * 60);
            var rowsAffected = dbHandler.ExecuteNonQuery(sqlDeleteCommand);

            logger.DebugFormat("Deleted {0} outdated rows from documenteditors table", rowsAffected);

            return rowsAffected;
        }

        /// <summary>
        /// Deletes all documenteditors that are referenced to a session that does not exist anymore.
        /// </summary>
        public static void DeleteOldSessionDocumentEditors()
        {
            logger.Debug("Cleaning up the DocumentEditors table for closed sessions");

            DBHandler dbHandler = new DBHandler();

            // Deletes rows whose sessionid matches no Sessions row. Sessions that still exist but
            // have expired keep their rows; the read queries filter those out instead. No domain
            // event is raised.
            var sqlDeleteString = "delete from documenteditors where not exists(select 1 from [Sessions] where sessions.SessionGuid = documenteditors.sessionid) and documenteditors.sessionid is not null";

            var sqlDeleteCommand = dbHandler.BuildCommand(sqlDeleteString);
            var rowsAffected = dbHandler.ExecuteNonQuery(sqlDeleteCommand);

            logger.DebugFormat("Deleted {0} outdated rows  from documenteditors table", rowsAffected);
        }

        /// <summary>
        /// Removes every row bound to the given session, whichever staff member or key it belongs
        /// to, without raising a domain event.
        /// </summary>
        public static void DeleteSessionDocumentEditors(string sessionId)
        {
            logger.Debug("Cleaning up the DocumentEditors table for specified sessions");

            DBHandler dbHandler = new DBHandler();

            var sqlDeleteString = "delete from documenteditors where documenteditors.sessionid = @sessionId";

            var sqlDeleteCommand = dbHandler.BuildCommand(sqlDeleteString);
            sqlDeleteCommand.Parameters.AddWithValue("@sessionId", sessionId);
            var rowsAffected = dbHandler.ExecuteNonQuery(sqlDeleteCommand);

            logger.DebugFormat("Deleted {0} rows  from documenteditors table", rowsAffected);
        }

        /// <summary>
        /// Checks for a row with this key, this staff member and exactly this specialization. None
        /// is sent as NULL, and because "= NULL" is never true, the OR branch is what matches rows
        /// stored with a NULL specialization. No stale-row purge or session-expiry filter runs
        /// here, so rows from expired sessions still count.
        /// </summary>
        public static bool DocumentEditorExists(string documentKey, int staffId, EditorSpecializationEnum editorSpecialization = EditorSpecializationEnum.None)
        {
            var sql = "SELECT TOP 1 1 FROM DocumentEditors WHERE documentKey = @documentKey AND staffId = @staffId AND (editorSpecialization = @editorSpecialization OR (@editorSpecialization IS NULL AND editorSpecialization IS NULL))";

            DBHandler dbl = new DBHandler();

            var sqlCommand = dbl.BuildCommand(sql);
            sqlCommand.Parameters.AddWithValue("@documentKey", documentKey);
            sqlCommand.Parameters.AddWithValue("@staffId", staffId);

            sqlCommand.Parameters.AddWithValue("@editorSpecialization", editorSpecialization == EditorSpecializationEnum.None ? (object)DBNull.Value : editorSpecialization);

            var data = dbl.SqlQuery(sqlCommand);

            return data.Tables[0].Rows.Count > 0;
        }


        /// <summary>
        /// Reads editors by document key after purging timed-out rows. NodeType comes from a
        /// correlated subquery and is NULL when the row has no nodeId or the node is missing. Only
        /// rows with no session or with a session that has not yet expired are returned.
        /// </summary>
        public static List<F2ConcurrentEditorInfo> GetDocumentEditors(string documentKey, UserInfo userInfo, bool skipGivenUser)
        {
            DeleteOldDocumentEditors();
            logger.DebugFormat("Looking for editors for documentKey:{0}, staffid:{1}", documentKey, userInfo.StaffId);

            // appended sub-query, which ascertains that if the editor is bound to a session, that the
            // session is still active (not expired.)
            var sql = @"
SELECT
  staffid,
  starttime,
  nodeId,
  editorSpecialization,
  (SELECT NodeType FROM Node WHERE Node.Id = DocumentEditors.NodeId) NodeType
FROM documenteditors 
WHERE documentKey = @documentKey
AND (sessionid IS NULL OR EXISTS (SELECT 1 FROM sessions WHERE sessionguid = sessionid AND expirationtime >= GetDate()))";


            // The SQL clause and the @ownstaffid parameter below are added under the same
            // condition and must stay paired, or the command will reference an undefined
            // parameter.
            if (skipGivenUser)
                sql += " AND staffid != @ownstaffid";

            DBHandler dbl = new DBHandler();

            var sqlCommand = dbl.BuildCommand(sql);
            sqlCommand.Parameters.AddWithValue("@documentKey", documentKey);

            if (skipGivenUser)
            {
                sqlCommand.Parameters.AddWithValue("@ownstaffid", userInfo.StaffId);
            }

            return ReadFromTable(dbl.SqlQuery(sqlCommand).Tables[0]);
        }

        private static List<F2ConcurrentEditorInfo> GetDocumentEditors(long ancestorNodeId, UserInfo userInfo,
            bool skipGivenUser)
        {
            DeleteOldDocumentEditors();
            logger.DebugFormat("Looking for editors for ancestor NodeId:{0}, staffid:{1}", ancestorNodeId, userInfo.StaffId);

            var sql = @"
SELECT 
  StaffId,
  StartTime,
  DocumentEditors.NodeId,
  editorSpecialization,
  (SELECT NodeType FROM Node WHERE Node.Id = DocumentEditors.NodeId) NodeType
  FROM DocumentEditors 
WHERE Nodeid IN (SELECT id FROM dbo.Childs(@ancestorNodeId) )
AND (SessionId IS NULL OR EXISTS (SELECT 1 FROM Sessions WHERE SessionGuid = SessionId AND ExpirationTime >= GetDate()))";

            if (skipGivenUser)
            {
                sql += " AND StaffId != @ownstaffid";
            }

            DBHandler dbl = new DBHandler();

            var sqlCommand = dbl.BuildCommand(sql);

            sqlCommand.Parameters.AddWithValue("@ancestorNodeId", ancestorNodeId);

            if (skipGivenUser)
            {
                sqlCommand.Parameters.AddWithValue("@ownstaffid", userInfo.StaffId);
            }

            return ReadFromTable(dbl.SqlQuery(sqlCommand).Tables[0]);
        }

        /// <summary>
        /// Maps each row to an F2ConcurrentEditorInfo. The two queries spell column names in
        /// different case; DataRow name lookup is case-insensitive, so both shapes read correctly.
        /// </summary>
        private static List<F2ConcurrentEditorInfo> ReadFromTable(System.Data.DataTable queryResult)
        {
            var result = new List<F2ConcurrentEditorInfo>();
            foreach (System.Data.DataRow dr in queryResult.Rows)
            {
                // Direct casts require staffid to be a non-null int and starttime to be a non-null
                // datetime in every row.
                var userId = (int)dr["staffid"];
                var startTime = (DateTime)dr["starttime"];
                var editorSpec = dr["editorSpecialization"] == DBNull.Value
                    ? EditorSpecializationEnum.None
                    : (EditorSpecializationEnum)dr["editorSpecialization"];
                // Runs one user lookup per row to get the username.
                var user = EmployeeHandler.GetUserInfoBasic(userId);
                // The nodeId cast to long? requires a bigint column; NULL becomes null.
                var editorNodeId = dr["nodeId"] != DBNull.Value ? (long?)dr["nodeId"] : null;
                // NodeType is unboxed as int? and then converted, so NULL yields a null NodeTypes.
                var editorNodeType = dr["nodeType"] != DBNull.Value ? (NodeTypes?)(int?)dr["nodeType"] : null;

                result.Add(new F2ConcurrentEditorInfo(user.Username, user.StaffId, startTime, editorSpec, editorNodeId, editorNodeType));
            }

            return result;
        }

        /// <summary>
        /// The overloads without "All" exclude the caller's own rows; the "All" variants include
        /// them.
        /// </summary>
        public static List<F2ConcurrentEditorInfo> GetDocumentEditors(string documentKey, UserInfo userinfo)
        {
            return GetDocumentEditors(documentKey, userinfo, true);
        }

        public static List<F2ConcurrentEditorInfo> GetAllDocumentEditors(string documentKey, UserInfo userinfo)
        {
            return GetDocumentEditors(documentKey, userinfo, false);
        }

        /// <summary>
        /// Related variants look at editors anywhere under the ancestor node rather than at one
        /// key.
        /// </summary>
        public static List<F2ConcurrentEditorInfo> GetRelatedDocumentEditors(long ancestorNodeId, UserInfo userinfo)
        {
            return GetDocumentEditors(ancestorNodeId, userinfo, true);
        }

        public static List<F2ConcurrentEditorInfo> GetAllRelatedDocumentEditors(long ancestorNodeId, UserInfo userinfo)
        {
            return GetDocumentEditors(ancestorNodeId, userinfo, false);
        }

        /// <summary>
        /// Passes a null sessionid, so the row is stored with a NULL session. The timeout purge and
        /// the closed-session cleanup both skip NULL-session rows, so such a row goes away only
        /// through the end or clear methods.
        /// </summary>
        public static void DocumentEditBegin(string documentKey, UserInfo userinfo, CanExecuteTest canExecuteTest = null)
        {
            DocumentEditBegin(documentKey, null, userinfo, canExecuteTest);
        }

        public static void DocumentEditBegin(string documentKey, string sessionid, UserInfo userinfo, CanExecuteTest canExecuteTest = null, EditorSpecializationEnum editorSpecialization = EditorSpecializationEnum.None)
        {
            DBHandler dbl = new DBHandler();
            DocumentEditBegin(dbl, documentKey, sessionid, userinfo, canExecuteTest, editorSpecialization);
        }

        /// <summary>
        /// Inserts a lock to exlusively lock a Dossier/Folder. 
        /// The lock is only inserted when no editor at all holds the document key.
        /// If this is not the case a LockedByAnotherUserException will be thrown.
        /// </summary>
        /// <param name="db">Database handler to connect to database</param>
        /// <param name="documentKey">Folder node key to lock</param>
        /// <param name="sessionid">Session id</param>
        /// <param name="userinfo">User info</param>
        /// <param name="canExecuteTest"> </param>
        /// <param name="editorSpecialization">Lock type CALC or normal</param>
        public static void DocumentExclusiveEditBegin(DBHandler db, string documentKey, string sessionid, UserInfo userinfo, CanExecuteTest canExecuteTest, EditorSpecializationEnum editorSpecialization = EditorSpecializationEnum.None)
        {
            // SQL oneliner: the lock gets a reference to the node derived from the document key
            const string sql = @"
if ((select count(*) from documenteditors with (updlock, holdlock) where documentKey=@Param2) = 0)
  insert into documenteditors (staffid,documentKey,sessionid,editorSpecialization,nodeid)
  values(
    @Param1,
    @Param2,
    @Param3,
    @Param4,
    (
      SELECT Id 
      FROM [Node]
      WHERE @Param2 LIKE 'doc%'
        AND Id = TRY_CAST(
          SUBSTRING(@Param2, PATINDEX('%[0-9]%',  @Param2), 100) 
          AS BIGINT
        )
    )
  )
else
  select -1";

            // The parameters bind by position: @Param1 is StaffId, @Param2 is the key, @Param3 is
            // the session and @Param4 is the specialization, with None sent as NULL. The updlock
            // and holdlock hints on the count lock the key's rows and range, so concurrent
            // exclusive begins on one key queue behind each other instead of all reading zero. Any
            // existing row for the key, even the caller's own, makes the batch select -1, and this
            // method then throws LockedByAnotherUserException. No domain event is raised.
            if (db.ExecuteScalarWithTypeCheck<int>(sql, userinfo.StaffId, documentKey, sessionid, editorSpecialization == EditorSpecializationEnum.None ? (object)DBNull.Value : (object)editorSpecialization) == -1)
                throw new LockedByAnotherUserException();
        }


        /// <summary>
        /// An empty sessionid is rejected, while null is allowed and stored as NULL. When a
        /// canExecuteTest is given, the active-approval check runs before anything is written.
        /// </summary>
        public static void DocumentEditBegin(DBHandler db, string documentKey, string sessionid, UserInfo userinfo, CanExecuteTest canExecuteTest, EditorSpecializationEnum editorSpecialization = EditorSpecializationEnum.None)
        {
            if (sessionid == "")
            {
                throw new ArgumentException("sessionid must not be empty", "sessionid");
            }
            canExecuteTest?.TestCanExecute(() => CanExecuteTestMethods.ThrowIfDossierHasActiveApproval(documentKey, false, userinfo));

            // The insert runs only if this staff member has no row for the key yet. A repeated
            // begin therefore keeps the original start time and session, while other users can
            // still add their own rows for the same key.
            logger.Debug("Inserting editor");

            // SQL oneliner
            const string sql = @"
if ((select count(*) from documenteditors where staffid=@staffid and documentKey=@documentKey) = 0)
insert into documenteditors (staffid,documentKey,sessionid,editorSpecialization,nodeid)
values(
  @staffid,
  @documentKey,
  @sessionid,
  @editorSpecialization,
  (
    SELECT Id 
    FROM [Node]
    WHERE @documentKey LIKE 'doc%'
      AND Id = TRY_CAST(
      SUBSTRING(@documentKey, PATINDEX('%[0-9]%',  @documentKey), 100) 
      AS BIGINT
    )
  )
)";

            // The node id is derived only for keys starting with "doc": the text from the first
            // digit onward is TRY_CAST to bigint. "doc123" links to node 123 if that node exists,
            // while "doc12a" or a key without "doc" stores NULL.
            var sqlCommand = db.BuildCommand(sql);
            sqlCommand.Parameters.Add("@documentKey", System.Data.SqlDbType.VarChar, 50).Value = documentKey;
            sqlCommand.Parameters.Add("@staffid", System.Data.SqlDbType.Int, 4).Value = userinfo.StaffId;
            sqlCommand.Parameters.Add("@sessionid", System.Data.SqlDbType.VarChar, 50).Value = sessionid ?? (object)DBNull.Value;
            // None becomes NULL, the same convention DocumentEditorExists queries against.
            sqlCommand.Parameters.Add("@editorSpecialization", System.Data.SqlDbType.Int, 4).Value = editorSpecialization == EditorSpecializationEnum.None ? (object)DBNull.Value : (object)editorSpecialization;

            var rowsAffected = db.ExecuteNonQuery(sqlCommand);

            logger.DebugFormat("{0} rows affected", rowsAffected);

            // The event is raised even when the row already existed and nothing was inserted.
            PrivaVia.Utility.DomainEvents.Raise(new DocumentEditorsUpdatedDomainEvent { DocumentKey = documentKey });
        }

        public static void DocumentEditEnd(string documentKey, UserInfo userinfo)
        {
            DBHandler dbl = new DBHandler();
            DocumentEditEnd(dbl, documentKey, userinfo);
        }

        public static void DocumentEditEnd(DBHandler db, string documentKey, UserInfo userinfo)
        {
            DocumentEditEnd(db, documentKey, userinfo.StaffId);
        }

        public static void DocumentEditEnd(string documentKey, int staffid)
        {
            DBHandler dbl = new DBHandler();
            DocumentEditEnd(dbl, documentKey, staffid);
        }

        /// <summary>
        /// Every DocumentEditEnd overload ends here. It deletes only this staff member's row for
        /// the key, leaves other editors in place, and does nothing when no row exists; the event
        /// is still raised.
        /// </summary>
        public static void DocumentEditEnd(DBHandler db, string documentKey, int staffid)
        {
            logger.DebugFormat("deleting documenteditor for documentKey:{0}, staffid:{1}", documentKey, staffid);

            const string sql = "delete from documenteditors where staffid=@staffid and documentKey=@documentKey";

            var sqlCommand = db.BuildCommand(sql);
            sqlCommand.Parameters.Add("@documentKey", System.Data.SqlDbType.VarChar, 50).Value = documentKey;
            sqlCommand.Parameters.Add("@staffid", System.Data.SqlDbType.Int, 4).Value = staffid;

            db.ExecuteNonQuery(sqlCommand);

            PrivaVia.Utility.DomainEvents.Raise(new DocumentEditorsUpdatedDomainEvent { DocumentKey = documentKey });
        }

        /// <summary>
        /// Deletes every row linked to the node, whichever user or session it belongs to. Rows with
        /// keys that don't start with "doc" carry a NULL NodeId and are not affected.
        /// </summary>
        public static void ClearEditors(long nodeId)
        {
            logger.DebugFormat("deleting documenteditor for nodeId:{0}", nodeId);
            
            DBHandler dbl = new DBHandler();
            var sql = "delete from documenteditors where NodeId=@nodeId";
            var sqlCommand = dbl.BuildCommand(sql);
            sqlCommand.Parameters.Add("@nodeId", System.Data.SqlDbType.BigInt).Value = nodeId;
            dbl.ExecuteNonQuery(sqlCommand);

            PrivaVia.Utility.DomainEvents.Raise(new DocumentEditorsUpdatedDomainEvent { NodeId = nodeId});
        }

        /// <summary>
        /// Only rows with the given specialization are removed. Passing None sends its enum value
        /// rather than NULL, so rows stored with a NULL specialization never match.
        /// </summary>
        public static void ClearEditKeysWithSpecialization(string documentKey, EditorSpecializationEnum specialization)
        {
            logger.DebugFormat("deleting documenteditor for documentKey:{0}", documentKey);

            DBHandler db = new DBHandler();
            const string sql = @"delete from documenteditors where documentKey=@documentKey AND EditorSpecialization = @editorSpecialization";

            var sqlCommand = db.BuildCommand(sql);
            sqlCommand.Parameters.Add("@documentKey", System.Data.SqlDbType.NVarChar, 50).Value = documentKey;
            sqlCommand.Parameters.Add("@editorSpecialization", System.Data.SqlDbType.Int, 4).Value = specialization;
            db.ExecuteNonQuery(sqlCommand);

            PrivaVia.Utility.DomainEvents.Raise(new DocumentEditorsUpdatedDomainEvent {DocumentKey = documentKey});
        }



        /// <summary>
        /// Deletes all rows for the key, regardless of user, session or specialization.
        /// </summary>
        public static void DocumentCleanLock(string documentKey)
        {
            logger.DebugFormat("deleting documenteditor for documentKey:{0}", documentKey);

            DBHandler db = new DBHandler();
            const string sql = @"delete from documenteditors where documentKey=@documentKey";

            var sqlCommand = db.BuildCommand(sql);
            sqlCommand.Parameters.Add("@documentKey", System.Data.SqlDbType.VarChar, 50).Value = documentKey;
            db.ExecuteNonQuery(sqlCommand);

            PrivaVia.Utility.DomainEvents.Raise(new DocumentEditorsUpdatedDomainEvent { DocumentKey = documentKey });
        }

        /// <summary>
        /// Uses the full read path, including the purge and the expiry filter, so a row in an
        /// expired session counts as not owned.
        /// </summary>
        public static bool VerifyDocumentKeyIsOwnedByUser(string documentKey, UserInfo uinf)
        {
            var concurrentEditors = DocumentEditorsHandler.GetAllDocumentEditors(documentKey, uinf);

            return concurrentEditors.Any(e => e.UserId == uinf.StaffId);
        }

        /// <summary>
        /// Throws when the caller has no live row for the key.
        /// </summary>
        public static void VerifyDocumentKeyOwned(string documentKey, UserInfo uinf)
        {
            if (!VerifyDocumentKeyIsOwnedByUser(documentKey, uinf))
                throw new UpdatedByAnotherUserException("Someone else has updated this item before you.");
        }

        /// <summary>
        /// The first live row belonging to another user triggers the exception, whose message is
        /// localized and gives that user's name and start time. The caller's own row never
        /// conflicts, and a key with no rows at all passes.
        /// </summary>
        public static void VerifyDocumentKeyNotOwnedBySomeoneElse(string documentKey, UserInfo uinf)
        {
            var concurrentEditors = DocumentEditorsHandler.GetAllDocumentEditors(documentKey, uinf);
            var conflictingEditor = concurrentEditors.FirstOrDefault(e => e.UserId != uinf.StaffId);
            if (conflictingEditor != null)
                throw new DocumentLockTakenByAnotherUserException(_("{0} put a lock on {1} at {2}.", conflictingEditor.UserName, _("this action"), conflictingEditor.StartTime.ToDefaultDateTimeString()));
        }
    }
}
