/*
 * EnumerationType is a named expression type whose items are indexed by their Value string. Its
 * equality and hashing use only Name. EnumerationTypeType wraps one EnumerationType under
 * TypeId.EnumerationType and prints as Type(...) around it.
 */
using PrivaVia.Comparison;
using CuttingEdge.Conditions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.F2.UIRules.Utility.Types
{
    public class EnumerationType : ExpressionType, IEquatable<EnumerationType>
    {
        public string Name { get; private set; }
        public EnumerationItem[] Items { get; private set; }

        protected Dictionary<string, EnumerationItem> ItemIndex { get; private set; }

        /// <summary>
        /// Two items count as duplicates when their Value strings are equal, whatever their titles.
        /// </summary>
        private static readonly IEqualityComparer<EnumerationItem> DistinctComparer =
            EqualityComparers.FromValueSelector<EnumerationItem>(e => e.Value);

        public EnumerationType(string name, IEnumerable<EnumerationItem> items) : base(TypeId.Enumeration)
        {
            Condition.Requires(name, nameof(name)).IsNotNullOrEmpty();
            Condition.Requires(items, nameof(items)).IsNotNull();
            Name = name;
            // Items with a null Value are removed, and for repeated values only the first is kept,
            // so ToDictionary on the next line cannot hit a duplicate key. For example, the items
            // ("A","x"), ("B","x") and ("C",null) reduce to just ("A","x").
            Items = items.Where(i => i.Value != null).Distinct(DistinctComparer).ToArray();
            ItemIndex = Items.ToDictionary(item => item.Value);
        }

        public bool IsItem(string id) { return ItemIndex.ContainsKey(id); }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown id, so call IsItem first when the id is not
        /// known to exist.
        /// </summary>
        public EnumerationItem GetItem(string id) { return ItemIndex[id]; }

        public override string TypeName() => Name;

        public override string ToString() => "Enumeration(" + Name + ")";

        /// <summary>
        /// Two enumerations with the same name are equal even if their item lists differ.
        /// </summary>
        public bool Equals(EnumerationType other)
        {
            return Equals(Name, other.Name);
        }

        public override bool Equals(object obj) => this.CastEquals(obj);

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }
    }

    public class EnumerationTypeType : ExpressionType
    {
        public EnumerationType EnumType { get; }
        public EnumerationTypeType(EnumerationType enumType) : base(TypeId.EnumerationType)
        {
            EnumType = enumType;
        }
        public override string ToString() => $"Type({EnumType})";
    }
}
