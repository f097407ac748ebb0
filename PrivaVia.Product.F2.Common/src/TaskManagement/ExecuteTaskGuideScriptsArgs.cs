/*
 * Arguments for running a batch of task guide scripts, with retry and error-context options; a
 * Rebus transaction is started by default.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class ExecuteTaskGuideScriptsArgs
    {
        public List<ExecuteTaskGuideScriptArgs> ScriptArgs { get; set; }
        public bool ThrowExceptionForRetry { get; set; }
        public string? ContextDisplayOnError { get; set; }
        public bool StartRebusTransaction { get; set; }

        public ExecuteTaskGuideScriptsArgs()
        {
            StartRebusTransaction = true;
        }
    }
}
