/*
 * Parses rule expressions and scripts by recursive descent over a token list the Lexer builds in
 * full first. One cursor, pos, walks that list: Peek looks ahead without moving it, while Accept
 * and Expect move past a token of the wanted kind. Each grammar method notes where it started, so
 * Span can turn the tokens it consumed into a PosInfo and, through makeExtra, into the node's T.
 * ParseScript reads statements until Eof, while ParseStandaloneExpr reads one expression and then
 * requires Eof.
 */
using System;
using System.Collections.Generic;
using PrivaVia.F2.UIRules.AST;

namespace PrivaVia.F2.UIRules
{
    /// <summary>
    /// Recursive-descent parser for rule expressions and scripts. From the loosest to the tightest:
    /// lambda (x => e, (x, y) => e), c ? a : b and if c then a else b, OR (||), AND (&amp;&amp;), the
    /// comparisons (=, !=, &lt;, &lt;=, &gt;, &gt;=), + and -, * and /, ??, the prefix operators
    /// (!, -, +), then member access, invocation and indexing. Each node gets the extra value made
    /// from the span of its tokens.
    /// </summary>
    internal sealed class SyntaxParser<T>
    {
        /// <summary>
        /// Always ends with the Eof token added by the Lexer, which Peek relies on when it clamps
        /// its index.
        /// </summary>
        private readonly List<Token> tokens;
        private readonly Func<PosInfo, T> makeExtra;
        /// <summary>
        /// Index of the next unread token; it only moves forward, so any lookahead is done by Peek
        /// with an offset.
        /// </summary>
        private int pos;

        private SyntaxParser(string source, bool script, Func<PosInfo, T> makeExtra)
        {
            // A null source is read as empty text, giving only Eof: a script then has no
            // statements, and an expression fails with expected an expression.
            this.tokens = Lexer.Tokenize(source ?? "", script);
            this.makeExtra = makeExtra;
        }

        public static Expr<T> ParseStandaloneExpr(string source, bool script, Func<PosInfo, T> makeExtra)
        {
            var parser = new SyntaxParser<T>(source, script, makeExtra);
            var expr = parser.Expr();
            parser.Expect(TokenKind.Eof, "end of expression");
            return expr;
        }

        public static Script<T> ParseScript(string source, Func<PosInfo, T> makeExtra)
        {
            var parser = new SyntaxParser<T>(source, true, makeExtra);
            return new Script<T>(parser.StatementsUntil(TokenKind.Eof));
        }

        #region Statements

        /// <summary>
        /// Consumes the end token as well. If Eof comes before an expected '}', Statement is called
        /// on Eof and the error comes from Primary.
        /// </summary>
        private Statement<T>[] StatementsUntil(TokenKind end)
        {
            var statements = new List<Statement<T>>();
            while (!Accept(end))
                statements.Add(Statement());
            return statements.ToArray();
        }

        private Statement<T> Statement()
        {
            int start = pos;
            switch (Peek().Kind)
            {
                case TokenKind.LParCurl:
                    pos++;
                    var block = StatementsUntil(TokenKind.RParCurl);
                    return Statement<T>.NewBlock(block, Span(start));
                case TokenKind.Var:
                {
                    pos++;
                    // The index is taken before ExpectId moves past the name, so At(name) covers
                    // the name alone.
                    int name = pos;
                    var varName = ExpectId();
                    Expect(TokenKind.Assign, "'='");
                    var body = Expr();
                    Expect(TokenKind.SemiColon, "';'");
                    return Statement<T>.NewVar(varName, body, Span(start), At(name));
                }
                case TokenKind.While:
                {
                    pos++;
                    var cond = ParenthesizedCondition();
                    // The body is one statement, so a braced block or a single statement both
                    // work.
                    var body = Statement();
                    return Statement<T>.NewWhile(cond, body, Span(start));
                }
                case TokenKind.Foreach:
                {
                    pos++;
                    Expect(TokenKind.LPar, "'('");
                    Expect(TokenKind.Var, "'var'");
                    int name = pos;
                    var varName = ExpectId();
                    Expect(TokenKind.In, "'in'");
                    var expr = Expr();
                    Expect(TokenKind.RPar, "')'");
                    var body = Statement();
                    return Statement<T>.NewForeach(varName, expr, body, Span(start), At(name));
                }
                case TokenKind.If:
                {
                    pos++;
                    var cond = ParenthesizedCondition();
                    var body = Statement();
                    // The nested Statement call for body has already taken any else that follows
                    // an inner if, so in if (a) if (b) x(); else y(); the else belongs to the
                    // inner if.
                    if (!Accept(TokenKind.Else))
                        return Statement<T>.NewIf(cond, body, Span(start));
                    var elseBody = Statement();
                    return Statement<T>.NewIfElse(cond, body, elseBody, Span(start));
                }
                case TokenKind.Return:
                {
                    pos++;
                    if (Accept(TokenKind.SemiColon))
                        return Statement<T>.NewReturnWithoutBody(Span(start));
                    var expr = Expr();
                    Expect(TokenKind.SemiColon, "';'");
                    return Statement<T>.NewReturnWithBody(expr, Span(start));
                }
                // Two names in a row, as in bool f(...), can only begin a function declaration;
                // this guard is checked before the assignment case below.
                case TokenKind.Id when Peek(1).Kind == TokenKind.Id:
                    return Function();
                case TokenKind.Id when Peek(1).Kind == TokenKind.Assign:
                {
                    var varName = ExpectId();
                    pos++;
                    var body = Expr();
                    Expect(TokenKind.SemiColon, "';'");
                    return Statement<T>.NewAssign(varName, body, Span(start), At(start));
                }
                default:
                {
                    var expr = Expr();
                    // A member target such as a.b = 1 is first read as an expression; Expr stops
                    // at = because Assign is no binary operator, and the MemberAccess node is then
                    // split into its object and member name.
                    if (Peek().Kind == TokenKind.Assign && expr is Expr<T>.MemberAccess member)
                    {
                        pos++;
                        var body = Expr();
                        Expect(TokenKind.SemiColon, "';'");
                        return Statement<T>.NewMemberAssign(member.expr, member.memberName, body, Span(start), member.memberExtra);
                    }
                    // Any expression whose IsInvocation is false is rejected here, with the error
                    // placed at the statement's first token.
                    if (!expr.IsInvocation)
                        throw Error(tokens[start], "only an assignment or a method call can stand as a statement");
                    Expect(TokenKind.SemiColon, "';'");
                    return Statement<T>.NewExprStatement(expr, Span(start));
                }
            }
        }

        private Expr<T> ParenthesizedCondition()
        {
            Expect(TokenKind.LPar, "'('");
            var cond = Expr();
            Expect(TokenKind.RPar, "')'");
            return cond;
        }

        /// <summary>
        /// returnType name(type name, ...) { statements }
        /// </summary>
        private Statement<T> Function()
        {
            // start is the return type's index, so the function's span runs from its return type
            // to the closing brace of its body.
            int start = pos;
            var returnType = ExpectId();
            int name = pos;
            var fName = ExpectId();
            Expect(TokenKind.LPar, "'('");
            var parameters = new List<Parameter<T>>();
            if (!Accept(TokenKind.RPar))
            {
                do
                {
                    var pType = ExpectId();
                    int pName = pos;
                    parameters.Add(Parameter<T>.NewParameter(pType, ExpectId(), At(pName)));
                }
                while (Accept(TokenKind.Comma));
                Expect(TokenKind.RPar, "')'");
            }
            Expect(TokenKind.LParCurl, "'{'");
            var body = StatementsUntil(TokenKind.RParCurl);
            return Statement<T>.NewFunction(returnType, fName, parameters.ToArray(), body, Span(start), At(name));
        }

        #endregion

        #region Expressions

        private Expr<T> Expr()
        {
            int start = pos;
            // x => e is seen from two tokens; the body is parsed with Expr, so a lambda reaches as
            // far right as it can.
            if (Peek().Kind == TokenKind.Id && Peek(1).Kind == TokenKind.Impl)
            {
                var parameter = ExpectId();
                pos++;
                return Expr<T>.NewLambda(new[] { parameter }, Expr(), Span(start));
            }
            if (IsParenthesizedLambda())
            {
                pos++;
                var parameters = new List<string>();
                if (!Accept(TokenKind.RPar))
                {
                    do parameters.Add(ExpectId()); while (Accept(TokenKind.Comma));
                    Expect(TokenKind.RPar, "')'");
                }
                Expect(TokenKind.Impl, "'=>'");
                return Expr<T>.NewLambda(parameters.ToArray(), Expr(), Span(start));
            }
            var cond = Binary(0);
            // Both branches are full expressions, so a ? b : c ? d : e nests the second
            // conditional in the false branch.
            if (!Accept(TokenKind.Question))
                return cond;
            var trueExpr = Expr();
            Expect(TokenKind.Colon, "':'");
            var falseExpr = Expr();
            return Expr<T>.NewIfThenElse(cond, trueExpr, falseExpr, Span(start));
        }

        /// <summary>
        /// Looks ahead for "( )" or "( id, ... )" followed by "=>".
        /// </summary>
        private bool IsParenthesizedLambda()
        {
            // Only looks ahead and never moves pos. For (a, b) => a it walks Id, Comma, Id to
            // reach ) at offset 4 and finds => at offset 5; for (a + b) the + is neither comma nor
            // ), so the parentheses are grouping.
            if (Peek().Kind != TokenKind.LPar) return false;
            int i = 1;
            if (Peek(i).Kind != TokenKind.RPar)
            {
                while (true)
                {
                    if (Peek(i).Kind != TokenKind.Id) return false;
                    i++;
                    if (Peek(i).Kind != TokenKind.Comma) break;
                    i++;
                }
                if (Peek(i).Kind != TokenKind.RPar) return false;
            }
            return Peek(i + 1).Kind == TokenKind.Impl;
        }

        /// <summary>
        /// The binary operators by precedence level, loosest first; all associate to the left.
        /// </summary>
        private static readonly (TokenKind Token, BinaryOperator Operator)[][] BinaryLevels =
        {
            new[] { (TokenKind.Or, BinaryOperator.Or) },
            new[] { (TokenKind.And, BinaryOperator.And) },
            new[]
            {
                (TokenKind.Eq, BinaryOperator.Equal), (TokenKind.Neq, BinaryOperator.NotEqual),
                (TokenKind.Gt, BinaryOperator.Greater), (TokenKind.Gte, BinaryOperator.GreaterOrEqual),
                (TokenKind.Lt, BinaryOperator.Less), (TokenKind.Lte, BinaryOperator.LessOrEqual),
            },
            new[] { (TokenKind.Plus, BinaryOperator.Plus), (TokenKind.Minus, BinaryOperator.Minus) },
            new[] { (TokenKind.Mult, BinaryOperator.Mult), (TokenKind.Div, BinaryOperator.Div) },
            new[] { (TokenKind.QuestionQuestion, BinaryOperator.NullCoalesce) },
        };

        /// <summary>
        /// Each level reads its operands from the next tighter level and folds them to the left, so
        /// a - b - c becomes (a - b) - c; past the last level it drops to the prefix operators. As
        /// ?? is the last level, a * b ?? c is a * (b ?? c).
        /// </summary>
        private Expr<T> Binary(int level)
        {
            if (level == BinaryLevels.Length)
                return Unary();
            int start = pos;
            var left = Binary(level + 1);
            while (true)
            {
                var kind = Peek().Kind;
                int op = Array.FindIndex(BinaryLevels[level], o => o.Token == kind);
                if (op < 0) return left;
                pos++;
                var right = Binary(level + 1);
                // Span(start) covers every operand folded so far, so each new node's span includes
                // its left operand.
                left = Expr<T>.NewBinary(left, BinaryLevels[level][op].Operator, right, Span(start));
            }
        }

        private Expr<T> Unary()
        {
            int start = pos;
            // Prefix operators nest by recursion, so !-x is Not over UMinus over x, and they bind
            // tighter than all binary operators: -a * b is (-a) * b.
            UnaryOperator op = Accept(TokenKind.Not) ? UnaryOperator.Not
                : Accept(TokenKind.Minus) ? UnaryOperator.UMinus
                : Accept(TokenKind.Plus) ? UnaryOperator.UPlus
                : null;
            if (op == null)
                return Postfix();
            var operand = Unary();
            return Expr<T>.NewUnary(op, operand, Span(start));
        }

        /// <summary>
        /// Suffixes chain left to right onto the growing expression, so a.b(c)[0] is an indexer
        /// over an invocation over a member access, each node spanning from the start of a.
        /// </summary>
        private Expr<T> Postfix()
        {
            int start = pos;
            var expr = Primary();
            while (true)
            {
                if (Accept(TokenKind.Dot))
                {
                    int name = pos;
                    var memberName = ExpectId();
                    expr = Expr<T>.NewMemberAccess(expr, memberName, Span(start), At(name));
                }
                else if (Accept(TokenKind.LPar))
                    expr = Expr<T>.NewInvocation(expr, Arguments(TokenKind.RPar, "')'"), Span(start));
                else if (Accept(TokenKind.LParSquare))
                    expr = Expr<T>.NewIndexer(expr, Arguments(TokenKind.RParSquare, "']'"), Span(start));
                else
                    return expr;
            }
        }

        private Expr<T>[] Arguments(TokenKind end, string endText)
        {
            var arguments = new List<Expr<T>>();
            // An empty list is the end token right away; a trailing comma sends Expr to the end
            // token, which fails there.
            if (Accept(end)) return arguments.ToArray();
            do arguments.Add(Expr()); while (Accept(TokenKind.Comma));
            Expect(end, endText);
            return arguments.ToArray();
        }

        private Expr<T> Primary()
        {
            int start = pos;
            var token = Peek();
            switch (token.Kind)
            {
                case TokenKind.Bool: pos++; return Expr<T>.NewConstant(ConstantValue.NewBool((bool)token.Value), Span(start));
                case TokenKind.Long: pos++; return Expr<T>.NewConstant(ConstantValue.NewLong((long)token.Value), Span(start));
                case TokenKind.Double: pos++; return Expr<T>.NewConstant(ConstantValue.NewDouble((double)token.Value), Span(start));
                case TokenKind.Decimal: pos++; return Expr<T>.NewConstant(ConstantValue.NewDecimal((decimal)token.Value), Span(start));
                case TokenKind.String: pos++; return Expr<T>.NewConstant(ConstantValue.NewString((string)token.Value), Span(start));
                case TokenKind.Id: pos++; return Expr<T>.NewIdentifier((string)token.Value, Span(start));
                case TokenKind.LPar:
                {
                    pos++;
                    var inner = Expr();
                    Expect(TokenKind.RPar, "')'");
                    // Parentheses add no node, so the inner expression keeps its own span, which
                    // leaves out the parentheses.
                    return inner;
                }
                // The word form if c then a else b; in a script an if at the start of a statement
                // is read by Statement, not here.
                case TokenKind.If:
                {
                    pos++;
                    var cond = Expr();
                    Expect(TokenKind.Then, "'then'");
                    var trueExpr = Expr();
                    Expect(TokenKind.Else, "'else'");
                    var falseExpr = Expr();
                    return Expr<T>.NewIfThenElse(cond, trueExpr, falseExpr, Span(start));
                }
                case TokenKind.New:
                    return ObjectInitializer();
                default:
                    throw Error(token, "expected an expression");
            }
        }

        /// <summary>
        /// new TypeName { name = expr, ... }
        /// </summary>
        private Expr<T> ObjectInitializer()
        {
            int start = pos++;
            var typeName = ExpectId();
            Expect(TokenKind.LParCurl, "'{'");
            var assignments = new List<Tuple<string, Expr<T>, T, T>>();
            if (!Accept(TokenKind.RParCurl))
            {
                do
                {
                    int name = pos;
                    var id = ExpectId();
                    // Taking Assign first and Eq second lets = work in both modes, since outside a
                    // script it lexes as Eq; == is accepted too.
                    if (!Accept(TokenKind.Assign)) Expect(TokenKind.Eq, "'='");
                    var value = Expr();
                    // Each entry keeps the name, the value, the span from the name to the end of
                    // the value, and the name's own position.
                    assignments.Add(Tuple.Create(id, value, Span(name), At(name)));
                }
                while (Accept(TokenKind.Comma));
                Expect(TokenKind.RParCurl, "'}'");
            }
            return Expr<T>.NewObjectInitializer(typeName, assignments.ToArray(), Span(start));
        }

        #endregion

        #region Tokens

        /// <summary>
        /// Clamping to the last token, which is Eof, makes any lookahead past the end read Eof
        /// instead of throwing.
        /// </summary>
        private Token Peek(int ahead = 0) => tokens[Math.Min(pos + ahead, tokens.Count - 1)];

        private bool Accept(TokenKind kind)
        {
            if (Peek().Kind != kind) return false;
            pos++;
            return true;
        }

        private void Expect(TokenKind kind, string what)
        {
            if (!Accept(kind))
                throw Error(Peek(), "expected " + what);
        }

        private string ExpectId()
        {
            // The token is read before Expect moves past it, so its value is the name just
            // consumed.
            var token = Peek();
            Expect(TokenKind.Id, "a name");
            return (string)token.Value;
        }

        /// <summary>
        /// The extra value for the tokens from start to the last one read.
        /// </summary>
        private T Span(int start)
        {
            // pos - 1 is the last token consumed; Math.Max keeps the span on the start token when
            // nothing was consumed. For x + 1 read from index 0, pos ends at 3, so the span runs
            // from x to 1.
            Token first = tokens[start], last = tokens[Math.Max(start, pos - 1)];
            return makeExtra(new PosInfo(first.StartLine, first.StartColumn, last.EndLine, last.EndColumn));
        }

        private T At(int index) => makeExtra(new PosInfo(tokens[index].StartLine, tokens[index].StartColumn, tokens[index].EndLine, tokens[index].EndColumn));

        /// <summary>
        /// The message ends with the text of the token found, placed at that token's start.
        /// </summary>
        private static FormatException Error(Token token, string message) =>
            Lexer.Error(message + " but found '" + token.Text + "'", token.StartLine, token.StartColumn);

        #endregion
    }
}
