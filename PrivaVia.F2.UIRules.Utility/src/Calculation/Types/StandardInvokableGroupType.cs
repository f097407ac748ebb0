/*
 * Type of a named overload set whose FindBestOverload picks the invokable signature that fits a
 * list of argument types. CheckMatchFitness rejects a candidate whose arity differs or whose
 * argument neither equals nor converts to its parameter type. Otherwise it scores the candidate by
 * the number of conversions needed. Candidates are grouped by score, and the lowest-scoring group
 * is reduced to one result by SingleOrDefaultIfMultipleOrEmpty. Example: for args [A, B],
 * signature [A, B] scores 0, [C, B] scores 1 if A converts to C, and [A] is rejected, so the
 * score-0 group is used.
 */
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Linq;

namespace PrivaVia.F2.UIRules.Utility.Calculation.Types;

public class StandardInvokableGroupType : ExpressionType, ITypeInvokableGroup
{
    public StandardInvokableGroupType(string name, ExpressionTypeConverter typeConverter, IReadOnlyCollection<ITypeInvokable> groupMembers) : base(TypeId.ScriptType)
    {
        Name = name;
        GroupMembers = groupMembers;
        TypeConverter = typeConverter;
    }

    public string Name { get; }
    public IReadOnlyCollection<ITypeInvokable> GroupMembers { get; }
    public ExpressionTypeConverter TypeConverter { get; }
    /// <summary>
    /// The exact-match test relies on ExpressionType.Equals, which StandardInvokableType overrides
    /// to compare signatures structurally.
    /// </summary>
    public IEqualityComparer<ExpressionType> TypeComparer { get; } = EqualityComparer<ExpressionType>.Default;

    public StandardInvokableGroupType(string name, ExpressionTypeConverter typeConverter, params ITypeInvokable[] groupMembers) : this(name, typeConverter, (IReadOnlyCollection<ITypeInvokable>)groupMembers)
    { }

    /// <summary>
    /// Returns null when no group member accepts the argument list.
    /// </summary>
    public ITypeInvokable FindBestOverload(IReadOnlyList<ExpressionType> args)
    {
        // partition based on if argument list was compatible
        var compatibleOverloads = GroupMembers.Select(t => (CheckMatchFitness(args, t), t))
            .Choose(p => p.Item1.HasValue
                ? (p.Item1.Value, p.Item2)
                : ((int, ITypeInvokable)?)null);

        // group overloads by compatibility
        var orderedOverloads = compatibleOverloads
            .GroupBy(p => p.Item1, p => p.Item2)
            .ToList();

        if (orderedOverloads.Count == 0) return null;

        // return best match
        return orderedOverloads.MinBy((g1, g2) => g1.Key.CompareTo(g2.Key))
            .SingleOrDefaultIfMultipleOrEmpty();
    }

    private int? CheckMatchFitness(IReadOnlyList<ExpressionType> args, ITypeInvokable invokable)
    {
        // Arity must match exactly; this check has no optional or variadic parameters.
        if (args.Count != invokable.ArgTypes.Count)
            return null;

        int fitness = 0;
        // Pairs each argument with the parameter at the same position; the counts are already
        // known to be equal.
        foreach (var (src, target) in args.Zip(invokable.ArgTypes, (src, target) => (src, target)))
        {
            if (TypeComparer.Equals(src, target)) continue;
            // check if parameter can be converted to target type
            if (TypeConverter.CanConvertToExpectedType(target, src))
            {
                // Each needed conversion makes the candidate worse; a score of 0 means every
                // argument matched exactly.
                fitness++;
            }
            else
                return null;
        }

        return fitness;
    }
}
