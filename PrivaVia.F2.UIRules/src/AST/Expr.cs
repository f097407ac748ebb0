/*
 * Represents parsed expressions as a closed union of ten node kinds, each a nested sealed subclass
 * of Expr<T>, where T is whatever annotation the caller attaches to every node. The private base
 * constructor keeps other classes from deriving, and the internal case constructors leave the
 * static New* factories as the way to build nodes from outside the assembly. Child nodes are
 * themselves Expr<T>, so a tree is built bottom-up by passing finished nodes into the factories.
 * It is read back by testing the Is* flags or pattern-matching on the nested types.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.F2.UIRules.AST
{
    /// <summary>
    /// An expression as the parser reads it, one case a node kind; every node carries an extra
    /// value (its position, or nothing).
    /// </summary>
    public abstract class Expr<T>
    {
        /// <summary>
        /// Only the nested classes can call this, so code that handles all ten cases covers every
        /// Expr&lt;T&gt;.
        /// </summary>
        private Expr() { }

        /// <summary>
        /// Every case returns the extra value that was passed to its factory, so a walk over a tree
        /// can get each node's annotation without knowing its kind.
        /// </summary>
        public abstract T Extra { get; }

        /// <summary>
        /// These test the runtime kind, and exactly one of them is true for any node.
        /// </summary>
        public bool IsConstant => this is Constant;
        public bool IsIdentifier => this is Identifier;
        public bool IsUnary => this is Unary;
        public bool IsBinary => this is Binary;
        public bool IsMemberAccess => this is MemberAccess;
        public bool IsInvocation => this is Invocation;
        public bool IsIndexer => this is Indexer;
        public bool IsLambda => this is Lambda;
        public bool IsIfThenElse => this is IfThenElse;
        public bool IsObjectInitializer => this is ObjectInitializer;

        /// <summary>
        /// The factories return the base type, so callers cast or pattern-match to reach the case's
        /// fields.
        /// </summary>
        public static Expr<T> NewConstant(ConstantValue value, T extra) => new Constant(value, extra);
        public static Expr<T> NewIdentifier(string name, T extra) => new Identifier(name, extra);
        public static Expr<T> NewUnary(UnaryOperator unaryOperator, Expr<T> expr, T extra) => new Unary(unaryOperator, expr, extra);
        public static Expr<T> NewBinary(Expr<T> leftExpr, BinaryOperator binaryOperator, Expr<T> rightExpr, T extra) => new Binary(leftExpr, binaryOperator, rightExpr, extra);
        public static Expr<T> NewMemberAccess(Expr<T> expr, string memberName, T extra, T memberExtra) => new MemberAccess(expr, memberName, extra, memberExtra);
        /// <summary>
        /// Invocation and Indexer have the same shape; f(x) and f[x] both hold expr f and one
        /// parameter x, and only the node kind tells them apart.
        /// </summary>
        public static Expr<T> NewInvocation(Expr<T> expr, Expr<T>[] parameters, T extra) => new Invocation(expr, parameters, extra);
        public static Expr<T> NewIndexer(Expr<T> expr, Expr<T>[] parameters, T extra) => new Indexer(expr, parameters, extra);
        public static Expr<T> NewLambda(string[] parameters, Expr<T> expr, T extra) => new Lambda(parameters, expr, extra);
        public static Expr<T> NewIfThenElse(Expr<T> condExpr, Expr<T> trueExpr, Expr<T> falseExpr, T extra) => new IfThenElse(condExpr, trueExpr, falseExpr, extra);
        /// <summary>
        /// The tuples map Item1 to the member name, Item2 to the value, Item3 to the assignment's
        /// position and Item4 to the name's position.
        /// </summary>
        public static Expr<T> NewObjectInitializer(string typeName, Tuple<string, Expr<T>, T, T>[] assignments, T extra) => new ObjectInitializer(typeName, assignments, extra);

        public sealed class Constant : Expr<T>
        {
            /// <summary>
            /// The lower-case extra and the overridden Extra return the same stored value.
            /// </summary>
            internal Constant(ConstantValue value, T extra) { this.value = value; this.extra = extra; }
            public ConstantValue value { get; }
            public T extra { get; }
            public override T Extra => extra;
        }

        public sealed class Identifier : Expr<T>
        {
            internal Identifier(string name, T extra) { this.name = name; this.extra = extra; }
            public string name { get; }
            public T extra { get; }
            public override T Extra => extra;
        }

        public sealed class Unary : Expr<T>
        {
            internal Unary(UnaryOperator unaryOperator, Expr<T> expr, T extra) { this.unaryOperator = unaryOperator; this.expr = expr; this.extra = extra; }
            public UnaryOperator unaryOperator { get; }
            public Expr<T> expr { get; }
            public T extra { get; }
            public override T Extra => extra;
        }

        public sealed class Binary : Expr<T>
        {
            /// <summary>
            /// Operand order is kept as given, so for a - b leftExpr is a and rightExpr is b; this
            /// matters for Minus, Div and the comparison operators.
            /// </summary>
            internal Binary(Expr<T> leftExpr, BinaryOperator binaryOperator, Expr<T> rightExpr, T extra) { this.leftExpr = leftExpr; this.binaryOperator = binaryOperator; this.rightExpr = rightExpr; this.extra = extra; }
            public Expr<T> leftExpr { get; }
            public BinaryOperator binaryOperator { get; }
            public Expr<T> rightExpr { get; }
            public T extra { get; }
            public override T Extra => extra;
        }

        /// <summary>
        /// expr.memberName; memberExtra is the position of the member name alone.
        /// </summary>
        public sealed class MemberAccess : Expr<T>
        {
            internal MemberAccess(Expr<T> expr, string memberName, T extra, T memberExtra) { this.expr = expr; this.memberName = memberName; this.extra = extra; this.memberExtra = memberExtra; }
            public Expr<T> expr { get; }
            public string memberName { get; }
            public T extra { get; }
            public T memberExtra { get; }
            public override T Extra => extra;
        }

        public sealed class Invocation : Expr<T>
        {
            /// <summary>
            /// The node keeps the caller's array rather than a copy, so later changes to that array
            /// show through the read-only parameters view.
            /// </summary>
            internal Invocation(Expr<T> expr, Expr<T>[] parameters, T extra) { this.expr = expr; this.parameters = parameters; this.extra = extra; }
            public Expr<T> expr { get; }
            public IReadOnlyList<Expr<T>> parameters { get; }
            public T extra { get; }
            public override T Extra => extra;
        }

        public sealed class Indexer : Expr<T>
        {
            internal Indexer(Expr<T> expr, Expr<T>[] parameters, T extra) { this.expr = expr; this.parameters = parameters; this.extra = extra; }
            public Expr<T> expr { get; }
            public IReadOnlyList<Expr<T>> parameters { get; }
            public T extra { get; }
            public override T Extra => extra;
        }

        /// <summary>
        /// Only the parameter names are stored; the body is a single expression in which those
        /// names appear as Identifier nodes.
        /// </summary>
        public sealed class Lambda : Expr<T>
        {
            internal Lambda(string[] parameters, Expr<T> expr, T extra) { this.parameters = parameters; this.expr = expr; this.extra = extra; }
            public IReadOnlyList<string> parameters { get; }
            public Expr<T> expr { get; }
            public T extra { get; }
            public override T Extra => extra;
        }

        public sealed class IfThenElse : Expr<T>
        {
            internal IfThenElse(Expr<T> condExpr, Expr<T> trueExpr, Expr<T> falseExpr, T extra) { this.condExpr = condExpr; this.trueExpr = trueExpr; this.falseExpr = falseExpr; this.extra = extra; }
            public Expr<T> condExpr { get; }
            public Expr<T> trueExpr { get; }
            public Expr<T> falseExpr { get; }
            public T extra { get; }
            public override T Extra => extra;
        }

        /// <summary>
        /// new typeName { name = expr, ... }; each assignment holds the name, the value, the
        /// position of the whole assignment and that of the name.
        /// </summary>
        public sealed class ObjectInitializer : Expr<T>
        {
            /// <summary>
            /// The assignments array is stored as given, in source order, and a repeated name stays
            /// as a separate tuple.
            /// </summary>
            internal ObjectInitializer(string typeName, Tuple<string, Expr<T>, T, T>[] assignments, T extra) { this.typeName = typeName; this.assignments = assignments; this.extra = extra; }
            public string typeName { get; }
            public IReadOnlyList<Tuple<string, Expr<T>, T, T>> assignments { get; }
            public T extra { get; }
            public override T Extra => extra;
        }
    }
}
