/*
 * Derives a SHA1 hash key for an Expr by writing a textual trace of the tree into a memory stream
 * and hashing those bytes. ExpressionIteratorTDBU.Reduce drives the visit and calls one method
 * here per node kind. Each method writes a tag naming the kind plus the node's own data, then
 * invokes the callbacks it is given for its children in a fixed order, so the trace follows the
 * tree's shape. The StreamWriter is the only shared state, and the UnitType results carry nothing.
 */
using System;
using System.Collections.Generic;
using PrivaVia.F2.UIRules.AST;
using PrivaVia.Functional;
using PrivaVia.Utility;
using static System.String;

namespace PrivaVia.F2.UIRules.Utility.ExpressionConversion
{
    /// <summary>
    /// Builds a hash key for a specific expression.
    /// </summary>
    public class ExpressionHasher : IExpressionReduce<System.IO.StreamWriter, UnitType>
    {
        /// <summary>
        /// Equal traces give equal keys, so two structurally identical expressions hash to the same
        /// string.
        /// </summary>
        public static string HashExpr(Expr e)
        {
            using var ms = new System.IO.MemoryStream();
            using var sw = new System.IO.StreamWriter(ms);
            ExpressionIteratorTDBU.Reduce(e, new ExpressionHasher(), sw);
            // Flush moves the writer's buffered text into the memory stream; without it the hash
            // would cover only part of the trace, or none of it. Seek then rewinds so hashing
            // reads from the first byte.
            sw.Flush();
            ms.Seek(0, System.IO.SeekOrigin.Begin);
            return SHA1.CalculateSHA1String(ms);
        }
        public UnitType Constant(Expr.Constant c, System.IO.StreamWriter input)
        {
            input.Write("Constant");
            switch (c.Item)
            {
                // Each value is preceded by its type tag, so a Long 1 and a Double 1 produce
                // different traces.
                case ConstantValue.Bool o: input.Write("Bool"); input.Write(o.Value); break;
                case ConstantValue.Decimal o: input.Write("Decimal"); input.Write(o.Value); break;
                case ConstantValue.Double o: input.Write("Double"); input.Write(o.Value); break;
                case ConstantValue.Long o: input.Write("Long"); input.Write(o.Value); break;
                case ConstantValue.String o: input.Write("String"); input.Write(o.Value); break;
                // Any other constant kind throws rather than producing a key from an incomplete
                // trace.
                default: ThrowUnknownExprException(c.Item); break;
            }
            return UnitType.Value;
        }

        /// <summary>
        /// Only the identifier's name is written after the tag.
        /// </summary>
        public UnitType Identifier(Expr.Identifier id, System.IO.StreamWriter input)
        {
            input.Write("Identifier");
            input.Write(id.Item);
            return UnitType.Value;
        }

        /// <summary>
        /// The target type is written before the operand's trace, so converting the same operand to
        /// different types gives different keys.
        /// </summary>
        public UnitType ConvertTo(Expr.ConvertTo c, System.IO.StreamWriter input, Func<System.IO.StreamWriter, UnitType> operand)
        {
            input.Write("ConvertTo");
            input.Write(c.Item1.ToString());
            operand(input);
            return UnitType.Value;
        }

        /// <summary>
        /// The operator's text comes before the operand, so for example negation and logical not
        /// over the same operand differ.
        /// </summary>
        public UnitType Unary(Expr.Unary u, System.IO.StreamWriter input, Func<System.IO.StreamWriter, UnitType> operand)
        {
            input.Write("Unary");
            input.Write(u.Item1.ToString());
            operand(input);
            return UnitType.Value;
        }

        /// <summary>
        /// Item2 is the operator; left is written before right, so a - b and b - a hash
        /// differently.
        /// </summary>
        public UnitType Binary(Expr.Binary b, System.IO.StreamWriter input, Func<System.IO.StreamWriter, UnitType> left, Func<System.IO.StreamWriter, UnitType> right)
        {
            input.Write("Binary");
            input.Write(b.Item2.ToString());
            left(input);
            right(input);
            return UnitType.Value;
        }

        /// <summary>
        /// The member name is written before the trace of the object it is read from.
        /// </summary>
        public UnitType MemberAccess(Expr.MemberAccess m, System.IO.StreamWriter input, Func<System.IO.StreamWriter, UnitType> expr)
        {
            input.Write("MemberAccess");
            input.Write(m.Item2);
            expr(input);
            return UnitType.Value;
        }

        /// <summary>
        /// The target is traced first, then each argument in order; the argument count is not
        /// written as a separate value.
        /// </summary>
        public UnitType Invocation(Expr.Invocation i, System.IO.StreamWriter input, Func<System.IO.StreamWriter, UnitType> reference, IReadOnlyList<Func<System.IO.StreamWriter, UnitType>> parameters)
        {
            input.Write("Invocation");
            reference(input);
            foreach (var p in parameters) p(input);
            return UnitType.Value;
        }

        public UnitType Indexer(Expr.Indexer i, System.IO.StreamWriter input, Func<System.IO.StreamWriter, UnitType> reference, IReadOnlyList<Func<System.IO.StreamWriter, UnitType>> parameters)
        {
            input.Write("Indexer");
            reference(input);
            foreach (var p in parameters) p(input);
            return UnitType.Value;
        }

        /// <summary>
        /// Unlike the other kinds, the body arrives as an unreduced Expr, so this method reduces it
        /// itself with the same hasher and writer. Only the parameter names are recorded.
        /// </summary>
        public UnitType Lambda(Expr.Lambda l, System.IO.StreamWriter input, IReadOnlyList<Expr.Lambda.LambdaParameter> parameters, Expr expr)
        {
            input.Write("Lambda");
            foreach (var p in parameters) input.Write(p.Name);
            ExpressionIteratorTDBU.Reduce(expr, this, input);
            return UnitType.Value;
        }

        /// <summary>
        /// Condition, true branch and false branch are written in that order, so swapping the
        /// branches changes the key.
        /// </summary>
        public UnitType IfThenElse(Expr.IfThenElse ifElse, System.IO.StreamWriter input, Func<System.IO.StreamWriter, UnitType> condition, Func<System.IO.StreamWriter, UnitType> trueExpr, Func<System.IO.StreamWriter, UnitType> falseExpr)
        {
            input.Write("IfThenElse");
            condition(input);
            trueExpr(input);
            falseExpr(input);
            return UnitType.Value;
        }

        /// <summary>
        /// The type name comes first, then each property name followed by its value's trace in the
        /// given order, so reordering assignments changes the key.
        /// </summary>
        public UnitType ObjectInitializer(Expr.ObjectInitializer objectInitializer, System.IO.StreamWriter input, IReadOnlyList<(string, Func<System.IO.StreamWriter, UnitType>)> assignments)
        {
            input.Write("ObjectInitializer");
            input.Write(objectInitializer.TypeName);
            foreach (var (propName, valueConv) in assignments)
            {
                input.Write(propName);
                valueConv(input);
            }
            return UnitType.Value;
        }

        /// <summary>
        /// Throws InvalidOperationException quoting the element's ToString text. It is declared
        /// void so that it can sit as a statement in the switch default.
        /// </summary>
        private void ThrowUnknownExprException(object o) => throw new InvalidOperationException($"An uknown type of expression element was encountered: '{o}'");
    }
}
