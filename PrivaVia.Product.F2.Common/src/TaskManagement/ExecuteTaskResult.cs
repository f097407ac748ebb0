/*
 * Result of executing a task: a status, additional info, and warnings that count as errors when
 * the status is neither Ok nor PartialOk. Those warnings make TransactionalComplete false and come
 * before the base class's error messages. The log entry arguments name the task by ItemKey when
 * one is set and otherwise by TaskId. The XmlInclude attributes let the case-party, matter and
 * self-service subclasses be serialized through this type.
 */
using System.Xml.Serialization;
using PrivaVia.Database;
using PrivaVia.Utility;
using Castle.Core.Internal;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    [XmlInclude(typeof(ExecuteCasePartyTaskResult))]
    [XmlInclude(typeof(ExecuteMatterTaskResult))]
    [XmlInclude(typeof(ExecuteSelfServiceTaskResult))]
    public class ExecuteTaskResult : TaskResultBase
    {
        public StatusType Status { get; set; }
        public string? AdditionalInfo { get; set; }
        public List<string>? ExecuteWarnings { get; set; }

        /// <summary>
        /// For example, status Failed with one warning gives true; status PartialOk with warnings,
        /// or Failed with a null or empty list, gives false.
        /// </summary>
        private bool AnyExecuteErrors => Status is not StatusType.Ok and not StatusType.PartialOk &&
                                         ExecuteWarnings is not null && ExecuteWarnings.Any();

        public override bool TransactionalComplete()
        {
            return !AnyExecuteErrors && base.TransactionalComplete();
        }

        public override IEnumerable<string> GetErrorMessages()
        {
            if (AnyExecuteErrors)
                return this.ExecuteWarnings!.Concat(base.GetErrorMessages());

            return base.GetErrorMessages();
        }

        public long? TaskId { get; set; }
        public string? ItemKey { get; set; }

        public override TaskGuideLogEntryWriterArgs GetTaskGuideLogEntryWriterArgs(bool suppressAlert)
        {
            // ItemKey takes precedence over TaskId; with neither set, the arguments name no task.
            TaskGuideLogEntryWriterArgs res = this.TaskGuideLogEntryWriterArgs(TaskGuideLogType.Execute, suppressAlert);

            if (ItemKey != null)
                res = res.WithTask(ItemKey);
            else if (TaskId.HasValue)
                res = res.WithTask(TaskId.Value);

            return res;
        }

        public enum StatusType
        {
            Ok,
            RequireMoreInfo,
            PartialOk,
            Cancel,
            Failed,
            Invalid,
            NewExecution,
            Default
        }
    }
}
