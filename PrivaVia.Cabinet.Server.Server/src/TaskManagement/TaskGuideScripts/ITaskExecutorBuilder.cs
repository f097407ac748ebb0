/*
 * Builds an ITaskExecutor for one script, bound to a case node id, a task guide and its arguments,
 * with a flag for starting Rebus transactions.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideScripts
{
    public interface ITaskExecutorBuilder
    {
        ITaskExecutor Build(ScriptDefinition script, long caseNodeId, TaskGuide guide, GuideArgs guideArgs, bool startRebusTransactions, TaskManagementService taskManagementService);
    }    

}
