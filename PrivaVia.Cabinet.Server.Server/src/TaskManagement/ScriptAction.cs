/*
 * Script action contract: run it for a case node in an environment, and return and log its error
 * messages.
 */
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public interface ScriptAction
    {
        ScriptActionResult Execute(long caseNodeId, ScriptActionEnvironment environment);
        List<string> GetAndLogErrorMsgs();
    }
}
