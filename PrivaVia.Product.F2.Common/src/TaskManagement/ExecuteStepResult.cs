/*
 * Collects the action results of one step and reduces them to a step verdict. The step is OK when
 * it ignores errors, has no result list, or every action is OK, which is also true for an empty
 * list.
 */
using System.Xml.Serialization;
using PrivaVia.Database;
using Castle.Core.Internal;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class ExecuteStepResult
    {
        public readonly bool IgnoreErrors;
        public readonly List<ExecuteStepActionResult>? Results;

        public bool IsOk {
            get {
                if (IgnoreErrors)
                    return true;

                if (Results == null)
                    return true;

                foreach (ExecuteStepActionResult r in Results) {
                    if (!r.IsOk) {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// True when Results is null or empty, so a step that recorded no action is treated as
        /// having failed its last action.
        /// </summary>
        public bool LastActionFailed => Results?.LastOrDefault()?.ActionFailed ?? true;

        public ExecuteStepResult(bool ignoreErrors)
        {
            IgnoreErrors = ignoreErrors;
            Results = new List<ExecuteStepActionResult>();
        }
    }
}
