/*
 * Represents each statement kind of a script as a nested subclass of one abstract base, and the
 * static New* factories build them and return the base type. Every case keeps the parts read from
 * the source together with extra, the value covering the whole statement. The cases that name
 * something also keep a separate value for that name alone. Code that uses a statement tells the
 * cases apart by type tests, as CreatesNewScope and IsEmptyBlock do, and then reads the fields of
 * the matching subclass.
 */
using System.Collections.Generic;

namespace PrivaVia.F2.UIRules.AST
{
    /// <summary>
    /// A statement of a script as the parser reads it. The *Extra fields beside extra hold the
    /// position of a name alone (variable, member, function).
    /// </summary>
    public abstract class Statement<T>
    {
        /// <summary>
        /// Being private, this constructor can only be reached by the nested classes, so no type
        /// outside this class can derive from it and the set of statement kinds stays the one
        /// listed below.
        /// </summary>
        private Statement() { }

        /// <summary>
        /// Each case returns its own extra field here, so a consumer can get the span of any
        /// statement without knowing its kind.
        /// </summary>
        public abstract T Extra { get; }

        /// <summary>
        /// Only a block opens a scope of its own.
        /// </summary>
        public bool CreatesNewScope => this is Block;

        /// <summary>
        /// True only for a Block whose list holds no statements; every other kind returns false,
        /// even a Function with an empty body.
        /// </summary>
        public bool IsEmptyBlock => this is Block b && b.statements.Count == 0;

        /// <summary>
        /// The array is stored as it is passed, not copied, so changing it after this call changes
        /// the block's statements.
        /// </summary>
        public static Statement<T> NewBlock(Statement<T>[] statements, T extra) => new Block(statements, extra);
        /// <summary>
        /// For var x = 1; the parser passes the span of the whole statement as extra and the span
        /// of x alone as varExtra.
        /// </summary>
        public static Statement<T> NewVar(string varName, Expr<T> varBody, T extra, T varExtra) => new Var(varName, varBody, extra, varExtra);
        /// <summary>
        /// Same fields as Var, but the parser builds it for a name followed by '=' without the var
        /// keyword.
        /// </summary>
        public static Statement<T> NewAssign(string varName, Expr<T> varBody, T extra, T varExtra) => new Assign(varName, varBody, extra, varExtra);
        /// <summary>
        /// For a.b = 1, expr is a, memberName is b, varBody is 1 and memberExtra covers b alone.
        /// </summary>
        public static Statement<T> NewMemberAssign(Expr<T> expr, string memberName, Expr<T> varBody, T extra, T memberExtra) => new MemberAssign(expr, memberName, varBody, extra, memberExtra);
        public static Statement<T> NewWhile(Expr<T> whileCond, Statement<T> whileBody, T extra) => new While(whileCond, whileBody, extra);
        /// <summary>
        /// varName is the loop variable, expr the sequence and varExtra the position of the loop
        /// variable's name.
        /// </summary>
        public static Statement<T> NewForeach(string varName, Expr<T> expr, Statement<T> body, T extra, T varExtra) => new Foreach(varName, expr, body, extra, varExtra);
        public static Statement<T> NewIf(Expr<T> ifCond, Statement<T> ifBody, T extra) => new If(ifCond, ifBody, extra);
        /// <summary>
        /// A statement with an else branch is a separate case, so If has no else field at all and
        /// code handling it never checks for a missing branch.
        /// </summary>
        public static Statement<T> NewIfElse(Expr<T> ifCond, Statement<T> ifBody, Statement<T> elseBody, T extra) => new IfElse(ifCond, ifBody, elseBody, extra);
        public static Statement<T> NewExprStatement(Expr<T> expr, T extra) => new ExprStatement(expr, extra);
        /// <summary>
        /// return expr; and a bare return; are two cases, so a ReturnWithoutBody has no expression
        /// field to test for null.
        /// </summary>
        public static Statement<T> NewReturnWithBody(Expr<T> expr, T extra) => new ReturnWithBody(expr, extra);
        public static Statement<T> NewReturnWithoutBody(T extra) => new ReturnWithoutBody(extra);
        /// <summary>
        /// fNameExtra covers the function's name alone, while the parser gives extra the whole
        /// declaration from the return type to the closing brace.
        /// </summary>
        public static Statement<T> NewFunction(string fReturnType, string fName, Parameter<T>[] fParams, Statement<T>[] fBody, T extra, T fNameExtra) => new Function(fReturnType, fName, fParams, fBody, extra, fNameExtra);

        public sealed class Block : Statement<T>
        {
            internal Block(Statement<T>[] statements, T extra) { this.statements = statements; this.extra = extra; }
            public IReadOnlyList<Statement<T>> statements { get; }
            public T extra { get; }
            public override T Extra => extra;
        }

        public sealed class Var : Statement<T>
        {
            internal Var(string varName, Expr<T> varBody, T extra, T varExtra) { this.varName = varName; this.varBody = varBody; this.extra = extra; this.varExtra = varExtra; }
            public string varName { get; }
            public Expr<T> varBody { get; }
            public T extra { get; }
            public T varExtra { get; }
            public override T Extra => extra;
        }

        public sealed class Assign : Statement<T>
        {
            internal Assign(string varName, Expr<T> varBody, T extra, T varExtra) { this.varName = varName; this.varBody = varBody; this.extra = extra; this.varExtra = varExtra; }
            public string varName { get; }
            public Expr<T> varBody { get; }
            public T extra { get; }
            public T varExtra { get; }
            public override T Extra => extra;
        }

        public sealed class MemberAssign : Statement<T>
        {
            internal MemberAssign(Expr<T> expr, string memberName, Expr<T> varBody, T extra, T memberExtra) { this.expr = expr; this.memberName = memberName; this.varBody = varBody; this.extra = extra; this.memberExtra = memberExtra; }
            public Expr<T> expr { get; }
            public string memberName { get; }
            public Expr<T> varBody { get; }
            public T extra { get; }
            public T memberExtra { get; }
            public override T Extra => extra;
        }

        public sealed class While : Statement<T>
        {
            internal While(Expr<T> whileCond, Statement<T> whileBody, T extra) { this.whileCond = whileCond; this.whileBody = whileBody; this.extra = extra; }
            public Expr<T> whileCond { get; }
            public Statement<T> whileBody { get; }
            public T extra { get; }
            public override T Extra => extra;
        }

        public sealed class Foreach : Statement<T>
        {
            internal Foreach(string varName, Expr<T> expr, Statement<T> body, T extra, T varExtra) { this.varName = varName; this.expr = expr; this.body = body; this.extra = extra; this.varExtra = varExtra; }
            public string varName { get; }
            public Expr<T> expr { get; }
            public Statement<T> body { get; }
            public T extra { get; }
            public T varExtra { get; }
            public override T Extra => extra;
        }

        public sealed class If : Statement<T>
        {
            internal If(Expr<T> ifCond, Statement<T> ifBody, T extra) { this.ifCond = ifCond; this.ifBody = ifBody; this.extra = extra; }
            public Expr<T> ifCond { get; }
            public Statement<T> ifBody { get; }
            public T extra { get; }
            public override T Extra => extra;
        }

        public sealed class IfElse : Statement<T>
        {
            internal IfElse(Expr<T> ifCond, Statement<T> ifBody, Statement<T> elseBody, T extra) { this.ifCond = ifCond; this.ifBody = ifBody; this.elseBody = elseBody; this.extra = extra; }
            public Expr<T> ifCond { get; }
            public Statement<T> ifBody { get; }
            public Statement<T> elseBody { get; }
            public T extra { get; }
            public override T Extra => extra;
        }

        public sealed class ExprStatement : Statement<T>
        {
            internal ExprStatement(Expr<T> expr, T extra) { this.expr = expr; this.extra = extra; }
            public Expr<T> expr { get; }
            public T extra { get; }
            public override T Extra => extra;
        }

        public sealed class ReturnWithBody : Statement<T>
        {
            internal ReturnWithBody(Expr<T> expr, T extra) { this.expr = expr; this.extra = extra; }
            public Expr<T> expr { get; }
            public T extra { get; }
            public override T Extra => extra;
        }

        public sealed class ReturnWithoutBody : Statement<T>
        {
            internal ReturnWithoutBody(T extra) { this.extra = extra; }
            public T extra { get; }
            public override T Extra => extra;
        }

        /// <summary>
        /// A typed function: fReturnType fName(pType pName, ...) { fBody }.
        /// </summary>
        public sealed class Function : Statement<T>
        {
            internal Function(string fReturnType, string fName, Parameter<T>[] fParams, Statement<T>[] fBody, T extra, T fNameExtra) { this.fReturnType = fReturnType; this.fName = fName; this.fParams = fParams; this.fBody = fBody; this.extra = extra; this.fNameExtra = fNameExtra; }
            public string fReturnType { get; }
            public string fName { get; }
            /// <summary>
            /// The parameter array is kept as passed and exposed read-only; each Parameter carries
            /// the position of its own name.
            /// </summary>
            public IReadOnlyList<Parameter<T>> fParams { get; }
            public IReadOnlyList<Statement<T>> fBody { get; }
            public T extra { get; }
            public T fNameExtra { get; }
            public override T Extra => extra;
        }
    }
}
