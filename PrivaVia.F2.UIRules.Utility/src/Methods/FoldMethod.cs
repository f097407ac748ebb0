/*
 * Supplies the Fold rule method, which reduces a list to one value, starting from an initial
 * accumulator and applying a two-argument lambda to each item. During type checking,
 * GetLambdaParameterTypes types the lambda parameters as (accumulator, item) and uses
 * DetectLambdaParameterType to widen the accumulator type until it agrees with the lambda body.
 * TypeCheckParameters then inserts converters so that the initial value and the body share a
 * common type. At run time Invoke hands the lambda to Enumerable.Aggregate.
 */
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExpressionType = PrivaVia.F2.UIRules.Utility.Types.ExpressionType;

namespace PrivaVia.F2.UIRules.Utility.Methods
{
  /// <summary>
  /// Inspired by http://msdn.microsoft.com/en-us/library/system.linq.enumerable.aggregate.aspx
  ///
  /// Syntax:
  /// <RECORDLIST>#Fold (<accumulator> [, <function>])
  /// </summary>
  public class FoldMethod : LambdaParameterMethodBaseDefinition
  {
    #region Overrides of MethodBaseDefinition

    public override string Name { get { return "Fold"; } }

    public override string Description { get { return @"Applies an accumulator function over the list. The first parameter is used as the initial value, and the specified function is applied to each record."; } }

    public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds
    {
      get
      {
        return new ExpressionType.TypeId[] { ExpressionType.TypeId.List };
      }
    }

    /// <summary>
    /// The result is typed from the base type of the initial value (parameters[0]), not from the
    /// lambda body.
    /// </summary>
    public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> parameters) => new ExpressionType(parameters[0].Info.Type.BaseType);

    public override IReadOnlyList<ExpressionType> ExpectedParameterTypes
    {
      get
      {
        return new[]
        {
          new ExpressionType(ExpressionType.TypeId.Unknown), // Initial value
          new ExpressionType(ExpressionType.TypeId.Lambda)
        };
      }
    }

    protected override Interval<int> ExpectedNrOfParameters
    {
      get { return new Interval<int>(2, 3); }
    }

    /// <summary>
    /// Unknown makes LambdaParameterMethodBaseDefinition.TypeCheckParameters skip its return-type
    /// check, so the body's type is reconciled with the accumulator in this class's own
    /// TypeCheckParameters instead.
    /// </summary>
    public override ExpressionType ExpectedLambdaReturnType()
    {
      return new ExpressionType(ExpressionType.TypeId.Unknown);
    }

    public override List<ExpressionType> GetLambdaParameterTypes(int i, ExpressionType thisType,
                                                                 IReadOnlyList<Expr> parameters, ExpressionConverter converter,
                                                                 IIdentifierResolver identifierInfo)
    {
      // Index 1 is the lambda slot. It is typed only when the receiver is a ListType and the
      // parameter is still an unbound lambda, and it gets the parameters (accumulator type, list
      // item type).
      if(i == 1)
      {
        ListType itemType = thisType as ListType;
        Expr.UnboundLambda lambdaExpression = parameters[1] as Expr.UnboundLambda;
        if(itemType != null
          && lambdaExpression != null)
        {
          //Attempts to guess a common ancestor between the initialized variable and ItemType. Defaults to ItemType.
          ExpressionType resultAncestor = (DetectLambdaParameterType(parameters[0].Info.Type,
                                                                     itemType, lambdaExpression, converter, identifierInfo));
          return new List<ExpressionType>() { resultAncestor, itemType.ItemType };
        }
        throw new EvaluationException("The method 'Fold' expected parameter 2 to be of type 'Lambda'. Instead it received '" +
                                      parameters[i].Info.Type + "'.", parameters[1].Info.PosInfo);
      }
      // Every other position, including the initial value, must not be a lambda; parameters that
      // are not lambdas get no lambda parameter types.
      if(parameters[i] is Expr.UnboundLambda)
      {
        throw new EvaluationException("The method 'Fold' did not expect parameter " + (i + 1) + " to be of type 'Lambda'.", parameters[i].Info.PosInfo);
      }
      return new List<ExpressionType>();
    }

    /// <summary>
    /// Finds the accumulator type by repeated binding. Each round binds the lambda with (current
    /// accumulator type, item type) and asks for a common ancestor of the body's type (Item2) and
    /// the accumulator type. If the accumulator side needs converting, the round adopts the
    /// ancestor type and rebinds; the loop stops once no conversion is needed. For example, if the
    /// two types differ and their common ancestor is the body's type, the second round binds with
    /// that type and returns it.
    /// </summary>
    private ExpressionType DetectLambdaParameterType(ExpressionType initialType, ListType listType,
                                                     Expr.UnboundLambda lambdaExpression, ExpressionConverter converter,
                                                     IIdentifierResolver identifierInfo)
    {
      // Without a converter nothing can be bound, so the type is left Unknown.
      if(converter == null)
        return ExpressionType.UnknownType;

      ExpressionType detectedType = initialType;
      Expr.Lambda boundSecond = converter.BindLambdaParameters(lambdaExpression,
                                                        new List<ExpressionType> { detectedType, listType.ItemType });
      // At most ten rounds; if the type is still changing after that, the error below is raised.
      for(int i = 0; i < 10; i++)
      {
        TypeConverter converterDefinition =
          identifierInfo.TypeConverterDefinition.GetCommonAncestorTypeConverter(boundSecond.Item2.Info.Type, detectedType);
        // No common ancestor means the two types cannot be reconciled; this is reported as Unknown
        // rather than as an error.
        if(converterDefinition == null)
          return ExpressionType.UnknownType;

        if(converterDefinition.RightIsConverter)
        {
          detectedType = converterDefinition.ExpressionType;
          try
          {
            boundSecond = converter.BindLambdaParameters(lambdaExpression,
                                                         new List<ExpressionType> { detectedType, listType.ItemType });
          }
          catch
          {
            // Any failure while rebinding with the widened type is replaced by this error, which
            // carries no source position.
            throw new EvaluationException("Mismatch between parameter types in 'Fold' method. First parameter of type " +
                                          initialType + " cannot be converted to match type of lambda expression.", (PosInfo)null);
          }
        }
        else
        {
          return detectedType;
        }
      }
      throw new EvaluationException("Unable to determine types of lambda parameters in 'Fold' method.", (PosInfo)null);
    }

    #pragma warning disable 693
    /// <summary>
    /// Runs the base checks, then makes the initial value and the lambda body agree. When a common
    /// ancestor converter exists, its Left side wraps the initial value and its Right side wraps
    /// the body, and the lambda is rebuilt with the converter's type. No ancestor, or a second
    /// argument that did not become a bound lambda, raises an error at the offending positions.
    /// </summary>
    public override List<Expr> TypeCheckParameters(List<Expr> parameters, IIdentifierResolver identifierInfo)
    {
      List<Expr> parameters2 = base.TypeCheckParameters(parameters, identifierInfo);
      Expr.Lambda lambdaExpresion = parameters2[1] as Expr.Lambda;
      if(lambdaExpresion != null)
      {
        TypeConverter converter = identifierInfo.TypeConverterDefinition.GetCommonAncestorTypeConverter(parameters2[0].Info.Type,
                                                                                     lambdaExpresion.Item2.Info.Type);
        if(converter == null)
          throw new EvaluationException("Type mismatch between the parameters in the 'Fold' method: got '" +
                                        parameters[0].Info.Type + "' for the first parameter and '" +
                                        lambdaExpresion.Item2.Info.Type.BaseType + "' for the lambda expression.",
                                        PosInfo.CombinePositions(parameters[0].Info.PosInfo,
                                                                 lambdaExpresion.Info.PosInfo));

        if(converter.LeftIsConverter)
          parameters2[0] = converter.Left.Invoke(parameters2[0]);
        if(converter.RightIsConverter)
          parameters2[1] = new Expr.Lambda(lambdaExpresion.AST, lambdaExpresion.Item1,
                                     converter.Right.Invoke(lambdaExpresion.Item2),
                                     converter.ExpressionType,
                                     lambdaExpresion.Item2.Info.PosInfo);
      }
      else
      {
        throw new EvaluationException("Expected second argument in 'Fold' method to be of type lambda, but got " +
                                      parameters[1].Info.Type.BaseType, parameters[1].Info.PosInfo);
      }
      return parameters2;
    }
    #pragma warning restore 693

    /// <summary>
    /// Folds left to right with parameters[0] as the seed. With seed 0, items 1, 2, 3 and a lambda
    /// that adds its arguments, the steps give 1, 3, then 6. An empty list returns the seed
    /// unchanged. The lambda must arrive as Func&lt;object, object, object&gt;.
    /// </summary>
    public override object Invoke(object self, IReadOnlyList<object> parameters)
    {
      if(self is IEnumerable)
      {
        object lambda = parameters[1];
        Func<object, object, object> function = lambda as Func<object, object, object>;
        if(function == null)
          throw new EvaluationException("Method Fold() called with unexpected type: '" + lambda?.GetType() + "'.", (PosInfo)null);
        object result = (from object t in (IEnumerable)self
                         select t).Aggregate(parameters[0], (res, x) => function(res, x));
        return result;
      }
      throw new EvaluationException("Method Fold() called on unexpected type: " + self.GetType(), (PosInfo)null);
    }

    #endregion Overrides of MethodBaseDefinition
  }
}
