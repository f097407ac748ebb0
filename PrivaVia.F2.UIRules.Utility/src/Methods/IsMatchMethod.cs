/*
 * Supplies the IsMatch rule method for String and Text values, which tests the value against a
 * .NET regular expression pattern given as the first parameter and returns a boolean.
 */
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ExpressionType = PrivaVia.F2.UIRules.Utility.Types.ExpressionType;

namespace PrivaVia.F2.UIRules.Utility.Methods
{
  class IsMatchMethod : StringMethodBase
  {
    #region Overrides of StringMethodsBase

    public override string Name { get { return "IsMatch"; } }

    public override string Description
    {
      get { return @"Returns true if the string matches the given regex pattern."; }
    }

    public override IReadOnlyList<ExpressionType> ExpectedParameterTypes
    {
      get { return new ExpressionType[] { ExpressionType.StringType }; }
    }

    protected override Interval<int> ExpectedNrOfParameters
    {
      get { return new Interval<int>(1, 2); }
    }

    public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds
    {
      get { return new ExpressionType.TypeId[] { ExpressionType.TypeId.String, ExpressionType.TypeId.Text }; }
    }

    /// <summary>
    /// Constructs a new regex object on every call.
    /// </summary>
    public override object InvokeMethod(string string_object, IReadOnlyList<object> parameters)
    {
      string str = Convert.ToString(GetParameterOrDefaultValue(parameters[0], typeof(string)));
      // Regex.IsMatch succeeds on a match anywhere in the value, so the pattern "ab" matches
      // "cab"; anchors such as ^ and $ are needed to test the whole string. An invalid pattern
      // makes the Regex constructor throw ArgumentException during evaluation.
      Regex regex = new Regex(str);
      return regex.IsMatch(string_object);
    }

    public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters) => ExpressionType.BoolType;

    #endregion Overrides of StringMethodsBase
  }
}
