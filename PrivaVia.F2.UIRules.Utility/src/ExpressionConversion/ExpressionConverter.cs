/*
 * Turns a position-annotated F2 syntax tree into typed Expr nodes, one callback per node kind,
 * with child nodes already converted before their parent's callback runs. Identifiers, members,
 * methods and record, set and enumeration types are resolved through the injected repositories and
 * the IdentifierInfo resolver, and mismatched operands are wrapped by its type converter
 * definition. When IdentifierInfo is null, most callbacks skip type checking and give Unknown
 * types. Lambda bodies are kept unconverted until an enclosing method invocation supplies
 * parameter types. BindLambdaParameters then converts the body under a temporary child scope held
 * in IdentifierInfo and always restores the outer scope afterwards.
 */
using System;
using PrivaVia.F2.UIRules.AST;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Types;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.F2.UIRules.Utility.ExpressionConversion
{
    /// <summary>
    /// Class able to convert from the F2 abstract syntax tree to a typed and easily
    /// translatable and evaluatable representation of the expression.
    /// </summary>
    public class ExpressionConverter : IExpressionReduceAST<Expr>
    {
        /// <summary>
        /// Used to resolve identifiers to types and values.
        /// </summary>
        protected IIdentifierResolver IdentifierInfo { get; set; }

        /// <summary>
        /// Used to resolve methods for the system's classes.
        /// </summary>
        protected IMethodRepository Methods { get; set; }

        /// <summary>
        /// Used to resolve classes for the system.
        /// </summary>
        protected IClassTypeRepository ClassTypes { get; set; }

        /// <summary>
        /// Used to resolve reference types and type expressions for the system.
        /// </summary>
        protected IReferenceTypeRepository ReferenceTypes { get; set; }

        /// <summary>
        /// Settings for the converter.
        /// </summary>
        protected ExpressionConverterSettings Settings { get; set; }

        /// <summary>
        /// Create an expression converter able to convert from F2 abstract syntax trees to 
        /// type checked expressions with the given settings.
        /// </summary>
        /// <param name="settings">The settings for the converter.</param>
        public ExpressionConverter(ExpressionConverterSettings settings)
        {
            // With only settings given, every resolver stays null, so Identifier, Unary, Binary,
            // Invocation, Indexer, Lambda, IfThenElse and ObjectInitializer all take their
            // IdentifierInfo == null branch and build Unknown-typed nodes without type checks.
            Settings = settings;
        }

        /// <summary>
        /// Chooses between two shapes for an enumeration identifier: the EnumerationType itself, or
        /// an EnumerationTypeType wrapper. MemberAccess has a separate branch for each shape.
        /// </summary>
        public bool UseOldEnumHandling => Settings.UseOldEnumHandling;

        /// <summary>
        /// Chains to the settings constructor first, so Settings is set before any resolver is
        /// assigned.
        /// </summary>
        public ExpressionConverter(IIdentifierResolver identifiers, IMethodRepository methods, IClassTypeRepository classTypes, IReferenceTypeRepository referenceTypes, ExpressionConverterSettings settings) : this(settings)
        {
            IdentifierInfo = identifiers;
            Methods = methods;
            ClassTypes = classTypes;
            ReferenceTypes = referenceTypes;
        }

        /// <inheritdoc />
        public Expr Constant(Expr<PosInfo>.Constant c)
        {
            // Each constant variant of the syntax tree is checked in turn and mapped to the
            // matching typed constant. A Long literal gets the Integer type id, not a Long one.
            if (c.value.IsBool)
                return new Expr.Constant(c, new ConstantValue.Bool(((PrivaVia.F2.UIRules.AST.ConstantValue.Bool)c.value).Item), new ExpressionType(ExpressionType.TypeId.Bool), c.extra);
            if (c.value.IsLong)
                return new Expr.Constant(c, new ConstantValue.Long(((PrivaVia.F2.UIRules.AST.ConstantValue.Long)c.value).Item), new ExpressionType(ExpressionType.TypeId.Integer), c.extra);
            if (c.value.IsDouble)
                return new Expr.Constant(c, new ConstantValue.Double(((PrivaVia.F2.UIRules.AST.ConstantValue.Double)c.value).Item), new ExpressionType(ExpressionType.TypeId.Double), c.extra);
            if (c.value.IsDecimal)
                return new Expr.Constant(c, new ConstantValue.Decimal(((PrivaVia.F2.UIRules.AST.ConstantValue.Decimal)c.value).Item), new ExpressionType(ExpressionType.TypeId.Decimal), c.extra);
            if (c.value.IsString)
                return new Expr.Constant(c, new ConstantValue.String(((PrivaVia.F2.UIRules.AST.ConstantValue.String)c.value).Item), new ExpressionType(ExpressionType.TypeId.String), c.extra);

            // Reached only for a constant variant none of the checks above recognise; the error
            // carries the constant's source position.
            throw new EvaluationException($"Unknown type of constant: {c.value}", c.extra);
        }

        /// <inheritdoc />
        public Expr Identifier(Expr<PosInfo>.Identifier id)
        {
            IClassTypeDefinition classTypeDefinition;
            // The lookup order sets precedence: class types first, then lambda parameters,
            // enumeration types, properties, variables and declared type names. A lambda parameter
            // named like a property therefore resolves to the parameter.
            if (ClassTypes != null && ClassTypes.TryGetClassType(id.name, out classTypeDefinition))
            {
                return new Expr.Identifier(id, id.name, new ExpressionInfo(new ClassType(classTypeDefinition), true, id.extra));
            }
            else if (IdentifierInfo == null)
            {
                // Without a resolver, any name that is not a class type is accepted as a
                // non-constant of Unknown type instead of being rejected.
                return new Expr.Identifier(id, id.name, new ExpressionInfo(new ExpressionType(ExpressionType.TypeId.Unknown), false, id.extra));
            }
            else if (IdentifierInfo.IsLambdaParameter(id.name))
            {
                var lambdaParam = IdentifierInfo.GetLambdaParameter(id.name);
                // The parameter object is attached as extra info, and the expression is marked
                // constant.
                return new Expr.Identifier(id, id.name, new ExpressionInfo(lambdaParam.Type, true, id.extra, lambdaParam));
            }
            else if (IdentifierInfo.IsEnumerationType(id.name))
            {
                EnumerationType enumType = IdentifierInfo.GetEnumerationType(id.name);
                // With old handling on, the EnumerationType is used directly as the expression
                // type. Otherwise it is wrapped, so that a later member access such as an item
                // lookup takes MemberAccess's EnumerationTypeType branch.
                ExpressionType type = UseOldEnumHandling ? (ExpressionType)enumType : new EnumerationTypeType(enumType);
                return new Expr.Identifier(id, id.name, new ExpressionInfo(type, true, id.extra));
            }
            else if (IdentifierInfo.IsProperty(id.name))
            {
                var prop = IdentifierInfo.GetProperty(id.name);
                // Constant-ness comes from the property itself, whereas variables are always
                // non-constant.
                return new Expr.Identifier(id, id.name, new ExpressionInfo(prop.Type, prop.IsConstant, id.extra, prop));
            }
            else if (IdentifierInfo.IsVariable(id.name))
            {
                var variable = IdentifierInfo.GetVariable(id.name);
                return new Expr.Identifier(id, id.name, new ExpressionInfo(variable.Type, false, id.extra, variable));
            }
            else if (IdentifierInfo.IsDeclaredTypeName(id.name))
            {
                var typeInfo = IdentifierInfo.GetType(id.name);
                // A type name evaluates to the TypeType, and the IdentifierType carries both the
                // name and the resolved type information.
                return new Expr.Identifier(id, id.name, new ExpressionInfo(ExpressionType.TypeType, true, id.extra, new IdentifierType(id.name, typeInfo)));
            }
            else
            {
                // The error carries the identifier's position, and it is raised only when a
                // resolver exists but knows none of the categories above.
                throw new EvaluationException("The identifier '" + id.name + "' was not a known identifier.", id.extra);
            }
        }

        /// <inheritdoc />
        public Expr Unary(Expr<PosInfo>.Unary u, Expr operandExpr)
        {
            // The operator is mapped before the null-resolver check, so an unrecognised operator
            // throws even in untyped mode.
            var unaryOperator = GetUnaryOperator(u.unaryOperator);

            if (IdentifierInfo == null) return new Expr.Unary(u, unaryOperator, operandExpr, new ExpressionType(ExpressionType.TypeId.Unknown), u.extra);
            // The converter definition picks a rule for this operator and operand. Left wraps the
            // operand in any needed conversion, and ExpressionType is the result type; a null rule
            // means the operand type is not allowed.
            var cons = IdentifierInfo.TypeConverterDefinition
                                .GetTypeConverterForUnaryOperator(u.unaryOperator, operandExpr);
            if (cons != null)
                return new Expr.Unary(u, unaryOperator, cons.Left(operandExpr), cons.ExpressionType, u.extra);
            throw new EvaluationException($"The subexpression '{u.expr.Print()}' of type {operandExpr.Info.Type.BaseType} cannot be used with the unary operator {GetUnaryOperatorString(u.unaryOperator)}.", u.extra);
        }

        /// <inheritdoc />
        public Expr Binary(Expr<PosInfo>.Binary b, Expr left, Expr right)
        {
            // Same shape as Unary: the operator is mapped first, then a converter rule is looked
            // up from both converted operand types.
            var binaryOperator = GetBinaryOperator(b.binaryOperator);

            if (IdentifierInfo == null) return new Expr.Binary(b, left, binaryOperator, right, ExpressionType.UnknownType, b.extra);
            var cons = IdentifierInfo.TypeConverterDefinition
                                .GetTypeConverterForBinaryOperator(b.binaryOperator, left, right);
            if (cons != null)
                return new Expr.Binary(b, cons.Left(left), binaryOperator, cons.Right(right), cons.ExpressionType, b.extra);
            throw new EvaluationException($"Subexpression '{b.leftExpr.Print()}' of type {left.Info.Type} and " +
                $"subexpression '{b.rightExpr.Print()}' of type {right.Info.Type} " +
                $"cannot be combined using the operator {GetBinaryOperatorString(b.binaryOperator)}.", b.extra);
        }

        /// <inheritdoc />
        public Expr MemberAccess(Expr<PosInfo>.MemberAccess m, Expr left)
        {
            MethodBaseDefinition methodBaseDef;
            // The method repository is tried before all type-specific members, so a repository
            // method shadows a same-named record property or class method. The third argument is
            // true exactly when no identifier resolver is present.
            if (Methods != null && Methods.TryGetMethod(m.memberName, left.Info.Type, IdentifierInfo == null, out methodBaseDef))
            {
                // The result is a MethodType pairing receiver type and method; it is constant only
                // if the receiver is. Invocation later relies on such nodes being MemberAccess
                // nodes.
                return new Expr.MemberAccess(m, left, m.memberName, new ExpressionInfo(new MethodType(left.Info.Type, methodBaseDef), left.Info.IsConstantExpr, m.extra));
            }
            else if (left.Info.Type is ClassType classType)
            {
                MethodBaseDefinition method;
                // A class type's own method table is queried with ExpressionType.ClassType as the
                // receiver type rather than the concrete left type.
                if (classType.ClassTypeDefinition.Methods.TryGetMethod(m.memberName, ExpressionType.ClassType, false, out method))
                {
                    return new Expr.MemberAccess(m, left, m.memberName, new ExpressionInfo(new MethodType(left.Info.Type, method), left.Info.IsConstantExpr, m.extra));
                }
                else
                {
                    // The error points at the member name's position (memberExtra), not the whole
                    // expression.
                    throw new EvaluationException($"Method '{m.memberName}' does not exist for ClassType '{classType.ClassTypeDefinition.Name}'", m.memberExtra);
                }
            }
            else if (left.Info.Type is ReferenceType refType)
            {
                // The reference type definition resolves members through an environment built from
                // the current resolver; membership is checked before the member info is fetched.
                var refEnv = new ReferenceTypeEnvironment(IdentifierInfo);
                if (!refType.ReferenceTypeDefinition.HasMemberInfo(m.memberName, refEnv))
                    throw new EvaluationException($"Unknown member '{m.memberName}' for type {refType}", m.memberExtra);

                var info = refType.ReferenceTypeDefinition.GetMemberInfo(m.memberName, refEnv);
                return new Expr.MemberAccess(m, left, m.memberName, new ExpressionInfo(info, left.Info.IsConstantExpr, m.extra));
            }
            else if (left.Info.Type is RecordType recordType)
            {
                // Properties are checked before variables. A property keeps its own constant flag,
                // while a variable member is always non-constant.
                if (recordType.IsProperty(m.memberName))
                {
                    var prop = recordType.GetProperty(m.memberName);
                    return new Expr.MemberAccess(m, left, m.memberName, new ExpressionInfo(prop.Type, prop.IsConstant, m.extra, prop));
                }
                else if (recordType.IsVariable(m.memberName))
                {
                    var variable = recordType.GetVariable(m.memberName);
                    return new Expr.MemberAccess(m, left, m.memberName, new ExpressionInfo(variable.Type, false, m.extra, variable));
                }
                else
                {
                    throw new EvaluationException($"Unknown property or variable '{m.memberName}' for record type '{recordType.Name}'", m.memberExtra);
                }
            }
            else if (left.Info.Type is EnumerationTypeType enumType)
            {
                var enumerationType = enumType.EnumType;
                // Rejects access where the left side is already an enumeration item constant and
                // the syntax-tree receiver is not a plain identifier, such as chaining a member
                // onto an item.
                if (left is Expr.Constant constant && constant.Info.Type.BaseType.Equals(ExpressionType.TypeId.Enumeration))
                    if (!m.expr.IsIdentifier)
                        throw new EvaluationException("The expression '" + m.expr.Print() + "' did not match the expected type: EnumerationType. Actual type was Enumeration.", m.expr.Extra);
                // EmptyValue is accepted only when the enumeration has no real item of that name,
                // and it yields a null string constant typed as the enumeration.
                if (!enumerationType.IsItem(m.memberName) && String.Equals(m.memberName, "EmptyValue"))
                    return new Expr.Constant(m, new ConstantValue.String(null), enumerationType, m.extra);
                if(!enumerationType.IsItem(m.memberName))
                    throw new EvaluationException($"Unknown enumeration item '{m.memberName}' for enumeration type '{enumerationType.Name}'", m.memberExtra);
                var enumItem = enumerationType.GetItem(m.memberName);
                // An item access is folded into a Constant holding the item's Value string, typed
                // as the enumeration rather than the wrapper. A further member access on it
                // therefore does not re-enter this branch.
                return new Expr.Constant(m, new ConstantValue.String(enumItem.Value), enumerationType, m.extra);
            }
            else if (UseOldEnumHandling && left.Info.Type is EnumerationType enumTypeOld)
            {
                // Old-handling variant of the branch above, without EmptyValue support; the
                // receiver's type is the EnumerationType itself.
                if (left is Expr.Constant constant && constant.Info.Type.BaseType.Equals(ExpressionType.TypeId.Enumeration))
                    if (!m.expr.IsIdentifier)
                        throw new EvaluationException("The expression '" + m.expr.Print() + "' did not match the expected type: Enumeration. Actual type was enumeration item.", m.expr.Extra);
                if (!enumTypeOld.IsItem(m.memberName))
                    throw new EvaluationException($"Unknown enumeration item '{m.memberName}' for enumeration type '{enumTypeOld.Name}'", m.memberExtra);
                var enumItem = enumTypeOld.GetItem(m.memberName);
                return new Expr.Constant(m, new ConstantValue.String(enumItem.Value), enumTypeOld, m.extra);
            }
            else if (left.Info.Type is SetType setType)
            {
                // Member access on a set must name an item of the set's enumeration and gives a
                // bool, the item's membership flag.
                if (!setType.Enumeration.IsItem(m.memberName)) throw new EvaluationException($"Unknown enumeration item '{m.memberName}' for set '{setType.Enumeration.Name}'", m.memberExtra);
                return new Expr.MemberAccess(m, left, m.memberName, ExpressionType.BoolType, m.extra);
            }
            else if (left.Info.Type is ITypeMemberAccess memberAccess)
            {
                if (!memberAccess.MemberAccessible(m.memberName)) throw new EvaluationException("The member '" + m.memberName + "' does not exist for the type '" + left.Info.Type + "'.", m.memberExtra);
                // Generic member access via ITypeMemberAccess always gives a non-constant
                // expression.
                return new Expr.MemberAccess(m, left, m.memberName, new ExpressionInfo(memberAccess.MemberType(m.memberName), false, m.extra));
            }
            else if (IdentifierInfo == null)
            {
                // In untyped mode, any member on a receiver that matched nothing above is accepted
                // with Unknown type.
                return new Expr.MemberAccess(m, left, m.memberName, ExpressionType.UnknownType, m.extra);
            }
            else
            {
                throw new EvaluationException("Undefined element '" + m.Print() + "'.", m.extra);
            }
        }

        /// <inheritdoc />
        public Expr Invocation(Expr<PosInfo>.Invocation inv, Expr thisExpr, IReadOnlyList<Expr> parameters)
        {
            // In untyped mode, an invocation is built with Unknown type and no argument checks;
            // arguments that are lambdas were already converted by Lambda.
            if (IdentifierInfo == null) return new Expr.Invocation(inv, thisExpr, parameters, ExpressionType.UnknownType, inv.extra);
            if (thisExpr.Info.Type is MethodType methodType)
            {
                List<Expr> newParameters = new List<Expr>();
                // Only lambda-aware methods get argument types supplied. For each argument index,
                // the method computes lambda parameter types from the receiver type, all arguments
                // and this converter; other methods receive their arguments unchanged.
                if (methodType.Method is LambdaParameterMethodBaseDefinition m)
                {
                    for (var i = 0; i < parameters.Count; i++)
                    {
                        var types = m.GetLambdaParameterTypes(i, methodType.ThisType, parameters, this, IdentifierInfo);
                        // Non-lambda arguments pass through unchanged. An unbound lambda is bound
                        // here and its body converted, which throws if the method returned no
                        // types for that position.
                        newParameters.Add(BindOptionalLambdaParameters(methodType.Method.Name, parameters[i], types));
                    }
                }
                else
                    newParameters.AddRange(parameters);

                try
                {
                    // Type checking may return a new list with conversions applied, which is why
                    // the result replaces newParameters.
                    newParameters = methodType.Method.TypeCheckParameters(newParameters, IdentifierInfo);
                }
                catch (EvaluationException e)
                {
                    // Ensure that the evaluation exception has pos info
                    if (e.PosInfo == null)
                        e.PosInfo = inv.extra;

                    // A bare throw keeps the original stack trace while the position filled in
                    // above travels with the exception.
                    throw;
                }

                // The return type is computed from the receiver of the member access and the
                // checked arguments. The cast assumes a MethodType only ever comes from a
                // MemberAccess node, as built in MemberAccess.
                return new Expr.Invocation(inv, thisExpr, newParameters, methodType.Method.ReturnType(((Expr.MemberAccess)thisExpr).Item1, newParameters), inv.extra);
            }
            else if (thisExpr.Info.Type is ITypeInvokable invokable)
            {
                return Invokeable(inv, invokable, thisExpr, parameters, inv.extra);
            }
            else if (thisExpr.Info.Type is ITypeInvokableGroup invokableGroup)
            {
                // The overload is chosen from the argument types alone, before any argument is
                // converted.
                List<ExpressionType> paramTypes = parameters.Select(e => e.Info.Type).ToList();
                invokable = invokableGroup.FindBestOverload(paramTypes);
                if (invokable == null)
                {
                    string typeList = "[" + string.Join(", ", paramTypes.Select(a => a.ToString())) + "]";
                    // The message lists argument types in brackets separated by commas, and the
                    // error carries no position.
                    throw new EvaluationException("The method '" + invokableGroup.Name + "' cannot be invoked with the argument(s) " + typeList, (PosInfo)null);
                }

                return Invokeable(inv, invokable, thisExpr, parameters, inv.extra);
            }
            throw new EvaluationException("Cannot invoke " + inv.Print() + ".", inv.extra);
        }

        private Expr.Invocation Invokeable(Expr<PosInfo> ast,
                                            ITypeInvokable invokable,
                                            Expr thisExpr,
                                            IReadOnlyList<Expr> parameters,
                                            PosInfo posInfo)
        {
            // Arity is checked first, so the indexing of ArgTypes in the conversion below is
            // always in range.
            if (parameters.Count != invokable.ArgTypes.Count)
                throw new EvaluationException($"Parameter number mismatch: Expected {invokable.ArgTypes.Count} got {parameters.Count}.", posInfo);

            // Each argument is converted to its declared type. The context text is 1-based, so the
            // first argument is reported as parameter number 1.
            var convertedParameters = parameters.Select((p, i) => IdentifierInfo.TypeConverterDefinition.ConvertExpressionToMatchExpectedType(invokable.ArgTypes[i], p, $"parameter number {i + 1}")).ToList();
            // SelectedInvokable records which overload was chosen, so later stages need not
            // resolve it again.
            return new Expr.Invocation(ast, thisExpr, convertedParameters, invokable.ReturnType, posInfo)
            {
                SelectedInvokable = invokable
            };
        }

        /// <inheritdoc />
        public Expr Indexer(Expr<PosInfo>.Indexer i, Expr reference, IReadOnlyList<Expr> parameters)
        {
            // Mirrors Invocation for indexers: untyped mode gives Unknown, a single indexable is
            // used directly and a group is resolved by argument types.
            if (IdentifierInfo == null) return new Expr.Indexer(i, reference, parameters, ExpressionType.UnknownType, i.extra);
            if (reference.Info.Type is ITypeIndexable indexable)
            {
                return Indexable(i, indexable, reference, parameters, i.extra);
            }
            else if (reference.Info.Type is ITypeIndexableGroup indexableGroup)
            {
                indexable = indexableGroup.FindBestOverload(parameters.Select(e => e.Info.Type).ToList());
                if (indexable == null)
                    throw new EvaluationException("Could not not resolve indexr", i.extra);
                return Indexable(i, indexable, reference, parameters, i.extra);
            }
            else
            {
                throw new EvaluationException($"The expression '{i.expr.Print()}' of type '{reference.Info.Type}' is not indexable.", i.extra);
            }
        }

        private Expr.Indexer Indexable(Expr<PosInfo> ast,
                                        ITypeIndexable indexable,
                                        Expr thisExpr,
                                        IReadOnlyList<Expr> parameters,
                                        PosInfo posInfo)
        {
            // Same arity check and per-argument conversion as Invokeable, with the chosen
            // indexable recorded on the node.
            if (parameters.Count != indexable.ArgTypes.Count)
                throw new EvaluationException($"Parameter number mismatch: Expected {indexable.ArgTypes.Count} got {parameters.Count}.", posInfo);

            var convertedParameters = parameters.Select((p, i) => IdentifierInfo.TypeConverterDefinition.ConvertExpressionToMatchExpectedType(indexable.ArgTypes[i], p, $"parameter number {i + 1}")).ToList();
            return new Expr.Indexer(ast, thisExpr, convertedParameters, indexable.ReturnType, posInfo)
            {
                SelectedIndexable = indexable
            };
        }

        /// <inheritdoc />
        public Expr Lambda(Expr<PosInfo>.Lambda l, IReadOnlyList<string> parameters, Expr<PosInfo> expr)
        {
            // In untyped mode, the body is converted at once with every parameter typed Unknown,
            // since no method will bind it later.
            if (IdentifierInfo == null)
            {
                return new Expr.Lambda(l, parameters.Select(p => new Expr.Lambda.LambdaParameter(p, ExpressionType.UnknownType)), expr.Reduce(this), ExpressionType.UnknownType, l.extra);
            }
            // With a resolver, parameter types are unknown until the enclosing invocation supplies
            // them, so the raw syntax-tree body is kept inside an UnboundLambda.
            return new Expr.UnboundLambda(l, parameters.ToList(), expr, l.extra);
        }

        /// <inheritdoc />
        public Expr IfThenElse(Expr<PosInfo>.IfThenElse ifElse, Expr condition, Expr trueExpr, Expr falseExpr)
        {
            if (IdentifierInfo == null) return new Expr.IfThenElse(ifElse, condition, trueExpr, falseExpr, ExpressionType.UnknownType, ifElse.Extra);
            // Finding a common ancestor of bool and the condition type is used as a check. If the
            // bool side would need a converter, the common type is not bool, and the condition is
            // rejected.
            var condCons = IdentifierInfo.TypeConverterDefinition.GetCommonAncestorTypeConverter(ExpressionType.BoolType, condition.Info.Type);
            if (condCons == null || condCons.LeftIsConverter)
                throw new EvaluationException($"Expected subexpression '{ifElse.condExpr.Print()}' to be of type bool, but got '{condition.Info.Type}'.", ifElse.condExpr.Extra);
            var cons = IdentifierInfo.TypeConverterDefinition
                        .GetCommonAncestorTypeConverter(trueExpr.Info.Type, falseExpr.Info.Type);
            if (cons != null)
                return new Expr.IfThenElse(ifElse, condCons.Right(condition), cons.Left(trueExpr), cons.Right(falseExpr), cons.ExpressionType, ifElse.Extra);
            // The error's position spans from the true branch to the false branch.
            throw new EvaluationException($"The expression '{ifElse.trueExpr.Print()}' of type {trueExpr.Info.Type} and the expression '{ifElse.falseExpr.Print()}' of type {falseExpr.Info.Type} cannot be safely converted into a common type.", PosInfo.CombinePositions(ifElse.trueExpr.Extra, ifElse.falseExpr.Extra));
        }

        /// <inheritdoc />
        public Expr ObjectInitializer(Expr<PosInfo>.ObjectInitializer objectInitializer, IReadOnlyList<(string, Expr)> assignments)
        {
            // In untyped mode, assignments are kept as given, with Unknown type and no check of
            // the type name.
            if (IdentifierInfo == null) return new Expr.ObjectInitializer(objectInitializer, objectInitializer.typeName, assignments.ToList(), ExpressionType.UnknownType, objectInitializer.Extra);
            // Record types are checked before set types, so a name registered as both is treated
            // as a record.
            if (IdentifierInfo.IsRecordType(objectInitializer.typeName))
            {
                var rec = IdentifierInfo.GetRecordType(objectInitializer.typeName);

                List<(string, Expr)> convertedAssignments = new List<(string, Expr)>(assignments.Count);
                foreach (var (varName, valueExpr) in assignments)
                {
                    if (!rec.IsProperty(varName))
                        throw new EvaluationException($"Unknown property '{varName}' for record type '{objectInitializer.typeName}'.", objectInitializer.assignments.FirstOrDefault(a => a.Item1 == varName)?.Item4);

                    var varExpr = rec.GetProperty(varName);
                    // Each value is converted to the property's declared type, and the context
                    // text names the property and record for error messages.
                    var converted = IdentifierInfo.TypeConverterDefinition.ConvertExpressionToMatchExpectedType(varExpr.Type, valueExpr, $"Property '{varExpr.Name}' for record type '{rec.Name}'");

                    // The duplicate check runs after conversion, so a conversion error in a
                    // repeated assignment is reported before the duplicate.
                    CheckForDuplets(varName, "property", "record", convertedAssignments, objectInitializer);

                    convertedAssignments.Add((varName, converted));
                }
                // The node takes the record's own name and the record as its type, so the result
                // is typed as that record.
                return new Expr.ObjectInitializer(objectInitializer, rec.Name, convertedAssignments, rec, objectInitializer.Extra);
            }
            else if (IdentifierInfo.IsSetType(objectInitializer.typeName))
            {
                var set = IdentifierInfo.GetSetType(objectInitializer.typeName);
                List<(string, Expr)> convertedAssignments = new List<(string, Expr)>(assignments.Count);
                foreach (var (varName, valueExpr) in assignments)
                {
                    // Each assigned name must be an item of the set's enumeration.
                    if (!set.Enumeration.IsItem(varName))
                        throw new EvaluationException($"Unknown item '{varName}' for set type '{objectInitializer.typeName}'.", objectInitializer.assignments.FirstOrDefault(a => a.Item1 == varName)?.Item4);

                    var enumItem = set.Enumeration.GetItem(varName);
                    // Every item value is converted to bool, since a set initializer states for
                    // each item whether it is included.
                    var converted = IdentifierInfo.TypeConverterDefinition.ConvertExpressionToMatchExpectedType(ExpressionType.BoolType, valueExpr, $"Enum item with value = '{enumItem.Value}', for set type '{set.Name}'");

                    CheckForDuplets(varName, "enum item", "set", convertedAssignments, objectInitializer);

                    convertedAssignments.Add((varName, converted));
                }
                return new Expr.ObjectInitializer(objectInitializer, set.Name, convertedAssignments, set, objectInitializer.Extra);
            }
            else
            {
                // Raised for a type name that is neither a record nor a set type; the error
                // carries no position.
                throw new EvaluationException("Object initialization not defined for '" + objectInitializer.typeName + "'.", (PosInfo)null);
            }
        }

        private static void CheckForDuplets(string varName, string itemType, string typeName, List<(string, Expr)> convertedAssignments, Expr<PosInfo>.ObjectInitializer objectInitializer)
        {
            // A linear scan of the assignments accepted so far; the error points at the last
            // syntax-tree assignment with the repeated name.
            if (convertedAssignments.Any(ca => ca.Item1 == varName))
                throw new EvaluationException($"The {itemType} '{varName}' is assigned more than once in the {typeName} type '{objectInitializer.typeName}'.", objectInitializer.assignments.LastOrDefault(a => a.Item1 == varName)?.Item4);
        }

        /// <summary>
        /// Get the string text for the given unary operator.
        /// </summary>
        public static string GetUnaryOperatorString(UnaryOperator u)
        {
            // Only used to build error messages; an unrecognised operator yields an empty string
            // rather than an error.
            string op = "";
            if (u.IsNot) op = "'!'";
            else if (u.IsUMinus) op = "'-'";
            else if (u.IsUPlus) op = "'+'";
            return op;
        }

        /// <summary>
        /// Get the string text for the given binary operator.
        /// </summary>
        public static string GetBinaryOperatorString(BinaryOperator b)
        {
            // Text for error messages only; an unrecognised operator yields an empty string.
            string op = "";
            if (b.IsAnd) op = "'&&' / AND";
            else if (b.IsOr) op = "'||' / OR";
            else if (b.IsLess) op = "'<' / LT";
            else if (b.IsLessOrEqual) op = "'<=' / LTE";
            else if (b.IsGreater) op = "'>' / GT";
            else if (b.IsGreaterOrEqual) op = "'>=' / GTE";
            else if (b.IsEqual) op = "'=' / EQ";
            else if (b.IsNotEqual) op = "'!=' / NEQ";
            else if (b.IsPlus) op = "'+'";
            else if (b.IsMinus) op = "'-'";
            else if (b.IsMult) op = "'*'";
            else if (b.IsDiv) op = "'/'";
            else if (b.IsNullCoalesce) op = "??";
            return op;
        }

        /// <summary>
        /// Convert the given unary operator from the F2 abstraction syntax tree to
        /// a unary operator in the expression converter.
        /// </summary>
        public static Expr.Unary.UnaryOperator GetUnaryOperator(UnaryOperator u)
        {
            // Strict counterpart of GetUnaryOperatorString: an unrecognised operator throws, with
            // no position.
            if (u.IsNot) return Expr.Unary.UnaryOperator.Not;
            else if (u.IsUMinus) return Expr.Unary.UnaryOperator.UMinus;
            else if (u.IsUPlus) return Expr.Unary.UnaryOperator.UPlus;
            else throw new EvaluationException(string.Format("Unknown unary operator " + u.ToString() + " found."), (PosInfo)null);
        }

        /// <summary>
        /// Convert the given binary operator from the F2 abstraction syntax tree to
        /// a binary operator in the expression converter.
        /// </summary>
        public static Expr.Binary.BinaryOperator GetBinaryOperator(BinaryOperator b)
        {
            // Same mapping order as GetBinaryOperatorString; an unrecognised operator throws, with
            // no position.
            if (b.IsAnd) return Expr.Binary.BinaryOperator.And;
            else if (b.IsOr) return Expr.Binary.BinaryOperator.Or;
            else if (b.IsLess) return Expr.Binary.BinaryOperator.Less;
            else if (b.IsLessOrEqual) return Expr.Binary.BinaryOperator.LessOrEqual;
            else if (b.IsGreater) return Expr.Binary.BinaryOperator.Greater;
            else if (b.IsGreaterOrEqual) return Expr.Binary.BinaryOperator.GreaterOrEqual;
            else if (b.IsEqual) return Expr.Binary.BinaryOperator.Equal;
            else if (b.IsNotEqual) return Expr.Binary.BinaryOperator.NotEqual;
            else if (b.IsPlus) return Expr.Binary.BinaryOperator.Plus;
            else if (b.IsMinus) return Expr.Binary.BinaryOperator.Minus;
            else if (b.IsMult) return Expr.Binary.BinaryOperator.Mult;
            else if (b.IsDiv) return Expr.Binary.BinaryOperator.Div;
            else if (b.IsNullCoalesce) return Expr.Binary.BinaryOperator.NullCoalesce;
            throw new EvaluationException(string.Format($"Unknown binary operator {b} found."), (PosInfo)null);
        }

        private Expr BindOptionalLambdaParameters(string methodName, Expr expr, List<ExpressionType> parameterTypes)
        {
            // Only unbound lambdas are bound here; any other argument is returned unchanged
            // whatever parameterTypes holds.
            if (expr is Expr.UnboundLambda unboundLambda)
            {
                if (parameterTypes == null)
                    throw new EvaluationException("Method '" + methodName + "' received a lambda expression as parameter, when it was not excepted.", (PosInfo)null);
                return BindLambdaParameters(unboundLambda, parameterTypes);
            }
            return expr;
        }

        /// <summary>
        /// <para>Binds the given lambda parameters (with a potentially undefined type until this point) to types
        /// creating a <see cref="Expr.Lambda"/> from the <see cref="Expr.UnboundLambda"/>
        /// and the any parameter types given.</para>
        /// <para>The correct amount of parameters must be given, meaning that the parameterTypes list has the
        /// same length as the number of parameters belonging to the lambda.</para>
        /// </summary>
        /// <exception cref="EvaluationException">If the amount of parameters given does not match the number of parameters the lambda expression accepts.</exception>
        /// <param name="lambda">The unbound lambda given as a parameter when invoking a method.</param>
        /// <param name="parameterTypes">Parameters for the lambda.</param>
        public Expr.Lambda BindLambdaParameters(Expr.UnboundLambda lambda, IReadOnlyList<ExpressionType> parameterTypes)
        {
            // The counts must match, since every parameter name is paired with the type at the
            // same index; for example, two names and one type throw.
            if (lambda.Item1.Count != parameterTypes.Count)
                throw new EvaluationException($"The lambda expression is expected to have {parameterTypes.Count} parameter(s), but got {lambda.Item1.Count}", (PosInfo)null);

            // The outer scope is saved so that the finally block can restore it whether binding
            // succeeds or throws.
            var oldScope = IdentifierInfo;
            try
            {
                // Parameters are declared in a child scope, so they are visible while the body is
                // converted but not after.
                IdentifierInfo = IdentifierInfo.CreateNewScope();
                List<Expr.Lambda.LambdaParameter> newParams = new List<Expr.Lambda.LambdaParameter>();
                for (var i = 0; i < lambda.Item1.Count; i++)
                {
                    var paramName = lambda.Item1[i];
                    // Checked against the enclosing scope, so a nested lambda reusing an outer
                    // lambda's parameter name throws an ArgumentException, not an
                    // EvaluationException.
                    if (oldScope.IsLambdaParameter(paramName))
                        throw new System.ArgumentException("The lambda parameter '" + paramName + "' has been defined more than once inside a lambda expression.");

                    // Declare the types
                    IdentifierInfo.DeclareLambdaParameter(paramName, parameterTypes[i]);

                    newParams.Add(new Expr.Lambda.LambdaParameter(lambda.Item1[i], parameterTypes[i]));
                }

                // The body is converted with this converter while the child scope is active, so
                // Identifier resolves the new parameters. Lambdas nested in the body are bound
                // recursively through further invocations.
                Expr expr = lambda.Item2.Reduce(this);

                // Build expression info
                return new Expr.Lambda(lambda.AST, newParams, expr, new LambdaType(newParams.Select(p => p.Type).ToList(), expr.Info.Type), lambda.Info.PosInfo);
            }
            finally
            {
                // Restoring here keeps parameter declarations from a failed or finished binding
                // from leaking into later conversions that share this converter.
                IdentifierInfo = oldScope;
            }
        }
    }
}
