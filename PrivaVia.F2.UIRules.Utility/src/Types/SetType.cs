/*
 * Describes the type of a set over an enumeration. Instances are identified by their enumeration
 * alone: equality and hashing both compare only Enumeration, so two set types with different names
 * but the same enumeration are equal.
 */
using PrivaVia.Comparison;
using CuttingEdge.Conditions;
using System;

namespace PrivaVia.F2.UIRules.Utility.Types;

public class SetType : ExpressionType, IEquatable<SetType>
{
    public string Name { get; private set; }
    public EnumerationType Enumeration { get; private set; }


    public SetType(string name, EnumerationType enumeration) : base(TypeId.Set)
    {
        Condition.Requires(name, nameof(name)).IsNotNullOrEmpty();
        Condition.Requires(enumeration, nameof(enumeration)).IsNotNull();
        Name = name;
        Enumeration = enumeration;
    }

    /// <summary>
    /// The name is derived from the enumeration. An enumeration named Color gives Color_set.
    /// </summary>
    public SetType(EnumerationType enumeration) : this(enumeration.Name + "_set", enumeration)
    {
    }

    /// <summary>
    /// ToString always shows "Set", while TypeName returns the specific name.
    /// </summary>
    public override string ToString()
        => "Set";

    public override string TypeName()
    {
        return Name;
    }

    public bool Equals(SetType other)
    {
        return Equals(Enumeration, other.Enumeration);
    }

    public override bool Equals(object obj) => this.CastEquals(obj);

    public override int GetHashCode() => Enumeration.GetHashCode();

}
