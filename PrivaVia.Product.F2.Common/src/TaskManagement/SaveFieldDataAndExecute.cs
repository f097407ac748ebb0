/*
 * Holds the input for saving a task's field data and then running it, and the result, which adds
 * updated log positions and an item key.
 */
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.Extensions;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class SaveFieldDataAndExecuteArgs
    {
        public SaveFieldsDataArgs SaveArgs { get; set; }
        public long TaskId { get; set; }
        public bool AllowEditingCase { get; set; }
        public long CaseNodeId { get; set; }
    }

    public class SaveFieldDataAndExecuteResult : TaskResultBase
    {
        public List<LogPositionsResult> UpdatedLogPositions { get; set; }
        public string ItemKey { get; set; }

        /// <summary>
        /// Logs as a Save; the task is named by ItemKey when one is set, otherwise no task is
        /// attached to the args.
        /// </summary>
        public override TaskGuideLogEntryWriterArgs GetTaskGuideLogEntryWriterArgs(bool suppressAlert)
        {
            var args = TaskGuideLogEntryWriterArgs(TaskGuideLogType.Save, suppressAlert);

            if (ItemKey != null)
                args = args.WithTask(ItemKey);

            return args;
        }
    }
}
