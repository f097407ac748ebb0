/*
 * Defines the AddYears, AddMonths and AddDays date methods on top of the shared date-add base.
 * Each one only names its unit and maps the long argument to the matching DateTime addition.
 */
using System;

namespace PrivaVia.F2.UIRules.Utility.Methods;

class AddYearsMethod : DateAddMethodsBase
{

    public override string Name => "AddYears";
    public override string getTypeName() => "years";

    public override object InvokeMethod(DateTime dt, long parameter)
    {
        // Convert.ToInt32 throws OverflowException for values outside the int range. The base
        // class only catches ArgumentOutOfRangeException, so that exception is not converted.
        return dt.AddYears(Convert.ToInt32(parameter));
    }
}

class AddMonthsMethod : DateAddMethodsBase
{

    public override string Name => "AddMonths";
    public override string getTypeName() => "months";

    public override object InvokeMethod(DateTime dt, long parameter)
    {
        // AddMonths clamps to the last day of the target month: 31 January plus 1 month gives 28
        // or 29 February.
        return dt.AddMonths(Convert.ToInt32(parameter));
    }

}

class AddDaysMethod : DateAddMethodsBase
{

    public override string Name => "AddDays";
    public override string getTypeName() => "days";

    public override object InvokeMethod(DateTime dt, long parameter)
    {
        // AddDays takes a double, so the long argument converts implicitly without a narrowing
        // step.
        return dt.AddDays(parameter);
    }

}
