/*
 * Gets the plain SimpleEmail form of stored mail documents, keeps mailbox settings and
 * import-retry bookkeeping in the database, and records mailbox queue events. A SimpleEmail is
 * read from a stored XML transform when one exists; otherwise it is extracted from the stored
 * message bytes through a temporary file, or from a given .msg/.eml path. SaveSimpleEmailAsXML
 * writes the UTF-8 XML that the read path decodes. Mailbox lookups build MailInfo rows from users,
 * organizations and ExtraEmail entries. Import tracking works on one MailImportErrors row per
 * MailId: MarkMailImportStarted inserts or retries it, later calls flag, annotate or delete it,
 * and queue state comes from comparing the latest DocEvent times.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Xml;
using log4net;
using PrivaVia.Cabinet.Server.Server.Documents;
using PrivaVia.CMail;
using PrivaVia.Database;
using PrivaVia.EncodingTools;
using PrivaVia.ErrorHandling;
using PrivaVia.PdfGenerator.Common.Domain;
using PrivaVia.PdfGenerator.Server;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Documents;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;
using PrivaVia.Windows.FileHandling;
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PrivaVia.Cabinet.Server.Tests")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PrivaVia.Tests")]
namespace PrivaVia.Cabinet.Server.Server
{
	#region MailHandler

	public class MailHandler : IMailHandler
	{
		private static readonly ILog logger = LogManager.GetLogger(typeof(MailHandler));

		/// <summary>
		/// Reads the app setting on every access and is only passed on to InsertTransformedDoc when
		/// a SimpleEmail XML is stored.
		/// </summary>
		bool UsePdfSharpToGetPageCount => Documents.DocumentsAppSettings.PdfSharpOperations.Value.HasFlag(PdfSharpOperationsEnum.GetPageCount);

		[Obsolete("Get instance through DI/Resolve")]
		public MailHandler()
		{
		}

		/// <summary>
		/// A static method  to retrieve the SimpleMail Information about the document Id.
		/// </summary>
		/// <param name="documentNodeId">Reference to the documentNode</param>
		/// <param name="version">Reference to version of document</param>
		/// <param name="userinfo">Reference to user info</param>
		/// <param name="msgOrEmlFile">the target message or eml file</param>
		/// <param name="mail">returns the ICMMail object if it exists</param>
		/// <returns>SimpleEmail object</returns>
		public SimpleEmail GetSimpleMail(long documentNodeId, int version, UserInfo userinfo, string msgOrEmlFile, out ICMMail mail)
		{
			logger.DebugFormat("GetSimpleMail, documentNodeId={0}, staffid={1}", documentNodeId.ToString(), userinfo.StaffId);
			mail = null;
			byte[] content;
			string mimetype;
			SimpleEmail simpleMail = null;

			// The document is looked up only to find its id; if it is null, neither the stored XML
			// nor the stored bytes are tried, and only the msgOrEmlFile fallback below can produce
			// a result.
			Product.F2.Common.Document document = DocHandler.GetDocumentInfo(documentNodeId, -1, userinfo, false, "You do not have access to this document", false);
			if (document != null)
			{
				// Check if we have a converion or need to extract from corresponding document
				if (DocHandler.GetTransformedDoc(out byte[] bytes, out Encoding encoding, out mimetype, document.DocumentId, Transform.SimpleEMailStreamed, userinfo, false))
				{
					// A stored XML transform takes priority over any extraction, so a given
					// msgOrEmlFile is ignored whenever that transform exists.
					simpleMail = DeserializeSimpleEmail(bytes, encoding);
				}
				else
				{
					// The stored message bytes are extracted only when no file path was given;
					// with a path, extraction happens from that file at the fallback below
					// instead.
					if (msgOrEmlFile == null)
					{
						// The SimpleMail has not been created. Try to do that now...
						// Get the message file
						document = DocHandler.GetDocumentLogged(out content, out mimetype, documentNodeId, -1, true, userinfo, false);
						// This and the file fallback are the only places that set mail, so it
						// stays null when the result comes from the stored XML.
						simpleMail = ExtractSimpleMailFromByteArray(content, document, out mail);
					}

				}
			}

			// Also covers a null document and a failed XML lookup, as long as the caller supplied
			// a file to read from.
			if (simpleMail == null && msgOrEmlFile != null)
				simpleMail = MailFileUtils.ExtractSimpleMailFromFile(msgOrEmlFile, out mail);

			// Always return a SimpleMail - even an empty one.
			simpleMail ??= new SimpleEmail();

			// Callers get an empty SimpleEmail rather than null when no source could be read.
			return simpleMail;
		}
		/// <summary>
		/// Returns the simpleEMail for an Document or null if no simple email snnipet is found.
		/// </summary>
		/// <param name="documentId"></param>
		/// <param name="userinfo"></param>
		/// <returns></returns>
		public SimpleEmail GetSimpleEmailForDocument(long documentId, UserInfo userinfo)
		{
			// Unlike GetSimpleMail, this never extracts from the message itself, so a document
			// whose XML transform was never saved yields null.
			if (DocHandler.GetTransformedDoc(out byte[] bytes, out Encoding encoding, out string mimetype, documentId, Transform.SimpleEMailStreamed, userinfo, false))
				return DeserializeSimpleEmail(bytes, encoding);
			return null;
		}

		SimpleEmail ExtractSimpleMailFromByteArray(byte[] content, Product.F2.Common.Document doc, out ICMMail mail)
		{
			// The bytes are written under the document's own file extension, and the extraction
			// must finish inside this block while the temporary file exists.
			using (var tmp = new TemporaryFile(null, doc.FileExtension, true))
			{
				System.IO.File.WriteAllBytes(tmp.FilePath, content);
				var simpleMail = MailFileUtils.ExtractSimpleMailFromFile(tmp.FilePath, out mail);
				return simpleMail;
			}
		}
		private SimpleEmail DeserializeSimpleEmail(byte[] simpleMailStream, Encoding encoding)
		{
			// Encoding.Default is used only when no encoding was stored with the transform; XML
			// written by SaveSimpleEmailAsXML is stored with UTF-8.
			Encoding e = Encoding.Default;
			if (encoding != null)
				e = encoding;
			string xml = e.GetString(simpleMailStream);
			System.IO.StringReader strr = new System.IO.StringReader(xml);
			// The bytes are decoded to a string first, so the encoding named in the XML
			// declaration is not used to read it.
			XmlTextReader reader = new XmlTextReader(strr);
			// With normalization off, XmlTextReader skips invalid-character checks, so body text
			// containing characters XML would reject still loads.
			reader.Normalization = false;
			// DTDs are refused and no resolver is set, so parsing never loads external entities or
			// documents.
			reader.DtdProcessing = DtdProcessing.Prohibit;
			reader.XmlResolver = null;
			var simpleMail = XmlSerializerSingleton<SimpleEmail>.Deserialize(reader);

			// If mail IsnOT HTML (eml/msg file) then fix linebreaks etc. 
			if (!simpleMail.IsHtml)
				simpleMail.BodyText = HtmlUtil.FixHtml(simpleMail.BodyText, false);

			// strip any remaining byte order marks
			simpleMail.BodyText = simpleMail.BodyText.StripByteOrderMarks();

			return simpleMail;
		}

		/// <summary>
		/// Stores the email as the SimpleEMailStreamed transform that GetSimpleMail and
		/// GetSimpleEmailForDocument read back first.
		/// </summary>
		public void SaveSimpleEmailAsXML(long DocumentId, SimpleEmail simpleEMail)
		{
			// Save simple email in transformed data table
			var stringWriter = new System.IO.StringWriter();
			XmlSerializerSingleton<SimpleEmail>.Serialize(stringWriter, simpleEMail);
			stringWriter.Close();

			// Always serialize using UTF8 to support unicode characters
			byte[] simpleMailStream = Encoding.UTF8.GetBytes(stringWriter.ToString());
			// UTF-8 is stored as the encoding so DeserializeSimpleEmail decodes these bytes with
			// the same encoding instead of falling back to Encoding.Default.
			PdfQueueHandler.InsertTransformedDoc(DocumentId, simpleMailStream, Transform.SimpleEMailStreamed, Encoding.UTF8, UsePdfSharpToGetPageCount);
		}

		/// <summary>
		/// Only the column and table names are spliced in, and they come from fixed literals chosen
		/// by the flag; the server address is passed as a parameter. With getPersonalMailboxes
		/// true, the query reads userId as docId and useremail from [user]; with false, it reads
		/// organizationId and organizationemail from organization. Only active rows with a
		/// non-empty account id are returned.
		/// </summary>
		public List<MailInfo> GetMailBoxesForFolderSetup(string mailServerAddress, bool getPersonalMailboxes)
		{
			string userOrOrgString = getPersonalMailboxes ? "userId" : "organizationId";
			string emailOrUserEmail = getPersonalMailboxes ? "useremail" : "organizationemail";
			string whereAndTable = getPersonalMailboxes ? "[user]" : "organization";
			string sql = $@"
        SELECT mailServerAccountId,
               mailServerAddress,
               checkMailbox,
               alwaysUseMailBox,{userOrOrgString} docId,{emailOrUserEmail} emailAddress
          FROM {whereAndTable}
         WHERE NULLIF(mailserveraccountid, '') IS NOT NULL
           AND docActive = 1
           AND mailServerAddress = @mailServerAddress
         ORDER BY mailServerAccountId";
			DBHandler db = new Database.DBHandler();
			var cmd = db.BuildCommand(sql);
			cmd.Parameters.AddWithValue("@mailServerAddress", mailServerAddress);
			DataTable dt = db.SqlQuery(cmd).Tables[0];

			List<MailInfo> result = new List<MailInfo>();
			foreach (DataRow r in dt.Rows)
			{
				// The NULLIF filter guarantees mailServerAccountId is not null, so the string cast
				// holds; the selected emailAddress column is not read.
				var info1 = new MailInfo((string)r["mailServerAccountId"], (string)r["mailServerAddress"], (int)r["docId"], (bool)r["checkMailbox"], (bool)r["alwaysUseMailBox"], getPersonalMailboxes);
				result.Add(info1);
			}

			return result;
		}

		/// <summary>
		/// Unions each owner's main mailbox with its ExtraEmail mailboxes for one server. An
		/// ExtraEmail row with an empty Account or Server inherits the owner's value, so Account ''
		/// on an owner with account 'abc' yields 'abc'. onlyActive filters only the main-mailbox
		/// part; ExtraEmail rows are always limited to Fetch or AlwaysUseMailbox, and UNION drops
		/// exact duplicate rows.
		/// </summary>
		public List<MailInfo> GetMailBoxes(string mailServerAddress, bool getPersonalMailboxes, bool onlyActive)
		{
			string activeFilters = "";
			if (onlyActive)
			{
				activeFilters = "AND (checkMailBox = 1 OR alwaysUseMailBox = 1) AND docActive = 1";
			}
			string sqlOrganizationsBase = $@"SELECT
               mailServerAccountId, 
               mailServerAddress, 
               checkMailbox, 
               alwaysUseMailBox,
               organizationId docId,
               organizationemail emailAddress
             FROM organization 
            WHERE NULLIF(mailserveraccountid, '') IS NOT NULL
              {activeFilters} 
              AND mailServerAddress = @mailServerAddress

           UNION

           SELECT
               COALESCE (NULLIF([Account], ''), mailServerAccountId) mailServerAccountId,
               COALESCE (NULLIF([Server], ''), mailServerAddress) mailServerAddress,
               [Fetch] checkMailbox,
               ExtraEmail.AlwaysUseMailbox alwaysUseMailBox,
               DocId docId,
               Email emailAddress
             FROM ExtraEmail
             JOIN OrganizationDetails on	organizationId = DocId
            WHERE ([Fetch] = 1 OR ExtraEmail.AlwaysUseMailbox = 1) 
              AND COALESCE (NULLIF([Server], ''), mailServerAddress) = @mailServerAddress
              AND COALESCE (NULLIF([Account], ''), NULLIF(mailServerAccountId, '')) IS NOT NULL
            ORDER BY mailServerAccountId";
			string sqlUsersBase = $@"SELECT 
               mailServerAccountId, 
               mailServerAddress, 
               checkMailbox, 
               alwaysUseMailBox,
               userId docId,
               useremail emailAddress
             FROM [user]
            WHERE NULLIF(mailserveraccountid, '') IS NOT NULL 
              {activeFilters}
              AND mailServerAddress = @mailServerAddress

           UNION

           SELECT
               COALESCE (NULLIF([Account], ''), mailServerAccountId) mailServerAccountId,
               COALESCE (NULLIF([Server], ''), mailServerAddress) mailServerAddress,
               [Fetch] checkMailbox,
               ExtraEmail.AlwaysUseMailbox alwaysUseMailBox,
               DocId docId,
               Email emailAddress
             FROM ExtraEmail
             JOIN UserDetails on	userId = DocId
            WHERE ([Fetch] = 1 OR ExtraEmail.AlwaysUseMailbox = 1) 
              AND COALESCE (NULLIF([Server], ''), mailServerAddress) = @mailServerAddress
              AND COALESCE (NULLIF([Account], ''), NULLIF(mailServerAccountId, '')) IS NOT NULL
            ORDER BY mailServerAccountId";
			// Both queries return the same column aliases, so the row mapping below serves either
			// one.
			string sql = getPersonalMailboxes ? sqlUsersBase : sqlOrganizationsBase;
			DBHandler db = new Database.DBHandler();
			var cmd = db.BuildCommand(sql);
			cmd.Parameters.AddWithValue("@mailServerAddress", mailServerAddress);
			DataTable dt = db.SqlQuery(cmd).Tables[0];

			List<MailInfo> result = new List<MailInfo>();
			foreach (DataRow r in dt.Rows)
			{
				string mailServerAccountId = (string)r["mailServerAccountId"];
				string mailServerAddress1 = (string)r["mailServerAddress"];
				int docId = (int)r["docId"];
				bool checkMailbox = (bool)r["checkMailbox"];
				// ExtraEmail.AlwaysUseMailbox can be NULL and is read as false in that case.
				bool alwaysUseMailbox = r["alwaysUseMailBox"] != DBNull.Value && (bool)r["alwaysUseMailBox"];
				MailInfo info = new MailInfo(mailServerAccountId, mailServerAddress1, docId, checkMailbox, alwaysUseMailbox, getPersonalMailboxes);
				result.Add(info);
			}

			return result;
		}

		/// <summary>
		/// Resolves one account id to its single owner among users and organizations, and also
		/// among ExtraEmail accounts when includeExtraEmails is set. ExtraEmail rows match on
		/// Account only, without falling back to the owner's account id. UNION merges identical
		/// rows, so the same owner with the same settings counts once. A different server or flag,
		/// however, gives a second row and the exception below.
		/// </summary>
		public MailInfo GetMailInfo(string mailServerAccountId, bool includeExtraEmails)
		{
			string sql = @"
        SELECT TOP 10
            UserId DocId,
            MailServerAddress,
            CAST(1 AS BIT) IsPersonalMailbox,
            CheckMailBox,
            AlwaysUseMailBox 
          FROM [User]
         WHERE MailServerAccountId = @mailServerAccountId 
           AND DocActive = 1

        UNION

        SELECT TOP 10 
            OrganizationId DocId,
            MailServerAddress,
            CAST(0 AS BIT) IsPersonalMailbox,
            CheckMailBox,
            AlwaysUseMailBox 
          FROM Organization
         WHERE MailServerAccountId = @mailServerAccountId 
           AND DocActive = 1";
			if (includeExtraEmails)
			{
				sql += @"
         UNION

         SELECT TOP 10
             OrganizationId DocId,
             COALESCE (NULLIF([Server], ''), MailServerAddress) MailServerAddress,
             CAST(0 AS BIT) IsPersonalMailbox,
             ExtraEmail.[Fetch] CheckMailBox,
             ExtraEmail.AlwaysUseMailBox AlwaysUseMailBox
           FROM Organization
           JOIN ExtraEmail ON ExtraEmail.DocId = OrganizationId
          WHERE ExtraEmail.Account = @mailServerAccountId
            AND DocActive = 1

         UNION

         SELECT TOP 10
             UserId,
             COALESCE (NULLIF([Server], ''), MailServerAddress) MailServerAddress,
             CAST(1 AS BIT) IsPersonalMailbox,
             ExtraEmail.[Fetch] CheckMailBox,
             ExtraEmail.AlwaysUseMailBox AlwaysUseMailBox
           FROM [User]
           JOIN ExtraEmail ON ExtraEmail.DocId = UserId
          WHERE ExtraEmail.Account = @mailServerAccountId
            AND DocActive = 1";
			}
			DBHandler db = new Database.DBHandler();
			var cmd = db.BuildCommand(sql);
			cmd.Parameters.AddWithValue("@mailServeraccountId", mailServerAccountId);
			DataTable dt = db.SqlQuery(cmd).Tables[0];

			// No match is not an error: it is logged and the caller gets null.
			if (dt.Rows.Count == 0)
			{
				logger.InfoFormat("No active user or unit found for mailaccount id '{0}'", mailServerAccountId);
				return null;
			}
			if (dt.Rows.Count > 1)
				throw new Exception($@"More than one mail found from mailaccount id '{mailServerAccountId}'");

			DataRow r = dt.Rows[0];

			MailInfo info = new MailInfo(
				mailServerAccountId,
				r["mailServerAddress"] != DBNull.Value ? (string)r["mailServerAddress"] : string.Empty,
				(int)r["docId"],
				(bool)r["checkMailbox"],
				r["alwaysUseMailBox"] != DBNull.Value && (bool)r["alwaysUseMailBox"],
				(bool)r["IsPersonalMailbox"]);
			return info;
		}

		/// <summary>
		/// Save a MailImportError - Either Start an import "Attempt" or Increase the "NumOfAttempts" if it already exists.
		/// </summary>
		/// <param name="mailId"></param>
		/// <param name="mailbox"></param>
		/// <param name="subject"></param>
		/// <param name="mailServer"></param>
		/// <param name="maxAttempts">Maximum attempts before checking failed</param>
		/// <param name="nextAttemptDelay">Time to delay the next attempt</param>
		public ImportMailState MarkMailImportStarted(string mailId, string mailbox, string subject, string mailServer, int maxAttempts, TimeSpan nextAttemptDelay)
		{
			// Save attempt
			string sql = @"INSERT INTO MailImportErrors (MailId, Server, Mailbox, MailSubject, StartTime, NumOfAttempts, NextAttempt)
                     VALUES (@MailId, @Server, @Mailbox, @MailSubject, @StartTime, 0, @NextAttempt)";
			DBHandler db = new DBHandler();
			var cmd = db.BuildCommand(sql);
			cmd.Parameters.Add("@MailId", SqlDbType.NVarChar, 900).Value = mailId;
			cmd.Parameters.Add("@Server", SqlDbType.NVarChar, 255).Value = mailServer;
			cmd.Parameters.Add("@Mailbox", SqlDbType.NVarChar, 255).Value = mailbox;
			cmd.Parameters.Add("@MailSubject", SqlDbType.NVarChar).Value = subject ?? string.Empty;
			cmd.Parameters.AddWithValue("@StartTime", DateTime.Now);
			cmd.Parameters.AddWithValue("@NextAttempt", DateTime.Now + nextAttemptDelay);
			try
			{
				db.ExecuteNonQuery(cmd);
				return ImportMailState.ReadyForImport;
			}
			catch (SqlException ex)
			{
				if (ex.Number == 2601)
				{
					// mail already exists (error 2601): update it with new attempt count and time
					var state = UpdateMailImportRetry(mailId, maxAttempts, nextAttemptDelay);
					return state;
				}
				// some other exception
				throw;
			}
		}

		/// <summary>
		/// Mail must be present in database as it
		/// </summary>
		private ImportMailState UpdateMailImportRetry(string mailId, int maxAttempts, TimeSpan nextAttemptDelay)
		{
			// Get mail attempts
			string sql = "SELECT NumOfAttempts, NextAttempt, MovedToFaultFolder FROM MailImportErrors WHERE MailId = @MailId";
			DBHandler db = new DBHandler();
			var cmd = db.BuildCommand(sql);
			cmd.Parameters.Add("@MailId", SqlDbType.NVarChar, 900).Value = mailId;
			DataRow r = db.SqlQuery(cmd).Tables[0].Rows[0];
			// A NULL count is treated as one attempt already made.
			int attempts = r["NumOfAttempts"] == DBNull.Value ? 1 : (int)r["NumOfAttempts"];
			DateTime? nextAttempt = r["NextAttempt"] as DateTime?;

			var hasBeenMoved = (bool)r["MovedToFaultFolder"];
			if (hasBeenMoved)
			{
				// The mail has been moved to fault folder, if it returns remove the tracking of it and reset the attempts
				attempts = 0;
				// Clearing nextAttempt lets the returned mail skip the pending-retry wait as well
				// as the attempt limit.
				nextAttempt = null;
			}

			if (attempts >= maxAttempts)
				return ImportMailState.FailedTooManyTimes;
			// A null nextAttempt makes the lifted comparison false, so the mail goes ahead to the
			// update.
			if (nextAttempt?.CompareTo(DateTime.Now) > 0)
				return ImportMailState.PendingRetry;
			// not reached max attempts: update attempts-value
			sql = "UPDATE MailImportErrors SET NumOfAttempts = @NumOfAttempts, NextAttempt = @NextAttempt, MovedToFaultFolder = 0 WHERE MailId = @MailId";
			cmd = db.BuildCommand(sql);
			cmd.Parameters.Add("@MailId", SqlDbType.NVarChar, 900).Value = mailId;
			cmd.Parameters.AddWithValue("@NumOfAttempts", attempts + 1);
			cmd.Parameters.AddWithValue("@NextAttempt", DateTime.Now + nextAttemptDelay);
			db.ExecuteNonQuery(cmd);
			return ImportMailState.ReadyForImport;
		}

		/// <summary>
		/// Flagging the row keeps it out of GetFailedMailsForMailBox and makes the next retry check
		/// restart its count from zero.
		/// </summary>
		public void MarkFailedMailAsMovedToFaultFolder(string uniqueId, string mailbox, string newUniqueId)
		{
			string sql = "UPDATE MailImportErrors SET MovedToFaultFolder = 1, MovedMailId = @newUniqueId WHERE MailId = @uniqueId";
			DBHandler db = new DBHandler();
			var cmd = db.BuildCommand(sql);
			cmd.Parameters.Add("@uniqueId", SqlDbType.NVarChar, 900).Value = uniqueId;
			// A null new id is stored as SQL NULL rather than failing the parameter.
			cmd.Parameters.Add("@newUniqueId", SqlDbType.NVarChar, 900).Value = newUniqueId ?? (object)DBNull.Value;
			db.ExecuteNonQuery(cmd);
		}
		/// <summary>
		/// Lists mails in the mailbox that have reached the attempt threshold and are not yet
		/// flagged as moved to the fault folder.
		/// </summary>
		public List<string> GetFailedMailsForMailBox(string mailbox, int minFailedCount)
		{
			List<string> mailIds = new List<string>();
			string sql = @"select MailId from MailImportErrors where Mailbox=@mailbox and NumOfAttempts>=@minfailedCount and MovedToFaultFolder = 0";
			DBHandler db = new DBHandler();
			var cmd = db.BuildCommand(sql);
			cmd.Parameters.Add("@mailbox", SqlDbType.NVarChar, 250).Value = mailbox;
			cmd.Parameters.Add("@minfailedCount", SqlDbType.Int, 250).Value = minFailedCount;

			DataRowCollection rows = db.SqlQuery(cmd).Tables[0].Rows;
			foreach (DataRow r in rows)
			{
				mailIds.Add(r["MailId"] as string);
			}

			return mailIds;
		}

		/// <summary>
		/// Only updates an existing MailImportErrors row; with no row for the id, nothing changes.
		/// </summary>
		public void AddErrorReasonToMailRecord(string errorReason, string mailId)
		{
			string sql = "UPDATE MailImportErrors SET ImportFailedReason = @ImportFailedReason WHERE MailId = @MailId";
			DBHandler db = new DBHandler();
			var cmd = db.BuildCommand(sql);
			cmd.Parameters.AddWithValue("@ImportFailedReason", errorReason);
			cmd.Parameters.AddWithValue("@MailId", mailId);
			db.ExecuteNonQuery(cmd);
		}

		/// <summary>
		/// Removing the row means a later MarkMailImportStarted for the same id starts again as a
		/// first attempt.
		/// </summary>
		public void MarkMailImportCompleted(string mailId)
		{
			// Delete successful import
			string sql = "DELETE FROM MailImportErrors WHERE MailId = @MailId";
			DBHandler db = new DBHandler();
			var cmd = db.BuildCommand(sql);
			cmd.Parameters.AddWithValue("@MailId", mailId);
			db.ExecuteNonQuery(cmd);
		}

		/// <summary>
		/// Rows still at 0 attempts are ones that MarkMailImportStarted inserted and that no retry
		/// has counted since.
		/// </summary>
		public void CleanMailImportErrors(string mailServerName)
		{
			// Delete successful import
			string sql = "DELETE FROM MailImportErrors WHERE NumOfAttempts=0 and Server=@mailServerName";
			DBHandler db = new DBHandler();
			var cmd = db.BuildCommand(sql);
			cmd.Parameters.AddWithValue("@mailServerName", mailServerName);
			db.ExecuteNonQuery(cmd);
		}

		#region Mailbox checking counter

		/// <summary>
		/// Example: an add at 10:05 and a removal at 10:00 gives true; equal times give false.
		/// </summary>
		public bool GetMailBoxAddedToQueue(int userId)
		{
			// A mail box has been added to the queue if the most recent event is EventType ADDED
			DocEvent lastAdd = new DocEventHandler().Read(userId, DocEvent.EventTypeType.MailBoxAddedToQueue);
			DocEvent lastImportedChecked = new DocEventHandler().Read(userId, DocEvent.EventTypeType.MailBoxRemovedFromQueue);
			if (lastAdd == null && lastImportedChecked == null)
				return false;
			if (lastAdd != null && lastImportedChecked == null)
				return true;
			if (lastAdd == null && lastImportedChecked != null)
				return false;
			// Reached only when both events exist, since every null combination returned above.
			if (lastAdd.EventTime > lastImportedChecked.EventTime)
				return true;
			return false;
		}

		public DateTime? GetMailBoxAddedToQueueTime(int userId)
		{
			DocEvent lastAdd = new DocEventHandler().Read(userId, DocEvent.EventTypeType.MailBoxAddedToQueue);
			if (lastAdd == null)
				return null;
			return lastAdd.EventTime;
		}

		public void MailBoxCheckStarted(int userId)
		{
			// Unlike the other event writers, this one goes through ExecuteInSeperateTransaction
			// with a DocEventHandler built on the db it supplies.
			DBHandler.ExecuteInSeperateTransaction(db => new DocEventHandler(db).EventOccurred(userId, DocEvent.EventTypeType.MailBoxCheckStarted));
		}

		public DateTime? GetLastMailBoxCheckStarted(int userId)
		{
			DocEvent lastEvent = new DocEventHandler().Read(userId, DocEvent.EventTypeType.MailBoxCheckStarted);
			return lastEvent?.EventTime;
		}

		public void UpdateMailBoxLastChecked(int userId)
		{
			// This event is the one GetLastImportedMailsTime reads back.
			new DocEventHandler().EventOccurred(userId, DocEvent.EventTypeType.MailBoxLastCheckedByMailImport);
		}

		public void MailBoxAddedToImportQueue(int userId)
		{
			new DocEventHandler().EventOccurred(userId, DocEvent.EventTypeType.MailBoxAddedToQueue);
		}

		public void MailBoxRemovedFromQueue(int userId)
		{
			new DocEventHandler().EventOccurred(userId, DocEvent.EventTypeType.MailBoxRemovedFromQueue);
		}
		#endregion
		public DateTime? GetLastImportedMailsTime(int userId)
		{
			DocEvent lastEvent = new DocEventHandler().Read(userId, DocEvent.EventTypeType.MailBoxLastCheckedByMailImport);
			return lastEvent?.EventTime;
		}
	}
	#endregion
}
