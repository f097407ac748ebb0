/*
 * Writes C# property source for an extension's UI rules. Each item's visibility, required and
 * date-range actions go through CSharpModelExpressionGenerator into a read-only property hidden
 * from XML, JSON and the UI. When a record type is given, the expression is guarded by a parent
 * check. GetCSharpCodeForValue turns a constant into a C# literal.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PrivaVia.F2.UIRules.Utility.Types;
using System.Globalization;
using PrivaVia.StringUtility;
using F2ExtensionGenerator.Base.Specification.Types;

using RecordType = F2ExtensionGenerator.Base.Specification.Types.RecordType;

namespace F2ExtensionGenerator.Base
{
    public static class CSharpGenerator
    {
        public static string GetVisibleActionCSharp(IEnumerable<IActionItem> items, IExtensionIdentifierInfo identifierInfo, RecordType recordType = null)
        {
            var sb = new StringBuilder();
            foreach (var item in items)
            {
                // Items without a visibility action stay visible.
                string cond = "true";

                foreach (var act in item.Actions)
                {
                    // Only the first SetVisibleAction of an item is used; the loop stops there.
                    var visAct = act as Specification.Actions.SetVisibleAction;
                    if (visAct != null)
                    {
                        var gen = new Specification.Actions.CSharpModelExpressionGenerator(identifierInfo, recordType, null);
                        cond = gen.GenerateCode(visAct.Expression);
                        break;
                    }
                }

                // In a record, the rule counts only when a parent exists, and a type template is
                // always visible, e.g. ((MyParent != null ? x > 1 : false) || IsTypeTemplate).
                if (recordType != null)
                    cond = string.Format("((MyParent != null ? {0} : false) || IsTypeTemplate)", cond);

                sb.AppendLine(VisibleActionString(item.Name, cond));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Yields a property named after the item with the suffix _IsVisible, e.g. Age_IsVisible.
        /// </summary>
        private static string VisibleActionString(string pName, string csExpr)
        {
            return @"
    [UIHint(""Invisible"")]
    [XmlIgnore]
    [JsonIgnore]
    public bool " + pName + "_IsVisible { get { return " + csExpr + "; } }";
        }

        public static string GetRequiredActionCSharp(IEnumerable<IActionItem> items, IExtensionIdentifierInfo identifierInfo, RecordType recordType = null)
        {
            var sb = new StringBuilder();
            foreach (var item in items)
            {
                foreach (var act in item.Actions)
                {
                    if (act is Specification.Actions.SetRequiredAction)
                    {
                        var reqAct = (Specification.Actions.SetRequiredAction)act;
                        var gen = new Specification.Actions.CSharpModelExpressionGenerator(identifierInfo, recordType, null);
                        string csExpr = gen.GenerateCode(reqAct.Expression);
                        // Without a parent the field is never required.
                        if (recordType != null)
                            csExpr = string.Format("(Parent != null ? ({0}) : false)", csExpr);
                        sb.AppendFormat(@"
[UIHint(""Invisible"")]
[XmlIgnore]
[JsonIgnore]
public bool {0}_IsRequired {{ get {{ return {1}; }} }}
", item.Name, csExpr);
                    }
                }
            }
            return sb.ToString();
        }

        public static string GetDateRangeActionsCSharp(IEnumerable<IActionItem> items, IExtensionIdentifierInfo identifierInfo, RecordType recordType = null)
        {
            var sb = new StringBuilder();
            foreach (var item in items)
            {
                foreach (var act in item.Actions)
                {
                    if (act is Specification.Actions.SetDateRangeAction)
                    {
                        var dateRangeAct = (Specification.Actions.SetDateRangeAction)act;
                        var gen = new Specification.Actions.CSharpModelExpressionGenerator(identifierInfo, recordType, null);
                        string csExpr = gen.GenerateCode(dateRangeAct.Expression);
                        if (recordType != null)
                        {
                            // Without a parent a Min bound falls back to DateTime.MinValue and a
                            // Max bound to DateTime.MaxValue.
                            string emptyVal = dateRangeAct.Type == Specification.Actions.SetDateRangeAction.MinOrMax.Min ? "DateTime.MinValue" : "DateTime.MaxValue";
                            csExpr = string.Format("(Parent != null ? ({0}) : ({1}))", csExpr, emptyVal);
                        }

                        // {2} writes the enum's name, so an item Start with a Min action gets the
                        // property Start__DateRangeMin.
                        sb.AppendFormat(@"
[UIHint(""Invisible"")]
[XmlIgnore]
[JsonIgnore]
public DateTime? {0}__DateRange{2} {{ get {{ return {1}; }} }}
", item.Name, csExpr, dateRangeAct.Type);
                    }
                }
            }
            return sb.ToString();
        }

        public static string GetCSharpCodeForValue(object v)
        {
            if (v == null)
                return "null";

            // bool is checked first so it is written as the lowercase keywords true and false.
            if (v is bool)
            {
                var x = (bool)v;
                return x ? "true" : "false";
            }

            switch (v)
            {
                // Ints also get the L suffix, so 5 becomes 5L and all whole numbers are emitted as
                // long literals.
                case int i: return i + "L";
                case long l: return l + "L";
                // Invariant culture keeps the dot as decimal separator whatever the machine's
                // culture: 2.5m becomes 2.5m, never 2,5m.
                case decimal m: return m.ToString(CultureInfo.InvariantCulture) + "m";
                case double d: return d.ToString(CultureInfo.InvariantCulture) + "d";
                case string s: return s.EscapeForCSharpStringWithQuotes();
            }
            // Any other type, such as a DateTime, throws instead of producing code.
            throw new NotImplementedException($"Code generation for type '{v.GetType()}' is not implemented. Got value {v}.");
        }
    }
}
