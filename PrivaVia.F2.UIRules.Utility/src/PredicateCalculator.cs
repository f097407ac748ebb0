/*
 * Evaluates a parsed UI-rule expression tree to a runtime value. PredicateCalculator implements
 * IExpressionReduce<object>, so each of its node methods gets the node plus operand values that
 * have already been reduced, and it only has to combine them. Identifiers are read from a
 * read-only environment dictionary, and PushScope layers an extra dictionary over it for lambda
 * parameters. Most operators first swap a null operand for the default of the node's static type,
 * then check CLR types and throw EvaluationException on a mismatch. Member access on method or
 * class types yields an ExpressionDelegate, which a later Invocation call runs.
 */
using PrivaVia.F2.UIRules.AST;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.F2.UIRules.Utility.Values;
using CuttingEdge.Conditions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PrivaVia.Linq.Framework;
using ConstantValue = PrivaVia.F2.UIRules.Utility.ExpressionConversion.ConstantValue;

namespace PrivaVia.F2.UIRules.Utility
{
    /// <summary>
    /// Reduces each expression node to a plain CLR object such as bool, long, int, double, decimal,
    /// string, DateTime, TimeSpan, a dictionary, a SetValue or a delegate.
    /// </summary>
    public class PredicateCalculator : IExpressionReduce<object>
    {
        /// <summary>
        /// Source for identifier lookups. It is replaced only inside new instances created by
        /// PushScope.
        /// </summary>
        protected IReadOnlyDictionary<string, object> Environment { get; set; }

        protected IMethodRepository Methods { get; set; }

        protected Types.IClassTypeRepository ClassTypes { get; set; }

        /// <summary>
        /// Tells the reducer that branches are lazy. IfThenElse reads Value only from the branch
        /// the condition selects.
        /// </summary>
        public bool LazyEvaluateBranches => true;

        /// <summary>
        /// Uses the standard method and class-type repositories.
        /// </summary>
        public PredicateCalculator(IReadOnlyDictionary<string, object> environment)
            : this(environment, StandardMethods.BuildRepository(), StandardClassTypes.BuildRepository()) { }

        public PredicateCalculator(IReadOnlyDictionary<string, object> environment, IMethodRepository methods, Types.IClassTypeRepository classTypes)
        {
            // Null arguments throw here, before any property is assigned.
            Condition.Requires(environment, nameof(environment)).IsNotNull();
            Condition.Requires(methods, nameof(methods)).IsNotNull();
            Condition.Requires(classTypes, nameof(classTypes)).IsNotNull();

            this.Environment = environment;
            this.Methods = methods;
            this.ClassTypes = classTypes;
        }

        /// <summary>
        /// Returns a new calculator and leaves this one unchanged. The new environment is built
        /// from the scope and the current environment, and the method and class-type repositories
        /// are shared.
        /// </summary>
        public PredicateCalculator PushScope(IReadOnlyDictionary<string, object> scope)
        {
            return new PredicateCalculator(new PrivaVia.Collections.Dictionary.BinaryStackDictionary<string, object>(scope, this.Environment), this.Methods, ClassTypes);
        }

        /// <summary>
        /// A constant whose wrapped Item is null cannot be evaluated and throws.
        /// </summary>
        public virtual object Constant(Expr.Constant c)
        {
            if (c.Item != null)
                return c.Item.Item;

            throw new EvaluationException($"Unhandled constant type '{c.GetType()}'", (PosInfo)null);
        }

        /// <summary>
        /// Class-typed identifiers are only checked for existence. Any other name must be a key in
        /// Environment; a missing key throws, while a key whose value is null returns null and gets
        /// its default later.
        /// </summary>
        public virtual object Identifier(Expr.Identifier id)
        {
            if (id.Info.Type.BaseType == Types.ExpressionType.TypeId.Class)
            {
                if (ClassTypes.HasClassType(id.Item))
                    return null; // actual class type value does not matter in this process, because upon member access the class type method is determined anyway (see MemberAccess())

                throw new EvaluationException($"Unknown Classtype '" + id.Item + "'", (PosInfo)null);
            }

            if (!Environment.ContainsKey(id.Item))
                throw new EvaluationException($"Undefined identifier '{id.Item}'", (PosInfo)null);

            return Environment[id.Item];
        }

        /// <summary>
        /// A null operand first gets the default of its source type (Item1). Then it is converted
        /// only when the target is Double or Decimal; for example int 3 to Double gives 3.0. Other
        /// targets return the value as is.
        /// </summary>
        public virtual object ConvertTo(Expr.ConvertTo c, object operand)
        {
            operand = GetDefaultValue(operand, c.Item1.Info.Type);

            if (c.Info.Type.BaseType == Types.ExpressionType.TypeId.Double)
                operand = Convert.ToDouble(operand);
            else if(c.Info.Type.BaseType == Types.ExpressionType.TypeId.Decimal)
                operand = Convert.ToDecimal(operand);

            return operand;
        }

        /// <summary>
        /// Not accepts only bool. UMinus keeps the operand's CLR type, so int 5 gives int -5 and a
        /// long stays long. UPlus returns any of the four number types unchanged.
        /// </summary>
        public virtual object Unary(Expr.Unary u, object operand)
        {
            operand = GetDefaultValue(operand, u.Item2.Info.Type);

            if (u.Item1 == Expr.Unary.UnaryOperator.Not)
            {
                return !ConvertToBool(operand);
            }
            else if (u.Item1 == Expr.Unary.UnaryOperator.UMinus)
            {
                if (operand is long)
                    return -(long)operand;
                else if (operand is int)
                    return -(int)operand;
                else if (operand is double)
                    return -(double)operand;
                else if (operand is decimal)
                    return -(decimal)operand;
                else
                    throw new EvaluationException($"'{ConvertValueToString(operand)}' could not be recognized as an long, double or decimal", (PosInfo)null);
            }
            else if (u.Item1 == Expr.Unary.UnaryOperator.UPlus)
            {
                if (IsNumber(operand))
                    return operand;
                else
                    throw new EvaluationException($"'{ConvertValueToString(operand)}' could not be recognized as an long, double or decimal", (PosInfo)null);
            }

            throw new EvaluationException($"Unhandled unary type '{u.GetType()}'", (PosInfo)null);
        }

        /// <summary>
        /// Both operands get defaults from their own static types before dispatch. For And and Or
        /// both operands arrive already computed, so &amp;&amp; and || here only skip converting
        /// the right side: false And "x" returns false instead of throwing.
        /// </summary>
        public virtual object Binary(Expr.Binary b, object left, object right)
        {
            left = GetDefaultValue(left, b.Item1.Info.Type);
            right = GetDefaultValue(right, b.Item3.Info.Type);

            if (b.Item2 == Expr.Binary.BinaryOperator.Equal)
            {
                // When the left side's static type is a ReferenceType, that type's definition
                // decides equality instead of AreEqual.
                if (b.Item1.Info.Type is Types.ReferenceType refType)
                    return refType.ReferenceTypeDefinition.AreEqual(left, right);
                else
                    return AreEqual(left, right);
            }
            else if (b.Item2 == Expr.Binary.BinaryOperator.NotEqual)
            {
                if (b.Item1.Info.Type is Types.ReferenceType refType)
                    return !refType.ReferenceTypeDefinition.AreEqual(left, right);
                else
                    return !AreEqual(left, right);
            }
            else if (b.Item2 == Expr.Binary.BinaryOperator.And)
                return ConvertToBool(left) && ConvertToBool(right);
            else if (b.Item2 == Expr.Binary.BinaryOperator.Or)
                return ConvertToBool(left) || ConvertToBool(right);
            else if (b.Item2 == Expr.Binary.BinaryOperator.Less)
                return ConvertToNumberDateOrTimeSpan(left) < ConvertToNumberDateOrTimeSpan(right);
            else if (b.Item2 == Expr.Binary.BinaryOperator.LessOrEqual)
                return ConvertToNumberDateOrTimeSpan(left) <= ConvertToNumberDateOrTimeSpan(right);
            else if (b.Item2 == Expr.Binary.BinaryOperator.Greater)
                return ConvertToNumberDateOrTimeSpan(left) > ConvertToNumberDateOrTimeSpan(right);
            else if (b.Item2 == Expr.Binary.BinaryOperator.GreaterOrEqual)
                return ConvertToNumberDateOrTimeSpan(left) >= ConvertToNumberDateOrTimeSpan(right);
            else if (b.Item2 == Expr.Binary.BinaryOperator.Plus)
            {
                // Strings are joined only when both sides are strings. Anything else goes through
                // dynamic addition, so DateTime plus TimeSpan gives a DateTime.
                if (left is string && right is string)
                    return (string)left + (string)right;
                else
                    return ConvertToNumberDateOrTimeSpan(left) + ConvertToNumberDateOrTimeSpan(right);
            }
            else if (b.Item2 == Expr.Binary.BinaryOperator.Minus)
                return ConvertToNumberDateOrTimeSpan(left) - ConvertToNumberDateOrTimeSpan(right);
            else if (b.Item2 == Expr.Binary.BinaryOperator.Mult)
                return ConvertToNumber(left) * ConvertToNumber(right);
            else if (b.Item2 == Expr.Binary.BinaryOperator.Div)
            {
                // The zero check uses a dynamic comparison and works for any number type. Two ints
                // divide as integers, so 7 / 2 gives 3.
                if (ConvertToNumber(right) == 0)
                    throw new EvaluationException("Division by zero error in " + b.Print(), (PosInfo)null);

                return ConvertToNumber(left) / ConvertToNumber(right);
            }
            else if(b.Item2 == Expr.Binary.BinaryOperator.NullCoalesce)
            {
                // EmptyMethod is called on the left value, which has already been defaulted. If it
                // returns boxed true, the right value is used; otherwise the left value is kept.
                return object.Equals(new EmptyMethod().Invoke(left, Array.Empty<object>()), true) ? right : left;
            }

            throw new EvaluationException($"Unhandled binary type '{b.GetType()}'", (PosInfo)null);
        }

        public virtual object MemberAccess(Expr.MemberAccess m, object left)
        {
            // A method-typed member becomes a delegate that binds the evaluated left value as the
            // receiver for the later Invocation.
            if (m.Info.Type is MethodType methodType)
            {
                return new ExpressionDelegate(left, methodType.Method);
            }
            else if (m.Info.Type is ClassType classType)
            {
                MethodBaseDefinition method;
                // Class-type methods are looked up by name and bound to the class name, since
                // Identifier returns null for class identifiers.
                if (classType.ClassTypeDefinition.Methods.TryGetMethod(m.Item2, Types.ExpressionType.ClassType, false, out method))
                    return new ExpressionDelegate(classType.ClassTypeDefinition.Name, method);

                throw new EvaluationException($"Unknown method '{m.Item2}' for ClassType '{classType.ClassTypeDefinition.Name}'", (PosInfo)null);
            }

            // Record values are dictionaries, so a missing member name throws rather than
            // returning null.
            if (left is IReadOnlyDictionary<string, object> expando)
            {
                if (expando.ContainsKey(m.Item2))
                    return expando[m.Item2];

                throw new EvaluationException($"Unknown member '{m.Item2}' in {m.Item1}.", (PosInfo)null);
            }
            else if (left is SetValue)
            {
                // On a set, member access returns whether that member is in the set.
                return (left as SetValue).Exists(m.Item2);
            }
            else if (left is IValueMemberAccess)
            {
                return (left as IValueMemberAccess).AccessMember(m.Item2);
            }
            else if (left == null)
            {
                // For a null receiver, a type with a default value is retried with that default.
                // Otherwise null is coerced to the member's static type.
                if (m.Item1.Info.Type is ITypeHasDefaultValue hasDefaultValue)
                    return MemberAccess(m, hasDefaultValue.DefaultValue);

                return ValueConverter.Coerce(m.Print(), null, m.Info.Type, false, true);
            }

            throw new EvaluationException($"Unhandled member access '{m.Item2}' on type '{left?.GetType()}'", (PosInfo)null);
        }

        /// <summary>
        /// Supports three kinds of callee. Any exception from the call is wrapped with the printed
        /// expression, and the original is kept as the inner exception.
        /// </summary>
        public virtual object Invocation(Expr.Invocation i, object reference, IReadOnlyList<object> parameters)
        {
            if (reference is ExpressionDelegate expressionDelegate)
            {
                // Replaces a null bound receiver with the default of the method's ThisType. This
                // writes to the delegate's Value before the call.
                if(expressionDelegate.Method.SetDefaultValue)
                    expressionDelegate.Value = GetDefaultValue(expressionDelegate.Value, ((MethodType)i.Item1.Info.Type).ThisType);

                try
                {
                    return expressionDelegate.Invoke(parameters);
                }
                catch (Exception ex)
                {
                    throw new EvaluationException($"The execution of '{i.Print()}' resulted in an error: {ex.Message}", ex);
                }
            }
            else if(reference is IValueInvokable valueInvokable)
            {
                try
                {
                    return valueInvokable.Invoke(parameters);
                }
                catch (Exception ex)
                {
                    throw new EvaluationException($"The execution of '{i.Print()}' resulted in an error: {ex.Message}", ex);
                }
            }
            else if (reference is IValueInvokableGroup valueInvokableGroup)
            {
                try
                {
                    // The implementation is chosen by SelectedInvokable, which is stored on the
                    // node, not worked out from the argument values.
                    return valueInvokableGroup.GetImplementation(i.SelectedInvokable).Invoke(parameters);
                }
                catch (Exception ex)
                {
                    throw new EvaluationException($"The execution of '{i.Print()}' resulted in an error: {ex.Message}", ex);
                }
            }

            throw new EvaluationException($"Unhandled method invocation on type '{reference}'", (PosInfo)null);
        }

        /// <summary>
        /// Plain lists are indexed by the first parameter converted to Int32. A bad index or a
        /// value that cannot be converted ends up as a wrapped EvaluationException.
        /// </summary>
        public object Indexer(Expr.Indexer i, object reference, IReadOnlyList<object> parameters)
        {
            if (reference is IValueIndexable valueIndexable)
            {
                try
                {
                    return valueIndexable.Invoke(parameters);
                }
                catch (Exception ex)
                {
                    throw new EvaluationException($"The execution of '{i.Print()}' resulted in an error: {ex.Message}", ex);
                }
            }
            else if (reference is IValueIndexableGroup valueIndexableGroup)
            {
                try
                {
                    return valueIndexableGroup.GetImplementation(i.SelectedIndexable).Invoke(parameters);
                }
                catch (Exception ex)
                {
                    throw new EvaluationException($"The execution of '{i.Print()}' resulted in an error: {ex.Message}", ex);
                }
            }
            else if (reference is IReadOnlyList<object> list)
            {
                try
                {
                    return list[Convert.ToInt32(parameters[0])];
                }
                catch (Exception ex)
                {
                    throw new EvaluationException($"The execution of '{i.Print()}' resulted in an error: {ex.Message}", ex);
                }
            }

            throw new EvaluationException($"Unhandled indexing on type '{reference}'", (PosInfo)null);
        }

        public virtual object Lambda(Expr.Lambda l, IReadOnlyList<Expr.Lambda.LambdaParameter> parameters, Expr expr)
        {

            // Each call builds a new scope dictionary and pushes a new calculator, so calls never
            // share parameter bindings. The one-parameter form reduces through ReducePredicate,
            // the two-parameter form through Reduce<object>.
            if (parameters.Count == 1)
                return new Func<object, object>(p1 =>
                {
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    dict[parameters[0].Name] = p1;

                    var calc = this.PushScope(dict);

                    return ExpressionIterator.ReducePredicate(expr, calc);
                });
            else if (parameters.Count == 2)
                return new Func<object, object, object>((p0, p1) =>
                {
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    dict[parameters[0].Name] = p0;
                    dict[parameters[1].Name] = p1;

                    var calc = this.PushScope(dict);

                    return ExpressionIterator.Reduce<object>(expr, calc);
                });

            // Lambdas with zero or more than two parameters cannot be evaluated.
            throw new EvaluationException($"Cannot evaluate lambda expression with {parameters.Count} parameters.", (PosInfo)null);
        }

        public object UnboundLambda(Expr.UnboundLambda l, IReadOnlyList<string> parameters, Expr<PosInfo> expr)
        {
            // Evaluation of an unbound lambda always throws.
            throw new EvaluationException($"Cannot evaluate unbound lambda expression '{expr}'.", (PosInfo)null);
        }

        public object IfThenElse(Expr.IfThenElse ifElse, object condition, BranchResult<object> trueExpr, BranchResult<object> falseExpr)
        {
            // A null condition gets its type default and must then be a bool.
            condition = GetDefaultValue(condition, ifElse.Condition.Info.Type);

            if (ConvertToBool(condition))
                return trueExpr.Value;
            else
                return falseExpr.Value;
        }

        /// <summary>
        /// Non-null values pass through unchanged. Only null is replaced, using the static type
        /// recorded on the node.
        /// </summary>
        private object GetDefaultValue(object value, ExpressionType type)
        {
            if (value != null)
                return value;

            return DefaultValues.GetValue(type);
        }

        /// <summary>
        /// Two nulls are equal. A null against a non-null value, or two values of different kinds
        /// such as a string and a number, fall through to false instead of throwing.
        /// </summary>
        private bool AreEqual(object left, object right)
        {
            if (left == null && right == null)
                return true;
            if (left is bool && right is bool)
                return (bool)left == (bool)right;
            else if (left is string && right is string)
                return ((string)left).Equals(((string)right));
            else if (IsNumber(left) && IsNumber(right))
            {
                // If either side is a double, values within 0.00001 count as equal, so 0.1 + 0.2
                // equals 0.3. Other number pairs compare exactly through dynamic ==.
                if (left is double || right is double)
                {
                    double epsilon = 0.00001d;
                    return Math.Abs(ConvertToNumber(left) - ConvertToNumber(right)) < epsilon;
                }
                else
                {
                    return ConvertToNumber(left) == ConvertToNumber(right);
                }
            }
            else if (left is DateTime && right is DateTime)
                return DateTime.Compare((DateTime)left, (DateTime)right) == 0;
            else if (left is TimeSpan && right is TimeSpan)
                return TimeSpan.Compare((TimeSpan)left, (TimeSpan)right) == 0;
            else
                return false;
        }

        /// <summary>
        /// Only long, int, double and decimal count as numbers, so float, short or byte values are
        /// rejected by the converters.
        /// </summary>
        private bool IsNumber(object value)
        {
            return (value is long || value is int || value is double || value is decimal);
        }

        /// <summary>
        /// True only for a String constant whose value is null or empty.
        /// </summary>
        private bool IsEmptyString(ConstantValue cv)
        {
            if (cv is ConstantValue.String stringConstVal)
            {
                if (string.IsNullOrEmpty(stringConstVal.Value))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Doubles use the invariant culture so error messages always show a '.' decimal point.
        /// Null returns null, which appears as nothing inside an interpolated message.
        /// </summary>
        private string ConvertValueToString(object cv)
        {
            if (cv == null)
            {
                return null;
            }
            else if (cv is double)
            {
                return ((double)cv).ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            return cv.ToString();
        }

        /// <summary>
        /// No truthiness: only a real bool passes, so 0, "" or null throw here.
        /// </summary>
        private bool ConvertToBool(object cv)
        {
            if (cv is bool)
            {
                return (bool)cv;
            }
            throw new EvaluationException($"'{ConvertValueToString(cv)}' could not be converted to boolean", (PosInfo)null);
        }

        /// <summary>
        /// Returns dynamic so that arithmetic on the result binds at run time to the actual number
        /// types.
        /// </summary>
        private dynamic ConvertToNumber(object cv)
        {
            if (IsNumber(cv))
            {
                return cv;
            }
            throw new EvaluationException($"'{ConvertValueToString(cv)}' could not be converted to long, double or decimal", (PosInfo)null);
        }

        private dynamic ConvertToNumberDateOrTimeSpan(object cv)
        {
            if (IsNumber(cv) || cv is DateTime || cv is TimeSpan)
            {
                return cv;
            }
            throw new EvaluationException($"'{ConvertValueToString(cv)}' could not be converted to long, double, decimal, date or timespan", (PosInfo)null);
        }

        /// <summary>
        /// Only real strings pass; no value is turned into a string here.
        /// </summary>
        private string ConvertToString(object cv)
        {
            if (cv is string)
            {
                return (string)cv;
            }
            throw new EvaluationException($"'{ConvertValueToString(cv)}' could not be converted to string", (PosInfo)null);
        }

        public object ObjectInitializer(Expr.ObjectInitializer objectInitializer, IReadOnlyList<(string, object)> assignments)
        {
            // Record literals become a dictionary of member names to values, which MemberAccess
            // reads back.
            if (objectInitializer.Info.Type is RecordType)
            {
                return assignments.ToDictionary();
            }
            else if(objectInitializer.Info.Type is SetType st)
            {
                var set = new SetValue(st.Enumeration);

                // Only members assigned exactly boxed true join the set; false or any other value
                // leaves that member out.
                foreach((var key, var value) in assignments)
                {
                    if(object.Equals(value, true))
                    {
                        // AddValue returns a set that is assigned back, so the result must be kept
                        // on each step.
                        set = set.AddValue(key);
                    }
                }

                return set;
            }
            else
            {
                throw new EvaluationException($"Object initialization not implemented for type '{objectInitializer.Info.Type}'.", (PosInfo)null);
            }
        }

        /// <summary>
        /// Pairs a receiver value, or a class name for class-type methods, with the method to call
        /// on it. Value is settable so Invocation can substitute a default.
        /// </summary>
        private class ExpressionDelegate
        {
            public object Value { get; set; }
            public MethodBaseDefinition Method { get; set; }

            public ExpressionDelegate(object value, MethodBaseDefinition method)
            {
                this.Value = value;
                this.Method = method;
            }

            /// <summary>
            /// Passes Value to the method as its receiver, together with the reduced arguments.
            /// </summary>
            public object Invoke(IReadOnlyList<object> parameters)
            {
                return Method.Invoke(Value, parameters);
            }
        }
    }
}
