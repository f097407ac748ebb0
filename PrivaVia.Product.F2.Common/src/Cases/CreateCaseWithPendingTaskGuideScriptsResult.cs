using System;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.TaskManagement;

namespace PrivaVia.Product.F2.Common.Cases
{
    /// <summary>
    /// This class is used as a return object when creating/copying a case
    /// It is needed because the task guide scripts after running the specified script on the main case,
    /// will maybe make the main case pending
    /// If the case is pending, then the result here can not return it (because it is empty)
    /// So the case is wrapped in this result item, to be able to return the created case
    /// </summary>
    public class CreateCaseWithPendingTaskGuideScriptsResult : PendingTaskGuideScriptsResult, IHavePendingCaseResult
    {
        /// <summary>
        /// Returns true if the created/copied case is pending
        /// </summary>
        public bool CaseIsPending { get; set; }
        
        /// <summary>
        /// Returns the created/copied case
        /// If the case is pending, then this parameter is not populated
        /// </summary>
        public F2Case Case { get; set; }

        private Func<List<PendingTaskGuideScript>> PrivateGetPendingTaskGuideScripts { get; }

        /// <summary>
        /// A null iHaveIt leaves the script results unset, and GetPendingTaskGuideScripts then
        /// returns an empty list.
        /// </summary>
        public CreateCaseWithPendingTaskGuideScriptsResult(bool caseIsPending, F2Case f2Case, IHavePendingTaskGuideScripts iHaveIt)
        {
            CaseIsPending = caseIsPending;
            Case = f2Case;
            if (iHaveIt != null)
            {
                TaskGuideScriptRecursiveResults = iHaveIt.TaskGuideScriptRecursiveResults;
                DirtyTasks = iHaveIt.DirtyTasks;
                // Keeps the source's method rather than a snapshot, so pending scripts are read
                // when asked for.
                PrivateGetPendingTaskGuideScripts = iHaveIt.GetPendingTaskGuideScripts;
            }
        }

        public override List<PendingTaskGuideScript> GetPendingTaskGuideScripts()
        {
            return PrivateGetPendingTaskGuideScripts != null
                ? PrivateGetPendingTaskGuideScripts()
                : new List<PendingTaskGuideScript>();
        }
    }
}
