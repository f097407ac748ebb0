/*
 * Wraps a record's raw dictionary as a script value with exactly three members: FieldData,
 * Variables and ImportedCases. The constructor converts identifier-typed entries once and gives
 * the same converted dictionary to FieldData and Variables, so both read identical values.
 * FieldData keeps script assignments apart from the original values, and GetUpdatedValues later
 * merges the two for writing back. IsDirty on the record reports whether any field was assigned.
 */
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Record;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules.TaskManagement.F2Script;
using PrivaVia.F2.UIRules.Utility.Calculation.Values;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values.Record
{
	public class F2ScriptRecord : IValueMemberAccess
	{
		public Guid Id
		{
			get
			{
				// When "#RecordId" is absent, value is null. The id is then Guid.Empty, and a
				// non-Guid value also gives Guid.Empty.
				Record.TryGetValue("#RecordId", out var value);
				if (value is Guid idValue)
				{
					return idValue;
				}
				else
				{
					return default;
				}
			}
		}

		public F2ScriptRecordType Type { get; }

		ITypeMemberAccess IValueMemberAccess.Type => Type;

		public IReadOnlyDictionary<string, object?> Record { get; }

		ExpressionType IValue.Type => Type;

		public bool IsDirty => FieldData.IsDirty;

		public F2ScriptRecord(IReadOnlyDictionary<string, object?> record, RecordType recordType, F2ScriptEnvironment f2ScriptEnv, bool isWritable)
		{
			this.Type = new F2ScriptRecordType(recordType, f2ScriptEnv.TypeEnvironment, isWritable);
			// Record must be assigned before the three members below, because they read it and
			// ImportedCases reads Id, which looks up Record.
			this.Record = record.ToDictionary(kvp => kvp.Key, kvp => recordType.IsIdentifier(kvp.Key)
				? F2ScriptValueConversion.UIRulesValueToF2Script(kvp.Value, recordType.GetIdentifier(kvp.Key).Type, f2ScriptEnv, isWritable)
				: kvp.Value);
			// Shares the converted Record dictionary as its old values, so reads through FieldData
			// see script-form identifier values.
			this.FieldData = new F2ScriptRecordFieldData(recordType, this.Record, f2ScriptEnv.TypeEnvironment, isWritable);
			this.Variables = new F2ScriptRecordVariables(recordType, this.Record, f2ScriptEnv.TypeEnvironment);
			// If "#RecordId" is missing, imported cases are looked up for Guid.Empty.
			this.ImportedCases = new F2ScriptRecordImportedCases(Id, recordType, f2ScriptEnv);
		}

		/// <summary>
		/// Any name other than the three members throws InvalidOperationException.
		/// </summary>
		public object? AccessMember(string member)
		{
			if (member == "FieldData")
			{
				return FieldData;
			}
			else if (member == "Variables")
			{
				return Variables;
			}
			else if (member == "ImportedCases")
			{
				return ImportedCases;
			}
			else
			{
				throw new InvalidOperationException("Invalid member");
			}
		}

		public IReadOnlyDictionary<string, object?> GetUpdatedValues() => FieldData.GetUpdatedValues();

		public F2ScriptRecordFieldData FieldData { get; }

		public F2ScriptRecordVariables Variables { get; }

		public F2ScriptRecordImportedCases ImportedCases { get; }
	}

	public class F2ScriptRecordFieldData : IValueMemberAccess, IValueMemberAssign
	{
		public RecordType RecordType { get; }

		public IReadOnlyDictionary<string, object?> OldValues { get; }

		public IDictionary<string, object?> NewValues { get; }

		/// <summary>
		/// Becomes true on the first assignment, even if the assigned value equals the old one.
		/// </summary>
		public bool IsDirty => NewValues.Count > 0;

		public F2ScriptRecordFieldDataType Type { get; }

		ExpressionType IValue.Type => Type;

		ITypeMemberAccess IValueMemberAccess.Type => Type;
		ITypeMemberAssign IValueMemberAssign.Type => Type;

		public F2ScriptRecordFieldData(RecordType recordType, IReadOnlyDictionary<string, object?> values, F2ScriptTypeEnvironment typeEnvironment, bool isWritable)
		{
			RecordType = recordType;
			Type = new F2ScriptRecordFieldDataType(recordType, typeEnvironment, isWritable);
			OldValues = values;
			NewValues = new Dictionary<string, object?>();
		}

		/// <summary>
		/// Reads only OldValues, so a value assigned earlier in the same script is not returned
		/// here; it appears only in GetUpdatedValues. A missing key throws KeyNotFoundException.
		/// </summary>
		public object? AccessMember(string member)
		{
			return OldValues[member];
		}

		public void AssignMember(string member, object? value)
		{
			NewValues[member] = value;
		}

		/// <summary>
		/// Old values are filtered to the type's properties, and then every assignment is laid over
		/// them. For example, with old {A:1, B:2, C:3}, properties A and B, and new {A:5}, the
		/// result is {A:5, B:2}.
		/// </summary>
		public IReadOnlyDictionary<string, object?> GetUpdatedValues()
		{
			var oldValues = OldValues.Where(kvp => Type.Properties.Value.ContainsKey(kvp.Key)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
			// New values are not filtered, so an assigned key outside the properties is still
			// included.
			foreach (var kvp in NewValues)
			{
				oldValues[kvp.Key] = kvp.Value;
			}
			return oldValues;
		}
	}

	public class F2ScriptRecordVariables : IValueMemberAccess
	{
		public RecordType RecordType { get; }

		public IReadOnlyDictionary<string, object?> Values { get; }

		public F2ScriptRecordVariablesType Type { get; }

		ExpressionType IValue.Type => Type;

		ITypeMemberAccess IValueMemberAccess.Type => Type;

		public F2ScriptRecordVariables(RecordType recordType, IReadOnlyDictionary<string, object?> values, F2ScriptTypeEnvironment typeEnvironment)
		{
			RecordType = recordType;
			Type = new F2ScriptRecordVariablesType(recordType, typeEnvironment);
			Values = values;
		}

		/// <summary>
		/// An unknown name throws KeyNotFoundException.
		/// </summary>
		public object? AccessMember(string member)
		{
			return Values[member];
		}
	}

	public class F2ScriptRecordImportedCases : IValueMemberAccess
	{
		public F2ScriptRecordImportedCasesType Type { get; }

		ITypeMemberAccess IValueMemberAccess.Type => Type;

		ExpressionType IValue.Type => Type;

		public Guid RecordId { get; }

		public F2ScriptEnvironment F2ScriptEnv { get; }

		public Dictionary<string, ScriptCase> ImportedCases { get; }

		public F2ScriptRecordImportedCases(Guid recordId, RecordType recordType, F2ScriptEnvironment f2ScriptEnv)
		{
			RecordId = recordId;
			F2ScriptEnv = f2ScriptEnv;
			Type = new F2ScriptRecordImportedCasesType(recordType, f2ScriptEnv.TypeEnvironment);
			// Keyed by each import definition's ScriptName. Two imports with the same ScriptName
			// make ToDictionary throw ArgumentException.
			this.ImportedCases = f2ScriptEnv.ImportedCases.ImportedCasesForRecord(recordId).ToDictionary(t => t.importDefinition.ScriptName, t => t.importedCase);
		}

		/// <summary>
		/// An unknown case name throws KeyNotFoundException before any lookup happens.
		/// </summary>
		public object? AccessMember(string member)
		{
			// We need to resolve cases with F2ScriptEnvironment.CreateOrLookupF2ScriptCase because F2ScriptCase is not a
			// value interface, and therefore is not permitted to be assigned to a variable.
			return F2ScriptEnv.CreateOrLookupF2ScriptCase(ImportedCases[member]);
		}
	}
}
