using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using System;
using System.Collections.Generic;
namespace PrivaVia.F2.UIRules.Utility.Methods
{
  /// <summary>
  /// Base for methods taking lambda arguments: subclasses say how lambda parameters are typed and
  /// which result type the lambda must have.
  /// </summary>
  public abstract class LambdaParameterMethodBaseDefinition : ParameterMethodBaseDefinition
  {
    // Deterministic of the semantic analyser:
    // How shall we type the lambda arguments with type 'unknown'(unknown or exception). If type unknown, then let the lambda figure it out.
    public abstract List<ExpressionType> GetLambdaParameterTypes(int i, ExpressionType thisType, IReadOnlyList<Expr> exprs, ExpressionConverter exprConv, IIdentifierResolver identifierInfo);

    // Must be turned into either a list type or 'unknown' by the semantic analyser.
    public abstract ExpressionType ExpectedLambdaReturnType();

    /// <summary>
    /// Runs the base parameter checks first, so lambdas are already bound and typed here.
    /// </summary>
    public override List<Expr> TypeCheckParameters(List<Expr> parameters, IIdentifierResolver identifierInfo)
    {
      // Check if lambda statements have correct return types, if the identifierType wants to (e.g. the lambda should be a boolean statement, but the following is used: $Item * 0.2).
      List<Expr> resultingParameters = base.TypeCheckParameters(parameters, identifierInfo);
      for (int i = 0; i < resultingParameters.Count; i++)
      {
        Expr.Lambda lambdaExpression = resultingParameters[i] as Expr.Lambda;
        if (lambdaExpression != null)
        {
          // An Unknown expected return type accepts any lambda result unchanged.
          if (ExpectedLambdaReturnType().BaseType == ExpressionType.TypeId.Unknown) continue;
          ExpressionType nodeReturnType = lambdaExpression.Item2.Info.Type;
          TypeConverter converter = identifierInfo.TypeConverterDefinition.GetCommonAncestorTypeConverter(ExpectedLambdaReturnType(), nodeReturnType);
          // The lambda result may only be widened to the expected type; needing a conversion of
          // the expected side means a mismatch.
          if (converter == null || converter.LeftIsConverter)
            throw new EvaluationException("Type mismatch in parameter "+i+": got lambda expression of type " + nodeReturnType + ", but expected lambda expression of type " + ExpectedLambdaReturnType().BaseType + ".", parameters[i].Info.PosInfo);
          // Wraps the lambda body in a conversion to the expected type, keeping parameters and
          // position.
          if (converter.RightIsConverter)
            resultingParameters[i] = new Expr.Lambda(lambdaExpression.AST, lambdaExpression.Item1, new Expr.ConvertTo(lambdaExpression.Item2, ExpectedLambdaReturnType()), converter.ExpressionType, lambdaExpression.Item2.Info.PosInfo);
        }
      }
      return resultingParameters;
    }
  }
}
