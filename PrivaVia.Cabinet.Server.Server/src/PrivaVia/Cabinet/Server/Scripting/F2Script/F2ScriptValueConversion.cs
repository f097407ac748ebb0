/*
 * Converts values crossing between the UI rules form and F2 script. Lists and records get script
 * wrappers that carry the environment and writability, case references become case objects, and
 * case objects go back to their ids.
 */
using System.Collections.Generic;
using PrivaVia.Either;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values;
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values.Record;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script;

public static class F2ScriptValueConversion
{
    /// <summary>
    /// The branch follows origType, not the value's runtime type; every other type returns value
    /// unchanged.
    /// </summary>
    public static object UIRulesValueToF2Script(object value, ExpressionType origType, F2ScriptEnvironment f2ScriptEnvironment, bool isWritable)
	{
		switch (origType)
		{
			case ListType listType:
				return new F2ScriptList((IReadOnlyList<object>)value, listType, f2ScriptEnvironment, isWritable);
			case RecordType recordType:
				return new F2ScriptRecord((IReadOnlyDictionary<string, object>)value, recordType, f2ScriptEnvironment, isWritable);
			case CaseReferenceType:
			{
				// A case reference arrives either as a bare long id or as a dictionary holding it
				// under Builtin_CaseId; any other value, null included, gives the default case.
				long caseId;
				if (value is long longValue)
					caseId = longValue;
				else if (value is IReadOnlyDictionary<string, object> dict)
					caseId = (long)dict["Builtin_CaseId"];
				else
					return F2ScriptCase.DefaultValue;
				// A failed load also yields the default case rather than an error.
				var caseLoadResult = f2ScriptEnvironment.CaseLoader(caseId, false);
				return caseLoadResult.IsSuccess
					? f2ScriptEnvironment.CreateOrLookupF2ScriptCase(caseLoadResult.SuccessResult)
					: F2ScriptCase.DefaultValue;
			}
		}

		return value;
	}

	public static object F2ScriptValueToUIRulesValue(object value)
	{
		switch (value)
		{
			case F2ScriptCase c: return c?.Id;
		}

		return value;
	}
}
