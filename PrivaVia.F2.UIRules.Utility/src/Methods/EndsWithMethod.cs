/*
 * Supplies the EndsWith rule method for String and Text values: it reads the first parameter as a
 * string and returns whether the value ends with it.
 */
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using ExpressionType = PrivaVia.F2.UIRules.Utility.Types.ExpressionType;

namespace PrivaVia.F2.UIRules.Utility.Methods
{
  class EndsWithMethod : StringMethodBase
  {
    #region Overrides of StringMethodsBase

    public override string Name { get { return "EndsWith"; } }

    public override string Description
    {
      get { return @"Returns true if the end of the string matches the given parameter."; }
    }

    public override IReadOnlyList<ExpressionType> ExpectedParameterTypes
    {
      get { return new ExpressionType[] { ExpressionType.StringType }; }
    }

    /// <summary>
    /// Range of accepted parameter counts, handed to the base parameter check together with the
    /// single expected string type.
    /// </summary>
    protected override Interval<int> ExpectedNrOfParameters
    {
      get { return new Interval<int>(1, 2); }
    }

    public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds
    {
      get { return new ExpressionType.TypeId[] { ExpressionType.TypeId.String, ExpressionType.TypeId.Text }; }
    }

    public override object InvokeMethod(string string_object, IReadOnlyList<object> parameters)
    {
      // The parameter goes through GetParameterOrDefaultValue and then Convert.ToString, which
      // turns a null object into an empty string; string.EndsWith returns true for an empty
      // string.
      string substring = Convert.ToString(GetParameterOrDefaultValue(parameters[0], typeof(string)));
      return string_object.EndsWith(substring);
    }

    public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters) => ExpressionType.BoolType;

    #endregion Overrides of StringMethodsBase
  }
}
