/*
 * Pairs a target expression type with two Expr-rewriting functions, one for the left operand and
 * one for the right. Each function defaults to the identity, and its IsConverter flag turns true
 * only when a non-null function is passed to the constructor.
 */
using System;
using PrivaVia.F2.UIRules.AST;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.Utility.ExpressionConversion
{
    /// <summary>
    /// Converter used for converting an expression type into another.
    /// </summary>
    public class TypeConverter
    {
        public Types.ExpressionType ExpressionType { get; set; }
        public Func<Expr, Expr> Left = (x) => x;
        public Boolean          LeftIsConverter = false;
        public Func<Expr, Expr> Right = (x) => x;
        public Boolean          RightIsConverter = false;
        public TypeConverter(Types.ExpressionType expressionType, Func<Expr, Expr> left = null, Func<Expr, Expr> right = null)
        {
            ExpressionType = expressionType;
            // Passing null keeps the identity function and leaves the flag false, so the flag
            // tells a real conversion apart from a pass-through.
            if (left != null) { Left = left; LeftIsConverter = true; }
            if (right != null) { Right = right; RightIsConverter = true; }
        }
    }
}
