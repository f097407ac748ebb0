/*
 * Contract for range checks: CheckMin and CheckMax test each bound, and isValidRange tests their
 * order.
 */
using System;
using PrivaVia.F2.UIRules.Utility.Types;

namespace F2ExtensionGenerator.Base.Specification.Validations
{
  public abstract class RangeValidation : Validation
  {
    public abstract bool IsValidBound(object bound);

    public abstract bool isValidRange();

    public abstract bool CheckMax();

    public abstract bool CheckMin();

    /// <summary>
    /// Subclasses declare their own static AllowedForBaseType, which hides this one, so the type
    /// named at the call decides which version runs.
    /// </summary>
    public static bool AllowedForBaseType(ExpressionType type) =>
      type.BaseType == ExpressionType.TypeId.Integer || type.BaseType == ExpressionType.TypeId.Double || type.BaseType == ExpressionType.TypeId.Decimal || type.BaseType == ExpressionType.TypeId.Date ||
        type.BaseType == ExpressionType.TypeId.Set;
  }
}
