/*
 * Breaks a merge template into tokens for a parser. The text is split into literal pieces and
 * $[...]$ code sections. Each literal piece comes out whole as one T_text token. Each code section
 * is stripped of its markers, optionally HTML-decoded, and scanned one token at a time. All
 * position data lives in a State object, which a caller can snapshot with Clone and rewind with
 * Restore. FetchNextToken stores the next token in state.nextToken as one token of lookahead, and
 * once the elements run out each call yields a new T_eof token.
 */
using System;

using System.Text.RegularExpressions;

namespace PrivaVia.StringUtility
{
    class TextMergeTokenizer
    {
        public class Token
        {
            public Token(TokenType type, object value, string symbol)
            {
                Type = type;
                Value = value;
                Symbol = symbol;
            }

            public TokenType Type;
            public object Value;
            public string Symbol;
        }

        public enum TokenType
        {
            //keywords
            T_if, T_else, T_end, T_set,
            //others
            T_foreach, T_in, 
            //symbols and syntax
            T_semicolon, T_separator, T_lpar, T_rpar, T_comma,
            //logical operations
            T_and, T_or, T_not,
            //comparison operations
            T_lt, T_gt, T_lte, T_gte, T_eq, T_neq,
            //math operations
            T_add, T_sub, T_mult, T_div, T_mod,
            //data types
            T_text, T_id, T_value,
            //other
            T_eof
        }

        /// <summary>
        /// These patterns are built on first use by the properties below and then reused. All are
        /// anchored with ^, so a match always starts at the current scan position.
        /// </summary>
        static Regex _token_ws;
        static Regex _token_linefeed;
        static Regex _token_id;
        static Regex _token_number;
        static Regex _token_string;
        static Regex _token_date;
        static Regex _token_word;

        static Regex Token_ws                           { get { if(_token_ws == null) _token_ws = new Regex("^[ \\t\\u00a0]+"); return _token_ws; } }
        /// <summary>
        /// Alternatives are tried in order, so "\r" on its own matches before "\r\n" is considered.
        /// A CRLF is therefore consumed over two passes of the loop in GetNextElementToken.
        /// </summary>
        static Regex Token_linefeed                     { get { if(_token_linefeed == null) _token_linefeed = new Regex("^(\\r|\\n|\\r\\n|\\n\\r)"); return _token_linefeed; } }
        /// <summary>
        /// Matches a dotted name such as a.b.c, or any text wrapped in # marks in which a backslash
        /// escapes the next character, such as #x\#y#.
        /// </summary>
        static Regex Token_id                           { get { if(_token_id == null) _token_id = new Regex("^((([a-zA-Z_][a-zA-Z_0-9]*)\\.?)+|#(([^#\\\\]|\\\\.)+)#)"); return _token_id; } }
        static Regex Token_number                       { get { if (_token_number == null) _token_number = new Regex("^[0-9]+"); return _token_number; } }
        static Regex Token_string                       { get { if (_token_string == null) _token_string = new Regex("^\"[^\"]*\""); return _token_string; } }
        /// <summary>
        /// A four-digit year, then one- or two-digit parts, all separated by dots.
        /// </summary>
        static Regex Token_date                         { get { if(_token_date == null) _token_date = new Regex("^\\d{4}\\.\\d{1,2}\\.\\d{1,2}"); return _token_date; } }
        /// <summary>
        /// Needs at least two characters, so a one-letter word never matches. It is used only to
        /// test keywords as whole words.
        /// </summary>
        static Regex Token_word                         { get { if(_token_word == null) _token_word = new Regex("^([a-zA-Z_][a-zA-Z_0-9]+)"); return _token_word; } }

        public class State
        {
            public State()
            {
                linenumber = 1;
                textposition = 1;
            }

            /// <summary>
            /// Copies every field, so restoring a clone puts the scanner back exactly, including
            /// the buffered lookahead token.
            /// </summary>
            public State Clone() => new State { elementIndex = elementIndex, element = element, linenumber = linenumber, textposition = textposition, nestLevel = nestLevel, nextToken = nextToken };

            public void Restore(State state)
            {
                elementIndex = state.elementIndex;
                element = state.element;
                linenumber = state.linenumber;
                textposition = state.textposition;
                nestLevel = state.nestLevel;
                nextToken = state.nextToken;
            }

            public int elementIndex;
            /// <summary>
            /// The unconsumed rest of the current code section. It is null while outside a section,
            /// which makes GetNextToken move on to the next element.
            /// </summary>
            public string element;

            /// <summary>
            /// linenumber counts linefeeds inside code sections only, carried across all sections;
            /// literal text does not advance it.
            /// </summary>
            public int linenumber;
            public int textposition;

            public int nestLevel;

            public Token nextToken;
        }

        /// <summary>
        /// The output of SplitIntoElements; state.elementIndex points at the next one to take.
        /// </summary>
        string[] elements;
        public State state;

        bool DoHtmlUnescapeCode;
        
        public TextMergeTokenizer(string text, bool doHtmlUnescapeCode)
        {
            state = new State();
            elements = SplitIntoElements(text);
            DoHtmlUnescapeCode = doHtmlUnescapeCode;
        }

        public void FetchNextToken()
        {
            state.nextToken = GetNextToken();
        }

        public string RemainingInputText
        {
            get
            {
                // Null between code sections.
                return state.element;
            }
        }

        protected Token GetNextToken()
        {
            if(state.element != null)
            {
                return GetNextElementToken();
            }
            else if(state.elementIndex < elements.Length)
            {
                // The index advances before the element is examined, so restoring an earlier State
                // re-reads that element.
                string elem = elements[state.elementIndex++];

                //Parse code elements
                if(elem.StartsWith("$[") && elem.EndsWith("]$"))
                {
                    // Cuts two characters from each end: "$[x]$" leaves "x".
                    state.element = elem.Substring(2, elem.Length - 4); // we need to fetch the code section out of [...]
                    if (DoHtmlUnescapeCode) {
                        // Decoding happens once per section, before scanning, so entities such as
                        // &lt; reach the matchers as <.
                        state.element = System.Net.WebUtility.HtmlDecode(state.element);
                    }
                    return GetNextElementToken();
                }
                else
                {
                    return new Token(TokenType.T_text, elem, "...text...");
                }
            }

            return new Token(TokenType.T_eof, null, null);
        }

        private Token GetNextElementToken()
        {
            bool ok = false;

            do
            {
                // Whitespace and linefeeds may alternate, so the loop repeats until a pass removes
                // neither.
                Match m1 = Token_ws.Match(state.element); // chew away whitespace
                if(m1.Success)
                {
                    state.element = state.element.Substring(m1.Index + m1.Length);
                    state.textposition += m1.Index + m1.Length;
                }

                Match m2 = Token_linefeed.Match(state.element); // chew away linefeeds
                if(m2.Success)
                {
                    state.element = state.element.Substring(m2.Index + m2.Length);
                    state.linenumber++;
                    state.textposition = 1;
                }

                ok = (m1.Success || m2.Success);
            }
            while(ok);

            // A section that held only whitespace is dropped, and scanning continues with the next
            // element through GetNextToken.
            if(state.element.Length == 0)
            {
                state.element = null;
                return GetNextToken();
            }

            Token rt;
            // The word match is computed once and reused for every keyword test. A keyword is
            // taken only when the whole word equals it, so "iffy" is not read as if.
            Match mw = Token_word.Match(state.element);

            // Order matters here. Keywords come before identifiers, and two-character operators
            // come before their one-character prefixes, so "<=" becomes T_lte rather than T_lt
            // followed by T_eq.
            if((rt = TryTokenWordMatch("if", TokenType.T_if, mw)) != null) return rt;
            else if((rt = TryTokenWordMatch("else", TokenType.T_else, mw)) != null) return rt;
            else if((rt = TryTokenWordMatch("end", TokenType.T_end, mw)) != null) return rt;
            else if((rt = TryTokenWordMatch("set", TokenType.T_set, mw)) != null) return rt;

            else if((rt = TryTokenWordMatch("foreach", TokenType.T_foreach, mw)) != null) return rt;
            else if((rt = TryTokenWordMatch("in", TokenType.T_in, mw)) != null) return rt;

            else if((rt = TryTokenMatch(";", TokenType.T_semicolon, mw)) != null) return rt;
            else if((rt = TryTokenWordMatch("separator", TokenType.T_separator, mw)) != null) return rt;
            else if((rt = TryTokenMatch("(", TokenType.T_lpar)) != null) return rt;
            else if((rt = TryTokenMatch(")", TokenType.T_rpar)) != null) return rt;
            else if((rt = TryTokenMatch(",", TokenType.T_comma)) != null) return rt;

            else if((rt = TryTokenWordMatch("and", TokenType.T_and, mw)) != null) return rt;
            else if((rt = TryTokenWordMatch("or", TokenType.T_or, mw)) != null) return rt;
            else if((rt = TryTokenWordMatch("not", TokenType.T_not, mw)) != null) return rt;
            else if((rt = TryTokenMatch("true", TokenType.T_value, true)) != null) return rt;
            else if((rt = TryTokenMatch("false", TokenType.T_value, false)) != null) return rt;

            else if((rt = TryTokenMatch("<>", TokenType.T_neq)) != null) return rt;
            else if((rt = TryTokenMatch("<=", TokenType.T_lte)) != null) return rt;
            else if((rt = TryTokenMatch("<", TokenType.T_lt)) != null) return rt;

            else if((rt = TryTokenMatch(">=", TokenType.T_gte)) != null) return rt;
            else if((rt = TryTokenMatch(">", TokenType.T_gt)) != null) return rt;

            else if((rt = TryTokenMatch("=", TokenType.T_eq)) != null) return rt;

            else if((rt = TryTokenMatch("+", TokenType.T_add)) != null) return rt;
            else if((rt = TryTokenMatch("-", TokenType.T_sub)) != null) return rt;
            else if((rt = TryTokenMatch("*", TokenType.T_mult)) != null) return rt;
            else if((rt = TryTokenMatch("/", TokenType.T_div)) != null) return rt;
            else if((rt = TryTokenMatch("%", TokenType.T_mod)) != null) return rt;

            Match m;

            // Digits cannot start an identifier, so numbers and dates fall through to the checks
            // below.
            if((m = Token_id.Match(state.element)).Success)
            {
                    return TokenMatch(m, TokenType.T_id, UnWrapHashIdToken(m.Value));
            }
            // Tried before the number pattern, which would otherwise take only the year's digits.
            if((m = Token_date.Match(state.element)).Success)
            {
                DateTime dt = DateTime.Parse(m.Value);

                return TokenMatch(m, TokenType.T_value, dt);
            }
            if((m = Token_number.Match(state.element)).Success)
            {
                // A digit run beyond int range makes int.Parse throw OverflowException.
                int i = int.Parse(m.Value);

                return TokenMatch(m, TokenType.T_value, i);
            }
            if((m = Token_string.Match(state.element)).Success)
            {
                string str = m.Value;

                // The quotes are removed. The pattern has no escape, so a string cannot contain a
                // double quote.
                return TokenMatch(m, TokenType.T_value, str.Substring(1, str.Length - 2));
            }

            // Nothing matched at the current position; the error carries the line, position and
            // remaining text.
            throw BuildError("Unrecognized text");
        }

        private string UnWrapHashIdToken(string identifier)
        {
            if (identifier is not null && identifier.Length >= 3 && identifier[0] == '#' && identifier[identifier.Length-1] == '#')
            {
                // Drops the outer # marks and turns each backslash pair into its second character,
                // so #a\#b# gives a#b.
                return Regex.Replace(identifier.Substring(1, identifier.Length-2), @"\\(.)", "$1");
            }
            return identifier;
        }


        private Token TryTokenMatch(string symbol, TokenType type)
        {
            return TryTokenMatch(symbol, type, null);
        }

        private Token TryTokenMatch(string symbol, TokenType type, object value)
        {
            // A plain prefix test with no word boundary, used for symbols and operators.
            if(state.element.StartsWith(symbol))
            {
                state.element = state.element.Substring(symbol.Length);
                state.textposition += symbol.Length;

                return new Token(type, value, symbol);
            }

            return null;
        }

        private Token TryTokenWordMatch(string symbol, TokenType type, Match m)
        {
            return TryTokenWordMatch(symbol, type, null, m);
        }

        private Token TryTokenWordMatch(string symbol, TokenType type, object value, Match m)
        {
            // m was matched before any keyword was consumed, so it still describes the current
            // position.
            if(m.Success && m.Groups[0].Value == symbol)
            {
                state.element = state.element.Substring(symbol.Length);
                state.textposition += symbol.Length;

                return new Token(type, value, symbol);
            }

            return null;
        }

        private Token TokenMatch(Match m, TokenType type, object value)
        {
            // Index is always 0 because every pattern is anchored, so this cuts exactly the
            // matched text.
            state.element = state.element.Substring(m.Index + m.Length);
            state.textposition += m.Index + m.Length;

            return new Token(type, value, m.Value);
        }

        string[] SplitIntoElements(string text)
        {
            // The capturing group makes Split keep each $[...]$ section as its own element between
            // the literal pieces. A section cannot contain ]. Empty literal pieces may appear
            // between adjacent sections or at either end, and each comes out as an empty T_text
            // token.
            string pattern = @"(\$\[[^\]]*\]\$)";
            var regex = new Regex(pattern, RegexOptions.Multiline);
            return regex.Split(text);
        }

        public TextMergeException BuildError(string format, params object[] args)
        {
            // Returns the exception rather than throwing it, so callers write throw
            // BuildError(...).
            return new TextMergeException(state.linenumber, state.textposition, state.element == null ? "" : state.element, format, args);
        }
    }
}
