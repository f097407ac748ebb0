/*
 * Connects a lexer's token stream to a table-driven LR parser from FSharp.Text.Parsing, which
 * builds PosInfo-annotated AST values for the UIRules language. The public entry points script and
 * standaloneExpr both hand the lexer and LexBuffer to engine. Engine runs tables.Interpret from a
 * fixed start state, and each entry point then unboxes whatever value the parse produced. The
 * other helpers here all share one integer numbering. tagOfToken gives each token its terminal
 * tag, _fsyacc_dataOfToken pulls out the literal or identifier payload, and tokenTagToTokenId,
 * prodIdxToNonTerminal and token_to_string turn numbers back into enum ids and names. The ushort
 * tables and the tables object are read from the StartupCode static state, which the static
 * constructor touches so that it is set up before any getter hands it out. Tag numbering must
 * agree across every switch here and with the tables: tags 0 to 42 are grammar tokens, 43 is the
 * error terminal and 45 marks end of input.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using FSharp.Text.Lexing;
using FSharp.Text.Parsing;
using AST = PrivaVia.F2.UIRules.AST;

namespace PrivaVia.F2.UIRules
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static partial class Parser
    {
        /// <summary>
        /// Returns the integer terminal tag for a token. For cases 0 to 41 this is simply the
        /// token's Tag, and every other case collapses to 42. For example, a T_PLUS token has Tag
        /// 31, so tagOfToken returns 31, and tokenTagToTokenId(31) maps that back to TOKEN_T_PLUS.
        /// A token whose Tag is 42 reaches the default branch and also gets 42, the tag that
        /// tokenTagToTokenId and token_to_string treat as T_IMPL.
        /// </summary>
        public static int tagOfToken(Parser.token t)
        {
            // Each explicit case returns the same number it matches, so only the default branch
            // changes anything. Any Tag above 41, or below 0, comes out as 42, so the token cases
            // and this switch must be kept in step whenever the token set changes.
            switch (t.Tag)
            {
                case 0:
                {
                    return 0;
                }
                case 1:
                {
                    return 1;
                }
                case 2:
                {
                    return 2;
                }
                case 3:
                {
                    return 3;
                }
                case 4:
                {
                    return 4;
                }
                case 5:
                {
                    return 5;
                }
                case 6:
                {
                    return 6;
                }
                case 7:
                {
                    return 7;
                }
                case 8:
                {
                    return 8;
                }
                case 9:
                {
                    return 9;
                }
                case 10:
                {
                    return 10;
                }
                case 11:
                {
                    return 11;
                }
                case 12:
                {
                    return 12;
                }
                case 13:
                {
                    return 13;
                }
                case 14:
                {
                    return 14;
                }
                case 15:
                {
                    return 15;
                }
                case 16:
                {
                    return 16;
                }
                case 17:
                {
                    return 17;
                }
                case 18:
                {
                    return 18;
                }
                case 19:
                {
                    return 19;
                }
                case 20:
                {
                    return 20;
                }
                case 21:
                {
                    return 21;
                }
                case 22:
                {
                    return 22;
                }
                case 23:
                {
                    return 23;
                }
                case 24:
                {
                    return 24;
                }
                case 25:
                {
                    return 25;
                }
                case 26:
                {
                    return 26;
                }
                case 27:
                {
                    return 27;
                }
                case 28:
                {
                    return 28;
                }
                case 29:
                {
                    return 29;
                }
                case 30:
                {
                    return 30;
                }
                case 31:
                {
                    return 31;
                }
                case 32:
                {
                    return 32;
                }
                case 33:
                {
                    return 33;
                }
                case 34:
                {
                    return 34;
                }
                case 35:
                {
                    return 35;
                }
                case 36:
                {
                    return 36;
                }
                case 37:
                {
                    return 37;
                }
                case 38:
                {
                    return 38;
                }
                case 39:
                {
                    return 39;
                }
                case 40:
                {
                    return 40;
                }
                case 41:
                {
                    return 41;
                }
                // The default stands for Tag 42, the last token case, so this method never throws.
                // By contrast, tokenTagToTokenId rejects numbers it does not know.
                default:
                {
                    return 42;
                }
            }
        }

        /// <summary>
        /// Goes the opposite way from tagOfToken, turning an integer tag back into a tokenId enum
        /// value. Tags 0 to 42 follow the same order as the token cases. Tag 43 is the error
        /// pseudo-terminal and tag 45 is end of input, matching _fsyacc_tagOfErrorTerminal and
        /// _fsyacc_endOfInputTag.
        /// </summary>
        public static tokenId tokenTagToTokenId(int tokenIdx)
        {
            // There is no case 44, so 44, negative numbers and anything above 45 all reach the
            // default and throw.
            switch (tokenIdx)
            {
                // Tags 0 to 5 are the tokens that carry a value, in the same order as the first
                // six cases of _fsyacc_dataOfToken.
                case 0:
                {
                    return tokenId.TOKEN_T_STRING;
                }
                case 1:
                {
                    return tokenId.TOKEN_T_DECIMAL;
                }
                case 2:
                {
                    return tokenId.TOKEN_T_DOUBLE;
                }
                case 3:
                {
                    return tokenId.TOKEN_T_LONG;
                }
                case 4:
                {
                    return tokenId.TOKEN_T_BOOL;
                }
                case 5:
                {
                    return tokenId.TOKEN_T_ID;
                }
                case 6:
                {
                    // T_EOF at tag 6 is an ordinary terminal that a lexer emits like any other
                    // token, unrelated to the end-of-input tag 45 below.
                    return tokenId.TOKEN_T_EOF;
                }
                case 7:
                {
                    return tokenId.TOKEN_T_NEW;
                }
                case 8:
                {
                    return tokenId.TOKEN_T_RETURN;
                }
                case 9:
                {
                    return tokenId.TOKEN_T_VAR;
                }
                case 10:
                {
                    return tokenId.TOKEN_T_SEMI_COLON;
                }
                case 11:
                {
                    return tokenId.TOKEN_T_IF;
                }
                case 12:
                {
                    return tokenId.TOKEN_T_THEN;
                }
                case 13:
                {
                    return tokenId.TOKEN_T_ELSE;
                }
                case 14:
                {
                    return tokenId.TOKEN_T_QUESTION;
                }
                case 15:
                {
                    return tokenId.TOKEN_T_COLON;
                }
                case 16:
                {
                    return tokenId.TOKEN_T_FOREACH;
                }
                case 17:
                {
                    return tokenId.TOKEN_T_IN;
                }
                case 18:
                {
                    return tokenId.TOKEN_T_LPAR;
                }
                case 19:
                {
                    return tokenId.TOKEN_T_RPAR;
                }
                case 20:
                {
                    return tokenId.TOKEN_T_LPAR_CURL;
                }
                case 21:
                {
                    return tokenId.TOKEN_T_RPAR_CURL;
                }
                case 22:
                {
                    return tokenId.TOKEN_T_WHILE;
                }
                case 23:
                {
                    return tokenId.TOKEN_T_LPAR_SQUARE;
                }
                case 24:
                {
                    return tokenId.TOKEN_T_RPAR_SQUARE;
                }
                case 25:
                {
                    return tokenId.TOKEN_T_COMMA;
                }
                case 26:
                {
                    return tokenId.TOKEN_T_DOT;
                }
                case 27:
                {
                    return tokenId.TOKEN_T_NOT;
                }
                case 28:
                {
                    return tokenId.TOKEN_T_Question_Question;
                }
                case 29:
                {
                    return tokenId.TOKEN_T_MULT;
                }
                case 30:
                {
                    return tokenId.TOKEN_T_DIV;
                }
                case 31:
                {
                    return tokenId.TOKEN_T_PLUS;
                }
                case 32:
                {
                    return tokenId.TOKEN_T_MINUS;
                }
                case 33:
                {
                    return tokenId.TOKEN_T_EQ;
                }
                case 34:
                {
                    return tokenId.TOKEN_T_NEQ;
                }
                case 35:
                {
                    return tokenId.TOKEN_T_GT;
                }
                case 36:
                {
                    return tokenId.TOKEN_T_GTE;
                }
                case 37:
                {
                    return tokenId.TOKEN_T_LT;
                }
                case 38:
                {
                    return tokenId.TOKEN_T_LTE;
                }
                case 39:
                {
                    return tokenId.TOKEN_T_ASSIGN;
                }
                case 40:
                {
                    return tokenId.TOKEN_T_AND;
                }
                case 41:
                {
                    return tokenId.TOKEN_T_OR;
                }
                case 42:
                {
                    return tokenId.TOKEN_T_IMPL;
                }
                case 43:
                {
                    // 43 is the tag reserved for the error terminal, the same value
                    // _fsyacc_tagOfErrorTerminal returns. No token case has it, so tagOfToken
                    // never yields 43.
                    return tokenId.TOKEN_error;
                }
                // 45 is the end-of-input tag, equal to _fsyacc_endOfInputTag and outside the 0 to
                // 42 range that tagOfToken can return.
                case 45:
                {
                    return tokenId.TOKEN_end_of_input;
                }
                // Operators.Failure builds a plain System.Exception carrying this message, so a
                // bad tag shows up as a generic exception.
                default:
                {
                    throw Operators.Failure("tokenTagToTokenId: bad token");
                }
            }
        }

        /// <summary>
        /// Maps a production index from 0 to 96, the same range as the _fsyacc_reductions array, to
        /// the non-terminal that production builds. Several productions share one non-terminal when
        /// a grammar symbol has alternative right-hand sides, so the mapping is many-to-one and
        /// cannot be inverted.
        /// </summary>
        public static nonTerminalId prodIdxToNonTerminal(int prodIdx)
        {
            switch (prodIdx)
            {
                // Indexes 0 and 1 are the start productions for the two entry points, script and
                // standaloneExpr, and the ordinary grammar symbols begin at 2.
                case 0:
                {
                    return nonTerminalId.NONTERM__startscript;
                }
                case 1:
                {
                    return nonTerminalId.NONTERM__startstandaloneExpr;
                }
                case 2:
                {
                    return nonTerminalId.NONTERM_standaloneExpr;
                }
                case 3:
                {
                    return nonTerminalId.NONTERM_script;
                }
                case 4:
                {
                    // Productions 4 to 14 are the eleven alternatives of expr. All of them return
                    // the same id here, so only the production index tells them apart, both in the
                    // reduction array and in _fsyacc_reductionSymbolCounts.
                    return nonTerminalId.NONTERM_expr;
                }
                case 5:
                {
                    return nonTerminalId.NONTERM_expr;
                }
                case 6:
                {
                    return nonTerminalId.NONTERM_expr;
                }
                case 7:
                {
                    return nonTerminalId.NONTERM_expr;
                }
                case 8:
                {
                    return nonTerminalId.NONTERM_expr;
                }
                case 9:
                {
                    return nonTerminalId.NONTERM_expr;
                }
                case 10:
                {
                    return nonTerminalId.NONTERM_expr;
                }
                case 11:
                {
                    return nonTerminalId.NONTERM_expr;
                }
                case 12:
                {
                    return nonTerminalId.NONTERM_expr;
                }
                case 13:
                {
                    return nonTerminalId.NONTERM_expr;
                }
                case 14:
                {
                    return nonTerminalId.NONTERM_expr;
                }
                // Consecutive indexes with the same result, such as 15 and 16 for lambdaExpr or 17
                // and 18 for conditionalExpr, are alternative right-hand sides of one symbol.
                case 15:
                {
                    return nonTerminalId.NONTERM_lambdaExpr;
                }
                case 16:
                {
                    return nonTerminalId.NONTERM_lambdaExpr;
                }
                case 17:
                {
                    return nonTerminalId.NONTERM_conditionalExpr;
                }
                case 18:
                {
                    return nonTerminalId.NONTERM_conditionalExpr;
                }
                case 19:
                {
                    return nonTerminalId.NONTERM_relationalExpr;
                }
                case 20:
                {
                    return nonTerminalId.NONTERM_relationalExpr;
                }
                case 21:
                {
                    return nonTerminalId.NONTERM_relationalExpr;
                }
                case 22:
                {
                    return nonTerminalId.NONTERM_relationalExpr;
                }
                case 23:
                {
                    return nonTerminalId.NONTERM_relationalExpr;
                }
                case 24:
                {
                    return nonTerminalId.NONTERM_relationalExpr;
                }
                case 25:
                {
                    return nonTerminalId.NONTERM_additiveExpr;
                }
                case 26:
                {
                    return nonTerminalId.NONTERM_additiveExpr;
                }
                case 27:
                {
                    return nonTerminalId.NONTERM_multiplicativeExpr;
                }
                case 28:
                {
                    return nonTerminalId.NONTERM_multiplicativeExpr;
                }
                case 29:
                {
                    return nonTerminalId.NONTERM_nullCoalesceExpr;
                }
                case 30:
                {
                    return nonTerminalId.NONTERM_unaryExpr;
                }
                case 31:
                {
                    return nonTerminalId.NONTERM_unaryExpr;
                }
                case 32:
                {
                    return nonTerminalId.NONTERM_unaryExpr;
                }
                case 33:
                {
                    return nonTerminalId.NONTERM_primaryExpr;
                }
                case 34:
                {
                    return nonTerminalId.NONTERM_primaryExpr;
                }
                case 35:
                {
                    return nonTerminalId.NONTERM_primaryExpr;
                }
                case 36:
                {
                    return nonTerminalId.NONTERM_primaryExpr;
                }
                case 37:
                {
                    return nonTerminalId.NONTERM_primaryExpr;
                }
                case 38:
                {
                    // Productions 39 to 43 are the five alternatives of literalExpr. The
                    // value-carrying tokens T_STRING, T_DECIMAL, T_DOUBLE, T_LONG and T_BOOL also
                    // number five.
                    return nonTerminalId.NONTERM_primaryExpr;
                }
                case 39:
                {
                    return nonTerminalId.NONTERM_literalExpr;
                }
                case 40:
                {
                    return nonTerminalId.NONTERM_literalExpr;
                }
                case 41:
                {
                    return nonTerminalId.NONTERM_literalExpr;
                }
                case 42:
                {
                    return nonTerminalId.NONTERM_literalExpr;
                }
                case 43:
                {
                    return nonTerminalId.NONTERM_literalExpr;
                }
                case 44:
                {
                    return nonTerminalId.NONTERM_simpleNameExpr;
                }
                case 45:
                {
                    return nonTerminalId.NONTERM_parenthesizedExpr;
                }
                case 46:
                {
                    return nonTerminalId.NONTERM_memberAccessExpr;
                }
                case 47:
                {
                    return nonTerminalId.NONTERM_invocationExpr;
                }
                case 48:
                {
                    return nonTerminalId.NONTERM_indexerExpr;
                }
                case 49:
                {
                    return nonTerminalId.NONTERM_argumentListOpt;
                }
                case 50:
                {
                    return nonTerminalId.NONTERM_argumentListOpt;
                }
                case 51:
                {
                    return nonTerminalId.NONTERM_argumentList;
                }
                case 52:
                {
                    return nonTerminalId.NONTERM_argumentList;
                }
                case 53:
                {
                    return nonTerminalId.NONTERM_argument;
                }
                case 54:
                {
                    return nonTerminalId.NONTERM_idListOpt;
                }
                case 55:
                {
                    return nonTerminalId.NONTERM_idListOpt;
                }
                case 56:
                {
                    return nonTerminalId.NONTERM_idList;
                }
                case 57:
                {
                    return nonTerminalId.NONTERM_idList;
                }
                case 58:
                {
                    return nonTerminalId.NONTERM_ifThenElseExpr;
                }
                case 59:
                {
                    return nonTerminalId.NONTERM_ternaryIfThenElseExpr;
                }
                case 60:
                {
                    return nonTerminalId.NONTERM_objectInitializerExpr;
                }
                case 61:
                {
                    return nonTerminalId.NONTERM_block;
                }
                case 62:
                {
                    return nonTerminalId.NONTERM_block;
                }
                case 63:
                {
                    return nonTerminalId.NONTERM_statementList;
                }
                case 64:
                {
                    return nonTerminalId.NONTERM_statementList;
                }
                case 65:
                {
                    return nonTerminalId.NONTERM_blockStatement;
                }
                case 66:
                {
                    return nonTerminalId.NONTERM_varStatement;
                }
                case 67:
                {
                    return nonTerminalId.NONTERM_idAssign;
                }
                case 68:
                {
                    return nonTerminalId.NONTERM_idAssignList;
                }
                case 69:
                {
                    return nonTerminalId.NONTERM_idAssignList;
                }
                case 70:
                {
                    return nonTerminalId.NONTERM_idAssignListOpt;
                }
                case 71:
                {
                    return nonTerminalId.NONTERM_idAssignListOpt;
                }
                case 72:
                {
                    return nonTerminalId.NONTERM_assignStatement;
                }
                case 73:
                {
                    return nonTerminalId.NONTERM_assignStatement;
                }
                case 74:
                {
                    return nonTerminalId.NONTERM_whileStatement;
                }
                case 75:
                {
                    return nonTerminalId.NONTERM_foreachStatement;
                }
                case 76:
                {
                    return nonTerminalId.NONTERM_ifStatement;
                }
                case 77:
                {
                    return nonTerminalId.NONTERM_ifStatement;
                }
                case 78:
                {
                    return nonTerminalId.NONTERM_invocationStatement;
                }
                case 79:
                {
                    return nonTerminalId.NONTERM_returnStatement;
                }
                case 80:
                {
                    return nonTerminalId.NONTERM_returnStatement;
                }
                // Productions 81 to 89 are the nine alternatives of statement.
                case 81:
                {
                    return nonTerminalId.NONTERM_statement;
                }
                case 82:
                {
                    return nonTerminalId.NONTERM_statement;
                }
                case 83:
                {
                    return nonTerminalId.NONTERM_statement;
                }
                case 84:
                {
                    return nonTerminalId.NONTERM_statement;
                }
                case 85:
                {
                    return nonTerminalId.NONTERM_statement;
                }
                case 86:
                {
                    return nonTerminalId.NONTERM_statement;
                }
                case 87:
                {
                    return nonTerminalId.NONTERM_statement;
                }
                case 88:
                {
                    return nonTerminalId.NONTERM_statement;
                }
                case 89:
                {
                    return nonTerminalId.NONTERM_statement;
                }
                case 90:
                {
                    return nonTerminalId.NONTERM_parameterDef;
                }
                case 91:
                {
                    return nonTerminalId.NONTERM_paremterDefList;
                }
                case 92:
                {
                    return nonTerminalId.NONTERM_paremterDefList;
                }
                case 93:
                {
                    return nonTerminalId.NONTERM_paremterDefListOpt;
                }
                case 94:
                {
                    return nonTerminalId.NONTERM_paremterDefListOpt;
                }
                case 95:
                {
                    return nonTerminalId.NONTERM_functionBody;
                }
                case 96:
                {
                    return nonTerminalId.NONTERM_functionDefinition;
                }
                // Any index outside 0 to 96 throws. Production 96 (functionDefinition) is the last
                // one and matches the last entry, Reduction96, in _fsyacc_reductions.
                default:
                {
                    throw Operators.Failure("prodIdxToNonTerminal: bad production index");
                }
            }
        }

        /// <summary>
        /// Tag reserved for end of input. It must equal case 45 in tokenTagToTokenId, and it lies
        /// outside tagOfToken's range of 0 to 42, so no real token can share it.
        /// </summary>
        internal static int _fsyacc_endOfInputTag
        {
            [DebuggerNonUserCode]
            get
            {
                return 45;
            }
        }

        /// <summary>
        /// Tag of the error terminal, 43, which is one past the last real token tag 42.
        /// tokenTagToTokenId maps it to TOKEN_error.
        /// </summary>
        internal static int _fsyacc_tagOfErrorTerminal
        {
            [DebuggerNonUserCode]
            get
            {
                return 43;
            }
        }

        /// <summary>
        /// Gives the case name of a token without its payload, so a T_ID token yields just "T_ID"
        /// whatever identifier it holds, and a T_LONG yields "T_LONG" whatever its number.
        /// </summary>
        public static string token_to_string(Parser.token t)
        {
            switch (t.Tag)
            {
                case 0:
                {
                    // Cases 0 to 5 carry a value, but only the name is returned here. The value
                    // itself is read by _fsyacc_dataOfToken.
                    var _unique_T_STRING_ = (Parser.token.T_STRING)t;
                    return "T_STRING";
                }
                case 1:
                {
                    var _unique_T_DECIMAL_ = (Parser.token.T_DECIMAL)t;
                    return "T_DECIMAL";
                }
                case 2:
                {
                    var _unique_T_DOUBLE_ = (Parser.token.T_DOUBLE)t;
                    return "T_DOUBLE";
                }
                case 3:
                {
                    var _unique_T_LONG_ = (Parser.token.T_LONG)t;
                    return "T_LONG";
                }
                case 4:
                {
                    var _unique_T_BOOL_ = (Parser.token.T_BOOL)t;
                    return "T_BOOL";
                }
                case 5:
                {
                    var _unique_T_ID_ = (Parser.token.T_ID)t;
                    return "T_ID";
                }
                case 6:
                {
                    // Tokens from tag 6 onward have no payload, so only the name is returned.
                    return "T_EOF";
                }
                case 7:
                {
                    return "T_NEW";
                }
                case 8:
                {
                    return "T_RETURN";
                }
                case 9:
                {
                    return "T_VAR";
                }
                case 10:
                {
                    return "T_SEMI_COLON";
                }
                case 11:
                {
                    return "T_IF";
                }
                case 12:
                {
                    return "T_THEN";
                }
                case 13:
                {
                    return "T_ELSE";
                }
                case 14:
                {
                    return "T_QUESTION";
                }
                case 15:
                {
                    return "T_COLON";
                }
                case 16:
                {
                    return "T_FOREACH";
                }
                case 17:
                {
                    return "T_IN";
                }
                case 18:
                {
                    return "T_LPAR";
                }
                case 19:
                {
                    return "T_RPAR";
                }
                case 20:
                {
                    return "T_LPAR_CURL";
                }
                case 21:
                {
                    return "T_RPAR_CURL";
                }
                case 22:
                {
                    return "T_WHILE";
                }
                case 23:
                {
                    return "T_LPAR_SQUARE";
                }
                case 24:
                {
                    return "T_RPAR_SQUARE";
                }
                case 25:
                {
                    return "T_COMMA";
                }
                case 26:
                {
                    return "T_DOT";
                }
                case 27:
                {
                    return "T_NOT";
                }
                case 28:
                {
                    return "T_Question_Question";
                }
                case 29:
                {
                    return "T_MULT";
                }
                case 30:
                {
                    return "T_DIV";
                }
                case 31:
                {
                    return "T_PLUS";
                }
                case 32:
                {
                    return "T_MINUS";
                }
                case 33:
                {
                    return "T_EQ";
                }
                case 34:
                {
                    return "T_NEQ";
                }
                case 35:
                {
                    return "T_GT";
                }
                case 36:
                {
                    return "T_GTE";
                }
                case 37:
                {
                    return "T_LT";
                }
                case 38:
                {
                    return "T_LTE";
                }
                case 39:
                {
                    return "T_ASSIGN";
                }
                case 40:
                {
                    return "T_AND";
                }
                case 41:
                {
                    return "T_OR";
                }
                // The default stands for tag 42, the only case above 41, so it names T_IMPL. This
                // is the same 42 that tagOfToken's default returns.
                default:
                {
                    return "T_IMPL";
                }
            }
        }

        /// <summary>
        /// Extracts the semantic value attached to a token, boxed as object. Tags 0 to 5 return
        /// their item. Every other tag, including T_IMPL through the default, returns null, because
        /// keywords and punctuation carry no data.
        /// </summary>
        internal static object _fsyacc_dataOfToken(Parser.token t)
        {
            switch (t.Tag)
            {
                case 0:
                {
                    // The cast relies on Tag agreeing with the runtime subclass. If the two
                    // disagreed, the cast would throw InvalidCastException.
                    var _unique_T_STRING_ = (Parser.token.T_STRING)t;
                    string stringValue = _unique_T_STRING_.item;
                    return stringValue;
                }
                case 1:
                {
                    // A decimal literal stays decimal and a T_DOUBLE stays double, so the two
                    // fractional kinds reach the grammar with their own types.
                    var _unique_T_DECIMAL_ = (Parser.token.T_DECIMAL)t;
                    decimal decimalValue = _unique_T_DECIMAL_.item;
                    return decimalValue;
                }
                case 2:
                {
                    var _unique_T_DOUBLE_ = (Parser.token.T_DOUBLE)t;
                    double doubleValue = _unique_T_DOUBLE_.item;
                    return doubleValue;
                }
                case 3:
                {
                    // For example, a T_LONG token whose item is 42L comes back as a boxed long.
                    // Code reading it must unbox it as long, since unboxing that object as int
                    // would throw.
                    var _unique_T_LONG_ = (Parser.token.T_LONG)t;
                    long longValue = _unique_T_LONG_.item;
                    return longValue;
                }
                case 4:
                {
                    var _unique_T_BOOL_ = (Parser.token.T_BOOL)t;
                    bool boolValue = _unique_T_BOOL_.item;
                    return boolValue;
                }
                case 5:
                {
                    var _unique_T_ID_ = (Parser.token.T_ID)t;
                    // Identifiers come through as their string text, in the same boxed form as
                    // T_STRING, so only the tag distinguishes a name from a string literal.
                    string identifier = _unique_T_ID_.item;
                    return identifier;
                }
                // From here on every case returns null. A null payload is the normal value for
                // keyword and punctuation tokens and does not signal a failure.
                case 6:
                {
                    return null;
                }
                case 7:
                {
                    return null;
                }
                case 8:
                {
                    return null;
                }
                case 9:
                {
                    return null;
                }
                case 10:
                {
                    return null;
                }
                case 11:
                {
                    return null;
                }
                case 12:
                {
                    return null;
                }
                case 13:
                {
                    return null;
                }
                case 14:
                {
                    return null;
                }
                case 15:
                {
                    return null;
                }
                case 16:
                {
                    return null;
                }
                case 17:
                {
                    return null;
                }
                case 18:
                {
                    return null;
                }
                case 19:
                {
                    return null;
                }
                case 20:
                {
                    return null;
                }
                case 21:
                {
                    return null;
                }
                case 22:
                {
                    return null;
                }
                case 23:
                {
                    return null;
                }
                case 24:
                {
                    return null;
                }
                case 25:
                {
                    return null;
                }
                case 26:
                {
                    return null;
                }
                case 27:
                {
                    return null;
                }
                case 28:
                {
                    return null;
                }
                case 29:
                {
                    return null;
                }
                case 30:
                {
                    return null;
                }
                case 31:
                {
                    return null;
                }
                case 32:
                {
                    return null;
                }
                case 33:
                {
                    return null;
                }
                case 34:
                {
                    return null;
                }
                case 35:
                {
                    return null;
                }
                case 36:
                {
                    return null;
                }
                case 37:
                {
                    return null;
                }
                case 38:
                {
                    return null;
                }
                case 39:
                {
                    return null;
                }
                case 40:
                {
                    return null;
                }
                case 41:
                {
                    return null;
                }
                // The default covers tag 42, T_IMPL, which likewise carries no value.
                default:
                {
                    return null;
                }
            }
        }

       /// <summary>
       /// Each getter from here down returns the array held in the StartupCode static state by
       /// reference, so every call hands out the same instance, and any change to it would affect
       /// every later parse. This array holds the goto entries, the states the parser moves to
       /// after a reduction, for each non-terminal.
       /// </summary>
       [CompilationMapping(SourceConstructFlags.Value)]
        internal static ushort[] _fsyacc_gotos
        {
            get
            {
                return StartupCode.Module.F2.UIRules.Parser.gotos;
            }
        }

        /// <summary>
        /// Start offsets that split the flat _fsyacc_gotos array into rows for the sparse goto
        /// lookup. The two arrays are only meaningful as a pair.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static ushort[] _fsyacc_sparseGotoTableRowOffsets
        {
            get
            {
                return StartupCode.Module.F2.UIRules.Parser.sparseGotoTableRowOffsets;
            }
        }

        /// <summary>
        /// Flat lists of production indexes for each parser state, recording which productions a
        /// state is part of. They are split into rows by _fsyacc_stateToProdIdxsTableRowOffsets.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static ushort[] _fsyacc_stateToProdIdxsTableElements
        {
            get
            {
                return StartupCode.Module.F2.UIRules.Parser.stateToProdIdxsTableElements;
            }
        }

        /// <summary>
        /// Offset of each state's row within _fsyacc_stateToProdIdxsTableElements. Like the other
        /// offset arrays, it must come from the same table set as the elements it indexes.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static ushort[] _fsyacc_stateToProdIdxsTableRowOffsets
        {
            get
            {
                return StartupCode.Module.F2.UIRules.Parser.stateToProdIdxsTableRowOffsets;
            }
        }

        /// <summary>
        /// Number of rows, one per parser state, in the action table. The value 182 has to agree
        /// with the rows encoded in _fsyacc_actionTableRowOffsets and _fsyacc_actionTableElements.
        /// </summary>
        internal static int _fsyacc_action_rows
        {
            [DebuggerNonUserCode]
            get
            {
                return 182;
            }
        }

        /// <summary>
        /// Flat shift, reduce, accept and error entries for all states, located through
        /// _fsyacc_actionTableRowOffsets and looked up by the terminal tags defined above.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static ushort[] _fsyacc_actionTableElements
        {
            get
            {
                return StartupCode.Module.F2.UIRules.Parser.actionTableElements;
            }
        }

        /// <summary>
        /// Offset of each state's action row within _fsyacc_actionTableElements.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static ushort[] _fsyacc_actionTableRowOffsets
        {
            get
            {
                return StartupCode.Module.F2.UIRules.Parser.actionTableRowOffsets;
            }
        }

        /// <summary>
        /// For each production, the number of symbols on its right-hand side, which is how many
        /// stack entries a reduction pops. It is indexed by the same production number as
        /// _fsyacc_reductions.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static ushort[] _fsyacc_reductionSymbolCounts
        {
            get
            {
                return StartupCode.Module.F2.UIRules.Parser.reductionSymbolCounts;
            }
        }

        /// <summary>
        /// Production-to-non-terminal numbers in table form, the same mapping that
        /// prodIdxToNonTerminal spells out as enum values.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static ushort[] _fsyacc_productionToNonTerminalTable
        {
            get
            {
                return StartupCode.Module.F2.UIRules.Parser.productionToNonTerminalTable;
            }
        }

        /// <summary>
        /// Per-state immediate actions, which let a state reduce without first reading the next
        /// token.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static ushort[] _fsyacc_immediateActions
        {
            get
            {
                return StartupCode.Module.F2.UIRules.Parser.immediateActions;
            }
        }

        /// <summary>
        /// Builds the array of semantic actions, indexed by production number. Entry i runs when
        /// production i is reduced and returns, as object, the value built for that production.
        /// Each call allocates a new array but reuses the shared Instance of every ReductionN. The
        /// order in the initializer is therefore the contract: shifting one entry would attach the
        /// wrong action to every later production.
        /// </summary>
        internal static FSharpFunc<IParseState, object>[] _fsyacc_reductions()
        {
            // Ninety-seven entries, Reduction0 through Reduction96, one for each production index
            // that prodIdxToNonTerminal accepts.
            return new FSharpFunc<IParseState, object>[] { Parser.Reduction0.Instance, Parser.Reduction1.Instance, Parser.Reduction2.Instance, Parser.Reduction3.Instance, Parser.Reduction4.Instance, Parser.Reduction5.Instance, Parser.Reduction6.Instance, Parser.Reduction7.Instance, Parser.Reduction8.Instance, Parser.Reduction9.Instance, Parser.Reduction10.Instance, Parser.Reduction11.Instance, Parser.Reduction12.Instance, Parser.Reduction13.Instance, Parser.Reduction14.Instance, Parser.Reduction15.Instance, Parser.Reduction16.Instance, Parser.Reduction17.Instance, Parser.Reduction18.Instance, Parser.Reduction19.Instance, Parser.Reduction20.Instance, Parser.Reduction21.Instance, Parser.Reduction22.Instance, Parser.Reduction23.Instance, Parser.Reduction24.Instance, Parser.Reduction25.Instance, Parser.Reduction26.Instance, Parser.Reduction27.Instance, Parser.Reduction28.Instance, Parser.Reduction29.Instance, Parser.Reduction30.Instance, Parser.Reduction31.Instance, Parser.Reduction32.Instance, Parser.Reduction33.Instance, Parser.Reduction34.Instance, Parser.Reduction35.Instance, Parser.Reduction36.Instance, Parser.Reduction37.Instance, Parser.Reduction38.Instance, Parser.Reduction39.Instance, Parser.Reduction40.Instance, Parser.Reduction41.Instance, Parser.Reduction42.Instance, Parser.Reduction43.Instance, Parser.Reduction44.Instance, Parser.Reduction45.Instance, Parser.Reduction46.Instance, Parser.Reduction47.Instance, Parser.Reduction48.Instance, Parser.Reduction49.Instance, Parser.Reduction50.Instance, Parser.Reduction51.Instance, Parser.Reduction52.Instance, Parser.Reduction53.Instance, Parser.Reduction54.Instance, Parser.Reduction55.Instance, Parser.Reduction56.Instance, Parser.Reduction57.Instance, Parser.Reduction58.Instance, Parser.Reduction59.Instance, Parser.Reduction60.Instance, Parser.Reduction61.Instance, Parser.Reduction62.Instance, Parser.Reduction63.Instance, Parser.Reduction64.Instance, Parser.Reduction65.Instance, Parser.Reduction66.Instance, Parser.Reduction67.Instance, Parser.Reduction68.Instance, Parser.Reduction69.Instance, Parser.Reduction70.Instance, Parser.Reduction71.Instance, Parser.Reduction72.Instance, Parser.Reduction73.Instance, Parser.Reduction74.Instance, Parser.Reduction75.Instance, Parser.Reduction76.Instance, Parser.Reduction77.Instance, Parser.Reduction78.Instance, Parser.Reduction79.Instance, Parser.Reduction80.Instance, Parser.Reduction81.Instance, Parser.Reduction82.Instance, Parser.Reduction83.Instance, Parser.Reduction84.Instance, Parser.Reduction85.Instance, Parser.Reduction86.Instance, Parser.Reduction87.Instance, Parser.Reduction88.Instance, Parser.Reduction89.Instance, Parser.Reduction90.Instance, Parser.Reduction91.Instance, Parser.Reduction92.Instance, Parser.Reduction93.Instance, Parser.Reduction94.Instance, Parser.Reduction95.Instance, Parser.Reduction96.Instance };
        }

        /// <summary>
        /// The Tables value that engine interprets, read from the StartupCode static state like the
        /// arrays above.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static FSharp.Text.Parsing.Tables<Parser.token> tables
        {
            get
            {
                return StartupCode.Module.F2.UIRules.Parser.tables;
            }
        }

        /// <summary>
        /// Runs the table-driven parser from the given start state. tables.Interpret calls lexer on
        /// lexbuf to obtain tokens and returns the final semantic value boxed as object. The method
        /// is generic over the LexBuffer character type, so the same tables serve whatever buffer
        /// kind the lexer works on.
        /// </summary>
        [CompilationArgumentCounts(new[] { 1, 1, 1 })]
         internal static object engine<a>(FSharpFunc<LexBuffer<a>, Parser.token> lexer, LexBuffer<a> lexbuf, int startState)
        {
            return tables.Interpret(lexer, lexbuf, startState);
        }

        /// <summary>
        /// Parses a whole script from start state 0 and unboxes the result as
        /// Script&lt;PosInfo&gt;. The value produced from that start state must be exactly that
        /// type, or UnboxGeneric throws.
        /// </summary>
        [CompilationArgumentCounts(new[] { 1, 1 })]
        public static AST.Script<PosInfo> script<cty>(FSharpFunc<LexBuffer<cty>, Parser.token> lexer, LexBuffer<cty> lexbuf)
        {
            return LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<AST.Script<PosInfo>>(engine(lexer, lexbuf, 0));
        }

        /// <summary>
        /// Parses a single expression from start state 2, the other entry point, and unboxes it to
        /// Expr&lt;PosInfo&gt;. Both entry points share the lexer and the tables and differ only in
        /// the start state. Passing the other state would produce a value of the other type, which
        /// would then fail at the unbox.
        /// </summary>
        [CompilationArgumentCounts(new[] { 1, 1 })]
        public static AST.Expr<PosInfo> standaloneExpr<cty>(FSharpFunc<LexBuffer<cty>, Parser.token> lexer, LexBuffer<cty> lexbuf)
        {
            return LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<AST.Expr<PosInfo>>(engine(lexer, lexbuf, 2));
        }

        /// <summary>
        /// Writing and then reading StartupCode's init field makes the runtime initialize that type
        /// before any Parser member runs. This way the arrays and the tables object returned by the
        /// getters above exist on first use.
        /// </summary>
        static Parser()
        {
			StartupCode.Module.F2.UIRules.Parser.init = 0;
			var _ = StartupCode.Module.F2.UIRules.Parser.init;
        }

        [CompilationMapping(SourceConstructFlags.SumType)]
        [Serializable()]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public partial class token : IEquatable<Parser.token>, IStructuralEquatable, global::System.IComparable<Parser.token>, global::System.IComparable, IStructuralComparable
        {
            /// <summary>
            /// Holds the case number of this token instance, the number the switches in this class
            /// branch on. It is hidden from the debugger's member view, while the DebuggerDisplay
            /// attribute on the class shows __DebugDisplay instead.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;
        }
    }
}
