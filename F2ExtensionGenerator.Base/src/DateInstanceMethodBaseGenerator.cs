/*
 * Turns a date component access into code, with the component name fixed by the constructor. In C#
 * it becomes a property read on the date. In script each supported name maps to a Date expression
 * whose numbering matches the C# value.
 */
using System;
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Actions;

public class DateInstanceMethodBaseGenerator : IMethodGenerator
{
    private string InstanceType;
    public DateInstanceMethodBaseGenerator(string instanceType)
    {
        this.InstanceType = instanceType;
    }

    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        if(thisType.BaseType == ExpressionType.TypeId.Date)
        {
            string accessor = code + "." + this.InstanceType;
            // DateTime.DayOfWeek is an enum, so the cast yields a number, Sunday being 0, matching
            // script getDay.
            if (this.InstanceType == "DayOfWeek")
                return "(int) " + accessor; // convert to int
            return accessor;
        }
        
        return null;
    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch(InstanceType)
        {
            case "Day":
                return "new Date(" + code + ").getDate()";
            case "Month":
                // getMonth counts from 0, so +1 gives 1 for January as in C#.
                return "new Date(" + code + ").getMonth() + 1";
            case "Year":
                return "new Date(" + code + ").getFullYear()";
            case "DayOfWeek":
                return "new Date(" + code + ").getDay()";
            case "DayOfYear":
                // Subtracts day 0 of January (the last day of the previous year) in UTC, which
                // keeps daylight-saving shifts out, then divides by milliseconds per day: February
                // 1 gives 32.
                return "(function(d) { return (Date.UTC(d.getFullYear(), d.getMonth(), d.getDate()) - Date.UTC(d.getFullYear(), 0, 0)) / 86400000; })(new Date(" + code + "))";
            default:
                // Any name outside these five throws, even though the C# side accepts every name.
                throw new NotImplementedException("Cannot generate javascript code for the datetype method '" + InstanceType + "'");
        }
    }

}
