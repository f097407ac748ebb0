/*
 * Runs parsed scripts statement by statement against a calculation environment. Each statement
 * yields an F2ScriptStatementResult, and a Return marks it so that enclosing sequences stop early
 * through FirstReturnOrLastOrEmpty. Blocks, loop bodies, branch bodies and function calls run in
 * child executors whose environment has an empty scope pushed on top, so their declarations stay
 * local. Expressions are reduced by a PredicateCalculator bound to the executor's current
 * environment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules.Utility.Calculation.Environment;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Values;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using Environment = PrivaVia.F2.UIRules.Utility.Calculation.Environment.CalculationEnvironment;
using Script = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Script;

namespace PrivaVia.F2.UIRules.Utility.Scripting;

public class F2ScriptExecutor
{
    public ICalculationEnvironment CalculationEnvironment { get; }

    public F2ScriptExecutor(ICalculationEnvironment calculationEnvironment)
    {
        CalculationEnvironment = calculationEnvironment;
        // An immutable environment gets an empty scope pushed on top, so this executor always
        // works on an environment that reports itself mutable.
        if (!CalculationEnvironment.IsMutable)
            CalculationEnvironment = Environment.PushEmptyScope(CalculationEnvironment);
    }

    public F2ScriptStatementResult Script(Script script)
    {
        return Statements(script.Body).FirstReturnOrLastOrEmpty();
    }

    public F2ScriptStatementResult Statement(Statement stm)
    {
        return stm switch
        {
            Statement.Block block => Block(block),
            Statement.Var var => Var(var),
            Statement.Assign assign => Assign(assign),
            Statement.MemberAssign memberAssign => MemberAssign(memberAssign),
            Statement.While whileStm => While(whileStm),
            Statement.Foreach foreachStm => Foreach(foreachStm),
            Statement.If ifStm => If(ifStm),
            Statement.IfElse ifElse => IfElse(ifElse),
            Statement.ExprStatement expr => ExprStatement(expr),
            Statement.Return ret => Return(ret),
            Statement.Function function => Function(function),
            _ => throw new EvaluationException("Unknown statement type.")
        };
    }

    /// <summary>
    /// Select is lazy. Statements run only as FirstReturnOrLastOrEmpty enumerates them, so the
    /// statements after a return never run.
    /// </summary>
    public IEnumerable<F2ScriptStatementResult> Statements(IEnumerable<Statement> statements)
        => statements.Select(Statement);

    public F2ScriptStatementResult Block(Statement.Block block)
    {
        var executor = NewExecutorScope();
        return executor.Statements(block.Statements).FirstReturnOrLastOrEmpty();
    }

    public F2ScriptStatementResult Var(Statement.Var var)
    {
        // The name is declared before the body is evaluated. The new variable is therefore already
        // in scope while its initialiser runs.
        CalculationEnvironment.DeclareVariable(var.Name);
        var result = Expression(var.Body);
        CalculationEnvironment.AssignValue(var.Name, result);
        return new F2ScriptStatementResult(result, false);
    }

    /// <summary>
    /// Nothing is declared here, so the name must already resolve in the environment.
    /// </summary>
    public F2ScriptStatementResult Assign(Statement.Assign assign)
    {
        var result = Expression(assign.Body);
        CalculationEnvironment.AssignValue(assign.Name, result);
        return new F2ScriptStatementResult(result, false);
    }

    public F2ScriptStatementResult MemberAssign(Statement.MemberAssign memberAssign)
    {
        // The target is evaluated first. The right-hand side is only evaluated once the target is
        // known to support member assignment.
        var thisValue = Expression(memberAssign.ThisExpr);
        if (thisValue is IValueMemberAssign value)
        {
            var result = Expression(memberAssign.VarBody);
            value.AssignMember(memberAssign.MemberName, result);
            return new F2ScriptStatementResult(result, false);
        }
        if (thisValue == null)
        {
            throw new EvaluationException("Cannot assign to null value");
        }
        throw new EvaluationException($"Unexpected value: {thisValue}");
    }

    public F2ScriptStatementResult While(Statement.While whileStm)
    {
        F2ScriptStatementResult result = null;
        // Only a boxed true continues the loop. Null or any non-boolean condition value ends it
        // like false.
        while (Equals(Expression(whileStm.Condition), true))
        {
            result = StatementWithNewScope(whileStm.Body);
            if (result.IsReturn)
                return result;
        }

        // A loop whose condition is false at the start returns Empty. Otherwise it returns the
        // result of the last body run.
        return result ?? F2ScriptStatementResult.Empty;
    }

    public F2ScriptStatementResult Foreach(Statement.Foreach foreachStm)
    {
        var expr = Expression(foreachStm.Expr);
        IEnumerable<object> elements = null;
        // IValueIterable is checked before the generic and non-generic enumerable cases, so values
        // implementing several of them iterate through Values.
        if (expr is IValueIterable iterable)
            elements = iterable.Values;
        else if (expr is IEnumerable<object> enumerable)
            elements = enumerable;
        else if (expr is IEnumerable nonGeneric)
            elements = nonGeneric.Cast<object>();
        else
            throw new EvaluationException($"Cannot iterate over value: {expr ?? "null"}");
        F2ScriptStatementResult result = null;
        foreach (var element in elements)
        {
            // Each element gets a fresh child scope. The loop variable is declared anew per
            // iteration and does not leak after the loop.
            var executor = NewExecutorScope();
            executor.CalculationEnvironment.DeclareVariable(foreachStm.VarName);
            executor.CalculationEnvironment.AssignValue(foreachStm.VarName, element);
            result = executor.Statement(foreachStm.Body);
            if (result.IsReturn)
                return result;
        }

        return result ?? F2ScriptStatementResult.Empty;
    }

    public F2ScriptStatementResult If(Statement.If ifStm)
    {
        if (Equals(Expression(ifStm.Condition), true))
            return StatementWithNewScope(ifStm.Body);
        return F2ScriptStatementResult.Empty;
    }

    public F2ScriptStatementResult IfElse(Statement.IfElse ifElse)
    {
        if (Equals(Expression(ifElse.Condition), true))
            return StatementWithNewScope(ifElse.IfBody);
        return StatementWithNewScope(ifElse.ElseBody);
    }

    public F2ScriptStatementResult ExprStatement(Statement.ExprStatement expr)
    {
        var result = Expression(expr.Expr);
        return new F2ScriptStatementResult(result, false);
    }

    public F2ScriptStatementResult Return(Statement.Return ret)
    {
        var result = Expression(ret.Expr);
        return new F2ScriptStatementResult(result, true);
    }

    /// <summary>
    /// Binds the function name to an invokable value. Defining the function returns Empty and runs
    /// none of its body.
    /// </summary>
    public F2ScriptStatementResult Function(Statement.Function function)
    {
        CalculationEnvironment.DeclareVariable(function.Name);
        CalculationEnvironment.AssignValue(function.Name, new LambdaInvokable(args =>
        {
            // Each call builds a new scope on top of the defining executor's environment, not the
            // caller's.
            var executor = NewExecutorScope();
            // Zip pairs parameters and arguments up to the shorter list. Extra arguments are
            // ignored, and parameters without an argument are left undeclared.
            foreach (var (p, v) in function.Parameters.Zip(args, (p, v) => (p, v)))
            {
                executor.CalculationEnvironment.DeclareVariable(p.Name);
                executor.CalculationEnvironment.AssignValue(p.Name, v);
            }

            var result = executor.Statements(function.Body).FirstReturnOrLastOrEmpty();
            // The call returns the first return value, or else the last statement's value. An
            // empty body returns null.
            return result.Value;
        }) { Type = new StandardInvokableType(function.Parameters.Select(p => p.Type).ToList(), function.ReturnType) });

        return F2ScriptStatementResult.Empty;
    }


    private object Expression(ExpressionConversion.Expr expr)
    {
        // A missing expression, for example a bare return, evaluates to null.
        if (expr == null)
            return null;
        var predicateCalc = new PredicateCalculator(CalculationEnvironment);

        return expr.Reduce(predicateCalc);
    }

    private F2ScriptStatementResult StatementWithNewScope(Statement stm)
    {
        return GetScriptExecutorForStatement(stm).Statement(stm);
    }

    private F2ScriptExecutor GetScriptExecutorForStatement(Statement stm)
    {
        // A statement that reports creating its own scope runs on this executor. Any other
        // statement gets a pushed child scope, so a Var used as an If body does not leak into the
        // enclosing scope.
        if (stm.CreatesNewScope)
            return this;
        return NewExecutorScope();
    }

    private F2ScriptExecutor NewExecutorScope()
    {
        return new F2ScriptExecutor(Environment.PushEmptyScope(CalculationEnvironment));
    }
}
