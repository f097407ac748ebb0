/*
 * Describes the DocumentReference script type, whose three members sit in one static table shared
 * by all instances. Every instance compares equal to every other.
 */
using System.Collections.Generic;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.General;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;

public class F2ScriptDocumentReferenceType : ExpressionType, ITypeMemberAccess
{
    public string Name => "DocumentReference";

    private static readonly IReadOnlyDictionary<string, Member> Members = new Dictionary<string, Member>
    {
        { "NodeId", Member.Get(IntegerType) },
        { "Title", Member.Get(StringType) },
        { "FileExtension", Member.Get(StringType) }        
    };

    public F2ScriptDocumentReferenceType() : base(TypeId.ScriptType)
    {
    }

    public bool MemberAccessible(string member)
    {
        return Members.ContainsKey(member);
    }

    public ExpressionType MemberType(string member)
    {
        // The dictionary indexer throws KeyNotFoundException for an unknown name, so callers are
        // expected to check MemberAccessible first.
        return Members[member].MemberType;
    }

    public override bool Equals(object obj)
    {
        return obj is F2ScriptDocumentReferenceType;
    }

    public override int GetHashCode()
    {
        return typeof(F2ScriptDocumentReferenceType).GetHashCode();
    }
}
