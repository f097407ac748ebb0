/*
 * Arguments for running the layout action with Id on a case node, optionally for a task and a list
 * record identified by RecordGuid.
 */
using System;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class LayoutActionArgs
    {
        public long Id { get; set; }
        public long? TaskId { get; set; }
        public bool InList { get; set; }
        public Guid? RecordGuid { get; set; }
        public bool IsWebPushAction { get; set; }
        public long CaseNodeId { get; set; }

        public bool NoRowNumberInLog { get; set; }
    }
}
