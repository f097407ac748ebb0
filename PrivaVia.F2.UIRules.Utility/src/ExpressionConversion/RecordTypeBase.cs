/*
 * Defines the typed expression tree produced when script expressions are converted, plus the
 * environment that conversion consults. ConstantValue wraps literal values of six kinds; each kind
 * has a default instance and an untyped Item view. ConvertEnvironment bundles identifier
 * declarations with method, class-type and reference-type repositories and a type converter.
 * PushScope chains a new environment onto the current one and PopScope walks back to it. Each Expr
 * node keeps the AST node it came from and an ExpressionInfo holding its result type, a constant
 * flag mostly derived from its children, and a position. UnboundLambda keeps a raw AST body until
 * a method call supplies types, and Lambda then holds the typed body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static PrivaVia.F2.UIRules.Utility.ExpressionConversion.Extensions;
using PrivaVia.F2.UIRules.Utility.Types;
using CuttingEdge.Conditions;

namespace PrivaVia.F2.UIRules.Utility.ExpressionConversion
{
    #region Public Types

    /// <summary>
    /// Item boxes the typed Value, so callers can read any constant without knowing which subtype
    /// they hold.
    /// </summary>
    public abstract class ConstantValue
    {
        #region Public Properties

        public abstract object Item { get; }

        #endregion

        #region Subtypes

        public class Bool : ConstantValue
        {
            public const bool DefaultValue = false;
            /// <summary>
            /// Each read of Default constructs a fresh instance, so no two callers share a default
            /// object.
            /// </summary>
            public static Bool Default => new Bool(DefaultValue);
            public bool Value { get; protected set; }
            /// <summary>
            /// Item boxes the bool, so comparing two Items with == compares references rather than
            /// values; use Equals.
            /// </summary>
            public override object Item => this.Value;

            public Bool(bool value) => this.Value = value;
        }

        public class Long : ConstantValue
        {
            public const long DefaultValue = 0;
            public static Long Default => new Long(DefaultValue);
            public long Value { get; protected set; }
            public override object Item => this.Value;

            public Long(long value) => this.Value = value;
        }

        public class Decimal : ConstantValue
        {
            public const decimal DefaultValue = 0;
            public static Decimal Default => new Decimal(DefaultValue);
            public decimal Value { get; protected set; }
            public override object Item => this.Value;

            public Decimal(decimal value) => this.Value = value;
        }

        public class Double : ConstantValue
        {
            public const double DefaultValue = 0;
            public static Double Default => new Double(DefaultValue);
            public double Value { get; protected set; }
            public override object Item => this.Value;

            public Double(double value) => this.Value = value;
        }

        /// <summary>
        /// Inside ConstantValue the nested name String hides System.String, which is why the
        /// members use the string keyword.
        /// </summary>
        public class String : ConstantValue
        {
            /// <summary>
            /// The default string is empty, not null.
            /// </summary>
            public const string DefaultValue = "";
            public static String Default => new String(DefaultValue);
            public string Value { get; protected set; }
            public override object Item => this.Value;

            public String(string value) => this.Value = value;
        }

        public class DateTime : ConstantValue
        {
            /// <summary>
            /// This is static readonly rather than const because DateTime cannot be a C# constant.
            /// The nested DateTime name hides System.DateTime here, so the system type must be
            /// spelled out in full.
            /// </summary>
            public static readonly System.DateTime DefaultValue = new System.DateTime(1900, 1, 1);
            public static DateTime Default => new DateTime(DefaultValue);
            public System.DateTime Value { get; protected set; }
            public override object Item => this.Value;

            public DateTime(System.DateTime value) => this.Value = value;
        }

        #endregion
    }

    public class ConvertEnvironment
    {
        #region Constructors

        public ConvertEnvironment(
            IIdentifierDeclarations identifierDeclarations,
            Methods.IMethodRepository methods,
            IClassTypeRepository classTypes,
            IReferenceTypeRepository referenceTypes,
            ExpressionTypeConverter typeConverter,
            ConvertEnvironment previousScope)
        {
            this.IdentifierDeclarations = identifierDeclarations;
            this.Methods = methods;
            this.ClassTypes = classTypes;
            this.ReferenceTypes = referenceTypes;
            this.TypeConverter = typeConverter;
            this.PreviousScope = previousScope;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Only the identifier declarations get a new scope. The method, class-type and
        /// reference-type repositories and the type converter are shared by reference with the
        /// parent, and the parent is recorded so PopScope can return to it.
        /// </summary>
        public ConvertEnvironment PushScope()
        {
            return new ConvertEnvironment(this.IdentifierDeclarations.CreateNewScope(), this.Methods, this.ClassTypes, this.ReferenceTypes, this.TypeConverter, this);
        }

        /// <summary>
        /// Declarations are not undone; the earlier environment object is simply handed back. On
        /// the outermost environment this returns whatever was passed as previousScope, so each pop
        /// should match an earlier PushScope.
        /// </summary>
        public ConvertEnvironment PopScope()
        {
            return this.PreviousScope;
        }

        bool NameInReferenceTypes(string name) => this.ReferenceTypes.HasReferenceType(name);

        bool NameInClassTypes(string name) => this.ClassTypes.HasClassType(name);

        bool NameInIdentifierDeclarations(string name) =>
            this.IdentifierDeclarations.IsDeclaredTypeName(name) || this.IdentifierDeclarations.IsIdentifier(name);

        /// <summary>
        /// A name counts as free only if it is neither an identifier nor a declared type name in
        /// the current declarations, and is not a class type or a reference type.
        /// </summary>
        bool NameFree(string name) => !this.NameInIdentifierDeclarations(name) && !this.NameInClassTypes(name) && !this.NameInReferenceTypes(name);

        /// <summary>
        /// Returns false without declaring anything when the name clashes with any of those four
        /// sets. Otherwise it declares a Property and reports success only if DeclareProperty
        /// returned a non-null result.
        /// </summary>
        public bool TryDeclareVariable(string varName, ExpressionType varType)
        {
            if (!this.NameFree(varName))
                return false;

            var p = this.IdentifierDeclarations.DeclareProperty(new Property(varName, varType, false));

            return p != null;
        }

        /// <summary>
        /// Only PropertyMap of the current declarations is consulted. Unlike TryDeclareVariable, no
        /// type-name or repository check is made here.
        /// </summary>
        public bool TryGetVariable(string varName, out Property p)
        {
            return this.IdentifierDeclarations.PropertyMap.TryGetValue(varName, out p);
        }

        /// <summary>
        /// "void" is handled before the declarations are asked. Any name they cannot parse yields
        /// null rather than an exception, so callers must check for null.
        /// </summary>
        public ExpressionType TranslateTypeName(string typeName)
        {
            if (typeName == "void")
                return ScriptTypes.Void;
            else if (this.IdentifierDeclarations.TryParseTypeName(typeName, out var result))
                return result;
            else
                return null;
        }

        #endregion

        #region Public Properties

        public IIdentifierDeclarations IdentifierDeclarations { get; }
        public Methods.IMethodRepository Methods { get; }
        public IClassTypeRepository ClassTypes { get; }
        public IReferenceTypeRepository ReferenceTypes { get; }
        public ExpressionTypeConverter TypeConverter { get; }

        /// <summary>
        /// Private, so the parent scope can be reached only through PopScope.
        /// </summary>
        private ConvertEnvironment PreviousScope { get; }

        #endregion
    }

    /// <summary>
    /// Base of every converted node. The constructor rejects a null info through
    /// CuttingEdge.Conditions, so every node has type, constancy and position available.
    /// </summary>
    public abstract class Expr
    {
        #region Constructors

        public Expr(ExpressionInfo info)
        {
            Condition.Requires(info, nameof(info)).IsNotNull();
            this.Info = info;

        }

        #endregion

        #region Public Properties

        public ExpressionInfo Info { get; protected set; }
        public abstract AST.Expr<PosInfo> AST { get; }

        #endregion

        #region Subtypes

        /// <summary>
        /// A Constant is always flagged constant, whatever its type.
        /// </summary>
        public class Constant : Expr
        {
            #region Constructors

            public Constant(AST.Expr<PosInfo> ast, ConstantValue value, ExpressionType type, PosInfo posInfo) : base(new ExpressionInfo(type, true, posInfo))
            {
                
                this.AST = ast;
                this.Item = value;
            }

            #endregion

            #region Public Properties

            public ConstantValue Item { get; protected set; }
            public override AST.Expr<PosInfo> AST { get; } 
            #endregion
        }

        /// <summary>
        /// The info is taken as given, so whether an identifier counts as constant is decided by
        /// the caller.
        /// </summary>
        public class Identifier : Expr
        {
            #region Constructors

            public Identifier(AST.Expr<PosInfo> ast, string id, ExpressionInfo info) : base(info)
            {
                
                this.AST = ast;
                this.Item = id;
            }

            #endregion

            #region Public Properties

            public string Item { get; protected set; }
            public override AST.Expr<PosInfo> AST { get; } 
            #endregion
        }

        public class ConvertTo : Expr
        {
            #region Constructors

            /// <summary>
            /// Only the type changes; constancy and position are copied from the wrapped
            /// expression.
            /// </summary>
            public ConvertTo(Expr sub, ExpressionType type) : base(new ExpressionInfo(type, sub.Info.IsConstantExpr, sub.Info.PosInfo))
            {
                
                this.Item1 = sub;
            }

            #endregion

            #region Public Properties

            public Expr Item1 { get; protected set; }
            public override AST.Expr<PosInfo> AST => this.Item1.AST; // We just use the sub expression AST

            #endregion
        }

        public class Unary : Expr
        {
            #region Constructors

            /// <summary>
            /// Constant exactly when the operand is; the position is passed separately from the
            /// operand's.
            /// </summary>
            public Unary(AST.Expr<PosInfo> ast, UnaryOperator op, Expr sub, ExpressionType type, PosInfo posInfo) : base(new ExpressionInfo(type, sub.Info.IsConstantExpr, posInfo))
            {
                
                this.AST = ast;
                this.Item1 = op;
                this.Item2 = sub;
            }

            #endregion

            #region Subtypes

            public enum UnaryOperator
            {
                Not,
                UPlus,
                UMinus
            }

            #endregion

            #region Public Properties

            public UnaryOperator Item1 { get; protected set; }
            public Expr Item2 { get; protected set; }
            public override AST.Expr<PosInfo> AST { get; }

            #endregion
        }

        public class Binary : Expr
        {
            #region Constructors

            /// <summary>
            /// Constant only if both operands are. For example, 2 + 3 is constant, but 2 + x with a
            /// non-constant identifier x is not.
            /// </summary>
            public Binary(AST.Expr<PosInfo> ast, Expr left, BinaryOperator op, Expr right, ExpressionType type, PosInfo posInfo) : base(new ExpressionInfo(type, left.Info.IsConstantExpr && right.Info.IsConstantExpr, posInfo))
            {
                
                this.AST = ast;
                this.Item1 = left;
                this.Item2 = op;
                this.Item3 = right;
            }

            #endregion

            #region Subtypes

            public enum BinaryOperator
            {
                And,
                Or,
                Equal,
                NotEqual,
                Greater,
                GreaterOrEqual,
                Less,
                LessOrEqual,
                Plus,
                Minus,
                Mult,
                Div,
                NullCoalesce
            }

            #endregion

            #region Public Properties

            public Expr Item1 { get; protected set; }
            public BinaryOperator Item2 { get; protected set; }
            public Expr Item3 { get; protected set; }
            public override AST.Expr<PosInfo> AST { get; } 
            #endregion
        }

        public class MemberAccess : Expr
        {
            #region Constructors

            public MemberAccess(AST.Expr<PosInfo> ast, Expr left, string right, ExpressionInfo info) : base(info)
            {
                
                this.AST = ast;
                this.Item1 = left;
                this.Item2 = right;
            }

            /// <summary>
            /// Derives constancy from the left side alone, so a member of a constant expression is
            /// itself treated as constant; the other constructor lets the caller decide.
            /// </summary>
            public MemberAccess(AST.Expr<PosInfo> ast, Expr left, string right, ExpressionType type, PosInfo posInfo) : this(ast, left, right, new ExpressionInfo(type, left.Info.IsConstantExpr, posInfo)) { }

            #endregion

            #region Public Properties

            public Expr Item1 { get; protected set; }
            public string Item2 { get; protected set; }
            public override AST.Expr<PosInfo> AST { get; } 
            #endregion
        }

        public class Invocation : Expr
        {
            #region Constructors

            /// <summary>
            /// Constant only if the source and every argument are. All returns true on an empty
            /// list, so a zero-argument call on a constant source counts as constant.
            /// </summary>
            public Invocation(AST.Expr<PosInfo> ast, Expr source, IReadOnlyList<Expr> parameters,
                ExpressionType type, PosInfo posInfo) : base(new ExpressionInfo(type,
                    source.Info.IsConstantExpr && parameters.All(p => p.Info.IsConstantExpr), posInfo))
            {
                this.AST = ast;
                this.Item1 = source;
                this.Item2 = parameters;
            }

            #endregion

            #region Public Properties

            public Expr Item1 { get; }
            public IReadOnlyList<Expr> Item2 { get; }

            /// <summary>
            /// Not set by the constructor; it stays null until a later step assigns the chosen
            /// invokable.
            /// </summary>
            public Calculation.Types.Interfaces.ITypeInvokable SelectedInvokable { get; set; }
            public override AST.Expr<PosInfo> AST { get; }
            #endregion
        }

        public class Indexer : Expr
        {
            #region Constructors

            /// <summary>
            /// Constancy follows the same rule as Invocation: the source and every index argument
            /// must be constant, and an empty argument list leaves it to the source alone.
            /// </summary>
            public Indexer(AST.Expr<PosInfo> ast, Expr source, IReadOnlyList<Expr> parameters,
                ExpressionType type, PosInfo posInfo) : base(new ExpressionInfo(type,
                    source.Info.IsConstantExpr && parameters.All(p => p.Info.IsConstantExpr), posInfo))
            {
                this.AST = ast;
                this.Item1 = source;
                this.Item2 = parameters;
            }

            #endregion

            #region Public Properties

            public Expr Item1 { get; }
            public IReadOnlyList<Expr> Item2 { get; }

            /// <summary>
            /// Not set by the constructor; it stays null until a later step assigns the chosen
            /// indexable.
            /// </summary>
            public Calculation.Types.Interfaces.ITypeIndexable SelectedIndexable { get; set; }
            public override AST.Expr<PosInfo> AST { get; }
            #endregion
        }

        // This type of unbound lambda expression is paired with a method call. The
        // types of the lambda parameters and body are not know, and method calls
        // typically determine these. They are however needed for type checking and
        // processing the expression. This lambda type is the first part of the
        // merging process.
        public class UnboundLambda : Expr
        {
            #region Constructors

            /// <summary>
            /// Carries UnknownType and is always flagged constant. Only parameter names and the raw
            /// AST body are kept, because types are not yet known.
            /// </summary>
            public UnboundLambda(AST.Expr<PosInfo> ast, IReadOnlyList<string> parameters, AST.Expr<PosInfo> body, PosInfo posInfo) :
                base(new ExpressionInfo(ExpressionType.UnknownType, true, posInfo))
            {
                this.AST = ast;
                this.Item1 = parameters;
                this.Item2 = body;
            }

            #endregion

            #region Public Properties

            public IReadOnlyList<string> Item1 { get; protected set; }
            public AST.Expr<PosInfo> Item2 { get; protected set; }
            public override AST.Expr<PosInfo> AST { get; } 
            #endregion
        }

        // Bound lambda, after the types of the parameters and the body has
        // been determined
        public class Lambda : Expr
        {
            #region Constructors

            /// <summary>
            /// Constancy comes from the body alone. ToArray enumerates the parameters once here, so
            /// later changes to the caller's sequence do not reach this node.
            /// </summary>
            public Lambda(AST.Expr<PosInfo> ast, IEnumerable<LambdaParameter> parameters, Expr body, ExpressionType type, PosInfo posInfo) : base(new ExpressionInfo(type, body.Info.IsConstantExpr, posInfo))
            {
                
                this.AST = ast;
                this.Item1 = parameters.ToArray();
                this.Item2 = body;
            }

            #endregion

            #region Subtypes

            public class LambdaParameter
            {
                #region Constructors

                public LambdaParameter(string name, ExpressionType type)
                {
                    // Throws on a null or empty name or a null type, so ToString and later lookups
                    // can rely on both.
                    Condition.Requires(name, nameof(name)).IsNotNullOrEmpty();
                    Condition.Requires(type, nameof(type)).IsNotNull();

                    this.Name = name;
                    this.Type = type;
                }

                #endregion

                #region Public Methods

                public override string ToString()
                {
                    // Formats as name and type separated by a colon, for example "x:" followed by
                    // the type's own text.
                    return $"{this.Name}:{this.Type}";
                }

                #endregion

                #region Public Properties

                public string Name { get; protected set; }

                public ExpressionType Type { get; protected set; }

                /// <summary>
                /// The only publicly settable member; the constructor leaves it null.
                /// </summary>
                public string Parent { get; set; }

                #endregion
            }

            #endregion

            #region Public Properties

            public IReadOnlyList<LambdaParameter> Item1 { get; protected set; }
            public Expr Item2 { get; protected set; }
            public override AST.Expr<PosInfo> AST { get; } 
            #endregion
        }

        public class IfThenElse : Expr
        {
            #region Constructors

            /// <summary>
            /// Constant only if the condition and both branches are all constant; a constant
            /// condition alone is not enough.
            /// </summary>
            public IfThenElse(AST.Expr<PosInfo> ast, Expr condition, Expr trueExpr, Expr falseExpr, ExpressionType type, PosInfo posInfo) : base(new ExpressionInfo(type,
                condition.Info.IsConstantExpr
                && trueExpr.Info.IsConstantExpr
                && falseExpr.Info.IsConstantExpr, posInfo))
            {
                
                this.AST = ast;
                // Inside IfThenElse the name Condition refers to this property, not to the
                // CuttingEdge.Conditions entry point used by other constructors.
                this.Condition = condition;
                this.TrueExpr = trueExpr;
                this.FalseExpr = falseExpr;
            }

            #endregion

            #region Public Properties

            public Expr Condition { get; }
            public Expr TrueExpr { get; }
            public Expr FalseExpr { get; }
            public override AST.Expr<PosInfo> AST { get; } 
            #endregion
        }
        /// <summary>
        /// Constancy comes from the assigned values alone, so an initializer with no assignments
        /// counts as constant. The type name is kept as the raw string.
        /// </summary>
        public class ObjectInitializer : Expr
        {
            #region Constructors

            public ObjectInitializer(
                AST.Expr<PosInfo> ast, 
                string typeName,
                IReadOnlyList<(string IdentifierName, Expr AssignExpr)> assignments,
                ExpressionType type, 
                PosInfo posInfo
            ) : base(new ExpressionInfo(type,
                assignments.All(t => t.AssignExpr.Info.IsConstantExpr), posInfo))
            {
                this.AST = ast;
                this.TypeName = typeName;
                this.Assignments = assignments;
            }

            #endregion

            #region Public Properties

            public string TypeName { get; }
            public IReadOnlyList<(string IdentifierName, Expr AssignExpr)> Assignments { get; }

            public override AST.Expr<PosInfo> AST { get; }
            #endregion
        }

        #endregion
    }

    #endregion
}
