/*
 * Result of the task-guide-loaded hook; it yields at most one pending script to run for the case
 * node.
 */
using System.Xml.Serialization;
using PrivaVia.Database;
using PrivaVia.Utility;
using Castle.Core.Internal;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class ExecuteOnTaskGuideLoadedResult : PendingTaskGuideScriptsResult
    {
        // ***** MISC ***** //
        public long CaseNodeId { get; set; }
        public string ScriptName { get; set; }
        // *****        ***** //

        public ExecuteOnTaskGuideLoadedResult()
        {
        }

        public override List<PendingTaskGuideScript> GetPendingTaskGuideScripts()
        {
            List<PendingTaskGuideScript> res = new List<PendingTaskGuideScript>();

            // A null or empty ScriptName yields an empty list; otherwise the one script has no
            // issuing task key and does not suppress alerts.
            if (!ScriptName.IsNullOrEmpty())
                res.Add(new PendingTaskGuideScript(this.CaseNodeId, this.ScriptName, null, false));

            return res;
        }
    }
}
