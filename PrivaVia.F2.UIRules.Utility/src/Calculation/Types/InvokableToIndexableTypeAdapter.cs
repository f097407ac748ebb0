using PrivaVia.Collections;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.Utility.Calculation.Types;

/// <summary>
/// An adapter which converts any F2 -> X into a [F2] -> X.
/// This makes it possible to use invokable function and event types for indexers.
/// </summary>
public class InvokableToIndexableTypeAdapter: ExpressionType, ITypeIndexable
{
  /// <summary>
  /// All signature members forward to this invokable, so its argument types serve as the index
  /// types.
  /// </summary>
  public ITypeInvokable Invokable { get; }
  public ExpressionType ReturnType => Invokable.ReturnType;
  public IReadOnlyList<ExpressionType> ArgTypes => Invokable.ArgTypes;
  public string Name => Invokable.Name;

  /// <summary>
  /// The adapter always reports ScriptType as its type id, whatever the wrapped invokable is.
  /// </summary>
  public InvokableToIndexableTypeAdapter(ITypeInvokable invokable) : base(TypeId.ScriptType)
  {
    Invokable = invokable;
  }
}
