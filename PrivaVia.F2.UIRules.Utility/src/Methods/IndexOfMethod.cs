/*
 * Supplies the IndexOf rule method for String and Text values. It returns the zero-based position
 * of the first occurrence of a substring, optionally searching from a start index, or -1 when the
 * substring is absent.
 */
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using ExpressionType = PrivaVia.F2.UIRules.Utility.Types.ExpressionType;

namespace PrivaVia.F2.UIRules.Utility.Methods
{
  /// <summary>
  /// Variant of the String.IndexOf special command:
  /// http://msdn.microsoft.com/en-us/library/system.string.indexof.aspx
  /// </summary>
  class IndexOfMethod : StringMethodBase
  {
    #region Overrides of StringMethodsBase

    public override string Name { get { return "IndexOf"; } }

    public override string Description
    {
      get { return @"Returns the index of the first occurence of the given parameter."; }
    }

    public override IReadOnlyList<ExpressionType> ExpectedParameterTypes
    {
      get { return new ExpressionType[] { ExpressionType.StringType, ExpressionType.IntegerType }; }
    }

    /// <summary>
    /// Range of accepted parameter counts, handed to the base check with the two expected types:
    /// substring, then start index.
    /// </summary>
    protected override Interval<int> ExpectedNrOfParameters
    {
      get { return new Interval<int>(1, 3); }
    }

    public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds
    {
      get { return new ExpressionType.TypeId[] { ExpressionType.TypeId.String, ExpressionType.TypeId.Text }; }
    }

    public override object InvokeMethod(string string_object, IReadOnlyList<object> parameters)
    {
      string substring = Convert.ToString(GetParameterOrDefaultValue(parameters[0], typeof(string)));
      // A second parameter is the start index, read as a long and narrowed with Convert.ToInt32,
      // which throws for values outside the int range. For example, "banana" with "an" gives 1,
      // and with start index 2 it gives 3.
      if (parameters.Count == 2)
      {
        int startInd = Convert.ToInt32(GetParameterOrDefaultValue(parameters[1], typeof(long)));
        return string_object.IndexOf(substring, startInd);
      }
      return string_object.IndexOf(substring);
    }

    public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters) => ExpressionType.IntegerType;

    #endregion Overrides of StringMethodsBase
  }
}
