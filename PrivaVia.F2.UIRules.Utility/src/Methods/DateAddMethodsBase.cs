/*
 * Provides the shared base for date methods that add whole units to a date. Subclasses supply the
 * unit name used in the description and the actual addition in InvokeMethod. Invoke converts the
 * argument to a long and accepts only DateTime targets. It turns an out-of-range result into an
 * evaluation error that names the method.
 */
using System;
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Utility;

namespace PrivaVia.F2.UIRules.Utility.Methods;

public abstract class DateAddMethodsBase : ParameterMethodBaseDefinition
{
    /// <summary>
    /// The description is composed from the subclass's unit. For example, "days" gives "Adds a
    /// number of days to the value of the date."
    /// </summary>
    public override string Description => "Adds a number of " + getTypeName() + " to the value of the date.";
    public override IReadOnlyList<ExpressionType.TypeId> ExpectedTypeIds => new[] { ExpressionType.TypeId.Date };
    public override IReadOnlyList<ExpressionType> ExpectedParameterTypes => new[] { ExpressionType.IntegerType };
    protected override Interval<int> ExpectedNrOfParameters => new(1, 2);

    public abstract string getTypeName();

    public override ExpressionType ReturnType(Expr self, IReadOnlyList<Expr> exprs) => ExpressionType.DateType;

    public override object Invoke(object self, IReadOnlyList<object> parameters)
    {
        // The argument goes through the base default-value helper and is widened to long.
        // Subclasses decide how to narrow it.
        var arg = Convert.ToInt64(GetParameterOrDefaultValue(parameters[0], typeof(long)));
        switch (self)
        {
            case DateTime dt:
            {
                try
                {
                    return InvokeMethod(dt, arg);
                } catch (ArgumentOutOfRangeException ex) {
                    throw new EvaluationException("The result of the method " + Name + "() could not be represented as a valid date.", ex);
                }
            }
            default:
                throw new EvaluationException($"Method {Name}() called on unexpected type: {self.GetType()}");
        }
    }

    public abstract object InvokeMethod(DateTime dt, long parameter);
}
