/*
 * Folds an expression tree bottom-up into the names of the identifiers it is rooted on. Each
 * handler gets its children already reduced to name sequences and picks which of them to pass
 * upward. Member access keeps only its left side, so a.b.c yields just a, while constants and
 * lambdas yield nothing. The extension method starts the fold with a fresh extractor, and the
 * resulting sequences are lazy and keep duplicates.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules.AST;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using static PrivaVia.F2.UIRules.AST.Expr<PrivaVia.F2.UIRules.PosInfo>;

namespace PrivaVia.F2.UIRules.Utility
{
    public class BaseIdentifierExtractor : IExpressionReduceAST<IEnumerable<string>>
    {
        public IEnumerable<string> Binary(Binary b, IEnumerable<string> left, IEnumerable<string> right)
        {
            return left.Concat(right);
        }

        public IEnumerable<string> Constant(Constant c)
        {
            yield break;
        }

        public IEnumerable<string> Identifier(Expr<PosInfo>.Identifier id)
        {
            yield return id.name;
        }

        public IEnumerable<string> IfThenElse(IfThenElse ifElse, IEnumerable<string> condition, IEnumerable<string> trueExpr, IEnumerable<string> falseExpr)
        {
            // The condition's names are dropped; only the two branches contribute.
            return trueExpr.Concat(falseExpr);
        }

        public IEnumerable<string> Indexer(Indexer i, IEnumerable<string> reference, IReadOnlyList<IEnumerable<string>> parameters)
        {
            // Index arguments are dropped, so x[i] yields only the names of x.
            return reference;
        }

        public IEnumerable<string> Invocation(Invocation i, IEnumerable<string> reference, IReadOnlyList<IEnumerable<string>> parameters)
        {
            return reference;
        }

        public IEnumerable<string> Lambda(Lambda l, IReadOnlyList<string> parameters, Expr<PosInfo> expr)
        {
            yield break;
        }

        public IEnumerable<string> MemberAccess(MemberAccess m, IEnumerable<string> left)
        {
            // The member name is discarded, so a.b reduces to whatever a yields.
            return left;
        }

        public IEnumerable<string> ObjectInitializer(ObjectInitializer objectInitializer, IReadOnlyList<(string Name, IEnumerable<string> Expr)> assignments)
        {
            // Only the assigned values contribute; the property names in Item1 are not emitted.
            return assignments.SelectMany(a => a.Item2);
        }

        public IEnumerable<string> Unary(Unary u, IEnumerable<string> operand)
        {
            return operand;
        }
    }

    public static class BaseIdentifierExtractorExtensions
    {
        public static IEnumerable<string> ExtractBaseIdentifiers(this Expr<PosInfo> expr)
        {
            return expr.Reduce(new BaseIdentifierExtractor());
        }
    }
}
