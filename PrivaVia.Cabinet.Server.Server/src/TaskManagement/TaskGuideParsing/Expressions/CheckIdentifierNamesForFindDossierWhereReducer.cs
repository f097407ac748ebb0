using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.F2.UIRules;
using PrivaVia.F2.UIRules.AST;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Functional;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Expressions;

/// <summary>
/// Checks all identifier names used in Find Dossier where.
/// </summary>
public class CheckIdentifierNamesForFindDossierWhereReducer : IExpressionReduce<bool>
{
	/// <summary>
	/// The errors found in the visitor
	/// </summary>
	private List<CheckError> Errors;
	/// <summary>
	/// Identifies in which part of the configuration the errors occur
	/// </summary>
	private string HereIsIt;
	/// <summary>
	/// The identifers in the given dossier and their elements
	/// </summary>
	private Dictionary<string, HashSet<string>> Identifiers;

	/// <summary>
	/// Checks all identifier names used in Find Dossier where.
	/// </summary>
	/// <param name="errors">The list to add errors to</param>
	/// <param name="hereIsIt">An string with a description of where the current check happens</param>
	/// <param name="fields">The given task guide fields</param>
	public CheckIdentifierNamesForFindDossierWhereReducer(List<CheckError> errors, string hereIsIt, HashSet<string> fields)
    {
        Errors = errors;
        HereIsIt = hereIsIt;
        Identifiers = RelatedItemActionsHelper.GetPossibleIdentifiersForValidation(fields);
	}

	/// <summary>
	/// Every child is reduced before its parent, so identifiers in all branches are checked and
	/// reported.
	/// </summary>
	public bool LazyEvaluateBranches { get => false; }

	public bool Binary(Expr.Binary b, bool left, bool right)
	{
		return true;
	}

	public bool Constant(Expr.Constant c)
	{
		return true;
	}

	public bool Identifier(Expr.Identifier id)
	{
		// Unknown top level identifiers are reported here; member access on them is not reported
		// again.
		if (!Identifiers.ContainsKey(id.Item))
		{
			Errors.Add(new CheckError($"Identifier {id.Item} does not exists in {HereIsIt}"));
			return false;
		}
		return true;
	}

	public bool IfThenElse(Expr.IfThenElse ifElse, bool condition, BranchResult<bool> trueExpr, BranchResult<bool> falseExpr)
	{
		// False from any part, including either branch, makes the whole condition false.
		return condition && trueExpr.Value && falseExpr.Value;
	}

	public bool Invocation(Expr.Invocation i, bool reference, IReadOnlyList<bool> parameters)
	{
		// True only if every parameter reduced to true; an empty parameter list gives true.
		return parameters.All(DelegateExtensions.IdFunc);
	}

	public bool Indexer(Expr.Indexer i, bool reference, IReadOnlyList<bool> parameters)
	{
		return parameters.All(DelegateExtensions.IdFunc);
	}

	public bool Lambda(Expr.Lambda l, IReadOnlyList<Expr.Lambda.LambdaParameter> parameters, Expr expr)
	{
		return true;
    }

	public bool UnboundLambda(Expr.UnboundLambda l, IReadOnlyList<string> parameters, Expr<PosInfo> expr)
    {
		// Unbound lambdas are always rejected in this context.
		Errors.Add(new CheckError($"Unsupported unbound lambda expression in {HereIsIt}"));
		return false;
    }

	public bool MemberAccess(Expr.MemberAccess m, bool left)
	{
		// Nested member access such as a.b.c is accepted without checking the inner members.
		if (m.Item1 is Expr.MemberAccess)
		{
			return true;
		}
		// Only an identifier on the left side is checked here; any other expression passes on
		// its own result.
		if (m.Item1 is not Expr.Identifier leftIdentifier)
		{
			return left;
		}
		string identifierName = leftIdentifier.Item;
		if (!Identifiers.ContainsKey(identifierName))
		{
			// No error is added here because the identifier visit already reported it.
			return false;
		}
		else if (Identifiers[identifierName] != null && !Identifiers[identifierName].Contains(m.Item2))
		{
			Errors.Add(new CheckError($"Identifier '{identifierName}' does not contain the element '{m.Item2}' in {HereIsIt}"));
			return false;
		}
		return true;
	}

	public bool Unary(Expr.Unary u, bool operand)
	{
		return true;
	}

	public bool ConvertTo(Expr.ConvertTo u, bool operand)
	{
		return true;
	}

	public bool ObjectInitializer(Expr.ObjectInitializer objectInitializer, IReadOnlyList<(string, bool)> assignments)
	{
		return true;
	}
}
