/*
 * Supplies the Empty rule method, which reports whether a value has no content and returns a
 * boolean for most value types the rules know. Invoke checks in order: an enumerable is empty when
 * it yields no item, a SetValue is empty when its Elements count is zero, and anything else is
 * empty only when it is null.
 */
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.F2.UIRules.Utility.Values;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExpressionType = PrivaVia.F2.UIRules.Utility.Types.ExpressionType;

namespace PrivaVia.F2.UIRules.Utility.Methods
{
  public class EmptyMethod : MethodBaseDefinition
  {
    #region Overrides of MethodBaseDefinition

    public override string Name { get { return "Empty"; } }
    public override string Description { get { return @"Returns true if the property does not have a value."; } }

    public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds
    {
      get
      {
        return new ExpressionType.TypeId[]
               {
                 ExpressionType.TypeId.String,
                 ExpressionType.TypeId.Text,
                 ExpressionType.TypeId.Enumeration,
                 ExpressionType.TypeId.Integer,
                 ExpressionType.TypeId.Double,
                 ExpressionType.TypeId.Decimal,
                 ExpressionType.TypeId.Date,
                 ExpressionType.TypeId.EMail,
                 ExpressionType.TypeId.PhoneNumber,
                 ExpressionType.TypeId.List,
                 ExpressionType.TypeId.Set,
                 ExpressionType.TypeId.Document,
                 ExpressionType.TypeId.Reference
               };
      }
    }

    public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters) => ExpressionType.BoolType;

    /// <summary>
    /// Strings are enumerable, so an empty string gives true and "ab" gives false. Because of this
    /// order, the null check only sees values that are not enumerable, so a non-null number such as
    /// 0, or a date, always gives false.
    /// </summary>
    public override object Invoke(object self, IReadOnlyList<object> parameters)
    {
      var enumerable = self as IEnumerable;
      if(enumerable != null)
        return !enumerable.Cast<object>().Any();
      if(self is SetValue)
        return ((SetValue) self).Elements.Count == 0;
      return self == null;
    }

    /// <summary>
    /// Overrides the base default of true for this method.
    /// </summary>
    public override bool SetDefaultValue { get { return false; } }

    #endregion Overrides of MethodBaseDefinition
  }
}
