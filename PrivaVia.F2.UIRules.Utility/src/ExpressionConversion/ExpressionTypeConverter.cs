/*
 * Decides, for each operator and assignment in the rule language, which pairs of operand types are
 * allowed, what type the result has, and which operand must be wrapped in an Expr.ConvertTo node.
 * Every table maps a left type to a map from right type to a TypeConverter, which carries the
 * result type plus optional left and right wrapping functions; a missing entry means the pair is
 * rejected. The static constructor builds the fixed tables for numbers, text, bool, dates and time
 * spans. Each instance adds rows for the enumeration, set, list and reference types passed to its
 * constructor. The public lookups pick a table by operator or context and return the matching
 * converter or null.
 */
using System;
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility.Types;
using System.Linq;
using PrivaVia.Collections.Dictionary;
using PrivaVia.Linq.Framework;
using PrivaVia.F2.UIRules.AST;
using CuttingEdge.Conditions;
using SetType = PrivaVia.F2.UIRules.Utility.Types.SetType;

namespace PrivaVia.F2.UIRules.Utility.ExpressionConversion;

public class ExpressionTypeConverter
{    
    /// <summary>
    /// Key comparer for every table, at both levels; it is created first in the static constructor
    /// because every other static table is built with it.
    /// </summary>
    private static readonly IEqualityComparer<ExpressionType> TypesEqualNoNullCheck;

    /// <summary>
    /// Numeric arithmetic rows. Same-type pairs pass unchanged, and an integer mixed with a double
    /// or decimal is widened: Integer with Double gives Double with a left conversion, and Double
    /// with Integer gives Double with a right conversion. Double and Decimal have no row for each
    /// other, so mixing them finds no converter.
    /// </summary>
    private static readonly Dictionary<ExpressionType, Dictionary<ExpressionType, TypeConverter>> BaseNumberTypes;    
    /// <summary>
    /// String and Text combine freely; a mix gives Text, and the String operand is the one
    /// converted to Text.
    /// </summary>
    private static readonly Dictionary<ExpressionType, Dictionary<ExpressionType, TypeConverter>> BaseTextTypes;
    
    /// <summary>
    /// Plus rows: numbers, text, Date plus TimeSpan giving Date, TimeSpan plus Date giving Date,
    /// and TimeSpan plus TimeSpan; there is no Date plus Date row.
    /// </summary>
    private static readonly Dictionary<ExpressionType, Dictionary<ExpressionType, TypeConverter>> PlusCompatibleTypes;
    /// <summary>
    /// Minus rows: numbers, Date minus Date giving TimeSpan, Date minus TimeSpan giving Date, and
    /// TimeSpan minus TimeSpan; text is absent, so subtracting strings finds no converter.
    /// </summary>
    private static readonly Dictionary<ExpressionType, Dictionary<ExpressionType, TypeConverter>> MinusCompatibleTypes;
    
    /// <summary>
    /// Per instance, because it holds rows for the enumeration, set, reference and list types given
    /// to the constructor.
    /// </summary>
    private Dictionary<ExpressionType, Dictionary<ExpressionType, TypeConverter>> NullCoalesceTypes;
    
    /// <summary>
    /// Holds only Bool with Bool; used for not, and, and or.
    /// </summary>
    private static readonly Dictionary<ExpressionType, Dictionary<ExpressionType, TypeConverter>> BoolTypes;
    /// <summary>
    /// Ordering rows: numbers, Date with Date, and TimeSpan with TimeSpan. The numeric rows keep
    /// their numeric result type here, and GetTypeConverterForBinaryOperator turns it into Bool at
    /// lookup.
    /// </summary>
    private static readonly Dictionary<ExpressionType, Dictionary<ExpressionType, TypeConverter>> StaticComparisonCompatibleTypes;
    
    private Dictionary<ExpressionType, Dictionary<ExpressionType, TypeConverter>> EqualCompatibleTypes { get; }
    /// <summary>
    /// Keyed first by the expected (target) type and then by the actual value type; callers accept
    /// a row only when it converts the value side, never the target.
    /// </summary>
    private Dictionary<ExpressionType, Dictionary<ExpressionType, TypeConverter>> AssignableLeftSideTypes { get; }
    /// <summary>
    /// Each builder filters dynamicTypes by kind with OfType and enumerates it more than once. A
    /// type repeated in dynamicTypes makes Dictionary.Add throw an ArgumentException.
    /// </summary>
    public ExpressionTypeConverter(IEnumerable<ExpressionType> dynamicTypes)
    {
        this.EqualCompatibleTypes = CreateEqualCompatibleTypes(dynamicTypes);
        this.AssignableLeftSideTypes = CreateAssignableLeftSideTypes(dynamicTypes);
        this.NullCoalesceTypes = CreateNullCoalesceTypes(dynamicTypes);
    }

    private Dictionary<ExpressionType, Dictionary<ExpressionType, TypeConverter>> CreateNullCoalesceTypes(IEnumerable<ExpressionType> dynamicTypes)
    {
        // Starts from the number and text rows, so a ?? b on those types follows the same widening
        // as arithmetic.
        var results = BaseNumberTypes.Union(BaseTextTypes).ToDictionary(TypesEqualNoNullCheck);

        foreach (var e in dynamicTypes.OfType<EnumerationType>())
        {
            // An enumeration coalesced with itself converts both sides to String. With String or
            // Text on the right, only the enumeration on the left is converted, to String or Text
            // respectively, and the result takes the right-hand type. There is no row with String
            // on the left and an enumeration on the right.
            results.Add(e, new Dictionary<ExpressionType, TypeConverter>(TypesEqualNoNullCheck)
            {
                [e] = new(e, x => new Expr.ConvertTo(x, ExpressionType.StringType), x => new Expr.ConvertTo(x, ExpressionType.StringType)),
                [ExpressionType.StringType] = new(ExpressionType.StringType, (x) => new Expr.ConvertTo(x, ExpressionType.StringType), null),
                [ExpressionType.TextType] = new(ExpressionType.TextType, (x) => new Expr.ConvertTo(x, ExpressionType.TextType), null),
            });

            // Each enumeration also gets a row for the set of that enumeration, which allows only
            // the same set type on the right.
            var setType = new SetType(e);
            results.Add(setType, new Dictionary<ExpressionType, TypeConverter>(TypesEqualNoNullCheck)
            {
                [setType] = new(setType, null, null),
            });
        }

        // References, documents, dates, time spans and lists coalesce only with their own exact
        // type and need no conversion.
        foreach (var r in dynamicTypes.OfType<ReferenceType>())
        {
            results.Add(r, new Dictionary<ExpressionType, TypeConverter>(TypesEqualNoNullCheck)
            {
                [r] = new(r, null, null),
            });
        }
        
        results.Add(ExpressionType.DocumentType, new Dictionary<ExpressionType, TypeConverter>(TypesEqualNoNullCheck)
        {
            [ExpressionType.DocumentType] = new(ExpressionType.DocumentType, null, null),
        });
        
        results.Add(ExpressionType.DateType, new Dictionary<ExpressionType, TypeConverter>(TypesEqualNoNullCheck)
        {
            [ExpressionType.DateType] = new(ExpressionType.DateType, null, null),
        });

        results.Add(ExpressionType.TimeSpanType, new Dictionary<ExpressionType, TypeConverter>(TypesEqualNoNullCheck)
        {
            [ExpressionType.TimeSpanType] = new(ExpressionType.TimeSpanType, null, null),
        });

        foreach (var l in dynamicTypes.OfType<ListType>())
        {
            results.Add(l, new Dictionary<ExpressionType, TypeConverter>(TypesEqualNoNullCheck)
            {
                [l] = new(l, null, null),
            });
        }

        return results;
    }

    private Dictionary<ExpressionType, Dictionary<ExpressionType, TypeConverter>> CreateEqualCompatibleTypes(IEnumerable<ExpressionType> dynamicTypes)
    {
        // Covers text, number, date, time span and bool rows. The number and text rows keep a
        // non-bool result type, which GetTypeConverterForBinaryOperator replaces with Bool.
        var elseClause = BaseTextTypes.Union(StaticComparisonCompatibleTypes).Union(BoolTypes);
        // Phone numbers and e-mail addresses compare only with their own type.
        var nonTextTypes = new Dictionary<ExpressionType, Dictionary<ExpressionType, TypeConverter>>
        {
            [ExpressionType.PhoneNumberType] = new Dictionary<ExpressionType, TypeConverter>
            {
                [ExpressionType.PhoneNumberType] = new(ExpressionType.BoolType, null, null),
            }.ToDictionary(TypesEqualNoNullCheck),
            [ExpressionType.EMailType] = new Dictionary<ExpressionType, TypeConverter>
            {
                [ExpressionType.EMailType] = new(ExpressionType.BoolType, null, null),
            }.ToDictionary(TypesEqualNoNullCheck)
        };

        // Gives the merged rows the no-null-check comparer at both levels before the enumeration
        // rows below are added to them.
        var result = elseClause.Union(nonTextTypes)
            .Select(kvp => kvp.WithValue(d => d.ToDictionary(TypesEqualNoNullCheck)))
            .ToDictionary(TypesEqualNoNullCheck);

        foreach (var e in dynamicTypes.OfType<EnumerationType>())
        {
            // An enumeration compared with itself, String or Text is converted to the text type.
            // For example, enum == Text wraps the left operand in ConvertTo Text.
            result.Add(e, new Dictionary<ExpressionType, TypeConverter>(TypesEqualNoNullCheck)
            {
                [e] = new(ExpressionType.BoolType, (x) => new Expr.ConvertTo(x, ExpressionType.StringType), (x) => new Expr.ConvertTo(x, ExpressionType.StringType)),
                [ExpressionType.StringType] = new(ExpressionType.BoolType, (x) => new Expr.ConvertTo(x, ExpressionType.StringType), null),
                [ExpressionType.TextType] = new(ExpressionType.BoolType, (x) => new Expr.ConvertTo(x, ExpressionType.TextType), null),
            });

            // Mirrored rows let String or Text stand on the left of an enumeration, with the right
            // side converted. These Add calls need the String and Text rows to exist in result,
            // and the BaseTextTypes rows merged above supply them.
            result[ExpressionType.StringType].Add(e, new(ExpressionType.BoolType, null, (x) => new Expr.ConvertTo(x, ExpressionType.StringType)));
            result[ExpressionType.TextType].Add(e, new(ExpressionType.BoolType, null, (x) => new Expr.ConvertTo(x, ExpressionType.TextType)));
        }
        
        // References compare only with the same reference type.
        foreach (var r in dynamicTypes.OfType<ReferenceType>())
        {
            result.Add(r, new Dictionary<ExpressionType, TypeConverter>(TypesEqualNoNullCheck)
            {
                [r] = new(ExpressionType.BoolType, null, null),
            });
        }

        return result;
    }

    private Dictionary<ExpressionType, Dictionary<ExpressionType, TypeConverter>> CreateAssignableLeftSideTypes(IEnumerable<ExpressionType> dynamicTypes)
    {
        // Reuses the text, number and bool rows. Their left-converter entries, such as an Integer
        // target with a Double value, are refused by both callers, so only widening of the value
        // is allowed.
        var elseClause = BaseTextTypes.Union(BaseNumberTypes).Union(BoolTypes);

        // Phone numbers accept String, Text and Integer values, converted on the value side;
        // e-mail accepts String and Text; Date, TimeSpan and Lambda accept only themselves.
        var nonTextTypes = new Dictionary<ExpressionType, Dictionary<ExpressionType, TypeConverter>>
        {
            [ExpressionType.PhoneNumberType] = new Dictionary<ExpressionType, TypeConverter>
            {
                [ExpressionType.PhoneNumberType] = new (ExpressionType.PhoneNumberType, null, null),
                [ExpressionType.StringType] = new(ExpressionType.PhoneNumberType, null, (x) => new Expr.ConvertTo(x, ExpressionType.PhoneNumberType)),
                [ExpressionType.TextType] = new (ExpressionType.PhoneNumberType, null, (x) => new Expr.ConvertTo(x, ExpressionType.PhoneNumberType)),
                [ExpressionType.IntegerType] = new (ExpressionType.PhoneNumberType, null, (x) => new Expr.ConvertTo(x, ExpressionType.PhoneNumberType)),
            }.ToDictionary(TypesEqualNoNullCheck),
            [ExpressionType.EMailType] = new Dictionary<ExpressionType, TypeConverter>
            {
                [ExpressionType.EMailType] = new (ExpressionType.EMailType, null, null),
                [ExpressionType.StringType] = new (ExpressionType.EMailType, null, (x) => new Expr.ConvertTo(x, ExpressionType.EMailType)),
                [ExpressionType.TextType] = new (ExpressionType.EMailType, null, (x) => new Expr.ConvertTo(x, ExpressionType.EMailType)),
            }.ToDictionary(TypesEqualNoNullCheck),
            [ExpressionType.DateType] = new Dictionary<ExpressionType, TypeConverter>
            {
                [ExpressionType.DateType] = new(ExpressionType.DateType, null, null),
            }.ToDictionary(TypesEqualNoNullCheck),
            [ExpressionType.TimeSpanType] = new Dictionary<ExpressionType, TypeConverter>
            {
                [ExpressionType.TimeSpanType] = new(ExpressionType.TimeSpanType, null, null),
            }.ToDictionary(TypesEqualNoNullCheck),
            [ExpressionType.LambdaType] = new Dictionary<ExpressionType, TypeConverter>
            {
                [ExpressionType.LambdaType] = new(ExpressionType.LambdaType, null, null),
            }.ToDictionary(TypesEqualNoNullCheck),
        };

        var result = elseClause.Union(nonTextTypes)
            .Select(kvp => kvp.WithValue(d => d.ToDictionary(TypesEqualNoNullCheck)))
            .ToDictionary(TypesEqualNoNullCheck);

        // Collects one set type per enumeration, so that sets of enumerations get assignment rows
        // even when dynamicTypes lists no such set.
        var setTypes = new List<SetType>();


        foreach (var et in dynamicTypes.OfType<EnumerationType>())
        {
            // One converter is shared by the String and Text entries; it wraps the value in
            // ConvertTo the enumeration type.
            var converter = new TypeConverter(et, null, (x) => new Expr.ConvertTo(x, et));
            result.Add(et, new Dictionary<ExpressionType, TypeConverter>(TypesEqualNoNullCheck)
            {
                [et] = new(et, null, null),
                [ExpressionType.StringType] = converter,
                [ExpressionType.TextType] = converter,
            });
            setTypes.Add(new SetType(et));
        }

        foreach (var l in dynamicTypes.OfType<ListType>())
        {
            result.Add(l, new Dictionary<ExpressionType, TypeConverter>(TypesEqualNoNullCheck)
            {
                [l] = new(l, null, null),
            });
        }

        // The Union with the comparer merges set types listed in dynamicTypes with those derived
        // from enumerations. A set that appears both ways is therefore handled once; otherwise
        // result.Add would throw on the duplicate key.
        foreach (var st in dynamicTypes.OfType<ExpressionType>().Union(setTypes, TypesEqualNoNullCheck).OfType<SetType>())
        {
            // A set target accepts its own type, String, Text, and a single value of its element
            // enumeration, each converted to the set type.
            var converter = new TypeConverter(st, null, (x) => new Expr.ConvertTo(x, st));
            var leftSide = new Dictionary<ExpressionType, TypeConverter>(TypesEqualNoNullCheck)
            {
                [st] = new(st, null, null),
                [ExpressionType.StringType] = converter,
                [ExpressionType.TextType] = converter,
            };
            
            // Only enumerations present in dynamicTypes are matched against st.Enumeration, so a
            // set whose enumeration is not listed gets no element row.
            foreach (var et in dynamicTypes.OfType<EnumerationType>().Where(et => TypesEqualNoNullCheck.Equals(et, st.Enumeration)))
            {
                leftSide.Add(et, converter);
            }
            
            result.Add(st, leftSide);
        }
            
        // References are assignable only from the identical reference type.
        foreach (var r in dynamicTypes.OfType<ReferenceType>())
        {
            var dict = new Dictionary<ExpressionType, TypeConverter>(TypesEqualNoNullCheck)
            {
                [r] = new(r, null, null),
            };
            result.Add(r, dict);
        }

        return result;
    }

    /// <summary>
    /// Two-level lookup: the left type selects the row and the right type selects the entry.
    /// Returns null when either level is missing, which callers treat as an unsupported pair.
    /// </summary>
    private static TypeConverter? GetTypeConverter(Dictionary<ExpressionType, Dictionary<ExpressionType, TypeConverter>> expressionTypeConverter, ExpressionType left, ExpressionType right)
    {
        if (expressionTypeConverter.TryGetValue(left, out var secondByType))
        {
            if (secondByType.TryGetValue(right, out var operationType))
            {
                return operationType;
            }
        }

        return null;
    }

    /// <summary>
    /// Keeps both operand conversions but forces the result to Bool, for the logical, equality and
    /// ordering operators, whose tables hold the operand type.
    /// </summary>
    private static TypeConverter GetBoolTypeConverter(TypeConverter tc)
    {
        return new TypeConverter(ExpressionType.BoolType, tc.Left, tc.Right);
    }

    /// <summary>
    /// Not looks up the operand against Bool in BoolTypes, so only a Bool operand succeeds. Unary
    /// plus and minus look up the operand against Integer in BaseNumberTypes: Integer gives Integer
    /// with no conversion, and Double gives Double with a right converter. Any other operator
    /// throws EvaluationException at the operand's position.
    /// </summary>
    public TypeConverter? GetTypeConverterForUnaryOperator(UnaryOperator u, Expr expr)
    {
        Dictionary<ExpressionType, Dictionary<ExpressionType, TypeConverter>> dict;
        ExpressionType right;
        if (u.IsNot)
        {
            dict = BoolTypes;
            right = ExpressionType.BoolType;
        } else if (u.IsUMinus || u.IsUPlus)
        {
            dict = BaseNumberTypes;
            right = ExpressionType.IntegerType;
        }
        else throw new EvaluationException($"Unknown unary operator " + u + " found.", expr.Info.PosInfo);

        return GetTypeConverter(dict, expr.Info.Type, right);
    }

    /// <summary>
    /// Picks the table for the operator and looks up the left and right operand types. For and, or,
    /// equality and ordering, it replaces the result type with Bool. For example, 3 &lt; 2.5 finds
    /// Integer with Double in the ordering table (result Double, left operand widened) and returns
    /// Bool with the same left widening.
    /// </summary>
    public TypeConverter? GetTypeConverterForBinaryOperator(BinaryOperator b, Expr left, Expr right)
    {
        var isBoolean = false;
        Dictionary<ExpressionType, Dictionary<ExpressionType, TypeConverter>> dict;
        if (b.IsPlus)
            dict = PlusCompatibleTypes;
        else if (b.IsMinus)
            dict = MinusCompatibleTypes;
        else if (b.IsMult || b.IsDiv)
            dict = BaseNumberTypes;
        else if(b.IsNullCoalesce)
            dict = NullCoalesceTypes;
        else if (b.IsAnd || b.IsOr)
        {
            dict = BoolTypes;
            isBoolean = true;
        }
        else if (b.IsEqual || b.IsNotEqual)
        {
            dict = EqualCompatibleTypes;
            isBoolean = true;
        }
        else if (b.IsGreater || b.IsGreaterOrEqual || b.IsLess || b.IsLessOrEqual)
        {
            dict = StaticComparisonCompatibleTypes;
            isBoolean = true;
        }
        else throw new EvaluationException($"Unknown binary operator " + b + " found.", PosInfo.CombinePositions(left.Info.PosInfo, right.Info.PosInfo));

        var converter = GetTypeConverter(dict, left.Info.Type, right.Info.Type);
        // Rewrapping is skipped when no entry exists, so null reaches the caller and marks the
        // pair as not allowed.
        if (isBoolean && converter != null)
            return GetBoolTypeConverter(converter);

        return converter;
    }

    /// <summary>
    /// Identical types always yield a no-conversion converter for that type. Otherwise only number
    /// and text pairs resolve; for example, Integer and Decimal give Decimal with the left side
    /// converted. The merged table is rebuilt on every call.
    /// </summary>
    public TypeConverter? GetCommonAncestorTypeConverter(ExpressionType leftType, ExpressionType rightType)
    {
        if(TypesEqualNoNullCheck.Equals(leftType, rightType)) return new TypeConverter(leftType, null, null);
        var dict = BaseNumberTypes.Union(BaseTextTypes).ToDictionary(TypesEqualNoNullCheck);
        return GetTypeConverter(dict, leftType, rightType);
    }
    
    /// <summary>
    /// Returns the expression unchanged when its type already matches, wraps it in ConvertTo when
    /// the assignment table has a value-side converter, and throws otherwise. For example, expected
    /// Double with actual Integer finds a right converter and yields ConvertTo(expr, Double), while
    /// expected Integer with actual Double finds only a left converter and throws.
    /// </summary>
    public Expr ConvertExpressionToMatchExpectedType(ExpressionType expectedType, Expr exprType, string? errorContext)
    {
        // early exit in the case where the types are actually good
        // otherwise, check with the type converter
        if (exprType.Info.Type == expectedType || Equals(exprType.Info.Type, expectedType))
            return exprType; 

        var dict = AssignableLeftSideTypes;
        // The target type is the outer key and the expression's type is the inner key.
        var typeConverter = GetTypeConverter(dict, expectedType, exprType.Info.Type);

        // A row that converts the target side is treated the same as a missing row. errorContext,
        // when not null, is prefixed to the message.
        if (typeConverter == null || typeConverter.LeftIsConverter)
        {
            throw new EvaluationException(
                (errorContext != null ? "Error context: " + errorContext + ". " : "") +
                $"The expression '{exprType.Print()}' was type {exprType.Info.Type}, which is not compatible with the type {expectedType} in the context.", exprType.Info.PosInfo);
        }
        else
        {
            // The node is built directly from expectedType rather than by calling the stored
            // converter function.
            return typeConverter.RightIsConverter ? new Expr.ConvertTo(exprType, expectedType) : exprType;
        }
    }

    /// <summary>
    /// Applies the same acceptance rule as ConvertExpressionToMatchExpectedType, but to bare types
    /// and without the early equality exit. Two equal types pass only when the assignment table has
    /// a same-type row for them.
    /// </summary>
    public bool CanConvertToExpectedType(ExpressionType expectedType, ExpressionType actualType)
    {
        var typeConverter = GetTypeConverter(this.AssignableLeftSideTypes, expectedType, actualType);
        return typeConverter != null && typeConverter.LeftIsConverter == false;
    }

    /// <summary>
    /// Builds the tables in dependency order: the comparer first, then the number and text rows,
    /// then the tables composed from them.
    /// </summary>
    static ExpressionTypeConverter()
    {
        TypesEqualNoNullCheck = new ExpressionTypeNoNullCheckEqualityComparer();
        BaseNumberTypes = new Dictionary<ExpressionType, Dictionary<ExpressionType, TypeConverter>>
        {
            [ExpressionType.IntegerType] = new Dictionary<ExpressionType, TypeConverter>
            {
                // second elem is the type, 1st is the void/cast from secondelem to firstelem
                [ExpressionType.IntegerType] = new(ExpressionType.IntegerType, null, null),
                [ExpressionType.DoubleType] = new(ExpressionType.DoubleType, (x) => new Expr.ConvertTo(x, ExpressionType.DoubleType), null),
                [ExpressionType.DecimalType] = new(ExpressionType.DecimalType, (x) => new Expr.ConvertTo(x, ExpressionType.DecimalType), null),
            }.ToDictionary(TypesEqualNoNullCheck),
            [ExpressionType.DoubleType] = new Dictionary<ExpressionType, TypeConverter>
            {
                [ExpressionType.DoubleType] = new(ExpressionType.DoubleType, null, null),
                [ExpressionType.IntegerType] = new(ExpressionType.DoubleType, null, (x) => new Expr.ConvertTo(x, ExpressionType.DoubleType)),
            }.ToDictionary(TypesEqualNoNullCheck),
            [ExpressionType.DecimalType] = new Dictionary<ExpressionType, TypeConverter>
            {
                [ExpressionType.DecimalType] = new(ExpressionType.DecimalType, null, null),
                [ExpressionType.IntegerType] = new(ExpressionType.DecimalType, null, (x) => new Expr.ConvertTo(x, ExpressionType.DecimalType)),
            }.ToDictionary(TypesEqualNoNullCheck)
        }.ToDictionary(TypesEqualNoNullCheck);

        BaseTextTypes = new Dictionary<ExpressionType, Dictionary<ExpressionType, TypeConverter>>
        {
            [ExpressionType.StringType] = new Dictionary<ExpressionType, TypeConverter>
            {
                [ExpressionType.StringType] = new(ExpressionType.StringType, null, null),
                [ExpressionType.TextType] = new(ExpressionType.TextType, x => new Expr.ConvertTo(x, ExpressionType.TextType), null),
            }.ToDictionary(TypesEqualNoNullCheck),
            [ExpressionType.TextType] = new Dictionary<ExpressionType, TypeConverter>
            {
                [ExpressionType.TextType] = new(ExpressionType.TextType, null, null),
                [ExpressionType.StringType] = new(ExpressionType.TextType, null, x => new Expr.ConvertTo(x, ExpressionType.TextType)),
            }.ToDictionary(TypesEqualNoNullCheck),
            
        }.ToDictionary(TypesEqualNoNullCheck);

        // Number and text rows that the plus table extends with date arithmetic.
        var intermediateTypes = BaseNumberTypes.Union(BaseTextTypes);

        // Row order is left then right, so TimeSpan plus Date and Date plus TimeSpan are separate
        // entries, both giving Date.
        var dateTimespanTypes = new Dictionary<ExpressionType, Dictionary<ExpressionType, TypeConverter>>
        {
            [ExpressionType.DateType] = new Dictionary<ExpressionType, TypeConverter>
            {
                [ExpressionType.TimeSpanType] = new(ExpressionType.DateType, null, null)
            }.ToDictionary(TypesEqualNoNullCheck),
            [ExpressionType.TimeSpanType] = new Dictionary<ExpressionType, TypeConverter>
            {
                [ExpressionType.TimeSpanType] = new(ExpressionType.TimeSpanType, null, null),
                [ExpressionType.DateType] = new(ExpressionType.DateType, null, null)
            }.ToDictionary(TypesEqualNoNullCheck),
        };

        PlusCompatibleTypes = intermediateTypes.Union(dateTimespanTypes).ToDictionary(TypesEqualNoNullCheck);
        // These rows are added to the numeric rows only, leaving text out of subtraction.
        var extraMinusOps = new Dictionary<ExpressionType, Dictionary<ExpressionType, TypeConverter>>
        {
            [ExpressionType.DateType] = new Dictionary<ExpressionType, TypeConverter>
            {
                [ExpressionType.DateType] = new(ExpressionType.TimeSpanType, null, null),
                [ExpressionType.TimeSpanType] = new(ExpressionType.DateType, null, null)
            }.ToDictionary(TypesEqualNoNullCheck),
            [ExpressionType.TimeSpanType] = new Dictionary<ExpressionType, TypeConverter>
            {
                [ExpressionType.TimeSpanType] = new(ExpressionType.TimeSpanType, null, null)
            }.ToDictionary(TypesEqualNoNullCheck),
        };
        MinusCompatibleTypes = BaseNumberTypes.Union(extraMinusOps).ToDictionary(TypesEqualNoNullCheck);

        // Bool with Bool is the only pair accepted for logical operators.
        var extraBoolOps = new Dictionary<ExpressionType, Dictionary<ExpressionType, TypeConverter>>
        {
            [ExpressionType.BoolType] = new Dictionary<ExpressionType, TypeConverter>
            {
                [ExpressionType.BoolType] = new(ExpressionType.BoolType, null, null)
            }.ToDictionary(TypesEqualNoNullCheck),
        };
        BoolTypes = extraBoolOps.ToDictionary(TypesEqualNoNullCheck);

        // Dates and time spans are ordered only against their own type; the result is Bool
        // directly.
        var extraComparisonOps = new Dictionary<ExpressionType, Dictionary<ExpressionType, TypeConverter>>
        {
            [ExpressionType.DateType] = new Dictionary<ExpressionType, TypeConverter>
            {
                [ExpressionType.DateType] = new(ExpressionType.BoolType, null, null)
            }.ToDictionary(TypesEqualNoNullCheck),
            [ExpressionType.TimeSpanType] = new Dictionary<ExpressionType, TypeConverter>
            {
                [ExpressionType.TimeSpanType] = new(ExpressionType.BoolType, null, null)
            }.ToDictionary(TypesEqualNoNullCheck),
        };
        // Includes the numeric rows, so mixed Integer and Double comparisons widen the integer
        // side before GetBoolTypeConverter sets the Bool result.
        StaticComparisonCompatibleTypes = BaseNumberTypes.Union(extraComparisonOps).ToDictionary(TypesEqualNoNullCheck);
    }
}
