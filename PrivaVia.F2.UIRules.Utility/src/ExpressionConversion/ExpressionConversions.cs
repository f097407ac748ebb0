/*
 * Turns parsed scripts and expressions that carry position info into typed, checked trees. The
 * extension methods fold a single expression through ExpressionIterator.Reduce, using either a
 * printer or a converter. F2ScriptConverter walks statements recursively and reduces every
 * embedded expression with its ExpressionConverter. It also declares names in ConvertEnvironment
 * scopes and coerces conditions, assignments and returns to their expected types, throwing
 * EvaluationException with the position of the failing node. Nested scopes are made by building a
 * new F2ScriptConverter over a pushed environment, while F2ScriptConverterState carries the
 * current function's name and expected return type down the recursion. The Statement subclasses
 * hold the converted parts plus StatementType, the type of value a statement yields, or null.
 */
#pragma warning disable CA1707 // Identifiers should not contain underscores (fixing this breaks a LOT of code)
#pragma warning disable SA1300 // Element should begin with upper case letter (fixing this would be a breaking change)
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Linq;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.AST;

namespace PrivaVia.F2.UIRules.Utility.ExpressionConversion;

public static class Extensions {
    /// <summary>
    /// Folds the expression bottom-up with an ExpressionPrinter reducer, so the result is whatever
    /// string the printer builds for the root node.
    /// </summary>
    public static string Print(this Expr<PosInfo> expr) {
        var reducer = new ExpressionPrinter();
        return ExpressionIterator.Reduce(expr, reducer);
    }
    /// <summary>
    /// Unlike the overload below, this one never binds top-level lambda parameters, even when the
    /// settings provide bindings.
    /// </summary>
    public static Expr Convert(this Expr<PosInfo> expr, ExpressionConverterSettings settings) {
        var converter = new ExpressionConverter(settings);
        return ExpressionIterator.Reduce(expr, converter);
    }
    public static Expr Convert(
            this Expr<PosInfo> expr,
            IIdentifierResolver identifiers,
            IMethodRepository methods,
            IClassTypeRepository classTypes,
            IReferenceTypeRepository referenceTypes,
            ExpressionConverterSettings settings
        ) {
        var converter = new ExpressionConverter(identifiers, methods, classTypes, referenceTypes, settings);
        var result = ExpressionIterator.Reduce(expr, converter);
        // The binding step runs only when the whole expression reduced to an unbound lambda and
        // bindings were supplied. It uses the same converter that did the reduction. In every
        // other case, including an unbound lambda with null bindings, the reduced result is
        // returned as is.
        if (result is Expr.UnboundLambda lambdaExpr && settings.TopLevelLambdaBindings != null)
            return converter.BindLambdaParameters(lambdaExpr, settings.TopLevelLambdaBindings);
        else
            return result;
    }
}

/// <summary>
/// One instance works against one scope of the environment. Entering a nested scope creates a new
/// instance with the same settings and a pushed environment instead of changing this one.
/// </summary>
public class F2ScriptConverter {
    ExpressionConverterSettings ExpressionConverterSettings { get; }
    ConvertEnvironment ConvertEnvironment { get; }
    ExpressionConverter ExpressionConverter { get; }
    public F2ScriptConverter(ExpressionConverterSettings expressionConverterSettings, ConvertEnvironment convertEnvironment) {
        this.ExpressionConverterSettings = expressionConverterSettings;
        this.ConvertEnvironment = convertEnvironment;
        // The expression converter is built from this instance's environment pieces, so each
        // scoped converter gets its own.
        this.ExpressionConverter = new ExpressionConverter(convertEnvironment.IdentifierDeclarations, convertEnvironment.Methods, convertEnvironment.ClassTypes, convertEnvironment.ReferenceTypes, expressionConverterSettings);
    }

    /// <summary>
    /// The top level starts from the default state, which has no expected return type, so top-level
    /// return values are not coerced.
    /// </summary>
    public Script Script(Script<PosInfo> script) {
        var body = this.Statements(script.sBody, F2ScriptConverterState.Default);
        return new Script(script, body);
    }
    /// <summary>
    /// Any statement kind without an arm here throws EvaluationException at that statement's
    /// position.
    /// </summary>
    public Statement Statement(Statement<PosInfo> statement, F2ScriptConverterState state) => statement switch {
        Statement<PosInfo>.Block bl        => Block(bl, state),
        Statement<PosInfo>.Var v           => Var(v, state),
        Statement<PosInfo>.Assign a        => Assign(a, state),
        Statement<PosInfo>.MemberAssign a  => MemberAssign(a, state),
        Statement<PosInfo>.While w         => While(w, state),
        Statement<PosInfo>.Foreach f       => Foreach(f, state),
        Statement<PosInfo>.If i            => If(i, state),
        Statement<PosInfo>.IfElse l        => IfElse(l, state),
        Statement<PosInfo>.ExprStatement e => ExprStatement(e, state),
        Statement<PosInfo>.ReturnWithBody r => ReturnWithBody(r, state),
        Statement<PosInfo>.ReturnWithoutBody r => ReturnWithoutBody(r, state),
        Statement<PosInfo>.Function f      => Function(f, state),
        _ => throw new EvaluationException("Unknown statement", statement.Extra)
    };

    /// <summary>
    /// Statements are converted in source order with the same state. Order matters because Var and
    /// Function declare names that later statements look up. ToArray forces the conversion at once,
    /// so declarations and errors happen here rather than on a later enumeration.
    /// </summary>
    public IReadOnlyList<Statement> Statements(IReadOnlyList<Statement<PosInfo>> statements, F2ScriptConverterState state) => statements
        .Select(s => Statement(s, state))
        .ToArray();

    public Statement.Block Block(Statement<PosInfo>.Block block, F2ScriptConverterState state) {
        // Inner statements run in a pushed scope, so names declared inside the block do not stay
        // declared in this converter's scope.
        var converter = new F2ScriptConverter(this.ExpressionConverterSettings, this.ConvertEnvironment.PushScope());
        var innerStms = converter.Statements(block.statements, state);
        // The block's type is the first result Choose gives for the inner statements'
        // StatementType values, or null when there is none.
        var returnType = innerStms.Choose(s => s.StatementType).FirstOrDefault();
        return new Statement.Block(block, innerStms, returnType, new StatementInfo(block));
    }
    public Statement.Var Var(Statement<PosInfo>.Var var, F2ScriptConverterState state) {
        // The initializer is converted before the name is declared, so the variable's type is
        // whatever type its initializer was inferred to have.
        var body = var.varBody.Reduce(this.ExpressionConverter);
        var varName = var.varName;
        // Redeclaring a name that already exists in the current scope throws.
        DeclareVariableInScope(this.ConvertEnvironment, varName, body.Info.Type, "the variable '" + varName + "'", var.varExtra);
        return new Statement.Var(var, varName, body, new StatementInfo(var));
    }
    public Statement.Assign Assign(Statement<PosInfo>.Assign assign, F2ScriptConverterState state) {
        // Assignment never declares anything: the name must already resolve through the
        // environment.
        if (!this.ConvertEnvironment.TryGetVariable(assign.varName, out var variable))
            throw new EvaluationException("Cannot assign the undeclared variable '" + assign.varName + "'.", assign.varExtra);
        var body = assign.varBody.Reduce(this.ExpressionConverter);
        // The right-hand side is coerced to the variable's declared type. How a mismatch is
        // reported is left to the type converter.
        body = this.ConvertEnvironment.TypeConverter.ConvertExpressionToMatchExpectedType(variable.Type, body, "assignment to the var '" + assign.varName + "'");
        return new Statement.Assign(assign, assign.varName, body, new StatementInfo(assign));
    }
    /// <summary>
    /// Checks run in a fixed order. The target type must support member assignment. If it also
    /// exposes member access, the member must exist. The member must be assignable. Only then is
    /// the value converted and coerced to that member's type.
    /// </summary>
    public Statement.MemberAssign MemberAssign(Statement<PosInfo>.MemberAssign memberAssign, F2ScriptConverterState state) {
        var thisExpr = memberAssign.expr.Reduce(this.ExpressionConverter);
        if (thisExpr.Info.Type is ITypeMemberAssign typeMemberAssign) {
            // Existence is checked only for types that also implement ITypeMemberAccess. Other
            // assignable types go straight to the assignability check.
            if (typeMemberAssign is ITypeMemberAccess typeMemberAccess) {
                if (!typeMemberAccess.MemberAccessible(memberAssign.memberName))
                    throw new EvaluationException($"The member '{memberAssign.memberName}' does not exist for the type '{thisExpr.Info.Type}'.", memberAssign.memberExtra);
            }
            if (!typeMemberAssign.MemberAssignable(memberAssign.memberName))
                throw new EvaluationException($"Unable to assign values to the property '{memberAssign.memberName}' in the type '{thisExpr.Info.Type}'", memberAssign.extra);
            var varBody = memberAssign.varBody.Reduce(this.ExpressionConverter);
            varBody = this.ConvertEnvironment.TypeConverter.ConvertExpressionToMatchExpectedType(typeMemberAssign.MemberType(memberAssign.memberName), varBody, $"assignment to the member '{memberAssign.memberName}' in the type '{thisExpr.Info.Type}'");
            return new Statement.MemberAssign(memberAssign, thisExpr, memberAssign.memberName, varBody, new StatementInfo(memberAssign));
        }
        else throw new EvaluationException($"Cannot assign new values to values of type '{thisExpr.Info.Type}'", memberAssign.extra);
    }
    public Statement.While While(Statement<PosInfo>.While whileStm, F2ScriptConverterState state) {
        var cond = whileStm.whileCond.Reduce(this.ExpressionConverter);
        cond = this.ConvertEnvironment.TypeConverter.ConvertExpressionToMatchExpectedType(ExpressionType.BoolType, cond, "While-loop condition");
        // An empty body is rejected outright, because the loop could otherwise never change its
        // own condition.
        if (whileStm.whileBody.IsEmptyBlock)
            throw new EvaluationException("While body cannot be empty, as this would result in an infinite loop", whileStm.whileBody.Extra);
        // The body is converted through StatementWithNewScope, so declarations inside it stay
        // local to the loop.
        return new Statement.While(whileStm, cond, this.StatementWithNewScope(whileStm.whileBody, state), new StatementInfo(whileStm));
    }
    public Statement.Foreach Foreach(Statement<PosInfo>.Foreach foreachStm, F2ScriptConverterState state) {
        // The loop expression is converted in the outer scope, so it cannot see the loop variable.
        var loopExpr = foreachStm.expr.Reduce(this.ExpressionConverter);
        if (loopExpr.Info.Type is ITypeIterable iterable) {
            // The loop variable lives in its own pushed scope, typed with the iterable's item
            // type.
            var newScopeConvertEnvironment = this.NewConverterScope();
            DeclareVariableInScope(newScopeConvertEnvironment.ConvertEnvironment, foreachStm.varName, iterable.ItemType, "the variable '" + foreachStm.varName + "'", foreachStm.varExtra);
            // The body is converted with Statement rather than StatementWithNewScope, so a block
            // body pushes one more scope on top of the loop variable's.
            return new Statement.Foreach(foreachStm.varName, loopExpr, newScopeConvertEnvironment.Statement(foreachStm.body, state), new StatementInfo(foreachStm));
        }
        else {
            throw new EvaluationException($"Expression of type '{loopExpr.Info.Type}' is not iterable.", foreachStm.expr.Extra);
        }
    }
    public Statement.If If(Statement<PosInfo>.If ifStm, F2ScriptConverterState state) {
        var cond = ifStm.ifCond.Reduce(this.ExpressionConverter);
        cond = this.ConvertEnvironment.TypeConverter.ConvertExpressionToMatchExpectedType(ExpressionType.BoolType, cond, "if condition");
        // If always has a null StatementType, so a return inside a lone if branch does not count
        // as a returned value for an enclosing function's check.
        return new Statement.If(ifStm, cond, this.StatementWithNewScope(ifStm.ifBody, state), new StatementInfo(ifStm));
    }
    public Statement.IfElse IfElse(Statement<PosInfo>.IfElse ifElse, F2ScriptConverterState state) {
        var cond = ifElse.ifCond.Reduce(this.ExpressionConverter);
        cond = this.ConvertEnvironment.TypeConverter.ConvertExpressionToMatchExpectedType(ExpressionType.BoolType, cond, "if condition");
        var ifBodyStm = this.StatementWithNewScope(ifElse.ifBody, state);
        var elseBodyStm = this.StatementWithNewScope(ifElse.elseBody, state);
        var type1 = ifBodyStm.StatementType;
        var type2 = elseBodyStm.StatementType;
        // A type results only when both branches yield one. For example, a branch returning T
        // paired with a branch returning nothing gives null. When both yield types, the common
        // ancestor's type is used, and it is null if no common ancestor is found.
        var retTypeExpr = type1 == null || type2 == null
            ? null
            : this.ConvertEnvironment.IdentifierDeclarations.TypeConverterDefinition
                    .GetCommonAncestorTypeConverter(type1, type2)?.ExpressionType;
        return new Statement.IfElse(ifElse, cond, ifBodyStm, elseBodyStm, retTypeExpr, new StatementInfo(ifElse));
    }
    public Statement.ExprStatement ExprStatement(Statement<PosInfo>.ExprStatement expr, F2ScriptConverterState state) {
        var exprExpr = expr.expr.Reduce(this.ExpressionConverter);
        return new Statement.ExprStatement(expr, exprExpr, new StatementInfo(expr));
    }

    /// <summary>
    /// Outside a non-void function the expected type is null and the value keeps its own type.
    /// Inside one, the value is coerced to the function's return type before its type is recorded.
    /// </summary>
    public Statement.Return ReturnWithBody(Statement<PosInfo>.ReturnWithBody ret, F2ScriptConverterState state) {
        var retExpr = ret.expr.Reduce(this.ExpressionConverter);
        if (state.ExpectedReturnType != null) {
            var typeConverter = this.ConvertEnvironment.IdentifierDeclarations.TypeConverterDefinition;
            retExpr = typeConverter.ConvertExpressionToMatchExpectedType(state.ExpectedReturnType, retExpr, "Function '" + state.CurrentFunction + "' return statement");
        }
        return new Statement.Return(ret, retExpr, retExpr.Info.Type, new StatementInfo(ret));
    }
    /// <summary>
    /// A bare return has no expression and a null type, so it never counts as returning a value.
    /// </summary>
    public Statement.Return ReturnWithoutBody(Statement<PosInfo>.ReturnWithoutBody ret, F2ScriptConverterState state) => new Statement.Return(ret, null, null, new StatementInfo(ret));

    public Statement.Function.Parameter Parameter(Parameter<PosInfo> parameter) {
        // Unknown type names translate to null, which is turned into an exception at the
        // parameter's position.
        var t = this.ConvertEnvironment.TranslateTypeName(parameter.pType) ?? throw new EvaluationException("Invalid parameter type '" + parameter.pType + "'", parameter.Extra);
        return new Statement.Function.Parameter(t, parameter.pName);
    }

    /// <summary>
    /// Steps in order: translate parameters, reject duplicate parameter names, translate the return
    /// type, and switch the state for non-void functions. Then the function's name and invokable
    /// type are declared in the current scope, the parameters are declared in a pushed scope, and
    /// the body is converted there and checked against the return type.
    /// </summary>
    public Statement.Function Function(Statement<PosInfo>.Function function, F2ScriptConverterState state) {
        var parameters = function.fParams.Select(p => Parameter(p)).ToList();
        var nonDistinctParameters = parameters.NonDistinctElementsBy(p => p.Name);
        if (nonDistinctParameters.Count > 0)
            throw new EvaluationException("In the function '" + function.fName + "' the following parameters are defined multiple times: " + nonDistinctParameters.Select(p => p.Name).StringJoin(" "), function.fNameExtra);
        var returnType = this.ConvertEnvironment.TranslateTypeName(function.fReturnType) ?? throw new EvaluationException($"Invalid return type '{function.fReturnType}' for the function '{function.fName}'", function.fNameExtra);
        // Void functions keep the incoming state, so their return values are not coerced here.
        // They are still rejected below, because any typed top-level statement fails a void
        // function.
        if (!Equals(returnType, ScriptTypes.Void))
            state = state.WithFunctionContext(function.fName, returnType);
        var type = new StandardInvokableType(parameters.Select(p => p.Type).ToList(), returnType);
        DeclareVariableInScope(this.ConvertEnvironment, function.fName, type, "the function '" + function.fName + "'", function.fNameExtra);
        var converter = NewConverterScope();
        // Zip pairs each converted parameter with its source node only to reach that node's
        // position. Both lists have the same length because one was built by Select over the
        // other.
        foreach (var (p1, p2) in parameters.Zip(function.fParams, (p1, p2) => (p1, p2))) {
            DeclareVariableInScope(converter.ConvertEnvironment, p1.Name, p1.Type, $"the function parameter '{p1.Name}' in the function '{function.fName}'", p2.extra);
        }
        var body = converter.Statements(function.fBody, state);
        // Only top-level statements of the body are inspected, using the types that Block, IfElse
        // and Return propagate upward.
        if (Equals(returnType, ScriptTypes.Void)) {
            foreach (var stm in body) {
                if (stm.StatementType != null)
                    throw new EvaluationException("The function '" + function.fName + "' cannot return a value.", stm.AST.Extra);
            }
        }
        else {
            var hasReturnValue = false;
            // Every typed top-level statement must equal the return type exactly (Equals, not
            // convertibility), and at least one must exist. For example, a body whose only return
            // sits in an if without an else has no typed top-level statement and fails with "Not
            // all code paths". An if/else where both branches return T gives IfElse type T and
            // passes.
            foreach (var stm in body) {
                if (stm.StatementType != null) {
                    if (!stm.StatementType.Equals(returnType))
                        throw new EvaluationException($"The body of the function '{function.fName}' does not have the expected return type '{returnType}'.", stm.AST.Extra);
                    hasReturnValue = true;
                }
            }
            if (!hasReturnValue) throw new EvaluationException("Not all code paths return a value in the function '" + function.fName + "'.", function.fNameExtra);
        }
        return new Statement.Function(function, returnType, function.fName, parameters, body, new StatementInfo(function));
    }

    /// <summary>
    /// Converts a branch or loop body so that its declarations cannot reach the enclosing scope.
    /// </summary>
    Statement StatementWithNewScope(Statement<PosInfo> stm, F2ScriptConverterState state) => this.GetConverterForStatement(stm).Statement(stm, state);
    /// <summary>
    /// A statement whose AST reports CreatesNewScope reuses this converter, since it is expected to
    /// push its own scope. Any other statement gets a pushed converter so a single declaration body
    /// stays local.
    /// </summary>
    F2ScriptConverter GetConverterForStatement(Statement<PosInfo> stm) => stm.CreatesNewScope ? this : this.NewConverterScope();

    F2ScriptConverter NewConverterScope() => new F2ScriptConverter(this.ExpressionConverterSettings, this.ConvertEnvironment.PushScope());
    /// <summary>
    /// A failed declaration throws with the given description and position, so callers need not
    /// check a result.
    /// </summary>
    void DeclareVariableInScope(ConvertEnvironment convertEnvironment, string varName, ExpressionType varType, string errorMsgType, PosInfo posInfo) {
        if (!convertEnvironment.TryDeclareVariable(varName, varType))
            throw new EvaluationException("Could not declare " + errorMsgType + ", since the name is already defined in the scope", posInfo);

    }
}
/// <summary>
/// An immutable value passed down the recursion. WithFunctionContext returns a copy, so a nested
/// function's context never leaks back to its caller's state.
/// </summary>
public struct F2ScriptConverterState {
    public string CurrentFunction { get; private set; }
    public ExpressionType ExpectedReturnType { get; private set; }

    public F2ScriptConverterState WithFunctionContext(string currentFunction, ExpressionType expectedReturnType) => this with {
        CurrentFunction = currentFunction,
        ExpectedReturnType = expectedReturnType
    };

    F2ScriptConverterState(ExpressionType expectedReturnType, string currentFunction) {
        this.ExpectedReturnType = expectedReturnType;
        this.CurrentFunction = currentFunction;
    }

    /// <summary>
    /// The default state has no expected return type and an empty function name.
    /// </summary>
    public static F2ScriptConverterState Default => new(null, "");
}

public class Script {
    public IReadOnlyList<Statement> Body { get; }
    public Script<PosInfo> AST { get; }
    public Script(Script<PosInfo> ast, IReadOnlyList<Statement> body) {
        this.AST = ast;
        this.Body = body;
    }
}

public abstract class Statement { 
    /// <summary>
    /// The type of value the statement yields to its enclosing body, or null. Only Block, IfElse
    /// and Return can carry a non-null type.
    /// </summary>
    public abstract ExpressionType StatementType { get; }
    public StatementInfo StatementInfo { get; }
    public bool CreatesNewScope => this.StatementInfo.CreatesNewScope;

    /// <summary>
    /// Set by each subclass constructor. Foreach's constructor does not take or set it.
    /// </summary>
    public virtual Statement<PosInfo> AST { get; protected set; }
    public Statement(StatementInfo statementInfo) {
        this.StatementInfo = statementInfo;
    }
    public class Block : Statement {
        public IReadOnlyList<Statement> Statements { get; }
        public override ExpressionType StatementType { get; }
        public Block(Statement<PosInfo> ast, IReadOnlyList<Statement> statements, ExpressionType statementType, StatementInfo statementInfo) : base (statementInfo) {
            this.AST = ast;
            this.Statements = statements;
            this.StatementType = statementType;
        }
    }
    public class Var : Statement {
        public string Name { get; }
        public Expr Body { get; }
        public override ExpressionType StatementType => null;
        public Var(Statement<PosInfo> ast, string name, Expr body, StatementInfo statementInfo) : base (statementInfo) {
            this.AST = ast;
            this.Name = name;
            this.Body = body;
        }
    }
    public class MemberAssign : Statement {
        public Expr ThisExpr { get; }
        public string MemberName { get; }
        public Expr VarBody { get; }
        public override ExpressionType StatementType => null;
        public MemberAssign(Statement<PosInfo> ast, Expr thisExpr, string memberName, Expr varBody, StatementInfo statementInfo) : base (statementInfo) {
            this.AST = ast;
            this.ThisExpr = thisExpr;
            this.MemberName = memberName;
            this.VarBody = varBody;
        }
    }
    public class Assign : Statement {
        public string Name { get; }
        public Expr Body { get; }
        public override ExpressionType StatementType => null;
        public Assign(Statement<PosInfo> ast, string name, Expr body, StatementInfo statementInfo) : base (statementInfo) {
            this.AST = ast;
            this.Name = name;
            this.Body = body;
        }
    }
    public class While : Statement {
        public Expr Condition { get; }
        public Statement Body { get; }
        public override ExpressionType StatementType => null;
        public While(Statement<PosInfo> ast, Expr condition, Statement body, StatementInfo statementInfo) : base (statementInfo) {
            this.AST = ast;
            this.Condition = condition;
            this.Body = body;
        }
    }
    public class Foreach : Statement {
        public string VarName { get; }
        public Expr Expr { get; }
        public Statement Body { get; }
        public override ExpressionType StatementType => null;
        public Foreach(string varName, Expr expr, Statement body, StatementInfo statementInfo) : base (statementInfo) {
            this.VarName = varName;
            this.Expr = expr;
            this.Body = body;
        }
    }
    public class If : Statement {
        public Expr Condition { get; }
        public Statement Body { get; }
        public override ExpressionType StatementType => null;
        public If(Statement<PosInfo> ast, Expr condition, Statement body, StatementInfo statementInfo) : base (statementInfo) {
            this.AST = ast;
            this.Condition = condition;
            this.Body = body;
        }
    }
    public class IfElse : Statement {
        public Expr Condition { get; }
        public Statement IfBody { get; }
        public Statement ElseBody { get; }
        public override ExpressionType StatementType { get; }
        public IfElse(Statement<PosInfo> ast, Expr condition, Statement ifBody, Statement elseBody, ExpressionType statementType, StatementInfo statementInfo) : base (statementInfo) {
            this.AST = ast;
            this.Condition = condition;
            this.IfBody = ifBody;
            this.ElseBody = elseBody;
            this.StatementType = statementType;
        }
    }
    public class ExprStatement : Statement {
        public Expr Expr { get; }
        public override ExpressionType StatementType => null;
        public ExprStatement(Statement<PosInfo> ast, Expr expr, StatementInfo statementInfo) : base (statementInfo) {
            this.AST = ast;  
            this.Expr = expr;
        }
    }
    public class Return : Statement {
        public Expr Expr { get; }
        public override ExpressionType StatementType { get; }
        public Return(Statement<PosInfo> ast, Expr expr, ExpressionType statementType, StatementInfo statementInfo) : base (statementInfo) {
            this.AST = ast;
            this.Expr = expr;
            this.StatementType = statementType;
        }
    }
    public class Function : Statement {
        public ExpressionType ReturnType { get; }
        public string Name { get; }
        public IReadOnlyList<Parameter> Parameters { get; }
        public IReadOnlyList<Statement> Body { get; }
        /// <summary>
        /// A function declaration yields no type, so declaring a nested function never counts as a
        /// return of the enclosing body.
        /// </summary>
        public override ExpressionType StatementType => null;
        public Function(Statement<PosInfo> ast, ExpressionType returnType, string name, IReadOnlyList<Parameter> parameters, IReadOnlyList<Statement> body, StatementInfo statementInfo) : base (statementInfo) {
            this.AST = ast;
            this.ReturnType = returnType;
            this.Name = name;
            this.Parameters = parameters;
            this.Body = body;
        }
        public class Parameter {
            public ExpressionType Type { get; }
            public string Name { get; }
            public Parameter(ExpressionType type, string name) {
                this.Type = type;
                this.Name = name;
            }
        }
    }
}
/// <summary>
/// Holds scope information copied from the source node, so converted statements report the same
/// CreatesNewScope value as their AST.
/// </summary>
public class StatementInfo {
    public bool CreatesNewScope { get; }
    public StatementInfo(bool createsNewScope) {
        this.CreatesNewScope = createsNewScope;
    }
    public StatementInfo(Statement<PosInfo> stm) : this(stm.CreatesNewScope) { }
}

#pragma warning restore SA1300 // Element should begin with upper case letter
#pragma warning restore CA1707 // Identifiers should not contain underscores
