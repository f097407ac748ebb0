/*
 * Defines the rule language's "Math" class with Floor, Ceiling and Abs, registered by name in a
 * dictionary that each read of Methods wraps in a new MethodRepository. The abstract base fixes
 * one contract for all three: a Class receiver, a Decimal parameter type and a Decimal result.
 * Each Invoke unboxes the first argument as a decimal and throws EvaluationException for any other
 * runtime type. It then applies the matching System.Math function.
 */
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;

namespace PrivaVia.F2.UIRules.Utility.Types
{
    internal class MathClassType : IClassTypeDefinition
    {
        public string Name => "Math";

        public MethodRepository Methods => new MethodRepository(MethodDefinitions);
        private Dictionary<string, MethodBaseDefinition> MethodDefinitions { get; } = new Dictionary<string, MethodBaseDefinition>
        {
             { "Floor", new FloorMathMethod() },
             { "Ceiling", new CeilingMathMethod() },
             { "Abs", new AbsMathMethod() },
        };
    }

    public abstract class MathBaseDecimalDefinition : ParameterMethodBaseDefinition
    {
        /// <summary>
        /// Every Math method is called on the class itself, never on a value.
        /// </summary>
        public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds => new ExpressionType.TypeId[]
        {
            ExpressionType.TypeId.Class
        };

        protected override PrivaVia.Utility.Interval<int> ExpectedNrOfParameters => new(1, 2);

        public override IReadOnlyList<ExpressionType> ExpectedParameterTypes => new[]
        {
             ExpressionType.DecimalType,
        };

        /// <summary>
        /// The result is always decimal, even though Floor and Ceiling give whole numbers. For
        /// example, Floor(2.7) returns 2 as a decimal.
        /// </summary>
        public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters)
        {
            return ExpressionType.DecimalType;
        }
    }

    /// <summary>
    /// Returns the largest integer less than or equal to the given parameter.
    /// </summary>
    public class FloorMathMethod : MathBaseDecimalDefinition
    {
        public override string Name => "Floor";
        public override string Description => "Returns the largest integer less than or equal to the given parameter.";

        public override object Invoke(object self, IReadOnlyList<object> parameters)
        {
            decimal d;
            // Only a boxed decimal passes. A boxed long or double goes to the throw instead of
            // being converted.
            if (parameters[0] is decimal decValue)
            {
                d = decValue;
            }
            else
                throw new EvaluationException($"Method Math.{Name} called on unexpected type: {parameters[0].GetType()}");
            // Rounds toward negative infinity: 2.5 gives 2 and -2.5 gives -3.
            return Math.Floor(d);
        }
    }

    /// <summary>
    /// Returns the smallest integer greater than or equal to the given parameter.
    /// </summary>
    public class CeilingMathMethod : MathBaseDecimalDefinition
    {
        public override string Name => "Ceiling";
        public override string Description => "Returns the smallest integer greater than or equal to the given parameter.";

        public override object Invoke(object self, IReadOnlyList<object> parameters)
        {
            decimal d;
            if (parameters[0] is decimal decValue)
            {
                d = decValue;
            }
            else
                throw new EvaluationException($"Method Math.{Name} called on unexpected type: {parameters[0].GetType()}");
            // Rounds toward positive infinity: 2.1 gives 3 and -2.5 gives -2.
            return Math.Ceiling(d);
        }
    }

    /// <summary>
    /// Returns the absolute value of the given parameter.
    /// </summary>
    public class AbsMathMethod : MathBaseDecimalDefinition
    {
        public override string Name => "Abs";
        public override string Description => "Returns the absolute value of the given parameter.";

        public override object Invoke(object self, IReadOnlyList<object> parameters)
        {
            decimal d;
            if (parameters[0] is decimal decValue)
            {
                d = decValue;
            }
            else
                throw new EvaluationException($"Method Math.{Name} called on unexpected type: {parameters[0].GetType()}");
            // Drops the sign, so -3.25 gives 3.25.
            return Math.Abs(d);
        }
    }
}
