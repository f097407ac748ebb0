/*
 * Lists operator kinds; StandardReportColumnOperator maps each member except Custom to exactly one
 * predefined operator.
 */
using JetBrains.Annotations;

namespace CPort.Domain.Enums
{
    public enum ColumnOperatorType
    {
        Equals,
        NotEquals,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
        StartsWith,
        NotStartWith,
        Between,
        HasValue,
        IsEmpty,
        In,

        /// <summary>
        /// Represents a custom operator.
        /// </summary>
        Custom
    }
}
