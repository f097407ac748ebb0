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
    /// <summary>
    /// List method "First": with no argument returns the first item, with one boolean lambda
    /// returns the first item the lambda accepts.
    /// </summary>
    public class FirstMethod : LambdaParameterMethodBaseDefinition
    {
        // The name of the method when invoked via the user interface
        public override string Name => "First";

        public override string Description => "Returns the first element in the list.";

        // The type that the right hand side of object must evaluate to, 
        // in order for this definition to be accepted as a method candidate
        public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds => new[] { ExpressionType.TypeId.List };

        public override IReadOnlyList<ExpressionType> ExpectedParameterTypes => new[] { new ExpressionType(ExpressionType.TypeId.Lambda) };

        /// <summary>
        /// The interval allows up to two parameters, but InvokeHelper rejects anything beyond one
        /// argument at evaluation time.
        /// </summary>
        protected override Interval<int> ExpectedNrOfParameters => new Interval<int>(0, 2);

        private object InvokeHelper<T>(IEnumerable<T> self, IReadOnlyList<object> parameters)
        {
            // An empty list yields null before any lambda runs, so First on an empty list never
            // throws. Count() walks the whole sequence when it is not a collection.
            if (self.Count() == 0) return null;
            else if (parameters.Count == 0) return self.First();
            else if (parameters.Count == 1)
            {
                if (!(parameters[0] is Func<object, object> firstParameter))
                    throw new EvaluationException($"Method {Name} called with unexpected type: '{parameters[0]?.GetType()}'", (PosInfo)null);
                // The lambda result is cast to bool, so a lambda returning null or a non-bool
                // throws here; no match gives null.
                return self.FirstOrDefault(n => (bool)firstParameter(n));
            }
            else throw new EvaluationException($"Method {Name} called with unexpected number of arguments", (PosInfo)null);
        }

        // Calculates the resulting value of the method invocation
        public override object Invoke(object self, IReadOnlyList<object> parameters)
        {
            // Order matters: a value that is both IEnumerable and IValueIterable is treated as
            // IEnumerable.
            switch (self)
            {
                case IEnumerable e:
                    return InvokeHelper(e.Cast<object>(), parameters);
                case IValueIterable v:
                    return InvokeHelper<object>(v.Values, parameters);
                default:
                    // A null self does not match either case, so GetType() here throws a
                    // NullReferenceException instead of an EvaluationException.
                    throw new EvaluationException($"Method {Name} called on unexpected type: '{self.GetType()}'", (PosInfo)null);
            }
        }

        // Calculates the resulting type of the method invocation
        public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters)
        {
            var expressionType = self.Info.Type;
            if (expressionType is ListType t)
                return t.ItemType;
            return ExpressionType.UnknownType;
        }

        // Returns the types of the parameters of the lambda expression
        public override List<ExpressionType> GetLambdaParameterTypes(int i, ExpressionType thisType, IReadOnlyList<Expr> exprs, ExpressionConverter exprConv, IIdentifierResolver identifierInfo)
        {
            // Assumes thisType is a ListType; any other type makes this cast throw. The lambda
            // receives one parameter typed as the list item.
            return new List<ExpressionType>() { ((ListType)thisType).ItemType };
        }

        public override ExpressionType ExpectedLambdaReturnType() => ExpressionType.BoolType;
    }
}
