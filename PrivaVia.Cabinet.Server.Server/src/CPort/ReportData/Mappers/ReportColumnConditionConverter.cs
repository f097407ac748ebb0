/*
 * Turns request-level condition DTOs into domain conditions bound to a foundation's column and
 * operator objects. The operator pool is built once per converter from the standard operators plus
 * the foundation's custom ones. Each DTO is resolved by id lookups against the foundation columns
 * and that pool.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Comparison;
using CPort.Domain.Foundation;
using CPort.Domain.Report;
using CPort.Domain.Report.Conditions;

namespace PrivaVia.Cabinet.Server.Server.CPort.ReportData.Mappers
{
    internal class ReportColumnConditionConverter
    {
        private IFoundation Foundation { get; }
        private List<ReportColumnOperator> Operators { get; }

        public ReportColumnConditionConverter(IFoundation foundation)
        {
            Foundation = foundation;
            Operators = StandardReportColumnOperator.AllOperators.Union(foundation.CustomOperators).ToList();
        }

        /// <summary>
        /// An unmatched column id or operator id yields a null reference rather than an error.
        /// Argument values are turned into strings with ToString.
        /// </summary>
        public ReportColumnCondition ToReportColumnCondition(ReportColumnConditionDTO column)
        {
            var reportColumn = Foundation.Columns.FirstOrDefault(Column => Column.Id.EqualsWithNullChecks(column.ColumnId));
            var @operator = Operators.FirstOrDefault(op => op.Id == column.OperatorId);
            var conditionColumn = new ReportColumnCondition
            {
                Column = reportColumn,
                Operator = @operator,
                ColumnArguments = column.ColumnArguments
                    .Select(arg => arg.Value.ToString())
                    .ToList(),
            };

            return conditionColumn;
        }
    }
}
