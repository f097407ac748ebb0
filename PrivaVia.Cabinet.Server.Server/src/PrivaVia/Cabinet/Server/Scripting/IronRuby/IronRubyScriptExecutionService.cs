// Stand-in for the IronRuby script engine, outside code that no registry here serves: a script in
// Ruby is not run, and its result is an error that says so. F2Script scripts run on the real
// engine, F2ScriptExecutionService.
namespace PrivaVia.Cabinet.Server.Scripting.IronRuby
{
    public class IronRubyScriptExecutionService : IScriptExecutionService
    {
        public ScriptExecutionResult Execute(string source, ScriptEnvironment scriptEnv)
            => ScriptExecutionResult.Error("Ruby scripts cannot be run: the IronRuby engine is a stand-in here.");
    }
}
