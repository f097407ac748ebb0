/*
 * Wraps a delegate as an invokable value: Invoke hands the argument list straight to Function and
 * returns its result, with no check on argument count or types.
 */
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.Utility.Calculation.Values;

public partial class LambdaInvokable: IValueInvokable
{
  public Func<IReadOnlyList<object?>, object?> Function { get; }
  /// <summary>
  /// The constructor does not set this, so it stays null until a caller assigns it.
  /// </summary>
  public ITypeInvokable Type { get; set; }
  ExpressionType IValue.Type => Type as ExpressionType;

  public LambdaInvokable(Func<IReadOnlyList<object?>, object?> function)
  {
    Function = function;
  }
  public object? Invoke(IReadOnlyList<object?> args)
  {
    return Function(args);
  }
}
