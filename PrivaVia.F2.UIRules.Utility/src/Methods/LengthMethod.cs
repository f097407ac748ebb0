using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using ExpressionType = PrivaVia.F2.UIRules.Utility.Types.ExpressionType;

namespace PrivaVia.F2.UIRules.Utility.Methods
{
  /// <summary>
  /// Length is a property which return the number of characters in the property it is called on.
  ///
  /// Syntax: <string>#length()
  /// Ex: PERSONNAME#length() return the number of characters in the string held in the PERSONNAME property of the current object.
  /// </summary>
  class LengthMethod : StringMethodBase
  {
    #region Overrides of StringMethodsBase

    public override string Name { get { return "Length"; } }

    public override string Description
    {
      get
      {
        return @"Returns the number of characters in the string.";
      }
    }

    public override IReadOnlyList<ExpressionType> ExpectedParameterTypes
    {
      get { return new ExpressionType[0]; }
    }

    protected override Interval<int> ExpectedNrOfParameters
    {
      get { return new Interval<int>(0, 1); }
    }

    public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds
    {
      get { return new ExpressionType.TypeId[] { ExpressionType.TypeId.String, ExpressionType.TypeId.Text }; }
    }

    /// <summary>
    /// Character count as long, matching the Integer return type; counts UTF-16 code units, so a
    /// surrogate pair counts as 2.
    /// </summary>
    public override object InvokeMethod(string string_object, IReadOnlyList<object> parameters)
    {
      return Convert.ToInt64(string_object.Length);
    }

    public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters) => ExpressionType.IntegerType;

    #endregion Overrides of StringMethodsBase
  }
}
