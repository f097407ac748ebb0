using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Collections;
using PrivaVia.F2.UIRules;
using PrivaVia.F2.UIRules.AST;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Functional;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Product.F2.Common.TaskManagement;

/// <summary>
/// Reads the expressions of task guides and their fields: the identifiers an expression uses, and
/// whether it has the type its place expects in a given identifier environment.
/// </summary>
public class VarUtil
{
    private readonly Func<string, Expr<PosInfo>> Parser;

    private VarUtil(Func<string, Expr<PosInfo>> parser)
    {
        Parser = parser;
    }

    /// <summary>
    /// Parses each expression anew.
    /// </summary>
    public static VarUtil StandardVarUtil()
    {
        return new VarUtil(ExpressionParser.Parse);
    }

    /// <summary>
    /// Parses each expression text once per instance; a guide keeps one for all its checks.
    /// </summary>
    public static VarUtil CachingVarUtil()
    {
        return new VarUtil(new MemoizedFunction<string, Expr<PosInfo>>(ExpressionParser.Parse).Apply);
    }

    /// <summary>
    /// The names an expression starts from, such as "a" in a.b.c. A parse error throws
    /// ApplicationException.
    /// </summary>
    public IEnumerable<string> FindBaseIdentifiers(string expr)
    {
        return Parser(expr).ExtractBaseIdentifiers().Distinct();
    }

    /// <summary>
    /// Adds every identifier the expression uses: plain names as Direct references, a member of a
    /// case reference field (one of caseReferences) as an Indirect reference, a member of "Forms"
    /// or "F2Case" with that prefix, and a member of a lambda parameter over a list as a
    /// LambdaIdentifierReference with the list as parent. Lambda parameters themselves are left out.
    /// An empty expression adds nothing; a parse error throws ApplicationException.
    /// </summary>
    public void GetIdentifiersFromExpression(string expr, HashSet<IdentifierReference> identifiers, BinaryStackHashSet<string> caseReferences)
    {
        if (string.IsNullOrWhiteSpace(expr)) return;
        Collect(Parser(expr), new Dictionary<string, IdentifierReference>(), identifiers, caseReferences);
    }

    private static void Collect(Expr<PosInfo> e, Dictionary<string, IdentifierReference> lambdaParameters,
        HashSet<IdentifierReference> identifiers, BinaryStackHashSet<string> caseReferences)
    {
        void Walk(Expr<PosInfo> child) => Collect(child, lambdaParameters, identifiers, caseReferences);

        switch (e)
        {
            case Expr<PosInfo>.Identifier id:
                if (!lambdaParameters.ContainsKey(id.name))
                    identifiers.Add(new IdentifierReference(id.name));
                break;
            case Expr<PosInfo>.MemberAccess m when m.expr is Expr<PosInfo>.Identifier owner:
                if (lambdaParameters.TryGetValue(owner.name, out var list))
                {
                    if (list != null)
                        identifiers.Add(new LambdaIdentifierReference(m.memberName, InfoFieldDefinition.ReferenceType.Direct, list));
                }
                else if (owner.name == TaskGuideConstants.FormNamespace || owner.name == TaskGuideConstants.CaseNamespace)
                    identifiers.Add(new IdentifierReference(owner.name, m.memberName, InfoFieldDefinition.ReferenceType.Direct));
                else
                {
                    identifiers.Add(new IdentifierReference(owner.name));
                    if (caseReferences != null && caseReferences.Contains(owner.name))
                        identifiers.Add(new IdentifierReference(m.memberName, InfoFieldDefinition.ReferenceType.Indirect));
                }
                break;
            case Expr<PosInfo>.MemberAccess m:
                Walk(m.expr);
                break;
            case Expr<PosInfo>.Invocation i:
                // In list.Any(r => r.Field) the lambda's parameter stands for the records of list.
                var source = (i.expr as Expr<PosInfo>.MemberAccess)?.expr as Expr<PosInfo>.Identifier;
                var parent = source != null && !lambdaParameters.ContainsKey(source.name) ? new IdentifierReference(source.name) : null;
                Walk(i.expr);
                foreach (var p in i.parameters)
                {
                    if (p is Expr<PosInfo>.Lambda l)
                        Collect(l.expr, WithParameters(lambdaParameters, l.parameters, parent), identifiers, caseReferences);
                    else
                        Walk(p);
                }
                break;
            case Expr<PosInfo>.Lambda l:
                Collect(l.expr, WithParameters(lambdaParameters, l.parameters, null), identifiers, caseReferences);
                break;
            case Expr<PosInfo>.Unary u:
                Walk(u.expr);
                break;
            case Expr<PosInfo>.Binary b:
                Walk(b.leftExpr);
                Walk(b.rightExpr);
                break;
            case Expr<PosInfo>.Indexer x:
                Walk(x.expr);
                x.parameters.ToList().ForEach(Walk);
                break;
            case Expr<PosInfo>.IfThenElse c:
                Walk(c.condExpr);
                Walk(c.trueExpr);
                Walk(c.falseExpr);
                break;
            case Expr<PosInfo>.ObjectInitializer o:
                o.assignments.ToList().ForEach(a => Walk(a.Item2));
                break;
        }
    }

    private static Dictionary<string, IdentifierReference> WithParameters(Dictionary<string, IdentifierReference> outer, IEnumerable<string> parameters, IdentifierReference list)
    {
        var result = new Dictionary<string, IdentifierReference>(outer);
        foreach (var p in parameters) result[p] = list;
        return result;
    }

    /// <summary>
    /// Checks that the expression is a condition. Throws EvaluationException when it is not, or
    /// when it uses an unknown name.
    /// </summary>
    public void IsBooleanCondition(string expr, IIdentifierResolver environment, IReferenceTypeRepository referenceTypes, string parentRecordType)
    {
        TypeCheckerUtility.VerifyExpressionType(ExpressionType.BoolType, expr, InRecordScope(environment, parentRecordType),
            TaskGuideExpressionConversion.TaskGuideExpressionConverterSettings, null, referenceTypes: referenceTypes);
    }

    /// <summary>
    /// Checks that the expression has the named type (a built-in type or one the environment
    /// declares), inside the record type when one is given. Throws EvaluationException otherwise;
    /// the file name, when given, goes into the message.
    /// </summary>
    public Expr VerifyExpressionType(string type, string expr, IIdentifierResolver environment, IReferenceTypeRepository referenceTypes, string parentRecordType, string fileName = null)
    {
        var scope = InRecordScope(environment, parentRecordType);
        return TypeCheckerUtility.VerifyExpressionType(ParseTypeName(type, scope), expr, scope,
            TaskGuideExpressionConversion.TaskGuideExpressionConverterSettings, fileName, referenceTypes: referenceTypes);
    }

    /// <summary>
    /// The name of the type the expression has, for an anonymous variable declared without one.
    /// </summary>
    public string InferExpressionType(string expr, IIdentifierResolver environment, string parentRecordType)
    {
        return ExpressionParser.ParseAndConvert(expr, TaskGuideExpressionConversion.TaskGuideExpressionConverterSettings,
            InRecordScope(environment, parentRecordType)).Info.Type.TypeName();
    }

    /// <summary>
    /// A scope in which the members of the record type are known, with "Parent" as the list of such
    /// records; the environment itself when no record type is given.
    /// </summary>
    public static IIdentifierResolver InRecordScope(IIdentifierResolver environment, string recordType)
    {
        if (recordType == null) return environment;
        var record = environment.GetRecordType(recordType);
        var scope = environment.CreateNewScope();
        scope.PromoteList(new Property("Parent", new ListType(record.Name + "_List", record), false));
        return scope;
    }

    public static ExpressionType ParseTypeName(string type, IIdentifierResolver environment)
    {
        if (environment is IIdentifierDeclarator declarator)
            return declarator.ParseTypeName(type, "the expected type");
        if (IdentifierDeclarations.TryParseBuiltinTypeName(type, out var builtin))
            return builtin;
        return environment.GetType(type) ?? throw new EvaluationException($"Unknown type '{type}'");
    }
}
