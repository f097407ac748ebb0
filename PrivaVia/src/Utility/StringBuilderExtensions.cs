/*
 * Adds fluent StringBuilder helpers for conditional appends, prepending and wrapping, each
 * returning the same builder so that calls can be chained.
 */
using System.Text;

namespace PrivaVia.Utility
{
    public static class StringBuilderExtensions
    {
        public static StringBuilder AppendIf(this StringBuilder sb, bool condition, string value) => condition ? sb.Append(value) : sb;
        public static StringBuilder Prepend(this StringBuilder sb, string value) => sb.Insert(0, value);
        /// <summary>
        /// The prefix goes in at index 0 and the suffix at the end, so "b" wrapped in "(" and ")"
        /// gives "(b)".
        /// </summary>
        public static StringBuilder WrapIn(this StringBuilder sb, string prefix, string suffix) => sb.Prepend(prefix).Append(suffix);

        public static ConditionalAppendBuilder If(this StringBuilder sb, bool condition) => new ConditionalAppendBuilder(sb, condition);
    }

    /// <summary>
    /// Carries a builder and a condition, so sb.If(flag).Append(text) appends only when flag is
    /// true and then returns the builder for further chaining.
    /// </summary>
    public struct ConditionalAppendBuilder
    {
        bool Condition { get; }
        StringBuilder StringBuilder { get; }

        public ConditionalAppendBuilder(StringBuilder sb, bool condition)
        {
            StringBuilder = sb;
            Condition = condition;
        }

        public StringBuilder Append(string value) => Condition ? StringBuilder.Append(value) : StringBuilder;
    }
}
