using System;
using System.Linq;
using System.Security.Cryptography;

using log4net;

using PrivaVia;
using PrivaVia.Utility;
using PrivaVia.Database;
using PrivaVia.Database.Generic;

using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Calendar;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;
namespace PrivaVia.Cabinet.Server.Server.F2.Calendar
{
	/// <summary>
	/// Stores and reads mail and calendar link data per case file, and looks up imported mails and
	/// meeting documents with the rights of the user given at construction.
	/// </summary>
	public class ExchangeDataService : NotificationReceiver, IExchangeDataService
	{

		//Note the following could be DangerousGetUserInfo but if this is used to read data that could potentially contains
		//different users than the current ... they should use that instead and maybe this should be deprecated
		private EsdhUserInfo UserInfo { get; set; }
		private GenericHandler<ExchangeData> Handler { get; set; }

		[Obsolete("Get instance by DI/Resolve")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public ExchangeDataService([NotNull]ICurrentUserService currentUserService)
			: this(currentUserService.Context.CurrentUserInfo)
		{
		}

		[Obsolete("Get instance by DI/Resolve")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public ExchangeDataService([NotNull]EsdhUserInfo userInfo)
		{
			// The relation name is taken from the ExchangeData mapping so the logging provider
			// logs under the same table the handler writes to.
			var relname = GenericHandler<ExchangeData>.GetRelationName(typeof(ExchangeData));
			Handler = new GenericHandler<ExchangeData>(this, LoggingProvider.LoggingProviderFactory.Construct(relname, userInfo));
			UserInfo = userInfo;
		}

		/// <summary>
		/// Gets exchange data having the same dossier node id as the one given in arguments. 
		/// </summary>
		/// <param name="arguments"> Contains GUID (dossier node id) which is a field in the class ExchangeData.</param>
		/// <returns>containing exchangedata.</returns>
		public ExchangeData GetExchangeData(GetExchangeDataArguments arguments)
		{
			// Only the first match is returned; null when no row has this dossier node id.
			return Handler.Read("DossierNodeId = @param1", arguments.DossierNodeId).FirstOrDefault();
		}

		/// <summary>
		/// Checks if exchange data matching the DossierNodeId on the argument AddExchangeData already exist. If not it is stored in the database
		/// along with the argument data.
		/// </summary>
		/// <param name="arguments">Contains ExchangeData</param>
		public void AddExchangeData(AddExchangeDataArguments arguments)
		{
			// Acts as an upsert keyed on DossierNodeId: a second add for the same dossier updates
			// the row instead of inserting a duplicate.
			var exchangeData = Handler.Read("DossierNodeId = @param1", arguments.InsertData.DossierNodeId).FirstOrDefault();
			if (exchangeData == null)
				Handler.Create(arguments.InsertData);
			else
				Handler.Update(arguments.InsertData);
		}
		/// <summary>
		/// Same upsert as AddExchangeData, keyed on the DossierNodeId of UpdateData.
		/// </summary>
		public void UpdateExchangeData(UpdateExchangeDataArguments arguments)
		{
			var exchangeData = Handler.Read("DossierNodeId = @param1", arguments.UpdateData.DossierNodeId).FirstOrDefault();
			if (exchangeData == null)
				Handler.Create(arguments.UpdateData);
			else
				Handler.Update(arguments.UpdateData);
		}



		/// <summary>
		/// Checks if the mail with the specified entry ID has already been imported to ESDH. Returns the dossier Node ID, or
		/// null if it is not already imported.
		/// </summary>
		/// <param name="entryId">Entry ID of the mail</param>
		/// <returns>Node ID</returns>
		[SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "Parameters")]
		public long? MailAlreadyImportedFromExchange(string entryId)
		{
			// The first comparison uses the column's own collation and can use an index; the
			// repeated comparison with a case-sensitive collation then rejects entry ids that
			// differ only in letter case.
			const string sql = "select top 1 NodeId " +
							   "from EsdhDossierBase join node on NodeId=id " +
							   "where ExchangeEntryId = @exchangeEntryId and ExchangeEntryId = @exchangeEntryId COLLATE SQL_Latin1_General_CP1_CS_AS" +
							   " and deleted is null";
			var h = new DBHandler();
			var cmd = h.BuildCommand(sql);
			cmd.Parameters.AddWithValue("@exchangeEntryId", entryId);
			var result = h.SqlQuery(cmd);

			var table = result.Tables[0];
			// With top 1 the table holds zero or one row, so zero rows means not imported or only
			// found on deleted nodes.
			if (table.Rows.Count==1)
				return (long)table.Rows[0]["NodeId"];

			return null;
		}

		[SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
		public byte[] GetMeetingDocumentFromDossier(GetExchangeDataArguments arguments)
		{
			try
			{
				// Finds active documents of type 1 directly under the dossier; no access check is
				// made in SQL here.
				const string sql = "select NodeId " +
								"from Documents join Node on Node.Id = NodeId " +
								"where F2DocumentType = 1 " +
								"and Active = 1 and ParentId = @DossierNodeId";
				var h = new DBHandler();
				var cmd = h.BuildCommand(sql);
				cmd.Parameters.AddWithValue("@DossierNodeId", arguments.DossierNodeId);
				var result = h.SqlQuery(cmd);

				var table = result.Tables[0];
				long documentId;
				// More than one matching document is treated like none and returns null rather
				// than picking one.
				if (table.Rows.Count==1)
					documentId = (long)table.Rows[0]["NodeId"];
				else
				{
					return null;
				}
				// Access is checked for UserInfo here; a denial or any other failure lands in the
				// catch and gives null.
				DocHandler.GetDocumentUnLogged(out var content, out var fileName, documentId, -1, true, UserInfo, false, "You do not have access to this document", false);
				return content;
			}
			catch (Exception ex)
			{
				// Failures are logged only at debug level, so callers see just a null result.
				logger.DebugFormat("Could not return meeting for dossier with NodeId: {0}. Error: {1}", arguments.DossierNodeId, ex);
				return null;
			}
		}



		[SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
		public byte[] GetNewestMeetingDocumentFromAppointmentEntryId(GetExchangeDataArguments arguments)
		{
			try
			{
				// The query is split in two parts so the access-rights function can be chosen at
				// run time; the first part must end in a space or newline before the CROSS APPLY
				// text is appended.
				const string sql ="select  top 1 Documents.NodeId from ExchangeData\r\n" +
				                  "                        join Node on node.parentid=ExchangeData.DossierNodeId and node.deleted is null\r\n" +
				                  "                        join Documents on Documents.NodeId = Node.id\r\n" +
				                  "                        join NodeParty on nodeparty.nodeId = node.parentid ";
				// Document administrators get DimensionAccessRights, others AccessRights; both
				// must expose a [Read] column that the where clause filters on.
				var accessSql = (UserInfo.IsDocumentAdministrator ? "CROSS APPLY DimensionAccessRights(Node.Id, @staffId, 0)" : "CROSS APPLY AccessRights(Node.Id, @staffId )") + " NodeAccessRights\r\n" +
								"                where \r\n" +
								"	                        F2DocumentType = 1 \r\n" +
								"	                        and Documents.Active = 1 \r\n" +
								"                          and PartyType = 15\r\n" +
								"                          and docId = (select docid from nodeparty where nodeid=@DossierId and partytype=15)\r\n" +
								"                          and NodeAccessRights.[Read]=1\r\n" +
								"	                        and AppointmentEntryId = (select AppointmentEntryId from ExchangeData where DossierNodeId=@DossierId)\r\n" +
								"	                        and MailDocumentType = (select MailDocumentType from ExchangeData where DossierNodeId=@DossierId)\r\n" +
								"                        order by SequenceNumber desc";

				var h = new DBHandler();
				var cmd = h.BuildCommand(sql + accessSql);
				cmd.Parameters.AddWithValue("@DossierId", arguments.DossierNodeId);
				cmd.Parameters.AddWithValue("@staffId", UserInfo.StaffId);	// Pass the staff id for access right checks as this might also be called in a background service, which does not have userinfo
				var result = h.SqlQuery(cmd);

				var table = result.Tables[0];
				long documentId;
				// If the given dossier has no ExchangeData row, the subqueries yield null, nothing
				// matches, and null is returned.
				if (table.Rows.Count == 1)
					documentId = (long)table.Rows[0]["NodeId"];
				else
				{
					return null;
				}
				// Read rights were already filtered in SQL; this call still checks access for
				// UserInfo and throws into the catch on failure.
				DocHandler.GetDocumentUnLogged(out var content, out var fileName, documentId, -1, true, UserInfo, false, "You do not have access to this document", false);
				return content;
			}
			catch (Exception ex)
			{
				logger.DebugFormat("Could not return meeting for dossier id: {0}. Error: {1}", arguments.DossierNodeId, ex);
				return null;
			}
		}

		private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
		private static readonly ILog logger = LogManager.GetLogger(typeof(ExchangeDataService));
	}
}
