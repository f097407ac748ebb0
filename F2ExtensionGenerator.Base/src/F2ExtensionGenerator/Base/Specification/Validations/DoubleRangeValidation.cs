/*
 * Range check for double values. A missing bound falls back to double.MinValue or double.MaxValue,
 * and the round-trip format is used so that the emitted literal parses back to the same double.
 */
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Properties;
using System;
using System.Globalization;

namespace F2ExtensionGenerator.Base.Specification.Validations
{
    public class DoubleRangeValidation : NumberRangeValidation
    {
        public override bool IsValidBound(object bound) => bound == null || bound is double && IsValidAsDouble((double)bound);

        public override string MinValueAsString()
        {
            double num = MinValue.HasValue ? MinValue.Value : double.MinValue;
            return num.ToString("r", CultureInfo.InvariantCulture);
        }

        public override string MaxValueAsString()
        {
            double num = MaxValue.HasValue ? MaxValue.Value : double.MaxValue;
            return num.ToString("r", CultureInfo.InvariantCulture);
        }

        public static bool AllowedForBaseType(ExpressionType type) => type.BaseType == ExpressionType.TypeId.Double;

        /// <summary>
        /// NaN fails both comparisons and infinities lie outside the range, so both are rejected.
        /// </summary>
        private static bool IsValidAsDouble(double d) => (d >= double.MinValue) && (d <= double.MaxValue);
    }
}
