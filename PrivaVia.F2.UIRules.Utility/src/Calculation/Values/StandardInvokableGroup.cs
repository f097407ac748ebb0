/*
 * Holds an overload set of invokable values keyed by their signatures, so a caller that has picked
 * one signature from the group type can fetch the matching implementation. Keys match by return
 * type plus argument types, both compared with the group type's TypeComparer rather than by
 * reference.
 */
using PrivaVia.Comparison;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.F2.UIRules.Utility.Calculation.Values;

public class StandardInvokableGroup: IValueInvokableGroup
{
  public StandardInvokableGroupType Type { get; }
  ITypeInvokableGroup IValueInvokableGroup.Type => Type;
  ExpressionType IValue.Type => Type;
  public IReadOnlyDictionary<ITypeInvokable, IValueInvokable> GroupMembers { get; }

  public StandardInvokableGroup(StandardInvokableGroupType type, IEnumerable<IValueInvokable> groupMembers)
  {
    Type = type;
    // Type must already be assigned here because CreateComparer reads Type.TypeComparer.
    // ToDictionary throws if two members have signatures that are equal under that comparer.
    GroupMembers = groupMembers.ToDictionary(m => m.Type, CreateComparer());
  }
  public StandardInvokableGroup(StandardInvokableGroupType type, params IValueInvokable[] groupMembers) : this(type, (IEnumerable<IValueInvokable>)groupMembers) { }

  public IValueInvokable GetImplementation(ITypeInvokable selectedType)
  {
    // Throws KeyNotFoundException when no member's signature matches the selected one.
    return GroupMembers[selectedType];
  }

  IEqualityComparer<ITypeInvokable> CreateComparer()
  {
    var comp1 = EqualityComparers.FromValueSelectorAndEqualityComparer((ITypeInvokable i) => i.ReturnType, Type.TypeComparer);
    var comp2 = EqualityComparers.FromSeqValueSelectorAndEqualityComparer((ITypeInvokable i) => i.ArgTypes, Type.TypeComparer);
    return comp1.And(comp2);
  }
}
