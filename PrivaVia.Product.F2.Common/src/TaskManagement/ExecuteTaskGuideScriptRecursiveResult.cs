/*
 * Pairs a script run's result with the case node, the script name and the issuing context it ran
 * under. The parameterless constructor leaves every field at its default for serializers, and the
 * other constructor sets all five fields.
 */
using System.Xml.Serialization;
using PrivaVia.CMail;
using PrivaVia.Database;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class ExecuteTaskGuideScriptRecursiveResult
    {
        public long CaseNodeId { get; set; }
        public string ScriptName { get; set; }
        public string IssuingTaskItemKey { get; set; }
        public bool IssuingContextSuppressesAlerts { get; set; }

        public ExecuteTaskGuideScriptResult Result { get; set; }

        public ExecuteTaskGuideScriptRecursiveResult()
        {
        }

        public ExecuteTaskGuideScriptRecursiveResult(long caseNodeId, string scriptName, string issuingTaskItemKey,
            bool issuingContextSuppressesAlerts,
            ExecuteTaskGuideScriptResult result)
        {
            CaseNodeId = caseNodeId;
            ScriptName = scriptName;
            IssuingTaskItemKey = issuingTaskItemKey;
            IssuingContextSuppressesAlerts = issuingContextSuppressesAlerts;
            Result = result;
        }
    }
}
