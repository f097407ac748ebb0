/*
 * Defines the built-in methods that rule expressions can call on a value, and the repositories
 * that look them up by name. A call is first resolved through MethodRepository.TryGetMethod, which
 * checks the receiver's base type against the definition's ExpectedTypeIds. Type checking then
 * runs TypeCheckParameters, which validates the argument count and wraps arguments that need
 * conversion in Expr.ConvertTo. At evaluation, Invoke receives the runtime receiver and argument
 * values. String methods go through StringMethodBase, which checks that the receiver is a string
 * before calling InvokeMethod, and they read arguments with GetParameterOrDefaultValue, so a null
 * argument becomes a zero or empty default.
 */
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PrivaVia.F2.UIRules.Utility.Methods
{
    /// <summary>
    /// Name-keyed registry of method definitions. A lookup succeeds only when the name is present
    /// and the definition also accepts the receiver's type.
    /// </summary>
    public class MethodRepository : IMethodRepository
    {
        /// <summary>
        /// Keys are the names that expression code calls. The dictionary uses the default
        /// case-sensitive ordinal comparer, so "toupper" does not find "ToUpper".
        /// </summary>
        public Dictionary<string, MethodBaseDefinition> Methods { get; protected set; }

        public MethodRepository()
        {
            Methods = new Dictionary<string, MethodBaseDefinition>();
        }

        /// <summary>
        /// Copies the entries into a new dictionary, so later RegisterMethod calls leave the
        /// caller's table unchanged. The definition objects themselves are shared, not cloned.
        /// </summary>
        public MethodRepository(IDictionary<string, MethodBaseDefinition> methods)
        {
            Methods = new Dictionary<string, MethodBaseDefinition>(methods);
        }

        /// <summary>
        /// Indexer assignment adds a new entry or replaces an existing one. Registering a name that
        /// is already present overwrites the earlier definition instead of throwing.
        /// </summary>
        public void RegisterMethod(string name, MethodBaseDefinition method)
        {
            Methods[name] = method;
        }

        public bool TryGetMethod(string name, ExpressionType thisType, bool acceptUnknownTypeMatches, out MethodBaseDefinition method)
        {
            if (Methods.TryGetValue(name, out var defn))
            {
                // There are three ways to accept: a null ExpectedTypeIds accepts any receiver, a
                // listed base type is accepted, and an Unknown receiver is accepted when the
                // caller allows it. For example, ToUpper on an Integer receiver is found by name,
                // but Integer is not in {String, Text}, so the lookup falls through to false.
                if (defn.ExpectedTypeIds == null || defn.ExpectedTypeIds.Contains(thisType.BaseType) || (acceptUnknownTypeMatches && thisType.BaseType == ExpressionType.TypeId.Unknown))
                {
                    method = defn;
                    return true;
                }
            }
            // A name that exists but rejects the receiver type reports the same failure as a name
            // that is not registered at all.
            method = null;
            return false;
        }
    }

    /// <summary>
    /// Base class for methods with a positional argument list. It checks the argument count and the
    /// type of each argument during type checking, and supplies defaults for null arguments at
    /// evaluation.
    /// </summary>
    public abstract class ParameterMethodBaseDefinition : MethodBaseDefinition
    {
        public abstract IReadOnlyList<ExpressionType> ExpectedParameterTypes { get; }

        /// <summary>
        /// Half-open interval: Start is inclusive and End is exclusive, as the End-1 in the error
        /// message below shows. So (2, 3) allows exactly two arguments, and (0, 1) allows none.
        /// </summary>
        protected abstract Interval<int> ExpectedNrOfParameters { get; }

        public override List<Expr> TypeCheckParameters(List<Expr> parameters, IIdentifierResolver identifierInfo)
        {
            var expectedInterval = ExpectedNrOfParameters;

            if (!expectedInterval.Contains(parameters.Count))
            {
                string expectedIntervalString;
                // Start equal to End-1 means only one count is allowed. Substring's (1, 3) gives
                // the text "between 1 and 2", while RegexReplace's (2, 3) gives "2".
                if (ExpectedNrOfParameters.Start != ExpectedNrOfParameters.End - 1)
                    expectedIntervalString = $"between {ExpectedNrOfParameters.Start} and {ExpectedNrOfParameters.End-1}";
                else
                {
                    expectedInterval = ExpectedNrOfParameters;
                    expectedIntervalString = $"{expectedInterval.Start}";
                }
                // The error position spans from the first argument to the last. With zero
                // arguments there is nothing to point at, so the position is null.
                throw new EvaluationException($"Parameter number mismatch: expected {expectedIntervalString} parameters, but got {parameters.Count}.", parameters.Any() ? PosInfo.CombinePositions(parameters.First().Info.PosInfo, parameters.Last().Info.PosInfo) : null);
            }

            // Each argument is matched against the expected type at the same index. The list
            // passed in is modified in place, and that same instance is returned.
            for (int i = 0; i < parameters.Count; ++i)
            {
                // Accept anything if no preference are given
                if (ExpectedParameterTypes[i].BaseType == ExpressionType.TypeId.Unknown)
                {
                    continue;
                }

				// Asks the converter definition how the expected type and the argument's type meet
				// at a common ancestor. The Left side refers to the expected type and the Right
				// side to the argument's type.
				var converter = identifierInfo.TypeConverterDefinition.GetCommonAncestorTypeConverter(ExpectedParameterTypes[i], parameters[i].Info.Type);
            
				// If there is no common type, or reaching it would require converting the expected
				// type itself, the argument is rejected. Only conversions applied to the argument
				// are allowed.
				if (converter == null || converter.LeftIsConverter)
                    throw new EvaluationException($"Type mismatch in parameter {i}: got {parameters[i].Info.Type} but expected {ExpectedParameterTypes[i].BaseType}.", parameters[i].Info.PosInfo);

                // When only the argument side needs converting, the argument expression is
                // wrapped, so evaluation converts the value to the common type before Invoke sees
                // it.
                if (converter.RightIsConverter)
                    parameters[i] = new Expr.ConvertTo(parameters[i], converter.ExpressionType);
            }

            return parameters;
        }

        /// <summary>
        /// A null input yields the type's default. Otherwise the runtime type must equal
        /// expectedType exactly, so a boxed int passed where long is expected throws rather than
        /// widening.
        /// </summary>
        public object GetParameterOrDefaultValue(object input, Type expectedType)
        {
            if (input == null)
                return DefaultValuesForTypes(expectedType);
            else if (expectedType == input.GetType())
                return input;
            else
                throw new EvaluationException($"Expected a parameter of type '{expectedType}', but got '{input.GetType()}'", (PosInfo)null);
        }

        /// <summary>
        /// All four numeric types get a boxed int 0, not a value of the requested type. Callers
        /// therefore convert the result (Convert.ToInt32, Convert.ToString) instead of unboxing it
        /// to the requested type.
        /// </summary>
        private object DefaultValuesForTypes(Type expectedType)
        {
            if (expectedType == typeof(long) || expectedType == typeof(int) || expectedType == typeof(double) || expectedType == typeof(decimal))
                return 0;
            else if (expectedType == typeof(string))
                return "";
            else
                throw new EvaluationException($"Could not find default value for type '{expectedType}'", (PosInfo)null);
        }
    }

    /// <summary>
    /// Pattern-based replacement on String and Text receivers. The first argument is a regular
    /// expression and the second is the replacement.
    /// </summary>
    internal class RegexReplaceMethod : StringMethodBase
    {
        public override string Name => "RegexReplace";

        public override string Description => "Replaces all occurences matching the regex expression of the first parameter with the second parameter in the string.";

        public override IReadOnlyList<ExpressionType> ExpectedParameterTypes => new ExpressionType[] { ExpressionType.StringType, ExpressionType.StringType };

        /// <summary>
        /// Exactly two arguments are allowed: the pattern and the replacement.
        /// </summary>
        protected override Interval<int> ExpectedNrOfParameters => new Interval<int>(2, 3);
        public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds => new ExpressionType.TypeId[] {ExpressionType.TypeId.String, ExpressionType.TypeId.Text};

        public override object InvokeMethod(string string_object, IReadOnlyList<object> parameters)
        {
            var regex = Convert.ToString(GetParameterOrDefaultValue(parameters[0], typeof(string)));
            var replaceWith = Convert.ToString(GetParameterOrDefaultValue(parameters[1], typeof(string)));
            // The pattern uses .NET regex syntax, and the replacement interprets substitutions
            // such as $1 for captured groups. An invalid pattern throws ArgumentException at
            // evaluation. For example, "a1b22" with pattern "\d+" and replacement "#" gives
            // "a#b#".
            return Regex.Replace(string_object, regex, replaceWith);
        }

        public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters) => ExpressionType.StringType;
    }

    /// <summary>
    /// Literal replacement: the search text is matched character for character, with no pattern
    /// syntax.
    /// </summary>
    internal class ReplaceMethod : StringMethodBase
    {
        public override string Name => "Replace";

        public override string Description => "Replaces all occurences of the first parameter with the second parameter in the string.";

        public override IReadOnlyList<ExpressionType> ExpectedParameterTypes => new ExpressionType[] { ExpressionType.StringType, ExpressionType.StringType };

        protected override Interval<int> ExpectedNrOfParameters => new Interval<int>(2, 3);
        public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds => new ExpressionType.TypeId[] { ExpressionType.TypeId.String, ExpressionType.TypeId.Text };

        public override object InvokeMethod(string string_object, IReadOnlyList<object> parameters)
        {
            var replace = Convert.ToString(GetParameterOrDefaultValue(parameters[0], typeof(string)));
            var replaceWith = Convert.ToString(GetParameterOrDefaultValue(parameters[1], typeof(string)));
            // string.Replace compares ordinally and replaces non-overlapping matches left to
            // right, so "aaa" with "aa"→"b" gives "ba". An empty search string, including a null
            // argument defaulted to "", makes string.Replace throw ArgumentException.
            return string_object.Replace(replace, replaceWith);
        }

        public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters) => ExpressionType.StringType;
    }


    /// <summary>
    /// A smaller table holding only the date and time-span methods, for URL parameter expressions.
    /// </summary>
    public static class SelfServiceURLParameterMethods
    {
        /// <summary>
        /// Each call returns a new repository copied from the static table, so registering methods
        /// on it does not change MethodDefinitions.
        /// </summary>
        public static IMethodRepository BuildRepository() => new MethodRepository(MethodDefinitions);

        public static Dictionary<string, MethodBaseDefinition> MethodDefinitions { get; } = new Dictionary<string, MethodBaseDefinition>
        {
            {"AddYears", new AddYearsMethod() },
            {"AddMonths", new AddMonthsMethod() },
            {"AddDays", new AddDaysMethod() },
            {"TotalDays", new TotalDaysMethod() },
            {"Day", new DayMethod() },
            {"Month", new MonthMethod() },
            {"Year", new YearMethod() },
            {"DayOfYear", new DayOfYearMethod() },
            {"DayOfWeek", new DayOfWeekMethod() },
            {"WeekOfYear", new WeekOfYearMethod() },
        };
    }

    /// <summary>
    /// The full method table for rule expressions. Lookup uses the dictionary key, not the
    /// definition's Name; for the definitions shown in this file, the two match.
    /// </summary>
    public static class StandardMethods
    {
        public static IMethodRepository BuildRepository() => new MethodRepository(MethodDefinitions);

        public static Dictionary<string, MethodBaseDefinition> MethodDefinitions { get; } = new Dictionary<string, MethodBaseDefinition>
        {
            {"Count", new CountMethod() },
            {"Empty", new EmptyMethod() },
            {"Any", new AnyMethod() },
            {"All", new AllMethod() },
            {"Fold", new FoldMethod() },
            {"AddYears", new AddYearsMethod() },
            {"AddMonths", new AddMonthsMethod() },
            {"AddDays", new AddDaysMethod() },
            {"TotalDays", new TotalDaysMethod() },
            {"Day", new DayMethod() }, 
            {"Month", new MonthMethod() }, 
            {"Year", new YearMethod() }, 
            {"DayOfYear", new DayOfYearMethod() }, 
            {"DayOfWeek", new DayOfWeekMethod() }, 
            {"WeekOfYear", new WeekOfYearMethod() },
            {"ToString", new ToStringMethod() },
            {"ToInvariantString", new ToInvariantStringMethod() },
            {"Contains", new ContainsMethod() },
            {"Substring", new SubstringMethod() },
            {"StartsWith", new StartsWithMethod() },
            {"EndsWith", new EndsWithMethod() },
            {"Trim", new TrimMethod() },
            {"TrimStart", new TrimStartMethod() },
            {"TrimEnd", new TrimEndMethod() },
            {"ToUpper", new ToUpperMethod() },
            {"ToLower", new ToLowerMethod() },
            {"IndexOf", new IndexOfMethod() },
            {"Replace", new ReplaceMethod()},
            {"RegexReplace", new RegexReplaceMethod()},
            {"IsMatch", new IsMatchMethod() },
            {"Length", new LengthMethod() },
            {"Where", new WhereMethod() },
            {"Load", new LoadMethod() },
            {"Localize", new Localize() },
            {"First", new SelfService.SubmissionService.FirstMethod()},
            {"Last", new SelfService.SubmissionService.LastMethod()}
        };
    }

    /// <summary>
    /// Prefix test on String and Text receivers. It takes exactly one string argument.
    /// </summary>
    class StartsWithMethod : StringMethodBase
    {
        public override string Name => "StartsWith";

        public override string Description => "Returns true if the start of the string matches the given parameter.";

        public override IReadOnlyList<ExpressionType> ExpectedParameterTypes => new ExpressionType[] { ExpressionType.StringType };

        protected override Interval<int> ExpectedNrOfParameters => new Interval<int>(1, 2);
        public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds => new ExpressionType.TypeId[] { ExpressionType.TypeId.String, ExpressionType.TypeId.Text };

        public override object InvokeMethod(string string_object, IReadOnlyList<object> parameters)
        {
            var startString = Convert.ToString(GetParameterOrDefaultValue(parameters[0], typeof(string)));
            // string.StartsWith(string) compares using the current culture. An empty argument, or
            // a null one defaulted to "", returns true.
            return string_object.StartsWith(startString);
        }

        public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters) => ExpressionType.BoolType;
    }

    /// <summary>
    /// Adapter for methods whose receiver must be a runtime string. Subclasses implement
    /// InvokeMethod and receive the receiver already typed as string.
    /// </summary>
    public abstract class StringMethodBase : ParameterMethodBaseDefinition
    {
        public abstract object InvokeMethod(string dt, IReadOnlyList<object> parameters);

        /// <summary>
        /// A receiver that is not a string, such as a number, raises EvaluationException without
        /// position information.
        /// </summary>
        public override object Invoke(object self, IReadOnlyList<object> parameters)
        {
            if (self is string s)
            {
                return InvokeMethod(s, parameters);
            }
            else
                throw new EvaluationException($"Method {Name} called on unexpected type: {self.GetType()}", (PosInfo)null);
        }
    }

    /// <summary>
    /// Extracts a substring by a start index and an optional exclusive end index.
    /// </summary>
    class SubstringMethod : StringMethodBase
    {
        public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds => new ExpressionType.TypeId[] { ExpressionType.TypeId.String, ExpressionType.TypeId.Text };
        public override string Name => "Substring";

        public override string Description => "Returns the part of the string between the given index parameters.";

        /// <summary>
        /// One or two arguments are allowed: the start alone, or the start and the exclusive end.
        /// </summary>
        protected override Interval<int> ExpectedNrOfParameters => new Interval<int>(1, 3);
        public override IReadOnlyList<ExpressionType> ExpectedParameterTypes => new ExpressionType[] { ExpressionType.IntegerType, ExpressionType.IntegerType };

        public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters) => ExpressionType.StringType;

        public override object InvokeMethod(string string_object, IReadOnlyList<object> parameters)
        {
            // With only a start index, the result runs to the end of the string. For example,
            // "abcdef" with 2 gives "cdef".
            if (parameters.Count() < 2)
            {
                // Arguments must arrive as long values; a null argument becomes 0. Convert.ToInt32
                // throws OverflowException for values outside the int range.
                var firstIndex = Convert.ToInt32(GetParameterOrDefaultValue(parameters[0], typeof(long)));
                return string_object.Substring(firstIndex);
            }
            else
            { 
                var firstIndex = Convert.ToInt32(GetParameterOrDefaultValue(parameters[0], typeof(long)));
                var lastIndex = Convert.ToInt32(GetParameterOrDefaultValue(parameters[1], typeof(long)));
                // The end index is exclusive and becomes the length for .NET. For "abcdef", (1, 3)
                // gives "bc". An out-of-range value throws ArgumentOutOfRangeException.
                return string_object.Substring(firstIndex, lastIndex - firstIndex);
            }
        }
    }

    /// <summary>
    /// Produces text that does not depend on the user's culture, so the result can be stored or
    /// compared across languages.
    /// </summary>
    class ToInvariantStringMethod : MethodBaseDefinition
    {
        public override string Name => "ToInvariantString";
        public override string Description => "Returns a string representation of the property, independent of the selected language of the user.";
        public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds => new ExpressionType.TypeId[] { ExpressionType.TypeId.String, ExpressionType.TypeId.Enumeration, ExpressionType.TypeId.Integer, ExpressionType.TypeId.Double, ExpressionType.TypeId.Decimal, ExpressionType.TypeId.Date, ExpressionType.TypeId.EMail, ExpressionType.TypeId.PhoneNumber };

        public override object Invoke(object self, IReadOnlyList<object> parameters)
        {
            //Various types from the model needs specific handling here
            if(self is DateTime timeStamp)
            {
                // "o" is the round-trip ISO 8601 pattern. Its layout and digits are the same under
                // every culture.
                return timeStamp.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (self is double doubleVal)
            {
                // The invariant culture always uses '.' as the decimal separator, whatever
                // language the user has selected.
                return doubleVal.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (self is decimal decimalVal)
            {
                return decimalVal.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else return self.ToString();
        }
        public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters) => ExpressionType.StringType;
    }

    class ToLowerMethod : StringMethodBase
    {
        public override IReadOnlyList<ExpressionType> ExpectedParameterTypes => Array.Empty<ExpressionType>();
        public override string Name => "ToLower";

        public override string Description => "Convertes all characters to lowercase in the string.";
        public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds => new ExpressionType.TypeId[] { ExpressionType.TypeId.String, ExpressionType.TypeId.Text };

        /// <summary>
        /// (0, 1) allows no arguments. With an empty ExpectedParameterTypes, the type-checking loop
        /// has nothing to check.
        /// </summary>
        protected override Interval<int> ExpectedNrOfParameters => new Interval<int>(0, 1);

        public override object InvokeMethod(string dt, IReadOnlyList<object> parameters)
        {
            // ToLower() follows the current culture's casing rules, so the result can vary with
            // the user's language.
            return dt.ToLower();
        }
        public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters) => ExpressionType.StringType;
    }

    /// <summary>
    /// Produces display text; dates follow the current culture, unlike ToInvariantString.
    /// </summary>
    class ToStringMethod : MethodBaseDefinition
    {
        public override string Name => "ToString";
        public override string Description => "Returns a string representation of the property.";
        public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds => new ExpressionType.TypeId[] { ExpressionType.TypeId.String, ExpressionType.TypeId.Enumeration, ExpressionType.TypeId.Integer, ExpressionType.TypeId.Double, ExpressionType.TypeId.Decimal, ExpressionType.TypeId.Date, ExpressionType.TypeId.EMail, ExpressionType.TypeId.PhoneNumber, ExpressionType.TypeId.Bool, ExpressionType.TypeId.Set};

        public override object Invoke(object self, IReadOnlyList<object> parameters)
        {
            //Various types from the model needs specific handling here
            if(self is DateTime timeStamp)
            {
                // "d" is the current culture's short date pattern, so the output depends on the
                // user's language. The time of day is dropped.
                return timeStamp.ToString("d");
            }
            else if (self is bool boolVar)
            {
                // Returns the fixed English text "True" or "False" whatever the culture.
                if (boolVar)
                    return "True";
                else
                    return "False";
            }
            else return self.ToString();
        }
        public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters) => ExpressionType.StringType;
    }

    /// <summary>
    /// Whole-day count of a TimeSpan receiver, returned as an integer.
    /// </summary>
    public class TotalDaysMethod : MethodBaseDefinition
    {
        public override string Name => "TotalDays";
        public override string Description => "Returns the number of days in the timespan.";
        public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds => new ExpressionType.TypeId[] { ExpressionType.TypeId.TimeSpan };

        public override object Invoke(object self, IReadOnlyList<object> parameters)
        {
            if (self is TimeSpan timeSpan)
                return (long)timeSpan.Days;
            else
                throw new EvaluationException($"Method TotalDays() called on unexpected type: {self.GetType()}", (PosInfo)null);
        }
        public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters) => ExpressionType.IntegerType;
    }

    class ToUpperMethod : StringMethodBase
    {
        public override IReadOnlyList<ExpressionType> ExpectedParameterTypes => Array.Empty<ExpressionType>();
        public override string Name => "ToUpper";

        public override string Description => "Convertes all characters to uppercase in the string.";
        public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds => new ExpressionType.TypeId[] { ExpressionType.TypeId.String, ExpressionType.TypeId.Text };

        protected override Interval<int> ExpectedNrOfParameters => new Interval<int>(0, 1);

        public override object InvokeMethod(string dt, IReadOnlyList<object> parameters)
        {
            // ToUpper() follows the current culture's casing rules, as ToLower does above.
            return dt.ToUpper();
        }
        public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters) => ExpressionType.StringType;
    }

    class TrimEndMethod : StringMethodBase
    {
        public override IReadOnlyList<ExpressionType> ExpectedParameterTypes => Array.Empty<ExpressionType>();
        public override string Name => "TrimEnd";

        public override string Description => "Removes all the trailing white-space characters from the string.";
        public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds => new ExpressionType.TypeId[] { ExpressionType.TypeId.String, ExpressionType.TypeId.Text };

        protected override Interval<int> ExpectedNrOfParameters => new Interval<int>(0, 1);

        public override object InvokeMethod(string dt, IReadOnlyList<object> parameters)
        {
            // Only the end is trimmed. Characters for which char.IsWhiteSpace is true, such as
            // spaces, tabs and newlines, are removed; leading whitespace is kept.
            return dt.TrimEnd();
        }
        public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters) => ExpressionType.StringType;
    }

    class TrimMethod : StringMethodBase
    {
        public override IReadOnlyList<ExpressionType> ExpectedParameterTypes => Array.Empty<ExpressionType>();
        public override string Name => "Trim";

        public override string Description => "Removes all leading and trailing white-space characters from the string.";
        public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds => new ExpressionType.TypeId[] { ExpressionType.TypeId.String, ExpressionType.TypeId.Text };

        protected override Interval<int> ExpectedNrOfParameters => new Interval<int>(0, 1);

        public override object InvokeMethod(string dt, IReadOnlyList<object> parameters)
        {
            // Trims both ends by the same whitespace rule as TrimEnd. Inner whitespace is
            // untouched, so "  a b  " gives "a b".
            return dt.Trim();
        }
        public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters) => ExpressionType.StringType;
    }
}
