/*
 * Builds boolean trees of report conditions, where each node holds a logical group or a single
 * column condition. And and Or merge into an existing group of the same operator instead of
 * nesting, and ChainAnd and ChainOr fold a sequence through them. Merging mutates and returns an
 * existing operand, so callers share the changed instances.
 */
using System.Collections.Generic;
using System.Linq;

namespace CPort.Domain.Report.Conditions
{
    public class ReportCondition
    {
        public ReportLogicalCondition LogicalCondition { get; set; }

        public ReportColumnCondition ColumnCondition { get; set; }

        public ReportCondition And(ReportCondition other)
        {
            return DaisyChainOperators(ReportLogicalCondition.AndOperator, other);
        }

        public ReportCondition Or(ReportCondition other)
        {
            return DaisyChainOperators(ReportLogicalCondition.OrOperator, other);
        }

        /// <summary>
        /// Throws InvalidOperationException on an empty sequence, returns a single element
        /// unchanged, and enumerates the sequence twice.
        /// </summary>
        public static ReportCondition ChainAnd(IEnumerable<ReportCondition> reportConditions)
        {
            var left = reportConditions.First();

            foreach (var right in reportConditions.Skip(1))
            {
                left = left.And(right);
            }

            return left;
        }

        public static ReportCondition ChainOr(IEnumerable<ReportCondition> reportConditions)
        {
            var left = reportConditions.First();

            foreach (var right in reportConditions.Skip(1))
            {
                left = left.Or(right);
            }

            return left;
        }

        /// <summary>
        /// Example: a.And(b) makes X = AND[a,b]. X.And(c) appends c and returns X as AND[a,b,c].
        /// c.And(X) also appends c at the end, so operand order can differ from call order. X.Or(d)
        /// nests as OR[X,d].
        /// </summary>
        private ReportCondition DaisyChainOperators(string _operator, ReportCondition other)
        {
            if (LogicalCondition?.Operator == _operator)
            {
                // this is already a logical condition between terms. Add the other one.
                this.LogicalCondition.Expressions.Add(other);

                return this;
            }
            else if (other.LogicalCondition?.Operator == _operator)
            {
                // The other condition is the logical condition.
                other.LogicalCondition.Expressions.Add(this);

                return other;
            }
            else
            {
                return new ReportCondition
                {
                    LogicalCondition = new ReportLogicalCondition(_operator, this, other)
                };
            }
        }
    }
}
