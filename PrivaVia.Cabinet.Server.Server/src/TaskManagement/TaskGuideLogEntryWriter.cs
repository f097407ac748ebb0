/*
 * Writes task guide log entries through TaskActionLogEntryHandler. Before each write it resolves
 * the task guide instance id, guide key, item key and action title from the args. The grouped
 * Write saves any sub-messages first and serializes the main message with the guide key, log type
 * and sub-entry count. It then saves the main entry and points each sub-entry's parent id at the
 * main entry's id. WriteMany saves each message as its own entry, without serializing it or
 * linking parents. Every entry is stamped with local time and the current user, which is read from
 * the container-resolved ICurrentUserService when the entry is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;
using PrivaVia.Cabinet.Server.Server.Instance;
namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class TaskGuideLogEntryWriter
    {
        private static readonly PrivaVia.Utility.LocalizeFormatDelegate _ = PrivaVia.Utility.FileLocalizer.Default.Localize;

        /// <summary>
        /// Resolved from the container on every access rather than cached, so each entry created
        /// through CurrentUserInfo asks the container again.
        /// </summary>
        public ICurrentUserService CurrentUserService => PrivaVia.Castle.ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();

        private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
        private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

        private TaskActionLogEntryHandler TaskActionLogEntryHandler { get; set; }

        public TaskGuideLogEntryWriter()
        {
            // One handler per writer instance, reused for every save and for the parent-id
            // updates.
            TaskActionLogEntryHandler = new TaskActionLogEntryHandler();
        }

        /// <summary>
        /// The order of steps matters here. Sub-entries are saved first so their count can go into
        /// the serialized main message. The main entry's id must exist before the sub-entries can
        /// be pointed at it. A null or empty subMessages list takes the single-entry branch.
        /// </summary>
        public void Write(
            string mainMessage,
            List<string> subMessages,
            bool success,
            TaskGuideLogEntryWriterArgs args)
        {
            var (taskGuideInstanceId, taskGuideKey, itemKey, actionTitle) = PrepareForWrite(args);

            var subDbIdList = new List<long>();

            if (subMessages?.Any() == true)
            {
                subDbIdList = WriteInternal(subMessages, success, taskGuideInstanceId, itemKey, args.LogType, actionTitle, args.ExtensionRowId, args.ShowRowNumber, args.SuppressAlert);
                // For example, three sub-messages produce a main message serialized with the guide
                // key, the log type string and "3".
                mainMessage = TaskGuideUtility.Serialize(mainMessage, taskGuideKey, new string[] { args.LogType.TaskGuideLogTypeToString(), subDbIdList.Count.ToString() });
            }
            else
                mainMessage = TaskGuideUtility.Serialize(mainMessage, taskGuideKey, new string[] { args.LogType.TaskGuideLogTypeToString() });


            // Saved after the sub-entries so that its returned id can become their parent id.
            var mainDbId = WriteInternal(mainMessage, success, taskGuideInstanceId, itemKey, args.LogType, actionTitle, args.ExtensionRowId, args.ShowRowNumber, args.SuppressAlert);

            // When there were no sub-messages the list is empty and no parent update runs.
            foreach (var mId in subDbIdList)
            {
                TaskActionLogEntryHandler.UpdateParentId(mId, mainDbId);
            }
        }

        public void Write(
            string message,
            bool success,
            TaskGuideLogEntryWriterArgs args)
        {
            // Passing null sub-messages sends this through the single-entry branch, so the message
            // is still serialized with the guide key and log type.
            Write(message, null, success, args);
        }

        /// <summary>
        /// Unlike Write, the messages are stored raw, with no serialization and no parent linking.
        /// PrepareForWrite runs once for the whole sequence. An empty sequence saves nothing but
        /// still resolves the instance, and throws if neither id is set.
        /// </summary>
        public void WriteMany(
            IEnumerable<string> errorMessages,
            bool success,
            TaskGuideLogEntryWriterArgs args)
        {
            var (taskGuideInstanceId, taskGuideKey, itemKey, actionTitle) = PrepareForWrite(args);
            foreach (var errorMessage in errorMessages)
                WriteInternal(errorMessage, success, taskGuideInstanceId, itemKey, args.LogType, actionTitle, args.ExtensionRowId, args.ShowRowNumber, args.SuppressAlert);
        }

        /// <summary>
        /// An explicit TaskGuideInstanceId takes precedence over CaseNodeId, and when neither is
        /// set an ArgumentException is thrown. An explicit ItemKey or ActionTitle wins over a
        /// lookup by TaskId or ActionId. When both the explicit value and its id are null, that
        /// value stays null.
        /// </summary>
        private (long, string, string, string) PrepareForWrite(TaskGuideLogEntryWriterArgs args)
        {
            long taskGuideInstanceId;
            TaskGuideInstance taskGuideInstance;

            if (args.TaskGuideInstanceId != null)
            {
                taskGuideInstanceId = args.TaskGuideInstanceId.Value;
                // The instance is fetched only to read its TaskGuideKey; the id itself comes
                // straight from the args.
                taskGuideInstance = new TaskGuideInstanceHandler().Get(taskGuideInstanceId);
            }
            else if (args.CaseNodeId != null)
            {
                var nodeId = args.CaseNodeId.GetValueOrDefault();

                taskGuideInstance = new TaskGuideInstanceHandler().GetFromCaseNodeId(nodeId, true);
                // In this branch the instance id comes from the instance found for the case node.
                taskGuideInstanceId = taskGuideInstance.Id;
            }
            else
                throw new ArgumentException("TaskGuideInstanceId/CaseNodeId not defined");

            var taskGuideKey = taskGuideInstance.TaskGuideKey;

            var itemKey = args.ItemKey;
            if (itemKey == null && args.TaskId != null)
            {
                var taskId = args.TaskId.GetValueOrDefault();
                // The item key is taken from the task guide item with this task id.
                var item = new TaskGuideItemHandler().GetNullable(taskId);
                itemKey = item.ItemKey;
            }

            var actionTitle = args.ActionTitle;
            if (actionTitle == null && args.ActionId != null)
            {
                // The action title is taken from the base action looked up by the action id.
                var base_ = new TaskBaseActionHandler().GetActionBase(args.ActionId.GetValueOrDefault());
                actionTitle = base_.Title;
            }
            return (taskGuideInstanceId, taskGuideKey, itemKey, actionTitle);
        }

        /// <summary>
        /// Saves one entry and returns the database id that the handler's Save reports for it.
        /// </summary>
        private long WriteInternal(string message, bool success, long taskGuideInstanceId, string itemKey,
            TaskGuideLogType logType, string actionTitle,
            Guid? extensionRowId, bool showRowNumber, bool suppressAlert)
        {
            var entry = CreateForTaskGuideLogEntryWriter(
                message,                    //message
                success,                    //success
                taskGuideInstanceId,        //taskguideID
                itemKey,                    //itemkey
                logType,
                actionTitle,                //actionTitle
                extensionRowId,             //extRowID
                showRowNumber,              //ShowRowNumber
                suppressAlert);             //SuppressAlert
            
            return TaskActionLogEntryHandler.Save(entry);
        }

        /// <summary>
        /// The entries are built by a deferred Select and handed to Save as one sequence. The
        /// returned id list is used by Write both for the sub-entry count and for the parent
        /// updates.
        /// </summary>
        private List<long> WriteInternal(List<string> messages, bool success, long taskGuideInstanceId, string itemKey,
            TaskGuideLogType logType, string actionTitle,
            Guid? extensionRowId, bool showRowNumber, bool suppressAlert)

        {
            var entries = messages.Select(errorMessage => CreateForTaskGuideLogEntryWriter(
                errorMessage,               //message
                success,                    //success
                taskGuideInstanceId,        //taskguideID
                itemKey,                    //itemkey
                logType,
                actionTitle,                //actionTitle
                extensionRowId,             //extRowID
                showRowNumber,              //ShowRowNumber
                suppressAlert));            //SuppressAlert

            return TaskActionLogEntryHandler.Save(entries);
        }

        private TaskActionLogEntry CreateForTaskGuideLogEntryWriter(
            string message,
            bool success,
            long taskGuideInstanceId,
            string itemKey,
            TaskGuideLogType logType,
            string actionTitle,
            Guid? extensionRowId,
            bool showRowNumber,
            bool suppressAlert)
        {
            // Newlines are replaced by spaces so each stored message stays on one line, while "\r"
            // is left as is. The row-number flag is true only when an extension row id exists and
            // showRowNumber is set. The alert flag passed is the inverse of suppressAlert.
            return new TaskActionLogEntry(taskGuideInstanceId,
               itemKey,
               DateTime.Now,
               success,
               message.Replace("\n"," "), 
               CurrentUserInfo,
               actionTitle,
               extensionRowId,
               extensionRowId != null && showRowNumber,
               logType,
               !suppressAlert, null);
        }
    }
}
