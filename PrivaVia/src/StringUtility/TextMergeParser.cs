/*
 * Evaluates a small template language: a tokenizer splits the input into text runs, statement
 * keywords and expression tokens, and a recursive-descent parser interprets them in the same pass
 * to build the merged string. Parse primes the tokenizer, ParseStatements loops over top-level
 * statements, and ParseStatement dispatches on if, set, foreach, text or a bare expression.
 * Expressions descend from or through and, comparison, add/sub and mult/div/mod down to terminals.
 * Every step reads and advances the shared tokenizer state. Named values come from Values, which
 * set writes to and foreach temporarily replaces per item; calls go through the Functions table.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Collections;
using System.Data;
using PrivaVia.Utility;

namespace PrivaVia.StringUtility
{
    internal class TextMergeParser
    {
        /// <summary>
        /// Recreated by each Parse call; its state carries the lookahead token (nextToken) and the
        /// block depth (nestLevel), and foreach clones and restores that state to replay a loop
        /// body.
        /// </summary>
        TextMergeTokenizer tokenizer;
        /// <summary>
        /// Lookup source for identifiers and target of set: a case-insensitive copy when the caller
        /// passed a Hashtable, otherwise the caller's own object. Foreach swaps it for a per-item
        /// table and puts the saved reference back after each pass.
        /// </summary>
        private object Values;
        /// <summary>
        /// Keyed with the default, case-sensitive string comparer, so a call written Len(...) does
        /// not find len.
        /// </summary>
        Dictionary<string, Func<ITextMergeParameterProvider, object>> Functions = new Dictionary<string, Func<ITextMergeParameterProvider, object>>();
        private TextMergeSettings Settings;

        public TextMergeParser(object values, TextMergeSettings settings)
        {
            // Only a Hashtable is copied; a DataRow is used as given, so set statements change the
            // caller's row, while sets on a Hashtable change only this copy.
            if(values is Hashtable)
            {
                // Make the hashtable case insensitive for named access.
                var v = new Hashtable(StringComparer.InvariantCultureIgnoreCase);
                foreach (DictionaryEntry entry in values as Hashtable)
                {
                    // Assigning through the indexer rather than Add means two keys differing only
                    // in case collapse into one entry, the later one in enumeration order winning
                    // instead of throwing.
                    v[entry.Key] = entry.Value;
                }
                Values = v;
            }
            else
            {
                Values = values;
            }

            Settings = settings;
            // Seeds the built-ins once per instance; AddFunction later adds to the same table.
            InitializeFunctions();
        }

        public string Parse(string text)
        {
            try
            {
                // A fresh tokenizer per call lets one parser instance merge several texts; Values
                // is not reset, so values stored by set in an earlier Parse call stay visible.
                tokenizer = new TextMergeTokenizer(text, Settings.DoHtmlUnescapeCode);
                // Loads the first lookahead token; every parse method expects nextToken to already
                // hold the token it is about to examine.
                tokenizer.FetchNextToken();
                return ParseStatements();
            }
            catch (TextMergeException ex)
            {
                // Per-statement errors are already caught in ParseStatements when this setting is
                // on, so this handles only exceptions that escape that handler; the whole result
                // is then just the message, dropping text merged so far.
                if (Settings.EmbedErrorMessages)
                {
                    return ex.Message;
                }

                throw;
            }
        }

        string ParseStatements()
        {
            string strValue = "";
            while (tokenizer.state.nextToken.Type !=TextMergeTokenizer.TokenType.T_eof)
            {
                // Compared by reference in the recovery loop. Foreach over a non-Hashtable, for
                // example, fails while its own token is still next; without this check the loop
                // would stop on that statement token and retry it forever.
                var statementStart = tokenizer.state.nextToken;
                try
                {
                    // Statement outputs are concatenated in source order with nothing between
                    // them.
                    strValue += ParseStatement();
                }
                catch (TextMergeException ex)
                {
                    if (Settings.EmbedErrorMessages)
                    {
                        strValue += ex.Message;
                        // On an embedded error, tokens are skipped until the next token that can
                        // start a statement (if, set, foreach, text) or eof, so one bad statement
                        // does not swallow the rest of the output. The bad statement's first token is
                        // always skipped; a statement start already read after it is kept.
                        while (tokenizer.state.nextToken == statementStart || (tokenizer.state.nextToken.Type != TextMergeTokenizer.TokenType.T_eof && tokenizer.state.nextToken.Type != TextMergeTokenizer.TokenType.T_if && tokenizer.state.nextToken.Type != TextMergeTokenizer.TokenType.T_set && tokenizer.state.nextToken.Type != TextMergeTokenizer.TokenType.T_foreach && tokenizer.state.nextToken.Type != TextMergeTokenizer.TokenType.T_text))
                        {
                            tokenizer.FetchNextToken();
                        }
                    }
                    else throw;
                }
            }

            return strValue;
        }

        string ParseBlock()
        {
            int startLevel = tokenizer.state.nestLevel;
            string strValue = "";

            // The block ends only at an else or end seen at the depth it started at; an inner if
            // or foreach raises and lowers nestLevel around its own else/end. Eof is not a stop
            // condition: an unclosed block reaches eof in ParseStatement and fails in
            // ParseExpressionTerminal with an unexpected-token error.
            while (tokenizer.state.nestLevel != startLevel || (tokenizer.state.nextToken.Type != TextMergeTokenizer.TokenType.T_else && tokenizer.state.nextToken.Type != TextMergeTokenizer.TokenType.T_end))
            {
                strValue += ParseStatement();
            }

            return strValue;
        }

        string ParseStatement()
        {
            if (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_if)
            {
                // Raised before the branches are read so their ParseBlock calls, which record
                // nestLevel on entry, stop only at this if's own else or end.
                tokenizer.state.nestLevel++;
                tokenizer.FetchNextToken();
                object check = ParseExpression();
                // Both branches are parsed, and so evaluated, before the condition decides which
                // text to keep; a set or an error in the branch not taken still happens.
                string ifvalue = ParseBlock();
                string elsevalue = "";
                if (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_else)
                {
                    tokenizer.FetchNextToken();
                    elsevalue = ParseBlock();
                }

                // Only a top-level if, at depth 1, is required here to finish on an end token.
                if (tokenizer.state.nestLevel == 1)
                {
                    if (tokenizer.state.nextToken.Type != TextMergeTokenizer.TokenType.T_end)
                        throw tokenizer.BuildError("Missing 'end' in if-then-else");
                }

                if (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_end)
                    tokenizer.state.nestLevel--;

                // Consumes the closing token before the condition's type is checked, so a type
                // error is reported after the whole statement.
                tokenizer.FetchNextToken();

                // Only a real bool selects a branch; a value such as 1 or "true" raises an error
                // rather than being converted.
                if (!(check is bool))
                    throw tokenizer.BuildError("Unsupported type '{0}' for if condition", check?.GetType());
                if ((bool)check)
                    return ifvalue;
                else
                    return elsevalue;
            }
            else if(tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_set)
            {
                tokenizer.FetchNextToken();
                if (tokenizer.state.nextToken.Type != TextMergeTokenizer.TokenType.T_id)
                    throw tokenizer.BuildError("Unexpected token '{0}' in left part of assigment", tokenizer.state.nextToken.Symbol);
                // At top level a name stored in the caller's Hashtable copy matches
                // case-insensitively, because of the comparer chosen in the constructor.
                string name = (string)tokenizer.state.nextToken.Value;

                tokenizer.FetchNextToken();

                if (tokenizer.state.nextToken.Type != TextMergeTokenizer.TokenType.T_eq)
                    throw tokenizer.BuildError("Unexpected token '{0}' in assigment (expected '=')", tokenizer.state.nextToken.Symbol);
                tokenizer.FetchNextToken();

                // The right side is a full expression, so set x = a + 1 stores the computed value,
                // not text.
                object value = ParseExpression();

                // Only a Hashtable or DataRow receives the value; the statement itself contributes
                // an empty string to the output.
                if (Values is Hashtable)
                    ((Hashtable)Values)[name] = value;

                else if (Values is DataRow)
                    ((DataRow)Values)[name] = value;

                return "";

            }
            else if (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_foreach)
            {
                // Foreach builds per-item tables by copying and merging Values, which needs a
                // Hashtable.
                if (!(Values is Hashtable)) throw tokenizer.BuildError("Using foreach statements is not supported with a MergeValues collection of type {0}. Only a Hashtable is supported.", Values.GetType().Name);

                tokenizer.state.nestLevel++;
                tokenizer.FetchNextToken();
                if (tokenizer.state.nextToken.Type != TextMergeTokenizer.TokenType.T_id)
                    throw tokenizer.BuildError("Unexpected token '{0}' in foreach statement (expected an identifier)", tokenizer.state.nextToken.Symbol);

                string itemName = (string)tokenizer.state.nextToken.Value;

                tokenizer.FetchNextToken();
                if (tokenizer.state.nextToken.Type != TextMergeTokenizer.TokenType.T_in)
                    throw tokenizer.BuildError("Unexpected token '{0}' in foreach statement (expected 'in')", tokenizer.state.nextToken.Symbol);

                tokenizer.FetchNextToken();
                if (tokenizer.state.nextToken.Type != TextMergeTokenizer.TokenType.T_id)
                    throw tokenizer.BuildError("Unexpected token '{0}' in foreach statement (expected an identifier)", tokenizer.state.nextToken.Symbol);

                string valueName = (string)tokenizer.state.nextToken.Value;

                List<string> foreachResult = new List<string>();
                // No token is fetched after the collection name, so this reads that same id token
                // as a terminal, which also accepts a function call as the collection. Null is
                // allowed so a missing collection means zero items rather than an error.
                object check = ParseExpressionTerminal(true);

                // Anything that is not an ICollection, including a string, leaves checkList null
                // and is handled like an empty collection.
                ICollection checkList = check as ICollection;

                string seperator = "";

                var arguments = new List<TextMergeTokenizer.TokenType>();
                // Options follow the collection as ';' name '=' expression; separator is the only
                // one accepted, and the arguments list rejects a repeat, e.g. ; separator="," ;
                // separator="/".
                while (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_semicolon)
                {
                    tokenizer.FetchNextToken();
                    if (arguments.Contains(tokenizer.state.nextToken.Type)) throw tokenizer.BuildError("Argument '{0}' exists more than once", tokenizer.state.nextToken.Symbol);
                    arguments.Add(tokenizer.state.nextToken.Type);
                    switch (tokenizer.state.nextToken.Type)
                    {
                        case TextMergeTokenizer.TokenType.T_separator:
                            tokenizer.FetchNextToken();
                            if (tokenizer.state.nextToken.Type != TextMergeTokenizer.TokenType.T_eq)
                                throw tokenizer.BuildError("Unexpected token '{0}' after separator (expected '=')", tokenizer.state.nextToken.Symbol);
                            tokenizer.FetchNextToken();
                            // The separator may be any expression; its ToString result goes
                            // between item outputs, not after the last one.
                            seperator = ParseExpression().ToString();
                            break;
                        default:
                            throw tokenizer.BuildError("Unexpected token '{0}' after ; (expected an argument)", tokenizer.state.nextToken.Symbol);
                    }
                }

                if (checkList == null || checkList.Count == 0)
                {
                    // With no items the body is still parsed once, only to move the tokenizer to
                    // its end; the output is dropped, and its statements run without the item name
                    // bound.
                    ParseBlock();
                }
                else
                {
                    var savedValues = Values;
                    // The snapshot is taken at the first token of the body, after the options;
                    // each pass restores it so the same tokens are interpreted again with a
                    // different Values.
                    TextMergeTokenizer.State statePosition = tokenizer.state.Clone();
                    int index = 0;
                    foreach (var item in checkList) {
                        if(item is Hashtable) {
                            var itemHash = item as Hashtable;
                            if(!itemHash.ContainsKey("index")) {
                                // index counts only Hashtable items lacking their own index, from
                                // 1: for items h1, h2 (already holding index), h3, h1 gets 1, h2
                                // keeps its value and h3 gets 2. The key is added to the item
                                // itself, so it stays on the caller's object.
                                itemHash.Add("index", ++index);
                            }
                            // The item's entries are merged into the current values through
                            // HashtableUtil with the prefix formed from itemName and a dot.
                            Values = HashtableUtil.MergeOverrideDuplicates((Hashtable)Values, itemHash, itemName + ".");
                        } else {
                            // A non-Hashtable item is bound under the plain item name in a copy,
                            // so the binding does not reach savedValues.
                            Values = HashtableUtil.Copy((Hashtable)Values);  //make copy of values hashtable
                            ((Hashtable)Values)[itemName] = item;
                        }

                        tokenizer.state.Restore(statePosition);
                        foreachResult.Add(ParseBlock());
                        // Putting the saved reference back after each pass keeps one item's
                        // bindings from carrying over to the next item and to the code after the
                        // loop.
                        Values = savedValues;
                    }
                }

                // After the last pass, or the empty-case parse, the tokenizer stands where the
                // body ended, which must be this foreach's end.
                if (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_end)
                    tokenizer.state.nestLevel--;
                else
                    throw tokenizer.BuildError("Missing 'end' in foreach statement", tokenizer.state.nextToken.Symbol);

                tokenizer.FetchNextToken();

                // Three items producing "a", "b", "c" with separator ", " give "a, b, c"; with no
                // items the list is empty and the result is "".
                return string.Join(seperator, foreachResult);
            }
            else if(tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_text)
            {
                string strValue = (string)tokenizer.state.nextToken.Value;

                tokenizer.FetchNextToken();
                // Text is merged with the current Values, so inside a foreach body it sees the
                // per-item bindings.
                strValue = Utility.MergeText(strValue, Values, Settings.DoHtmlEscapeValues, Settings.NullValuesAsEmptyString, Settings.DefaultDateFormat, Settings.DoUrlEscapeValues);
                return strValue;
            }
            else
            {
                // Any other token starts an inline expression whose value is printed with
                // ToString; a bool prints as True or False.
                object value = ParseExpression();

                if (value == null)
                    return "";

                return value.ToString();
            }
        }

        object ParseExpression(bool allowNullValue = false)
        {
            // Entry to the precedence chain, lowest to highest: or, and, comparison, add/sub,
            // mult/div/mod, then unary operators, parentheses, identifiers and literals.
            // allowNullValue is passed down unchanged so a null identifier is accepted anywhere
            // inside.
            return ParseExpressionOr(allowNullValue);
        }

        object ParseExpressionOr(bool allowNullValue = false)
        {
            object left = ParseExpressionAnd(allowNullValue);
            if (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_or)
            {
                tokenizer.FetchNextToken();
                // Recursing on the right makes or right-associative; both operands are evaluated
                // every time because their tokens must be consumed either way.
                object right = ParseExpressionOr(allowNullValue);
                if (!(left is bool))
                    throw tokenizer.BuildError("Unsupported (left) type '{0}' for 'or' operator", left.GetType());
                if (!(right is bool))
                    throw tokenizer.BuildError("Unsupported (right) type '{0}' for 'or' operator", right.GetType());
                return (bool)left || (bool)right;
            }
            else
                return left;
        }

        object ParseExpressionAnd(bool allowNullValue = false)
        {
            object left = ParseExpressionComparison(allowNullValue);
            if (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_and)
            {
                tokenizer.FetchNextToken();
                // Same shape as or, one level tighter, so a or b and c means a or (b and c).
                object right = ParseExpressionAnd(allowNullValue);
                if (!(left is bool))
                    throw tokenizer.BuildError("Unsupported (left) type '{0}' for 'and' operator", left.GetType());
                if (!(right is bool))
                    throw tokenizer.BuildError("Unsupported (right) type '{0}' for 'and' operator", right.GetType());
                return (bool)left && (bool)right;
            }
            else
                return left;
        }

        object ParseExpressionComparison(bool allowNullValue = false)
        {
            // At most one comparison is taken here: in a < b < c the first comparison yields a
            // bool and the second '<' is left unconsumed for the caller.
            object left = ParseExpressionAddSub(allowNullValue);
            if (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_lt)
            {
                tokenizer.FetchNextToken();
                object right = ParseExpressionAddSub(allowNullValue);

                // If either side is a string both are compared as text with string.Compare, so 10
                // < "9" is true because "10" sorts before "9".
                if (left is string || right is string)
                    return string.Compare(left.ToString(), right.ToString()) < 0;

                // Mixed int and decimal operands are widened to decimal; DateTime compares only
                // with DateTime, and any other pairing raises the error below.
                if (left is int && right is int)
                    return (int)left < (int)right;
                if (left is int && right is decimal)
                    return (decimal)(int)left < (decimal)right;
                if (left is decimal && right is int)
                    return (decimal)left < (decimal)(int)right;
                if (left is decimal && right is decimal)
                    return (decimal)left < (decimal)right;

                if (left is DateTime && right is DateTime)
                    return (DateTime)left < (DateTime)right;

                throw tokenizer.BuildError("Unsupported types '{0}' and '{1}' for '<' operator", left.GetType(), right.GetType());
            }
            else if (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_lte)
            {
                tokenizer.FetchNextToken();
                object right = ParseExpressionAddSub(allowNullValue);

                if (left is string || right is string)
                    return string.Compare(left.ToString(), right.ToString()) <= 0;

                if (left is int && right is int)
                    return (int)left <= (int)right;
                if (left is int && right is decimal)
                    return (decimal)(int)left <= (decimal)right;
                if (left is decimal && right is int)
                    return (decimal)left <= (decimal)(int)right;
                if (left is decimal && right is decimal)
                    return (decimal)left <= (decimal)right;

                if (left is DateTime && right is DateTime)
                    return (DateTime)left <= (DateTime)right;

                throw tokenizer.BuildError("Unsupported types '{0}' and '{1}' for '<=' operator", left.GetType(), right.GetType());
            }
            else if (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_gt)
            {
                tokenizer.FetchNextToken();
                object right = ParseExpressionAddSub(allowNullValue);

                if (left is string || right is string)
                    return string.Compare(left.ToString(), right.ToString()) > 0;

                if (left is int && right is int)
                    return (int)left > (int)right;
                if (left is int && right is decimal)
                    return (decimal)(int)left > (decimal)right;
                if (left is decimal && right is int)
                    return (decimal)left > (decimal)(int)right;
                if (left is decimal && right is decimal)
                    return (decimal)left > (decimal)right;

                if (left is DateTime && right is DateTime)
                    return (DateTime)left > (DateTime)right;

                throw tokenizer.BuildError("Unsupported types '{0}' and '{1}' for '>' operator", left.GetType(), right.GetType());
            }
            else if (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_gte)
            {
                tokenizer.FetchNextToken();
                object right = ParseExpressionAddSub(allowNullValue);

                if (left is string || right is string)
                    return string.Compare(left.ToString(), right.ToString()) >= 0;

                if (left is int && right is int)
                    return (int)left >= (int)right;
                if (left is int && right is decimal)
                    return (decimal)(int)left >= (decimal)right;
                if (left is decimal && right is int)
                    return (decimal)left >= (decimal)(int)right;
                if (left is decimal && right is decimal)
                    return (decimal)left >= (decimal)right;

                if (left is DateTime && right is DateTime)
                    return (DateTime)left >= (DateTime)right;

                throw tokenizer.BuildError("Unsupported types '{0}' and '{1}' for '>=' operator", left.GetType(), right.GetType());
            }
            else if (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_eq)
            {
                tokenizer.FetchNextToken();
                object right = ParseExpressionAddSub(allowNullValue);

                // Equality also falls back to text when either side is a string, so 5 = "5" is
                // true.
                if (left is string || right is string)
                    return string.Compare(left.ToString(), right.ToString()) == 0;
                else
                    return left.Equals(right);
            }
            else if (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_neq)
            {
                tokenizer.FetchNextToken();
                object right = ParseExpressionAddSub(allowNullValue);

                if (left is string || right is string)
                    return string.Compare(left.ToString(), right.ToString()) != 0;
                else
                    return !left.Equals(right);
            }
            else
                return left;
        }

        // Left to right, so 10 - 3 - 2 gives 5.
        object ParseExpressionAddSub(bool allowNullValue = false)
        {
            object left = ParseExpressionDivMultMod(allowNullValue);
            while (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_add || tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_sub)
                left = ParseExpressionAddSub(left, allowNullValue);
            return left;
        }

        /// <summary>
        /// Applies exactly one + or - to the accumulated left operand and the next
        /// higher-precedence operand.
        /// </summary>
        object ParseExpressionAddSub(object left, bool allowNullValue)
        {
            if (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_add)
            {
                tokenizer.FetchNextToken();
                object right = ParseExpressionDivMultMod(allowNullValue);
                // + concatenates when either side is a string, so "n" + 1 + 2 gives "n12" while 1
                // + 2 + "n" gives "3n".
                if (left is string || right is string)
                    return left.ToString() + right.ToString();
                if (left is int && right is int)
                    return (int)left + (int)right;
                if (left is int && right is decimal)
                    return (decimal)(int)left + (decimal)right;
                if (left is decimal && right is int)
                    return (decimal)left + (decimal)(int)right;
                if (left is decimal && right is decimal)
                    return (decimal)left + (decimal)right;
                throw tokenizer.BuildError("Unsupported types '{0}' and '{1}' for '+' operator", left.GetType(), right.GetType());
            }
            else if (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_sub)
            {
                tokenizer.FetchNextToken();
                object right = ParseExpressionDivMultMod(allowNullValue);
                // - has no string form; strings, DateTimes and bools fall through to the error.
                if (left is int && right is int)
                    return (int)left - (int)right;
                if (left is int && right is decimal)
                    return (decimal)(int)left - (decimal)right;
                if (left is decimal && right is int)
                    return (decimal)left - (decimal)(int)right;
                if (left is decimal && right is decimal)
                    return (decimal)left - (decimal)right;
                throw tokenizer.BuildError("Unsupported types '{0}' and '{1}' for '-' operator", left.GetType(), right.GetType());
            }
            return left;
        }

        object ParseExpressionDivMultMod(bool allowNullValue = false)
        {
            object left = ParseExpressionTerminal(allowNullValue);
            // Same left-to-right loop as add/sub: 12 / 2 * 3 gives 18.
            while (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_mult || tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_div || tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_mod)
                left = ParseExpressionDivMultMod(left, allowNullValue);
            return left;
        }

        object ParseExpressionDivMultMod(object left, bool allowNullValue)
        {
            if (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_mult)
            {
                tokenizer.FetchNextToken();
                object right = ParseExpressionTerminal(allowNullValue);
                if (left is int && right is int)
                    return (int)left * (int)right;
                if (left is int && right is decimal)
                    return (decimal)(int)left * (decimal)right;
                if (left is decimal && right is int)
                    return (decimal)left * (decimal)(int)right;
                if (left is decimal && right is decimal)
                    return (decimal)left * (decimal)right;
                throw tokenizer.BuildError("Unsupported types '{0}' and '{1}' for '*' operator", left.GetType(), right.GetType());
            }
            else if (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_div)
            {
                tokenizer.FetchNextToken();
                object right = ParseExpressionTerminal(allowNullValue);
                // The zero check comes before the type checks, so dividing anything by 0 reports
                // division by zero rather than a type error.
                if ((right is int && (int)right == 0) || (right is decimal && (decimal)right == 0))
                    throw tokenizer.BuildError("Division by zero");
                // int by int truncates, 7 / 2 giving 3; if either side is decimal the result is
                // decimal, 7 divided by decimal 2 giving 3.5.
                if (left is int && right is int)
                    return (int)left / (int)right;
                if (left is int && right is decimal)
                    return (decimal)(int)left / (decimal)right;
                if (left is decimal && right is int)
                    return (decimal)left / (decimal)(int)right;
                if (left is decimal && right is decimal)
                    return (decimal)left / (decimal)right;
                throw tokenizer.BuildError("Unsupported types '{0}' and '{1}' for '/' operator", left.GetType(), right.GetType());
            }
            else if (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_mod)
            {
                tokenizer.FetchNextToken();
                object right = ParseExpressionTerminal(allowNullValue);
                if ((right is int && (int)right == 0) || (right is decimal && (decimal)right == 0))
                    throw tokenizer.BuildError("Division by zero");
                // The remainder keeps the sign of the left operand as in C#: -7 % 3 gives -1.
                if (left is int && right is int)
                    return (int)left % (int)right;
                if (left is int && right is decimal)
                    return (decimal)(int)left % (decimal)right;
                if (left is decimal && right is int)
                    return (decimal)left % (decimal)(int)right;
                if (left is decimal && right is decimal)
                    return (decimal)left % (decimal)right;
                throw tokenizer.BuildError("Unsupported types '{0}' and '{1}' for '%' operator", left.GetType(), right.GetType());
            }
            return left;
        }

        object ParseExpressionTerminal(bool allowNullValue = false)
        {
            // Unary not recurses into a terminal, so it binds tighter than comparison: not a = b
            // means (not a) = b.
            if (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_not)
            {
                tokenizer.FetchNextToken();
                object right = ParseExpressionTerminal(allowNullValue);
                if (!(right is bool))
                    throw tokenizer.BuildError("Unsupported type '{0}' for 'not' operator", right.GetType());
                return !(bool)right;
            }
            else if (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_sub)
            {
                tokenizer.FetchNextToken();
                object right = ParseExpressionTerminal(allowNullValue);
                // Unary minus and plus accept only int or decimal; unary plus returns the operand
                // itself.
                if (right is int)
                    return -(int)right;
                if (right is decimal)
                    return -(decimal)right;
                throw tokenizer.BuildError("Unsupported type '{0}' for unary '-' operator", right.GetType());
            }
            else if (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_add)
            {
                tokenizer.FetchNextToken();
                object right = ParseExpressionTerminal(allowNullValue);
                if (right is int || right is decimal)
                    return right;
                throw tokenizer.BuildError("Unsupported type '{0}' for unary '+' operator", right.GetType());
            }
            else if (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_lpar)
            {
                tokenizer.FetchNextToken();
                // Parentheses restart at the bottom of the precedence chain, carrying
                // allowNullValue into the sub-expression.
                object result = ParseExpression(allowNullValue);
                if (tokenizer.state.nextToken.Type != TextMergeTokenizer.TokenType.T_rpar)
                    throw tokenizer.BuildError("Missing right parenteses");

                tokenizer.FetchNextToken();
                return result;
            }
            else if (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_id)
            {
                string id = (string)tokenizer.state.nextToken.Value;
                tokenizer.FetchNextToken();
                // An id directly followed by '(' is a function call; the '(' is consumed here and
                // the call reads the arguments and the closing ')'.
                if (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_lpar)
                {
                    tokenizer.FetchNextToken();
                    return ParseExpressionFunctionCall(id);

                }
                object right;
                // Lookup depends on the kind of Values: Hashtable indexer, DataRow column by name,
                // otherwise a member read through ReflectionHelper.ReadValue. A missing Hashtable
                // key yields null.
                if (Values is Hashtable)
                    right = ((Hashtable)Values)[id];
                else if (Values is DataRow)
                    right = ((DataRow)Values)[id];
                else
                    right = ReflectionHelper.ReadValue(id, Values);

                // Checked before allowNullValue, so with this setting on a null becomes an empty
                // string even where null would be accepted, e.g. inside empty(x).
                if (right == null && Settings.NullValuesAsEmptyString)
                    return string.Empty;

                // Only these types pass; others, such as a long or double, raise the
                // unsupported-type error below. IEnumerable lets collections through for foreach
                // and len.
                if (right is int ||
                    right is decimal ||
                    right is string ||
                    right is DateTime ||
                    right is bool ||
                    right is IEnumerable)
                    return right;
                if (right == null)
                {
                    // Null is returned only where the caller asked for it: the foreach collection
                    // and the arguments of empty().
                    if (allowNullValue)
                        return right;
                    throw tokenizer.BuildError("Field '{0}' is null", id);
                }
                throw tokenizer.BuildError("Unsupported type '{0}' for value '{1}'", right.GetType(), id);
            }
            else if (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_value)
            {
                // Literal tokens carry their already-typed value from the tokenizer and are
                // returned as is.
                object value = tokenizer.state.nextToken.Value;
                tokenizer.FetchNextToken();
                return value;
            }
            else
            {
                // Also reached at eof or at a statement keyword where an operand was expected,
                // which is how unclosed blocks are reported.
                throw tokenizer.BuildError("Unexpected token '" + tokenizer.state.nextToken.Symbol + "' (expected id,value,not or sub-expression)");
            }
        }

        object ParseExpressionFunctionCall(string functionName)
        {

            // Only empty() accepts null arguments, so empty(missing) can yield true instead of
            // failing on the null field.
            var values = ParseExpressionCommaList(functionName == "empty");

            // The argument list stops at ')' or eof; stopping at eof lands here as an error.
            if (tokenizer.state.nextToken.Type != TextMergeTokenizer.TokenType.T_rpar)
            {
                throw tokenizer.BuildError("Unexpected token '{0}' (expected ')' in function call to '{1}')", tokenizer.state.nextToken.Symbol, functionName);
            }

            tokenizer.FetchNextToken();

            // Arguments are already evaluated when the name is looked up, so an unknown function
            // is reported only after its arguments parse.
            if (Functions.ContainsKey(functionName))
            {
                var parameters = new TextMergeParameterProvider(functionName, values, tokenizer);
                // A null function result prints as empty text rather than being passed on as null.
                return (Functions[functionName])(parameters) ?? "";
            }
            else
            {
                throw tokenizer.BuildError("Unknown function '{0}'", functionName);
            }
        }



        List<object> ParseExpressionCommaList(bool allowNullValue = false)
        {
            List<object> values = new List<object>();
            while (tokenizer.state.nextToken.Type != TextMergeTokenizer.TokenType.T_rpar && tokenizer.state.nextToken.Type != TextMergeTokenizer.TokenType.T_eof)
            {

                object value = ParseExpression(allowNullValue);

                values.Add(value);

                // A comma is consumed when present but not demanded, so f(a b) parses as two
                // arguments.
                if (tokenizer.state.nextToken.Type == TextMergeTokenizer.TokenType.T_comma)
                    tokenizer.FetchNextToken();
            }

            return values;
        }

        void InitializeFunctions()
        {
            // Dictionary.Add throws on a repeated name, so these three names cannot be registered
            // again through AddFunction.
            Functions.Add("len", this.StringLenFunction);
            Functions.Add("empty", this.EmptyFunction);
            Functions.Add("html", this.HtmlFunction);
        }


        private object StringLenFunction(ITextMergeParameterProvider parameters)
        {
            // A string gives its character count and an ICollection its Count, e.g. len("abc") is
            // 3; other types raise the wrong-type error.
            if (parameters.IsType(0, typeof(string)))
            {
                return parameters.GetParameter<string>(0).Length;
            }
            else if (parameters.IsType(0, typeof(ICollection)))
            {
                return parameters.GetParameter<ICollection>(0).Count;
            }
            else
            {
                throw tokenizer.BuildError("Parameter has wrong type '{0}' (expected 'string' or ICollection in len())", parameters.GetParameterType(0));
            }
        }

        private object EmptyFunction(ITextMergeParameterProvider parameters)
        {
            var value = parameters.GetParameter<ICollection>(0);
            // A null or zero-count collection counts as empty; a non-empty one gives false.
            return (value == null || value.Count == 0) ? true : false;
        }

        private object HtmlFunction(ITextMergeParameterProvider parameters)
        {
            return parameters.GetParameter<string>(0);
        }

        public void AddFunction(string name, Func<ITextMergeParameterProvider, object> function)
        {
            // Dictionary.Add throws ArgumentException for a name already present, including len,
            // empty and html; calls match registered names case-sensitively.
            Functions.Add(name, function);
        }

    }
}
