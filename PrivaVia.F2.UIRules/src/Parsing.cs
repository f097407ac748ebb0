using Microsoft.FSharp.Core;
using PrivaVia.F2.UIRules.AST;

namespace PrivaVia.F2.UIRules
{
    /// <summary>
    /// Parses a standalone rule expression, in which '=' compares.
    /// </summary>
    public static class Parsing
    {
        /// <summary>
        /// The tree carries no positions.
        /// </summary>
        public static Expr<Unit> ParseExpr(string source) => SyntaxParser<Unit>.ParseStandaloneExpr(source, false, p => null);

        public static Expr<PosInfo> ParseExprWithPosInfo(string source) => SyntaxParser<PosInfo>.ParseStandaloneExpr(source, false, p => p);
    }
}
