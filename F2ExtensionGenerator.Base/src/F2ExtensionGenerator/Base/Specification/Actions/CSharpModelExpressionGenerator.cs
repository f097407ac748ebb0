/*
 * Turns a typed expression tree into C# source text by acting as the reduce visitor. The tree's
 * Reduce calls one method per node kind and hands it the already generated child Results, each
 * holding code and type, and the method wraps them into a larger string. Integer, double, decimal,
 * date, time span and string operands of operators, conversions and method arguments are wrapped
 * in DefaultValues.Coerce calls. Identifiers go through the overridable GetCSharpName and
 * GetPropertyName hooks. A non-null RecordType switches document lookups and model-level names to
 * "__Model" addressing and enables extra conversions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PrivaVia.F2.UIRules.AST;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.StringUtility;

using Expr = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr;

using Constant = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Constant;
using ConvertTo = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.ConvertTo;
using Identifier = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Identifier;
using Invocation = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Invocation;
using Indexer = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Indexer;
using Lambda = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Lambda;
using UnboundLambda = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.UnboundLambda;
using MemberAccess = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.MemberAccess;
using Unary = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Unary;
using UnaryOperator = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Unary.UnaryOperator;
using Binary = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Binary;
using BinaryOperator = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Binary.BinaryOperator;
using IfThenElse = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.IfThenElse;
using ObjectInitializer = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.ObjectInitializer;
using ConstantValue = PrivaVia.F2.UIRules.Utility.ExpressionConversion.ConstantValue;

using ExpressionType = PrivaVia.F2.UIRules.Utility.Types.ExpressionType;
using BaseType = PrivaVia.F2.UIRules.Utility.Types.ExpressionType.TypeId;
using RecordType = F2ExtensionGenerator.Base.Specification.Types.RecordType;

namespace F2ExtensionGenerator.Base.Specification.Actions
{
    internal class CSharpModelExpressionGenerator : IExpressionReduce<CSharpModelExpressionGenerator.Result>
    {
        /// <summary>
        /// Holds a generated C# fragment with its expression type. Code has a public setter because
        /// Invocation rewrites the receiver's code in place.
        /// </summary>
        public class Result
        {
            public string Code { get; set; }
            public ExpressionType Type { get; protected set; }

            public Result(string code, ExpressionType type)
            {
                Code = code;
                Type = type;
            }
        }

        protected IExtensionIdentifierInfo IdentifierInfo { get; set; }
        protected RecordType RecordType { get; set; }
        protected bool IsInRecord { get { return (RecordType != null); } }
        protected string ModelClassName { get; set; }

        /// <summary>
        /// Returns false, so IfThenElse reads both branch values as already generated code.
        /// </summary>
        public bool LazyEvaluateBranches { get { return false; } }

        public CSharpModelExpressionGenerator(IExtensionIdentifierInfo identifierInfo, RecordType recordType = null, string modelClassName = null)
        {
            IdentifierInfo = identifierInfo;
            RecordType = recordType;
            ModelClassName = modelClassName;
        }

        /// <summary>
        /// Only ParserExceptions are rewrapped, with the printed expression prepended, e.g. "In a +
        /// b: &lt;inner message&gt;". Other exception types pass through unchanged.
        /// </summary>
        public string GenerateCode(Expr expr)
        {
            try
            {
                return expr.Reduce(this).Code;
            }
            catch (ParserException ex)
            {
                throw new ParserException("In " + expr.Print() + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Literals carry C# suffixes so the generated code keeps the type. For example, long 5
        /// becomes "5L" and decimal 1.5 becomes "1.5m". Invariant culture keeps the dot separator
        /// whatever the generator machine's locale is.
        /// </summary>
        public virtual Result Constant(Constant c)
        {
            switch (c.Item)
            {
                // bool.ToString gives "True" or "False", so it is lowered to the C# keywords.
                case ConstantValue.Bool b:
                    return new Result(b.Value.ToString().ToLower(), ExpressionType.BoolType);
                case ConstantValue.String s:
                    return new Result($"\"{PrivaVia.StringUtility.Utility.EscapeForCSharpString(s.Value)}\"", ExpressionType.StringType);
                case ConstantValue.Long l:
                    return new Result($"{l.Value}L", ExpressionType.IntegerType);
                case ConstantValue.Decimal d:
                    return new Result($"{d.Value.ToString(CultureInfo.InvariantCulture)}m", ExpressionType.DecimalType);
                case ConstantValue.Double d:
                    return new Result($"{d.Value.ToString(CultureInfo.InvariantCulture)}d", ExpressionType.DoubleType);
                default:
                    throw new InvalidOperationException(string.Format("Unexpected constant '{0}'", c));
            }
        }

        /// <summary>
        /// The order of the checks matters. A lambda parameter is emitted by its raw name before
        /// any other rule, so it must match the names Lambda writes into the parameter list.
        /// </summary>
        public virtual Result Identifier(Identifier id)
        {
            if (id.Info.Identifier is LambdaParameter)
            {
                return new Result(id.Item, new ExpressionType(id.Info.Type.BaseType));
            }
            else if (id.Info.Type.BaseType == BaseType.EnumerationType)
            {
                // ModelClassName may be null (base default) or "" (layout default), and
                // IsNullOrEmpty treats both as unqualified. With "Model", identifier Color becomes
                // "Model.Color".
                var enumTypeName = ((string.IsNullOrEmpty(ModelClassName) ? "" : ModelClassName + ".")) + id.Item;
                return new Result(enumTypeName, id.Info.Type);
            }
            else if (id.Info.Identifier is Property)
            {
                var name = GetCSharpName(id.Item, id.Info.Type);
                return new Result(name, id.Info.Type);
            }
            else if (id.Info.Identifier is Variable)
            {
                var name = GetCSharpName(id.Item, id.Info.Type);
                return new Result(name, id.Info.Type);
            }
            else if (id.Info.Identifier is PrivaVia.F2.UIRules.Utility.IdentifierType)
            {
                var idType = (PrivaVia.F2.UIRules.Utility.IdentifierType)id.Info.Identifier;
                // Only list types are supported, and the item type must be a record type for the
                // cast to succeed. A record named Order yields "Order__Record".
                if (idType.Type is ListType)
                {
                    var recordType = (PrivaVia.F2.UIRules.Utility.Types.RecordType)((ListType)idType.Type).ItemType;
                    var recordTypeName = $"{recordType.Name}__Record";
                    return new Result(recordTypeName, id.Info.Type);
                }
                else
                {
                    throw new ParserException("The type '" + id.Item + "' could not be code generated.");
                }
            }
            else
                throw new ParserException("The identifier '" + id.Item + "' was not a known identifier.");
        }

        public virtual Result ConvertTo(ConvertTo c, Result operand)
        {
            var resultType = c.Info.Type;
            string code;
            // The operand is coerced by the source type of the converted node, before any wrapping
            // below.
            code = GetDefaultValueCode(operand.Code, c.Item1.Info.Type);
            if (resultType != operand.Type)
            {
                // A conversion from enumeration to string falls back to "" when
                // CSharpExpressionsUtility.ToString yields null.
                if (resultType.BaseType == BaseType.String && operand.Type.BaseType == BaseType.Enumeration)
                {
                    code = $"(CSharpExpressionsUtility.ToString({code}) ?? \"\")";
                }
                    
                // The target-specific wrappers below apply only in record context. Outside a
                // record, only the enumeration-to-string rewrite above changes the code.
                if (IsInRecord)
                {
                    switch (c.Info.Type.BaseType)
                    {
                        case BaseType.PhoneNumber:
                            code = "new PhoneNumber(" + code + ", CommonAppSettings.DefaultPhoneCountryCode)";
                            break;
                        case BaseType.EMail:
                            code = "new EMail(" + code + ")";
                            break;
                        case BaseType.Enumeration:
                            // The operand is evaluated during generation with empty variable,
                            // method and class repositories, and the result replaces the code
                            // built so far. For example, value Red with enumeration Color gives
                            // "@Color.@Red", where the @ marks keep keyword-like names valid.
                            var enumName = c.Item1.Evaluate(new Dictionary<string, object>(), new MethodRepository(), new ClassTypeRepository());
                            code = $"@{(c.Info.Type as EnumerationType).Name}.@{enumName}";
                            break;
                        case BaseType.Set:
                            var enumValue = c.Item1.Evaluate(new Dictionary<string, object>(), new MethodRepository(), new ClassTypeRepository());
                            // A comma list such as "Red, Blue" becomes "new ColorSet() { Red =
                            // true, Blue = true }", with each name trimmed of surrounding spaces.
                            var enumValues = enumValue.ToString().Split(',').Select(e => e.Trim());
                            var setInitialization = new List<string>();
                            foreach (var v in enumValues)
                                setInitialization.Add(v + " = true");
                            code = $"new {(c.Info.Type as SetType).Enumeration.Name}Set() {{ {string.Join(", ", setInitialization)} }}";
                            break;
                    }
                }
            }
            return new Result(code, c.Info.Type);
        }

        public virtual Result Unary(Unary u, Result operand)
        {
            // The operand is coerced by the type of the operand node. The result is then
            // parenthesized, e.g. "-(DefaultValues.CoerceInt(x))", so the operator applies to the
            // whole inner expression.
            var op = GetDefaultValueCode(operand.Code, u.Item2.Info.Type);
            string operatorString;
            if (u.Item1 == UnaryOperator.Not)
                operatorString = "!";
            else if (u.Item1 == UnaryOperator.UPlus)
                operatorString = "+";
            else if (u.Item1 == UnaryOperator.UMinus)
                operatorString = "-";
            else
                throw new InvalidOperationException(string.Format("Unexpected unary operator ({0})", u.Item1));
            return new Result(operatorString + "(" + op + ")", u.Info.Type);
        }

        public virtual Result Binary(Binary b, Result left, Result right)
        {
            // Each side is coerced by its own Result type, so mixed operand types get different
            // wrappers.
            var op1 = GetDefaultValueCode(left.Code, left.Type);
            var op2 = GetDefaultValueCode(right.Code, right.Type);

            string operatorString;
            if (b.Item2 == BinaryOperator.And)
                operatorString = "&&";
            else if (b.Item2 == BinaryOperator.Or)
                operatorString = "||";
            else if (b.Item2 == BinaryOperator.Equal)
                operatorString = "==";
            else if (b.Item2 == BinaryOperator.NotEqual)
                operatorString = "!=";
            else if (b.Item2 == BinaryOperator.Greater)
                operatorString = ">";
            else if (b.Item2 == BinaryOperator.GreaterOrEqual)
                operatorString = ">=";
            else if (b.Item2 == BinaryOperator.Less)
                operatorString = "<";
            else if (b.Item2 == BinaryOperator.LessOrEqual)
                operatorString = "<=";
            else if (b.Item2 == BinaryOperator.Plus)
                operatorString = "+";
            else if (b.Item2 == BinaryOperator.Minus)
                operatorString = "-";
            else if (b.Item2 == BinaryOperator.Mult)
                operatorString = "*";
            else if (b.Item2 == BinaryOperator.Div)
                operatorString = "/";
            else
                throw new InvalidOperationException(string.Format("Unexpected binary operator '{0}'", b.Item2));
            // The outer parentheses keep nesting correct without precedence analysis. For an
            // integer identifier a plus an integer constant, this gives
            // "(DefaultValues.CoerceInt(a) + DefaultValues.CoerceInt(1L))".
            return new Result("(" + op1 + " " + operatorString + " " + op2 + ")", b.Info.Type);
        }

        public Result MemberAccess(MemberAccess m, Result left)
        {
            var methodType = m.Info.Type as MethodType;
            if (methodType != null)
            {
                // The receiver code is passed through unchanged and tagged with the method type.
                // Invocation then uses that code as the target of the call.
                return new Result(left.Code, m.Info.Type); // For methods, must note that parent.Method() == parent.Method
            }
            else if (m.Info.Type is DocumentType)
            {
                // The document is looked up by member name, scoped by the left side's
                // Record__Guid. Inside a record, the collection is reached through __Model.
                var valueCode = (IsInRecord ? "CSharpExpressionsUtility.GetDocumentMeta(__Model.Documents, \"" + m.Item2 + "\", " + left.Code + ".Record__Guid)" :
                                              "CSharpExpressionsUtility.GetDocumentMeta(Documents, \"" + m.Item2 + "\", " + left.Code + ".Record__Guid)");
                return new Result(valueCode, m.Info.Type);
            }
            else
            {
                string code = "";
                if (left.Type is PrivaVia.F2.UIRules.Utility.Types.RecordType)
                {
                    // Check for null
                    var expressionType = $"ExpressionType.{m.Info.Type.BaseType}Type";
                    // For record-typed receivers, access goes through GetMemberIfNotNull with a
                    // lambda and the member's type name. For example, a String member Name gives
                    // "ExpressionType.StringType" and "x => x.Name".
                    code = $"(CSharpExpressionsUtility.GetMemberIfNotNull({left.Code}, x => x.{m.Item2}, {expressionType}))";
                }
                else
                    code = left.Code + "." + m.Item2;

                return new Result(code, m.Info.Type);
            }
        }

        public Result Invocation(Invocation inv, Result reference, IReadOnlyList<Result> parameters)
        {
            // Check that reference is actually a method reference
            var methodReference = reference.Type as MethodType;
            if (methodReference != null)
            {
                var methodId = methodReference.Method.Name;
                // Methods on class types are looked up as "ClassName.Method", and other methods by
                // their bare name.
                if (methodReference.ThisType is ClassType)
                    methodId = ((ClassType)(methodReference.ThisType)).ClassTypeDefinition.Name + "." + methodId;

                // Arguments are coerced by their own types before being handed to the method
                // generator.
                var translatedParameters = parameters.Select(p => GetDefaultValueCode(p.Code, p.Type)).ToArray();
                IMethodGenerator methodGenerator;
                if (MethodCodeGenerator.MethodDefinitions.TryGetValue(methodId, out methodGenerator))
                {
                    // This overwrites Code on the Result that was passed in. The receiver is
                    // coerced using the this type taken from the callee node of the invocation.
                    if (methodReference.Method.SetDefaultValue)
                        reference.Code = GetDefaultValueCode(reference.Code, ((MethodType)(inv.Item1.Info.Type)).ThisType);
                    var methodCode = methodGenerator.GetCSharpModelCode(reference.Code, methodReference.ThisType, translatedParameters, IsInRecord);
                    // A generator returns null when it cannot produce code for this receiver type.
                    // That case is reported as not implemented.
                    if (methodCode == null)
                        throw new NotImplementedException(string.Format("Method '{0}' cannot be invoked on '{1}' of type {2}.", methodReference.Method.Name, reference, methodReference.ThisType));

                    return new Result(methodCode, inv.Info.Type);
                }
                else
                    throw new NotImplementedException("Method '" + methodId + "' is not implemented.");
            }
            else
                throw new InvalidOperationException("Cannot invoke " + inv.Print() + ".");
        }

        public Result Indexer(Indexer i, Result reference, IReadOnlyList<Result> parameters)
        {
            // Only the first index argument is used, and First throws if there is none. The
            // printed indexer expression is escaped into a string literal and passed as the third
            // argument.
            var code = "CSharpExpressionsUtility.GetElementOrNull(" + reference.Code + ", " + parameters.First().Code + ", \"" + PrivaVia.StringUtility.Utility.EscapeForCSharpString(i.Print()) + "\")";
            return new Result(code, i.Info.Type);
        }

        public Result Lambda(Lambda l, IReadOnlyList<Lambda.LambdaParameter> parameters, Expr expr)
        {
            // The body is reduced directly rather than through GenerateCode, so parser errors
            // inside it get no extra "In ..." prefix at this level.
            var lambdaExpression = expr.Reduce(this).Code;
            var arguments = string.Join(", ", parameters.Select(r => r.Name));
            // Parameter names are emitted verbatim, e.g. "(x, y) => (body)", matching how
            // Identifier emits lambda parameters.
            var code = "(" + arguments + ") => (" + lambdaExpression + ")";
            return new Result(code, l.Info.Type);
        }

        public Result UnboundLambda(UnboundLambda l, IReadOnlyList<string> parameters, PrivaVia.F2.UIRules.AST.Expr<PrivaVia.F2.UIRules.PosInfo> expr)
        {
            throw new InvalidOperationException("Cannot code generate unbound lambda expression");
        }

        public Result IfThenElse(IfThenElse ifElse, Result condition, BranchResult<Result> trueExpr, BranchResult<Result> falseExpr)
        {
            // The condition is not coerced, and all three parts are parenthesized. The result type
            // is taken from the true branch.
            var code = "((" + condition.Code + ") ? (" + trueExpr.Value.Code + ") : (" + falseExpr.Value.Code + "))";
            return new Result(code, trueExpr.Value.Type);
        }

        public Result ObjectInitializer(ObjectInitializer objectInitializer, IReadOnlyList<(string, Result)> assignments)
        {
            throw new NotImplementedException("Not supported for self-service yet");
        }

        protected virtual string GetPropertyName(string id)
        {
            // This is an identity hook for subclasses. The base GetCSharpName calls it after
            // applying its prefix, so an override receives the already prefixed text.
            return id;
        }

        protected virtual string GetCSharpName(string id, ExpressionType type, bool applyDefaultValue = true)
        {
            if (type.BaseType == ExpressionType.TypeId.Document)
            {
                if (IsInRecord)
                    return "CSharpExpressionsUtility.GetDocumentMeta(__Model.Documents, \"" + id + "\", Record__Guid)";
                return "CSharpExpressionsUtility.GetDocumentMeta(Documents, \"" + id + "\")";
            }
            else
            {
                var prefix = "{0}";
                // Inside a record, a name that is not local to the record type, is not "Parent",
                // and is known in the identifier scope as a property or variable is redirected to
                // the model. For example, model property Total becomes "__Model.Total", while a
                // record-local Total stays "Total".
                if (IsInRecord 
                    && !IdentifierInfo.IsLocalProperty(id, RecordType)
                    && !IdentifierInfo.IsLocalVariable(id, RecordType)
                    && id != "Parent"
                    && (IdentifierInfo.IdentifierScope.IsProperty(id) || IdentifierInfo.IdentifierScope.IsVariable(id)))
                {
                    prefix = "__Model.{0}";
                }
                return GetPropertyName(string.Format(prefix, id));
            }
        }

        protected string GetDefaultValueCode(string code, ExpressionType expressionType)
        {
            // Types without a coercion helper, such as bool, enumeration and record types, are
            // returned unchanged. A date operand d becomes "DefaultValues.CoerceDateTime(d)".
            switch (expressionType.BaseType)
            {
                case ExpressionType.TypeId.Integer:
                    return "DefaultValues.CoerceInt(" + code + ")";
                case ExpressionType.TypeId.Double:
                    return "DefaultValues.CoerceDouble(" + code + ")";
                case ExpressionType.TypeId.Decimal:
                    return "DefaultValues.CoerceDecimal(" + code + ")";
                case ExpressionType.TypeId.Date:
                    return "DefaultValues.CoerceDateTime(" + code + ")";
                case ExpressionType.TypeId.TimeSpan:
                    return "DefaultValues.CoerceTimeSpan(" + code + ")";
                case ExpressionType.TypeId.String:
                    return "DefaultValues.CoerceString(" + code + ")";
                default:
                    return code;
            }
        }

    }
}
