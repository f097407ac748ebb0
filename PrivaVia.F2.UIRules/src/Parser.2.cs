/*
 * Supplies the semantic actions and token adapters that a FSharp.Text.Parsing table-driven parser
 * calls when it reduces a grammar production. Each reduction class is an FSharpFunc from
 * IParseState to a boxed value. It reads the values of the production's right-hand-side symbols
 * with GetInput, unboxes them to AST types and builds an AST.Statement, AST.Parameter, parameter
 * list or statement array annotated with PosInfo spans. The result is boxed again because the
 * parser stack holds untyped objects. Every class holds one stateless static Instance that the
 * parser shares across all parses, and the last three classes adapt token tagging, token data and
 * error reporting.
 */
namespace PrivaVia.F2.UIRules
{
  using System;
  using System.Runtime.CompilerServices;
  using Microsoft.FSharp.Collections;
  using Microsoft.FSharp.Core;
  using Microsoft.FSharp.Core.CompilerServices;
  using Microsoft.FSharp.Reflection;
  using FSharp.Text.Parsing;
  using FSharp.Text;

  public static partial class Parser
  {
    internal sealed partial class ForeachReduction : FSharpFunc<IParseState, object>
    {
      /// <summary>
      /// Reads the loop variable name from symbol 4, the collection expression from symbol 6 and
      /// the body from symbol 8. The first PosInfo joins the rule's start with the body's Extra, so
      /// the statement's end follows the body's end. The last argument is the position of symbol 4
      /// alone, so the identifier keeps its own position separate from the whole loop's.
      /// </summary>
      public override object Invoke(IParseState parseState)
      {
        string id = (string) parseState.GetInput(4);
        AST.Expr<PosInfo> expr = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<AST.Expr<PosInfo>>(parseState.GetInput(6));
        AST.Statement<PosInfo> statement = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<AST.Statement<PosInfo>>(parseState.GetInput(8));
        return Microsoft.FSharp.Core.Operators.Box(AST.Statement<PosInfo>.NewForeach(id, expr, statement, PosInfo.CombinePositions(PosInfo.ofParseStateStart(parseState), statement.Extra), PosInfo.ofParseState(parseState, 4)));
      }
      /// <summary>
      /// Holds no state, so this one shared instance serves every reduction of this production.
      /// </summary>
      internal static readonly ForeachReduction Instance = new ForeachReduction();
    }
    [Serializable]
    internal sealed class IfReduction : FSharpFunc<IParseState, object>
    {
      internal IfReduction()
      {
      }
      /// <summary>
      /// Takes the condition from symbol 3 and the branch from symbol 5. The span joins the rule's
      /// start with the branch's Extra, so a nested statement's end becomes this statement's end.
      /// </summary>
      public override object Invoke(IParseState parseState)
      {
        AST.Expr<PosInfo> expr = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<AST.Expr<PosInfo>>(parseState.GetInput(3));
        AST.Statement<PosInfo> statement = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<AST.Statement<PosInfo>>(parseState.GetInput(5));
        return Microsoft.FSharp.Core.Operators.Box(AST.Statement<PosInfo>.NewIf(expr, statement, PosInfo.CombinePositions(PosInfo.ofParseStateStart(parseState), statement.Extra)));
      }
      internal static readonly IfReduction Instance = new IfReduction();
    }
    [Serializable]
    internal sealed class IfElseReduction : FSharpFunc<IParseState, object>
    {
      internal IfElseReduction()
      {
      }
      public override object Invoke(IParseState parseState)
      {
        // Condition, then-branch and else-branch come from symbols 3, 5 and 7.
        AST.Expr<PosInfo> expr = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<AST.Expr<PosInfo>>(parseState.GetInput(3));
        AST.Statement<PosInfo> statement = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<AST.Statement<PosInfo>>(parseState.GetInput(5));
        AST.Statement<PosInfo> statement1 = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<AST.Statement<PosInfo>>(parseState.GetInput(7));
        // The span ends with the else-branch (statement1), not the then-branch, because the
        // else-branch is the last symbol of the production.
        return Microsoft.FSharp.Core.Operators.Box(AST.Statement<PosInfo>.NewIfElse(expr, statement, statement1, PosInfo.CombinePositions(PosInfo.ofParseStateStart(parseState), statement1.Extra)));
      }
      internal static readonly IfElseReduction Instance = new IfElseReduction();
    }
    [Serializable]
    internal sealed class ExprStatementReduction : FSharpFunc<IParseState, object>
    {
      internal ExprStatementReduction()
      {
      }
      /// <summary>
      /// The span starts at the expression's own Extra rather than at the rule's start, and ends at
      /// symbol 2, the symbol right after the expression.
      /// </summary>
      public override object Invoke(IParseState parseState)
      {
        AST.Expr<PosInfo> expr = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<AST.Expr<PosInfo>>(parseState.GetInput(1));
        return Microsoft.FSharp.Core.Operators.Box(AST.Statement<PosInfo>.NewExprStatement(expr, PosInfo.CombinePositions(expr.Extra, PosInfo.ofParseState(parseState, 2))));
      }
      internal static readonly ExprStatementReduction Instance = new ExprStatementReduction();
    }
    [Serializable]
    internal sealed class ReturnWithBodyReduction : FSharpFunc<IParseState, object>
    {
      internal ReturnWithBodyReduction()
      {
      }
      public override object Invoke(IParseState parseState)
      {
        // The returned expression is symbol 2, and the span runs from the rule's start to symbol
        // 3.
        AST.Expr<PosInfo> expr = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<AST.Expr<PosInfo>>(parseState.GetInput(2));
        return Microsoft.FSharp.Core.Operators.Box(AST.Statement<PosInfo>.NewReturnWithBody(expr, PosInfo.CombinePositions(PosInfo.ofParseStateStart(parseState), PosInfo.ofParseState(parseState, 3))));
      }
      internal static readonly ReturnWithBodyReduction Instance = new ReturnWithBodyReduction();
    }
    [Serializable]
    internal sealed class ReturnWithoutBodyReduction : FSharpFunc<IParseState, object>
    {
      internal ReturnWithoutBodyReduction()
      {
      }
      /// <summary>
      /// Reads no inputs because the production carries no expression; only positions from the
      /// rule's start to symbol 2 are used.
      /// </summary>
      public override object Invoke(IParseState parseState)
      {
        return Microsoft.FSharp.Core.Operators.Box(AST.Statement<PosInfo>.NewReturnWithoutBody(PosInfo.CombinePositions(PosInfo.ofParseStateStart(parseState), PosInfo.ofParseState(parseState, 2))));
      }
      internal static readonly ReturnWithoutBodyReduction Instance = new ReturnWithoutBodyReduction();
    }
    [Serializable]
    internal sealed class StatementPassThrough1 : FSharpFunc<IParseState, object>
    {
      internal StatementPassThrough1()
      {
      }
      /// <summary>
      /// Forwards the statement at symbol 1 unchanged. The typed unbox makes a value of another
      /// type fail here instead of further up the tree.
      /// </summary>
      public override object Invoke(IParseState parseState)
      {
        AST.Statement<PosInfo> statement = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<AST.Statement<PosInfo>>(parseState.GetInput(1));
        return Microsoft.FSharp.Core.Operators.Box(statement);
      }
      internal static readonly StatementPassThrough1 Instance = new StatementPassThrough1();
    }
    [Serializable]
    internal sealed class StatementPassThrough2 : FSharpFunc<IParseState, object>
    {
      internal StatementPassThrough2()
      {
      }
      /// <summary>
      /// Same body as StatementPassThrough1: it unboxes and reboxes symbol 1. Each of these nine
      /// classes is separate, so a change to one does not carry over to the others.
      /// </summary>
      public override object Invoke(IParseState parseState)
      {
        AST.Statement<PosInfo> statement = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<AST.Statement<PosInfo>>(parseState.GetInput(1));
        return Microsoft.FSharp.Core.Operators.Box(statement);
      }
      internal static readonly StatementPassThrough2 Instance = new StatementPassThrough2();
    }
    [Serializable]
    internal sealed class StatementPassThrough3 : FSharpFunc<IParseState, object>
    {
      internal StatementPassThrough3()
      {
      }
      public override object Invoke(IParseState parseState)
      {
        AST.Statement<PosInfo> statement = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<AST.Statement<PosInfo>>(parseState.GetInput(1));
        return Microsoft.FSharp.Core.Operators.Box(statement);
      }
      internal static readonly StatementPassThrough3 Instance = new StatementPassThrough3();
    }
    [Serializable]
    internal sealed class StatementPassThrough4 : FSharpFunc<IParseState, object>
    {
      internal StatementPassThrough4()
      {
      }
      public override object Invoke(IParseState parseState)
      {
        AST.Statement<PosInfo> statement = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<AST.Statement<PosInfo>>(parseState.GetInput(1));
        return Microsoft.FSharp.Core.Operators.Box(statement);
      }
      internal static readonly StatementPassThrough4 Instance = new StatementPassThrough4();
    }
    [Serializable]
    internal sealed class StatementPassThrough5 : FSharpFunc<IParseState, object>
    {
      internal StatementPassThrough5()
      {
      }
      public override object Invoke(IParseState parseState)
      {
        AST.Statement<PosInfo> statement = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<AST.Statement<PosInfo>>(parseState.GetInput(1));
        return Microsoft.FSharp.Core.Operators.Box(statement);
      }
      internal static readonly StatementPassThrough5 Instance = new StatementPassThrough5();
    }
    [Serializable]
    internal sealed class StatementPassThrough6 : FSharpFunc<IParseState, object>
    {
      internal StatementPassThrough6()
      {
      }
      public override object Invoke(IParseState parseState)
      {
        AST.Statement<PosInfo> statement = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<AST.Statement<PosInfo>>(parseState.GetInput(1));
        return Microsoft.FSharp.Core.Operators.Box(statement);
      }
      internal static readonly StatementPassThrough6 Instance = new StatementPassThrough6();
    }
    [Serializable]
    internal sealed class StatementPassThrough7 : FSharpFunc<IParseState, object>
    {
      internal StatementPassThrough7()
      {
      }
      public override object Invoke(IParseState parseState)
      {
        AST.Statement<PosInfo> statement = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<AST.Statement<PosInfo>>(parseState.GetInput(1));
        return Microsoft.FSharp.Core.Operators.Box(statement);
      }
      internal static readonly StatementPassThrough7 Instance = new StatementPassThrough7();
    }
    [Serializable]
    internal sealed class StatementPassThrough8 : FSharpFunc<IParseState, object>
    {
      internal StatementPassThrough8()
      {
      }
      public override object Invoke(IParseState parseState)
      {
        AST.Statement<PosInfo> statement = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<AST.Statement<PosInfo>>(parseState.GetInput(1));
        return Microsoft.FSharp.Core.Operators.Box(statement);
      }
      internal static readonly StatementPassThrough8 Instance = new StatementPassThrough8();
    }
    [Serializable]
    internal sealed class StatementPassThrough9 : FSharpFunc<IParseState, object>
    {
      internal StatementPassThrough9()
      {
      }
      public override object Invoke(IParseState parseState)
      {
        AST.Statement<PosInfo> statement = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<AST.Statement<PosInfo>>(parseState.GetInput(1));
        return Microsoft.FSharp.Core.Operators.Box(statement);
      }
      internal static readonly StatementPassThrough9 Instance = new StatementPassThrough9();
    }
    [Serializable]
    internal sealed class ParameterReduction : FSharpFunc<IParseState, object>
    {
      internal ParameterReduction()
      {
      }
      /// <summary>
      /// Symbol 1 is the name and symbol 2 the type name. The position recorded is only that of
      /// symbol 2, not a span over both.
      /// </summary>
      public override object Invoke(IParseState parseState)
      {
        string name = (string) parseState.GetInput(1);
        string typeName = (string) parseState.GetInput(2);
        return Microsoft.FSharp.Core.Operators.Box(AST.Parameter<PosInfo>.NewParameter(name, typeName, PosInfo.ofParseState(parseState, 2)));
      }
      internal static readonly ParameterReduction Instance = new ParameterReduction();
    }
    [Serializable]
    internal sealed class ParameterListConsReduction : FSharpFunc<IParseState, object>
    {
      internal ParameterListConsReduction()
      {
      }
      /// <summary>
      /// Item is symbol 1 and the already-built tail is symbol 3, so the list is right-recursive.
      /// Prepending keeps source order: for parameters a then b, the tail is [b] and Cons gives [a;
      /// b].
      /// </summary>
      public override object Invoke(IParseState parseState)
      {
        AST.Parameter<PosInfo> item = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<AST.Parameter<PosInfo>>(parseState.GetInput(1));
        FSharpList<AST.Parameter<PosInfo>> tail = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<FSharpList<AST.Parameter<PosInfo>>>(parseState.GetInput(3));
        return Microsoft.FSharp.Core.Operators.Box(FSharpList<AST.Parameter<PosInfo>>.Cons(item, tail));
      }
      internal static readonly ParameterListConsReduction Instance = new ParameterListConsReduction();
    }
    [Serializable]
    internal sealed class ParameterListSingleReduction : FSharpFunc<IParseState, object>
    {
      internal ParameterListSingleReduction()
      {
      }
      /// <summary>
      /// Ends the right-recursive chain with a one-element list, so the list is never empty on this
      /// path.
      /// </summary>
      public override object Invoke(IParseState parseState)
      {
        AST.Parameter<PosInfo> item = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<AST.Parameter<PosInfo>>(parseState.GetInput(1));
        return Microsoft.FSharp.Core.Operators.Box(FSharpList<AST.Parameter<PosInfo>>.Cons(item, FSharpList<AST.Parameter<PosInfo>>.Empty));
      }
      internal static readonly ParameterListSingleReduction Instance = new ParameterListSingleReduction();
    }
    [Serializable]
    internal sealed class ParameterListReduction : FSharpFunc<IParseState, object>
    {
      internal ParameterListReduction()
      {
      }
      /// <summary>
      /// Passes the list at symbol 1 through unchanged. Both the non-empty path and
      /// EmptyParameterListReduction yield the same list type.
      /// </summary>
      public override object Invoke(IParseState parseState)
      {
        FSharpList<AST.Parameter<PosInfo>> pars = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<FSharpList<AST.Parameter<PosInfo>>>(parseState.GetInput(1));
        return Microsoft.FSharp.Core.Operators.Box(pars);
      }
      internal static readonly ParameterListReduction Instance = new ParameterListReduction();
    }
    [Serializable]
    internal sealed class EmptyParameterListReduction : FSharpFunc<IParseState, object>
    {
      internal EmptyParameterListReduction()
      {
      }
      /// <summary>
      /// Reads no inputs and yields FSharpList.Empty, so FunctionReduction always receives a list,
      /// never null, when there are no parameters.
      /// </summary>
      public override object Invoke(IParseState parseState)
      {
        return Microsoft.FSharp.Core.Operators.Box(FSharpList<AST.Parameter<PosInfo>>.Empty);
      }
      internal static readonly EmptyParameterListReduction Instance = new EmptyParameterListReduction();
    }
    [Serializable]
    internal sealed class FunctionBodyReduction : FSharpFunc<IParseState, object>
    {
      internal FunctionBodyReduction()
      {
      }
      public override object Invoke(IParseState parseState)
      {
        // Symbol 2 is an array of statements, read with a plain cast rather than UnboxGeneric.
        // Arrays are reference types, so the object on the stack is returned as is.
        AST.Statement<PosInfo>[] stmts = (AST.Statement<PosInfo>[]) parseState.GetInput(2);
        return Microsoft.FSharp.Core.Operators.Box(stmts);
      }
      internal static readonly FunctionBodyReduction Instance = new FunctionBodyReduction();
    }
    [Serializable]
    internal sealed class FunctionReduction : FSharpFunc<IParseState, object>
    {
      internal FunctionReduction()
      {
      }
      /// <summary>
      /// Name, return type, parameter list and body come from symbols 1, 2, 4 and 6. The parameter
      /// list is converted to an array in the same order, so [a; b] becomes [| a; b |].
      /// </summary>
      public override object Invoke(IParseState parseState)
      {
        string name = (string) parseState.GetInput(1);
        string returnType = (string) parseState.GetInput(2);
        FSharpList<AST.Parameter<PosInfo>> plist = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<FSharpList<AST.Parameter<PosInfo>>>(parseState.GetInput(4));
        AST.Statement<PosInfo>[] stmts = (AST.Statement<PosInfo>[]) parseState.GetInput(6);
        // The first position spans from the rule's start to the body at symbol 6. The trailing
        // position is that of symbol 2, the return type, alone.
        return Microsoft.FSharp.Core.Operators.Box(AST.Statement<PosInfo>.NewFunction(name, returnType, ArrayModule.OfList<AST.Parameter<PosInfo>>(plist), stmts, PosInfo.CombinePositions(PosInfo.ofParseStateStart(parseState), PosInfo.ofParseState(parseState, 6)), PosInfo.ofParseState(parseState, 2)));
      }
      internal static readonly FunctionReduction Instance = new FunctionReduction();
    }
    [Serializable]
    internal sealed class TagOfTokenFunc : FSharpFunc<token, int>
    {
      internal TagOfTokenFunc()
      {
      }
      /// <summary>
      /// Wraps tagOfToken as an FSharpFunc object, so it can be passed where the parser expects a
      /// function value giving a token's integer tag.
      /// </summary>
      public override int Invoke(token t)
      {
        return tagOfToken(t);
      }
      internal static readonly TagOfTokenFunc Instance = new TagOfTokenFunc();
    }
    [Serializable]
    internal sealed class DataOfTokenFunc : FSharpFunc<token, object>
    {
      internal DataOfTokenFunc()
      {
      }
      /// <summary>
      /// Wraps _fsyacc_dataOfToken in the same way, returning the boxed value a token carries.
      /// </summary>
      public override object Invoke(token t)
      {
        return _fsyacc_dataOfToken(t);
      }
      internal static readonly DataOfTokenFunc Instance = new DataOfTokenFunc();
    }
    [Serializable]
    internal sealed class ParseErrorFunc : FSharpFunc<ParseErrorContext<token>, Unit>
    {
      internal ParseErrorFunc()
      {
      }
      /// <summary>
      /// Runs when the parser hits a syntax error. It first asks ParserErrorHandling for a rich
      /// handler that takes the full error context.
      /// </summary>
      public override Unit Invoke(ParseErrorContext<token> ctxt)
      {
        FSharpOption<FSharpFunc<ParseErrorContext<token>, Unit>> secondPhase = ParserErrorHandling.parse_error_rich<token, Unit>();
        // An F# option's None is represented as null, so this reference check is the test for "no
        // rich handler installed". In that case only the context's message reaches parse_error.
        if (object.ReferenceEquals(secondPhase, null))
        {
          return ParserErrorHandling.parse_error<Unit>(ctxt.Message);
        }
        else
        {
          // When a rich handler is present, it receives the whole ParseErrorContext rather than
          // just the message, and its result is returned.
          FSharpOption<FSharpFunc<ParseErrorContext<token>, Unit>> handlerOption = secondPhase;
          FSharpFunc<ParseErrorContext<token>, Unit> handler = handlerOption.Value;
          return handler.Invoke(ctxt);
        }
      }
      /// <summary>
      /// Stateless, so one shared instance is used for every parse error.
      /// </summary>
      internal static readonly ParseErrorFunc Instance = new ParseErrorFunc();
    }
  }
}
