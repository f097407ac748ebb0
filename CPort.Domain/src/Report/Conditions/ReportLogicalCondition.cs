/*
 * Groups report conditions under one logical operator, given by the AND and OR constants, with the
 * operands kept in Expressions.
 */
using System;
using System.Collections.Generic;

namespace CPort.Domain.Report.Conditions
{
    public class ReportLogicalCondition
    {
        public const string AndOperator = "AND";
        public const string OrOperator = "OR";

        /// <summary>
        /// Requires both operands but does not check the operator string, so any value is stored;
        /// the operands are appended left, then right.
        /// </summary>
        public ReportLogicalCondition(string _operator, ReportCondition leftExpression, ReportCondition rightExpression)
        {
            if (leftExpression == null)
                throw new ArgumentException("Input expressions may not be null", nameof(leftExpression));
            if (rightExpression == null)
                throw new ArgumentException("Input expressions may not be null", nameof(rightExpression));

            this.Operator = _operator;
            this.Expressions.AddRange(new[] { leftExpression, rightExpression });
        }

        /// <summary>
        /// Only for serialization.
        /// </summary>
        [Obsolete("Only for serialization.")]
        public ReportLogicalCondition()
        {
        }

        /// <summary>
        /// ReportCondition compares this with ==, so only an exact match of the constant merges.
        /// </summary>
        public string Operator { get; set; }

        public List<ReportCondition> Expressions { get; set; } = new List<ReportCondition>();

        /// <summary>
        /// Shorthand for an OR group of two conditions.
        /// </summary>
        public static ReportLogicalCondition Or(ReportCondition left, ReportCondition right)
            => new ReportLogicalCondition(OrOperator, left, right);
    }
}
