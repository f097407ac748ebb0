/*
 * Range check for decimal values, whose bounds are written as quoted invariant-culture strings. A
 * missing bound falls back to decimal.MinValue or decimal.MaxValue.
 */
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Properties;
using System;
using System.Globalization;

namespace F2ExtensionGenerator.Base.Specification.Validations
{
    public class DecimalRangeValidation : NumberRangeValidation
    {
        /// <summary>
        /// These decimal bounds hide the inherited double ones. isValidRange and the string methods
        /// in this class read the decimal versions.
        /// </summary>
        public decimal? MinValue { get; set; }

        public decimal? MaxValue { get; set; }

        public override bool IsValidBound(object bound) => bound == null || bound is decimal && IsValidAsDecimal((decimal)bound);

        public override string MinValueAsString()
        {
            decimal num = MinValue.HasValue ? MinValue.Value : decimal.MinValue;
            // Example: MinValue 1.5 gives "1.5" with the quotes included. The invariant culture
            // keeps the dot as the separator whatever the machine's locale.
            return string.Format("\"{0}\"", num.ToString(CultureInfo.InvariantCulture));
        }

        public override string MaxValueAsString()
        {
            decimal num = MaxValue.HasValue ? MaxValue.Value : decimal.MaxValue;
            return string.Format("\"{0}\"", num.ToString(CultureInfo.InvariantCulture));
        }

        public static bool AllowedForBaseType(ExpressionType type) => type.BaseType == ExpressionType.TypeId.Decimal;

        private static bool IsValidAsDecimal(decimal d) => (d >= decimal.MinValue) && (d <= decimal.MaxValue);

        public override bool isValidRange() => (MinValue == null) || (MaxValue == null) || (MinValue <= MaxValue);
    }
}
