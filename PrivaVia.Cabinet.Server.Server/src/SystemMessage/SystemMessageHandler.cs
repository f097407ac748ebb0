/*
 * Reads and writes system messages and the per-user viewer records that note whether a user has
 * seen a message and chose not to see it again. Simple reads and writes go through two generic
 * handlers, one per relation. Queries that join messages with viewer rows, or that count rows, are
 * built by hand on a DBHandler. A message is due for a user while it is inside its ShowFrom/ShowTo
 * window, is not deleted, and the user has no viewer row for it with DoNotShowAgain set. Nothing
 * is removed here; deletion sets IsDeleted, and the later queries filter on it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.SystemMessage;
using System.IO;

namespace PrivaVia.Cabinet.Server.Server.SystemMessage
{
    using SystemMessage = PrivaVia.Product.F2.Common.SystemMessage.SystemMessage;

    public class SystemMessageHandler : NotificationReceiver
    {
        /// <summary>
        /// Both generic handlers get this object as their notification receiver and a logging
        /// provider built from their relation name and the given user. The relationName variable is
        /// reused for the second handler once the first is built.
        /// </summary>
        public SystemMessageHandler(EsdhUserInfo userInfo)
        {
            UserInfo = userInfo;
            string relationName = GenericHandler<SystemMessage>.GetRelationName(typeof(SystemMessage));
            systemMessageHandler = new GenericHandler<SystemMessage>(this, LoggingProvider.LoggingProviderFactory.Construct(relationName, UserInfo), null);
            dbHandler = new DBHandler();
            relationName = GenericHandler<SystemMessageViewer>.GetRelationName(typeof(SystemMessageViewer));
            systemMessageViewerHandler = new GenericHandler<SystemMessageViewer>(this, LoggingProvider.LoggingProviderFactory.Construct(relationName, UserInfo), null);
        }

        internal SystemMessage Get(long id)
        {
            // Looks the message up by key, using a probe object that holds only the Id.
            SystemMessage message = systemMessageHandler.Read(new SystemMessage { Id = id }, false, true);
            return message;
        }
        public SystemMessage GetSystemMessageToBeShown(long id, int userId)
        {
            // id and userId are passed in the order that fills @param1 and @param2. The result is
            // null when the message is missing or deleted, or when the user has a viewer row with
            // DoNotShowAgain set; the show window is not checked here.
            var rows = systemMessageHandler.Read("\r\n    id = @param1\r\nAND IsDeleted = 0 \r\nAND NOT EXISTS (\r\n    SELECT 1 FROM SystemMessageViewer smv \r\n    WHERE smv.SystemMessageId = SystemMessage.id \r\n      AND smv.UserId = @param2 \r\n      AND smv.DoNotShowAgain = 1)", id, userId);
            return rows.FirstOrDefault();
        }

        internal List<SystemMessage> GetSystemMessagesForAdmin()
        {
            // No show-window filter is applied, so administrators see past and future messages
            // alike.
            return systemMessageHandler.Read("IsDeleted = 0");
        }

        internal SystemMessage CreateSystemMessage(SystemMessage message)
        {
            // Create returns the new key, which is used to read the row back, so the caller gets
            // the message as stored rather than the object it passed in.
            var id = (long)systemMessageHandler.Create(message);
            return Get(id);
        }

        internal void SoftDeleteSystemMessage(long id)
        {
            // An unknown id is ignored. An existing row only has IsDeleted set and is kept, so
            // viewer rows still point at it.
            var message = systemMessageHandler.Read(new SystemMessage { Id = id }, true, true);
            if (message != null)
            {
                message.IsDeleted = true;
                InternalUpdate(message);
            }
        }

        private void InternalUpdate(SystemMessage message)
        {
            systemMessageHandler.Update(message);
        }
        /// <summary>
        /// SystemMessageService validates the message and checks admin rights before calling this.
        /// SystemMessageHelper calls it directly to store SentToSignalR.
        /// </summary>
        public void UpdateSystemMessage(SystemMessage message)
        {
            InternalUpdate(message);
        }

        private SystemMessageViewer GetSystemMessageViewer(long systemMessageId, int userId)
        {
            var command = dbHandler.BuildCommand(@"
SELECT smv.Id,
       smv.SystemMessageId,
       smv.UserId,
       smv.DoNotShowAgain,
       sm.ShowFrom,
       sm.Title,
       sm.Text
FROM SystemMessage sm
JOIN systemMessageViewer smv
  ON     smv.SystemMessageId = sm.Id     
WHERE smv.SystemMessageId = @systemMessageId
  AND smv.userId = @userId");
            command.Parameters.AddWithValue("@systemMessageId", systemMessageId);
            command.Parameters.AddWithValue("@userId", userId);
            var ds = dbHandler.SqlQuery(command);
            // Rows[0] needs at least one row, so this method is only reached after
            // SystemMessageViewerExists has found one. The join supplies ShowFrom, Title and Text
            // from the message.
            DataRow row = ds.Tables[0].Rows[0];
            SystemMessageViewer obj = SystemMessageViewerFromDataRow(row);
            return obj;
        }
        public List<SystemMessageViewer> GetSystemMessagesForUser(int userId)
        {
            // The inner join limits the result to messages the user already has a viewer row for,
            // and deleted messages are skipped.
            var command = dbHandler.BuildCommand(@"
SELECT smv.Id,
       smv.SystemMessageId,
       smv.UserId,
       smv.DoNotShowAgain,
       sm.ShowFrom,
       sm.Title,
       sm.Text
FROM SystemMessage sm
JOIN systemMessageViewer smv
  ON     smv.SystemMessageId = sm.Id
     AND smv.UserId = @userId
WHERE sm.IsDeleted = 0");
            command.Parameters.AddWithValue("@userId", userId);
            DataTable dataTable = dbHandler.SqlQuery(command).Tables[0];
            var list = new List<SystemMessageViewer>();
            foreach (DataRow row in dataTable.Rows)
            {
                list.Add(SystemMessageViewerFromDataRow(row));
            }
            return list;
        }

        public List<SystemMessage> GetNewSystemMessagesForPush()
        {
            // Selects push messages inside their show window that are neither deleted nor sent
            // yet. After SystemMessageHelper publishes one, it sets SentToSignalR, which drops the
            // message from later results.
            return systemMessageHandler.Read("\r\n    ShowFrom <= GETDATE() AND (ShowTo IS NULL OR GETDATE() < ShowTo)\r\n AND Type = " + (int)SystemMessageType.SystemMessageTypePush + "\r\n AND IsDeleted = 0\r\n AND SentToSignalR = 0");
        }

        /// <summary>
        /// Builds the text for a SQL IN clause from the flags set in type, as their numeric values.
        /// With both Push and Startup set it holds both numbers joined by ", "; with one flag only
        /// that number; with neither it is empty.
        /// </summary>
        public string GetTypeString(SystemMessageType type)
        {
            var types = new List<long>();
            if (type.HasFlag(SystemMessageType.SystemMessageTypePush))
                types.Add((int)SystemMessageType.SystemMessageTypePush);
            if (type.HasFlag(SystemMessageType.SystemMessageTypeStartup))
                types.Add((int)SystemMessageType.SystemMessageTypeStartup);

            var typeCommaSeperated = PrivaVia.StringUtility.Utility.Join(", ", types);
            return typeCommaSeperated;
        }

        public bool AreNewSystemMessagesForUserAvailable(int userId, SystemMessageType type)
        {
            // Counts the messages that GetNewSystemMessagesForUser returns for the same arguments
            // and reports whether there is at least one.
            var command = dbHandler.BuildCommand(@"
SELECT COUNT(*)
FROM SystemMessage sm
WHERE IsDeleted = 0
  AND ShowFrom <= GETDATE() AND (ShowTo IS NULL OR GETDATE() < ShowTo)
  AND Type in (" + GetTypeString(type) + @")
  AND NOT EXISTS (
  SELECT 1 FROM SystemMessageViewer smv
  WHERE smv.SystemMessageId = sm.id
    AND UserId = @userId
    AND smv.DoNotShowAgain = 1
)");
            command.Parameters.AddWithValue("@userId", userId);
            command.Parameters.AddWithValue("@type", type);
            // COUNT(*) comes back as an int, which the cast relies on.
            return (int)dbHandler.ExecuteScalar(command) > 0;
        }
        public List<SystemMessage> GetNewSystemMessagesForUser(int userId, SystemMessageType type)
        {
            // type is passed first only so that userId lines up with @param2; the type filter
            // itself is put into the text through GetTypeString.
            return systemMessageHandler.Read(@"
    ShowFrom <= GETDATE() AND (ShowTo IS NULL OR GETDATE() < ShowTo)
AND IsDeleted = 0 
AND ShowFrom <= GETDATE() AND (ShowTo IS NULL OR GETDATE() < ShowTo)
AND Type in (" + GetTypeString(type) + @")
AND NOT EXISTS (
    SELECT 1 FROM SystemMessageViewer smv 
    WHERE smv.SystemMessageId = SystemMessage.id 
      AND smv.UserId = @param2 
      AND smv.DoNotShowAgain = 1)", type, userId);
        }

        public SystemMessageViewer MarkAsSeenByUser(SystemMessageViewer messageViewer, int userId)
        {
            // The existence check and a new row both use the userId argument.
            var exists = SystemMessageViewerExists(messageViewer.SystemMessageId, userId);
            // When a row already exists nothing is written. The stored row is returned, and values
            // set on messageViewer, such as DoNotShowAgain, are dropped; UpdateSystemMessageViewer
            // is the way to change an existing row.
            if (!exists)
            {
                messageViewer.UserId = userId;
                // The key returned by Create is set on the object before it goes back to the
                // caller.
                var id = (long)systemMessageViewerHandler.Create(messageViewer);
                messageViewer.Id = id;
                return messageViewer;
            }
            else
            {
                return GetSystemMessageViewer(messageViewer.SystemMessageId, userId);
            }
        }

        private bool SystemMessageViewerExists(long systemMessageId, int userId)
        {
            var command = dbHandler.BuildCommand(@"
SELECT COUNT(*)
FROM SystemMessageViewer smv
WHERE smv.SystemMessageId = @systemMessageId
  AND smv.UserId = @userId");
            command.Parameters.AddWithValue("@systemMessageId", systemMessageId);
            command.Parameters.AddWithValue("@userId", userId);
            return (int)dbHandler.ExecuteScalar(command) > 0;
        }
        public void UpdateSystemMessageViewer(SystemMessageViewer messageViewer)
        {
            systemMessageViewerHandler.Update(messageViewer);
        }

        /// <summary>
        /// AddValuesToObject fills the viewer's own columns. ShowFrom, Title and Text come from the
        /// joined message and are copied by hand, and the casts need those columns to be non-null
        /// in the row.
        /// </summary>
        private static SystemMessageViewer SystemMessageViewerFromDataRow(DataRow row)
        {
            var obj =  new SystemMessageViewer();
            GenericHandler<SystemMessageViewer>.AddValuesToObject(obj, row, "");
            obj.ShowFrom = ((DateTime)row["ShowFrom"]);
            obj.Title = ((string)row["Title"]);
            obj.Text = ((string)row["Text"]);
            return obj;
        }

        /// <summary>
        /// Templates are kept in a SystemMessageTemplates folder under the shared F2 template
        /// directory.
        /// </summary>
        public string SystemMessageTemplateDir => Path.Combine(F2.F2HtmlTemplateHandler.F2TemplateDir, "SystemMessageTemplates");

        public string SystemMessageTextTemplateName => "SystemMessageTextTemplate.html";
        
        public string GetSystemMessageTextTemplate()
        {
            return F2.F2HtmlTemplateHandler.GetTemplate(SystemMessageTemplateDir, SystemMessageTextTemplateName);
        }


        private EsdhUserInfo UserInfo { get; }
        private GenericHandler<SystemMessage> systemMessageHandler;
        private GenericHandler<SystemMessageViewer> systemMessageViewerHandler;
        private DBHandler dbHandler;
    }
}
