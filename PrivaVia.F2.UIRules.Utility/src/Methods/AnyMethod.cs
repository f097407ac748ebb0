/*
 * Implements the Any list method for rule expressions. It checks types the same way as All: the
 * lambda must return a boolean, and the method yields a boolean. Invoke runs the predicate over
 * the list's elements and returns true as soon as one element satisfies it.
 */
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.F2.UIRules.Utility.Methods;

public class AnyMethod : ListMethodBase
{

    public override string Name => "Any";
    public override string Description => "Returns true if any element in the list satisfy the condition.";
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
            // The pattern test also fails for null. The null-conditional keeps the message from
            // throwing, and the type then shows as empty quotes.
            if (genericEnumerable is not Func<object, object> predicate)
                throw new EvaluationException($"Method Any() called with unexpected type: '{genericEnumerable?.GetType()}'.");
            // Each predicate result is unboxed to bool. LINQ Any stops at the first match and
            // returns false for an empty list: [1, 5] with x => x > 2 stops at 5 and gives true.
            return ((IEnumerable)self).Cast<object>().Any(x => (bool)predicate(x));

        }
        else throw new EvaluationException($"Method Any() called on unexpected type: {self.GetType()}");
    }
}
