/*
 * Implements Count for lists and sets. At type level, a list's optional lambda parameter takes the
 * list's item type, and sets are rejected if given any argument. At run time Invoke dispatches on
 * the runtime shape of the target. A plain enumerable or a value iterable is counted whole, or
 * filtered by a boolean predicate when one is passed. A set value returns the number of its
 * elements.
 */
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.F2.UIRules.Utility.Values;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.F2.UIRules.Utility.Methods;

public class CountMethod : LambdaParameterMethodBaseDefinition
{
    public override string Name => "Count";
    public override string Description => "Returns the number of elements in the list or selcted values in a set. Lists can be filtered with a condition.";

    public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds => new[]
    {
        ExpressionType.TypeId.List,
        ExpressionType.TypeId.Set
    };

    public override IReadOnlyList<ExpressionType> ExpectedParameterTypes => new[] {
        new ExpressionType(ExpressionType.TypeId.Lambda)
    };

    /// <summary>
    /// Only lists give the lambda a concrete parameter type. For any other target, such as a set,
    /// it is typed as unknown. For example, a list of integers gives x the integer type in Count(x
    /// =&gt; x &gt; 1).
    /// </summary>
    public override List<ExpressionType> GetLambdaParameterTypes(
        int i,
        ExpressionType thisType,
        IReadOnlyList<Expr> parameters,
        ExpressionConverter converter,
        IIdentifierResolver identifierInfo)
    {
        if (thisType is ListType listType)
        {
            return new List<ExpressionType> { listType.ItemType };
        }
        return new List<ExpressionType> { ExpressionType.UnknownType };
    }

    public override ExpressionType ExpectedLambdaReturnType()
    {
        return ExpressionType.BoolType;
    }

    /// <summary>
    /// The argument check for sets happens here, during type checking, so an invalid Count(...) on
    /// a set fails before evaluation. The error position spans from the first to the last argument.
    /// </summary>
    public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters)
    {
        if (self.Info.Type is SetType && parameters.Count() != 0)
            throw new EvaluationException("Parameter number mismatch: method Count on cannot be given any arguments when used on a set.",
                PosInfo.CombinePositions(parameters.First().Info.PosInfo, parameters.Last().Info.PosInfo));
        return ExpressionType.IntegerType;
    }

    protected override Interval<int> ExpectedNrOfParameters
    {
        get
        {
            return new Interval<int>(0, 2);
        }
    }

    public override object Invoke(object self, IReadOnlyList<object> parameters)
    {
        // The branch order matters. A value that is both an IEnumerable and an IValueIterable is
        // counted through the first branch.
        if (self is IEnumerable)
        {
            // With no arguments every element is counted. [1, 2, 3] gives 3.
            if (parameters.Count == 0)
                return ((IEnumerable)self).Cast<object>().Count();

            var genericEnumerable = parameters.First();
            if (genericEnumerable is not Func<object, object> predicate)
                throw new EvaluationException($"Method Count() called with unexpected parameter type: '{genericEnumerable?.GetType()}'.");
            // Each element is passed to the predicate, and the result is unboxed to bool. [1, 2,
            // 3] with x => x > 1 gives 2.
            return ((IEnumerable)self).Cast<object>().Count(x => (bool)predicate(x));
        }
        else if (self is IValueIterable iterable)
        {
            if (parameters.Count == 0)
                return iterable.Values.Count();

            // As in the list branch, a null or non-lambda argument is reported with its runtime
            // type. FirstOrDefault keeps the message itself from throwing.
            if (parameters.First() is not Func<object, object> predicate)
                throw new EvaluationException($"Method Count() called with unexpected parameter type: '{parameters.FirstOrDefault()?.GetType()}'.");
            return iterable.Values.Count(x => (bool)predicate(x));

        }
        else if (self is SetValue setValue)
        {
            //Set
            return setValue.Elements.Count;
        }
        else throw new EvaluationException($"Method Count() called on unexpected type: {self.GetType()}");
    }
}
