/*
 * Turns a bound rule expression tree into a JavaScript expression string by implementing a reduce
 * interface, where each node callback gets its children as functions that take a State and return
 * code. State carries one flag, GetDefaultValue, which picks Actions.GetValueOrDefaultOf or
 * Actions.GetValueOf when an identifier is rendered. Most callbacks render their children with a
 * fresh State, so the flag is true for them. ConvertTo, MemberAccess and Indexer pass their own
 * state through. Class-typed identifiers and member accesses render as null, and Invocation
 * produces their code through a generator looked up in MethodCodeGenerator.MethodDefinitions.
 * PropertyIsInList adds a recordArgs argument to value lookups so the code runs per list record.
 */
using PrivaVia;
using PrivaVia.StringUtility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PrivaVia.F2.UIRules;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using static PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Properties;

namespace F2ExtensionGenerator.Base.Specification.Actions
{
    internal class JavaScriptExpressionGenerator : IExpressionReduce<JavaScriptExpressionGenerator.State, string>
    {
        public class State
        {
            /// <summary>
            /// When true, a plain identifier renders as Actions.GetValueOrDefaultOf; when false, it
            /// renders as Actions.GetValueOf.
            /// </summary>
            public bool GetDefaultValue;

            /// <summary>
            /// The parameterless form sets the flag to true, so every child rendered with new
            /// State() uses the default-substituting lookup.
            /// </summary>
            public State()
            {
                GetDefaultValue = true;
            }

            public State(bool getDefaultValue)
            {
                GetDefaultValue = getDefaultValue;
            }
        }

        protected IExtensionIdentifierInfo IdentifierInfo { get; set; }
        protected bool PropertyIsInList { get; set; }

        public bool LazyEvaluateBranches => false;

        public JavaScriptExpressionGenerator(IExtensionIdentifierInfo identifierInfo, bool propertyIsInList = false)
        {
            IdentifierInfo = identifierInfo;
            PropertyIsInList = propertyIsInList;
        }

        /// <summary>
        /// Produces JavaScript literals: a true bool becomes "True" in .NET and is lowered to
        /// "true". Doubles and decimals use the invariant culture so 1.5 stays "1.5" and never gets
        /// a comma separator. Strings are escaped and wrapped in single quotes.
        /// </summary>
        public string Constant(Constant c, State state)
        {
            switch (c.Item)
            {
                case ConstantValue.Bool b:
                    return b.Value.ToString().ToLower();
                case ConstantValue.String s:
                    return "'" + s.Value.EscapeForJavaScriptString() + "'";
                case ConstantValue.Long l:
                    return l.Value.ToString();
                case ConstantValue.Double d:
                    return d.Value.ToString(CultureInfo.InvariantCulture);
                case ConstantValue.Decimal d:
                    return d.Value.ToString(CultureInfo.InvariantCulture);
            }

            throw new InvalidOperationException($"Unexpected constant '{c}'");
        }

        /// <summary>
        /// The checks run in order, so the list-parent case wins over every other rule. Lambda
        /// parameters are emitted bare, identifier types and enumerations are quoted names, and
        /// class types return null. For example, an Integer identifier Age outside a list with the
        /// default state gives "Actions.GetValueOrDefaultOf('Age', 'Integer')". Inside a list with
        /// the flag false, it gives "Actions.GetValueOf('Age', 'Integer', recordArgs)".
        /// </summary>
        public string Identifier(Expr.Identifier id, State state)
        {
            if (PropertyIsInList && (id.Item == "Parent" || id.Item == "__ParentName")) return $"recordArgs.parentName"; // We could have literally written "Parent" here, since the 'Actions.GetValueOf'-method handles the "Parent" or "__ParentName" magic, but for now we'd rather be explicit
            if (id.Info.Identifier is LambdaParameter) return id.Item;
            if (id.Info.Identifier is IdentifierType) return $"'{id.Item}'";
            if (id.Info.Type is ClassType) return null; // Let Invocation do the rendering

            // The type name, such as "Integer", is passed as the second argument of the runtime
            // lookup.
            var def = id.Info.Type.BaseType.ToString();
            if (id.Info.Type.BaseType == ExpressionType.TypeId.Enumeration || id.Info.Type.BaseType == ExpressionType.TypeId.EnumerationType) return $"'{id.Item}'"; // for enumerations and sources, the identifier is simply the name of the item
            var getValueArgs = $"'{id.Item}', '{def}'" + (PropertyIsInList ? ", recordArgs" : string.Empty);
            return state.GetDefaultValue ? $"Actions.GetValueOrDefaultOf({getValueArgs})" : $"Actions.GetValueOf({getValueArgs})";
        }

        public string ConvertTo(ConvertTo c, State state, Func<State, string> operand)
        {
            return operand(state);
        }

        public string Unary(Unary u, State state, Func<State, string> operand)
        {
            string op;
            if (u.Item1 == Expr.Unary.UnaryOperator.Not)
                op = "!";
            else if (u.Item1 == Expr.Unary.UnaryOperator.UPlus)
                op = "+";
            else if (u.Item1 == Expr.Unary.UnaryOperator.UMinus)
                op = "-";
            else
                throw new InvalidOperationException($"Unexpected unary operator ({u.Item1})");
            // The operand is rendered with a fresh State and parenthesised, so UMinus on "a + b"
            // yields "-((a + b))" with its own grouping intact.
            return op + "(" + operand(new State()) + ")";
        }

        public string Binary(Binary b, State state, Func<State, string> left, Func<State, string> right)
        {
            // Both operands are rendered with a fresh State, whatever state this node got.
            var l = left(new State());
            var r = right(new State());
            string op;
            var format = "{0}";
            if (b.Item2 == Expr.Binary.BinaryOperator.And)
                op = "&&";
            else if (b.Item2 == Expr.Binary.BinaryOperator.Or)
                op = "||";
            else if (b.Item2 == Expr.Binary.BinaryOperator.Equal)
                op = "==";
            else if (b.Item2 == Expr.Binary.BinaryOperator.NotEqual)
                op = "!=";
            else if (b.Item2 == Expr.Binary.BinaryOperator.Greater)
                op = ">";
            else if (b.Item2 == Expr.Binary.BinaryOperator.GreaterOrEqual)
                op = ">=";
            else if (b.Item2 == Expr.Binary.BinaryOperator.Less)
                op = "<";
            else if (b.Item2 == Expr.Binary.BinaryOperator.LessOrEqual)
                op = "<=";
            else if (b.Item2 == Expr.Binary.BinaryOperator.Plus)
            {
                op = "+";
                // JavaScript's + concatenates when either side is a string, so for non-string,
                // non-text results both operands are forced through Number().
                if (b.Info.Type.BaseType != ExpressionType.TypeId.String && b.Info.Type.BaseType != ExpressionType.TypeId.Text)
                {
                    l = "Number(" + l + ")";
                    r = "Number(" + r + ")";
                }
            }
            else if (b.Item2 == Expr.Binary.BinaryOperator.Minus)
                op = "-";
            else if (b.Item2 == Expr.Binary.BinaryOperator.Mult)
                op = "*";
            else if (b.Item2 == Expr.Binary.BinaryOperator.Div)
            {
                op = "/";
                // When both operands are Integer, the quotient is wrapped, so 7 / 2 becomes
                // "ValueExpr.Truncate((7 / 2))".
                if (b.Item1.Info.Type.BaseType == ExpressionType.TypeId.Integer && b.Item3.Info.Type.BaseType == ExpressionType.TypeId.Integer)
                    format = "ValueExpr.Truncate({0})";
            }
            else
                throw new InvalidOperationException($"Unexpected binary operator ({b.Item2})");
            // The whole operation is always parenthesised, so nested binaries keep their grouping
            // without precedence rules.
            return string.Format(format, $"({l} {op} {r})");
        }

        /// <summary>
        /// The cases are tested in order. Class-typed receivers return null for Invocation, and
        /// method-typed members return the receiver code alone. A lambda parameter r with member
        /// Name of type String becomes "r('Name', 'String')", calling the parameter as a function.
        /// </summary>
        public virtual string MemberAccess(MemberAccess m, State state, Func<State, string> left)
        {
            if (m.Item1.Info.Type is ClassType)
                return null; // Let Invocation handle the rendering of this expr
            if (m.Info.Type is MethodType)
                return left(state);
            if (m.Item1.Info.Identifier is LambdaParameter)
                return left(state) + $"('{m.Item2}', '{m.Info.Type.BaseType}')";
            if (m.Item1.Info.Type.BaseType == ExpressionType.TypeId.Enumeration)
                return GetEnumerationElementAsString(left(state), m.Item2);

            // since item is un-typed, we force the result to a string to let the javascript engine not try to evaluate as eg. a "27/02/2005" as division
            if (m.Item1 is PrivaVia.F2.UIRules.Utility.ExpressionConversion.Expr.Identifier identifier)
                return $"Actions.GetValueOf('" + identifier.Item + "_" + m.Item2 + "', null" + (PropertyIsInList ? ", recordArgs" : ", undefined") + ", '" + identifier.Item + "')";

            // The receiver code gets a dotted member appended and is wrapped with the member's
            // type name for default substitution.
            if (m.Item1 is Invocation || m.Item1 is Indexer)
            {
                // we need to handle this as the default argument (like below) but for complex properties, the way I can see is
                // that we take the left as string in a list context paired with the right operand, together these two form a complex identifier field id, which is what we
                // need to pass to GetValueOrDefaultOf(<id-field>, recordArgs)
                var identifierString = left(state);
                var def = m.Info.Type.BaseType.ToString();
                return "ValueExpr.GetDefaultIfNullOrEmpty(" + identifierString + "." + m.Item2 + ", '" + def + "')";
            }

            // Any other receiver form is rejected here.
            throw new EvaluationException("Unsupported member access '" + m.Print() + "'");
        }

        /// <summary>
        /// Class-bound methods are keyed as "Class.Method", for example "Math.Abs"; other methods
        /// use the bare name. The receiver is rendered with the method's SetDefaultValue flag, and
        /// each argument uses a fresh State. An unknown name, a generator returning null, or a
        /// non-method reference each throw.
        /// </summary>
        public string Invocation(Invocation i, State state, Func<State, string> reference, IReadOnlyList<Func<State, string>> parameters)
        {
            if (i.Item1.Info.Type is MethodType method)
            {
                var methodName = method.Method.Name;
                // methods that are on classes are looked up by their class-prefixed name
                if (method.ThisType is ClassType cthis)
                    methodName = cthis.ClassTypeDefinition.Name + "." + methodName;

                if (MethodCodeGenerator.MethodDefinitions.TryGetValue(methodName, out var methodDef))
                {

                    var refString = reference(new State(method.Method.SetDefaultValue));
                    var parameterStrings = new List<string>();
                    foreach (var parameterFunc in parameters)
                    {
                        parameterStrings.Add(parameterFunc(new State()));
                    }
                    var javaScriptCode = methodDef.GetJavaScriptCode(refString, method.ThisType, parameterStrings, PropertyIsInList);
                    if (javaScriptCode == null)
                        throw new NotImplementedException($"Method '{method.Method.Name}' cannot be invoked on '{refString}' of type {method.ThisType}.");
                    else
                        return javaScriptCode;
                }

                throw new NotImplementedException($"Method '{methodName}' is not implemented.");
            }
            throw new InvalidOperationException($"Cannot invoke {i.Print()}.");
        }

        /// <summary>
        /// Expects the indexed expression to be a list of records. Reversing before prepending
        /// keeps declaration order: properties A (String) and B (Integer) give "['String',
        /// 'Integer', ]", with a trailing separator. Only the first index argument is rendered,
        /// using the incoming state.
        /// </summary>
        public string Indexer(Indexer i, State input, Func<State, string> reference, IReadOnlyList<Func<State, string>> parameters)
        {
            var identifierString = reference(input);

            // we reason about the inner structure of what we are indexing - if it's a NameId for example, then the three parts of the structure are represented as an array of three dimensions; which is then passed to "ListIndex" together with the index.
            var list = i.Item1.Info.Type as ListType;
            var recordType = list.ItemType as RecordType;
            var q = recordType.Properties.AsEnumerable().Reverse().Aggregate("", (acc, p) => $"'{p.Type.BaseType.ToString()}', {acc}");
            var q2 = $"[{q}]";
            return $"Actions.ListIndex({identifierString}, {q2}, {parameters.First()(input)})";
        }

        /// <summary>
        /// The body is reduced on its own with this generator and a fresh State. Parameters x and y
        /// give "function(x, y) { return … }"; the doubled braces are the interpolation escape.
        /// </summary>
        public string Lambda(Lambda l, State state, IReadOnlyList<Lambda.LambdaParameter> parameters, Expr expr)
        {
            var code = ExpressionIteratorTDBU.Reduce(expr, this, new State());
            var paramString = string.Join(", ", parameters.Select(r => r.Name));

            return $"function({paramString}) {{ return {code} }}";
        }

        /// <summary>
        /// All three parts are rendered eagerly with a fresh State into a parenthesised JavaScript
        /// conditional.
        /// </summary>
        public string IfThenElse(IfThenElse ifElse, State state, Func<State, string> condition, Func<State, string> trueExpr, Func<State, string> falseExpr)
        {
            return $"({condition(new State())}) ? ({trueExpr(new State())}) : ({falseExpr(new State())})";
        }

        public string ObjectInitializer(ObjectInitializer objectInitializer, State input, IReadOnlyList<(string, Func<State, string>)> assignments)
        {
            throw new NotImplementedException("Not supported for self-service yet");
        }

        private string GetEnumerationElementAsString(string enumTypeName, string elementName)
        {
            return $"'{elementName}'"; // Apparently the rules are also using strings to represent enum elements    
        }
    }
}
