/*
 * Implements the All list method for rule expressions. At type level it declares a boolean result
 * and requires the lambda argument to return a boolean. At run time Invoke applies the compiled
 * predicate to each element of the list it is called on and reports whether every element passed.
 */
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.F2.UIRules.Utility.Methods;

public class AllMethod : ListMethodBase
{

    public override string Name => "All";
    public override string Description => "Returns true if all elements in the list satisfies the condition.";
    public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters) => ExpressionType.BoolType;

    public override ExpressionType ExpectedLambdaReturnType()
    {
        return ExpressionType.BoolType;
    }

    protected override Interval<int> ExpectedNrOfParameters
    {
        get
        {
            return new Interval<int>(1, 2);
        }
    }



    public override object Invoke(object self, IReadOnlyList<object> parameters)
    {
        if (self is IEnumerable)
        {
            var genericEnumerable = parameters.First();
            // The pattern test also fails for null. The null-conditional in the message then
            // prints empty quotes instead of throwing a second exception.
            if (genericEnumerable is not Func<object, object> predicate)
                throw new EvaluationException($"Method All() called with unexpected type: '{genericEnumerable?.GetType()}'.");
            // The predicate's result is unboxed to bool, so a lambda yielding any other type
            // throws InvalidCastException. LINQ All stops at the first false element and returns
            // true for an empty list: [] gives true, and [1, 5] with x => x > 2 stops at 1 and
            // gives false.
            return ((IEnumerable)self).Cast<object>().All(x => (bool)predicate(x));

        }
        else throw new EvaluationException($"Method All() called on unexpected type: {self.GetType()}");
    }
}
