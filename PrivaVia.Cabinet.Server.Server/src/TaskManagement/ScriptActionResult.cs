/*
 * Outcome of a script action: a success flag, the created cases, a pending task-guide script
 * action and error messages. None of the lists is initialized here, so each may be null.
 */
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TaskManagement;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class ScriptActionResult
    {
        public bool Success { get; set; }

        public List<CreatedCaseDTO> CreatedCases { get; set; }

        public PendingTaskGuideScript TaskGuideScriptAction { get; set; }

        public List<string> ErrorMsgs { get; set; }
    }
}
