/*
 * Parses expression text into syntax trees through two static entry classes. ExpressionParser
 * reads the text with the Parsing grammar and keeps position info in the tree, except TryParse,
 * which builds a tree without positions. ScriptExpressionParser does the same conversion work with
 * the ScriptParsing grammar. In both ParseAndConvert methods, parsing and conversion run in one
 * try block, so a failure in either reaches the caller as one exception type that quotes the
 * input.
 */
using System;
using PrivaVia.F2.UIRules.AST;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Types;
using Microsoft.FSharp.Core;

namespace PrivaVia.F2.UIRules.Utility
{
	public static class ExpressionParser
	{
		public static Expr<PosInfo> Parse(string s)
		{
			try
			{
				var result = ParseExpr(s);
				return result;
			}
			catch (Exception ex)
			{
				// Any failure is rethrown as ApplicationException that quotes the input text and
				// keeps the original exception as its inner exception.
				throw new ApplicationException("Parse error in expression '" + s + "': " + ex.Message, ex);
			}
		}

		/// <summary>
		/// Uses the parser without position info, so the tree is Expr&lt;Unit&gt;; any exception is
		/// swallowed, leaving expr null and returning false.
		/// </summary>
		public static bool TryParse(string s, out Expr<Unit> expr)
		{
			try
			{
				expr = Parsing.ParseExpr(s);
				return true;
			}
			catch (Exception)
			{
				expr = null;
				return false;
			}
		}

		public static Expr ParseAndConvert(
			string s,
			ExpressionConverterSettings settings,
			IIdentifierResolver identifiers = null,
			IMethodRepository methods = null,
			IClassTypeRepository classTypes = null,
			IReferenceTypeRepository referenceTypes = null)
		{
			try
			{
				var result = ParseExpr(s);
				// Conversion runs inside the same try, so both syntax and conversion errors come
				// out as EvaluationException with the "Parse error" message.
				return result.Convert(identifiers, methods, classTypes, referenceTypes, settings);
			}
			catch (Exception ex)
			{
				throw new EvaluationException("Parse error in expression '" + s + "': " + ex.Message, ex);
			}
		}

		private static Expr<PosInfo> ParseExpr(string expr)
		{
			return Parsing.ParseExprWithPosInfo(expr);
		}
	}

	public static class ScriptExpressionParser
	{
		public static Expr ParseAndConvert(
			string s,
			ExpressionConverterSettings settings,
			IIdentifierResolver identifiers = null,
			IMethodRepository methods = null,
			IClassTypeRepository classTypes = null,
			IReferenceTypeRepository referenceTypes = null)
		{
			try
			{
				var result = ParseExpr(s);
				return result.Convert(identifiers, methods, classTypes, referenceTypes, settings);
			}
			catch (Exception ex)
			{
				throw new EvaluationException("Parse error in expression '" + s + "': " + ex.Message, ex);
			}
		}

		/// <summary>
		/// Differs from ExpressionParser.ParseExpr only in reading the text with the ScriptParsing
		/// grammar.
		/// </summary>
		private static Expr<PosInfo> ParseExpr(string expr)
		{
			return ScriptParsing.ParseExprWithPosInfo(expr);
		}
	}
}
