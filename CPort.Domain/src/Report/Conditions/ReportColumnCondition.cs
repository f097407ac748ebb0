/*
 * Defines a column condition in two forms. The resolved form holds column and operator objects
 * with string arguments; the transfer form holds their ids with ValueToken arguments.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;

namespace CPort.Domain.Report.Conditions
{
    public class ReportColumnCondition
    {
        public ReportFoundationColumn Column { get; set; }

        public ReportColumnOperator Operator { get; set; }

        [NotNull]
        public List<string> ColumnArguments { get; set; } = new List<string>();
    }

    public class ReportColumnConditionDTO
    {
        public string ColumnId { get; set; }

        public string OperatorId { get; set; }

        [NotNull]
        public List<ValueToken> ColumnArguments { get; set; } = new List<ValueToken>();

        /// <summary>
        /// An empty argument list, as with HasValue, is left out of JSON.
        /// </summary>
        public bool ShouldSerializeColumnArguments() => ColumnArguments.Any();
    }
}
