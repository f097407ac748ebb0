/*
 * Converts raw values, often strings, into the CLR values an expression type expects, and formats
 * values back to text. Coerce first turns null or "" into null or the type's default, then runs
 * the branch for the base type, and ends in a fallback for whatever no branch returned. The silent
 * flag governs failures: when set, unreadable values come back as their text or null; otherwise an
 * EvaluationException names the value and the expected type. Number and string conversions use the
 * invariant culture.
 */
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.F2.UIRules.Utility.Values;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PrivaVia.F2.UIRules.Utility
{
    public static class ValueConverter
    {
        /// <summary>
        /// Checks if this value is empty :
        /// 1) A non-zero number or a non-empty string - no
        /// 2) A date - no
        /// 3) A non-empty string list - no
        /// </summary>
        public static bool IsEmpty(object value)
        {
            // Only false counts as empty among booleans; numbers, including zero, and dates reach
            // the final null check and are not empty.
            if (value is bool b)
                return !b;
            if (value is string s)
                return string.IsNullOrEmpty(s);
            // Through covariance this matches lists of strings or other reference types, but not
            // lists of int or other value types, which count as non-empty even with no items.
            if (value is IEnumerable<object> l)
                return l.IsNullOrEmpty();
            if (value is SetValue set)
                return set.Elements.Count == 0;
            return value == null;
        }

        /// <summary>
        /// Tries to the convert the values to their "expected type" - they are often strings that need to be converted into dates etc.
        /// </summary>
        public static object Coerce(string name, object value, ExpressionType type, bool silent = false, bool nullable = true)
        {
            // first we handle null and unknown types
            if (nullable && (value == null || (value is string && (string)value == "")) && (silent || type.BaseType != ExpressionType.TypeId.Unknown))
                return null;
            // Null or "" gets here only when nullable is false, or when the type is Unknown and
            // silent is false. A known type then yields its default value, while Unknown goes on
            // to the fallback, which throws unless silent.
            if (type.BaseType != ExpressionType.TypeId.Unknown)
            {
                if (value == null)
                    return DefaultValues.GetValue(type);
                if (value is string && (string)value == "")
                    return DefaultValues.GetValue(type);
            }

            // Handle some special cases where to lowercase or 'typify' the values
            if (type.BaseType == ExpressionType.TypeId.Bool)
            {
                if (value is bool)
                    return (bool)value;
                // Text is matched without regard to case, so "TRUE" and "False" are both read.
                if (value is string && ((string)value).ToLower() == "true")
                    return true;
                if (value is string && ((string)value).ToLower() == "false")
                    return false;
                else
                {
                    // Silent failure sets value to null, which the fallback then returns as null.
                    if (!silent)
                        throw new EvaluationException(GetCouldNotEvaluateMessage(name, "boolean", value), (PosInfo)null);
                    // Otherwise, treat is as a proper NULL value
                    value = null;
                }
            }
            else if (type.BaseType == ExpressionType.TypeId.Integer)
            {
                if (IsIntegerType(value) || value is string)
                {
                    try
                    {
                        // Only integral types and strings holding a whole number are accepted, so
                        // a double 3.0 or the text "12.5" is rejected. The conversion error is
                        // swallowed, and in silent mode the fallback returns "12.5" as text.
                        return ConvertToInt64(value);
                    }
                    catch { }
                }
                if (!silent)
                    throw new EvaluationException(GetCouldNotEvaluateMessage(name, "integer", value), (PosInfo)null);
            }
            else if (type.BaseType == ExpressionType.TypeId.Decimal)
            {
                if (value is decimal || value is double || value is float || IsIntegerType(value) || value is string)
                {
                    try
                    {
                        // Any conversion error, such as non-numeric text or a double too large for
                        // decimal, is handled by the silent check below.
                        return ConvertToDecimal(value);
                    }
                    catch { }
                }
                if (!silent)
                    throw new EvaluationException(GetCouldNotEvaluateMessage(name, "decimal", value), (PosInfo)null);
            }
            else if (type.BaseType == ExpressionType.TypeId.Double)
            {
                if (value is double || value is float || value is decimal || IsIntegerType(value) || value is string)
                {
                    try
                    {
                        return ConvertToDouble(value);
                    }
                    catch { }
                }
                if (!silent)
                    throw new EvaluationException(GetCouldNotEvaluateMessage(name, "double", value), (PosInfo)null);
            }
            else if (type.BaseType == ExpressionType.TypeId.Date)
            {
                // Strings are parsed with the invariant culture; an unreadable string in silent
                // mode reaches the fallback and comes back unchanged.
                if (value is DateTime)
                    return (DateTime)value;
                else if (value is string && DateTime.TryParse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt))
                    return dt;
                else if (!silent)
                    throw new EvaluationException(GetCouldNotEvaluateMessage(name, "date/time", value), (PosInfo)null);
            }
            else if (type.BaseType == ExpressionType.TypeId.String || type.BaseType == ExpressionType.TypeId.Text)
            {
                // Dates are written in the sortable "s" pattern yyyy-MM-ddTHH:mm:ss, sets as
                // "name;a, b". Other values go through invariant Convert.ToString, so a bool gives
                // "True", unlike CoerceToString's "true".
                if (value is DateTime dt)
                    return dt.ToString("s");
                if (value is EMail email)
                    return email.ToString();
                if (value is PhoneNumber phno)
                    return phno.ToString();
                if (value is SetValue set)
                    return set.ToString();
                return ConvertToString(value);
            }
            else if (type.BaseType == ExpressionType.TypeId.Enumeration)
            {
                // The text is returned as is, without checking that it names an item of the
                // enumeration.
                if (value is string)
                    return value;
                if (!silent)
                    throw new EvaluationException(GetCouldNotEvaluateMessage(name, "enumeration", value), (PosInfo)null);
            }
            else if (type.BaseType == ExpressionType.TypeId.Document)
            {
                if (value is string)
                    return value;
                if (IsIntegerType(value))
                    return ConvertToString(value);
                if (!silent)
                    throw new EvaluationException(GetCouldNotEvaluateMessage(name, "document", value), (PosInfo)null);
            }
            else if (type.BaseType == ExpressionType.TypeId.Reference)
            {
                return (type as ReferenceType).ReferenceTypeDefinition.Coerce(name, value, silent);
            }
            else if (type.BaseType == ExpressionType.TypeId.Set)
            {
                if (value is SetValue)
                    return value;
                if (value is string)
                {
                    // Text such as "Colors;red, green" becomes a set named Colors holding red and
                    // green, and "Colors;" gives an empty set. Items go through
                    // AddValuesFromString, which checks nothing against an enumeration, and the
                    // name before ';' is not trimmed.
                    string setText = value as string;
                    int idx = setText.IndexOf(';');

                    // This is an invalid string, there no separator, treat this as invalid
                    if (idx < 0)
                    {
                        if (!silent)
                            throw new EvaluationException($"Could not coerce string value into a set value - expected '<typename>; <item1>,<item2>,...' but got '{setText}'.", (PosInfo)null);
                        return value;
                    }


                    string enumName = setText.Substring(0,idx);
                    var setValue = new SetValue(new EnumerationType(enumName, new List<EnumerationItem>()));
                    if (idx + 1 < setText.Length)
                    {
                        setValue.AddValuesFromString(setText.Substring(idx + 1));
                    }

                    return setValue;
                }
            }
            else if (type.BaseType == ExpressionType.TypeId.List)
            {
                // Only a list of dictionaries passes; any other value falls to the fallback.
                if (value is List<Dictionary<string,object>>)
                    return value;
            }

            // Nothing left to try
            if (silent)
                return value != null ? value.ToString() : null;

            // Non-silent calls end here when no branch returned or threw, for example a Set type
            // given a number or an Unknown type given any value; silent calls got the value's
            // text, or null, just above.
            string typeName = ConvertToString(value ?? "null");
            throw new EvaluationException($"{name}: Unknown type '{type}' (with value '{typeName}' of type '{value?.GetType().Name ?? "?"}').", (PosInfo)null);
        }

        public static string CoerceToString(object value)
        {
            if (value == null)
                return null;
            // Bools are written lowercase and dates in the "s" pattern, so Coerce can read the
            // text back.
            if (value is bool)
                return (bool)value ? "true" : "false";
            if (value is DateTime)
                return ((DateTime)value).ToString("s");
            return ConvertToString(value);
        }

        /// <summary>
        /// Checks the exact boxed type, so char, decimal and floating-point values are not integers
        /// here.
        /// </summary>
        private static bool IsIntegerType(object value)
        {
            return value is int || value is long ||
                value is byte || value is short || value is sbyte ||
                value is uint || value is ulong || value is ushort;
        }

        private static long ConvertToInt64(object value)
        {
            // These Convert helpers throw on unreadable or out-of-range input; Coerce catches
            // those errors.
            return Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        private static double ConvertToDouble(object value)
        {
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        private static decimal ConvertToDecimal(object value)
        {
            return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        }

        private static string ConvertToString(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static string GetCouldNotEvaluateMessage(string identifier, string expectedType, object actualValue)
        {
            var actualValueText = ConvertToString(actualValue);
            return $"{identifier}: Could not evaluate {expectedType} value from {actualValue.GetType().Name} value '{actualValueText}'.";
        }

    }
}
