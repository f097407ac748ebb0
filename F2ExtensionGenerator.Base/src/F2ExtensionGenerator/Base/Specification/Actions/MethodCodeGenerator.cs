/*
 * A static name-to-generator table that JavaScriptExpressionGenerator.Invocation searches when it
 * renders a method call. Methods bound to a class are keyed with the class prefix, such as
 * "Math.Abs" or "DateTime.Now", and the rest use the bare method name. The default Dictionary
 * comparer makes lookups case-sensitive. The date-add and date-part entries share one
 * parameterised generator class each, told which operation to emit by the name passed to its
 * constructor. A call whose name is missing here fails with NotImplementedException during
 * rendering.
 */
using System;
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility.Types;

namespace F2ExtensionGenerator.Base.Specification.Actions
{
    public static class MethodCodeGenerator
    {
        /// <summary>
        /// The table is static and mutable, so an entry added at run time is seen by every
        /// expression rendered afterwards. Keys must match the names Invocation builds exactly.
        /// </summary>
        public static Dictionary<string, IMethodGenerator> MethodDefinitions { get; } = new Dictionary<string, IMethodGenerator>
        {
            { "Count", new CountMethodGenerator() },
            { "Empty", new EmptyMethodGenerator() },
            { "Any", new AnyMethodGenerator() },
            { "All", new AllMethodGenerator() },
            { "Fold", new FoldMethodGenerator() },
            { "AddYears", new DateAddMethodBaseGenerator("AddYears") },
            { "AddMonths", new DateAddMethodBaseGenerator("AddMonths") },
            { "AddDays", new DateAddMethodBaseGenerator("AddDays") },
            { "Math.Abs", new MathAbsMethodBaseGenerator() },
            { "Math.Floor", new MathFloorMethodBaseGenerator() },
            { "Math.Ceiling", new MathCeilingMethodBaseGenerator() },
            { "TimeSpan.FromDays", new TimeSpanFromDaysMethodGenerator() },
            { "TotalDays", new TotalDaysMethodGenerator() },
            { "DateTime.New", new DateTimeNewMethodGenerator() },
            { "DateTime.Now", new DateTimeNowMethodGenerator() },
            { "Day", new DateInstanceMethodBaseGenerator("Day") },
            { "Month", new DateInstanceMethodBaseGenerator("Month") },
            { "Year", new DateInstanceMethodBaseGenerator("Year") },
            { "DayOfYear", new DateInstanceMethodBaseGenerator("DayOfYear") },
            { "DayOfWeek", new DateInstanceMethodBaseGenerator("DayOfWeek") },
            { "WeekOfYear", new WeekOfYearMethodGenerator() },
            { "ToString", new ToStringMethodGenerator() },
            { "ToInvariantString", new ToInvariantStringMethodGenerator() },
            { "Contains", new ContainsMethodGenerator() },
            { "IsMatch", new IsMatchMethodGenerator() },
            { "Substring", new SubstringMethodGenerator() },
            { "StartsWith", new StartsWithMethodGenerator() },
            { "Trim", new TrimMethodGenerator() },
            { "TrimStart", new TrimStartMethodGenerator() },
            { "TrimEnd", new TrimEndMethodGenerator() },
            { "ToUpper", new ToUpperMethodGenerator() },
            { "ToLower", new ToLowerMethodGenerator() },
            { "IndexOf", new IndexOfMethodGenerator() },
            { "Replace", new ReplaceMethodGenerator() },
            { "RegexReplace", new RegexReplaceMethodGenerator() },
            { "EndsWith", new EndsWithMethodGenerator() },
            { "Length", new LengthMethodGenerator() },
            { "Where", new WhereMethodGenerator() },
            { "Load", new LoadMethodGenerator() },
            { "Localize", new LocalizeMethodGenerator() },
            { "First", new FirstMethodGenerator() },
            { "Last", new LastMethodGenerator() },
        };
    }

}
