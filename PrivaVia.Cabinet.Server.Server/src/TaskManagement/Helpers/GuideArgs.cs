/*
 * Holds guide settings with no logic: a version string, three flags and a main document type.
 */
using PrivaVia.Product.F2.Common.NgDP;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers
{
	public class GuideArgs
	{
		public string Version { get; set; }
		public bool RubyScriptsExpectFieldValuesAsStrings { get; set; }
		public bool TransactionalTaskExecution { get; set; }
		public NgDPMainDocumentType NgDPMainDocumentType { get; set; }
	}
}
