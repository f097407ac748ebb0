/*
 * Signature type for a callable: ordered argument types and a return type, always named
 * "Invokable". Equality is structural, so any ITypeInvokable with an equal return type and the
 * same argument types in the same order compares equal.
 */
using PrivaVia.Comparison;
using PrivaVia.Linq;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.Utility.Calculation.Types;

public class StandardInvokableType : ExpressionType, ITypeInvokable
{
    public string Name => "Invokable";
    public IReadOnlyList<ExpressionType> ArgTypes { get; }
    public ExpressionType ReturnType { get; }

    public StandardInvokableType(IReadOnlyList<ExpressionType> argTypes, ExpressionType returnType) : base(TypeId.ScriptType)
    {
        ArgTypes = argTypes;
        ReturnType = returnType;
    }

    public override bool Equals(object? obj)
    {
        if (obj is not ITypeInvokable other)
            return false;

        return Equals(ReturnType, other.ReturnType) && ArgTypes.SequenceEqual(other.ArgTypes);
    }

    public override int GetHashCode()
    {
        // Combines seed 10007 with ReturnType and the sequence hash of ArgTypes, the same parts
        // that Equals compares.
        return 10007.HashWith(ReturnType)
            .HashWith(ArgTypes.SequenceHashCode());
    }
}
