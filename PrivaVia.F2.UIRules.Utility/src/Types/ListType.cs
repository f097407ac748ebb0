/*
 * Named list type whose elements have ItemType. It can be iterated and indexed, and both yield
 * ItemType. Equality and hashing use only Name.
 */
using PrivaVia.Comparison;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using CuttingEdge.Conditions;
using System;
using System.Collections.Generic;

namespace PrivaVia.F2.UIRules.Utility.Types
{
    public class ListType : ExpressionType, IEquatable<ListType>, ITypeIterable, ITypeIndexable
    {
        public string Name { get; private set; }
        public ExpressionType ItemType { get; private set; }

        /// <summary>
        /// The element type is reported both when iterating and when indexing.
        /// </summary>
        public ExpressionType ReturnType => ItemType;

        /// <summary>
        /// Indexing takes exactly one Integer argument, and a new array is created on each read.
        /// </summary>
        public IReadOnlyList<ExpressionType> ArgTypes => new[] { IntegerType };

        public ListType(string name, ExpressionType itemType) : base(TypeId.List)
        {
            Condition.Requires(name, "name").IsNotNullOrEmpty();
            Condition.Requires(itemType, "itemType").IsNotNull();
            Name = name;
            ItemType = itemType;
        }

        public override string TypeName()
        {
            return Name;
        }

        public override string ToString() => "List(" + Name + ")";

        /// <summary>
        /// Two lists with the same name compare equal even if their item types differ.
        /// </summary>
        public bool Equals(ListType other) => Equals(Name, other.Name);

        public override bool Equals(object obj) => this.CastEquals(obj);

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }
    }
}
