/*
 * Turns source text into a list of tokens in one pass that always ends with an Eof token. Each
 * turn of the loop skips whitespace and comments while counting lines. It then picks a token kind
 * from the first character: a letter or underscore starts a word, a digit a number, a quote a
 * string, and anything else must match Symbols. Error builds the positioned FormatException that
 * the parser also throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PrivaVia.F2.UIRules
{
    /// <summary>
    /// The terminals of the rules language, in the order of the grammar's tokens.
    /// </summary>
    internal enum TokenKind
    {
        String, Decimal, Double, Long, Bool, Id, Eof, New, Return, Var, SemiColon, If, Then, Else, Question, Colon,
        Foreach, In, LPar, RPar, LParCurl, RParCurl, While, LParSquare, RParSquare, Comma, Dot, Not, QuestionQuestion,
        Mult, Div, Plus, Minus, Eq, Neq, Gt, Gte, Lt, Lte, Assign, And, Or, Impl
    }

    /// <summary>
    /// Columns count from 1 and the end column is that of the token's last character, so abc at the
    /// start of a line spans columns 1 to 3.
    /// </summary>
    internal sealed class Token
    {
        public Token(TokenKind kind, string text, object value, int startLine, int startColumn, int endLine, int endColumn)
        {
            Kind = kind; Text = text; Value = value;
            StartLine = startLine; StartColumn = startColumn; EndLine = endLine; EndColumn = endColumn;
        }

        public TokenKind Kind { get; }
        public string Text { get; }
        public object Value { get; }
        public int StartLine { get; }
        public int StartColumn { get; }
        public int EndLine { get; }
        public int EndColumn { get; }
    }

    /// <summary>
    /// Splits source text into tokens. In a script '=' assigns and '==' compares; in a standalone
    /// rule expression both compare. Strings stand in single or double quotes, a decimal literal
    /// ends in 'm', and // and /* */ are comments.
    /// </summary>
    internal static class Lexer
    {
        /// <summary>
        /// Matched with the dictionary's default comparer, so these words are case sensitive: AND
        /// is the operator and and is a name.
        /// </summary>
        private static readonly Dictionary<string, TokenKind> Keywords = new Dictionary<string, TokenKind>
        {
            ["new"] = TokenKind.New, ["return"] = TokenKind.Return, ["var"] = TokenKind.Var, ["if"] = TokenKind.If,
            ["then"] = TokenKind.Then, ["else"] = TokenKind.Else, ["foreach"] = TokenKind.Foreach, ["in"] = TokenKind.In,
            ["while"] = TokenKind.While, ["AND"] = TokenKind.And, ["OR"] = TokenKind.Or, ["NOT"] = TokenKind.Not,
            ["EQ"] = TokenKind.Eq, ["NEQ"] = TokenKind.Neq, ["GT"] = TokenKind.Gt, ["GTE"] = TokenKind.Gte,
            ["LT"] = TokenKind.Lt, ["LTE"] = TokenKind.Lte,
        };

        /// <summary>
        /// Symbols is searched from the front and the first match wins, so each two-character
        /// symbol sits before its one-character prefix: == is read before =, &gt;= before &gt;.
        /// </summary>
        private static readonly (string Text, TokenKind Kind)[] Symbols =
        {
            ("??", TokenKind.QuestionQuestion), ("=>", TokenKind.Impl), ("==", TokenKind.Eq), ("!=", TokenKind.Neq),
            ("<>", TokenKind.Neq), (">=", TokenKind.Gte), ("<=", TokenKind.Lte), ("&&", TokenKind.And), ("||", TokenKind.Or),
            (";", TokenKind.SemiColon), ("?", TokenKind.Question), (":", TokenKind.Colon), ("(", TokenKind.LPar),
            (")", TokenKind.RPar), ("{", TokenKind.LParCurl), ("}", TokenKind.RParCurl), ("[", TokenKind.LParSquare),
            ("]", TokenKind.RParSquare), (",", TokenKind.Comma), (".", TokenKind.Dot), ("!", TokenKind.Not),
            ("*", TokenKind.Mult), ("/", TokenKind.Div), ("+", TokenKind.Plus), ("-", TokenKind.Minus),
            (">", TokenKind.Gt), ("<", TokenKind.Lt), ("=", TokenKind.Assign),
        };

        public static List<Token> Tokenize(string source, bool script)
        {
            var tokens = new List<Token>();
            int i = 0, line = 1, lineStart = 0;
            while (true)
            {
                // Whitespace and comments, keeping count of lines.
                while (i < source.Length)
                {
                    char c = source[i];
                    if (c == '\n') { i++; line++; lineStart = i; }
                    else if (char.IsWhiteSpace(c)) i++;
                    else if (c == '/' && At(source, i + 1) == '/') { while (i < source.Length && source[i] != '\n') i++; }
                    else if (c == '/' && At(source, i + 1) == '*')
                    {
                        // An unclosed block comment is reported at the column of its opening
                        // slash; newlines inside the comment are counted one by one so later
                        // tokens keep correct positions.
                        int end = source.IndexOf("*/", i + 2, StringComparison.Ordinal);
                        if (end < 0) throw Error("unterminated comment", line, i - lineStart + 1);
                        for (int k = i; k < end; k++) if (source[k] == '\n') { line++; lineStart = k + 1; }
                        i = end + 2;
                    }
                    else break;
                }
                int startLine = line, startColumn = i - lineStart + 1, start = i;
                if (i >= source.Length)
                {
                    tokens.Add(new Token(TokenKind.Eof, "end of input", null, startLine, startColumn, startLine, startColumn));
                    return tokens;
                }
                char ch = source[i];
                TokenKind kind;
                object value = null;
                if (char.IsLetter(ch) || ch == '_')
                {
                    while (i < source.Length && (char.IsLetterOrDigit(source[i]) || source[i] == '_')) i++;
                    string word = source.Substring(start, i - start);
                    if (string.Equals(word, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(word, "false", StringComparison.OrdinalIgnoreCase))
                    {
                        kind = TokenKind.Bool;
                        // true and false match in any case, and only true has four letters, so
                        // TRUE gives true and False gives false.
                        value = word.Length == 4;
                    }
                    else if (!Keywords.TryGetValue(word, out kind))
                    {
                        kind = TokenKind.Id;
                        value = word;
                    }
                }
                else if (char.IsDigit(ch))
                {
                    while (i < source.Length && char.IsDigit(source[i])) i++;
                    // A fraction needs a digit after the dot, so 1.5 is one Double token while 1.x
                    // lexes as the integer 1, a Dot and a name.
                    bool fraction = At(source, i) == '.' && char.IsDigit(At(source, i + 1));
                    if (fraction)
                    {
                        i++;
                        while (i < source.Length && char.IsDigit(source[i])) i++;
                    }
                    string number = source.Substring(start, i - start);
                    // The m or M suffix makes a decimal of either form, so 2m and 1.5m are
                    // Decimal; the suffix is consumed but kept out of the parsed text.
                    if (At(source, i) == 'm' || At(source, i) == 'M')
                    {
                        i++;
                        kind = TokenKind.Decimal;
                        value = decimal.Parse(number, CultureInfo.InvariantCulture);
                    }
                    else if (fraction)
                    {
                        kind = TokenKind.Double;
                        value = double.Parse(number, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        kind = TokenKind.Long;
                        // NumberStyles.None accepts only digits, which is all the text holds, so
                        // this fails only when the value exceeds long.MaxValue, as
                        // 9223372036854775808 does.
                        if (!long.TryParse(number, NumberStyles.None, CultureInfo.InvariantCulture, out var l))
                            throw Error("the integer " + number + " is too large", startLine, startColumn);
                        value = l;
                    }
                }
                else if (ch == '\'' || ch == '"')
                {
                    var text = new StringBuilder();
                    i++;
                    while (true)
                    {
                        // A string may not span lines; reaching a newline or the end of the text
                        // reports the error at the opening quote.
                        if (i >= source.Length || source[i] == '\n') throw Error("unterminated string", startLine, startColumn);
                        char s = source[i];
                        if (s == ch) { i++; break; }
                        // Only the escapes for backslash, both quotes, n, t and r are decoded; any
                        // other backslash is kept as written, so a backslash before d stays as two
                        // characters.
                        if (s == '\\' && i + 1 < source.Length && "\\'\"ntr".IndexOf(source[i + 1]) >= 0)
                        {
                            char e = source[i + 1];
                            text.Append(e == 'n' ? '\n' : e == 't' ? '\t' : e == 'r' ? '\r' : e);
                            i += 2;
                        }
                        else { text.Append(s); i++; }
                    }
                    kind = TokenKind.String;
                    value = text.ToString();
                }
                else
                {
                    int symbol = Array.FindIndex(Symbols, s => string.CompareOrdinal(source, i, s.Text, 0, s.Text.Length) == 0);
                    if (symbol < 0) throw Error("unexpected character '" + ch + "'", startLine, startColumn);
                    kind = Symbols[symbol].Kind;
                    // Outside a script a single = compares, so it gets the same kind as ==.
                    if (kind == TokenKind.Assign && !script) kind = TokenKind.Eq;
                    i += Symbols[symbol].Text.Length;
                }
                tokens.Add(new Token(kind, source.Substring(start, i - start), value, startLine, startColumn, line, i - lineStart));
            }
        }

        /// <summary>
        /// Past the end this returns the null character, which matches no digit, quote or comment
        /// mark, so lookahead needs no bounds check.
        /// </summary>
        private static char At(string source, int i) => i < source.Length ? source[i] : '\0';

        internal static FormatException Error(string message, int line, int column) =>
            new FormatException($"Syntax error at line {line}, column {column}: {message}.");
    }
}
