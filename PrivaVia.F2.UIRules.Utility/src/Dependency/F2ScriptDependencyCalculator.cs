/*
 * Collects the typed identifiers a script depends on by walking its statements recursively and
 * handing each embedded expression to CalculateDependenciesTyped. Statement dispatches on the
 * statement kind, and compound statements concatenate the results of their condition or source
 * expression with those of their bodies. The state parameter is passed along everywhere but never
 * read, so it does not affect the result. Script, Block and Function build lazy sequences, so the
 * statements inside them are visited only on enumeration, and duplicates are never removed.
 */
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;

namespace PrivaVia.F2.UIRules.Utility.Dependency;

public class F2ScriptDependencyCalculator
{
  /// <summary>
  /// A null expression contributes nothing instead of being passed to CalculateDependenciesTyped.
  /// </summary>
  IEnumerable<TypedIdentifier> Expr(Expr expr)
  {
    if (expr == null)
      return [];

    return Extensions.CalculateDependenciesTyped(expr);
  }

  public IEnumerable<TypedIdentifier> Script(
    Script script,
    F2ScriptDependencyCalculatorState state = default)
  {
    return script.Body.SelectMany( s => Statement(s, state));
  }

  public IEnumerable<TypedIdentifier> Statement(Statement statement, F2ScriptDependencyCalculatorState state)
  {
    switch (statement)
    {
      case Statement.Block block: return Block(block, state);
      case Statement.Var var: return Var(var, state);
      case Statement.Assign assign: return Assign(assign, state);
      case Statement.MemberAssign memberAssign: return MemberAssign(memberAssign, state);
      case Statement.While whileStm: return While(whileStm, state);
      case Statement.Foreach foreachStm: return Foreach(foreachStm, state);
      case Statement.If ifStm: return If(ifStm, state);
      case Statement.IfElse ifElse: return IfElse(ifElse, state);
      case Statement.ExprStatement expr: return ExprStatement(expr, state);
      case Statement.Return ret: return Return(ret, state);
      case Statement.Function func: return Function(func, state);
      // Any statement kind without a case here throws EvaluationException, so each new kind needs
      // its own case to be walked.
      default: throw new EvaluationException("Uknown statement");
    }
  }

  public IEnumerable<TypedIdentifier> Block(Statement.Block block, F2ScriptDependencyCalculatorState state) => block.Statements.SelectMany(s => Statement(s, state));

  /// <summary>
  /// Only the initializer expression is scanned; the declared variable is not reported.
  /// </summary>
  public IEnumerable<TypedIdentifier> Var(Statement.Var var, F2ScriptDependencyCalculatorState state) => Expr(var.Body);

  public IEnumerable<TypedIdentifier> Assign(Statement.Assign assign, F2ScriptDependencyCalculatorState state) => Expr(assign.Body);

  IEnumerable<TypedIdentifier> MemberAssignExpr(Statement.MemberAssign memberAssign)
  {
    // ThisExpr skips the null guard in Expr. It is scanned with a TypedDependencyCalculator state
    // built from the member name and the type of the assigned value.
    return Extensions.CalculateDependenciesTyped(memberAssign.ThisExpr, new TypedDependencyCalculator.State(new TypedIdentifier(memberAssign.MemberName, memberAssign.VarBody.Info.Type)));
  }
  /// <summary>
  /// Dependencies of the target come first, followed by those of the assigned value.
  /// </summary>
  public IEnumerable<TypedIdentifier> MemberAssign(Statement.MemberAssign memberAssign, F2ScriptDependencyCalculatorState state) => MemberAssignExpr(memberAssign).Concat(Expr(memberAssign.VarBody));

  public IEnumerable<TypedIdentifier> While(Statement.While whileStm, F2ScriptDependencyCalculatorState state) => Expr(whileStm.Condition).Concat(Statement(whileStm.Body, state));

  public IEnumerable<TypedIdentifier> Foreach(Statement.Foreach foreachStm, F2ScriptDependencyCalculatorState state) => Expr(foreachStm.Expr).Concat(Statement(foreachStm.Body, state));

  public IEnumerable<TypedIdentifier> If(Statement.If ifStm, F2ScriptDependencyCalculatorState state) => Expr(ifStm.Condition).Concat(Statement(ifStm.Body, state));

  /// <summary>
  /// The order is condition, then if-body, then else-body. A null body falls through to the default
  /// case and throws.
  /// </summary>
  public IEnumerable<TypedIdentifier> IfElse(Statement.IfElse ifElse, F2ScriptDependencyCalculatorState state) => Expr(ifElse.Condition).Concat(Statement(ifElse.IfBody, state)).Concat(Statement(ifElse.ElseBody, state));

  public IEnumerable<TypedIdentifier> ExprStatement(Statement.ExprStatement expr, F2ScriptDependencyCalculatorState state) => Expr(expr.Expr);

  public IEnumerable<TypedIdentifier> Return(Statement.Return ret, F2ScriptDependencyCalculatorState state) => Expr(ret.Expr);

  /// <summary>
  /// The body statements are walked like a Block, and the same state is passed in unchanged.
  /// </summary>
  public IEnumerable<TypedIdentifier> Function(Statement.Function func, F2ScriptDependencyCalculatorState state) => func.Body.SelectMany(s => Statement(s, state));
}
