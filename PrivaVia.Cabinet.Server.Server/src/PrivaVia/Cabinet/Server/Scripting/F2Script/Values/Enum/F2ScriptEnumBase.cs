/*
 * Holds the enum code shared by F2ScriptEnum and F2ScriptEnumReference, set once by the
 * constructor.
 */
using PrivaVia.F2.Scripting.Interface;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values.Enum
{
	public class F2ScriptEnumBase : IEnumReferenceResult
	{
		public string Code { get; }

		public F2ScriptEnumBase(string code)
		{
			this.Code = code;
		}
	}
}
