/*
 * Pairs an AND or OR junction with an optional display text, for joining search arguments.
 * Instances come from the OR and AND factory methods, which either carry a translated description
 * or leave it null, and ToString returns that text. Equality, hashing and the == and != operators
 * look only at Operator, so OR("of") and OR() compare equal.
 */
using System;

namespace PrivaVia.Product.F2.Common
{
    public sealed class SearchArgumentJunctionOperator :
        IEquatable<SearchArgumentJunctionOperator>
    {
        public LogicOperator Operator { get; set; }

        private string TranslatedDescription { get; }

        public bool UsingOR => this.Operator == LogicOperator.OR;
        public bool UsingAND => this.Operator == LogicOperator.AND;
        
        /// <summary>
        /// Leaves Operator at its default value 0, which is OR, and TranslatedDescription at null.
        /// </summary>
        [Obsolete("For serialization only")]
        public SearchArgumentJunctionOperator()
        {
        }

        private SearchArgumentJunctionOperator(LogicOperator @operator, string translatedDescription)
        {
            Operator = @operator;
            TranslatedDescription = translatedDescription;
        }

        public static SearchArgumentJunctionOperator OR()
        {
            return new SearchArgumentJunctionOperator(LogicOperator.OR, null);
        }

        public static SearchArgumentJunctionOperator OR(string translatedDescription)
        {
            return new SearchArgumentJunctionOperator(LogicOperator.OR, translatedDescription);
        }

        public static SearchArgumentJunctionOperator AND()
        {
            return new SearchArgumentJunctionOperator(LogicOperator.AND, null);
        }

        public static SearchArgumentJunctionOperator AND(string translatedDescription)
        {
            return new SearchArgumentJunctionOperator(LogicOperator.AND, translatedDescription);
        }

        /// <summary>
        /// Returns null for instances built by the parameterless factories or the parameterless
        /// constructor.
        /// </summary>
        public override string ToString()
        {
            return TranslatedDescription;
        }

        /// <summary>
        /// Hashes only Operator, which matches Equals, since Equals also ignores the description.
        /// </summary>
        public override int GetHashCode()
        {
            return Operator.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SearchArgumentJunctionOperator);
        }

        public bool Equals(SearchArgumentJunctionOperator other)
        {
            return other != null && this.Operator == other.Operator;
        }

        /// <summary>
        /// A null left operand gives true only when right is also null; otherwise Equals decides,
        /// and Equals returns false for a null right.
        /// </summary>
        public static bool operator ==(SearchArgumentJunctionOperator left, SearchArgumentJunctionOperator right)
        {
            return (left?.Equals(right) ?? right is null);
        }

        public static bool operator !=(SearchArgumentJunctionOperator left, SearchArgumentJunctionOperator right)
        {
            return !(left == right);
        }

        public enum LogicOperator
        {
            OR,
            AND
        }
    }
}
