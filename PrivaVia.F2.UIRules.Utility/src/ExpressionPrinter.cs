/*
 * Turns a converted expression tree back into readable text by implementing the reduction
 * callbacks. The reducer hands each callback the already printed strings of its children, and the
 * callback joins them with the node's own syntax. Unary and binary results are always wrapped in
 * parentheses, so the output shows grouping without any precedence handling. Lambda bodies come in
 * as trees rather than strings and are printed through a nested Print call.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ConstantValue = PrivaVia.F2.UIRules.Utility.ExpressionConversion.ConstantValue;
using PrivaVia.F2.UIRules.AST;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Linq;
using PrivaVia.StringUtility;

namespace PrivaVia.F2.UIRules.Utility
{
	public class ExpressionPrinter : IExpressionReduce<string>
	{
		#region IExpressionReduce<string> Members

		/// <summary>
		/// Returns false; IfThenElse reads Value on both branch results, since both branches appear
		/// in the printed text.
		/// </summary>
		public bool LazyEvaluateBranches
		{
			get { return false; }
		}

		public string Constant(Expr.Constant c)
		{
			switch (c.Item)
			{
				case ConstantValue.Bool p1:
					return p1.Value.ToString();
				case ConstantValue.String p1:
				{
					// A string constant typed as an enumeration prints as a qualified member:
					// enumeration Color with value Red gives Color.Red; other strings go in single
					// quotes.
					if (c.Info.Type is EnumerationType t1) return t1.Name + "." + p1.Value;
					return "'" + p1.Value + "'";
				}
				case ConstantValue.Long p1:
					return p1.Value.ToString();
				case ConstantValue.Double p1:
					// Invariant culture keeps '.' as the decimal separator in any current culture;
					// decimals also get an "m" suffix, e.g. 2.5m.
					return p1.Value.ToString(CultureInfo.InvariantCulture);
				case ConstantValue.Decimal p1:
					return p1.Value.ToString(CultureInfo.InvariantCulture) + "m";
				default:
					// Constant kinds not matched above print as "???".
					return "???";
			}
		}

		public string Identifier(Expr.Identifier id)
		{
			return id.Item;
		}

		public string ConvertTo(Expr.ConvertTo c, string operand)
		{
			// Conversions print as their operand alone, so the text shows no cast.
			return operand;
		}

		public string Unary(Expr.Unary u, string operand)
		{
			// The operand is always parenthesized, e.g. a Not over x prints !(x).
			if (u.Item1 == Expr.Unary.UnaryOperator.Not)
				return string.Format("!({0})", operand);
			if (u.Item1 == Expr.Unary.UnaryOperator.UMinus)
				return string.Format("-({0})", operand);
			if (u.Item1 == Expr.Unary.UnaryOperator.UPlus)
				return string.Format("+({0})", operand);
			return "???";
		}

		public string Binary(Expr.Binary b, string left, string right)
		{
			// "??" stays in the output for any operator not matched below; note Equal prints as a
			// single "=".
			var op = "??";
			if (b.Item2 == Expr.Binary.BinaryOperator.And)
				op = "&&";
			else if (b.Item2 == Expr.Binary.BinaryOperator.Or)
				op = "||";
			else if (b.Item2 == Expr.Binary.BinaryOperator.Equal)
				op = "=";
			else if (b.Item2 == Expr.Binary.BinaryOperator.NotEqual)
				op = "!=";
			else if (b.Item2 == Expr.Binary.BinaryOperator.Greater)
				op = ">";
			else if (b.Item2 == Expr.Binary.BinaryOperator.GreaterOrEqual)
				op = ">=";
			else if (b.Item2 == Expr.Binary.BinaryOperator.Less)
				op = "<";
			else if (b.Item2 == Expr.Binary.BinaryOperator.LessOrEqual)
				op = "<=";
			else if (b.Item2 == Expr.Binary.BinaryOperator.Plus)
				op = "+";
			else if (b.Item2 == Expr.Binary.BinaryOperator.Minus)
				op = "-";
			else if (b.Item2 == Expr.Binary.BinaryOperator.Mult)
				op = "*";
			else if (b.Item2 == Expr.Binary.BinaryOperator.Div)
				op = "/";
			// Each binary node is wrapped, so a + b * c prints (a + (b * c)).
			return string.Format("({0} {1} {2})", left, op, right);
		}

		public string MemberAccess(Expr.MemberAccess m, string expr)
		{
			// Item2 is the member name appended after the printed target.
			return expr + "." + m.Item2;
		}

		public string Invocation(Expr.Invocation i, string reference, IReadOnlyList<string> parameters)
		{
			return reference + "(" + string.Join(", ", parameters) + ")";
		}

		public string Indexer(Expr.Indexer i, string reference, IReadOnlyList<string> parameters)
		{
			return reference + "[" + string.Join(", ", parameters) + "]";
		}

		public string Lambda(Expr.Lambda l, IReadOnlyList<Expr.Lambda.LambdaParameter> parameters, Expr expr)
		{
			// The body arrives as a tree and is printed with a fresh printer through Print; a null
			// body leaves nothing after the arrow.
			var body = expr != null ? expr.Print() : null;
			// A null parameter list prints as "()"; otherwise the parameters are joined with ","
			// and no space.
			if (parameters == null)
			{
				return "() => " + body;
			}
			else
			{
				var lps = PrivaVia.StringUtility.Utility.Join(",", parameters);
				return "(" + lps + ") => " + body;	
			}
		}

		public string UnboundLambda(Expr.UnboundLambda l, IReadOnlyList<string> parameters, Expr<PosInfo> expr)
		{
			// The positioned body tree is printed through its own Print; the rest matches Lambda
			// above.
			var body = expr != null ? expr.Print() : null;
			if (parameters == null)
			{
				return "() => " + body;
			}
			else
			{
				var lps = PrivaVia.StringUtility.Utility.Join(",", parameters);
				return "(" + lps + ") => " + body;
			}
		}

		public string IfThenElse(Expr.IfThenElse ifElse, string condition, BranchResult<string> trueExpr,
			BranchResult<string> falseExpr)
		{
			// E.g. condition a, branches 1 and 2 give "if (a) then (1) else (2)".
			return $"if ({condition}) then ({trueExpr.Value}) else ({falseExpr.Value})";
		}

		public string ObjectInitializer(Expr.ObjectInitializer objectInitializer, IReadOnlyList<(string, string)> assignments)
		{
			// E.g. type Foo with A set to 1 and B to 'x' gives "new Foo { A = 1, B = 'x' }".
			return $"new {objectInitializer.TypeName} {{ {assignments.Select((a) => $"{a.Item1} = {a.Item2}").StringJoin(", ")} }}";
		}

		#endregion
	}
}
