using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using System;
using System.Collections.Generic;
using ExpressionType = PrivaVia.F2.UIRules.Utility.Types.ExpressionType;

namespace PrivaVia.F2.UIRules.Utility.Methods
{
  /// <summary>
  /// Shared base for methods returning one integer part of a Date receiver; subclasses only supply
  /// the DateTime overload.
  /// </summary>
  abstract class DateInstancesMethodsBase : MethodBaseDefinition
  {
    //We use abstract invoke item here, because we use this method within only a few methods which want to use a DateTime instead of an object: DAYMETHOD, MONTHMETHOD, YEARMETHOD, WEEKOFYEARMETHOD, DAYOFYEARMETHOD, DAYOFWEEKMETHOD.
    public abstract long Invoke(DateTime self);
    #region Overrides of MethodBaseDefinition

    public override string Description { get { return "Returns the " + Name.ToLower() + " part of the date."; } }
    public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds { get { return new ExpressionType.TypeId[] { ExpressionType.TypeId.Date }; } }

    /// <summary>
    /// Any non-DateTime receiver, including a boxed value of another type, ends in an
    /// EvaluationException without a position.
    /// </summary>
    public override object Invoke(object self, IReadOnlyList<object> parameters)
    {
      if(self is DateTime)
        return Invoke((DateTime)self);
      // A null receiver fails here with a NullReferenceException from GetType rather than an
      // EvaluationException.
      throw new EvaluationException("Method " + Name + "() called on unexpected type: " + self.GetType(), (PosInfo)null);
    }
    public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters)
    {
      return ExpressionType.IntegerType;
    }

    #endregion Overrides of MethodBaseDefinition

  }
}
