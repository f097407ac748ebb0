/*
 * Defines the rule language's "DateTime" class and its two methods, New and Now, which are
 * registered by name in a dictionary. Each read of Methods wraps that same dictionary in a new
 * MethodRepository. New does its checking at type-check time: every argument must be an integer
 * constant, and together they must form a real calendar date. Its Invoke can then build the date
 * without any further checks. Now returns today's date. Both methods expect a Class receiver and
 * report DateType as their result.
 */
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Methods;
using System;
using System.Collections.Generic;

namespace PrivaVia.F2.UIRules.Utility.Types
{
    internal class DateTimeClassType : IClassTypeDefinition
    {
        public string Name => "DateTime";

        /// <summary>
        /// A new repository is built on every access, but all of them share the one
        /// MethodDefinitions dictionary instance.
        /// </summary>
        public MethodRepository Methods => new MethodRepository(MethodDefinitions);
        private Dictionary<string, MethodBaseDefinition> MethodDefinitions { get; } = new Dictionary<string, MethodBaseDefinition>
        {
             { "New", new NewDateTimeMethod() },
             { "Now", new NowDateTimeMethod() }
        };
    }

    /// <summary>
    /// Returns a new date specified by the parameters: year, month and day.
    /// </summary>
    public class NewDateTimeMethod : ParameterMethodBaseDefinition
    {
        public override string Name => "New";
        public override string Description => "Returns a new date specified by the parameters: year, month and day.";

        public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds => new ExpressionType.TypeId[]
        {
            ExpressionType.TypeId.Class
        };

        public override IReadOnlyList<ExpressionType> ExpectedParameterTypes => new[]
        {
             ExpressionType.IntegerType,
             ExpressionType.IntegerType,
             ExpressionType.IntegerType,
        };

        protected override PrivaVia.Utility.Interval<int> ExpectedNrOfParameters => new(3, 4);

        public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters) => ExpressionType.DateType;

        /// <summary>
        /// Runs the base parameter check first, then validates the resulting expressions. Error
        /// positions are taken from the original parameters list at the same index.
        /// </summary>
        public override List<Expr> TypeCheckParameters(List<Expr> parameters, IIdentifierResolver identifierInfo)
        {
            var p = base.TypeCheckParameters(parameters, identifierInfo);

            // Verify limits of all parameters
            var constVals = new long[3];
            for (int i = 0; i < p.Count; i++)
            {
                // Only a Constant holding a Long is accepted here. Any other expression form
                // throws, even if it would evaluate to an integer.
                if (p[i] is Expr.Constant e && e.Item is ConstantValue.Long l)
                    constVals[i] = l.Value;
                else
                    throw new EvaluationException("All parameters for DateTime.New() must be integers. Expressions are not allowed.", parameters[i].Info.PosInfo);
            }

            // Years 1 to 9999 match the range System.DateTime supports, so the DaysInMonth call
            // below and the constructor in Invoke cannot fail on the year.
            if ((constVals[0] < 1) || (constVals[0] > 9999))
                throw new EvaluationException($"The years parameter for DateTime.New() must be between 1 and 9999, but was {constVals[0]}.", parameters[0].Info.PosInfo);
            if ((constVals[1] < 1) || (constVals[1] > 12))
                throw new EvaluationException($"The months parameter for DateTime.New() must be between 1 and 12, but was {constVals[1]}.", parameters[1].Info.PosInfo);
            // The day limit depends on both year and month. For example, year 2024 with month 2
            // allows up to 29, while 2023 with month 2 allows only 28, so day 29 is rejected
            // there. The int casts are bounded by the checks above.
            if ((constVals[2] < 1) || (constVals[2] > DateTime.DaysInMonth((int)constVals[0], (int)constVals[1])))
                throw new EvaluationException("The days parameter for DateTime.New() does not match the number of days in the month.", parameters[2].Info.PosInfo);

            return p;
        }

        /// <summary>
        /// Relies on TypeCheckParameters having validated the values. Convert.ToInt32 turns the
        /// boxed long constants back into ints.
        /// </summary>
        public override object Invoke(object self, IReadOnlyList<object> parameters)
        {
            var year = Convert.ToInt32(parameters[0]);
            var month = Convert.ToInt32(parameters[1]);
            var day = Convert.ToInt32(parameters[2]);
            return new DateTime(year, month, day);
        }
    }

    /// <summary>
    /// Returns the current date.
    /// </summary>
    public class NowDateTimeMethod : MethodBaseDefinition
    {
        public override string Name => "Now";
        public override string Description => "Returns the current date.";

        public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds => new ExpressionType.TypeId[]
        {
            ExpressionType.TypeId.Class
        };

        public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters) => ExpressionType.DateType;

        public override object Invoke(object self, IReadOnlyList<object> parameters)
        {
            // DateTime.Today is the local date with the time set to 00:00, so the result carries
            // no time of day.
            return System.DateTime.Today;
        }
    }
}
