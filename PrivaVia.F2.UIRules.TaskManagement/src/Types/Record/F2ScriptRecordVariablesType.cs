/*
 * Script type for a record's variables. Each variable name becomes a member whose type is the
 * variable's type converted to a script type.
 */
using PrivaVia.Comparison;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Namespaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Record;

public class F2ScriptRecordVariablesType : ExpressionType, ITypeMemberAccess, IEquatable<F2ScriptRecordVariablesType>
{
    public string Name => "Record variables";

    public RecordType RecordType { get; }

    public Lazy<IReadOnlyDictionary<string, ExpressionType>> Variables { get; }

    public F2ScriptRecordVariablesType(RecordType record, F2ScriptTypeEnvironment typeEnvironment) : base(TypeId.ScriptType)
    {
        RecordType = record;
        // Lazy defers the conversion to the first member query. A repeated variable name makes
        // ToDictionary throw at that point, not in the constructor.
        Variables = new Lazy<IReadOnlyDictionary<string, ExpressionType>>(() => record
            .Variables.ToDictionary(
                p => p.Name,
                p => p.Type.UIRulesTypeToF2Script(typeEnvironment, false)));
    }

    /// <summary>
    /// Unknown names throw KeyNotFoundException, so check MemberAccessible first.
    /// </summary>
    public ExpressionType MemberType(string member) => Variables.Value[member];

    public bool MemberAccessible(string member) => Variables.Value.ContainsKey(member);

    /// <summary>
    /// Equality compares only the record name, matching the name-based hash below.
    /// </summary>
    public bool Equals(F2ScriptRecordVariablesType other) => RecordType.Name == other.RecordType.Name;

    public override bool Equals(object obj) => this.CastEquals(obj);

    public override int GetHashCode() => 10007.HashWith(typeof(F2ScriptRecordVariablesType)).HashWith(RecordType.Name);
}
