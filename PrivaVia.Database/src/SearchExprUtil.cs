using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using PrivaVia.Utility;

namespace PrivaVia.Database
{

    /// <summary>
    /// Tokenises a free-text search, validates AND/OR/NOT and bracket structure, and normalises it
    /// by inserting implicit ANDs; malformed input raises FormatException.
    /// </summary>
    public class SearchExprUtil
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        private struct SearchToken
        {
            public readonly TokenType tokenType;
            public readonly string content;
            public readonly int index;

            /// <summary>
            /// AND, OR and NOT are keywords; brackets and search terms are not.
            /// </summary>
            public bool IsKeyword
            {
                get { return tokenType == TokenType.AND || tokenType == TokenType.OR || tokenType == TokenType.NOT; }
            }

            public SearchToken(TokenType searchTokenType, string content, int index)
            {
                tokenType = searchTokenType;
                this.content = content;
                this.index = index;
            }

            public SearchToken(TokenType searchTokenType, int index)
            {
                tokenType = searchTokenType;
                content = null;
                this.index = index;
            }

            /// <summary>
            /// Each token renders with a leading space, so joined output needs a final Trim; search
            /// terms are re-wrapped in double quotes.
            /// </summary>
            public override string ToString()
            {
                switch (tokenType)
                {
                    case TokenType.AND: return " AND";
                    case TokenType.OR: return " OR";
                    case TokenType.NOT: return " NOT";
                    case TokenType.LEFTBRACKET: return " (";
                    case TokenType.RIGHTBRACKET: return " )";
                    case TokenType.SEARCHEXPR: return " \"" + content + "\"";
                    default: return "";
                }
            }
        }

        /// <summary>
        /// Only LEFTBRACKET and RIGHTBRACKET tokens exist when brackets are functional; otherwise
        /// brackets stay inside search terms.
        /// </summary>
        private enum TokenType
        {
            AND,
            OR,
            NOT,
            LEFTBRACKET,
            RIGHTBRACKET,
            SEARCHEXPR
        }

        public const string SYNTAX_HELP_TEXT = @"- Valid keywords: AND, OR, NOT
- (Curved brackets) can be used to group expressions
- 'Quotation marks' allow sentences";

        //Does not take function brackets into account.
        public static string parseSearchExpr(string originalSearchExpr)
        {
            return parseSearchExpr(originalSearchExpr, true);
        }

        public static List<string> parseSearchExprTostringList(string originalSearchExpr)
        {
            List<SearchToken> tokens = parseSearchExprToTokens(originalSearchExpr, true);
            return tokenListToStringList(tokens);
        }

        //Parses the originalSearchExpression and returns a list of searchTokens.
        private static List<SearchToken> parseSearchExprToTokens(string originalSearchExpr, bool functionalBrackets)
        {
            //Clone the original search expression
            string searchExpr = originalSearchExpr;

            // Null input yields null tokens, which the string and list converters turn into an
            // empty string or empty list.
            if (searchExpr == null) return null;

            //Trim the expression
            searchExpr = searchExpr.Trim();
            // Brackets need surrounding spaces so the whitespace splitter sees "(a" as "(" and
            // "a".
            if (functionalBrackets)
            {
                //Adds spaces around brackets, to make sure these brackets are recognised as indiviual tokens
                searchExpr = spaceFunctionalBrackets(searchExpr);
            }

            //Is the expression just an empty string?
            if (searchExpr.Length == 0) return new List<SearchToken>();

            //Transform the searchExpression into a list of strings
            List<string> searchStrList = generateSearchStrList(searchExpr);
            //Remove empty entries from the list
            searchStrList = cleanSearchStrList(searchStrList);

            //Transform the stringlist into searchTokens
            List<SearchToken> searchTokens = generateSearchTokens(searchStrList, functionalBrackets);

            //Trim parantheses around search expressions
            char[] paranthesesTrim = { '"' };
            // Quotes are stripped from both ends only; a quote inside a term is kept.
            for (int t = 0; t < searchTokens.Count; t++)
            {
                if (searchTokens[t].tokenType == TokenType.SEARCHEXPR) searchTokens[t] = new SearchToken(TokenType.SEARCHEXPR, searchTokens[t].content.Trim(paranthesesTrim), searchTokens[t].index);
            }

            //Check the number of keywords and number of brackets
            int keywordCount = countTokenType(searchTokens, TokenType.AND) + countTokenType(searchTokens, TokenType.OR) + countTokenType(searchTokens, TokenType.NOT);
            // Counted before implicit ANDs are inserted, so keywordCount reflects only keywords
            // the user typed.
            int bracketCount = countTokenType(searchTokens, TokenType.LEFTBRACKET) + countTokenType(searchTokens, TokenType.RIGHTBRACKET);

            //If no keywords are used, but brackets are used as functional brackets
            if (keywordCount == 0 && bracketCount > 0)
            {
                //Check if it might be a Solr or an SQL expression with regular brackets
                //And return the expression untouched using non-functional brackets.
                return parseSearchExprToTokens(originalSearchExpr, false);
            }

            //Replace spaces between search expressions with AND (there is no way to distinguish between searchexprs and names of a group of people)
            //E.g. [searchexpr][searchexpr] -> [searchexpr] AND [searchexpr]
            insertAndBetweenExpressions(searchTokens);

            //Do checks on the expression structure
            if (keywordCount > 0)
            {
                // Validation runs only when the user typed a keyword; plain word lists are
                // accepted as they are after implicit ANDs.
                checkBracketSyntax(searchTokens);
                checkKeywordSyntax(searchTokens);
                checkSearchExpressionSyntax(searchTokens);
                // Runs after the keyword check, which already allows only AND NOT as a keyword
                // pair; a NOT after a term or bracket gains its AND here.
                modifyNotStatements(searchTokens);
            }

            return searchTokens;
        }

        //Parses the originalSearchExpression and returns a modified searchExpression.
        private static string parseSearchExpr(string originalSearchExpr, bool functionalBrackets)
        {
            // Trim removes the leading space that every token's ToString adds.
            return searchTokensToString(parseSearchExprToTokens(originalSearchExpr, functionalBrackets)).Trim();
        }

        //Transforms a List of tokens into strings, split at the top level AND keywords.
        //e.g. Z AND A B -> (Z), (A B)
        //But if there is a top level OR or NOT, it returns the whole search expression as a SINGLE string
        private static List<string> tokenListToStringList(List<SearchToken> tokens)
        {

            List<string> finaltokens = new List<string>();
            if (tokens == null) return finaltokens;

            //When there is OR or NOT then we should not add breaking elements
            //Instead, we should return the EXACT SAME string
            bool ORNOTFound = false;
            foreach (SearchToken token in tokens)
            {
                // Index 100 is the outermost level (see generateSearchTokens), so only ungrouped
                // OR or NOT counts; an OR inside brackets does not.
                if ((token.tokenType == TokenType.OR || token.tokenType == TokenType.NOT) && token.index == 100) ORNOTFound = true;
            }
            if (ORNOTFound)
            {
                // A top-level OR or NOT would change meaning if split, so the whole expression is
                // returned as one entry.
                finaltokens.Add(searchTokensToString(tokens));
                return finaltokens;
            }

            string currentToken = "";
            foreach (SearchToken token in tokens)
            {

                //if token is a top level AND then we need to stop accumulating and add a new line
                if (token.tokenType == TokenType.AND && token.index == 100)
                {
                    // Two adjacent top-level ANDs would add an empty string here; keyword
                    // validation normally rejects that earlier.
                    finaltokens.Add(currentToken);
                    currentToken = "";
                }//otherwise keep adding it
                else currentToken += token.ToString();
            }
            if (currentToken.Length > 0) finaltokens.Add(currentToken);

            return finaltokens;
        }

        //Adds spaces around brackets and keeps brackets inside quotation marks clean.
        //Example: asbestos (hiv (are (you (sure)?)) -> asbestos ( hiv ( are ( you ( sure )? ) )
        private static string spaceFunctionalBrackets(string searchExpr)
        {
            StringBuilder newSearchExpr = new StringBuilder(searchExpr.Length);
            // Odd count means we are inside a quoted phrase; an unmatched quote leaves everything
            // after it treated as quoted.
            int quotationMarksPassed = 0;
            foreach (char readChar in searchExpr)
            {
                //Keep track of the number of quotationmarks
                if (readChar == '"') quotationMarksPassed++;

                //If it is a bracket
                if ((readChar == '(' || readChar == ')') && (quotationMarksPassed % 2) == 0)
                {
                    //Add a space around it ONLY if it is outside quotation marks
                    newSearchExpr.Append(" " + readChar + " ");
                }
                else newSearchExpr.Append(readChar);
            }
            return newSearchExpr.ToString();
        }

        //Splits the input in a list of strings, where quoted search expressions (strings surrounded by quotations) are treated as a string as well
        private static List<string> generateSearchStrList(string searchExpr)
        {
            //Clone the searchexpr so it can be shortened
            string newSearchExpr = (string)searchExpr.Clone();

            List<string> tempList = new List<string>();

            // Each pass removes one chunk from the front; the loop ends when a pass removes
            // nothing.
            while (true)
            {
                //Trim final spatce chars
                newSearchExpr = newSearchExpr.Trim();

                //Chop the first piece of the string off
                int originalStringLength = newSearchExpr.Length;

                //Analyse the newSearchExpr
                for (int i = 0; i < newSearchExpr.Length; i++)
                {
                    //Loop till char is not a whitespace
                    if (!Char.IsWhiteSpace(newSearchExpr[i]))
                    {
                        char currentChar = newSearchExpr[i];

                        //Loop from here on till string end
                        int startIndexChop = i;
                        int endIndexChop = -1;

                        //Indicates whether current string is between quotations - should words be considered as whole
                        bool isQuoted = (currentChar == '\"');

                        for (int j = startIndexChop; j < newSearchExpr.Length; j++)
                        {
                            //Loop till whitespace. This is the string end for unquoted search expressions
                            currentChar = newSearchExpr[j];

                            //If string is quoted and end quotation has been reached
                            if (isQuoted && currentChar == '\"' && j != startIndexChop)
                            {
                                //Quoted string end index has been found
                                endIndexChop = j;
                                break;
                            }

                            //If string is not quoted and a whitespace is reached
                            if (!isQuoted && Char.IsWhiteSpace(currentChar))
                            {
                                //String index has been found
                                endIndexChop = j - 1;
                                break;
                            }
                            //We are at the end of the string
                            else if (j == newSearchExpr.Length - 1)
                            {
                                endIndexChop = j;
                            }
                        } //End inner for loop
                        //When the endindex is found, chop it off from the new string
                        if (endIndexChop != -1)
                        {
                            int subStringSize = endIndexChop - startIndexChop + 1;
                            //Chop off a brick!
                            tempList.Add(newSearchExpr.Substring(startIndexChop, subStringSize));
                            // Removing from the trimmed front and re-trimming next pass keeps
                            // startIndexChop at 0 after the first pass.
                            newSearchExpr = newSearchExpr.Remove(startIndexChop, subStringSize);
                            break;
                        }
                    }
                } //End outer for loop
                //If the newsearchExpr is still the same, then there are no tokens remaining
                if (originalStringLength == newSearchExpr.Length)
                {
                    break;
                }
            } //End while loop

            return tempList;
        }

        //Removes the empty strings or strings containing nothing but quotations from the search expr list.
        private static List<string> cleanSearchStrList(List<string> searchStrList)
        {
            List<string> cleanedSearchStrList = new List<string>();
            // Matches strings made only of whitespace and double quotes, e.g. "" or " \"\" ",
            // which would otherwise become empty terms.
            Regex regex = new Regex("^[\\s\\\"]*$");
            //For every searchstring
            foreach (string searchStr in searchStrList)
            {
                //If it is not empty or consists of empty sentences, add it to the new list
                if (!regex.IsMatch(searchStr)) cleanedSearchStrList.Add(searchStr);
            }
            return cleanedSearchStrList;
        }

        //Generates a list of search tokens from a list of strings
        private static List<SearchToken> generateSearchTokens(List<string> searchStrList, bool functionalBrackets)
        {
            List<SearchToken> searchTokens = new List<SearchToken>();
            // Depth is encoded from 100: the outermost level is 100, the first bracket pair 101,
            // nested pairs 102 and so on. A bracket token carries the inner depth.
            int currentLvl = 100; // bracket 0 lvl is 101

            //Cast every string in the searchStrList into a token
            foreach (string searchStr in searchStrList)
            {
                // Keywords are case-insensitive, so "and" and "Or" are keywords; a quoted
                // "\"AND\"" stays a term because its quotes are still attached here.
                switch (searchStr.ToUpper())
                {
                    case "AND":
                        searchTokens.Add(new SearchToken(TokenType.AND, null, currentLvl));
                        break;
                    case "OR":
                        searchTokens.Add(new SearchToken(TokenType.OR, null, currentLvl));
                        break;
                    case "NOT":
                        searchTokens.Add(new SearchToken(TokenType.NOT, null, currentLvl));
                        break;

                    case "(":
                        // With non-functional brackets a lone "(" or ")" chunk is dropped;
                        // brackets attached to words remain part of the term.
                        if (functionalBrackets) searchTokens.Add(new SearchToken(TokenType.LEFTBRACKET, ++currentLvl));
                        break;
                    case ")":
                        // Post-decrement gives the closing bracket the same depth as its opening
                        // bracket.
                        if (functionalBrackets) searchTokens.Add(new SearchToken(TokenType.RIGHTBRACKET, currentLvl--));
                        break;
                    default:
                        searchTokens.Add(new SearchToken(TokenType.SEARCHEXPR, searchStr, currentLvl));
                        break;
                }
            }

            return searchTokens;
        }

        //Counts the number of tokens of a certain type in the serachTokens list.
        private static int countTokenType(List<SearchToken> searchTokens, TokenType tokenToCount)
        {
            int count = 0;
            foreach (SearchToken currentSearchToken in searchTokens)
            {
                if (currentSearchToken.tokenType == tokenToCount) count++;
            }
            return count;
        }

        //Replaces the white spaces between search expressions with an AND keyword
        private static void insertAndBetweenExpressions(List<SearchToken> searchTokens)
        {
            bool stopped = false;
            // Restarts the scan after every insertion because Insert shifts indexes; quadratic but
            // simple.
            while (!stopped)
            {
                //For every token
                for (int i = 0; i < searchTokens.Count - 1; i++)
                {
                    TokenType currentToken = searchTokens[i].tokenType;
                    TokenType nextToken = searchTokens[i + 1].tokenType;

                    //If two search expressions are next to each other OR a search expr. and an opening bracket is next to it
                    //OR if a closing bracket and a search expr are next to each other
                    if (
                          (currentToken == TokenType.SEARCHEXPR || currentToken == TokenType.RIGHTBRACKET)
                          &&
                          (nextToken == TokenType.SEARCHEXPR || nextToken == TokenType.LEFTBRACKET)
                        )
                    {
                        //Insert the keyword AND between them
                        searchTokens.Insert(i + 1, new SearchToken(TokenType.AND, null,
                            (currentToken == TokenType.SEARCHEXPR) ? searchTokens[i].index : searchTokens[i].index - 1));
                        break;
                    }

                    //If this was the last time around and no change had to be made, stop making changes
                    if (i == searchTokens.Count - 2) stopped = true;
                }
                //If the list consists of a single expression or a single keyword stop the checking
                if (searchTokens.Count < 2) stopped = true;
            }
        }

        //Throws an exception if there are too many opened or closed brackets
        private static void checkBracketSyntax(List<SearchToken> searchTokens)
        {
            int bracketCount = 0;
            foreach (SearchToken currentSearchToken in searchTokens)
            {
                // Adds depths rather than 1s: matching pairs share a depth and cancel. A surplus
                // ")" drives the total negative, a surplus "(" leaves it positive.
                if (currentSearchToken.tokenType == TokenType.LEFTBRACKET) bracketCount += (currentSearchToken.index);
                if (currentSearchToken.tokenType == TokenType.RIGHTBRACKET) bracketCount -= (currentSearchToken.index);
                //If the number of brackets ever becomes negative, there are too many closing brackets
                if (bracketCount < 0) throw new FormatException(_("Wrong bracket syntax: Too many right brackets."));
            }
            //If the end result of all bracket counting is not zero, there are too many opening brackets.
            if (bracketCount != 0)
            {
                throw new FormatException(_("Wrong bracket syntax: Inequal number of brackets."));
            }
        }

        //Throws an exception if keywords are placed wrongly
        private static void checkKeywordSyntax(List<SearchToken> searchTokens)
        {
            //No keyword can be the first entry in the expression
            if (searchTokens[0].IsKeyword) throw new FormatException(_("Wrong keyword syntax: The first word must be a searchterm or a bracket"));
            //No keyword can be the last entry in the expression
            if (searchTokens[searchTokens.Count - 1].IsKeyword) throw new FormatException(_("Wrong keyword syntax: The last word must be a searchterm or a bracket"));

            //Loop through the list
            for (int i = 0; i < searchTokens.Count - 1; i++)
            {
                TokenType currentToken = searchTokens[i].tokenType;
                TokenType nextToken = searchTokens[i + 1].tokenType;
                //Two keywords can never be next to each other except when "AND" and "NOT" are next to eachother
                //Because the NOT keyword changes the element before it
                if (searchTokens[i].IsKeyword && searchTokens[i + 1].IsKeyword)
                {
                    //Hence it is not allowed that a keyword is next to a keyword unless it is AND NOT
                    if (!(currentToken == TokenType.AND && nextToken == TokenType.NOT))
                        throw new FormatException(_("Wrong keyword syntax: AND NOT is accepted, other combinations are invalid."));
                }
            }
        }

        //Throws an exception if the search expression is not well formed
        private static void checkSearchExpressionSyntax(List<SearchToken> searchTokens)
        {
            //When there is only one element, the element has to be a searchexpr
            if (searchTokens.Count == 1 && searchTokens[0].tokenType != TokenType.SEARCHEXPR) throw new FormatException(_("Wrong search expression syntax: If a single word is specified, it has to be a searchterm."));
            //When there are 2 elements together, they can never be a valid search expression
            if (searchTokens.Count == 2) throw new FormatException(_("Wrong search expression syntax: 1 searchterm and 1 keyword cannot form a valid expression."));

            //Loop through the list
            for (int i = 0; i < searchTokens.Count - 1; i++)
            {
                TokenType currentToken = searchTokens[i].tokenType;
                TokenType nextToken = searchTokens[i + 1].tokenType;
                //Can't have a leftbracket right before a keyword or a right bracket
                if (currentToken == TokenType.LEFTBRACKET && nextToken != TokenType.SEARCHEXPR) throw new FormatException(_("Wrong search expression syntax: A left bracket (, must be followed by a searchterm"));
            }
        }

        //Inserts an AND in front of every NOT that does not already follow an AND
        //(e.g. A NOT B -> A AND NOT B)
        private static void modifyNotStatements(List<SearchToken> searchTokens)
        {
            while (true)
            {
                int originalSize = searchTokens.Count;

                //Loop through the list
                for (int i = 0; i < searchTokens.Count - 1; i++)
                {

                    //Insert an AND before a NOT that is not preceded by an AND ( A NOT B -> A AND NOT B)
                    TokenType currentToken = searchTokens[i].tokenType;
                    TokenType nextToken = searchTokens[i + 1].tokenType;
                    // Turns "a NOT b" into "a AND NOT b" and "(x) NOT b" likewise; "AND NOT" is
                    // left as is. The new AND takes the previous token's depth.
                    if (currentToken != TokenType.AND && nextToken == TokenType.NOT)
                    {
                        searchTokens.Insert(i + 1, new SearchToken(TokenType.AND, null, searchTokens[i].index));
                        break;
                    }

                }
                if (originalSize == searchTokens.Count) return;//If nothing was inserted, return
            }
        }

        //Creates a single string out of the list of searchTokens
        private static string searchTokensToString(List<SearchToken> searchTokens)
        {
            string searchExpr = "";
            if (searchTokens != null)
            {
                foreach (SearchToken currentSearchToken in searchTokens) searchExpr += currentSearchToken.ToString();
            }
            return searchExpr;
        }

        /// <summary>
        /// Escapes any SQL LIKE special characters from the search expression
        /// Specifically these are: \ (backslash), % and _ (wildcars), [ and ] (charecter group).
        /// If this is not done, the parameter value will be vulnerable to SQL Injection.
        /// </summary>
        /// <param name="searchString">The search expression to escape</param>
        /// <returns>The escaped search expression that can be used in an SQL LIKE query</returns>
        public static string escapeLikeSearchString(string searchString)
        {
            string searchExpr = searchString;
            // Backslashes are doubled first; done later, it would double the escapes added for %,
            // _, [ and ].
            searchExpr = searchExpr.Replace(@"\", @"\\");
            searchExpr = searchExpr.Replace(@"%", @"\%");
            searchExpr = searchExpr.Replace(@"_", @"\_");
            searchExpr = searchExpr.Replace(@"[", @"\[");
            searchExpr = searchExpr.Replace(@"]", @"\]");
            return searchExpr;
        }
    }
}
