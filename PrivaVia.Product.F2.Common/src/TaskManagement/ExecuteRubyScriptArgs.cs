/*
 * Input for running a Ruby script, tying it to a task, an item action, a case node, a list name
 * and a record counter.
 */
using PrivaVia.Database;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class ExecuteRubyScriptArgs
    {
        public string Script { get; set; }
        public long TaskId { get; set; }
        public long ItemActionId { get; set; }
        public long CaseNodeId { get; set; }
        public string ListName { get; set; }
        public int RecordCounter { get; set; }

        public ExecuteRubyScriptArgs()
        {
        }
    }
}
