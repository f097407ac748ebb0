using PrivaVia.Functional;
using PrivaVia.Linq;

namespace PrivaVia.F2.UIRules.Utility.ExpressionConversion;

/// <summary>
/// A class that implements a full bottom-up reduce of two expressions.The result is that of a bottom up reduce, once for every node with that node as the root and the other expression that the two expressions are structurally equal.
/// If the other expression does not match the shape of the root for the reduce then false is returned.
/// </summary>
public class StructuralExpressionComparison: IExpressionReduce<Expr, bool>
{
  /// <summary>
  /// Walks e1 as the template and e2 alongside it; each callback receives the matching node of e2
  /// and returns false as soon as the shapes or values differ.
  /// </summary>
  public static bool ExprEqual(Expr e1, Expr e2)
  {
    return ExpressionIteratorTDBU.Reduce(e1, new StructuralExpressionComparison(), e2);
  }
  public bool Binary(Expr.Binary b1, Expr input, Func<Expr, bool> left, Func<Expr, bool> right)
  {
    if (input is Expr.Binary b2)
    {
      // The operator is compared before the operands, so a mismatched operator short-circuits and
      // neither side is reduced.
      return b1.Item2 == b2.Item2 && left(b2.Item1) && right(b2.Item3);
    }
    return false;
  }

  public bool Constant(Expr.Constant c1, Expr input)
  {
    if (input is Expr.Constant c2)
    {
      // Constants only match when both carry the same kind, so a Long 1 and a Decimal 1 are not
      // equal.
      if (c1.Item is ConstantValue.Bool b1 && c2.Item is ConstantValue.Bool b2)
        return b1.Value == b2.Value;
      else if (c1.Item is ConstantValue.Decimal t1 && c2.Item is ConstantValue.Decimal t2)
        return t1.Value == t2.Value;
      else if (c1.Item is ConstantValue.Double d1 && c2.Item is ConstantValue.Double d2)
        return d1.Value == d2.Value;
      else if (c1.Item is ConstantValue.Long i1 && c2.Item is ConstantValue.Long i2)
        return i1.Value == i2.Value;
      else if (c1.Item is ConstantValue.String s1 && c2.Item is ConstantValue.String s2)
        return s1.Value == s2.Value;
      else return false;
    }
    return false;
  }

  public bool Identifier(Expr.Identifier i1, Expr input)
  {
    if (input is Expr.Identifier i2)
    {
      return i1.Item == i2.Item;
    }
    return false;
  }

  public bool Invocation(Expr.Invocation i1, Expr input, Func<Expr, bool> reference, IReadOnlyList<Func<Expr, bool>> parameters)
  {
    if (input is Expr.Invocation i2)
    {
      // The count check runs before indexing into i2's arguments, so a shorter argument list
      // cannot be read past its end.
      return reference(i2.Item1) && i1.Item2.Count == i2.Item2.Count && parameters.Select((f, i) => f(i2.Item2[i])).All(DelegateExtensions.IdFunc);
    }
    return false;
  }

  public bool Indexer(Expr.Indexer i1, Expr input, Func<Expr, bool> reference, IReadOnlyList<Func<Expr, bool>> parameters)
  {
    if (input is Expr.Indexer i2)
    {
      return reference(i2.Item1) && i1.Item2.Count == i2.Item2.Count && parameters.Select((f, i) => f(i2.Item2[i])).All(DelegateExtensions.IdFunc);
    }
    return false;
  }

  public bool Lambda(Expr.Lambda l1, Expr input, IReadOnlyList<Expr.Lambda.LambdaParameter> parameters, Expr expr)
  {
    if (input is Expr.Lambda l2)
    {
      // Parameters are matched by name and order only; their types are not compared.
      var b = parameters.Select(p => p.Name).SequenceEqual(l2.Item1.Select(p => p.Name));
      // The body is reduced here directly because the lambda callback receives the raw body rather
      // than a partially applied comparison.
      b = b && ExpressionIteratorTDBU.Reduce(expr, this, l2.Item2);
      return b;
    }
    return false;
  }

  public bool MemberAccess(Expr.MemberAccess m1, Expr input, Func<Expr, bool> expr)
  {
    if (input is Expr.MemberAccess m2)
    {
      return m1.Item2 == m2.Item2 && expr(m2.Item1);
    }
    return false;
  }

  public bool Unary(Expr.Unary u1, Expr input, Func<Expr, bool> operand)
  {
    if (input is Expr.Unary u2)
    {
      return u1.Item1 == u2.Item1 && operand(u2.Item2);
    }
    return false;
  }

  public bool ConvertTo(Expr.ConvertTo c1, Expr input, Func<Expr, bool> operand)
  {
    if (input is Expr.ConvertTo c2)
    {
      // Conversions match on the target type of the node's info, not on the operand's type.
      return c1.Info.Type == c2.Info.Type && operand(c2.Item1);
    }
    return false;
  }

  public bool IfThenElse(Expr.IfThenElse ie1, Expr input, Func<Expr, bool> condition, Func<Expr, bool> trueExpr, Func<Expr, bool> falseExpr)
  {
    if (input is Expr.IfThenElse ie2)
    {
      return condition(ie2.Condition) && trueExpr(ie2.TrueExpr) && falseExpr(ie2.FalseExpr);
    }
    return false;
  }

  public bool ObjectInitializer(Expr.ObjectInitializer objectInitializer, Expr input, IReadOnlyList<(string, Func<Expr, bool>)> assignments)
  {
    if (input is Expr.ObjectInitializer oi && oi.TypeName == objectInitializer.TypeName)
    {
      // Zip stops at the shorter list, so the assignment counts are compared first; extra
      // assignments on either side make the expressions unequal.
      return oi.Assignments.Count() == assignments.Count && oi.Assignments.Zip(assignments, (aoia, a) => aoia.Item1 == a.Item1 && a.Item2(aoia.Item2)).All();
    }
    return false;
  }
}
