/*
 * Exposes a TimeSpan class type to rule expressions with a single FromDays method. The class holds
 * its method definitions in a per-instance dictionary, and Methods wraps that dictionary in a new
 * MethodRepository on each access. FromDays range-checks the day count as a long and only then
 * builds the TimeSpan.
 */
using PrivaVia.F2.UIRules.Utility.Methods;
using System;
using System.Collections.Generic;

namespace PrivaVia.F2.UIRules.Utility.Types;

internal class TimeSpanClassType : IClassTypeDefinition
{
    public string Name => "TimeSpan";

    /// <summary>
    /// A new repository is created on every read, but all of them share the same dictionary
    /// instance.
    /// </summary>
    public MethodRepository Methods => new(MethodDefinitions);

    private Dictionary<string, MethodBaseDefinition> MethodDefinitions { get; } = new Dictionary<string, MethodBaseDefinition>
    {
        ["FromDays"] = new FromDaysMethod()
    };
}

public class FromDaysMethod : ParameterMethodBaseDefinition
{
    public override string Name => "FromDays";
    public override string Description => "Returns a timespan of the given number of days.";
    /// <summary>
    /// The method is called on the class itself, so Invoke never uses self.
    /// </summary>
    public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds => new[] { ExpressionType.TypeId.Class };
    public override IReadOnlyList<ExpressionType> ExpectedParameterTypes => new[] { ExpressionType.IntegerType };
    protected override PrivaVia.Utility.Interval<int> ExpectedNrOfParameters => new(1, 2);

    public override ExpressionType ReturnType(ExpressionConversion.Expr self, IReadOnlyList<ExpressionConversion.Expr> parameters) =>
        ExpressionType.TimeSpanType;

    public override object Invoke(object self, IReadOnlyList<object> parameters)
    {
        var nrOfDays = Convert.ToInt64(GetParameterOrDefaultValue(parameters[0], typeof(long)));
        // The check runs on the long value before narrowing, so Convert.ToInt32 below cannot
        // overflow. TimeSpan.MaxValue.Days is 10675199. A whole day count equal to it still fits,
        // because MaxValue extends a few hours beyond that day.
        if (nrOfDays > TimeSpan.MaxValue.Days)
            throw new EvaluationException($"Maximum input for TimeSpan.FromDays() is {TimeSpan.MaxValue.Days}, but got {nrOfDays}");
        if (nrOfDays < TimeSpan.MinValue.Days)
            throw new EvaluationException($"Minimum input for TimeSpan.FromDays() is {TimeSpan.MinValue.Days}, but got {nrOfDays}");
        // A day count of 3 gives a TimeSpan of 3.00:00:00. -10675199 also fits, because MinValue
        // likewise lies a few hours below it.
        return new TimeSpan(Convert.ToInt32(nrOfDays), 0, 0, 0);
    }
}
