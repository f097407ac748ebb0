/*
 * List method that filters a collection with a lambda. During type checking it tells the converter
 * which types the lambda parameters get. At evaluation it applies the compiled predicate to each
 * element and returns the matches as a new list, typed the same as the receiver.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Utility;

namespace PrivaVia.F2.UIRules.Utility.Methods
{
    public class WhereMethod : ListMethodBase
    {
        #region Public Methods

        public override ExpressionType ExpectedLambdaReturnType() => ExpressionType.BoolType;

        public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters) => self.Info.Type;

        public override List<ExpressionType> GetLambdaParameterTypes(int i, ExpressionType thisType,
            IReadOnlyList<Expr> parameters, ExpressionConverter converter, IIdentifierResolver identifierInfo)
        {
            // Only an unbound lambda argument gets parameter types; any other argument falls
            // through to the empty list.
            if (parameters.ElementAt(i) is Expr.UnboundLambda lambda)
            {
                var defaultParameterTypes = base.GetLambdaParameterTypes(i, thisType, parameters, converter,
                    identifierInfo);
                if (lambda.Item1.Count == 1) // x=>expr
                    return defaultParameterTypes;
                // A two-parameter lambda gets the element type plus Integer for the index. Concat
                // keeps both entries, even when the element type is already Integer.
                if (lambda.Item1.Count == 2) // (x,index)=>expr
                    return defaultParameterTypes
                        .Concat(new List<ExpressionType>
                        {
                            ExpressionType.IntegerType
                        })
                        .ToList()
                        ;
            }

            // Lambdas with zero or more than two parameters also end up here with no types.
            return new List<ExpressionType>(0);
        }

        public override object Invoke(object self, IReadOnlyList<object> parameters)
        {
            // The receiver must be enumerable. The error carries no position because none is
            // available at this point.
            if (self is not IEnumerable en)
                throw new EvaluationException($"Method Where() called on unexpected type: {self.GetType()}", (PosInfo)null);

            // First throws InvalidOperationException if no argument was passed.
            var lambdaExpression = parameters.First();
            // The delegate shape picks the form. A one-argument predicate wins, and a two-argument
            // one receives the element and its index.
            var predicate = lambdaExpression as Func<object, object>;
            var predicateWithIndex = lambdaExpression as Func<object, object, object>;

            if (predicate == null && predicateWithIndex == null)
                throw new EvaluationException($"Method Where() called with unexpected type: '{lambdaExpression?.GetType()}'.", (PosInfo)null);

            // Post-increment passes the current value and then advances, so for elements a, b, c
            // the index arguments are 1, 2 and 3. It advances only on the two-argument path.
            var index = 1L; // Use 1-indexed
            // ToList runs the filter once, right here. A lazy sequence would rerun the predicate
            // on every enumeration and keep advancing the captured index. Each predicate result is
            // cast to bool, so a non-bool result throws InvalidCastException.
            var filtered = en
                .Cast<object>()
                .Where(x => predicate != null ? (bool)predicate(x) : (bool)predicateWithIndex(x, index++))
                .ToList();

            return filtered;

        }

        #endregion

        #region Public Properties

        public override string Name => "Where";
        public override string Description => "Returns a filtered list containing only the records matching the given condition.";

        protected override Interval<int> ExpectedNrOfParameters => new Interval<int>(1, 2);

        #endregion
    }
}
