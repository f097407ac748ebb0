/*
 * Supplies the Load rule method, which serves only type checking. It is called on a type
 * identifier with a string parameter and takes its result type from that identifier, while
 * invoking it always throws.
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
  /// Dummy class that is supposed to create a record of a certain type
  /// </summary>
  public class LoadMethod : ParameterMethodBaseDefinition
  {
    public override string Name { get { return "Load"; } }

    public override string Description
    {
      get { return @""; }
    }

    public override IReadOnlyList<ExpressionType> ExpectedParameterTypes
    {
      get
      {
        return new ExpressionType[] { ExpressionType.StringType };
      }
    }

    protected override Interval<int> ExpectedNrOfParameters
    {
      get { return new Interval<int>(1, 2); }
    }

    public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds
    {
      get
      {
        return new ExpressionType.TypeId[] { ExpressionType.TypeId.Type };
      }
    }

    public override object Invoke(object self, IReadOnlyList<object> parameters)
    {
      // Calls must be resolved before evaluation; reaching Invoke throws NotSupportedException,
      // not an EvaluationException.
      throw new NotSupportedException("Method " + Name + " cannot be invoked.");
    }

    public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters)
    {
      // ReferenceEquals lets only the shared TypeType instance pass, not an equal copy. The
      // identifier is then cast to IdentifierType, and its Type becomes the result type.
      if (ReferenceEquals(self.Info.Type, ExpressionType.TypeType))
      {
        return ((IdentifierType) self.Info.Identifier).Type;
      }
      throw new EvaluationException("Method " + Name + " called on unexpected type: " + self.Info.Type, self.Info.PosInfo);

    }
  }

}
