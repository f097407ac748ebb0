/*
 * Reports the outcome of a task action and turns it into log writer args. Success decides both
 * whether the action counts as transactionally complete and whether Message is reported as an
 * error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.Extensions;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class TaskActionResult : TaskResultBase
    {
        public bool PendingAsync { get; set; } = false;
        public bool Success { get; set; }
        public string Message { get; set; }
        public bool Refresh { get; set; }

        public List<ActionLogEntryDTO> LogEntries { get; set; }

        /// <summary>
        /// Complete only when the action succeeded and the base also reports completion.
        /// </summary>
        public override bool TransactionalComplete()
        {
            return Success && base.TransactionalComplete();
        }

        /// <summary>
        /// On failure, a non-null Message is placed before the base messages; for example, Success
        /// false with Message "Denied" yields "Denied" followed by the base list.
        /// </summary>
        public override IEnumerable<string> GetErrorMessages()
        {
            return Success || Message == null ? base.GetErrorMessages() : base.GetErrorMessages().Prepend(Message);
        }
        public long? TaskId { get; set; }
        public string ItemKey { get; set; }
        public long? ActionId { get; set; }
        public string ActionTitle { get; set; }
        public Guid? ExtensionRowId { get; set; }
        public bool ShowRowNumber { get; set; }
        public TaskGuideLogType LogType { get; set; }

        /// <summary>
        /// Starts from LogType, then prefers ItemKey over TaskId and ActionTitle over ActionId; a
        /// record is attached only when ExtensionRowId is set.
        /// </summary>
        public override TaskGuideLogEntryWriterArgs GetTaskGuideLogEntryWriterArgs(bool suppressAlert)
        {
            var args = TaskGuideLogEntryWriterArgs(LogType, suppressAlert);

            if (ItemKey != null)
                args = args.WithTask(ItemKey);
            else if (TaskId.HasValue)
                args = args.WithTask(TaskId.Value);

            if (ActionTitle != null)
                args = args.WithAction(ActionTitle);
            else if (ActionId.HasValue)
                args = args.WithAction(ActionId.Value);

            if (ExtensionRowId.HasValue)
                args = args.WithRecord(ExtensionRowId.Value, ShowRowNumber);

            return args;
        }
    }
}
