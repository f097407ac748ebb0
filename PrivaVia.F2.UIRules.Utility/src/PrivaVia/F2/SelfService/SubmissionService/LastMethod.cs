/*
 * Defines the list method Last. Its metadata lets the checker accept it on List values, with an
 * optional bool-returning lambda whose parameter has the list's item type, and types the result as
 * that item type. At run time Invoke turns an IEnumerable or an IValueIterable receiver into a
 * sequence of objects and hands it to one helper. The helper returns the last element, or the last
 * one the predicate accepts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Utility;

namespace PrivaVia.F2.SelfService.SubmissionService
{
    public class LastMethod : LambdaParameterMethodBaseDefinition
    {
        // The name of the method when invoked via the user interface
        public override string Name => "Last";

        public override string Description => "Returns the last element in the list.";

        // The type that the right hand side of object must evaluate to, 
        // in order for this definition to be accepted as a method candidate
        public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds => new[] { ExpressionType.TypeId.List };

        public override IReadOnlyList<ExpressionType> ExpectedParameterTypes => new[] { new ExpressionType(ExpressionType.TypeId.Lambda) };

        protected override Interval<int> ExpectedNrOfParameters => new Interval<int>(0, 2);
        public override ExpressionType ExpectedLambdaReturnType() => ExpressionType.BoolType;

        public override List<ExpressionType> GetLambdaParameterTypes(int i, ExpressionType thisType, IReadOnlyList<Expr> exprs, ExpressionConverter exprConv, IIdentifierResolver identifierInfo)
        {
            // The single lambda parameter gets the list's item type; a receiver type that is not a
            // ListType makes the cast throw InvalidCastException.
            return new List<ExpressionType>() { ((ListType)thisType).ItemType };
        }

        private object InvokeHelper<T>(IEnumerable<T> self, IReadOnlyList<object> parameters)
        {
            // An empty sequence returns null before the arguments are checked, even when a
            // predicate or extra arguments are given.
            if (self.Count() == 0) return null;
            else if (parameters.Count == 0) return self.Last();
            else if (parameters.Count == 1)
            {
                if (!(parameters[0] is Func<object, object> firstParameter))
                    throw new EvaluationException($"Method {Name} called with unexpected type: '{parameters[0]?.GetType()}'", (PosInfo)null);
                // The predicate's result is cast to bool, so a lambda returning anything else
                // throws. For example, [1,5,3] with n => n > 2 returns 3, and with n => n > 9 it
                // returns null.
                return self.LastOrDefault(n => (bool)firstParameter(n));
            }
            else throw new EvaluationException($"Method {Name} called with unexpected number of arguments", (PosInfo)null);
        }

        // Calculates the resulting value of the method invocation
        public override object Invoke(object self, IReadOnlyList<object> parameters)
        {
            // IEnumerable is tested first, so a receiver implementing both interfaces takes that
            // path.
            if (self is IEnumerable)
                return InvokeHelper(((IEnumerable)self).Cast<object>(), parameters);
            else if (self is IValueIterable)
                return InvokeHelper<object>(((IValueIterable)self).Values, parameters);
            else
                throw new EvaluationException($"Method {Name} called on unexpected type: '{self.GetType()}'", (PosInfo)null);
        }

        // Calculates the resulting type of the method invocation
        public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters)
        {
            var expressionType = self.Info.Type;
            if (expressionType is ListType t)
                return t.ItemType;
            return ExpressionType.UnknownType;
        }
    }
}
