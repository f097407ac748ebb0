/*
 * Script type for a record. It exposes exactly three members, FieldData, Variables and
 * ImportedCases, each a script type built from the same record and type environment. Member names
 * are matched as exact strings, so any other name is rejected by MemberAccessible and throws from
 * MemberType.
 */
using PrivaVia.Comparison;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Namespaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Record;

public class F2ScriptRecordType : ExpressionType, ITypeMemberAccess, IEquatable<F2ScriptRecordType>
{
    public string Name => RecordType.Name;

    public RecordType RecordType { get; }

    public F2ScriptRecordFieldDataType FieldData
    {
        get;
    }

    public F2ScriptRecordVariablesType Variables
    {
        get;
    }

    public F2ScriptRecordImportedCasesType ImportedCases { get; }

    /// <summary>
    /// All three member types are created eagerly here. Only FieldData receives isWritable, so the
    /// flag affects field data alone.
    /// </summary>
    public F2ScriptRecordType(RecordType recordType, F2ScriptTypeEnvironment typeEnvironment, bool isWritable) : base(TypeId.ScriptType)
    {
        RecordType = recordType;
        FieldData = new F2ScriptRecordFieldDataType(recordType, typeEnvironment, isWritable);
        Variables = new F2ScriptRecordVariablesType(recordType, typeEnvironment);
        ImportedCases = new F2ScriptRecordImportedCasesType(recordType, typeEnvironment);
    }

    public bool MemberAccessible(string member)
    {
        return member is "FieldData" or "Variables" or "ImportedCases";
    }

    public ExpressionType MemberType(string member)
    {
        if (member == "FieldData")
            return FieldData;
        if (member == "Variables")
            return Variables;
        if (member == "ImportedCases")
            return ImportedCases;
        // Reached only for names that MemberAccessible rejects.
        throw new InvalidOperationException("Invalid member");
    }

    /// <summary>
    /// Records are identified by name only. GetHashCode hashes the same name, so equal records hash
    /// alike.
    /// </summary>
    public bool Equals(F2ScriptRecordType other) => RecordType.Name == other.RecordType.Name;

    public override bool Equals(object obj) => this.CastEquals(obj);

    public override int GetHashCode() => 10007.HashWith(typeof(F2ScriptRecordType)).HashWith(RecordType.Name);
}
