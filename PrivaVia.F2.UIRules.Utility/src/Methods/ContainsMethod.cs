/*
 * Implements the Contains string method, which accepts string and text values and one string
 * argument. The base class hands InvokeMethod the target already as a string. The method
 * normalises the argument through the base class's default-value helper and tests it as a
 * substring of the target.
 */
using System;
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.F2.UIRules.Utility.Values;
using PrivaVia.Utility;

namespace PrivaVia.F2.UIRules.Utility.Methods;

class ContainsMethod : StringMethodBase
{

    public override string Name => "Contains";
    public override string Description => "Returns true if the string contains the specified parameter as a substring.";
    public override IReadOnlyList<ExpressionType> ExpectedParameterTypes => new[] { ExpressionType.StringType };
    protected override Interval<int> ExpectedNrOfParameters => new(1, 2);
    public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds => new[] { ExpressionType.TypeId.String, ExpressionType.TypeId.Text };

    public override object InvokeMethod(string string_object, IReadOnlyList<object> parameters)
    {
        // Convert.ToString turns whatever the helper returns into a string. A null then becomes an
        // empty string rather than causing a null argument error in Contains.
        var arg = Convert.ToString(GetParameterOrDefaultValue(parameters[0], typeof(string)));
        // string.Contains is ordinal and case-sensitive: "Greenhouse" contains "house" but not
        // "House".
        return string_object.Contains(arg);
    }

    public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters) => ExpressionType.BoolType;
}
