/*
 * Range check for whole numbers, emitted as long literals with an L suffix. A missing bound falls
 * back to long.MinValue or long.MaxValue.
 */
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Properties;

namespace F2ExtensionGenerator.Base.Specification.Validations
{
    public class IntegerRangeValidation : NumberRangeValidation
    {
        public override bool IsValidBound(object bound) => bound == null || bound is double && IsValidAsLong((double)bound);

        public override string MinValueAsString() => AddLongPostfix(MinValue.HasValue ? ((long)MinValue.Value).ToString() : long.MinValue.ToString());

        public override string MaxValueAsString() => AddLongPostfix(MaxValue.HasValue ? ((long)MaxValue.Value).ToString() : long.MaxValue.ToString());

        public static bool AllowedForBaseType(ExpressionType type) => type.BaseType == ExpressionType.TypeId.Integer;

        private string AddLongPostfix(string longStr) => longStr + "L";

        /// <summary>
        /// The last test rejects fractions: 2.5 casts to 2, which is not equal to 2.5.
        /// </summary>
        private static bool IsValidAsLong(double d) => (d >= long.MinValue) && (d <= long.MaxValue) && ((long)d == d);
    }
}
