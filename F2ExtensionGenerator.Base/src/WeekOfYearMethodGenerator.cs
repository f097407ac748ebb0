/*
 * Emits the week number of a date using the culture named in UIRulesSettings.WeekNumberCulture. C#
 * reads that culture's calendar, week rule and first weekday. Script formats the date with moment.
 */
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Actions;
using System.Collections.Generic;

public class WeekOfYearMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        if (thisType.BaseType == ExpressionType.TypeId.Date)
        {
            // The culture is built inside the emitted text, and three times over. The generated
            // file must therefore have System.Globalization in scope for CultureInfo.
            string culture = "new CultureInfo(\"" + UIRulesSettings.WeekNumberCulture + "\")";
            return culture + ".Calendar.GetWeekOfYear(" + code + ", " + culture + ".DateTimeFormat.CalendarWeekRule, " + culture + ".DateTimeFormat.FirstDayOfWeek)";
        }

        return null;
    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        // Passes the string from Actions.GetFirstDayOfWeek to moment as its format, with no check
        // of the receiver type.
        return "moment(" + code + ").format(Actions.GetFirstDayOfWeek())";
    }
}
