/*
 * Abstract contract for every rule method. Each one has a name, a description, the receiver type
 * ids it accepts, a result type computed from the typed call, a run-time Invoke on the evaluated
 * receiver and parameters, and a parameter check.
 */
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using System.Collections.Generic;
using System.Linq;
using ExpressionType = PrivaVia.F2.UIRules.Utility.Types.ExpressionType;

namespace PrivaVia.F2.UIRules.Utility.Methods
{
  public abstract class MethodBaseDefinition
  {
    public abstract string Name { get; }

    public abstract string Description { get; }

    public abstract IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds { get; }

    public abstract ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters);

    public abstract object Invoke(object self, IReadOnlyList<object> parameters);

    public virtual List<Expr> TypeCheckParameters(List<Expr> parameters, IIdentifierResolver identifierInfo)
    {
      // By default a method accepts no parameters at all; the error position spans from the first
      // to the last argument given.
      if(parameters.Any())
        throw new EvaluationException("Parameter number mismatch: method " + Name + " cannot be given any arguments.",
                                      PosInfo.CombinePositions(parameters.First().Info.PosInfo, parameters.Last().Info.PosInfo));
      return parameters;
    }

    /// <summary>
    /// Defaults to true; EmptyMethod overrides it with false.
    /// </summary>
    public virtual bool SetDefaultValue { get { return true; } }
  }
}
