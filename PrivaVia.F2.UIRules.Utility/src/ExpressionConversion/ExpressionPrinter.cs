/*
 * Renders an Expr<PosInfo> as readable, source-like text and serves as the visitor for
 * ExpressionIterator.Reduce. Each method receives the already-printed text of its children and
 * wraps it in the node's own syntax. Unary and binary results are fully parenthesized, so the
 * output never relies on operator precedence. Unrecognized kinds print as question marks instead
 * of throwing, and lambda bodies, which arrive unprinted, are printed here through Print.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules.AST;
using PrivaVia.Linq;
using ExpressionType = PrivaVia.F2.UIRules.Utility.Types.ExpressionType;
using PosInfoExpr = PrivaVia.F2.UIRules.AST.Expr<PrivaVia.F2.UIRules.PosInfo>;
using static System.String;

namespace PrivaVia.F2.UIRules.Utility.ExpressionConversion
{
    public class ExpressionPrinter : IExpressionReduceAST<string>
    {
        public string Constant(PosInfoExpr.Constant c)
        {
            if (c.value.IsBool) return ((AST.ConstantValue.Bool)c.value).Item.ToString();
            // Strings are wrapped in single quotes, e.g. the string abc prints as 'abc'.
            if (c.value.IsString) return "'" + ((AST.ConstantValue.String)c.value).Item + "'";
            if (c.value.IsLong) return ((AST.ConstantValue.Long)c.value).Item.ToString();
            // Double and decimal use the invariant culture, so the decimal separator is always
            // '.'. Decimals also get an 'm' suffix, e.g. 1.5m.
            if (c.value.IsDouble) return ((AST.ConstantValue.Double)c.value).Item.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (c.value.IsDecimal) return ((AST.ConstantValue.Decimal)c.value).Item.ToString(System.Globalization.CultureInfo.InvariantCulture) + "m";
            return "???";
        }

        public string Identifier(PosInfoExpr.Identifier id) => id.name;

        public string Unary(PosInfoExpr.Unary u, string operand)
        {
            // The operand is always parenthesized, e.g. !(a) or -((a + b)).
            if (u.unaryOperator.IsNot) return Format("!({0})", operand);
            if (u.unaryOperator.IsUMinus) return Format("-({0})", operand);
            if (u.unaryOperator.IsUPlus) return Format("+({0})", operand);
            return "???";
        }

        public string Binary(PosInfoExpr.Binary b, string left, string right)
        {
            // The operator stays '??' when none of the listed cases match; equality prints as a
            // single '='.
            var op = "??";
            if (b.binaryOperator.IsAnd) op = "&&";
            else if (b.binaryOperator.IsOr) op = "||";
            else if (b.binaryOperator.IsEqual) op = "=";
            else if (b.binaryOperator.IsNotEqual) op = "!=";
            else if (b.binaryOperator.IsGreater) op = ">";
            else if (b.binaryOperator.IsGreaterOrEqual) op = ">=";
            else if (b.binaryOperator.IsLess) op = "<";
            else if (b.binaryOperator.IsLessOrEqual) op = "<=";
            else if (b.binaryOperator.IsPlus) op = "+";
            else if (b.binaryOperator.IsMinus) op = "-";
            else if (b.binaryOperator.IsMult) op = "*";
            else if (b.binaryOperator.IsDiv) op = "/";
            // Nesting shows up as nested parentheses, e.g. And over (a Less 3) and b prints as ((a
            // < 3) && b).
            return Format("({0} {1} {2})", left, op, right);
        }

        public string MemberAccess(PosInfoExpr.MemberAccess m, string expr) => expr + "." + m.memberName;

        /// <summary>
        /// Arguments are joined by ", " after the printed target, e.g. f(x, 1).
        /// </summary>
        public string Invocation(PosInfoExpr.Invocation i, string reference, IReadOnlyList<string> parameters) => reference + "(" +
                                                                                                    Join(", ", parameters) + ")";

        public string Indexer(PosInfoExpr.Indexer i, string reference, IReadOnlyList<string> parameters) => reference + "[" +
                                                                                                    Join(", ", parameters) + "]";

        public string Lambda(PosInfoExpr.Lambda l, IReadOnlyList<string> parameters, PosInfoExpr expr)
        {
            // The body is printed here because the iterator passes it unreduced. A null body
            // leaves the text after the arrow empty, since concatenating null adds nothing.
            string exprStr = expr == null? null : expr.Print();
            if (parameters == null) return "() => " + exprStr;
            // A single parameter prints bare, e.g. x => (x > 1); more parameters go in parentheses
            // joined by ',', e.g. (x,y) => (x + y).
            if (parameters?.Count == 1) return parameters[0] + " => " + exprStr;
            var parameterList = StringUtility.Utility.Join(",", parameters);
            return "(" + parameterList + ") => " + exprStr;
        }

        public string IfThenElse(PosInfoExpr.IfThenElse ifElse, string condition, string trueExpr, string falseExpr)
        {
            return $"if ({condition}) then ({trueExpr}) else ({falseExpr})";
        }

        public string ObjectInitializer(PosInfoExpr.ObjectInitializer objectInitializer, IReadOnlyList<(string, string)> assignments)
        {
            // The doubled braces emit literal braces, e.g. new Point { X = 1, Y = 2 }.
            return $"new {objectInitializer.typeName} {{ {assignments.Select(a => a.Item1 + " = " + a.Item2).StringJoin(", ")} }}";
        }
    }
}
