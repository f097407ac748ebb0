using PrivaVia.F2.UIRules.AST;

namespace PrivaVia.F2.UIRules
{
    /// <summary>
    /// Parses scripts and script expressions, in which '=' assigns and '==' compares.
    /// </summary>
    public static class ScriptParsing
    {
        public static Script<PosInfo> ParseScriptWithPosInfo(string source) => SyntaxParser<PosInfo>.ParseScript(source, p => p);

        public static Expr<PosInfo> ParseExprWithPosInfo(string source) => SyntaxParser<PosInfo>.ParseStandaloneExpr(source, true, p => p);
    }
}
