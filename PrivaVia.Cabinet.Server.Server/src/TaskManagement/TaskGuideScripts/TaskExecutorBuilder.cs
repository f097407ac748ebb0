/*
 * Builds a TaskExecutor for a guide's script on one case node, passing each argument straight to
 * its constructor and returning it as ITaskExecutor.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideScripts
{
    public class TaskExecutorBuilder : ITaskExecutorBuilder
    {
        public ITaskExecutor Build(ScriptDefinition script, long caseNodeId, TaskGuide guide, GuideArgs guideArgs, bool startRebusTransactions, TaskManagementService taskManagementService)
        {
            return new TaskExecutor(script, caseNodeId, guide, guideArgs, startRebusTransactions, taskManagementService);
        }
    }
}
