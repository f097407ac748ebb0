/*
 * Supplies default values for rule expression types in two forms. GetExpr wraps a default
 * ConstantValue in a constant expression for a TypeId, and GetValue returns a plain runtime object
 * for an ExpressionType. The Coerce helpers map null to the same defaults. GetSetValues turns a
 * comma-separated string into keyed model updates.
 */
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.F2.UIRules.Utility.Types
{
    public static class DefaultValues
    {
        /// <summary>
        /// Text, Enumeration and Document all reuse the String default. Any TypeId not listed, such
        /// as List or Record, produces a constant whose value is null.
        /// </summary>
        public static Expr GetExpr(ExpressionType.TypeId t)
        {
            ConstantValue val;
            if (t == ExpressionType.TypeId.Bool)
                val = ConstantValue.Bool.Default;
            else if (t == ExpressionType.TypeId.Integer)
                val = ConstantValue.Long.Default;
            else if (t == ExpressionType.TypeId.Decimal)
                val = ConstantValue.Decimal.Default;
            else if (t == ExpressionType.TypeId.Double)
                val = ConstantValue.Double.Default;
            else if (t == ExpressionType.TypeId.String || t == ExpressionType.TypeId.Text)
                val = ConstantValue.String.Default;
            else if (t == ExpressionType.TypeId.Enumeration)
                val = ConstantValue.String.Default;
            else if (t == ExpressionType.TypeId.Document)
                val = ConstantValue.String.Default;
            else if (t == ExpressionType.TypeId.Date)
                val = ConstantValue.DateTime.Default;
            else
                val = null;

            // The expression's type is always a fresh ExpressionType built from the bare id, so
            // richer details of the requested type are not carried over.
            return new Expr.Constant(null, val, new ExpressionType(t), null);
        }

        public static object GetValue(ExpressionType type)
        {
            // A type that supplies its own default through ITypeHasDefaultValue takes precedence
            // over the BaseType switch.
            if (type is ITypeHasDefaultValue typeWithDefault)
                return typeWithDefault.DefaultValue;
            switch (type.BaseType)
            {
                case ExpressionType.TypeId.Bool: return false;
                // Integers default to a boxed long, not an int, matching the Long constant
                // representation.
                case ExpressionType.TypeId.Integer: return (long)0;
                case ExpressionType.TypeId.Decimal: return 0M;
                case ExpressionType.TypeId.Double: return 0D;
                case ExpressionType.TypeId.String: return "";
                case ExpressionType.TypeId.Text: return "";
                case ExpressionType.TypeId.EMail: return new EMail();
                case ExpressionType.TypeId.PhoneNumber: return new PhoneNumber();
                case ExpressionType.TypeId.Enumeration: return "";
                case ExpressionType.TypeId.Date: return ConstantValue.DateTime.DefaultValue;
                case ExpressionType.TypeId.TimeSpan: return new TimeSpan();
                // A list defaults to an empty array of row dictionaries, and any base type not
                // listed gives null.
                case ExpressionType.TypeId.List: return Array.Empty<IReadOnlyDictionary<string, object>>();
                default: return null;
            }
        }

        #region Default values for type coercion

        public static int CoerceInt(int? i) { return i.GetValueOrDefault(); }

        public static long CoerceInt(long? l) { return l.GetValueOrDefault(); }

        public static double CoerceDouble(double? d) { return d.GetValueOrDefault(); }

        public static decimal CoerceDecimal(decimal? m) { return m.GetValueOrDefault(); }

        /// <summary>
        /// Unlike the other helpers, a null date becomes ConstantValue.DateTime.DefaultValue rather
        /// than default(DateTime), which keeps it consistent with GetValue.
        /// </summary>
        public static DateTime CoerceDateTime(DateTime? dt) { return dt ?? ConstantValue.DateTime.DefaultValue; }

        public static TimeSpan CoerceTimeSpan(TimeSpan? ts) { return ts.GetValueOrDefault(); }

        public static string CoerceString(string s) { return s ?? ""; }

        /// <summary>
        ///   Generate a sequence of updates on the model based on a comma separated string
        /// </summary>
        public static Dictionary<string, object> GetSetValues(string propertyName, string value)
        {
            // For example, propertyName "Color" with value "red, blue" yields "Model_Color_red"
            // mapped to "red" and "Model_Color_blue" mapped to "blue". A null value is treated as
            // an empty string.
            var updates = new Dictionary<string, object>();
            var values = CoerceString(value);
            // Each piece is trimmed, and pieces that fail IdentifierValidation are dropped
            // silently rather than reported.
            var trimmedValues = values.Split(',').Select(v => v.Trim()).Where(v => IdentifierValidation.IdentifierIsValid(v, IdentifierValidation.MaxIdentifierLength));
            foreach (var v in trimmedValues)
            {
                // Assigning through the indexer means a repeated value, such as "red, red",
                // produces a single entry instead of throwing.
                updates["Model_" + propertyName + "_" + v] = v;
            }
            return updates;
        }

        #endregion Default values for type coercion
    }
}
