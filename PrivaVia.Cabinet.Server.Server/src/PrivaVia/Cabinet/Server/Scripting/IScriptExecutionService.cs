namespace PrivaVia.Cabinet.Server.Scripting
{
	/// <summary>
	/// Executes scripts
	/// </summary>
	public interface IScriptExecutionService
	{
		/// <summary>
		/// Executes the provided <paramref name="source"/>.
		/// </summary>
		/// <param name="source">The script.</param>
		/// <param name="scriptEnv">The environment to run in.</param>
		ScriptExecutionResult Execute(string source, ScriptEnvironment scriptEnv);
	}
}
